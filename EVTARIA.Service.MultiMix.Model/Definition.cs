using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Activation;

namespace EVTARIA.Service.MultiMix.Model
{
    /// <summary>
    /// 平台 实体类
    /// </summary>
    public class Definition
    {
        /// <summary>
        /// 平台唯一标识
        /// </summary>
        public string Ukey { get; set; }
        /// <summary>
        /// 监听服务端口
        /// </summary>
        public string ServerPort { get; set; }
        /// <summary>
        /// 0:禁用,1:正常,2:冻结
        /// </summary>
        public int Status { get; set; }
    }
}
