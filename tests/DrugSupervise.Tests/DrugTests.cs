using System;
using EVTARIA.Service.MultiMix.DataAccess;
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
            JObject page = service.Call("queryDrugProductList", "{\"authorizedNo\":\"\",\"physicName\":\"\",\"beginDate\":\"\",\"endDate\":\"\",\"orderBy\":\"\",\"orderType\":1,\"curPage\":2,\"pageSize\":2}");
            Assert.Equal("3", page["retObj"]["pageResponse"]["totalRecords"].ToString());
            Assert.Equal("复方甘草片", page["retObj"]["productList"][0]["physicName"].ToString());

            DrugProductAccess access = new DrugProductAccess();
            Assert.Equal("1000", service.Call("synDrugProductList", "{}")["retCode"].ToString());
            Assert.Equal(1, access.GetDrugInfoByID("S0003").Rows.Count);
            access.SaveSynDrugDifferentLastTime(new DateTime(2025, 1, 1));
            Assert.Equal("1000", service.Call("synDrugDifferentList", "{}")["retCode"].ToString());
            Assert.Equal("1000", service.Call("synDrugProductList", "{}")["retCode"].ToString());
            Assert.Equal(1, access.GetDrugInfoByID("S0003").Rows.Count);
            Assert.Equal("1001", service.Call("synDrugDifferentList", "{}")["retCode"].ToString());

            Assert.Equal("阿莫西林胶囊", service.Call("queryDrugInfoFromSeqNo", "{\"proSeqNo\":\"S0001\",\"piatsCode\":\"\"}")["retObj"]["drugProductList"][0]["physicName"].ToString());
            Assert.Equal("S0004", service.Call("queryDrugInfoFromSeqNo", "{\"proSeqNo\":\"\",\"piatsCode\":\"81000050000000000001\"}")["retObj"]["drugProductList"][0]["prodSeqNo"].ToString());
        }

        [Fact]
        public void CodesAreLookedUpOnThePlatformAndAMalformedCodeIsRefused()
        {
            JObject drugs = service.Call("queryDrugInfoFromCodeList", "{\"piatsCodeList\":[{\"code\":\"81000010000000000001\"},{\"code\":\"81000990000000000001\"}]}");
            Assert.Single((JArray)drugs["retObj"]["drugList"]);
            JObject relation = service.Call("queryCodeRelationFromOneCode", "{\"piatsCode\":\"81000010000000000002\"}");
            Assert.Equal("81000020000000000001", relation["retObj"]["codeRelationList"][0]["code"].ToString());

            Assert.Equal("1501", service.Call("queryCodeRelationFromOneCode", "{\"piatsCode\":\"8100001000000000000\"}")["retCode"].ToString());
        }

        [Fact]
        public void UpperEnterpriseOutBillsAreListedAndFetchedForAPartnerOnly()
        {
            JObject list = service.Call("queryUperEntChkOutInfoList", "{\"billType\":\"\",\"beginDate\":\"2026-12-01 00:00:00\",\"endDate\":\"2026-12-01 23:59:59\"}");
            Assert.Equal("XS202612010001", list["retObj"]["chkOutInfoList"][0]["billCode"].ToString());
            Assert.Equal("1", list["retObj"]["pageResponse"]["totalRecords"].ToString());

            string query = "{\"billCode\":\"XS202612010001\",\"entSendId\":\"E2000005\"}";
            Assert.Equal("3003", service.Call("queryUperEntChkOutInfoWithCode", query)["retCode"].ToString());
            service.Call("modMyEntPartner", "{\"entPartner\":[" + PartnerTests.Partner("3", "E2000005", "") + "]}");
            JObject bill = service.Call("queryUperEntChkOutInfoWithCode", query);
            service.Call("deleteMyEntPartner", "{\"partnerLists\":[{\"partnerSeqNo\":\"E2000005\"}]}");

            Assert.Equal("1000", bill["retCode"].ToString());
            Assert.Equal(2, bill["retObj"]["drugList"].Count());
        }
    }
}
