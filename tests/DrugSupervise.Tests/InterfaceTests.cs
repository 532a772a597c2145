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
        public InterfaceTests(ServiceFixture service)
        {
            DrugSuperviseManager.DownLoadCertificate(ServiceFixture.UKey);
        }

        [Fact]
        public void InvokeInterfaceSendsANamedCallToThePlatform()
        {
            string errorInfo = "";
            Assert.Equal(0, BillInterface.Init("123456", "123456", ref errorInfo));

            JObject detail = JObject.Parse(BillInterface.InvokeInterface("queryMyEntDetailInfo", "{}"));

            Assert.Equal("1000", detail["retCode"].ToString());
            Assert.Equal("E1000001", detail["retObj"]["curRasEntBase"]["entSeqNo"].ToString());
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
            Assert.Equal(0, uKey.Init(1, "0", "123456", ref code, ref errorInfo));
            Assert.Equal(ServiceFixture.UKey, code);
            Assert.Equal(-1, uKey.Init(1, "1", "123456", ref code, ref errorInfo));
            Assert.Equal(0, sKey.Init(0, "", "123456", ref code, ref errorInfo));
            Assert.Equal(ServiceFixture.Platform.Certificates[ServiceFixture.UKey], code);
        }

        [Fact]
        public void ActSkeySavesTheRelationOrClearsTheCertificateDownload()
        {
            string sKey = "", errorInfo = "";
            DrugSuperviseManager.InitSKey("123456", ref sKey, ref errorInfo);

            Assert.Equal("1000", JObject.Parse(DrugSuperviseManager.actSKEY(ServiceFixture.UKey, sKey))["retCode"].ToString());
            Assert.Equal(sKey, ServiceFixture.Platform.Relations[ServiceFixture.UKey]);

            Assert.Equal("1211", JObject.Parse(DrugSuperviseManager.actSKEY(ServiceFixture.UKey, "SKEY9999999999"))["retCode"].ToString());
            Assert.False(ServiceFixture.Platform.Certificates.ContainsKey(ServiceFixture.UKey));
        }
    }
}
