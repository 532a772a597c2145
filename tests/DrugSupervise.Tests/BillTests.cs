/*
 * Drives the bill upload calls through the shared service and checks both the replies and the
 * local UploadBill rows. Bill builds the request JSON. Row reads the stored row back through
 * UploadBillAccess. The tests cover an encrypted upload and its follow-up queries, refusals for a
 * partner not yet added that are later resent, a size limit and local deletion. All classes in the
 * "service" collection share one server and database, so each test uses its own bill codes and
 * removes the partners it adds.
 */
using System.Data;
using System.IO;
using EVTARIA.Service.MultiMix.Business;
using EVTARIA.Service.MultiMix.DataAccess;
using EVTARIA.Service.MultiMix.DataAccess.DBUtility;
using System.Data.SQLite;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DrugSupervise.Tests
{
    [Collection("service")]
    public class BillTests
    {
        private readonly ServiceFixture service;

        public BillTests(ServiceFixture service)
        {
            this.service = service;
        }

        /// <summary>
        /// Values are concatenated into the JSON unescaped, so they must contain no quote or
        /// backslash. Each code becomes one List entry with a Barcode field, and passing no codes
        /// gives an empty List.
        /// </summary>
        private static string Bill(string billCode, string billType, string partnerId, params string[] codes)
        {
            return "{\"uploadBillInfo\":{\"billCode\":\"" + billCode + "\",\"billType\":\"" + billType + "\",\"partnerId\":\"" + partnerId + "\",\"partnerName\":\"\",\"cardType\":\"1\",\"cardNo\":\"110101199001010011\","
                + "\"destoryType\":\"\",\"returnType\":\"1\",\"userId\":\"李四\",\"billInOutDate\":\"2026-12-25 09:00:00\",\"comment\":\"备注\"},\"List\":["
                + string.Join(",", System.Array.ConvertAll(codes, c => "{\"Barcode\":\"" + c + "\"}")) + "]}";
        }

        /// <summary>
        /// Returns null when no row matches, so a test can assert that a bill is absent, as the
        /// delete test does.
        /// </summary>
        private static DataRow Row(string billCode)
        {
            DataTable rows = new UploadBillAccess().GetBillInfoByCode(billCode);
            return rows.Rows.Count == 0 ? null : rows.Rows[0];
        }

        [Fact]
        public void BillIsWrittenEncryptedUploadedAndItsCodesDrugsAndRelationsQueried()
        {
            JObject reply = service.Call("uploadInOutBillInfo", Bill("LS-1", "321", "", "81000010000000000001", "81000010000000000002"));

            Assert.Equal("1000", reply["retCode"].ToString());
            Assert.Equal("succeed", Row("LS-1")["UploadState"].ToString());
            // The stored file name is read back from the row, so this checks the file the service
            // actually wrote.
            string file = File.ReadAllText(Row("LS-1")["UploadFileName"].ToString());
            // The file starts with the "EVTARIA1" tag followed by the 32-character key, the same
            // layout InterfaceTests writes before the cipher text.
            Assert.StartsWith("EVTARIA10123456789ABCDEF0123456789ABCDEF", file);
            // The XML root element must not appear in plain text, which shows that the body is
            // encrypted.
            Assert.DoesNotContain("Document", file);
            // Sending the same bill code again is refused with 3002, even with a different code
            // list.
            Assert.Equal("3002", service.Call("uploadInOutBillInfo", Bill("LS-1", "321", "", "81000010000000000001"))["retCode"].ToString());

            JObject byDate = service.Call("queryInOutBillInfoByDate", "{\"beginDate\":\"2000-01-01 00:00:00\",\"endDate\":\"2999-01-01 00:00:00\",\"curPage\":1,\"pageSize\":50}");
            Assert.Contains(byDate["retObj"]["entChkInInfoLists"], b => b["billCode"].ToString() == "LS-1" && b["uploadState"].ToString() == "succeed");
            Assert.Equal(2, service.Call("queryCodeFromBillCode", "{\"billCode\":\"LS-1\"}")["retObj"]["List"].Count());
            Assert.Equal("阿莫西林胶囊", service.Call("queryDrugInfoFromBillCode", "{\"billCode\":\"LS-1\"}")["retObj"]["drugList"][1]["physicName"].ToString());
            Assert.Equal(3, service.Call("queryCodeRelationFromBillCode", "{\"billCode\":\"LS-1\"}")["retObj"]["codeRelationList"].Count());
        }

        [Fact]
        public void UploadRefusedForAnUnaddedPartnerIsResentByHandAndByTheTimerThenItsProcessingFetched()
        {
            // Both bills name partner E2000004, which is not in the partner list yet, so each is
            // refused with 1504 but its row is kept for later resending.
            Assert.Equal("1504", service.Call("uploadInOutBillInfo", Bill("TH-1", "103", "E2000004", "81000030000000000001"))["retCode"].ToString());
            Assert.Equal("1504", service.Call("uploadInOutBillInfo", Bill("XH-1", "205", "E2000004", "81000099000000000001"))["retCode"].ToString());
            // CurrentRequstTime counts upload attempts and is 1 after the first one.
            Assert.Equal("1", Row("XH-1")["CurrentRequstTime"].ToString());
            service.Call("modMyEntPartner", "{\"entPartner\":[" + PartnerTests.Partner("3", "E2000004", "") + "]}");

            Assert.Equal("1000", service.Call("uploadInOutBillInfoAgain", "{\"billCode\":\"TH-1\"}")["retCode"].ToString());
            // The resend and process jobs run in this test process rather than in the server, so
            // they need the key started here.
            ServiceFixture.StartKeyInThisProcess();
            // the first resend waits a minute after the upload
            SqliteHelper.ExecuteNonQuery("update UploadBill set UploadDate=@uploadDate where BillCode=@billCode", new SQLiteParameter("@uploadDate", System.DateTime.Now.AddMinutes(-1).ToString("yyyy-MM-dd HH:mm:ss")), new SQLiteParameter("@billCode", "XH-1"));
            // Runs the resend job once; XH-1 qualifies only because of the back-dated upload time
            // set above.
            DrugSuperviseManager.AgainUploadBillInfo();
            Assert.Equal("succeed", Row("XH-1")["UploadState"].ToString());
            // The attempt counter goes from 1 to 2, and the new file's name ends in " a2.xml".
            Assert.Equal("2", Row("XH-1")["CurrentRequstTime"].ToString());
            Assert.EndsWith(" a2.xml", Row("XH-1")["UploadFileName"].ToString());

            DrugSuperviseManager.AgainQueryBillProcess();
            Assert.Equal("2", Row("TH-1")["ProcessState"].ToString());
            Assert.Equal("3", Row("XH-1")["ProcessState"].ToString());
            // Removing the partner again lets the next run start with E2000004 not yet added.
            service.Call("deleteMyEntPartner", "{\"partnerLists\":[{\"partnerSeqNo\":\"E2000004\"}]}");
        }

        [Fact]
        public void ABillUnder1MiBOfXmlIsUploadedAndALargerOneGetsTheDecryptionError()
        {
            // Each code is "810000100" followed by an 11-digit number, giving 20 characters; for
            // example i = 9000 gives 81000010000000009000, the last code checked below.
            string[] codes = Enumerable.Range(1, 20000).Select(i => "810000100" + i.ToString("D11")).ToArray();

            Assert.Equal("1000", service.Call("uploadInOutBillInfo", Bill("LS-9000", "321", "", codes.Take(9000).ToArray()))["retCode"].ToString());
            Assert.Equal("81000010000000009000", service.Call("queryCodeFromBillCode", "{\"billCode\":\"LS-9000\"}")["retObj"]["List"].Last()["Barcode"].ToString());
            // All 20000 codes produce a request the platform cannot decrypt, so the reply is 1111
            // with the decryption message.
            JObject reply = service.Call("uploadInOutBillInfo", Bill("LS-20000", "321", "", codes));
            Assert.Equal("1111", reply["retCode"].ToString());
            Assert.Contains("[文件解密失败]", reply["retDetail"].ToString());
            // The earlier 9000-code bill can still be queried after the failure.
            Assert.Equal("1000", service.Call("queryCodeFromBillCode", "{\"billCode\":\"LS-9000\"}")["retCode"].ToString());
        }

        [Fact]
        public void OnlyAFailedUploadIsDeletedLocally()
        {
            // A bill with no codes is refused with 1505, which leaves a failed row that can be
            // deleted.
            Assert.Equal("1505", service.Call("uploadInOutBillInfo", Bill("LS-0", "321", ""))["retCode"].ToString());

            Assert.Equal("1000", service.Call("deleteInOutBillByCode", "{\"billCode\":\"LS-0\"}")["retCode"].ToString());
            Assert.Null(Row("LS-0"));
            // Once the row is gone, a second delete answers 3004.
            Assert.Equal("3004", service.Call("deleteInOutBillByCode", "{\"billCode\":\"LS-0\"}")["retCode"].ToString());
        }
    }
}
