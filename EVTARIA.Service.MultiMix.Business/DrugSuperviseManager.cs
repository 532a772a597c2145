/*
 * Routes named calls from client software to the drug-tracking platform's bill interface and keeps
 * several local tables in step with it. FL_Command and InvokeInterface take a function name and a
 * JSON string, validate the input for names outside a fixed list, and dispatch through
 * _InvokeInterface to one handler; nearly every handler answers with a JSON string carrying
 * retCode, retDetail, retMessage and retObj, where 1000 means success. The certificate methods
 * (Init, InitUKey, InitSKey, actSKEY) sit in the region of calls a client makes first. Partner and
 * drug-catalogue handlers fill the EntPartner, DrugInfo and DrugRelationCode tables through the
 * access classes. The upload path turns a bill into an encrypted XML file at the drive root,
 * records it, sends it and stores the reply; two timer methods later resend failed uploads and
 * fetch processing results.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using System.ServiceModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using DrugSuperviseAPI;
using EVTARIA.Service.MultiMix.Business.Log;
using EVTARIA.Service.MultiMix.Business.UpdateService;
using EVTARIA.Service.MultiMix.DataAccess;
using EVTARIA.Service.MultiMix.Model;

namespace EVTARIA.Service.MultiMix.Business
{
    /// <summary>
    /// 监管接口统一调用入口
    /// </summary>
    public static class DrugSuperviseManager
    {
        #region 获取返回值统一出口
        /// <summary>
        /// 新API统一出口
        /// </summary>
        /// <param name="functionName">功能名称</param>
        /// <param name="indata">入参参数</param>
        /// <param name="outdata">出参参数</param>
        /// <param name="outdatalen">出参长度</param>    
        /// <returns>0 成功 -1 失败</returns>
         public static int FL_Command(string functionName, string indata, out string outdata, out int outdatalen)
         {
             // Logs the call, dispatches it and logs the result; the numeric return only tells
             // whether an exception escaped. Handlers normally report their own failures as JSON
             // with a non-1000 retCode and still make this method return 0. Only an exception that
             // leaves InvokeInterface, for example from queryUperEntChkOutInfoWithCode, which has
             // no catch of its own, yields -1.
             TextLog tl = new TextLog();
             try
             {
                 //日志打印开始
                 tl.CreatLog("-------------------------------------调用方法-------------------------------------" + Environment.NewLine + "调用方法名称：" + functionName + Environment.NewLine + "传入参数：" + indata);

                 //调用服务
                 outdata = InvokeInterface(functionName, indata);
                 // Length counts the UTF-16 characters of the reply string, not the bytes of any
                 // encoded form, so callers copying into a byte buffer must size it themselves.
                 outdatalen = outdata.Length;

                 //日志打印结果
                 tl.CreatLog("调用状态：" + functionName + "调用成功！" + Environment.NewLine + "传出参数：" + outdata + Environment.NewLine + "出参长度：" + outdatalen + Environment.NewLine + Environment.NewLine + Environment.NewLine);
               // 0 is returned even when the handler's JSON carries an error retCode; callers must
               // read retCode from outdata to know the business result.
               return 0;
             }
             catch (Exception ex)
             {
                 // On failure outdata holds the full exception text, stack trace included, so
                 // callers always get a non-null string with a matching length.
                 outdata = ex.ToString();
                 outdatalen = outdata.Length;
                 
                 //日志打印结果
                 tl.CreatLog("调用状态：" + functionName + "调用失败！" + Environment.NewLine + "异常内容：" + ex.ToString() + Environment.NewLine + "异常时间:" + DateTime.Now.ToString() + Environment.NewLine + Environment.NewLine + Environment.NewLine);
                 
                 return -1;
             }
         }
        /// <summary>
        /// 调用监管的功能
        /// </summary>
        /// <param name="apiname">功能调用名称</param>
        /// <param name="param">功能调用参数</param>
        /// <returns>返回监管服务结果  16进制</returns>
        public static string InvokeInterface(string apiname, string param)
        {
            // The names in this list skip BillInterface.CheckJsonValue and go straight to the
            // dispatcher. Every other name, including names that no case handles, is validated
            // first.
            if (apiname == "modMyEntPartner" || apiname == "uploadInOutBillInfo" || apiname == "synMyEntPartnerList" || apiname=="queryInOutBillInfoByDate" || apiname == "deleteInOutBillByCode"
                || apiname == "uploadInOutBillInfoAgain" || apiname == "queryMyEntPartnerListQF" || apiname == "GetUkeyNo" 
                || apiname == "ServiceTest" || apiname == "synDrugProductList" || apiname == "synDrugDifferentList" || apiname == "queryCodeFromBillCode" || apiname == "queryDrugInfoFromSeqNo")
            {
                return _InvokeInterface(apiname, param);
            }
            else
            {
                string errormsg = string.Empty;
                BillInterface bi = new BillInterface();
                // When the validator rejects the input, errormsg is returned to the caller
                // unchanged, so the reply format in that case is whatever CheckJsonValue writes.
                bool flag = bi.CheckJsonValue(apiname, param, ref errormsg);
                if (!flag)
                {
                    return errormsg;
                }
                else
                {
                    return _InvokeInterface(apiname, param);
                }
            }
        }

        private static string _InvokeInterface(string apiname, string param)
        {
            // Each name maps to exactly one handler. The string switch compares names
            // case-sensitively, so a name that differs only in case matches no case.
            switch (apiname)
            {
                case "queryMyEntPartnerList":
                    return queryMyEntPartnerList(param);
                case "queryMyEntPartnerListQF":
                    return queryMyEntPartnerListQF(param);
                case "synMyEntPartnerList":
                    // The sync handlers and GetUkeyNo ignore param and use their own fixed request
                    // bodies.
                    return synMyEntPartnerList();
                case "queryMyEntDetailInfo":
                    return queryMyEntDetailInfo(param);
                case "queryAllEntPartnerList":
                    return queryAllEntPartnerList(param);
                case "queryMyEntPartnerDetail":
                    return queryMyEntPartnerDetail(param);
                case "modMyEntPartner":
                    return modMyEntPartner(param);
                case "deleteMyEntPartner":
                    return deleteMyEntPartner(param);
                case "uploadInOutBillInfo":
                    return uploadInOutBillInfo(param);
                case "queryInOutBillInfoByDate":
                    return queryInOutBillInfoByDate(param);
                case "queryDrugInfoFromBillCode":
                    return queryDrugInfoFromBillCode(param);
                case "deleteInOutBillByCode":
                    return deleteInOutBillByCode(param);
                case "uploadInOutBillInfoAgain":
                    return uploadInOutBillInfoAgain(param);
                case "queryUperEntChkOutInfoWithCode":
                    return queryUperEntChkOutInfoWithCode(param);
                case "queryUperEntChkOutInfoList":
                    return queryUperEntChkOutInfoList(param);
                case "queryCodeRelationFromBillCode":
                    return queryCodeRelationFromBillCode(param);
                case "queryCodeFromBillCode":
                    return queryCodeFromBillCode(param);
                case "queryDrugInfoFromCodeList":
                    return queryDrugInfoFromCodeList(param);
                case "queryCodeRelationFromOneCode":
                    return queryCodeRelationFromOneCode(param);
                case "queryDrugProductList":
                    return queryDrugProductList(param);
                case "synDrugProductList":
                    return synDrugProductList();
                case "synDrugDifferentList":
                    return synDrugDifferentList();
                case "GetUkeyNo":
                    return GetUkeyNo();
                case "ServiceTest":
                    return ServiceTest();
                case "queryDrugInfoFromSeqNo":
                    return queryDrugInfoFromSeqNo(param);
            }
            // A name with no case yields an empty string, which FL_Command still reports as 0 with
            // length 0.
            return "";
        }
        #endregion

        #region 客户端必须最先调用的功能
        /// <summary>
        /// 初始化证书
        /// </summary>
        /// <param name="uKeyPassword">x证书密码</param>
        /// <param name="sKeyPassword">f证书密码</param>
        /// <param name="errorInfo">错误信息</param>
        /// <returns>0 成功 other 失败</returns>
        public static int Init(string uKeyPassword, string sKeyPassword, ref string errorInfo)
        {
            // Passes both passwords to BillInterface.Init and, for a few known return codes,
            // replaces errorInfo with a JSON error in the same retCode/retMessage shape the
            // handlers use. Any other non-zero code keeps whatever errorInfo Init wrote; 0 leaves
            // errorInfo as Init set it.
            int res = -1;
            try
            {
                res = BillInterface.Init(uKeyPassword, sKeyPassword, ref errorInfo);
                // Each recognised code selects one of three fixed messages written in the code's
                // own strings; the numeric code is copied into retCode so the client can still see
                // it.
                if (res == 940598208)
                {
                    errorInfo = "{\"retCode\":" + res + ",\"retDetail\":\"\",\"retMessage\":\"密码错误,数字证书已经锁住,请进行解锁!\",\"retObj\":\"\"}";
                }
                else if (res == 940598213 || res == 940598212 || res == 940598211)
                {
                    errorInfo = "{\"retCode\":" + res + ",\"retDetail\":\"\",\"retMessage\":\"数字证书密码错误!\",\"retObj\":\"\"}";
                }
                else if (res == 1435)
                {
                    errorInfo = "{\"retCode\":" + res + ",\"retDetail\":\"\",\"retMessage\":\"文件证书密码错误!\",\"retObj\":\"\"}";
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return res;
        }
        /// <summary>
        /// 初始化数字证书
        /// </summary>
        /// <param name="uKeyPassword">x证书密码</param>
        /// <param name="uKeyCode">x证书编号</param>
        /// <param name="errorInfo">错误信息</param>
        /// <returns>0 成功 other 失败</returns>
        public static int InitUKey(string uKeyPassword, ref string uKeyCode, ref string errorInfo)
        {
            // Same mapping as Init but for the hardware certificate alone; the key number comes
            // back through uKeyCode. Unlike Init, 1435 gets no special text here.
            int res = -1;
            try
            {
                res = BillInterface.InitUkey(uKeyPassword, ref uKeyCode, ref errorInfo);
                if (res == 940598208)
                {
                    errorInfo = "{\"retCode\":" + res + ",\"retDetail\":\"\",\"retMessage\":\"密码错误,数字证书已经锁住,请进行解锁!\",\"retObj\":\"\"}";
                }
                else if (res == 940598213 || res == 940598212 || res == 940598211)
                {
                    errorInfo = "{\"retCode\":" + res + ",\"retDetail\":\"\",\"retMessage\":\"数字证书密码错误!\",\"retObj\":\"\"}";
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return res;
        }
        /// <summary>
        /// 初始化文件证书
        /// </summary>
        /// <param name="sKeyPassword">f证书密码</param>
        /// <param name="sKeyCode">f证书编号</param>
        /// <param name="errorInfo">错误信息</param>
        /// <returns>0 成功 other 失败</returns>
        public static int InitSKey(string sKeyPassword, ref string sKeyCode, ref string errorInfo)
        {
            // Only 1435 is mapped for the file certificate; other codes keep the errorInfo from
            // InitSkey and the key number comes back through sKeyCode.
            int res = -1;
            try
            {
                res = BillInterface.InitSkey(sKeyPassword, ref sKeyCode, ref errorInfo);
                if (res == 1435)
                {
                    errorInfo = "{\"retCode\":" + res + ",\"retDetail\":\"\",\"retMessage\":\"文件证书加载失败，肯能是密码错误!\",\"retObj\":\"\"}";
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return res;
        }
        /// <summary>
        /// 安装文件证书
        /// </summary>
        /// <param name="uKeyNo">x证书编号</param>
        /// <param name="sKeyNo">f证书编号</param>
        /// <returns>激活结果</returns>
        public static string actSKEY(string uKeyNo, string sKeyNo)
        {
            // Sends both certificate numbers as a small JSON object, logs the raw reply, then acts
            // on retCode: 1000 records the pairing through the update SOAP service, and 1211 or
            // 1212 asks the same service to clear the download record for the hardware key. The
            // platform reply is returned unchanged in every case, and any exception is logged and
            // rethrown.
            TextLog tl = new TextLog();
            try
            {
                //日志打印开始
                tl.CreatLog("-------------------------------------激活证书-------------------------------------" + Environment.NewLine + "调用方法名称：actSKEY" + Environment.NewLine + "传入参数：{\"uKey\":\"" + uKeyNo + "\",\"sKey\":\"" + sKeyNo + "\"}");
                //调用服务
                string rett = BillInterface.actSKEY("{\"uKey\":\"" + uKeyNo + "\",\"sKey\":\"" + sKeyNo + "\"}");
                //日志打印结果
                tl.CreatLog("激活状态：actSKEY调用成功！" + Environment.NewLine + "传出参数：" + rett + Environment.NewLine + Environment.NewLine);

                // The reply must be a JSON object; a reply without retCode makes the indexer
                // return null and ToString throw, which the catch logs and rethrows.
                JObject retJson = (JObject)JsonConvert.DeserializeObject(rett);
                if (retJson["retCode"].ToString() == "1000")//激活成功 非是否激活
                {
                    UpdateServiceSoapClient client = new UpdateServiceSoapClient();
                    client.SaveCertificateRelation(uKeyNo, sKeyNo);
                }
                
                // This check is separate from the 1000 test above, so exactly one or none of the
                // two service calls runs for a given reply.
                if (retJson["retCode"].ToString() == "1212" || retJson["retCode"].ToString() == "1211")
                {
                    UpdateServiceSoapClient client = new UpdateServiceSoapClient();
                    client.ClearUkeyNoDownInfo(uKeyNo);
                }
                return rett;
            }
            catch (Exception ex)
            {
               
                //日志打印结果
                tl.CreatLog("激活状态：激活失败！" + Environment.NewLine+ "异常内容：" + ex.ToString() + Environment.NewLine + Environment.NewLine);
                throw ex;
            }
        }
        /// <summary>
        /// 获取插入的X证书编号
        /// </summary>
        /// <returns></returns>
        static string GetUkeyNo()
        {
            try
            {
                // The key number is not read from the device here; it comes from the static
                // BillInterface.uKey, while the entity name, number and contacts come from the
                // own-entity detail query with an empty filter.
                string entInfo = queryMyEntDetailInfo("{}");
                JObject json = (JObject)JsonConvert.DeserializeObject(entInfo);
                if (json["retCode"].ToString() == "1000")
                {
                    // The entity fields are read from retObj.curRasEntBase; a reply missing that
                    // object throws and ends in the 3001 reply below.
                    string entFullName = json["retObj"]["curRasEntBase"]["entFullName"].ToString();
                    string entSeqNo = json["retObj"]["curRasEntBase"]["entSeqNo"].ToString();
                    JArray rasRelPer = (JArray)json["retObj"]["rasRelPerList"];
                    // Only the first contact in rasRelPerList is used; with an empty list the
                    // three contact fields are sent as empty strings.
                    if (rasRelPer.Count > 0)
                    {
                        // The reply is built by concatenation, with the contact values inserted as
                        // their JSON token text.
                        return "{\"retCode\": 1000,\"retDetail\": \"\",\"retMessage\": \"调用成功\",\"retObj\": {\"UkeyNo\":\"" + DrugSuperviseAPI.BillInterface.uKey + "\",\"entFullName\":\"" + entFullName + "\",\"entSeqNo\":\"" + entSeqNo + "\",\"ContactName\":\"" + rasRelPer[0]["name"] + "\",\"ContactPhone\":\"" + rasRelPer[0]["cellPhone"] + "\",\"ContactTelephone\":\"" + rasRelPer[0]["telephone"] + "\"}}";
                    }
                    else
                    {
                        return "{\"retCode\": 1000,\"retDetail\": \"\",\"retMessage\": \"调用成功\",\"retObj\": {\"UkeyNo\":\"" + DrugSuperviseAPI.BillInterface.uKey + "\",\"entFullName\":\"" + entFullName + "\",\"entSeqNo\":\"" + entSeqNo + "\",\"ContactName\":\"\",\"ContactPhone\":\"\",\"ContactTelephone\":\"\"}}";
                    }
                }
                else
                {
                    // A non-1000 reply from the detail query is passed through unchanged, so the
                    // client sees the platform's own error.
                    return entInfo;
                }
            }
            catch (Exception ex)
            {
                // FilterExceptionMsg removes double quotes and newlines so the exception message
                // can sit inside the retDetail string literal; the other handlers build their 3001
                // replies the same way.
                return "{\"retCode\": 3001,\"retDetail\":\"" + FilterExceptionMsg(ex.Message) + "\",\"retMessage\": \"服务异常\",\"retObj\": null}";
            }
        }
        #endregion

        #region 功能方法
        /// <summary>
        /// 查询等待我处理的往来单位关系
        /// </summary>
        /// <param name="inputJson"></param>
        /// <returns></returns>
        private static string queryMyEntPartnerList(string inputJson)
        {
         // The sync, add and cache-fill code reuse this call with fixed paging bodies rather than
         // client input.
         return BillInterface.queryMyEntPartnerList(inputJson);
        }
        /// <summary>
        /// 同步往来单位列表
        /// </summary>
        /// <returns></returns>
        static string synMyEntPartnerList()
        {
            try
            {
                #region 数据访问对象
                // Rebuilds the EntPartner table from the platform: a one-row query reads
                // totalRecords, the table is cleared, pages of 50 are fetched and inserted, and every stored
                // row is then read back and wrapped in one entPartnerList array. The stored rows
                // are the platform's partner objects as JSON text, which GetEntPartner later turns
                // into EntPartner objects.
                EntPartnerAccess access = new EntPartnerAccess();
                #endregion
               //每次同步往来单位，先将数据库清空，再从文件服务器读取
                string ret = queryMyEntPartnerList("{\"partnerName\": \"\",\"partnerCustomNo\": \"\",\"partnerCapitalName\": \"\",\"partnerSeqNo\": \"\",\"beginDate\": \"\",\"endDate\": \"\",\"curPage\": 1,\"pageSize\": 1,\"orderby\": \"\",\"orderType\": 1}");
                JObject jObj = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(ret);
                if (jObj["retCode"].ToString() == "1000")
                {
                    access.ClearData();
                    // With 120 partners, 120 / 50.0 = 2.4 rounds up to 3 requests for pages 1, 2
                    // and 3; 0 partners gives 0 requests and an empty table.
                    int totalRows = Convert.ToInt32(jObj["retObj"]["pageResponse"]["totalRecords"]);//总记录数
                    int num = (int)Math.Ceiling(totalRows / 50.0);//需要请求的次数
                    int i = 1;
                    while (i <= num)//循环请求
                    {
                        // Pages are numbered from 1 on the platform side, matching i.
                        string re = queryMyEntPartnerList("{\"partnerName\": \"\",\"partnerCustomNo\": \"\",\"partnerCapitalName\": \"\",\"partnerSeqNo\": \"\",\"beginDate\": \"\",\"endDate\": \"\",\"curPage\": " + i + ",\"pageSize\": 50,\"orderby\": \"\",\"orderType\": 1}");
                        JObject reJson = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(re);
                        if (reJson["retCode"].ToString() == "1000")
                        {
                            // Each page becomes one multi-row insert: the first row opens with
                            // select and the rest with union all select, e.g. two partners give
                            // insert into EntPartner(PartnerJson) select '...' union all select
                            // '...'. Each JSON text has its single quotes doubled so it stays
                            // inside its SQL literal.
                            List<JObject> lists = Newtonsoft.Json.JsonConvert.DeserializeObject<List<JObject>>(reJson["retObj"]["entPartnerList"].ToString());
                            StringBuilder strSql = new StringBuilder();
                            strSql.Append("insert into EntPartner(PartnerJson)");
                            foreach (JObject obj in lists)
                            {
                                if (lists.IndexOf(obj) == 0)
                                {
                                    strSql.Append(" select '" + EscapeSqlValue(obj.ToString()) + "'");
                                }
                                else
                                {
                                    strSql.Append(" union all select '" + EscapeSqlValue(obj.ToString()) + "'");
                                }
                            }
                            // The page counter advances only after a 1000 page reply; any other
                            // page reply ends the sync with that reply.
                            access.Insert(strSql.ToString());
                            i++;
                        }
                        else
                        {
                            return re;
                        }
                    }
                    // The reply is built from what is now in the table, not from the page results,
                    // so it shows exactly the stored rows.
                    List<string> partners = access.SelectAll();
                    StringBuilder sql = new StringBuilder();
                    // Stored rows are already JSON, so they are joined with commas as they are and
                    // wrapped as {"entPartnerList": [...]}.
                    if (partners.Count > 0)
                    {
                        sql.Append("{\"entPartnerList\": [");
                        foreach (string str in partners)
                        {
                            if (partners.IndexOf(str) != partners.Count - 1)
                            {
                                sql.Append(str + ",");
                            }
                            else
                            {
                                sql.Append(str);
                            }
                        }
                        sql.Append("]}");
                    }
                    else
                    {
                        sql.Append("{\"entPartnerList\": []}");
                    }
                    string resJson = "{\"retCode\": 1000,\"retDetail\": \"同步成功\",\"retMessage\": \"调用成功\",\"retObj\": " + sql.ToString() + "}";
                    return resJson;
                }
                else if (jObj["retCode"].ToString() == "1001")
                {
                    // 1001 on the size query is answered with a fixed message telling the user to
                    // add partners on the platform first.
                    access.ClearData();
                    return "{\"retCode\": 1001,\"retDetail\": \"\",\"retMessage\": \"当前在监管网您没有添加任何单位，请使用添加功能添加往来单位\",\"retObj\": \"\"}";
                }
                else
                {
                    return ret;
                }
            }
            catch (Exception ex)
            {
                return "{\"retCode\": 3001,\"retDetail\":\"" + FilterExceptionMsg(ex.Message) + "\",\"retMessage\": \"服务异常\",\"retObj\": null}";
            }
        }
        /// <summary>
        /// 查询等待我处理的往来单位关系(客户端调用)
        /// </summary>
        /// <param name="inputJson"></param>
        /// <returns></returns>
        private static string queryMyEntPartnerListQF(string inputJson)
        {
            try
            {
                #region 格式化输入的input
                // Serves partner lists from the local cache instead of the platform and pages in
                // memory. curPage arrives 1-based and is made 0-based; pageSize above 50 is
                // refused with retCode 11.
                JObject input = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(inputJson);
                int curPage = 1;
                Int32.TryParse(input["curPage"].ToString(), out curPage);
                curPage--;
                int pageSize = 15;
                Int32.TryParse(input["pageSize"].ToString(), out pageSize);
                #endregion
                if (pageSize <= 50)
                {
                    // An empty cache triggers a full synMyEntPartnerList first; its reply is not
                    // checked, the cache is simply read again.
                    List<EntPartner> partners = GetEntPartner();
                    if (partners.Count == 0)
                    {
                        synMyEntPartnerList();
                        partners = GetEntPartner();
                    }
                    // Take then Skip selects one page: curPage 2 and pageSize 15 give index 1,
                    // take the first 30, skip 15, leaving partners 16 to 30.
                    IEnumerable<EntPartner> items = partners.Take((curPage + 1) * pageSize).Skip((curPage) * pageSize);
                    if (items.Count() > 0)
                    {
                        // Integer ceiling of count / pageSize: 31 partners at 15 per page give (30
                        // / 15) + 1 = 3 pages, 30 give (29 / 15) + 1 = 2.
                        int totalPages = ((partners.Count - 1) / pageSize) + 1;
                        // The EntPartner objects are reserialised with Newtonsoft defaults, so the
                        // field set follows the EntPartner class, not the platform's original
                        // JSON; both counts are sent as strings.
                        return "{\"retCode\": 1000,\"retDetail\":\"\",\"retMessage\": \"调用成功\",\"retObj\":{\"pageResponse\": {\"totalPages\": \"" + totalPages + "\",\"totalRecords\": \"" + partners.Count + "\"},\"entPartnerList\": " + Newtonsoft.Json.JsonConvert.SerializeObject(items) + "}}";
                    }
                    else
                    {
                        // A page past the end, e.g. curPage 5 with 31 partners at 15, selects
                        // nothing and gets 1001.
                        return "{\"retCode\": 1001,\"retDetail\":\"\",\"retMessage\": \"调用成功，但没有返回值\",\"retObj\": null}";
                    }
                }
                else
                {
                    return "{\"retCode\": 11,\"retDetail\": \"\",\"retMessage\": \"函数参数错误\",\"retObj\": null}";
                }
            }
            catch (Exception ex)
            {
                return "{\"retCode\": 3001,\"retDetail\":\"" + FilterExceptionMsg(ex.Message) + "\",\"retMessage\": \"服务异常\",\"retObj\": null}";
            }
        }
        /// <summary>
        /// 查看往来单位详细信息
        /// </summary>
        /// <param name="inputJson"></param>
        /// <returns></returns>
        private static string queryMyEntDetailInfo(string inputJson)
        {
            return BillInterface.queryMyEntDetailInfo(inputJson);
        }
        /// <summary>
        /// 查询某企业已与它建立往来的所有往来单位关系（简要列表信息）
        /// </summary>
        /// <param name="inputJson"></param>
        /// <returns></returns>
        private static string queryAllEntPartnerList(string inputJson)
        {
            return BillInterface.queryAllEntPartnerList(inputJson);
        }
        /// <summary>
        /// 查询往来单位详细信息
        /// </summary>
        /// <param name="inputJson"></param>
        /// <returns></returns>
        private static string queryMyEntPartnerDetail(string inputJson)
        {
            return BillInterface.queryMyEntPartnerDetail(inputJson);
        }
        /// <summary>
        /// 添加往来单位
        /// </summary>
        /// <param name="inputJson"></param>
        /// <returns></returns>
        private static string modMyEntPartner(string inputJson)
        {
            try
            {
                #region 数据访问对象
                // Adds or edits partners on the platform and mirrors the change in the local
                // cache. Before the platform call, each entry with saveFlag 3 is checked against
                // the cache: a matching partnerSeqNo gives 3006 and a matching non-empty
                // partnerCustomNo gives 3007, so nothing is sent when either clashes. After a 1000
                // reply the in-memory list is updated and the whole table is rewritten.
                EntPartnerAccess access = new EntPartnerAccess();
                #endregion
                // The cache is loaded once here and reused for both the clash checks and the
                // rewrite below.
                List<EntPartner> entPartners = GetEntPartner();

                #region 检查输入的入参是否存在
                JObject input = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(inputJson);
                JArray entList = (JArray)input["entPartner"];
                foreach (var ent in entList)
                {
                    if (ent["saveFlag"].ToString() == "3")//新建往来单位
                    {
                        EntPartner apart = entPartners.Find(e => e.partnerSeqNo == ent["partnerSeqNo"].ToString());
                        if (apart != null)
                        {
                            return "{\"retCode\": 3006,\"retDetail\":\"\",\"retMessage\": \"已存在往来单位信息\",\"retObj\": null}";
                        }
                        // A partner with an empty custom number never counts as a clash, so
                        // several partners may share the empty value.
                        EntPartner bpart = entPartners.Find(e => !string.IsNullOrEmpty(e.partnerCustomNo) && e.partnerCustomNo == ent["partnerCustomNo"].ToString());
                        if (bpart != null)
                        {
                            return "{\"retCode\": 3007,\"retDetail\":\"\",\"retMessage\": \"此自定义编号已经存在\",\"retObj\": null}";
                        }
                    }
                }
                #endregion
                #region 执行调用
                // The client's input is sent unchanged; the checks above only decide whether it is
                // sent.
                string re = BillInterface.modMyEntPartner(inputJson);
                #endregion
                JObject retJson = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(re);
                if (retJson["retCode"].ToString() == "1000")
                {
                    #region 往来单位本地缓存
                    foreach (var ent in entList)
                    {
                        // saveFlag 2 entries only change the custom number of the cached partner
                        // found by partnerSeqNo, if it is cached.
                        if (ent["saveFlag"].ToString() == "2")
                        {
                            EntPartner apart = entPartners.Find(e => e.partnerSeqNo == ent["partnerSeqNo"].ToString());
                            if (apart != null)
                            {
                                apart.partnerCustomNo = ent["partnerCustomNo"].ToString();
                            }
                        }
                        else if (ent["saveFlag"].ToString() == "3")
                        {
                            // A newly added partner is fetched back by its partnerSeqNo with a
                            // one-row query, so the cache holds the platform's full record rather
                            // than the client's input; only the first returned item is used.
                            string entRet = queryMyEntPartnerList("{\"partnerName\": \"\",\"partnerCustomNo\": \"\",\"partnerCapitalName\": \"\",\"partnerSeqNo\": \""+ent["partnerSeqNo"].ToString()+"\",\"beginDate\": \"\",\"endDate\": \"\",\"curPage\": 1,\"pageSize\": 1,\"orderby\": \"\",\"orderType\": 1}");
                            JObject entRetObj = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(entRet);
                            if (entRetObj["retCode"].ToString() == "1000")
                            {
                                List<JObject> lists = Newtonsoft.Json.JsonConvert.DeserializeObject<List<JObject>>(entRetObj["retObj"]["entPartnerList"].ToString());
                                EntPartner apart = Newtonsoft.Json.JsonConvert.DeserializeObject<EntPartner>(lists[0].ToString());
                                entPartners.Add(apart);
                            }
                        }
                    }
                    // The table is cleared and refilled from the in-memory list in one multi-row
                    // insert, the same select / union all select form the sync uses.
                    access.ClearData();
                    StringBuilder strSql = new StringBuilder();
                    strSql.Append("insert into EntPartner(PartnerJson)");
                    foreach (EntPartner obj in entPartners)
                    {
                        if (entPartners.IndexOf(obj) == 0)
                        {
                            strSql.Append(" select '" + EscapeSqlValue(Newtonsoft.Json.JsonConvert.SerializeObject(obj)) + "'");
                        }
                        else
                        {
                            strSql.Append(" union all select '" + EscapeSqlValue(Newtonsoft.Json.JsonConvert.SerializeObject(obj)) + "'");
                        }
                    }
                    access.Insert(strSql.ToString());
                    #endregion
                }
                // The platform's reply is returned whether or not the cache was rewritten.
                return re;
            }
            catch (Exception ex)
            {
                return "{\"retCode\": 3001,\"retDetail\":\"" + FilterExceptionMsg(ex.Message) + "\",\"retMessage\": \"服务异常\",\"retObj\": null}";
            }
        }
        /// <summary>
        /// 删除往来单位
        /// </summary>
        /// <param name="inputJson"></param>
        /// <returns></returns>
        private static string deleteMyEntPartner(string inputJson)
        {
            try
            {
                // The platform delete runs first and the cache changes only on a 1000 reply. Each
                // partnerSeqNo in partnerLists is removed from the in-memory list, then the table
                // is cleared and rewritten from what is left.
                string re = BillInterface.deleteMyEntPartner(inputJson);
                JObject retJson = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(re);
                if (retJson["retCode"].ToString() == "1000")
                {
                    EntPartnerAccess access = new EntPartnerAccess();
                    List<EntPartner> entPartners = GetEntPartner();
                    JObject input = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(inputJson);
                    JArray entList = (JArray)input["partnerLists"];
                    foreach (var entNo in entList)
                    {
                        // A number with no cached partner makes Find return null, and List.Remove
                        // of null removes nothing, so unknown numbers are skipped.
                        entPartners.Remove(entPartners.Find(e => e.partnerSeqNo == entNo["partnerSeqNo"].ToString()));
                    }
                    access.ClearData();
                    StringBuilder strSql = new StringBuilder();
                    strSql.Append("insert into EntPartner(PartnerJson)");
                    foreach (EntPartner obj in entPartners)
                    {
                        if (entPartners.IndexOf(obj) == 0)
                        {
                            strSql.Append(" select '" + EscapeSqlValue(Newtonsoft.Json.JsonConvert.SerializeObject(obj)) + "'");
                        }
                        else
                        {
                            strSql.Append(" union all select '" + EscapeSqlValue(Newtonsoft.Json.JsonConvert.SerializeObject(obj)) + "'");
                        }
                    }
                    if (entPartners.Count == 0)
                    {
                        return re;
                    }
                    access.Insert(strSql.ToString());
                }
                return re;
            }
            catch (Exception ex)
            {
                return "{\"retCode\": 3001,\"retDetail\":\"" + FilterExceptionMsg(ex.Message) + "\",\"retMessage\": \"服务异常\",\"retObj\": null}";
            }
        }
        /// <summary>
        /// 上报出入库单据请求
        /// </summary>
        /// <param name="inputJson"></param>
        /// <returns></returns>
        private static string uploadInOutBillInfo(string inputJson)
        {
            try
            {
                #region 数据访问对象
                // Upload order: refuse a billCode already recorded, build the XML file and the
                // platform request from the own-entity detail and the client bill, store the
                // input, send, then store the reply with a short message. The input is stored
                // before sending, so a row with the file path and request exists even when the
                // send fails; the resend methods read those columns back.
                UploadBillAccess upload = new UploadBillAccess();
                #endregion

                JObject uploadObj = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(inputJson);
                //判断单据号是否重复
                if (upload.CheckBillCodeRepeat(uploadObj["uploadBillInfo"]["billCode"].ToString()))
                {
                    #region 生成企业信息
                    // The own-entity detail supplies the entity type and the own side of the
                    // sender/receiver fields in the request.
                    string entInfo = queryMyEntDetailInfo("{}");
                    #endregion

                    #region 开始生成XML文件
                    string newUpLoadJson = string.Empty;
                    string filepath = uploadCreateXml(entInfo,inputJson,out newUpLoadJson);
                    // An empty path means uploadCreateXml stopped early and put its error reply in
                    // newUpLoadJson, which is returned unchanged.
                    if (string.IsNullOrEmpty(filepath))
                    {
                        return newUpLoadJson;
                    }
                    #endregion

                    #region 样本数据保存
                    // Three forms of the bill are stored: the client's input, the file path and
                    // the request actually sent to the platform.
                    upload.InsertUploadInParam(uploadObj["uploadBillInfo"]["billCode"].ToString(), inputJson, filepath, newUpLoadJson);
                    #endregion

                    #region 调用监管上传方法
                    string outString = DrugSuperviseAPI.BillInterface.uploadInOutBillInfo(newUpLoadJson);
                    #endregion

                    #region 样本数据保存
                    JObject msgObj = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(outString);
                    string msg = string.Empty;
                    // msg is succeed for 1000, else a fixed text from GetNormalInfo for a few
                    // codes, else retMessage and retDetail joined by two spaces; e.g. 1425 yields
                    // the network-fault text and 1999 the platform's own message.
                    if (msgObj["retCode"].ToString() == "1000")
                    {
                        msg = "succeed";
                    }
                    if (string.IsNullOrEmpty(msg))
                    {
                        msg = GetNormalInfo(msgObj["retCode"].ToString());
                        if (string.IsNullOrEmpty(msg))
                        {
                            msg = msgObj["retMessage"].ToString() + "  " + msgObj["retDetail"].ToString();
                        }
                    }
                    // The raw reply and the short message are stored against the billCode; the
                    // platform reply is then returned to the client unchanged.
                    upload.InsertUploadResponse(outString, msg, uploadObj["uploadBillInfo"]["billCode"].ToString());
                    #endregion
                    return outString;
                }
                else
                {
                    return "{\"retCode\": 3002,\"retDetail\": \"\",\"retMessage\": \"单据号重复\",\"retObj\": null}";
                }
            }
            catch (Exception ex)
            {
                return "{\"retCode\": 3001,\"retDetail\":\"" + FilterExceptionMsg(ex.Message) + "\",\"retMessage\": \"服务异常\",\"retObj\": null}";
            }
        }
        
        /// <summary>
        /// 查询上报记录
        /// </summary>
        /// <param name="inputJson"></param>
        /// <returns></returns>
        private static string queryInOutBillInfoByDate(string inputJson)
        {
            try
            {
                // Pages through locally recorded uploads in a date range and builds the reply by
                // concatenation from three stored JSON columns: UploadInParam (the request sent),
                // QueryProcessStateResponse (the latest process query reply) and InParam (the
                // client's original input). Pages are made 0-based as in the partner query and
                // sizes over 50 give 11.
                JObject obj = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(inputJson);
                int curPage = 1;
                Int32.TryParse(obj["curPage"].ToString(), out curPage);
                curPage--;
                int pageSize = 15;
                Int32.TryParse(obj["pageSize"].ToString(), out pageSize);
                if (pageSize <= 50)
                {
                    UploadBillAccess upload = new UploadBillAccess();
                    // The date strings from the input go to the access layer as they are; their
                    // format is not checked here.
                    DataTable dt = upload.GetBillByDate(obj["beginDate"].ToString(), obj["endDate"].ToString(), curPage, pageSize);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        StringBuilder sql = new StringBuilder();
                        sql.Append("{\"retCode\": 1000,\"retDetail\":\"\",\"retMessage\": \"调用成功\",\"retObj\":{\"entChkInInfoLists\": [");
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            JObject uploadInParam = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(dt.Rows[i]["UploadInParam"].ToString());
                            // Only the first uploadInBillInfo entry is read, as uploadCreateXml
                            // builds requests with exactly one entry.
                            JArray uploadInBillInfo = (JArray)uploadInParam["uploadInBillInfo"];

                            JObject inParam = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(dt.Rows[i]["InParam"].ToString());

                            // In the request built by uploadCreateXml, entSeqNoSend and
                            // entSeqNoRecv hold names while partnerIdSend and partnerIdRecv hold
                            // sequence numbers, so the Name fields here read the entSeqNo fields
                            // and the Id fields read the partnerId fields.
                            sql.Append("{\"billCode\": \""+uploadInBillInfo[0]["billCode"]+"\",\"billType\": \""+uploadInBillInfo[0]["dataType"]+ "\",\"entSendName\": \"" + uploadInBillInfo[0]["entSeqNoSend"] + "\",\"entSendId\": \"" + uploadInBillInfo[0]["partnerIdSend"] + "\",\"entRecvName\": \"" + uploadInBillInfo[0]["entSeqNoRecv"] + "\",\"entRecvId\": \"" + uploadInBillInfo[0]["partnerIdRecv"] + "\",\"billInOutDate\": \"" + uploadInBillInfo[0]["billInOutDate"] + "\",");
                            JObject msgObj = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(dt.Rows[i]["QueryProcessStateResponse"].ToString());
                            JArray processlists = null;
                            // When the stored process reply parses to null, noteInfo is left
                            // empty; otherwise only the first process entry's noteInfo is shown.
                            if (msgObj!=null)
                            {
                                processlists = (JArray)msgObj["retObj"]["chkInoutProcessLists"]["chkInoutProcessResponse"];
                            }
                            sql.Append("\"uploadState\":\"" +dt.Rows[i]["UploadState"].ToString() + "\",\"uploadDate\":\"" + dt.Rows[i]["UploadDate"].ToString() + "\",\"processState\": \"" + dt.Rows[i]["ProcessState"].ToString() + "\",\"processNoteInfo\": \"" + (processlists == null ? "" : processlists[0]["noteInfo"].ToString()) + "\",\"processDate\": \"" + dt.Rows[i]["ProcessDate"].ToString() + "\",");
                            // userId and comment come from the client's original input, not from
                            // the request that was sent.
                            sql.Append("\"userId\": " + Newtonsoft.Json.JsonConvert.ToString((string)inParam["uploadBillInfo"]["userId"]) + ",");
                            sql.Append("\"comment\": " + Newtonsoft.Json.JsonConvert.ToString((string)inParam["uploadBillInfo"]["comment"]) + "}");
                            if (i != dt.Rows.Count - 1)
                            {
                                sql.Append(",");
                            }
                        }
                        // The total covers the whole date range, not just this page, and feeds the
                        // page count.
                        int total = upload.GetBillCountByDate(obj["beginDate"].ToString(), obj["endDate"].ToString());
                        // Same ceiling as the partner paging: 31 bills at 15 per page give (30 /
                        // 15) + 1 = 3 pages.
                        int totalpage = ((total - 1) / pageSize) + 1;
                        sql.Append("],\"pageResponse\": {\"totalPages\": \"" + totalpage + "\",\"totalRecords\": \"" + total + "\"}}}");
                        return sql.ToString();
                    }
                    else
                    {
                        return "{\"retCode\": 1001,\"retDetail\":\"\",\"retMessage\": \"调用成功，但没有返回值\",\"retObj\": null}";
                    }
                }
                else
                {
                    return "{\"retCode\": 11,\"retDetail\": \"\",\"retMessage\": \"函数参数错误\",\"retObj\": null}";
                }
            }
            catch (Exception ex)
            {
                return "{\"retCode\": 3001,\"retDetail\":\"" + FilterExceptionMsg(ex.Message) + "\",\"retMessage\": \"服务异常\",\"retObj\": null}";
            }
        }
        /// <summary>
        /// 查询入库单明细 
        /// </summary>
        /// <param name="inputJson"></param>
        /// <returns></returns>
        private static string queryDrugInfoFromBillCode(string inputJson)
        {
            return BillInterface.queryDrugInfoFromBillCode(inputJson);
        }
        /// <summary>
        /// 删除上报记录
        /// </summary>
        /// <param name="inputJson"></param>
        /// <returns></returns>
        private static string deleteInOutBillByCode(string inputJson)
        {
            try
            {
                // Deletes the local record only; nothing is sent to the platform. The record is
                // removed only when IsHaveUnUpload returns false for the billCode; otherwise the
                // reply is 3004.
                JObject obj = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(inputJson);
                UploadBillAccess upload = new UploadBillAccess();
                if (!upload.IsHaveUnUpload(obj["billCode"].ToString()))
                {
                    upload.DeleteBillInfo(obj["billCode"].ToString());
                    return "{\"retCode\": 1000,\"retDetail\": \"\",\"retMessage\": \"调用成功\",\"retObj\": null}";
                }
                else
                {
                    return "{\"retCode\": 3004,\"retDetail\": \"\",\"retMessage\": \"单据未找到\",\"retObj\": null}";
                }
            }
            catch (Exception ex)
            {
                return "{\"retCode\": 3001,\"retDetail\":\"" + FilterExceptionMsg(ex.Message) + "\",\"retMessage\": \"服务异常\",\"retObj\": null}";
            }
        }
        /// <summary>
        /// 重新上报出入库单据
        /// </summary>
        /// <param name="inputJson"></param>
        /// <returns></returns>
        private static string uploadInOutBillInfoAgain(string inputJson)
        {
            // The exact text {} resends every bill GetAllUnUploadBill returns and answers 1000 for
            // the batch; any other input resends the one bill named by billCode and returns the
            // platform's reply. Spaces inside the braces make the text differ from {}, which leads
            // to the billCode branch.
            if (inputJson == "{}")
            {
                try
                {
                    UploadBillAccess upload = new UploadBillAccess();
                    DataTable dt = upload.GetAllUnUploadBill();
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            #region  上报新文件
                            string filepathNew = dt.Rows[i]["UploadFileName"].ToString();
                            string _filepathNew = string.Empty;
                            // Timer resends copy the file to a name with a space, a and a number
                            // before .xml (see AgainUploadBillInfo); cutting at the first space-a
                            // restores the base name, e.g. <base> a3.xml becomes <base>.xml. The
                            // timestamp in the base name has its own space, but it is followed by
                            // a digit, so it does not match.
                            int idx = filepathNew.IndexOf(" a");
                            if (idx > 0)
                            {
                                _filepathNew = filepathNew.Substring(0, idx) + ".xml";
                            }
                            else
                            {
                                _filepathNew = filepathNew;
                            }
                            // The base file is recreated from the stored copy only when it is
                            // missing; an existing base file is sent as it is.
                            if (!File.Exists(_filepathNew))
                            {
                                File.Copy(filepathNew, _filepathNew);
                            }
                            string uploadInParam = dt.Rows[i]["UploadInParam"].ToString();
                            JObject reUpJson = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(uploadInParam);
                            JArray inBillInfo = (JArray)reUpJson["uploadInBillInfo"];
                            // Only the first uploadInBillInfo entry carries the file name;
                            // uploadCreateXml always builds exactly one.
                            inBillInfo[0]["uploadFileName"] = _filepathNew;
                            //重新上报
                            string outString = DrugSuperviseAPI.BillInterface.uploadInOutBillInfo(reUpJson.ToString());
                            JObject msgObj = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(outString);
                            string msg = string.Empty;
                            if (msgObj["retCode"].ToString() == "1000")
                            {
                                msg = "succeed";
                            }
                            else
                            {
                                msg = msgObj["retMessage"].ToString() + "  " + msgObj["retDetail"].ToString();
                            }
                            // The last argument is where AgainUploadBillInfo passes its request
                            // count; passing 1 here restarts that count after a manual resend.
                            upload.UpdateUploadInParam(dt.Rows[i]["BillCode"].ToString(), reUpJson.ToString(), outString, msg, _filepathNew, 1);
                            #endregion
                        }
                        // The batch reply is 1000 even when single sends inside it failed; each
                        // bill's own outcome is stored by UpdateUploadInParam.
                        return "{\"retCode\": 1000,\"retDetail\": \"\",\"retMessage\": \"调用成功\",\"retObj\": null}";
                    }
                    else
                    {
                        return "{\"retCode\": 3004,\"retDetail\": \"\",\"retMessage\": \"单据未找到\",\"retObj\": null}";
                    }
                }
                catch (Exception ex)
                {
                    return "{\"retCode\": 3001,\"retDetail\":\"" + FilterExceptionMsg(ex.Message) + "\",\"retMessage\": \"服务异常\",\"retObj\": null}";
                }
            }
            else
            {
                try
                {
                    JObject obj = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(inputJson);
                    UploadBillAccess upload = new UploadBillAccess();
                    // The same renaming and resend steps as the batch branch are applied to the
                    // first row returned for the billCode.
                    DataTable dt = upload.GetUnUploadBillByCode(obj["billCode"].ToString());
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        #region  上报新文件
                        string filepathNew = dt.Rows[0]["UploadFileName"].ToString();
                        string _filepathNew = string.Empty;
                        int idx = filepathNew.IndexOf(" a");
                        if (idx > 0)
                        {
                            _filepathNew = filepathNew.Substring(0, idx) + ".xml";
                        }
                        else
                        {
                            _filepathNew = filepathNew;
                        }
                        if (!File.Exists(_filepathNew))
                        {
                            File.Copy(filepathNew, _filepathNew);
                        }
                        string uploadInParam = dt.Rows[0]["UploadInParam"].ToString();
                        JObject reUpJson = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(uploadInParam);
                        JArray inBillInfo = (JArray)reUpJson["uploadInBillInfo"];
                        inBillInfo[0]["uploadFileName"] = _filepathNew;
                        //重新上报
                        string outString = DrugSuperviseAPI.BillInterface.uploadInOutBillInfo(reUpJson.ToString());
                        JObject msgObj = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(outString);
                        string msg = string.Empty;
                        if (msgObj["retCode"].ToString() == "1000")
                        {
                            msg = "succeed";
                        }
                        else
                        {
                            msg = msgObj["retMessage"].ToString() + "  " + msgObj["retDetail"].ToString();
                        }
                        upload.UpdateUploadInParam(dt.Rows[0]["BillCode"].ToString(), reUpJson.ToString(), outString, msg, _filepathNew, 1);
                        #endregion
                        // The single-bill branch returns the platform reply itself, unlike the
                        // batch branch.
                        return outString;
                    }
                    else
                    {
                        return "{\"retCode\": 3004,\"retDetail\": \"\",\"retMessage\": \"单据未找到\",\"retObj\": null}";
                    }
                }
                catch (Exception ex)
                {
                    return "{\"retCode\": 3001,\"retDetail\":\"" + FilterExceptionMsg(ex.Message) + "\",\"retMessage\": \"服务异常\",\"retObj\": null}";
                }
            }
        }
        /// <summary>
        /// 查询未处理的出库单 
        /// </summary>
        /// <param name="inputJson"></param>
        /// <returns></returns>
        private static string queryUperEntChkOutInfoWithCode(string inputJson)
        {
            // The sender id from the client is translated to the partner's refEntSeqNo with
            // TransRefEntNo before the platform query; an id not found in the cache gives 3003
            // without a platform call. This handler has no catch, so a parse error reaches
            // FL_Command, which returns -1.
            JObject obj = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(inputJson);
            string entNo = TransRefEntNo(obj["entSendId"].ToString());
            if (string.IsNullOrEmpty(entNo))
            {
                return "{\"retCode\": 3003,\"retDetail\": \"\",\"retMessage\": \"当前单据的发货方还未加入您的往来单位，请到星河的【电子监管码往来单位查询】功能或者 【药品监管系统客户端】的【往来单位查询】中 添加该单位\",\"retObj\": null}";
            }
            // Only entSendId is replaced; every other field is reserialised as parsed.
            obj["entSendId"] = entNo;
            return BillInterface.queryUperEntChkOutInfoWithCode(JsonConvert.SerializeObject(obj));
        }
        /// <summary>
        /// 查询未处理的入库通知单 
        /// </summary>
        /// <param name="inputJson"></param>
        /// <returns></returns>
        private static string queryUperEntChkOutInfoList(string inputJson)
        {
            return BillInterface.queryUperEntChkOutInfoList(inputJson);
        }
        /// <summary>
        /// 根据药品编码查询药品关联码 
        /// </summary>
        /// <param name="inputJson"></param>
        /// <returns></returns>
        private static string queryCodeRelationFromBillCode(string inputJson)
        {
            return BillInterface.queryCodeRelationFromBillCode(inputJson);
        }
        /// <summary>
        /// 根据单据号查询上报的条码
        /// </summary>
        /// <param name="inputJson"></param>
        /// <returns></returns>
        private static string queryCodeFromBillCode(string inputJson)
        { 
            try
            {
                // Answers from the local record, not the platform: the stored InParam (the client
                // input) is read as QF_Upload and only its List of codes is returned.
                JObject parseJson = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(inputJson);
                UploadBillAccess upload = new UploadBillAccess();
                DataTable dt = upload.GetBillInfoByCode(parseJson["billCode"].ToString());
                if (dt.Rows.Count>0)
                {
                    string reUpJson = dt.Rows[0]["InParam"].ToString();
                    QF_Upload upJson = Newtonsoft.Json.JsonConvert.DeserializeObject<QF_Upload>(reUpJson);
                    // List is reserialised through the QF_Upload model, so only fields that model
                    // maps come back.
                    return "{\"retCode\": 1000,\"retDetail\": \"\",\"retMessage\": \"调用成功\",\"retObj\": {\"List\":" + Newtonsoft.Json.JsonConvert.SerializeObject(upJson.List) + "}}";
                }
                else
                {
                    return "{\"retCode\": 3004,\"retDetail\": \"\",\"retMessage\": \"单据未找到\",\"retObj\": null}";
                }
            }
            catch (Exception ex)
            {
                return "{\"retCode\": 3001,\"retDetail\":\"" + FilterExceptionMsg(ex.Message) + "\",\"retMessage\": \"服务异常\",\"retObj\": null}";
            }
        }
        /// <summary>
        /// 批量查询条码对应的药品信息 
        /// </summary>
        /// <param name="inputJson"></param>
        /// <returns></returns>
        private static string queryDrugInfoFromCodeList(string inputJson)
        {
            return BillInterface.queryDrugInfoFromCodeList(inputJson);
        }
        /// <summary>
        /// 根据条码查是否关联关系
        /// </summary>
        /// <param name="inputJson"></param>
        /// <returns></returns>
        private static string queryCodeRelationFromOneCode(string inputJson)
        {
            return BillInterface.queryCodeRelationFromOneCode(inputJson);
        }
        /// <summary>
        /// 查询药品基础数据
        /// </summary>
        /// <param name="inputJson"></param>
        /// <returns></returns>
        private static string queryDrugProductList(string inputJson)
        {
            return BillInterface.queryDrugProductList(inputJson);    
        }
        /// <summary>
        /// 药品目录基础数据同步
        /// </summary>
        /// <returns></returns>
        private static string synDrugProductList()
        {
            // Full catalogue sync that can resume across runs. A one-row query gives totalRecords,
            // the page count is saved, the loop starts at the page number stored by the last run,
            // and the next page number is saved after each handled page, so an interrupted run
            // continues where it stopped. currenttime only feeds the exception log.
            TextLog tl = new TextLog();
            int currenttime = -1;
            try
            {
                #region 数据存取对象
                DrugProductAccess access = new DrugProductAccess();
                #endregion

                string re = queryDrugProductList("{\"authorizedNo\": \"\",\"physicName\": \"\",\"beginDate\": \"\",\"endDate\": \"\",\"orderBy\": \"\",\"orderType\": 1,\"curPage\": 1,\"pageSize\": 1}");
               
                #region 打印请求信息
                tl.CreatLog("药品目录基础数据同步首次请求：" + Environment.NewLine + "方法返回：" + re + Environment.NewLine + Environment.NewLine);
                #endregion

                JObject jObj = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(re);
                if (jObj["retCode"].ToString() == "1000")
                {
                    int totalRows = Convert.ToInt32(jObj["retObj"]["pageResponse"]["totalRecords"]);//总记录数
                    // 3,120 products / 50.0 = 62.4 rounds up to 63 pages.
                    int num = (int)Math.Ceiling(totalRows / 50.0);//需要请求的次数
                    access.SaveSynDrugTotalNum(num);
                    // The start page comes from storage, not from 1, so a finished run followed by
                    // a new one starts after the last saved page.
                    int currentSaveTime = access.GetSynDrugCurrentTime();
                    // _1424Time counts consecutive pages answered with 1423, 1424, 1425 or 1426; a
                    // 1000 or 1001 reply resets it, and the third in a row stops the run with 3005
                    // while the saved page stays at the failing one. Any other reply stops the run
                    // at once and is returned as it is.
                    int _1424Time = 0;
                    int i = currentSaveTime;
                    while (i <= num)//循环请求
                    {
                        currenttime = i;
                        string re2 = queryDrugProductList("{\"authorizedNo\": \"\",\"physicName\": \"\",\"beginDate\": \"\",\"endDate\": \"\",\"orderBy\": \"\",\"orderType\": 1,\"curPage\": " + i + ",\"pageSize\": 50}");
                        #region 打印请求信息
                        tl.CreatLog("药品目录基础数据同步第" + i + "次：" + Environment.NewLine+"方法返回：" + re2 + Environment.NewLine + Environment.NewLine);
                         #endregion
                        JObject reJson = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(re2);
                        if (reJson["retCode"].ToString() == "1000")
                        {
                            #region  药品信息入库
                            List<DrugProduct> lists = Newtonsoft.Json.JsonConvert.DeserializeObject<List<DrugProduct>>(reJson["retObj"]["productList"].ToString());
                            string strWhere = string.Empty;
                            StringBuilder strSql = new StringBuilder();
                            // Each product sub type becomes one DrugInfo row: the eight
                            // product-level values in strWhere are repeated before the sub type's
                            // own nine values, matching the 17 listed columns.
                            strSql.Append("insert into DrugInfo(productCode,physicName,productName,drugType, drugTypeName,refEntId,entName,updateDate,approveNo,prodSeqNo, subTypeNo,drugEntBaseInfoId,prepnSpec,prepnDesc,prepnUnit,packageSpec,packUnit)");
                            StringBuilder strSql2 = new StringBuilder();
                            strSql2.Append("insert into DrugRelationCode(prodSeqNo,pkgRatio,resCode,codeLevel,codePrefix)");
                            int resCodeNum = 0;
                            foreach (DrugProduct drug in lists)
                            {
                                // entName goes through FilterSQLiteChar, which doubles quotes like
                                // EscapeSqlValue but calls Replace directly on the string.
                                strWhere = " '" + EscapeSqlValue(drug.productCode) + "','" + EscapeSqlValue(drug.physicName) + "','" + EscapeSqlValue(drug.productName) + "','" + EscapeSqlValue(drug.drugType) + "','" + EscapeSqlValue(drug.drugTypeName) + "','" + EscapeSqlValue(drug.refEntId) + "','" + FilterSQLiteChar(drug.entName) + "','" + EscapeSqlValue(drug.updateDate) + "'";
                                foreach (DrugSubType subType in drug.subTypeList)
                                {
                                    // Only the first sub type of the first product opens with
                                    // select; every other row is appended with union all select.
                                    if (lists.IndexOf(drug) == 0 && drug.subTypeList.IndexOf(subType) == 0)
                                    {
                                        strSql.Append(" select " + strWhere + ",'" + EscapeSqlValue(subType.approveNo) + "','" + EscapeSqlValue(subType.prodSeqNo) + "','" + EscapeSqlValue(subType.subTypeNo) + "','" + EscapeSqlValue(subType.drugEntBaseInfoId) + "','" + EscapeSqlValue(subType.prepnSpec) + "','" + EscapeSqlValue(subType.prepnDesc) + "','" + EscapeSqlValue(subType.prepnUnit) + "','" + EscapeSqlValue(subType.packageSpec) + "','" + EscapeSqlValue(subType.packUnit) + "'");
                                    }
                                    else
                                    {
                                        strSql.Append(" union all select " + strWhere + ",'" + EscapeSqlValue(subType.approveNo) + "','" + EscapeSqlValue(subType.prodSeqNo) + "','" + EscapeSqlValue(subType.subTypeNo) + "','" + EscapeSqlValue(subType.drugEntBaseInfoId) + "','" + EscapeSqlValue(subType.prepnSpec) + "','" + EscapeSqlValue(subType.prepnDesc) + "','" + EscapeSqlValue(subType.prepnUnit) + "','" + EscapeSqlValue(subType.packageSpec) + "','" + EscapeSqlValue(subType.packUnit) + "'");
                                    }
                                    // Each code under a sub type becomes one DrugRelationCode row
                                    // keyed by the sub type's prodSeqNo.
                                    foreach (DrugResCode resCode in subType.resCodeList)
                                    {
                                        if (resCodeNum == 0)
                                        {
                                            strSql2.Append(" select " + "'" + EscapeSqlValue(subType.prodSeqNo) + "','" + EscapeSqlValue(resCode.pkgRatio) + "','" + EscapeSqlValue(resCode.resCode) + "','" + EscapeSqlValue(resCode.codeLevel) + "','" + EscapeSqlValue(resCode.codePrefix) + "'");
                                        }
                                        else
                                        {
                                            strSql2.Append(" union all select " + "'" + EscapeSqlValue(subType.prodSeqNo) + "','" + EscapeSqlValue(resCode.pkgRatio) + "','" + EscapeSqlValue(resCode.resCode) + "','" + EscapeSqlValue(resCode.codeLevel) + "','" + EscapeSqlValue(resCode.codePrefix) + "'");
                                        }
                                        resCodeNum++;
                                        #region  500条数限制发送一次
                                        // Code rows are flushed every 500, keeping each statement
                                        // to at most 500 rows: the builder restarts with the
                                        // insert header and resCodeNum returns to 0, so the next
                                        // row opens with select. A page with 1,203 code rows runs
                                        // inserts of 500 and 500 in the loop, and the last 203 go
                                        // out after it.
                                        if (resCodeNum == 500)
                                        {
                                            access.ExecuteSQL(strSql2.ToString());
                                            strSql2.Clear();
                                            strSql2.Append("insert into DrugRelationCode(prodSeqNo,pkgRatio,resCode,codeLevel,codePrefix)");
                                            resCodeNum = 0;
                                        }
                                        #endregion
                                    }
                                }
                            }
                            tl.CreatLog("**************************************resCodeNum:" + resCodeNum);
                            // DrugInfo rows for the whole page go in one statement with no row
                            // limit, followed by the remaining code rows, if any.
                            access.ExecuteSQL(strSql.ToString());
                            if (resCodeNum > 0)
                            {
                                access.ExecuteSQL(strSql2.ToString());
                            }
                            // On the last page the incremental sync's start time is set to now, so
                            // synDrugDifferentList later asks only for changes after this full
                            // load.
                            if (i == num)
                            {
                                access.SaveSynDrugDifferentLastTime(DateTime.Now);
                            }
                            i++;
                            // i is saved after incrementing, so the stored value is the next page
                            // to fetch; after the last page it is num + 1.
                            access.SaveSynDrugCurrentTime(i);
                            _1424Time = 0;
                            #endregion
                        }
                        // 1001 (no data on this page) moves on to the next page the same way a
                        // stored page does.
                        if (reJson["retCode"].ToString() == "1001")
                        {
                            i++;
                            access.SaveSynDrugCurrentTime(i);
                            _1424Time = 0;
                        }
                        if (reJson["retCode"].ToString() == "1423" || reJson["retCode"].ToString() == "1424" || reJson["retCode"].ToString() == "1425" || reJson["retCode"].ToString() == "1426")
                        {
                            _1424Time++;
                        }
                        else if (reJson["retCode"].ToString() != "1000" && reJson["retCode"].ToString() != "1001")
                        {
                            return re2;
                        }
                        if (_1424Time == 3)
                        {
                            // The reported page is the one that failed, since i was not advanced
                            // for it.
                            return "{\"retCode\": 3005,\"retDetail\": \"药品目录基础数据第" + i + "次同步，由于网络原因失败！请稍后再试...\",\"retMessage\": \"同步中断\",\"retObj\": null}";
                        }
                    }
                    return "{\"retCode\": 1000,\"retDetail\": \"同步成功\",\"retMessage\": \"调用成功\",\"retObj\": null}";
                }
                else
                {
                    // A failing size query is returned unchanged and no counters are saved.
                    return re;
                }
            }
            catch (Exception ex)
            {
                #region 打印请求异常信息
                tl.CreatLog("药品目录基础数据同步第" + currenttime + "次：" + Environment.NewLine + "异常信息："+ex.Message + Environment.NewLine + Environment.NewLine);
                #endregion
                return "{\"retCode\": 3001,\"retDetail\":\"" + FilterExceptionMsg(ex.Message) + "\",\"retMessage\": \"服务异常\",\"retObj\": null}";
            }
        }
        /// <summary>
        /// 药品目录增量数据同步
        /// </summary>
        /// <returns></returns>
        public static string synDrugDifferentList()
        {
            // Incremental catalogue sync over the window from the stored last sync time to now.
            // Unlike the full sync it starts at page 1 on every run, replaces products already
            // stored, and moves the stored start time to the end of this window only after the
            // last page, so a stopped run repeats the same window next time with a later end.
            TextLog tl = new TextLog();
            int totalnum = -1;
            int currenttime = -1;
            try
            {
                #region 数据存取对象
                DrugProductAccess access = new DrugProductAccess();
                #endregion
                DateTime startDateTime = access.GetSynDrugDifferentLastTime();
                DateTime endDateTime = DateTime.Now;
                // DateTime.MinValue stands for no stored start time; the reply then is a plain
                // text message, not the JSON shape used elsewhere.
                if (startDateTime == DateTime.MinValue)
                {
                    tl.CreatLog("药品目录增量数据同步，开始时间错误！" + Environment.NewLine + Environment.NewLine);
                    return "药品目录增量数据同步，开始时间错误！";
                }
                // Both window ends are sent as yyyy-MM-dd HH:mm:ss in 24-hour form, with the same
                // endDateTime on every page request of this run.
                string re = queryDrugProductList("{\"authorizedNo\": \"\",\"physicName\": \"\",\"beginDate\": \"" + startDateTime.ToString("yyyy-MM-dd HH:mm:ss") + "\",\"endDate\": \"" + endDateTime.ToString("yyyy-MM-dd HH:mm:ss") + "\",\"orderBy\": \"\",\"orderType\": 1,\"curPage\": 1,\"pageSize\": 1}");
              
                #region 打印请求信息
                tl.CreatLog("药品目录增量数据同步首次请求：" + Environment.NewLine + "方法返回：" + re + Environment.NewLine + Environment.NewLine);
                #endregion
                JObject jObj = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(re);
                if (jObj["retCode"].ToString() == "1000")
                {
                    int totalRows = Convert.ToInt32(jObj["retObj"]["pageResponse"]["totalRecords"]);//总记录数
                    totalnum = (int)Math.Ceiling(totalRows / 50.0);//需要请求的次数
                    access.SaveSynDrugDifferentTotalNum(totalnum);
                    int _1424Time = 0;
                    // i starts at 1 on every run regardless of any counter saved by
                    // SaveSynDrugDifferentCurrentTime.
                    int i = 1;
                    while (i <= totalnum)//循环请求
                    {
                        currenttime = i;
                        string re2 = queryDrugProductList("{\"authorizedNo\": \"\",\"physicName\": \"\",\"beginDate\": \"" + startDateTime.ToString("yyyy-MM-dd HH:mm:ss") + "\",\"endDate\": \"" + endDateTime.ToString("yyyy-MM-dd HH:mm:ss") + "\",\"orderBy\": \"\",\"orderType\": 1,\"curPage\": " + i + ",\"pageSize\": 50}");
                        #region 打印请求信息
                        tl.CreatLog("药品目录增量数据同步," + DateTime.Now.ToString("yyyy-MM-dd")+"日需同步总数："+totalnum + Environment.NewLine + "当前第" + i + "次：" + Environment.NewLine + "方法返回：" + re2 + Environment.NewLine + Environment.NewLine);
                        #endregion
                        JObject reJson = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(re2);
                        if (reJson["retCode"].ToString() == "1000")
                        {
                            #region  药品信息入库
                            List<DrugProduct> lists = Newtonsoft.Json.JsonConvert.DeserializeObject<List<DrugProduct>>(reJson["retObj"]["productList"].ToString());
                            string strWhere = string.Empty;
                            StringBuilder strSql = new StringBuilder();
                            strSql.Append("insert into DrugInfo(productCode,physicName,productName,drugType, drugTypeName,refEntId,entName,updateDate,approveNo,prodSeqNo, subTypeNo,drugEntBaseInfoId,prepnSpec,prepnDesc,prepnUnit,packageSpec,packUnit)");
                            StringBuilder strSql2 = new StringBuilder();
                            strSql2.Append("insert into DrugRelationCode(prodSeqNo,pkgRatio,resCode,codeLevel,codePrefix)");
                            StringBuilder strWhere2 = new StringBuilder();
                            bool flag = false;
                            int resCodeNum = 0;
                            foreach (DrugProduct drug in lists)
                            {
                                strWhere = " '" + EscapeSqlValue(drug.productCode) + "','" + EscapeSqlValue(drug.physicName) + "','" + EscapeSqlValue(drug.productName) + "','" + EscapeSqlValue(drug.drugType) + "','" + EscapeSqlValue(drug.drugTypeName) + "','" + EscapeSqlValue(drug.refEntId) + "','" + FilterSQLiteChar(drug.entName) + "','" + EscapeSqlValue(drug.updateDate) + "'";
                                foreach (DrugSubType subType in drug.subTypeList)
                                {
                                    // IsExistDrugID marks sub types already stored; their
                                    // prodSeqNo values are gathered into a quoted, comma-separated
                                    // list such as '1','2' for the deletes below.
                                    flag = access.IsExistDrugID(subType.prodSeqNo);
                                    if (lists.IndexOf(drug) == 0 && drug.subTypeList.IndexOf(subType) == 0)
                                    {
                                        strSql.Append(" select " + strWhere + ",'" + EscapeSqlValue(subType.approveNo) + "','" + EscapeSqlValue(subType.prodSeqNo) + "','" + EscapeSqlValue(subType.subTypeNo) + "','" + EscapeSqlValue(subType.drugEntBaseInfoId) + "','" + EscapeSqlValue(subType.prepnSpec) + "','" + EscapeSqlValue(subType.prepnDesc) + "','" + EscapeSqlValue(subType.prepnUnit) + "','" + EscapeSqlValue(subType.packageSpec) + "','" + EscapeSqlValue(subType.packUnit) + "'");
                                        if (flag)
                                        {
                                            strWhere2.Append("'" + EscapeSqlValue(subType.prodSeqNo) + "'");
                                        }
                                    }
                                    else
                                    {
                                        strSql.Append(" union all select " + strWhere + ",'" + EscapeSqlValue(subType.approveNo) + "','" + EscapeSqlValue(subType.prodSeqNo) + "','" + EscapeSqlValue(subType.subTypeNo) + "','" + EscapeSqlValue(subType.drugEntBaseInfoId) + "','" + EscapeSqlValue(subType.prepnSpec) + "','" + EscapeSqlValue(subType.prepnDesc) + "','" + EscapeSqlValue(subType.prepnUnit) + "','" + EscapeSqlValue(subType.packageSpec) + "','" + EscapeSqlValue(subType.packUnit) + "'");
                                        if (flag)
                                        {
                                            strWhere2.Append((strWhere2.Length > 0 ? "," : "") + "'" + EscapeSqlValue(subType.prodSeqNo) + "'");
                                        }
                                    }
                                    foreach (DrugResCode resCode in subType.resCodeList)
                                    {
                                        // The first code row of the page opens with select; every
                                        // later one is joined with union all. This method has no
                                        // 500-row split.
                                        if (resCodeNum == 0)
                                        {
                                            strSql2.Append(" select " + "'" + EscapeSqlValue(subType.prodSeqNo) + "','" + EscapeSqlValue(resCode.pkgRatio) + "','" + EscapeSqlValue(resCode.resCode) + "','" + EscapeSqlValue(resCode.codeLevel) + "','" + EscapeSqlValue(resCode.codePrefix) + "'");
                                        }
                                        else
                                        {
                                            strSql2.Append(" union all select " + "'" + EscapeSqlValue(subType.prodSeqNo) + "','" + EscapeSqlValue(resCode.pkgRatio) + "','" + EscapeSqlValue(resCode.resCode) + "','" + EscapeSqlValue(resCode.codeLevel) + "','" + EscapeSqlValue(resCode.codePrefix) + "'");
                                        }
                                        resCodeNum++;
                                    }
                                }
                            }
                            // Rows for changed products are deleted from both tables before the
                            // page's inserts run, so a changed product keeps only its new rows.
                            if (strWhere2.ToString().Length > 0)
                            {
                                access.ExecuteSQL("delete from DrugInfo where prodSeqNo in (" + strWhere2 + ")");
                                access.ExecuteSQL("delete from DrugRelationCode where prodSeqNo in (" + strWhere2 + ")");
                            }
                            access.ExecuteSQL(strSql.ToString());
                            if (resCodeNum > 0)
                            {
                                access.ExecuteSQL(strSql2.ToString());
                            }
                            if (i == totalnum)
                            {
                                // endDateTime, not the current time, is saved, so the next window
                                // starts exactly where this one ended.
                                access.SaveSynDrugDifferentLastTime(endDateTime);
                            }
                            i++;
                            // The saved page counter follows the same next-page rule as the full
                            // sync.
                            access.SaveSynDrugDifferentCurrentTime(i);
                            _1424Time = 0;
                            #endregion
                        }
                        if (reJson["retCode"].ToString() == "1001")
                        {
                            i++;
                            access.SaveSynDrugDifferentCurrentTime(i);
                            _1424Time = 0;
                        }
                        // The same three-in-a-row rule as the full sync ends the run with 3005.
                        if (reJson["retCode"].ToString() == "1423" || reJson["retCode"].ToString() == "1424" || reJson["retCode"].ToString() == "1425" || reJson["retCode"].ToString() == "1426")
                        {
                            _1424Time++;
                        }
                        else if (reJson["retCode"].ToString() != "1000" && reJson["retCode"].ToString() != "1001")
                        {
                            return re2;
                        }
                        if (_1424Time == 3)
                        {
                            return "{\"retCode\": 3005,\"retDetail\": \"药品目录增量数据第" + i + "次同步，由于网络原因失败！请稍后再试...\",\"retMessage\": \"同步中断\",\"retObj\": null}";
                        }
                    }
                    return "{\"retCode\": 1000,\"retDetail\": \"同步成功\",\"retMessage\": \"调用成功\",\"retObj\": null}";
                }
                else
                {
                    return re;
                }
            }
            catch (Exception ex)
            {
                #region 打印请求异常信息
                tl.CreatLog("药品目录增量数据同步," + DateTime.Now.ToString("yyyy-MM-dd") + "日需同步总数：" + totalnum + Environment.NewLine + "当前第" + currenttime + "次：" + Environment.NewLine + "异常信息：" + ex.Message + Environment.NewLine + Environment.NewLine);
                #endregion
                return "{\"retCode\": 3001,\"retDetail\":\"" + FilterExceptionMsg(ex.Message) + "\",\"retMessage\": \"服务异常\",\"retObj\": null}";
            }
        }
        /// <summary>
        /// 通过药品编码获取药品详细信息
        /// </summary>
        /// <param name="inputJson"></param>
        /// <returns></returns>
        private static string queryDrugInfoFromSeqNo(string inputJson)
        {
            try
            {
                // Looks up the local catalogue: by proSeqNo when it is given, otherwise by
                // piatsCode. Both keys must be present in the input, since the empty test reads
                // proSeqNo and the fallback reads piatsCode.
                JObject transJson = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(inputJson);
                DrugProductAccess access = new DrugProductAccess();
                DataTable dt = new DataTable();
                if (string.IsNullOrEmpty(transJson["proSeqNo"].ToString()))
                {
                    dt = access.GetDrugInfoByCode(transJson["piatsCode"].ToString());
                }
                else
                {
                    dt = access.GetDrugInfoByID(transJson["proSeqNo"].ToString());
                }
                if (dt != null && dt.Rows.Count>0)
                {
                    // Newtonsoft serialises the DataTable as an array of row objects keyed by
                    // column name.
                    return "{\"retCode\": 1000,\"retDetail\": \"\",\"retMessage\": \"调用成功\",\"retObj\":{\"drugProductList\":" + Newtonsoft.Json.JsonConvert.SerializeObject(dt) + "}}";
                }
                else
                {
                    return "{\"retCode\": 1001,\"retDetail\": \"\",\"retMessage\": \"调用成功，但没有返回值\",\"retObj\":null}";
                }
            }
            catch (Exception ex)
            {
                return "{\"retCode\": 3001,\"retDetail\":\"" + FilterExceptionMsg(ex.Message) + "\",\"retMessage\": \"服务异常\",\"retObj\": null}";
            }
        }
        /// <summary>
        /// 服务监听接口
        /// </summary>
        /// <returns></returns>
        private static string ServiceTest()
        {
            // A fixed 1000 reply with no platform call, so it only shows that this service
            // answers.
            return "{\"retCode\": 1000,\"retDetail\": \"\",\"retMessage\": \"调用成功\",\"retObj\":null}";
        }
        #endregion

        #region 公用方法
        /// <summary>
        /// 过滤SQLite字符中不支持的特殊符号
        /// </summary>
        /// <param name="inStr"></param>
        /// <returns></returns>
        public static string FilterSQLiteChar(string inStr)
        {
            // Doubles each single quote so the value can sit inside a single-quoted SQLite
            // literal, e.g. a'b becomes a''b. A null input throws here, unlike EscapeSqlValue.
            inStr = inStr.Replace("'", "''");
            return inStr;
        }
        /// <summary>
        /// 转义拼入SQL字符串的值中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSqlValue(object value)
        {
            // Same quote doubling for any value: null becomes an empty string and other values
            // pass through ToString first, so numbers and strings both fit the string-built
            // inserts.
            return value == null ? "" : value.ToString().Replace("'", "''");
        }
        /// <summary>
        /// 过滤异常信息特殊符号
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static string FilterExceptionMsg(string msg)
        {
            // Makes an exception message fit inside a double-quoted JSON string: double quotes
            // become single quotes and Environment.NewLine sequences are removed.
            msg = msg.Replace('"', '\'');
            msg = msg.Replace(Environment.NewLine, "");
            return msg;
        }
        /// <summary>
        /// 升级服务地址，配置项 UpdateServiceUrl 可改
        /// </summary>
        private static readonly string UpdateServiceUrl = System.Configuration.ConfigurationManager.AppSettings["UpdateServiceUrl"] ?? "https://updates.example/AutoUpdate/UpdateService.asmx";
        public static void ClearUkeyNoDownInfo(string uKeyNo)
        {
            // Plain HTTP GET form of the ClearUkeyNoDownInfo call that actSKEY makes through
            // UpdateServiceSoapClient; the key number goes in the ZxUCerNo query value, the reply
            // is discarded and WebClient errors reach the caller.
            string url = UpdateServiceUrl + "/ClearUkeyNoDownInfo?ZxUCerNo=" + uKeyNo;
            WebClient wc = new WebClient();
            wc.DownloadString(url);
        }
        /// <summary>
        /// 是否为经过数字证书访问监管平台的功能
        /// </summary>
        /// <param name="functionName">功能名称</param>
        public static bool IsZxFunction(string functionName)
        {
            switch (functionName)
            {
                case "queryMyEntPartnerList":
                case "synMyEntPartnerList":
                case "queryMyEntDetailInfo":
                case "queryAllEntPartnerList":
                case "queryMyEntPartnerDetail":
                case "modMyEntPartner":
                case "deleteMyEntPartner":
                case "uploadInOutBillInfo":
                case "queryDrugInfoFromBillCode":
                case "uploadInOutBillInfoAgain":
                case "queryUperEntChkOutInfoWithCode":
                case "queryUperEntChkOutInfoList":
                case "queryCodeRelationFromBillCode":
                case "queryDrugInfoFromCodeList":
                case "queryCodeRelationFromOneCode":
                case "queryDrugProductList":
                case "synDrugProductList":
                case "synDrugDifferentList":
                case "GetUkeyNo":
                    return true;
            }
            return false;
        }
        /// <summary>
        /// 记录证书已正常使用，GET 形式的 SaveCertificateState
        /// </summary>
        /// <param name="uKeyNo">x证书编号</param>
        public static void SaveCertificateState(string uKeyNo)
        {
            string url = UpdateServiceUrl + "/SaveCertificateState?ZxUCerNo=" + uKeyNo;
            WebClient wc = new WebClient();
            wc.DownloadString(url);
        }
        /// <summary>
        /// 下载文件证书扩展
        /// </summary>
        /// <param name="ukeyNo">密钥编号</param>
        public static void DownLoadCertificate(string ukeyNo)
        {
            // Replaces PiatsHttpPfxSign.pfx in the application directory with a fresh download for
            // the given hardware key. The old file is deleted before the download, and failures
            // are logged with the key number and rethrown.
            TextLog tl = new TextLog();
            try
            {
                //下载URL
              string url = UpdateServiceUrl + "/DownLoadCertificate?ZxUCerNo=" + ukeyNo;
                //日志打印开始
              tl.CreatLog("-------------------------------------开始下载文件证书-------------------------------------：" + Environment.NewLine + "下载请求：" + url + Environment.NewLine + Environment.NewLine);
              
                //文件下载到的路径
              string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PiatsHttpPfxSign.pfx");
                      //如果文件存在则删除
              if (File.Exists(filePath))
              {
                 File.Delete(filePath);
              }
              //下载开始
              WebClient wc = new WebClient();
              // DownloadFile writes the response body to filePath; the key number is passed as the
              // ZxUCerNo query value.
              wc.DownloadFile(url, filePath);
                      //日志打印结果
              tl.CreatLog("-------------------------------------[" + ukeyNo + "]文件证书下载成功-------------------------------------：" + Environment.NewLine + Environment.NewLine);

            }
            catch (Exception ex)
            {
               
                //日志打印结果
                tl.CreatLog("-------------------------------------[" + ukeyNo + "]文件证书下载失败-------------------------------------：" + Environment.NewLine + "异常内容：" + ex.Message + Environment.NewLine + Environment.NewLine);
                
                throw ex;
            }
 
        }
        #region 生成XML的方法
        /// <summary>
        /// 生成上传的XML文档
        /// </summary>
        /// <param name="entInfo">业主单位信息</param>
        /// <param name="uploadJson">上传单据JSON</param>
        /// <param name="buildUploadJson">上传单据JSON</param>
        /// <returns>上传文件路径</returns>
        static string uploadCreateXml(string entInfo,string uploadJson, out string buildUploadJson)
        {
            // Builds two things from the own-entity detail and the client bill: an XML file in the
            // template layout for the bill type, and the JSON request for
            // BillInterface.uploadInOutBillInfo that points at that file. It returns the file path
            // and hands the request back through buildUploadJson; an empty path means it stopped
            // early and buildUploadJson holds an error reply. The request is assembled in a fixed
            // order: operFlag and one uploadInBillInfo entry, the bill fields, the send and
            // receive sides, then the file name, date and operator.
            StringBuilder json = new StringBuilder();
            json.Append("{\"operFlag\": \"2\",\"fileContent\": \"\",\"uploadInBillInfo\": [{");
            //分解entInfo
            JObject entInfoJson = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(entInfo);
            // A failed detail query is handed back as the error reply.
            if (entInfoJson["retCode"].ToString() != "1000")
            {
                buildUploadJson = entInfo;
                return "";
            }
            JObject curRasEntBase = (JObject)entInfoJson["retObj"]["curRasEntBase"];
            // entType selects between the two template sets below and is also copied into the
            // request.
            int entType = Convert.ToInt16(curRasEntBase["entType"]);//企业类型
            string entSeqNo = curRasEntBase["entSeqNo"].ToString();//企业编码
            string entFullName = curRasEntBase["entFullName"].ToString();//企业全称
            
            //分解uploadJson 上报单据
            QF_Upload uploadObj = Newtonsoft.Json.JsonConvert.DeserializeObject<QF_Upload>(uploadJson);
            #region 捕获往来单位信息
            // Bill types 321, 103 and 205 keep partnerId as sent; every other type must resolve to
            // a cached partner by sequence number or custom number, or the bill is refused with
            // 3003.
            if (uploadObj.uploadBillInfo.billType != "321" && uploadObj.uploadBillInfo.billType != "103" && uploadObj.uploadBillInfo.billType != "205")
            {
                string entName = string.Empty;
                string partnerId = TransEntNo(uploadObj.uploadBillInfo.partnerId, ref entName);
                if (string.IsNullOrEmpty(partnerId))
                {
                    buildUploadJson = "{\"retCode\": 3003,\"retDetail\": \"\",\"retMessage\": \"单位信息不正确\",\"retObj\": null}";
                    return "";
                }
                // A custom number is replaced here by the partner's sequence number, and
                // partnerName by the name TransEntNo found.
                uploadObj.uploadBillInfo.partnerId = partnerId;
                uploadObj.uploadBillInfo.partnerName = entName;
            }
            #endregion
            //json拼接
            json.Append("\"billCode\": \"" + uploadObj.uploadBillInfo.billCode + "\",\"dataType\": \"" + uploadObj.uploadBillInfo.billType + "\",\"entType\":\"" + entType + "\",\"drugType\": \"" + "\",");
            //生成XML
            XmlDocument xmDoc = new XmlDocument();
            //获取当前执行文件路径
            string appPath = AppDomain.CurrentDomain.BaseDirectory;
            // disk is the drive prefix of the application path: for C:\App\ the search finds :\ at
            // index 1 and keeps C:, so files go to C:/XMLTempletUpload or
            // C:/GeneralXMLTempletUpload at the drive root.
            string disk = appPath.Substring(0, appPath.IndexOf(":\\") + 1);//磁盘信息

            string dirpath = string.Empty;//上报文件名称

            if (entType == (int)EVTARIA.Service.MultiMix.Model._EntType.医疗单位)
            {
                if (!Directory.Exists(disk + "/XMLTempletUpload"))
                {
                    Directory.CreateDirectory(disk + "/XMLTempletUpload");
                }
                // In this set, 102, 103 and 107 put the own entity on the receiving side and the
                // partner on the sending side; 202, 205, 206 and 209 reverse that, and 321 has no
                // receiver. Each case loads its template, sets attributes on the
                // Document//Event//Bill element and adds one Data element per barcode under
                // DataField.
                switch (uploadObj.uploadBillInfo.billType)
                {
                    #region 医疗机构
                    case "102":
                        json.Append("\"partnerIdRecv\": \"" + entSeqNo + "\",\"entSeqNoRecv\": \"" + entFullName + "\",\"partnerIdSend\": \"" + uploadObj.uploadBillInfo.partnerId + "\",\"entSeqNoSend\": \"" + uploadObj.uploadBillInfo.partnerName + "\",");
                        // Templates are read from the XMLTemplet folder under the application
                        // directory, one file per bill type.
                        xmDoc.Load(appPath + "/XMLTemplet/102.xml");
                        XmlElement _102 = (XmlElement)xmDoc.SelectSingleNode("Document//Event//Bill");
                        _102.SetAttribute("BillID", uploadObj.uploadBillInfo.billCode);
                        _102.SetAttribute("CorpOrderID", uploadObj.uploadBillInfo.billCode);
                        _102.SetAttribute("Actor", uploadObj.uploadBillInfo.userId);
                        _102.SetAttribute("ActDate", uploadObj.uploadBillInfo.billInOutDate);
                        _102.SetAttribute("FromCorpID", "");
                        _102.SetAttribute("Comment", uploadObj.uploadBillInfo.comment);
                        XmlElement _102DF = (XmlElement)_102.SelectSingleNode("DataField");
                        foreach (BCode obj in uploadObj.List)
                        {
                            XmlElement _102Data = xmDoc.CreateElement("Data");
                            _102Data.SetAttribute("Code", obj.Barcode);
                            _102Data.SetAttribute("UpperCorpOrderID", "");
                            _102DF.AppendChild(_102Data);
                        }
                        // File names carry in or out, the bill type and the time to the millisecond
                        // in 24-hour form, e.g. in_102_ then the date, a space and HH-mm-ss-fff;
                        // that space is what the resend renaming must not cut at.
                        dirpath = disk + "/XMLTempletUpload/in_102_" + System.DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss-fff") + ".xml";
                        break;
                    case "103":
                        json.Append("\"partnerIdRecv\": \"" + entSeqNo + "\",\"entSeqNoRecv\": \"" + entFullName + "\",\"partnerIdSend\": \"" + uploadObj.uploadBillInfo.partnerId + "\",\"entSeqNoSend\": \"" + uploadObj.uploadBillInfo.partnerName + "\",");
                        xmDoc.Load(appPath + "/XMLTemplet/103.xml");
                        XmlElement _103 = (XmlElement)xmDoc.SelectSingleNode("Document//Event//Bill");
                        _103.SetAttribute("BillID", uploadObj.uploadBillInfo.billCode);
                        _103.SetAttribute("CorpOrderID", uploadObj.uploadBillInfo.billCode);
                        _103.SetAttribute("OutBillNo", "");
                        _103.SetAttribute("Actor", uploadObj.uploadBillInfo.userId);
                        _103.SetAttribute("ActDate", uploadObj.uploadBillInfo.billInOutDate);
                        _103.SetAttribute("FromCorpID", "");
                        // 103 also writes returnType, and its Data elements carry the card type
                        // and number from the bill.
                        _103.SetAttribute("ReturnType", uploadObj.uploadBillInfo.returnType);
                        _103.SetAttribute("ReturnCase", "");
                        _103.SetAttribute("Comment", uploadObj.uploadBillInfo.comment);
                        XmlElement _103DF = (XmlElement)_103.SelectSingleNode("DataField");
                        foreach (BCode obj in uploadObj.List)
                        {
                            XmlElement _103Data = xmDoc.CreateElement("Data");
                            _103Data.SetAttribute("Code", obj.Barcode);
                            _103Data.SetAttribute("UpperCorpOrderID", "");
                            _103Data.SetAttribute("CustomerIDType", uploadObj.uploadBillInfo.cardType);
                            _103Data.SetAttribute("CustomerID", uploadObj.uploadBillInfo.cardNo);
                            _103DF.AppendChild(_103Data);
                        }
                        dirpath = disk + "/XMLTempletUpload/in_103_" + System.DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss-fff") + ".xml";
                        break;
                    case "107":
                        json.Append("\"partnerIdRecv\": \"" + entSeqNo + "\",\"entSeqNoRecv\": \"" + entFullName + "\",\"partnerIdSend\": \"" + uploadObj.uploadBillInfo.partnerId + "\",\"entSeqNoSend\": \"" + uploadObj.uploadBillInfo.partnerName + "\",");
                        xmDoc.Load(appPath + "/XMLTemplet/107.xml");
                        XmlElement _107 = (XmlElement)xmDoc.SelectSingleNode("Document//Event//Bill");
                        _107.SetAttribute("BillID", uploadObj.uploadBillInfo.billCode);
                        _107.SetAttribute("CorpOrderID", uploadObj.uploadBillInfo.billCode);
                        _107.SetAttribute("Actor", uploadObj.uploadBillInfo.userId);
                        _107.SetAttribute("ActDate", uploadObj.uploadBillInfo.billInOutDate);
                        _107.SetAttribute("FromCorpID", "");
                        _107.SetAttribute("Comment", uploadObj.uploadBillInfo.comment);
                        XmlElement _107DF = (XmlElement)_107.SelectSingleNode("DataField");
                        foreach (BCode obj in uploadObj.List)
                        {
                            XmlElement _107Data = xmDoc.CreateElement("Data");
                            _107Data.SetAttribute("Code", obj.Barcode);
                            _107Data.SetAttribute("UpperCorpOrderID", "");
                            _107DF.AppendChild(_107Data);
                        }
                        dirpath = disk + "/XMLTempletUpload/in_107_" + System.DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss-fff") + ".xml";
                        break;
                    case "202":
                        json.Append("\"partnerIdRecv\": \"" + uploadObj.uploadBillInfo.partnerId + "\",\"entSeqNoRecv\": \"" + uploadObj.uploadBillInfo.partnerName + "\",\"partnerIdSend\": \"" + entSeqNo + "\",\"entSeqNoSend\": \"" + entFullName + "\",");
                        xmDoc.Load(appPath + "/XMLTemplet/202.xml");
                        XmlElement _202 = (XmlElement)xmDoc.SelectSingleNode("Document//Event//Bill");
                        _202.SetAttribute("BillID", uploadObj.uploadBillInfo.billCode);
                        _202.SetAttribute("CorpOrderID", uploadObj.uploadBillInfo.billCode);
                        _202.SetAttribute("InCorpOrderID", "");
                        // Outbound templates name the partner in ToCorpID, while the inbound ones
                        // above write FromCorpID empty.
                        _202.SetAttribute("ToCorpID", uploadObj.uploadBillInfo.partnerId);
                        _202.SetAttribute("Actor", uploadObj.uploadBillInfo.userId);
                        _202.SetAttribute("ActDate", uploadObj.uploadBillInfo.billInOutDate);
                        _202.SetAttribute("ReturnType", uploadObj.uploadBillInfo.returnType);
                        _202.SetAttribute("ReturnCase", "");
                        _202.SetAttribute("Comment", uploadObj.uploadBillInfo.comment);
                        XmlElement _202DF = (XmlElement)_202.SelectSingleNode("DataField");
                        foreach (BCode obj in uploadObj.List)
                        {
                            XmlElement _202Data = xmDoc.CreateElement("Data");
                            _202Data.SetAttribute("Code", obj.Barcode);
                            _202DF.AppendChild(_202Data);
                        }
                        dirpath = disk + "/XMLTempletUpload/out_202_" + System.DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss-fff") + ".xml";
                        break;
                    case "205":
                        json.Append("\"partnerIdRecv\": \"" + uploadObj.uploadBillInfo.partnerId + "\",\"entSeqNoRecv\": \"" + uploadObj.uploadBillInfo.partnerName + "\",\"partnerIdSend\": \"" + entSeqNo + "\",\"entSeqNoSend\": \"" + entFullName + "\",");
                        xmDoc.Load(appPath + "/XMLTemplet/205.xml");
                        XmlElement _205 = (XmlElement)xmDoc.SelectSingleNode("Document//Event//Bill");
                        _205.SetAttribute("BillID", uploadObj.uploadBillInfo.billCode);
                        _205.SetAttribute("CorpOrderID", uploadObj.uploadBillInfo.billCode);
                        _205.SetAttribute("Actor", uploadObj.uploadBillInfo.userId);
                        _205.SetAttribute("ActDate", uploadObj.uploadBillInfo.billInOutDate);
                        // For 205 the returnType value goes into DestoryType; the other
                        // destruction fields are set to empty strings.
                        _205.SetAttribute("DestoryType", uploadObj.uploadBillInfo.returnType);
                        _205.SetAttribute("DestoryCase", "");
                        _205.SetAttribute("DestructionExecutor", "");
                        _205.SetAttribute("DestrExecutorCID", "");
                        _205.SetAttribute("DestructionSupervisor", "");
                        _205.SetAttribute("DestrSupervisorCID", "");
                         _205.SetAttribute("Comment", uploadObj.uploadBillInfo.comment);
                        XmlElement _205DF = (XmlElement)_205.SelectSingleNode("DataField");
                        foreach (BCode obj in uploadObj.List)
                        {
                            XmlElement _205Data = xmDoc.CreateElement("Data");
                            _205Data.SetAttribute("Code", obj.Barcode);
                            _205DF.AppendChild(_205Data);
                        }
                        dirpath = disk + "/XMLTempletUpload/out_205_" + System.DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss-fff") + ".xml";
                        break;
                    case "206":
                        json.Append("\"partnerIdRecv\": \"" + uploadObj.uploadBillInfo.partnerId + "\",\"entSeqNoRecv\": \"" + uploadObj.uploadBillInfo.partnerName + "\",\"partnerIdSend\": \"" + entSeqNo + "\",\"entSeqNoSend\": \"" + entFullName + "\",");
                        xmDoc.Load(appPath + "/XMLTemplet/206.xml");
                        XmlElement _206 = (XmlElement)xmDoc.SelectSingleNode("Document//Event//Bill");
                        _206.SetAttribute("BillID", uploadObj.uploadBillInfo.billCode);
                        _206.SetAttribute("CorpOrderID", uploadObj.uploadBillInfo.billCode);
                        _206.SetAttribute("ToCorpID", uploadObj.uploadBillInfo.partnerId);
                        _206.SetAttribute("Actor", uploadObj.uploadBillInfo.userId);
                        _206.SetAttribute("ActDate", uploadObj.uploadBillInfo.billInOutDate);
                        _206.SetAttribute("Comment", uploadObj.uploadBillInfo.comment);
                        XmlElement _206DF = (XmlElement)_206.SelectSingleNode("DataField");
                        foreach (BCode obj in uploadObj.List)
                        {
                            XmlElement _206Data = xmDoc.CreateElement("Data");
                            _206Data.SetAttribute("Code", obj.Barcode);
                            _206DF.AppendChild(_206Data);
                        }
                        dirpath = disk + "/XMLTempletUpload/out_206_" + System.DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss-fff") + ".xml";
                        break;
                    case "209":
                        json.Append("\"partnerIdRecv\": \"" + uploadObj.uploadBillInfo.partnerId + "\",\"entSeqNoRecv\": \"" + uploadObj.uploadBillInfo.partnerName + "\",\"partnerIdSend\": \"" + entSeqNo + "\",\"entSeqNoSend\": \"" + entFullName + "\",");
                        xmDoc.Load(appPath + "/XMLTemplet/209.xml");
                        XmlElement _209 = (XmlElement)xmDoc.SelectSingleNode("Document//Event//Bill");
                        _209.SetAttribute("BillID", uploadObj.uploadBillInfo.billCode);
                        _209.SetAttribute("CorpOrderID", uploadObj.uploadBillInfo.billCode);
                        _209.SetAttribute("ToCorpID", uploadObj.uploadBillInfo.partnerId);
                        _209.SetAttribute("Actor", uploadObj.uploadBillInfo.userId);
                        _209.SetAttribute("ActDate", uploadObj.uploadBillInfo.billInOutDate);
                        _209.SetAttribute("Comment", uploadObj.uploadBillInfo.comment);
                        XmlElement _209DF = (XmlElement)_209.SelectSingleNode("DataField");
                        foreach (BCode obj in uploadObj.List)
                        {
                            XmlElement _209Data = xmDoc.CreateElement("Data");
                            _209Data.SetAttribute("Code", obj.Barcode);
                            _209DF.AppendChild(_209Data);
                        }
                        dirpath = disk + "/XMLTempletUpload/out_209_" + System.DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss-fff") + ".xml";
                        break;
                    case "321":
                        // 321 leaves both receiver fields empty; its Data elements carry the card
                        // type and number, like 103.
                        json.Append("\"partnerIdRecv\": \"\",\"entSeqNoRecv\": \"\",\"partnerIdSend\": \"" +entSeqNo + "\",\"entSeqNoSend\": \"" + entFullName + "\",");
                        xmDoc.Load(appPath + "/XMLTemplet/321.xml");
                        XmlElement _321 = (XmlElement)xmDoc.SelectSingleNode("Document//Event//Bill");
                        _321.SetAttribute("BillID", uploadObj.uploadBillInfo.billCode);
                        _321.SetAttribute("CorpOrderID", uploadObj.uploadBillInfo.billCode);
                        _321.SetAttribute("Actor", uploadObj.uploadBillInfo.userId);
                        _321.SetAttribute("ActDate", uploadObj.uploadBillInfo.billInOutDate);
                        _321.SetAttribute("Comment", uploadObj.uploadBillInfo.comment);
                        XmlElement _321DF = (XmlElement)_321.SelectSingleNode("DataField");
                        foreach (BCode obj in uploadObj.List)
                        {
                            XmlElement _321Data = xmDoc.CreateElement("Data");
                            _321Data.SetAttribute("Code", obj.Barcode);
                            _321Data.SetAttribute("CustomerIDType", uploadObj.uploadBillInfo.cardType);
                            _321Data.SetAttribute("CustomerID", uploadObj.uploadBillInfo.cardNo);
                            _321DF.AppendChild(_321Data);
                        }
                        dirpath = disk + "/XMLTempletUpload/out_321_" + System.DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss-fff") + ".xml";
                        break;
                    #endregion
                }
            }
            else
            {
                if (!Directory.Exists(disk + "/GeneralXMLTempletUpload"))
                {
                    Directory.CreateDirectory(disk + "/GeneralXMLTempletUpload");
                }
                // For any other entity type the general templates are used: 101 to 104 are inbound
                // and 201 to 207 outbound. The bill-level values go on each Data element under
                // Document//Events//Event instead of on a Bill element, and FromCorpID or ToCorpID
                // is written empty.
                switch (uploadObj.uploadBillInfo.billType)
                {
                    #region 药品生产企业
                    case "101":
                        json.Append("\"partnerIdRecv\": \"" + entSeqNo + "\",\"entSeqNoRecv\": \"" + entFullName + "\",\"partnerIdSend\": \"" + uploadObj.uploadBillInfo.partnerId + "\",\"entSeqNoSend\": \"" + uploadObj.uploadBillInfo.partnerName + "\",");
                        xmDoc.Load(appPath + "/GeneralXMLTemplet/101.xml");
                        XmlElement _e101 = (XmlElement)xmDoc.SelectSingleNode("Document//Events//Event");
                        XmlElement _e101DF = (XmlElement)_e101.SelectSingleNode("DataField");
                        foreach (BCode obj in uploadObj.List)
                        {
                            XmlElement _e101Data = xmDoc.CreateElement("Data");
                            _e101Data.SetAttribute("Code", obj.Barcode);
                            // Each code repeats the billCode and date, so a bill with 40 codes
                            // writes them 40 times.
                            _e101Data.SetAttribute("CorpOrderID", uploadObj.uploadBillInfo.billCode);
                            _e101Data.SetAttribute("ActDate", uploadObj.uploadBillInfo.billInOutDate);
                            _e101Data.SetAttribute("FromCorpID", "");
                            _e101DF.AppendChild(_e101Data);
                        }
                        dirpath = disk + "/GeneralXMLTempletUpload/in_101_" + System.DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss-fff") + ".xml";
                        break;
                    case "102":
                        json.Append("\"partnerIdRecv\": \"" + entSeqNo + "\",\"entSeqNoRecv\": \"" + entFullName + "\",\"partnerIdSend\": \"" + uploadObj.uploadBillInfo.partnerId + "\",\"entSeqNoSend\": \"" + uploadObj.uploadBillInfo.partnerName + "\",");
                        xmDoc.Load(appPath + "/GeneralXMLTemplet/102.xml");
                        XmlElement _e102 = (XmlElement)xmDoc.SelectSingleNode("Document//Events//Event");
                        XmlElement _e102DF = (XmlElement)_e102.SelectSingleNode("DataField");
                        foreach (BCode obj in uploadObj.List)
                        {
                            XmlElement _e102Data = xmDoc.CreateElement("Data");
                            _e102Data.SetAttribute("Code", obj.Barcode);
                            _e102Data.SetAttribute("CorpOrderID", uploadObj.uploadBillInfo.billCode);
                            _e102Data.SetAttribute("ActDate", uploadObj.uploadBillInfo.billInOutDate);
                            _e102Data.SetAttribute("FromCorpID", "");
                            _e102DF.AppendChild(_e102Data);
                        }
                        dirpath = disk + "/GeneralXMLTempletUpload/in_102_" + System.DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss-fff") + ".xml";
                        break;
                    case "103":
                        json.Append("\"partnerIdRecv\": \"" + entSeqNo + "\",\"entSeqNoRecv\": \"" + entFullName + "\",\"partnerIdSend\": \"" + uploadObj.uploadBillInfo.partnerId + "\",\"entSeqNoSend\": \"" + uploadObj.uploadBillInfo.partnerName + "\",");
                        xmDoc.Load(appPath + "/GeneralXMLTemplet/103.xml");
                        XmlElement _e103 = (XmlElement)xmDoc.SelectSingleNode("Document//Events//Event");
                        XmlElement _e103DF = (XmlElement)_e103.SelectSingleNode("DataField");
                        foreach (BCode obj in uploadObj.List)
                        {
                            XmlElement _e103Data = xmDoc.CreateElement("Data");
                            _e103Data.SetAttribute("Code", obj.Barcode);
                            _e103Data.SetAttribute("CorpOrderID", uploadObj.uploadBillInfo.billCode);
                            _e103Data.SetAttribute("ActDate", uploadObj.uploadBillInfo.billInOutDate);
                            _e103Data.SetAttribute("FromCorpID", "");
                            _e103DF.AppendChild(_e103Data);
                        }
                        dirpath = disk + "/GeneralXMLTempletUpload/in_103_" + System.DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss-fff") + ".xml";
                        break;
                    case "104":
                        json.Append("\"partnerIdRecv\": \"" + entSeqNo + "\",\"entSeqNoRecv\": \"" + entFullName + "\",\"partnerIdSend\": \"" + uploadObj.uploadBillInfo.partnerId + "\",\"entSeqNoSend\": \"" + uploadObj.uploadBillInfo.partnerName + "\",");
                        xmDoc.Load(appPath + "/GeneralXMLTemplet/104.xml");
                        XmlElement _e104 = (XmlElement)xmDoc.SelectSingleNode("Document//Events//Event");
                        XmlElement _e104DF = (XmlElement)_e104.SelectSingleNode("DataField");
                        foreach (BCode obj in uploadObj.List)
                        {
                            XmlElement _e104Data = xmDoc.CreateElement("Data");
                            _e104Data.SetAttribute("Code", obj.Barcode);
                            _e104Data.SetAttribute("CorpOrderID", uploadObj.uploadBillInfo.billCode);
                            _e104Data.SetAttribute("ActDate", uploadObj.uploadBillInfo.billInOutDate);
                            _e104Data.SetAttribute("FromCorpID", "");
                            _e104DF.AppendChild(_e104Data);
                        }
                        dirpath = disk + "/GeneralXMLTempletUpload/in_104_" + System.DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss-fff") + ".xml";
                        break;
                    case "201":
                        json.Append("\"partnerIdRecv\": \"" + uploadObj.uploadBillInfo.partnerId + "\",\"entSeqNoRecv\": \"" + uploadObj.uploadBillInfo.partnerName + "\",\"partnerIdSend\": \"" + entSeqNo + "\",\"entSeqNoSend\": \"" + entFullName + "\",");
                        xmDoc.Load(appPath + "/GeneralXMLTemplet/201.xml");
                        XmlElement _o201 = (XmlElement)xmDoc.SelectSingleNode("Document//Events//Event");
                        XmlElement _o201DF = (XmlElement)_o201.SelectSingleNode("DataField");
                        foreach (BCode obj in uploadObj.List)
                        {
                            XmlElement _o201Data = xmDoc.CreateElement("Data");
                            _o201Data.SetAttribute("Code", obj.Barcode);
                            _o201Data.SetAttribute("CorpOrderID", uploadObj.uploadBillInfo.billCode);
                            _o201Data.SetAttribute("ActDate", uploadObj.uploadBillInfo.billInOutDate);
                            _o201Data.SetAttribute("ToCorpID", "");
                            _o201DF.AppendChild(_o201Data);
                        }
                        dirpath = disk + "/GeneralXMLTempletUpload/out_201_" + System.DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss-fff") + ".xml";
                        break;
                    case "202":
                        json.Append("\"partnerIdRecv\": \"" + uploadObj.uploadBillInfo.partnerId + "\",\"entSeqNoRecv\": \"" + uploadObj.uploadBillInfo.partnerName + "\",\"partnerIdSend\": \"" + entSeqNo + "\",\"entSeqNoSend\": \"" + entFullName + "\",");
                        xmDoc.Load(appPath + "/GeneralXMLTemplet/202.xml");
                        XmlElement _o202 = (XmlElement)xmDoc.SelectSingleNode("Document//Events//Event");
                        XmlElement _o202DF = (XmlElement)_o202.SelectSingleNode("DataField");
                        foreach (BCode obj in uploadObj.List)
                        {
                            XmlElement _o202Data = xmDoc.CreateElement("Data");
                            _o202Data.SetAttribute("Code", obj.Barcode);
                            _o202Data.SetAttribute("CorpOrderID", uploadObj.uploadBillInfo.billCode);
                            _o202Data.SetAttribute("ActDate", uploadObj.uploadBillInfo.billInOutDate);
                            _o202Data.SetAttribute("ToCorpID", "");
                            _o202DF.AppendChild(_o202Data);
                        }
                        dirpath = disk + "/GeneralXMLTempletUpload/out_202_" + System.DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss-fff") + ".xml";
                        break;
                    case "203":
                        json.Append("\"partnerIdRecv\": \"" + uploadObj.uploadBillInfo.partnerId + "\",\"entSeqNoRecv\": \"" + uploadObj.uploadBillInfo.partnerName + "\",\"partnerIdSend\": \"" + entSeqNo + "\",\"entSeqNoSend\": \"" + entFullName + "\",");
                        xmDoc.Load(appPath + "/GeneralXMLTemplet/203.xml");
                        XmlElement _o203 = (XmlElement)xmDoc.SelectSingleNode("Document//Events//Event");
                        XmlElement _o203DF = (XmlElement)_o203.SelectSingleNode("DataField");
                        foreach (BCode obj in uploadObj.List)
                        {
                            XmlElement _o203Data = xmDoc.CreateElement("Data");
                            _o203Data.SetAttribute("Code", obj.Barcode);
                            _o203Data.SetAttribute("CorpOrderID", uploadObj.uploadBillInfo.billCode);
                            _o203Data.SetAttribute("ActDate", uploadObj.uploadBillInfo.billInOutDate);
                            _o203Data.SetAttribute("ToCorpID", "");
                            _o203DF.AppendChild(_o203Data);
                        }
                        dirpath = disk + "/GeneralXMLTempletUpload/out_203_" + System.DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss-fff") + ".xml";
                        break;
                    case "204":
                        json.Append("\"partnerIdRecv\": \"" + uploadObj.uploadBillInfo.partnerId + "\",\"entSeqNoRecv\": \"" + uploadObj.uploadBillInfo.partnerName + "\",\"partnerIdSend\": \"" + entSeqNo + "\",\"entSeqNoSend\": \"" + entFullName + "\",");
                        xmDoc.Load(appPath + "/GeneralXMLTemplet/204.xml");
                        XmlElement _o204 = (XmlElement)xmDoc.SelectSingleNode("Document//Events//Event");
                        XmlElement _o204DF = (XmlElement)_o204.SelectSingleNode("DataField");
                        foreach (BCode obj in uploadObj.List)
                        {
                            XmlElement _o204Data = xmDoc.CreateElement("Data");
                            _o204Data.SetAttribute("Code", obj.Barcode);
                            _o204Data.SetAttribute("CorpOrderID", uploadObj.uploadBillInfo.billCode);
                            _o204Data.SetAttribute("ActDate", uploadObj.uploadBillInfo.billInOutDate);
                            _o204Data.SetAttribute("ToCorpID", "");
                            _o204DF.AppendChild(_o204Data);
                        }
                        dirpath = disk + "/GeneralXMLTempletUpload/out_204_" + System.DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss-fff") + ".xml";
                        break;
                    case "205":
                        json.Append("\"partnerIdRecv\": \"" + uploadObj.uploadBillInfo.partnerId + "\",\"entSeqNoRecv\": \"" + uploadObj.uploadBillInfo.partnerName + "\",\"partnerIdSend\": \"" + entSeqNo + "\",\"entSeqNoSend\": \"" + entFullName + "\",");
                        xmDoc.Load(appPath + "/GeneralXMLTemplet/205.xml");
                        XmlElement _o205 = (XmlElement)xmDoc.SelectSingleNode("Document//Events//Event");
                        XmlElement _o205DF = (XmlElement)_o205.SelectSingleNode("DataField");
                        foreach (BCode obj in uploadObj.List)
                        {
                            XmlElement _o205Data = xmDoc.CreateElement("Data");
                            _o205Data.SetAttribute("Code", obj.Barcode);
                            _o205Data.SetAttribute("CorpOrderID", uploadObj.uploadBillInfo.billCode);
                            _o205Data.SetAttribute("ActDate", uploadObj.uploadBillInfo.billInOutDate);
                            _o205Data.SetAttribute("ToCorpID", "");
                            _o205DF.AppendChild(_o205Data);
                        }
                        dirpath = disk + "/GeneralXMLTempletUpload/out_205_" + System.DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss-fff") + ".xml";
                        break;
                    case "206":
                        json.Append("\"partnerIdRecv\": \"" + uploadObj.uploadBillInfo.partnerId + "\",\"entSeqNoRecv\": \"" + uploadObj.uploadBillInfo.partnerName + "\",\"partnerIdSend\": \"" + entSeqNo + "\",\"entSeqNoSend\": \"" + entFullName + "\",");
                        xmDoc.Load(appPath + "/GeneralXMLTemplet/206.xml");
                        XmlElement _o206 = (XmlElement)xmDoc.SelectSingleNode("Document//Events//Event");
                        XmlElement _o206DF = (XmlElement)_o206.SelectSingleNode("DataField");
                        foreach (BCode obj in uploadObj.List)
                        {
                            XmlElement _o206Data = xmDoc.CreateElement("Data");
                            _o206Data.SetAttribute("Code", obj.Barcode);
                            _o206Data.SetAttribute("CorpOrderID", uploadObj.uploadBillInfo.billCode);
                            _o206Data.SetAttribute("ActDate", uploadObj.uploadBillInfo.billInOutDate);
                            _o206Data.SetAttribute("ToCorpID", "");
                            _o206DF.AppendChild(_o206Data);
                        }
                        dirpath = disk + "/GeneralXMLTempletUpload/out_206_" + System.DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss-fff") + ".xml";
                        break;
                    case "207":
                        json.Append("\"partnerIdRecv\": \"" + uploadObj.uploadBillInfo.partnerId + "\",\"entSeqNoRecv\": \"" + uploadObj.uploadBillInfo.partnerName + "\",\"partnerIdSend\": \"" + entSeqNo + "\",\"entSeqNoSend\": \"" + entFullName + "\",");
                        xmDoc.Load(appPath + "/GeneralXMLTemplet/207.xml");
                        XmlElement _o207 = (XmlElement)xmDoc.SelectSingleNode("Document//Events//Event");
                        XmlElement _o207DF = (XmlElement)_o207.SelectSingleNode("DataField");
                        foreach (BCode obj in uploadObj.List)
                        {
                            XmlElement _o207Data = xmDoc.CreateElement("Data");
                            _o207Data.SetAttribute("Code", obj.Barcode);
                            _o207Data.SetAttribute("CorpOrderID", uploadObj.uploadBillInfo.billCode);
                            _o207Data.SetAttribute("ActDate", uploadObj.uploadBillInfo.billInOutDate);
                            _o207Data.SetAttribute("ToCorpID", "");
                            _o207DF.AppendChild(_o207Data);
                        }
                        dirpath = disk + "/GeneralXMLTempletUpload/out_207_" + System.DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss-fff") + ".xml";
                        break;
                    #endregion
                }
            }
            #region 文件加密保存
            // The XML text is encrypted with the stored key and written as code, then key, then
            // ciphertext in one string, replacing any file of the same name. With no stored key
            // record nothing is written, a log entry is made and the upload stops with an error
            // reply.
            EncryptAccess access = new EncryptAccess();
            Encrypt enc = access.GetEncryptInfo();
            if (enc != null)
            {
                string code = enc.Code;
                string key = enc.Key;
                string rtr = string.Empty;
                CryptTool.Encrypt(XmlToString(xmDoc), key, ref rtr);
                StreamWriter fileStream = new StreamWriter(dirpath, false);
                fileStream.Write(code + key + rtr);
                fileStream.Close();
            }
            else
            {
                TextLog tl = new TextLog();
                tl.CreatLog("-------------------------------------上传文件加密失败-------------------------------------：" + Environment.NewLine + "调用方法名称：uploadInOutBillInfo" + Environment.NewLine + "失败可能原因：未找到用于加密的密钥" + Environment.NewLine + "时间:" + DateTime.Now.ToString() + Environment.NewLine + Environment.NewLine + Environment.NewLine);
                buildUploadJson = "{\"retCode\": 3001,\"retDetail\": \"未找到用于加密的密钥\",\"retMessage\": \"上传文件加密失败\",\"retObj\": null}";
                return "";
            }
            #endregion
            json.Append("\"uploadFileName\": \"" + dirpath + "\",\"billInOutDate\": \"" + uploadObj.uploadBillInfo.billInOutDate + "\",\"operIcName\": \"" + uploadObj.uploadBillInfo.userId + "\"}]}");
            buildUploadJson = json.ToString();
            return dirpath;
        }

        #endregion
        /// <summary>
        /// xmldocument转为string
        /// </summary>
        /// <param name="xdoc"></param>
        /// <returns></returns>
        private static string XmlToString(XmlDocument xdoc)
        {
            // Writes the document indented into memory and reads it back as text. XmlTextWriter
            // with a null encoding writes UTF-8, which matches the reader's encoding.
            MemoryStream stream = new MemoryStream();
            XmlTextWriter writer = new XmlTextWriter(stream, null);
            writer.Formatting = System.Xml.Formatting.Indented;
            xdoc.Save(writer);
            StreamReader sr = new StreamReader(stream, Encoding.UTF8);
            // The stream is rewound before reading because writing leaves its position at the end.
            stream.Position = 0;
            string xmlString = sr.ReadToEnd();
            sr.Close();
            stream.Close();
            return xmlString;
        }
        /// <summary>
        /// 获取往来单位信息
        /// </summary>
        /// <returns></returns>
        static List<EntPartner> GetEntPartner()
        {
            // Turns each stored PartnerJson row back into an EntPartner; an empty table gives an
            // empty list, which the callers treat as the cue to sync.
            EntPartnerAccess access = new EntPartnerAccess();
            List<string> entPartners = access.SelectAll();
            List<EntPartner> partners = new List<EntPartner>();
            foreach (string obj in entPartners)
            {
                partners.Add(Newtonsoft.Json.JsonConvert.DeserializeObject<EntPartner>(obj));
            }
            return partners;
        }
        /// <summary>
        /// 上报接口对ID的翻译
        /// </summary>
        /// <param name="entId"></param>
        /// <param name="entName"></param>
        /// <returns></returns>
        private static string TransEntNo(string entId, ref string entName)
        {
            // Resolves a client id to a partner sequence number from the cache, syncing first when
            // the cache is empty. An id equal to a partnerSeqNo is returned unchanged and entName
            // keeps the value passed in; an id equal to a partnerCustomNo returns that partner's
            // partnerSeqNo and partnerName; anything else returns an empty string.
            List<EntPartner> partners = GetEntPartner();
            if (partners.Count == 0)
            {
                synMyEntPartnerList();
                partners = GetEntPartner();
            }
            if (partners.Find(e => e.partnerSeqNo == entId) == null)
            {
                // Sequence numbers are checked before custom numbers, so an id that is one
                // partner's sequence number and another's custom number resolves to the first
                // partner.
                if (partners.Find(e => e.partnerCustomNo == entId) == null)
                {
                    return "";
                }
                else
                {
                    EntPartner obj = partners.Find(e => e.partnerCustomNo == entId);
                    entName = obj.partnerName;
                    return obj.partnerSeqNo;
                }
            }
            return entId;
        }
        private static string TransRefEntNo(string entId)
        {
            // Same lookup against refEntSeqNo and entSeqNo: an id already equal to a refEntSeqNo
            // is kept, an id equal to an entSeqNo is replaced by that partner's refEntSeqNo, and
            // no match gives an empty string.
            List<EntPartner> partners = GetEntPartner();
            if (partners.Count == 0)
            {
                synMyEntPartnerList();
                partners = GetEntPartner();
            }
            if (partners.Find(e => e.refEntSeqNo == entId) == null)
            {
                if (partners.Find(e => e.entSeqNo == entId) == null)
                {
                    return "";
                }
                else
                {
                    EntPartner obj = partners.Find(e => e.entSeqNo == entId);
                    return obj.refEntSeqNo;
                }
            }
            return entId;
        }
        /// <summary>
        /// 为了记录上传细节
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        static string GetNormalInfo(string code)
        {
            // Fixed user texts for four platform codes (1434, 1411, 1425, 1426); any other code
            // gives an empty string, so the caller falls back to the platform's own message.
            string msg = string.Empty;
            if (code == "1434")
            {
                msg = "处理证书失败，请多次重试!";
            }
            else if (code == "1411")
            {
                msg = "物理数字证书狗未插好，请重新拔插，再重试!";
            }
            else if (code == "1425")
            {
                msg = "网络故障，请重试";
            }
            else if (code == "1426")
            {
                msg = "业务繁忙，服务器压力大，请稍后重试!";
            }
            return msg;
        }
        #endregion

        #region 定时任务处理方法
        /// <summary>
        /// 文件上报再次处理
        /// </summary>
        public static void AgainUploadBillInfo()
        {
            // Timer job that resends the uploads GetUnUploadBill returns once their wait has
            // passed. Each resend uses a new copy of the stored file named after the attempt, and
            // stores the reply, message, new file name and the request count plus one. A
            // network-type reply ends the whole pass without storing anything, and any exception
            // is only logged.
            TextLog tl = new TextLog();
            try
            {
                UploadBillAccess upload = new UploadBillAccess();
                DataTable dt = upload.GetUnUploadBill();
                if (dt != null && dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        //比较上报时间和当前时间判断该不该再次请求
                        DateTime uploaddate = Convert.ToDateTime(dt.Rows[i]["UploadDate"]);
                        // CurrentRequstTime is the number of sends so far; the wait is measured
                        // from UploadDate.
                        int currentRequstTime = Convert.ToInt32(dt.Rows[i]["CurrentRequstTime"]);//当前请求次数
                        bool flag = false;
                        if (currentRequstTime == 1 && System.DateTime.Now >= uploaddate.AddMinutes(1))
                        {
                            flag = true;
                        }
                        else if (currentRequstTime == 6 && System.DateTime.Now >= uploaddate.AddMinutes(60))
                        {
                            flag = true;
                        }
                        else if (currentRequstTime != 1 && currentRequstTime != 6 && System.DateTime.Now >= uploaddate.AddMinutes((currentRequstTime - 1) * 2))
                        {
                            flag = true;
                        }
                        if (flag)
                        {
                            #region  上报新文件
                            string filepathNew = dt.Rows[i]["UploadFileName"].ToString();
                            // The copy name puts a space, a and the next attempt number before
                            // .xml: <base>.xml at count 2 becomes <base> a3.xml. If the stored
                            // name already carries a suffix, the new one is added after it, e.g.
                            // <base> a3 a4.xml; uploadInOutBillInfoAgain cuts at the first space-a
                            // to get back <base>.xml.
                            string _filepathNew = filepathNew.Substring(0, filepathNew.LastIndexOf(".xml")) + " a" + (currentRequstTime + 1) + ".xml";
                            // An existing copy with the same name is reused rather than copied
                            // again.
                            if (!File.Exists(_filepathNew))
                            {
                                File.Copy(filepathNew, _filepathNew);
                            }
                            string uploadInParam = dt.Rows[i]["UploadInParam"].ToString();
                            JObject reUpJson = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(uploadInParam);
                            JArray inBillInfo = (JArray)reUpJson["uploadInBillInfo"];
                            // Only the file name in the stored request changes; the bill data is
                            // resent as first built.
                            inBillInfo[0]["uploadFileName"] = _filepathNew;
                            //重新上报
                            string outString = DrugSuperviseAPI.BillInterface.uploadInOutBillInfo(reUpJson.ToString());
                            JObject msgObj = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(outString);
                            // 1423 to 1426 end the whole pass at once; this row keeps its old
                            // count and later rows wait for the next run.
                            if (msgObj["retCode"].ToString() == "1423" || msgObj["retCode"].ToString() == "1424" || msgObj["retCode"].ToString() == "1425" || msgObj["retCode"].ToString() == "1426")
                            {
                                return;
                            }
                            string msg = string.Empty;
                            if (msgObj["retCode"].ToString() == "1000")
                            {
                                msg = "succeed";
                            }
                            else
                            {
                                msg = msgObj["retMessage"].ToString() + "  " + msgObj["retDetail"].ToString();
                            }
                            // Any other reply, success or not, advances the stored count by one.
                            currentRequstTime = currentRequstTime + 1;
                            upload.UpdateUploadInParam(dt.Rows[i]["BillCode"].ToString(), reUpJson.ToString(), outString, msg, _filepathNew, currentRequstTime);
                            #endregion
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are swallowed after logging so the timer can call again.
                tl.CreatLog("-------------------------------------定时任务处理异常-------------------------------------：" + Environment.NewLine + "调用方法名称：AgainUploadBillInfo" + Environment.NewLine + "异常内容：" + ex.ToString() + Environment.NewLine + "异常时间:" + DateTime.Now.ToString() + Environment.NewLine + Environment.NewLine + Environment.NewLine);
            }
        }
        /// <summary>
        /// 单据上报结果查询
        /// </summary>
        public static void AgainQueryBillProcess()
        {
            try
            {
                // Timer job that asks the platform for the processing result of each bill
                // GetQueryProcess returns, using billType and processFlag A, page 1 and size 5,
                // and stores the query, the raw reply and the first entry's processFlag and
                // processDate through InsertProcess. queryInOutBillInfoByDate reads a
                // QueryProcessStateResponse column with the same chkInoutProcessLists shape.
                UploadBillAccess upload = new UploadBillAccess();
                DataTable dt = upload.GetQueryProcess();
                if (dt != null && dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        string queryJson = "{\"billType\": \"A\",\"billCode\": \"" + dt.Rows[i]["BillCode"].ToString() + "\",\"beginDate\": \"\",\"endDate\": \"\",\"processFlag\": \"A\",\"curPage\": \"1\",\"pageSize\": \"5\"}";
                        string re = BillInterface.queryBillProcess(queryJson);
                        JObject obj = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(re);

                        // Only the first process entry is used; a reply without that list throws,
                        // and the catch ends the pass, leaving later bills for the next run.
                        JArray processlists = (JArray)obj["retObj"]["chkInoutProcessLists"]["chkInoutProcessResponse"];
                        upload.InsertProcess(queryJson, re, processlists[0]["processFlag"].ToString(), processlists[0]["processDate"].ToString(), dt.Rows[i]["BillCode"].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                TextLog tl = new TextLog();
                tl.CreatLog("-------------------------------------定时任务处理异常-------------------------------------：" + Environment.NewLine + "调用方法名称：AgainUploadBillInfo" + Environment.NewLine + "异常内容：" + ex.ToString() + Environment.NewLine + "异常时间:" + DateTime.Now.ToString() + Environment.NewLine + Environment.NewLine + Environment.NewLine);
            }
        }
        #endregion
    }
}
