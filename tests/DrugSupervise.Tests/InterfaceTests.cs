using System.IO;
using DrugSuperviseAPI;
using EVTARIA.Service.MultiMix.Business;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DrugSupervise.Tests
{
    /// <summary>
    /// The API library and the key calls in this process, against the platform stand-in named in
    /// this project's App.config.
    /// </summary>
    [Collection("service")]
    public class InterfaceTests
    {
        /// <summary>
        /// xUnit builds the class again for each test, so the key is started before every test; the
        /// fixture parameter is taken only to join the collection.
        /// </summary>
        public InterfaceTests(ServiceFixture service)
        {
            ServiceFixture.StartKeyInThisProcess();
        }

        [Fact]
        public void InvokeInterfaceSendsANamedCallToThePlatform()
        {
            JObject detail = JObject.Parse(BillInterface.InvokeInterface("queryMyEntDetailInfo", "{}"));

            Assert.Equal("1000", detail["retCode"].ToString());
            Assert.Equal("E1000001", detail["retObj"]["curRasEntBase"]["entSeqNo"].ToString());
            // An unknown call name gives an empty string, not a JSON reply.
            Assert.Equal("", BillInterface.InvokeInterface("noSuchCall", "{}"));
        }

        [Fact]
        public void KeyWrappersReadTheUserKeyAndTheFileCertificate()
        {
            string code = "", errorInfo = "";
            IKey uKey = new UKEYInterface();
            IKey sKey = new SKEYInterface();

            Assert.Equal(0, uKey.Init(0, "", "123456", ref code, ref errorInfo));
            Assert.Equal(ServiceFixture.UKey, code);
            // A second argument of "0" still reads the key, while "1" fails with -1.
            Assert.Equal(0, uKey.Init(1, "0", "123456", ref code, ref errorInfo));
            Assert.Equal(ServiceFixture.UKey, code);
            Assert.Equal(-1, uKey.Init(1, "1", "123456", ref code, ref errorInfo));
            Assert.Equal(0, sKey.Init(0, "", "123456", ref code, ref errorInfo));
            // The file key's code is the certificate the platform holds for the UKey.
            Assert.Equal(ServiceFixture.Platform.Certificates[ServiceFixture.UKey], code);
        }

        [Fact]
        public void ActSkeySavesTheRelationOrClearsTheCertificateDownload()
        {
            string sKey = "", errorInfo = "";
            DrugSuperviseManager.InitSKey("123456", ref sKey, ref errorInfo);

            Assert.Equal("1000", JObject.Parse(DrugSuperviseManager.actSKEY(ServiceFixture.UKey, sKey))["retCode"].ToString());
            // A successful activation is recorded by the platform as a UKey-to-SKEY relation.
            Assert.Equal(sKey, ServiceFixture.Platform.Relations[ServiceFixture.UKey]);

            // A mismatched SKEY is refused with 1211, and the platform no longer holds the UKey's
            // certificate afterwards.
            Assert.Equal("1211", JObject.Parse(DrugSuperviseManager.actSKEY(ServiceFixture.UKey, "SKEY9999999999"))["retCode"].ToString());
            Assert.False(ServiceFixture.Platform.Certificates.ContainsKey(ServiceFixture.UKey));
        }

        [Fact]
        public void TVariantsReachTheSameServices()
        {
            string codes = "{\"piatsCodeList\":[{\"code\":\"81000010000000000001\"}]}";
            Assert.Equal(BillInterface.InvokeInterface("queryDrugInfoFromCodeList", codes), BillInterface.InvokeInterface("queryDrugInfoFromCodeListT", codes));

            string key = "0123456789ABCDEF0123456789ABCDEF", cipher = "", file = Path.Combine(Path.GetTempPath(), "T-1.xml");
            CryptTool.Encrypt("<Document><Event><Bill><DataField><Data Code=\"81000040000000000001\" /></DataField></Bill></Event></Document>", key, ref cipher);
            // Writes the file in the same tag, key and cipher-text layout the service uses, so the
            // T upload can read it.
            File.WriteAllText(file, "EVTARIA1" + key + cipher);
            string upload = "{\"uploadInBillInfo\":[{\"billCode\":\"T-1\",\"dataType\":\"321\",\"entType\":\"3\",\"partnerIdSend\":\"E1000001\",\"partnerIdRecv\":\"\",\"uploadFileName\":\"" + file + "\"}]}";
            Assert.Equal("1000", JObject.Parse(BillInterface.InvokeInterface("uploadInOutBillInfoT", upload))["retCode"].ToString());

            JObject process = JObject.Parse(BillInterface.InvokeInterface("queryBillProcessT", "{\"billType\":\"A\",\"billCode\":\"T-1\",\"beginDate\":\"\",\"endDate\":\"\",\"processFlag\":\"A\",\"curPage\":\"1\",\"pageSize\":\"5\"}"));
            Assert.Equal("2", process["retObj"]["chkInoutProcessLists"]["chkInoutProcessResponse"][0]["processFlag"].ToString());
        }
    }
}
