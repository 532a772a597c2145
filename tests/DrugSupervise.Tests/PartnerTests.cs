/*
 * Tests the partner calls: adding with saveFlag 3, listing, changing with saveFlag 2, deleting,
 * syncing, and local refusals. Partner builds one entPartner entry and is also used by the bill
 * and drug tests. Every test deletes the partners it adds, because the list counts asserted here
 * assume no partners are left over from other tests.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace DrugSupervise.Tests
{
    [Collection("service")]
    public class PartnerTests
    {
        /// <summary>
        /// Empty filters with page 1 of 10 list every partner.
        /// </summary>
        private const string ListAll = "{\"partnerName\":\"\",\"partnerCustomNo\":\"\",\"partnerCapitalName\":\"\",\"partnerSeqNo\":\"\",\"beginDate\":\"\",\"endDate\":\"\",\"curPage\":1,\"pageSize\":10,\"orderby\":\"\",\"orderType\":1}";
        private readonly ServiceFixture service;

        public PartnerTests(ServiceFixture service)
        {
            this.service = service;
        }

        /// <summary>
        /// Fields are concatenated unescaped; partnerCustomNo may be empty.
        /// </summary>
        public static string Partner(string saveFlag, string partnerSeqNo, string partnerCustomNo)
        {
            return "{\"saveFlag\":\"" + saveFlag + "\",\"partnerCustomNo\":\"" + partnerCustomNo + "\",\"partnerName\":\"往来单位\",\"entSeqNo\":\"E1000001\",\"partnerSeqNo\":\"" + partnerSeqNo
                + "\",\"postalCode\":\"\",\"faxNo\":\"\",\"telNo\":\"010-12345678\",\"mobileNo\":\"\"}";
        }

        [Fact]
        public void PartnersAreAddedListedChangedAndDeleted()
        {
            Assert.Equal("1000", service.Call("modMyEntPartner", "{\"entPartner\":[" + Partner("3", "E2000001", "PF01") + "," + Partner("3", "E2000002", "") + "]}")["retCode"].ToString());

            JObject list = service.Call("queryMyEntPartnerList", ListAll);
            Assert.Equal("2", list["retObj"]["pageResponse"]["totalRecords"].ToString());
            // With 2 partners and a pageSize of 1, page 2 holds E2000002 and there are 2 pages in
            // total.
            JObject secondPage = service.Call("queryMyEntPartnerListQF", "{\"curPage\":2,\"pageSize\":1}");
            Assert.Equal("E2000002", secondPage["retObj"]["entPartnerList"][0]["partnerSeqNo"].ToString());
            Assert.Equal("2", secondPage["retObj"]["pageResponse"]["totalPages"].ToString());

            Assert.Equal("1000", service.Call("modMyEntPartner", "{\"entPartner\":[" + Partner("2", "E2000002", "ZY02") + "]}")["retCode"].ToString());
            Assert.Equal("ZY02", service.Call("queryMyEntPartnerDetail", "{\"partnerSeqNo\":\"E2000002\"}")["retObj"]["entPartner"]["partnerCustomNo"].ToString());

            Assert.Equal("1000", service.Call("deleteMyEntPartner", "{\"partnerLists\":[{\"partnerSeqNo\":\"E2000001\"}]}")["retCode"].ToString());
            JObject synced = service.Call("synMyEntPartnerList", "{}");
            // After E2000001 is deleted, the sync returns only E2000002, carrying its changed
            // custom number.
            Assert.Single((JArray)synced["retObj"]["entPartnerList"]);
            Assert.Equal("ZY02", synced["retObj"]["entPartnerList"][0]["partnerCustomNo"].ToString());
            Assert.Equal("1000", service.Call("deleteMyEntPartner", "{\"partnerLists\":[{\"partnerSeqNo\":\"E2000002\"}]}")["retCode"].ToString());
        }

        [Fact]
        public void OwnDetailAndAllPlatformEnterprisesArePaged()
        {
            Assert.Equal("E1000001", service.Call("queryMyEntDetailInfo", "{}")["retObj"]["curRasEntBase"]["entSeqNo"].ToString());

            JObject all = service.Call("queryAllEntPartnerList", "{\"beginDate\":\"\",\"endDate\":\"\",\"curPage\":3,\"pageSize\":2}");
            // 5 enterprises with a pageSize of 2 make page 3 hold just the fifth one.
            Assert.Equal("5", all["retObj"]["pageResponse"]["totalRecords"].ToString());
            Assert.Single((JArray)all["retObj"]["entPartnerList"]);
        }

        [Fact]
        public void SyncEndsWithTheReplyOfAPageThePlatformRefuses()
        {
            service.Call("modMyEntPartner", "{\"entPartner\":[" + Partner("3", "E2000003", "") + "]}");
            // Only sync pages use a pageSize of 50, so the sync stops on the refused page and
            // returns its 1425.
            ServiceFixture.Platform.Intercept = (name, input) => (string)input["pageSize"] == "50" ? ServiceFixture.Refusal(1425, "网络故障") : null;
            try
            {
                Assert.Equal("1425", service.Call("synMyEntPartnerList", "{}")["retCode"].ToString());
            }
            finally
            {
                ServiceFixture.Platform.Intercept = null;
                // The cleanup runs in finally so the added partner is removed even when the
                // assertion fails.
                service.Call("deleteMyEntPartner", "{\"partnerLists\":[{\"partnerSeqNo\":\"E2000003\"}]}");
            }
        }

        [Fact]
        public void PartnerAlreadyCachedOrCustomNumberInUseIsRefusedLocally()
        {
            service.Call("modMyEntPartner", "{\"entPartner\":[" + Partner("3", "E2000003", "LS03") + "]}");
            service.Call("synMyEntPartnerList", "{}");

            // Adding a partner that is already cached locally after the sync is refused with 3006.
            Assert.Equal("3006", service.Call("modMyEntPartner", "{\"entPartner\":[" + Partner("3", "E2000003", "") + "]}")["retCode"].ToString());
            // A new partner that reuses the custom number LS03 is refused with 3007.
            Assert.Equal("3007", service.Call("modMyEntPartner", "{\"entPartner\":[" + Partner("3", "E2000001", "LS03") + "]}")["retCode"].ToString());
            service.Call("deleteMyEntPartner", "{\"partnerLists\":[{\"partnerSeqNo\":\"E2000003\"}]}");
        }
    }
}
