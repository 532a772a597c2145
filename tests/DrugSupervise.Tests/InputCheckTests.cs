using EVTARIA.Service.MultiMix.Business;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DrugSupervise.Tests
{
    public class InputCheckTests
    {
        [Fact]
        public void BadDateInIndataIsAnsweredWithTheParameterError()
        {
            string reply = DrugSuperviseManager.InvokeInterface("queryUperEntChkOutInfoList", "{\"billType\":\"\",\"beginDate\":\"2024-13-01 10:00:00\"}");

            JObject jo = JObject.Parse(reply);
            Assert.Equal("1501", jo["retCode"].ToString());
            Assert.Contains("beginDate格式有误", jo["retDetail"].ToString());
        }
    }
}
