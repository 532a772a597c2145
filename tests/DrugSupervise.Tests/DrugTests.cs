using System;
using System.Data.SQLite;
using EVTARIA.Service.MultiMix.DataAccess;
using EVTARIA.Service.MultiMix.DataAccess.DBUtility;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DrugSupervise.Tests
{
    [Collection("service")]
    public class DrugTests
    {
        private readonly ServiceFixture service;

        public DrugTests(ServiceFixture service)
        {
            this.service = service;
        }

        [Fact]
        public void CatalogueIsPagedSyncedInFullThenByChangesWithoutDoubleRows()
        {
            // With 3 records and a pageSize of 2, page 2 holds only the third product.
            JObject page = service.Call("queryDrugProductList", "{\"authorizedNo\":\"\",\"physicName\":\"\",\"beginDate\":\"\",\"endDate\":\"\",\"orderBy\":\"\",\"orderType\":1,\"curPage\":2,\"pageSize\":2}");
            Assert.Equal("3", page["retObj"]["pageResponse"]["totalRecords"].ToString());
            Assert.Equal("复方甘草片", page["retObj"]["productList"][0]["physicName"].ToString());

            DrugProductAccess access = new DrugProductAccess();
            Assert.Equal("1000", service.Call("synDrugProductList", "{}")["retCode"].ToString());
            // After a full sync, S0003 is stored exactly once.
            Assert.Equal(1, access.GetDrugInfoByID("S0003").Rows.Count);
            access.SaveSynDrugDifferentLastTime(new DateTime(2025, 1, 1));
            Assert.Equal("1000", service.Call("synDrugDifferentList", "{}")["retCode"].ToString());
            // A second full sync after a change sync must not add a second S0003 row.
            Assert.Equal("1000", service.Call("synDrugProductList", "{}")["retCode"].ToString());
            Assert.Equal(1, access.GetDrugInfoByID("S0003").Rows.Count);
            // Without resetting the start point, the next change sync answers 1001 instead of
            // 1000.
            Assert.Equal("1001", service.Call("synDrugDifferentList", "{}")["retCode"].ToString());

            Assert.Equal("阿莫西林胶囊", service.Call("queryDrugInfoFromSeqNo", "{\"proSeqNo\":\"S0001\",\"piatsCode\":\"\"}")["retObj"]["drugProductList"][0]["physicName"].ToString());
            // When proSeqNo is empty, the lookup goes by the 20-digit code instead.
            Assert.Equal("S0004", service.Call("queryDrugInfoFromSeqNo", "{\"proSeqNo\":\"\",\"piatsCode\":\"81000050000000000001\"}")["retObj"]["drugProductList"][0]["prodSeqNo"].ToString());
        }

        [Fact]
        public void SyncsEndOnARefusedPageAndStoreChangedProductsAndProductsWithoutCodes()
        {
            DrugProductAccess access = new DrugProductAccess();
            access.SaveSynDrugDifferentLastTime(new DateTime(2025, 1, 1));
            Assert.Equal("1000", service.Call("synDrugDifferentList", "{}")["retCode"].ToString());
            // Deleting S0002 locally and syncing changes from 2025 again must bring the row back.
            SqliteHelper.ExecuteNonQuery("delete from DrugInfo where prodSeqNo=@prodSeqNo", new SQLiteParameter("@prodSeqNo", "S0002"));
            access.SaveSynDrugDifferentLastTime(new DateTime(2025, 1, 1));
            Assert.Equal("1000", service.Call("synDrugDifferentList", "{}")["retCode"].ToString());
            Assert.Equal(1, access.GetDrugInfoByID("S0002").Rows.Count);
            Assert.Equal(1, access.GetDrugInfoByID("S0003").Rows.Count);

            // A product whose resCodeList is empty, used to check that products without codes are
            // still stored.
            JObject uncoded = JObject.Parse("{\"retCode\":1000,\"retObj\":{\"productList\":[{\"productCode\":\"P0009\",\"physicName\":\"维生素C片\",\"productName\":\"维生素C片\",\"drugType\":\"1\",\"drugTypeName\":\"化学药品\",\"refEntId\":\"R2000002\",\"entName\":\"示例制药股份有限公司\",\"updateDate\":\"2026-11-01 08:00:00\",\"subTypeList\":[{\"approveNo\":\"国药准字H00000009\",\"prodSeqNo\":\"S0009\",\"subTypeNo\":\"1\",\"drugEntBaseInfoId\":\"E2000002\",\"prepnSpec\":\"0.1g\",\"prepnDesc\":\"\",\"prepnUnit\":\"片\",\"packageSpec\":\"100片/瓶\",\"packUnit\":\"瓶\",\"resCodeList\":[]}]}]}}");
            access.SaveSynDrugCurrentTime(1);
            try
            {
                // Only the sync page requests carry a pageSize of 50, so both syncs stop there and
                // pass on the 1501 refusal.
                ServiceFixture.Platform.Intercept = (name, input) => (string)input["pageSize"] == "50" ? ServiceFixture.Refusal(1501, "错误输入参数格式") : null;
                Assert.Equal("1501", service.Call("synDrugProductList", "{}")["retCode"].ToString());
                access.SaveSynDrugDifferentLastTime(new DateTime(2025, 1, 1));
                Assert.Equal("1501", service.Call("synDrugDifferentList", "{}")["retCode"].ToString());

                // The same pages are now answered with the product that has no codes, and both
                // syncs must store it.
                ServiceFixture.Platform.Intercept = (name, input) => (string)input["pageSize"] == "50" ? uncoded : null;
                Assert.Equal("1000", service.Call("synDrugProductList", "{}")["retCode"].ToString());
                access.SaveSynDrugDifferentLastTime(new DateTime(2025, 1, 1));
                Assert.Equal("1000", service.Call("synDrugDifferentList", "{}")["retCode"].ToString());
                Assert.Equal(1, access.GetDrugInfoByID("S0009").Rows.Count);
            }
            finally
            {
                ServiceFixture.Platform.Intercept = null;
            }
        }

        [Fact]
        public void CodesAreLookedUpOnThePlatformAndAMalformedCodeIsRefused()
        {
            JObject drugs = service.Call("queryDrugInfoFromCodeList", "{\"piatsCodeList\":[{\"code\":\"81000010000000000001\"},{\"code\":\"81000990000000000001\"}]}");
            Assert.Single((JArray)drugs["retObj"]["drugList"]);
            JObject relation = service.Call("queryCodeRelationFromOneCode", "{\"piatsCode\":\"81000010000000000002\"}");
            Assert.Equal("81000020000000000001", relation["retObj"]["codeRelationList"][0]["code"].ToString());

            // This code has 19 digits, one short of the 20 used elsewhere, and is refused with
            // 1501.
            Assert.Equal("1501", service.Call("queryCodeRelationFromOneCode", "{\"piatsCode\":\"8100001000000000000\"}")["retCode"].ToString());
        }

        [Fact]
        public void UpperEnterpriseOutBillsAreListedAndFetchedForAPartnerOnly()
        {
            JObject list = service.Call("queryUperEntChkOutInfoList", "{\"billType\":\"\",\"beginDate\":\"2026-12-01 00:00:00\",\"endDate\":\"2026-12-01 23:59:59\"}");
            Assert.Equal("XS202612010001", list["retObj"]["chkOutInfoList"][0]["billCode"].ToString());
            Assert.Equal("1", list["retObj"]["pageResponse"]["totalRecords"].ToString());

            string query = "{\"billCode\":\"XS202612010001\",\"entSendId\":\"E2000005\"}";
            // The sending enterprise is not yet a partner, so the fetch is refused with 3003.
            Assert.Equal("3003", service.Call("queryUperEntChkOutInfoWithCode", query)["retCode"].ToString());
            service.Call("modMyEntPartner", "{\"entPartner\":[" + PartnerTests.Partner("3", "E2000005", "") + "]}");
            JObject bill = service.Call("queryUperEntChkOutInfoWithCode", query);
            // The partner is removed right after the fetch so the partner list returns to its
            // earlier state.
            service.Call("deleteMyEntPartner", "{\"partnerLists\":[{\"partnerSeqNo\":\"E2000005\"}]}");

            Assert.Equal("1000", bill["retCode"].ToString());
            Assert.Equal(2, bill["retObj"]["drugList"].Count());
        }
    }
}
