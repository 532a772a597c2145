using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using EVTARIA.Service.MultiMix.Business;
using Newtonsoft.Json.Linq;
using PlatformStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DrugSupervise.Tests
{
    /// <summary>
    /// The platform stand-in on the port the configs name, and the built service started fresh
    /// (no database, no file certificate) whose first request is GetUkeyNo.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        public const string BaseUrl = "http://127.0.0.1:8090/MultiMixService.svc/";
        public const string UKey = "UKEY0000000001";
        public static readonly Platform Platform = StartPlatform();
        public readonly string ProgramDirectory;
        public readonly string FirstReply;
        private readonly Process server;
        private readonly HttpClient client = new HttpClient();

        public ServiceFixture()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test output folder until it finds the solution file; if none
            // exists, GetDirectoryName eventually returns null and the next Path.Combine throws.
            while (!File.Exists(Path.Combine(root, "DrugSupervise.slnx")))
            {
                // Trimming the trailing slash stops GetDirectoryName from returning the same
                // folder again.
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            }
            ProgramDirectory = Path.Combine(root, "EVTARIA.Service.MultiMix.Server/bin/Debug/net48");
            // Deleting the database and certificate makes the server start fresh, so its first
            // request has to download the certificate.
            File.Delete(Path.Combine(ProgramDirectory, "DrugSupervise.db"));
            File.Delete(Path.Combine(ProgramDirectory, "PiatsHttpPfxSign.pfx"));
            server = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(ProgramDirectory, "EVTARIA.Service.MultiMix.Server.exe") + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            // Tries up to 100 times at 200 ms intervals, about 20 s; if the server never answers,
            // the loop ends and the GetUkeyNo request below fails instead.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    client.GetStringAsync(BaseUrl + "GetData/Test/x").Wait();
                    break;
                }
                catch (AggregateException)
                {
                    Thread.Sleep(200);
                }
            }
            // ServiceHostTests checks this first reply for the certificate download and key
            // activation.
            FirstReply = client.GetStringAsync(BaseUrl + "?functionName=GetUkeyNo&indata=%7B%7D").Result;
        }

        private static Platform StartPlatform()
        {
            Platform platform = new Platform(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "platform.json"));
            platform.Start("http://127.0.0.1:8091/");
            return platform;
        }

        /// <summary>The key started in this process too, for the library and timer jobs run here.</summary>
        public static void StartKeyInThisProcess()
        {
            string errorInfo = "";
            DrugSuperviseManager.DownLoadCertificate(UKey);
            Assert.Equal(0, DrugSuperviseManager.Init("123456", "123456", ref errorInfo));
        }

        /// <summary>A reply without data, as the platform answers an error.</summary>
        public static JObject Refusal(int retCode, string retMessage)
        {
            return new JObject { ["retCode"] = retCode, ["retDetail"] = "", ["retMessage"] = retMessage, ["retObj"] = null };
        }

        /// <summary>Sends functionName and indata as a POST form and parses the reply.</summary>
        public JObject Call(string functionName, string indata)
        {
            // Encoded by hand: FormUrlEncodedContent refuses a value over 32766 characters.
            StringContent form = new StringContent("functionName=" + WebUtility.UrlEncode(functionName) + "&indata=" + WebUtility.UrlEncode(indata), Encoding.UTF8, "application/x-www-form-urlencoded");
            // Blocks on the request and parses the body; a reply that is not JSON makes
            // JObject.Parse throw.
            return JObject.Parse(client.PostAsync(BaseUrl, form).Result.Content.ReadAsStringAsync().Result);
        }

        public string Get(string url)
        {
            return client.GetStringAsync(BaseUrl + url).Result;
        }

        public void Dispose()
        {
            // Waiting for the exit frees the port and the files before a later run starts another
            // server.
            server.Kill();
            server.WaitForExit();
        }
    }

    /// <summary>
    /// Binds one ServiceFixture to every class marked with the "service" collection, so they all
    /// share a single server.
    /// </summary>
    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
