/*
 * Enumerates the request parameters that a key-parameter check can name, plus none, which names no
 * parameter.
 */
namespace DrugSuperviseAPI
{
    /// <summary>
    /// 请求关键参数，BillManger.chkKeyParam 按此选择校验方法
    /// </summary>
    public enum ReqKeyParam
    {
        none,
        referenceBillCode,
        beginTime,
        endTime,
        billType,
        billCode,
        entSeqNo,
        pageSize,
        curPage,
        partnerSeqNo,
        entPartner,
        partnerLists
    }
}
