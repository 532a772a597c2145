using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Activation;

namespace EVTARIA.Service.MultiMix.Model
{
    /// <summary>
    /// 加密类
    /// </summary>
    public class Encrypt
    {
        /// <summary>
        /// 客户端识别码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 密钥
        /// </summary>
        public string Key { get; set; }
    }
}
