using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DrugSupervise.Tests
{
    public class ServiceHostTests : IDisposable
    {
        private const string BaseUrl = "http://127.0.0.1:8090/MultiMixService.svc/";
        private readonly Process server;
        private readonly HttpClient client = new HttpClient();

        public ServiceHostTests()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "DrugSupervise.slnx")))
            {
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            }
            string exe = Path.Combine(root, "002_EVTARIAServiceMultiMixServer/bin/Debug/net48/EVTARIA.Service.MultiMix.Server.exe");
            server = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    client.GetStringAsync(BaseUrl + "GetData/Test/x").Wait();
                    return;
                }
                catch (AggregateException)
                {
                    Thread.Sleep(200);
                }
            }
        }

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
        }

        [Fact]
        public void GetAndPostBothReachTheCommand()
        {
            Assert.Contains("test", client.GetStringAsync(BaseUrl + "GetData/Test/x").Result);

            string byGet = client.GetStringAsync(BaseUrl + "?functionName=ServiceTest&indata=%7B%7D").Result;
            FormUrlEncodedContent form = new FormUrlEncodedContent(new Dictionary<string, string> { { "functionName", "ServiceTest" }, { "indata", "{}" } });
            string byPost = client.PostAsync(BaseUrl, form).Result.Content.ReadAsStringAsync().Result;

            Assert.Equal("1000", JObject.Parse(byGet)["retCode"].ToString());
            Assert.Equal(byGet, byPost);
        }
    }
}
