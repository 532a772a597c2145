/*
 * Holds bill-type lists and private validation helpers: a date shape check, two checks that a bill
 * code fits a bill type, and small field validators that append bracketed messages to a shared
 * StringBuilder. ChkBillCodeAndType and ChkBillCodeAndType1 inspect different character positions
 * of the code and return false for any type they do not list. chkKeyParam picks one field
 * validator by ReqKeyParam value and labels its message with a fixed Chinese field name. All
 * members are private instance members, so they serve only code inside this class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;




namespace DrugSuperviseAPI
{
    public class BillManger
    {
        /// <summary>
        /// Same inbound list as in BillInterface; the in/out list that follows matches
        /// BillInterface's except that it lacks the entries A and a.
        /// </summary>
        private List<string> InBillType = new List<string>() { "AllocateWareHouseIn", "104", //调拨入库
             "ProduceWareHouseIn", "101", //生产入库
             "PurchaseWareHouseIn", "102",
                //采购入库
             "ReturnWareHouseIn", "103",  //退货入库
             "RemnantStoreIn", "106"    //残损入库
        };
        //出库单据与入库单据
        private List<string> InOutBillType = new List<string>() { "AllocateWareHouseOut","203", //调拨出库
             "CheckWareHouseOut","206", //盘点出库
             "DestoryWareHouseOut","205",//销毁出库
             "ReturnWareHouseOut","202",  //退货出库
             "ReworkWareHouseOut","204", //返工出库
             "SalesWareHouseOut","201", //销售出库
             "DirectAllocateWareHouseOut","207", //直调出库
             "RemnantStoreOut","210", //残损出库
             "CodeCheckOut","324",  //扫码盘点出库
             "RetailWareHouseOut","321",//零售药店出库
            
            "AllocateWareHouseIn", "104", //调拨入库
             "ProduceWareHouseIn", "101", //生产入库
             "PurchaseWareHouseIn", "102",
             "ReturnWareHouseIn", "103",  //退货入库
             "RemnantStoreIn","106", //残损入库
            //疫苗

             "ProduceWareHouseOut","208",//生产企业出库单-药品监管码
             "WholesaleWareHouseOut","209",//自建配送批发企业-药品监管码
             "VaccineWareHouseOut","322"//疫苗冷链出库单
        };

        #region 已用

        /// <summary>
        /// 检查时间格式
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private bool CheckDateTimeFormat(string input)
        {
            //2021-12-28 16:47:50
            if (input.Length != 19)
            {
                // Rejects anything not exactly 19 characters before the regex runs, which also
                // keeps out a trailing newline that $ would otherwise let through; a null input
                // throws on Length.
                return false;
            }
            // The pattern checks shape only: each date and time part is bounded by its first
            // digit, so for instance a month of 19 or an hour of 29 still matches, and \s admits
            // any whitespace character between date and time.
            var regex = new Regex(@"^\d{4}-[01]\d-[0-3]\d\s[0-2]\d:[0-5]\d:[0-5]\d$");
            bool isDate = regex.IsMatch(input);
            return isDate;

        }

        /// <summary>
        /// 检查传入参数的dataType值与报文中dataType值是否一致，forPost
        /// 一致的话返回true
        /// 不一致的话返回false
        /// </summary>
        /// <param name="Billcode">监管码代表的提交单据（24位）</param>
        /// <param name="BillType">上传的单据类型--》固定项参考“出库单据号校验位的计算 （第1-2位单据类型码）”</param>
        /// <returns></returns>
        private bool ChkBillCodeAndType(string Billcode, string BillType)
        {
            // Compares the first two characters of the bill code with the prefix expected for the
            // type, and for prefix 18 also the character code at index 6. BillType must be an
            // upper-case name or a numeric code; the switch is case-sensitive, so a lower- or
            // mixed-case name falls through to false. Codes shorter than two characters throw in
            // Substring, and 18-prefixed codes shorter than seven throw when index 6 is read.
            string strTt = Billcode.Substring(0, 2);
            switch (BillType)
            {
                //调拨入库 
                case "ALLOCATEWAREHOUSEIN":
                case "104":

                    // The else pairs with the inner if, not with the prefix test, so a prefix
                    // other than 18 skips both and returns false. Accepted: character code below
                    // 52 or exactly 90.
                    if (strTt == "18")
                        if ((byte)Convert.ToChar(Billcode.Substring(6, 1)) < 52)
                        {
                            return true;
                        }
                        else
                        {
                            if ((byte)Convert.ToChar(Billcode.Substring(6, 1)) == 90 && strTt == "18")
                            {
                                return true;
                            }
                        }
                    return false;
                // 生产入库 
                case "PRODUCEWAREHOUSEIN":
                case "101":
                    // The two branches together accept any character code of 52 or more, since
                    // every code of 60 or more is also at least 52. Example: code 55 fails the
                    // first test and passes the second.
                    if (strTt == "18")
                        if ((byte)Convert.ToChar(Billcode.Substring(6, 1)) >= 60)
                        {
                            return true;
                        }
                        else
                        {
                            if ((byte)Convert.ToChar(Billcode.Substring(6, 1)) >= 52 && strTt == "18")
                            {
                                return true;
                            }
                        }
                    return false;

                //采购入库
                case "PURCHASEWAREHOUSEIN":
                case "102":

                    // Purchase inbound accepts prefix 15 or 16 with no character check.
                    if (strTt == "15" || strTt == "16")
                    {
                        return true;
                    }

                    return false;
                // 退货入库
                case "RETURNWAREHOUSEIN":
                case "103":
                    if (strTt == "18")
                        if ((byte)Convert.ToChar(Billcode.Substring(6, 1)) >= 60)
                        {
                            return true;
                        }
                        else
                        {
                            if ((byte)Convert.ToChar(Billcode.Substring(6, 1)) >= 52 && strTt == "18")
                            {
                                return true;
                            }
                        }
                    return false;
                // 残损入库
                case "REMNANTSTOREIN":
                case "106":
                    // Remnant inbound and remnant outbound both require prefix 50.
                    if (strTt == "50")
                    {
                        return true;
                    }
                    return false;
                // 调拨出库
                case "ALLOCATEWAREHOUSEOUT":
                case "203":

                    // From here on, every outbound type except remnant, production and vaccine
                    // accepts prefix 15 or 16 with no character check.
                    if (strTt == "15" || strTt == "16")
                    {

                        return true;

                    }

                    return false;
                //盘点出库
                case "CHECKWAREHOUSEOUT":
                case "206":
                    if (strTt == "15" || strTt == "16")
                    {
                        return true;

                    }
                    return false;

                // 销毁出库
                case "DESTORYWAREHOUSEOUT":
                case "205":
                    if (strTt == "15" || strTt == "16")
                    {

                        return true;

                    }
                    return false;

                //退货出库
                case "RETURNWAREHOUSEOUT":
                case "202":

                    if (strTt == "15" || strTt == "16")
                    {
                        return true;

                    }
                    return false;
                // 返工出库
                case "REWORKWAREHOUSEOUT":
                case "204":
                    if (strTt == "15" || strTt == "16")
                    {
                        return true;

                    }
                    return false;

                //销售出库
                case "SALESWAREHOUSEOUT":
                case "201":
                    if (strTt == "15" || strTt == "16")
                    {
                        return true;

                    }
                    return false;

                //直调出库
                case "DIRECTALLOCATEWAREHOUSEOUT":
                case "207":
                    if (strTt == "15" || strTt == "16")
                    {
                        return true;

                    }

                    return false;
                //残损出库
                case "REMNANTSTOREOUT":
                case "210":
                    if (strTt == "50")
                    {
                        return true;
                    }
                    return false;

                //扫码盘点出库
                case "CODECHECKOUT":
                case "324":
                    if (strTt == "15" || strTt == "16")
                    {
                        return true;

                    }

                    return false;

                //零售药店出库
                case "RETAILWAREHOUSEOUT":
                case "321":

                    if (strTt == "15" || strTt == "16")
                    {
                        return true;

                    }


                    return false;

                //生产企业出库单-药品监管码
                case "PRODUCEWAREHOUSEOUT":
                case "208":
                    //值为 18 1
                    if (strTt == "18")
                        if ((byte)Convert.ToChar(Billcode.Substring(6, 1)) >= 60)
                        {
                            return true;
                        }
                        else
                        {
                            if ((byte)Convert.ToChar(Billcode.Substring(6, 1)) >= 52 && strTt == "18")
                            {
                                return true;
                            }
                        }

                    return false;
                //自建配送批发企业-药品监管码
                case "WHOLESALEWAREHOUSEOUT":
                case "209":

                    if (strTt == "15" || strTt == "16")
                    {
                        return true;

                    }
                    return false;

                //疫苗冷链出库单
                case "VACCINEWAREHOUSEOUT":
                case "322":

                    // Vaccine cold-chain bills use the same rule as allocation inbound: prefix 18
                    // and a character code below 52 or exactly 90.
                    if (strTt == "18")
                        if ((byte)Convert.ToChar(Billcode.Substring(6, 1)) < 52 || (byte)Convert.ToChar(Billcode.Substring(6, 1)) == 90)
                        {
                            return true;
                        }

                    return false;

            }

            // Unlisted types, including lower-case names, return false.
            return false;
        }

        /// <summary>
        /// 检查传入参数的dataType值与报文中dataType值是否一致，getOData
        /// 一致的话返回true
        /// 不一致的话返回false
        /// </summary>
        /// <param name="Billcode">监管码代表的提交单据（24位）</param>
        /// <param name="BillType">上传的单据类型--》固定项参考“出库单据号校验位的计算 （第1-2位单据类型码）”</param>
        /// <returns></returns>
        private bool ChkBillCodeAndType1(string Billcode, string BillType)
        {
            // Checks only the first character, which must be 1, and the character code at index 4,
            // with the same thresholds as ChkBillCodeAndType. Purchase inbound, remnant,
            // allocation outbound, direct allocation, scan check, retail and wholesale types
            // always return false here, while check, destroy, return, rework and sales outbound
            // use the production rule of code 52 or more. An empty code throws, and a code
            // starting with 1 but shorter than five characters throws too.
            string str_16 = Billcode.Substring(0, 1);
            switch (BillType)
            {
                //调拨入库 
                case "ALLOCATEWAREHOUSEIN":
                case "104":

                    // As in ChkBillCodeAndType, the else belongs to the inner if; allocation
                    // inbound accepts a code below 52 or exactly 90.
                    if (str_16 == "1")
                        if ((byte)Convert.ToChar(Billcode.Substring(4, 1)) < 52)
                        {
                            return true;
                        }
                        else
                        {
                            if ((byte)Convert.ToChar(Billcode.Substring(4, 1)) == 90 && str_16 == "1")
                            {
                                return true;
                            }
                        }


                    return false;
                // 生产入库 
                case "PRODUCEWAREHOUSEIN":
                case "101":
                    if (str_16 == "1")
                        if ((byte)Convert.ToChar(Billcode.Substring(4, 1)) >= 60)
                        {
                            return true;
                        }
                        else
                        {
                            if ((byte)Convert.ToChar(Billcode.Substring(4, 1)) >= 52 && str_16 == "1")
                            {
                                return true;
                            }
                        }

                    return false;

                //采购入库
                case "PURCHASEWAREHOUSEIN":
                case "102":


                    return false;
                // 退货入库
                case "RETURNWAREHOUSEIN":
                case "103":
                    if (str_16 == "1")
                        if ((byte)Convert.ToChar(Billcode.Substring(4, 1)) >= 60)
                        {
                            return true;
                        }
                        else
                        {
                            if ((byte)Convert.ToChar(Billcode.Substring(4, 1)) >= 52 && str_16 == "1")
                            {
                                return true;
                            }
                        }

                    return false;
                // 残损入库
                case "REMNANTSTOREIN":
                case "106":

                    return false;
                // 调拨出库
                case "ALLOCATEWAREHOUSEOUT":
                case "203":

                    return false;
                //盘点出库
                case "CHECKWAREHOUSEOUT":
                case "206":
                    if (str_16 == "1")
                        if ((byte)Convert.ToChar(Billcode.Substring(4, 1)) >= 60)
                        {
                            return true;
                        }
                        else
                        {
                            if ((byte)Convert.ToChar(Billcode.Substring(4, 1)) >= 52 && str_16 == "1")
                            {
                                return true;
                            }
                        }

                    return false;

                // 销毁出库
                case "DESTORYWAREHOUSEOUT":
                case "205":
                    if (str_16 == "1")
                        if ((byte)Convert.ToChar(Billcode.Substring(4, 1)) >= 60)
                        {
                            return true;
                        }
                        else
                        {
                            if ((byte)Convert.ToChar(Billcode.Substring(4, 1)) >= 52 && str_16 == "1")
                            {
                                return true;
                            }
                        }
                    return false;

                //退货出库
                case "RETURNWAREHOUSEOUT":
                case "202":

                    if (str_16 == "1")
                        if ((byte)Convert.ToChar(Billcode.Substring(4, 1)) >= 60)
                        {
                            return true;
                        }
                        else
                        {
                            if ((byte)Convert.ToChar(Billcode.Substring(4, 1)) >= 52 && str_16 == "1")
                            {
                                return true;
                            }
                        }


                    return false;

                // 返工出库
                case "REWORKWAREHOUSEOUT":
                case "204":
                    if (str_16 == "1")
                        if ((byte)Convert.ToChar(Billcode.Substring(4, 1)) >= 60)
                        {
                            return true;
                        }
                        else
                        {
                            if ((byte)Convert.ToChar(Billcode.Substring(4, 1)) >= 52 && str_16 == "1")
                            {
                                return true;
                            }
                        }
                    return false;

                //销售出库
                case "SALESWAREHOUSEOUT":
                case "201":
                    if (str_16 == "1")
                        if ((byte)Convert.ToChar(Billcode.Substring(4, 1)) >= 60)
                        {
                            return true;
                        }
                        else
                        {
                            if ((byte)Convert.ToChar(Billcode.Substring(4, 1)) >= 52 && str_16 == "1")
                            {
                                return true;
                            }
                        }

                    return false;

                //直调出库
                case "DIRECTALLOCATEWAREHOUSEOUT":
                case "207":
                    return false;
                //残损出库
                case "REMNANTSTOREOUT":
                case "210":

                    return false;

                //扫码盘点出库
                case "CODECHECKOUT":
                case "324":


                    return false;

                //零售药店出库
                case "RETAILWAREHOUSEOUT":
                case "321":


                    return false;

                //生产企业出库单-药品监管码
                case "PRODUCEWAREHOUSEOUT":
                case "208":
                    if (str_16 == "1")
                        if ((byte)Convert.ToChar(Billcode.Substring(4, 1)) >= 60)
                        {
                            return true;
                        }
                        else
                        {
                            if ((byte)Convert.ToChar(Billcode.Substring(4, 1)) >= 52 && str_16 == "1")
                            {
                                return true;
                            }
                        }

                    return false;
                //自建配送批发企业-药品监管码
                case "WHOLESALEWAREHOUSEOUT":
                case "209":

                    return false;

                //疫苗冷链出库单
                case "VACCINEWAREHOUSEOUT":
                case "322":
                    // Vaccine bills again accept a code below 52 or exactly 90, here read at index
                    // 4.
                    if (str_16 == "1")
                        if ((byte)Convert.ToChar(Billcode.Substring(4, 1)) < 52 || (byte)Convert.ToChar(Billcode.Substring(4, 1)) == 90)
                        {
                            return true;
                        }


                    return false;

            }

            return false;
        }

        #endregion

        #region 关键词检测，为获取接口数据的功能提供支持
        /// <summary>
        /// Routes one JToken to the validator matching param: date fields go to
        /// chkDateTimeRequired, paging fields to chkIntegerRequired and all others to
        /// chkEmptyRequired. ReqKeyParam.none and any value without a case append nothing, so sb
        /// only grows when a listed field fails.
        /// </summary>
        private void chkKeyParam(JToken key, StringBuilder sb, ReqKeyParam param)
        {
            switch (param)
            {
                case ReqKeyParam.none: break;
                case ReqKeyParam.referenceBillCode:
                    chkEmptyRequired(ref sb, "参照单据", key);
                    break;
                case ReqKeyParam.beginTime:
                    chkDateTimeRequired(ref sb, "开始时间", key);
                    break;
                case ReqKeyParam.endTime:
                    chkDateTimeRequired(ref sb, "结束时间", key);
                    break;
                case ReqKeyParam.billType:
                    chkEmptyRequired(ref sb, "单据类型", key);
                    break;
                case ReqKeyParam.billCode:
                    chkEmptyRequired(ref sb, "单据编号", key);
                    break;
                case ReqKeyParam.entSeqNo:
                    chkEmptyRequired(ref sb, "企业编号", key);
                    break;
                case ReqKeyParam.pageSize:
                    chkIntegerRequired(ref sb, "每页数据条数", key);
                    break;
                case ReqKeyParam.curPage:
                    chkIntegerRequired(ref sb, "当前页", key);
                    break;
                case ReqKeyParam.partnerSeqNo:
                    chkEmptyRequired(ref sb, "伙伴企业编号", key);
                    break;
                case ReqKeyParam.entPartner:
                    chkEmptyRequired(ref sb, "企业伙伴", key);
                    break;

                case ReqKeyParam.partnerLists:
                    chkEmptyRequired(ref sb, "伙伴列表", key);
                    break;



            }

        }
        #endregion

        #region 校验方法
        /// <summary>
        /// 非空验证
        /// </summary>
        /// <param name="sb"></param>
        /// <param name="keyName"></param>
        /// <param name="thisData"></param>
        private void chkEmptyRequired(ref StringBuilder sb, string keyName, JToken thisData)
        {
            // Appends one bracketed message for an absent token or an empty string value; anything
            // else, including a non-empty object or array, passes without a message.
            if (thisData == null)
            {
                sb.Append("[" + keyName + "缺少字段属性]");
            }
            else if (thisData.ToString() == "")
            {
                sb.Append("[" + keyName + "必填项，不能为空]");
            }
        }
        /// <summary>
        /// 数值类型验证
        /// </summary>
        /// <param name="sb"></param>
        /// <param name="keyName"></param>
        /// <param name="thisData"></param>
        private void chkIntegerRequired(ref StringBuilder sb, string keyName, JToken thisData)
        {
            // Absent tokens and values failing IsDecimal are reported; an empty value gets no
            // message of its own and is left to IsDecimal.
            if (thisData == null)
            {
                sb.Append("[" + keyName + "缺少字段属性]");
            }
            else if (!thisData.ToString().IsDecimal())
            {
                sb.Append("[" + keyName + "类型不符，必须为数字]");
            }
        }
        /// <summary>
        /// 时间类型验证
        /// </summary>
        /// <param name="sb"></param>
        /// <param name="keyName"></param>
        /// <param name="thisData"></param>
        private void chkDateTimeRequired(ref StringBuilder sb, string keyName, JToken thisData)
        {
            // Same three-step order as CheckJsonValue's date checks: absent, empty, then
            // IsFormatDateTime, with one message at most.
            if (thisData == null)
            {
                sb.Append("[" + keyName + "缺少字段属性]");
            }
            else if (thisData.ToString() == "")
            {
                sb.Append("[" + keyName + "必填项，不能为空]");
            }
            else if (!thisData.ToString().IsFormatDateTime())
            {
                sb.Append("[" + keyName + "格式有误，格式：yyyy-MM-dd HH:mm:ss]");
            }


        }

        /// <summary>
        /// 检查与报文不一致校验
        /// </summary>
        /// <param name="sb"></param>
        /// <param name="billCodeKey"></param>
        /// <param name="billTypeKey"></param>
        private void chkCheckParam(ref StringBuilder sb, string billCodeKey, string billTypeKey)
        {
        }
        #endregion


    }
}
