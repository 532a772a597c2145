using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Activation;

namespace EVTARIA.Service.MultiMix.Model
{
    /// <summary>
    /// 药品资料结构
    /// </summary>
    public class DrugProduct
    {
        /// <summary>
        /// 产品编码
        /// </summary>
        public string productCode { get; set; }
        /// <summary>
        /// 通用名称
        /// </summary>
        public string physicName { get; set; }
        /// <summary>
        /// 品牌名称
        /// </summary>
        public string productName { get; set; }
        /// <summary>
        /// 药品类别代码
        /// </summary>
        public string drugType { get; set; }
        /// <summary>
        /// 药品类别名称
        /// </summary>
        public string drugTypeName { get; set; }
        /// <summary>
        /// 生产企业相关ID
        /// </summary>
        public string refEntId { get; set; }
        /// <summary>
        /// 生产企业名称
        /// </summary>
        public string entName { get; set; }
        /// <summary>
        /// 上次更新时间
        /// </summary>
        public string updateDate { get; set; }
        /// <summary>
        /// 自定义药品类别子类【批准文号信息，规格信息，单位信息】
        /// </summary>
        public List<DrugSubType> subTypeList { get; set; }
    }

    /// <summary>
    /// 药品自定义子类型
    /// </summary>
    public class DrugSubType
    {
        /// <summary>
        /// 药品批准【注册】文号
        /// </summary>
        public string approveNo { get; set; }
        /// <summary>
        /// 药品序列ID
        /// </summary>
        public string prodSeqNo { get; set; }
        /// <summary>
        /// 药品规格ID
        /// </summary>
        public string subTypeNo { get; set; }
        /// <summary>
        /// 基础信息关联ID
        /// </summary>
        public string drugEntBaseInfoId { get; set; }
        /// <summary>
        /// 药品规格
        /// </summary>
        public string prepnSpec { get; set; }
        /// <summary>
        /// 药品规格描述
        /// </summary>
        public string prepnDesc { get; set; }
        /// <summary>
        /// 药品单位
        /// </summary>
        public string prepnUnit { get; set; }
        /// <summary>
        /// 包装规格
        /// </summary>
        public string packageSpec { get; set; }
        /// <summary>
        /// 包装单位
        /// </summary>
        public string packUnit { get; set; }

        /// <summary>
        /// 【可选项】自定义规格编码Code
        /// </summary>
        public List<DrugResCode> resCodeList { get; set; }
    }



    /// <summary>
    /// 药品自定义子类型编码
    /// </summary>
    public class DrugResCode
    {
        /// <summary>
        /// 序列ID规格ID关联
        /// </summary>
        public string prodSeqNo { get; set; }
        /// <summary>
        /// 装换比
        /// </summary>
        public string pkgRatio { get; set; }
        /// <summary>
        /// 编码资源 【编码+类型】
        /// </summary>
        public string resCode { get; set; }
        /// <summary>
        /// 编码类型【1，2】按照类型来排序进行转换装换比，【可能会扩展到3，4，5等等】
        /// </summary>
        public string codeLevel { get; set; }
        /// <summary>
        /// 编码前缀【四位数字】
        /// </summary>
        public string codePrefix { get; set; }
    }
}
