/*
 * Tests the service host: GET and POST reach the same command, and the fixture's first GetUkeyNo
 * reply shows the certificate download and key activation. A second host built in this process
 * checks the case where the platform refuses the key's detail call. That host uses its own port,
 * so the fixture's server is not disturbed.
 */
using System.IO;
using System.Net;
using System.ServiceModel.Web;
using EVTARIA.Service.MultiMix.Server;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DrugSupervise.Tests
{
    [Collection("service")]
    public class ServiceHostTests
    {
        private readonly ServiceFixture service;

        public ServiceHostTests(ServiceFixture service)
        {
            this.service = service;
        }

        [Fact]
        public void GetAndPostBothReachTheCommand()
        {
            Assert.Contains("test", service.Get("GetData/Test/x"));

            string byGet = service.Get("?functionName=ServiceTest&indata=%7B%7D");
            JObject byPost = service.Call("ServiceTest", "{}");

            Assert.Equal("1000", JObject.Parse(byGet)["retCode"].ToString());
            // The GET and POST replies must be the same JSON.
            Assert.Equal(JObject.Parse(byGet).ToString(), byPost.ToString());
        }

        [Fact]
        public void FirstRequestDownloadsTheCertificateActivatesTheKeyAndAnswersGetUkeyNo()
        {
            JObject reply = JObject.Parse(service.FirstReply);

            Assert.Equal("1000", reply["retCode"].ToString());
            Assert.Equal(ServiceFixture.UKey, reply["retObj"]["UkeyNo"].ToString());
            Assert.Equal("示例市第一人民医院", reply["retObj"]["entFullName"].ToString());
            Assert.Equal("张明", reply["retObj"]["ContactName"].ToString());
            Assert.True(File.Exists(Path.Combine(service.ProgramDirectory, "PiatsHttpPfxSign.pfx")));
            // The platform records a state change for the UKey when the key is activated.
            Assert.Contains(ServiceFixture.UKey, ServiceFixture.Platform.CertificateStates);
        }

        [Fact]
        public void AKeyThePlatformStillRefusesAfterACertificateDownloadIsAnsweredWithTheRefusal()
        {
            ServiceFixture.Platform.Intercept = (name, input) => name == "quMyEntDetailWS" ? ServiceFixture.Refusal(1211, "文件证书与数字证书不匹配，请重新下载证书") : null;
            WebServiceHost host = Program.CreateHost("8092");
            host.Open();
            try
            {
                string reply = new WebClient { Encoding = System.Text.Encoding.UTF8 }.DownloadString("http://127.0.0.1:8092/MultiMixService.svc/?functionName=GetUkeyNo&indata=%7B%7D");

                Assert.Equal("1211", JObject.Parse(reply)["retCode"].ToString());
                // After the refusal, the platform no longer holds a certificate for the UKey.
                Assert.False(ServiceFixture.Platform.Certificates.ContainsKey(ServiceFixture.UKey));
            }
            finally
            {
                ServiceFixture.Platform.Intercept = null;
                // The host is closed in finally so port 8092 is released even when an assertion
                // fails.
                host.Close();
            }
        }
    }
}
