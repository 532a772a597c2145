/*
 * Covers key initialisation failures without the service fixture.
 */
using DrugSuperviseAPI;
using EVTARIA.Service.MultiMix.Business;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DrugSupervise.Tests
{
    public class KeyTests
    {
        [Fact]
        public void WrongKeyPasswordIsAnsweredWithTheCodesOwnMessage()
        {
            string errorInfo = "";
            int ret = DrugSuperviseManager.Init("000000", "123456", ref errorInfo);

            // The key's error number is returned unchanged, and errorInfo is JSON carrying its
            // message.
            Assert.Equal(940598213, ret);
            Assert.Equal("数字证书密码错误!", JObject.Parse(errorInfo)["retMessage"].ToString());
        }

        [Fact]
        public void KeyCodesAreRefusedBeforeAnyInit()
        {
            string uKeyCode = "", sKeyCode = "", errorInfo = "";
            // Clearing the static keys puts the library in its state before any Init, so
            // GetKeyCode returns 1.
            BillInterface.uKey = BillInterface.sKey = null;

            Assert.Equal(1, BillInterface.GetKeyCode(ref uKeyCode, ref sKeyCode, ref errorInfo));
        }
    }
}
