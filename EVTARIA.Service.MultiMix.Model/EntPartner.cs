using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Activation;

namespace EVTARIA.Service.MultiMix.Model
{
    /// <summary>
    /// 上下游企业关联数据模型
    /// </summary>
    public class EntPartner
    {
        /// <summary>
        /// 企业的唯一编码
        /// </summary>
        public string copCode { get; set; }
        /// <summary>
        /// 操作者企业UUID
        /// </summary>
        public string entSeqNo { get; set; }
        /// <summary>
        /// 匹配关联上下游企业UUID
        /// </summary>
        public string partnerSeqNo { get; set; }
        /// <summary>
        /// 匹配关联上下游企业名称
        /// </summary>
        public string partnerName { get; set; }
        /// <summary>
        /// 匹配关联上下游企业关系映射状态
        /// </summary>
        public int partnerStatus { get; set; }
        /// <summary>
        /// 匹配的企业类型
        /// </summary>
        public string partnerType { get; set; }
        /// <summary>
        /// 匹配的企业类型名称
        /// </summary>
        public string partnerTypeName { get; set; }
        /// <summary>
        /// 该企业是否已在平台注册并启用
        /// </summary>
        public int isEnrollEnt { get; set; }
        /// <summary>
        /// 该企业在平台注册的关联ID
        /// </summary>
        public string refEntSeqNo { get; set; }
        /// <summary>
        /// 匹配的企业编码
        /// </summary>
        public string partnerCustomNo { get; set; }
        /// <summary>
        /// 【经营许可证，药品生产许可证，医疗机构执业许可等】
        /// </summary>
        public string partnerCapitalName { get; set; }
        /// <summary>
        /// 上次更新时间
        /// </summary>
        public string updateDate { get; set; }
    }
}
