/*
 * Declares an empty EntInfo model and the _EntType enum of enterprise kinds, numbered 1 to 7.
 */
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Activation;

namespace EVTARIA.Service.MultiMix.Model
{
    /// <summary>
    /// 企业信息统一数据模型
    /// </summary>
    public class EntInfo
    {
    }




    /// <summary>
    /// 企业类型
    /// </summary>
    public enum _EntType{

        /// <summary>
        /// No member is 0, so a default _EntType value matches none of these.
        /// </summary>
        生产企业=1,
        批发企业=2,
        医疗单位=3,
        零售企业=4,
        第三方物流企业=5,
        运营企业=6,
        其他企业=7
    }
}
