using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Activation;

namespace EVTARIA.Service.MultiMix.Model
{
    /// <summary>
    /// 运营商协议数据模型
    /// </summary>
    public class BillInfo
    {
        /// <summary>
        /// 单据的唯一编码
        /// </summary>
        public string billCode { get; set; }
        /// <summary>
        /// 单据的类型（出库、入库） B01（采购入库） B02（采购退庫） B03（销售出库） B04（销售退库）
        /// </summary>
        public string billType { get; set; }
        /// <summary>
        /// 上下游企业的企业ID（出库单是下游，入库单是上游）
        /// </summary>
        public string partnerId { get; set; }
        /// <summary>
        /// 上下游企业的企业名称（出库单是下游，入库单是上游）
        /// </summary>
        public string partnerName { get; set; }
        /// <summary>
        /// 上下游企业的经营方式（出库单是下游，入库单是上游）
        /// </summary>
        public string cardType { get; set; }
        /// <summary>
        /// 上下游企业的经营许可证（出库单是下游，入库单是上游）
        /// </summary>
        public string cardNo { get; set; }
        /// <summary>
        /// 销毁方式（销售退库类型的单据需要此字段）
        /// </summary>
        public string destoryType { get; set; }
        /// <summary>
        /// 销售方式（销售退库类型的单据需要此字段）
        /// </summary>
        public string returnType { get; set; }
        /// <summary>
        /// 医院账号的唯一ID（医疗机构出库单需要此字段）
        /// </summary>
        public string userId { get; set; }
        /// <summary>
        /// 入库、出库日期（yyyy-MM-dd）
        /// </summary>
        public string billInOutDate { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string comment { get; set; }
    }

    /// <summary>
    /// _上传单据信息
    /// </summary>
    public class QF_Upload
    {
        /// <summary>
        /// 上传
        /// </summary>
        public BillInfo uploadBillInfo { get; set; }
        /// <summary>
        /// Barcodes of the packages moved under uploadBillInfo, one BCode per code. A barcode holds
        /// no drug, batch or quantity of its own; only the bill header gives it meaning, so the
        /// list must travel with its bill. The property has no initialiser, so it stays null until
        /// assigned.
        /// </summary>
        public List<BCode> List { get; set; }
    }

}
