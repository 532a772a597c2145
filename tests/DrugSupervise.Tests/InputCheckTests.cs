/*
 * Checks that bad indata is answered with the 1501 parameter error and a message naming the field,
 * instead of an exception. It calls the library directly, without the service fixture.
 */
using DrugSuperviseAPI;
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
            // Month 13 makes beginDate unparseable.
            string reply = DrugSuperviseManager.InvokeInterface("queryUperEntChkOutInfoList", "{\"billType\":\"\",\"beginDate\":\"2024-13-01 10:00:00\"}");

            JObject jo = JObject.Parse(reply);
            Assert.Equal("1501", jo["retCode"].ToString());
            Assert.Contains("beginDate格式有误", jo["retDetail"].ToString());
        }

        [Fact]
        public void MissingFieldIsAnsweredWithTheParameterErrorNotAnException()
        {
            string reply = DrugSuperviseManager.InvokeInterface("queryUperEntChkOutInfoList", "{\"beginDate\":\"2024-12-01 10:00:00\",\"endDate\":\"2024-12-01 11:00:00\"}");
            Assert.Contains("billType缺少字段属性", JObject.Parse(reply)["retDetail"].ToString());

            string errormsg = "";
            // CheckJsonValue returns false and reports the missing field through its ref argument.
            Assert.False(new BillInterface().CheckJsonValue("modMyEntPartner", "{\"entPartner\":[{\"saveFlag\":\"2\",\"partnerName\":\"往来单位\"}]}", ref errormsg));
            Assert.Contains("partnerCustomNo缺少字段属性", errormsg);
        }
    }
}
