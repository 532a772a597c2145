/*
 * Turns named service calls into JSON requests to one platform endpoint, with a native library
 * handling the security keys, encryption and HTTP transport. Init must succeed first: DoAction
 * refuses every request until both key serials are stored, and the cached token is only handed out
 * for the key pair it was obtained with. Each public wrapper funnels into DoAction, which sends
 * under one shared lock and, on specific return codes, activates the server key or fetches a new
 * token before repeating the call. Upload wrappers first decrypt a bill file, optionally gzip it
 * and embed it as base64; CheckJsonValue separately validates request fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace DrugSuperviseAPI
{
    /// <summary>
    /// Every member except CheckJsonValue and the two bill-type lists is static, so a process
    /// shares one key pair, one token and one retry counter across all callers.
    /// </summary>
    public class BillInterface
    {
        /// <summary>
        /// Compared as an exact string with the version field of the first resObj entry in
        /// CheckUpdate, so any textual difference, even 1.3.1 against 1.3.10, counts as a different
        /// version.
        /// </summary>
        private static readonly string thisVersion = "1.3.1";
        /// <summary>
        /// Every request goes to this host, port and path; only the service name and the JSON body
        /// change between calls. The settings PlatformIp and PlatformPort may point them elsewhere.
        /// </summary>
        private static string ipcode = System.Configuration.ConfigurationManager.AppSettings["PlatformIp"] ?? "203.0.113.10";
        /// <summary>
        /// Convert.ToInt32 runs in the static initializer, so a PlatformPort value that is not a
        /// valid Int32 throws on first use of the class, wrapped in a TypeInitializationException;
        /// an absent setting falls back to 80.
        /// </summary>
        private static int port = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["PlatformPort"] ?? "80");
        private static string url = "/requestEntrance";

        /// <summary>
        /// 令牌ID
        /// </summary>
        private static string tokenId
        {
            // Returns the cached token only if it was stored under the key pair now held in sKey
            // and uKey and both stored keys are non-empty; otherwise it blanks the cache and
            // returns an empty string. Example: a token stored while uKey was U1 and sKey S1 is
            // dropped as soon as Init loads a different sKey, and DoAction then sends an empty
            // token until actSKEY or actNewToken stores a new one.
            get
            {

                if (_tokenId_sKey != sKey || _tokenId_uKey != uKey || string.IsNullOrEmpty(_tokenId_uKey) || string.IsNullOrEmpty(_tokenId_sKey))
                {

                    _tokenId = "";

                }
                return _tokenId;
            }
            // Records the current sKey and uKey along with the value, so a token assigned before
            // Init has set both keys is stored with empty keys and the getter will discard it.
            set
            {
                _tokenId_sKey = sKey;
                _tokenId_uKey = uKey;
                _tokenId = value;
            }
        }

        /// <summary>
        /// Key pair recorded when _tokenId was last assigned; both start empty, so the getter
        /// yields an empty token until a successful activation or refresh.
        /// </summary>
        private static string _tokenId_sKey = "";

        private static string _tokenId_uKey = "";

        /// <summary>
        /// Raw token storage; read it only through tokenId, which applies the key-pair check.
        /// </summary>
        private static string _tokenId = "";






        /// <summary>
        /// Counts retries made by nested DoAction calls and is shared by all threads; it is changed
        /// inside objLock except for the reset in DoAction's catch, and goes back to zero whenever
        /// a call completes or fails.
        /// </summary>
        private static int actionNum = 0;

        /// <summary>
        /// Serializes every native HTTP request. A C# lock is re-entrant for the thread that holds
        /// it, which is what lets DoAction call DoActSkey and itself while still inside the lock.
        /// </summary>
        private static readonly object objLock = new object();

        /// <summary>
        /// Server key serial stored by Init. DoAction throws while it is null or empty, it is sent
        /// in the activation and token-refresh bodies, and changing it invalidates the cached
        /// token.
        /// </summary>
        public static string sKey { get; set; }

        /// <summary>
        /// User key serial stored by Init, with the same three roles as sKey.
        /// </summary>
        public static string uKey { get; set; }


        #region 加密模块

        #region byte[]转string，refrence发给方法

        /// <summary>
        /// Copies the first len bytes of a native output buffer so decoding stops at the length the
        /// native routine reported instead of running into the unused zeros; e.g. len 5 on a
        /// 1024-byte buffer yields 5 bytes. A len beyond data.Length leaves the extra bytes zero,
        /// and a negative len throws when the array is allocated.
        /// </summary>
        private static byte[] SubByte(byte[] data, int len)
        {
            byte[] buf = new byte[len];
            System.IO.MemoryStream mem = new System.IO.MemoryStream(data);
            mem.Read(buf, 0, len);
            mem.Dispose();
            return buf;
        }

        #endregion
        /// <summary>
        /// 初始化安全设备
        /// </summary>
        /// <param name="uKeyPassword">用户key密码</param>
        /// <param name="sKeyPassword">服务端key密码</param>
        /// <param name="errorInfo">出差信息</param>
        /// <returns>成功1，失败0</returns>
        public static int Init(string uKeyPassword, string sKeyPassword, ref string errorInfo)
        {
            // Opens both keys with one native call and stores their serials in uKey and sKey for
            // every later request; the passwords go to the native side as UTF-8 bytes, user key
            // password first.
            byte[] bUKeyPassword = Encoding.UTF8.GetBytes(uKeyPassword);
            byte[] bSKeyPassword = Encoding.UTF8.GetBytes(sKeyPassword);

            // Fixed 1024-byte output buffers; the native routine reports how many bytes it wrote
            // through the ref lengths.
            byte[] UKeyCode = new byte[1024];
            byte[] SKeyCode = new byte[1024];
            byte[] bErrorInfo = new byte[1024];

            int iUKeyCodeLen = 0;
            int iSKeyCodeLen = 0;
            int iErrorInfoLen = 0;

            // ret is handed back exactly as the native routine returned it; the serials and the
            // message below are decoded regardless of its value.
            int ret = PiatsInterface.Init(bUKeyPassword, bSKeyPassword, UKeyCode, ref iUKeyCodeLen, SKeyCode, ref iSKeyCodeLen, bErrorInfo, ref iErrorInfoLen);

            string UKeyCodeStr = Encoding.UTF8.GetString(SubByte(UKeyCode, iUKeyCodeLen));
            string SKeyCodeStr = Encoding.UTF8.GetString(SubByte(SKeyCode, iSKeyCodeLen));
            errorInfo = Encoding.UTF8.GetString(SubByte(bErrorInfo, iErrorInfoLen));

            // Assigned even when ret signals failure, so a failed Init that reports zero lengths
            // leaves both keys empty and DoAction refuses to send; a pair that differs from the
            // previous one also makes the tokenId getter discard the cached token.
            uKey = UKeyCodeStr;

            sKey = SKeyCodeStr;
            return ret;


        }
        /// <summary>
        /// 单独获取UKEY序列号
        /// </summary>
        /// <param name="uKeyPassword">密码</param>
        /// <param name="bUKeyCodeStr">UKEY序列号</param>
        /// <param name="errorInfo">错误信息</param>
        /// <returns>成功0，失败-1</returns>
        public static int GetUkeyNo(string uKeyPassword, ref string bUKeyCodeStr, ref string errorInfo)
        {
            // Reads the user key serial into the ref string only; uKey and sKey are not touched,
            // so this neither enables DoAction nor affects the cached token.
            byte[] bUKeyPassword = Encoding.UTF8.GetBytes(uKeyPassword);


            byte[] bUKeyCode = new byte[1024];
            byte[] bErrorInfo = new byte[1024];

            int iUKeyCodeLen = 0;
            int iErrorInfoLen = 0;

            int ret = PiatsInterface.GetUkeyNo(bUKeyPassword, bUKeyCode, ref iUKeyCodeLen, bErrorInfo, ref iErrorInfoLen);

            bUKeyCodeStr = Encoding.UTF8.GetString(SubByte(bUKeyCode, iUKeyCodeLen));
            errorInfo = Encoding.UTF8.GetString(SubByte(bErrorInfo, iErrorInfoLen));

            return ret;
        }

        /// <summary>
        /// 获取已经初始化过的key序列号，仅在前面调用了Init方法后有效，否则返回失败
        /// </summary>
        /// <param name="uKeyCode">用户key的序列号</param>
        /// <param name="sKeyCode">服务端key的序列号</param>
        /// <param name="errorInfo">错误信息</param>
        /// <returns></returns>
        public static int GetKeyCode(ref string uKeyCode, ref string sKeyCode, ref string errorInfo)
        {
            // Reports the serials stored by Init without touching the device: 0 with both serials
            // copied out, or 1 with a message when either is null or empty. On failure the serial
            // refs keep what the caller passed in; on success errorInfo is left unchanged.
            int ret = 0;
            if (string.IsNullOrEmpty(uKey) || string.IsNullOrEmpty(sKey))
            {
                errorInfo = "您未初始化？";
                ret = 1;
            }
            else
            {
                uKeyCode = uKey;
                sKeyCode = sKey;
            }
            return ret;
        }



        /// <summary>
        /// 初始化用户密钥
        /// </summary>
        /// <param name="keyPassword">秘钥使用方法传入保持一致</param>
        /// <param name="keyCodeStr">用户秘钥的序列号</param>
        /// <param name="errorInfo">出错信息</param>
        /// <returns>成功0，失败-1</returns>
        public static int InitUkey(string keyPassword, ref string keyCodeStr, ref string errorInfo)
        {

            // Opens only the user key and returns its serial to the caller; uKey is not updated,
            // so DoAction still needs a successful Init.
            byte[] bKeyPassword = Encoding.UTF8.GetBytes(keyPassword);

            byte[] bKeyCode = new byte[1024];
            byte[] bErrorInfo = new byte[1024];

            int iKeyCodeLen = 0;
            int iErrorInfoLen = 0;

            int ret = PiatsInterface.InitUkey(bKeyPassword, bKeyCode, ref iKeyCodeLen, bErrorInfo, ref iErrorInfoLen);
            keyCodeStr = Encoding.UTF8.GetString(SubByte(bKeyCode, iKeyCodeLen));
            errorInfo = Encoding.UTF8.GetString(SubByte(bErrorInfo, iErrorInfoLen));

            return ret;

        }

        /// <summary>
        /// 初始化服务端公钥证书
        /// </summary>
        /// <param name="keyPassword">秘钥使用方法传入保持一致</param>
        /// <param name="keyCodeStr">服务端秘钥的序列号</param>
        /// <param name="errorInfo">出错信息</param>
        /// <returns>成功0，失败-1</returns>
        public static int InitSkey(string keyPassword, ref string keyCodeStr, ref string errorInfo)
        {

            // Counterpart of InitUkey for the server key; sKey is not updated here either.
            byte[] bKeyPassword = Encoding.UTF8.GetBytes(keyPassword);

            byte[] bKeyCode = new byte[1024];
            byte[] bErrorInfo = new byte[1024];

            int iKeyCodeLen = 0;
            int iErrorInfoLen = 0;

            int ret = PiatsInterface.InitSkey(bKeyPassword, bKeyCode, ref iKeyCodeLen, bErrorInfo, ref iErrorInfoLen);
            keyCodeStr = Encoding.UTF8.GetString(SubByte(bKeyCode, iKeyCodeLen));
            errorInfo = Encoding.UTF8.GetString(SubByte(bErrorInfo, iErrorInfoLen));


            return ret;
        }

        #endregion


        /// <summary>
        /// 客户端升级方法
        /// </summary>
        /// <returns></returns>
        private static string CheckUpdate()
        {
            // Asks checkUpdateWS for the latest client version over the token-less HttpRequestAct
            // path, holding objLock so the request never overlaps another native call.
            IntPtr inBuf = IntPtr.Zero;
            string resultData = "";

            lock (objLock)
            {
                string apiName = "checkUpdateWS";
                string inputParam = "{\"versionType\":\"1\",\"status\":\"1\"}";

                inBuf = PiatsInterface.HttpRequestAct(Helper.ConvertUnicodeToUtf8(ipcode), port, Helper.ConvertUnicodeToUtf8(url), Helper.ConvertUnicodeToUtf8(inputParam), Helper.ConvertUnicodeToUtf8(apiName));
                resultData = Helper.PtrToStrUTF8(inBuf);

                // JObject.Parse throws on a reply that is not a JSON object, and the casts and the
                // [0] index below throw when resObj is absent, not an array or empty.
                JObject retJObject = JObject.Parse(resultData);

                string versionNo = ((JObject)((JArray)retJObject["resObj"])[0])["version"].ToString();

                if (thisVersion == versionNo)
                {
                    ((JObject)((JArray)retJObject["resObj"])[0])["hasUpdate"] = "0";
                }
                else
                {
                    ((JObject)((JArray)retJObject["resObj"])[0])["hasUpdate"] = "1";
                }

                // The native buffer is released only after resultData already holds a managed copy
                // of its text.
                PiatsInterface.FreeMem(inBuf);

            }
            return resultData;
        }

        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="sData">加密数据</param>
        /// <param name="key">加密秘钥</param>
        /// <param name="rData">加密后数据</param>
        /// <returns></returns>
        private static int Encrypt(string sData, string key, ref string rData)
        {
            // Private twin of CryptTool.Encrypt with the same 8 MiB output buffer; the result is
            // trimmed to the iCount bytes written before UTF-8 decoding.
            byte[] bsData = Encoding.UTF8.GetBytes(sData);
            byte[] bKey = Encoding.UTF8.GetBytes(key);
            byte[] bRData = new byte[8388608];

            int iCount = 0;

            int ret = PiatsInterface.Encrypt(bsData, bKey, bRData, ref iCount);

            rData = Encoding.UTF8.GetString(SubByte(bRData, iCount));

            return ret;
        }

        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="sData">解密数据</param>
        /// <param name="key">解密密钥</param>
        /// <param name="rData">解密后数据</param>
        /// <returns></returns>
        private static int Decrypt(string sData, string key, ref string rData)
        {
            // Unlike CryptTool.Decrypt, which allocates 1 MiB, this variant gives the native
            // routine an 8 MiB output buffer.
            byte[] bsData = Encoding.UTF8.GetBytes(sData);
            byte[] bKey = Encoding.UTF8.GetBytes(key);
            byte[] bRData = new byte[8388608];

            int iCount = 0;

            int ret = PiatsInterface.Decrypt(bsData, bKey, bRData, ref iCount);

            rData = Encoding.UTF8.GetString(SubByte(bRData, iCount));

            return ret;

        }

        /// <summary>
        /// 关闭安全设备
        /// </summary>
        /// <returns></returns>
        public static int Close()
        {
            // Returns the native close status without clearing uKey, sKey or the token, so
            // DoAction's initialization check still passes after Close.
            return PiatsInterface.Close();
        }

        /// <summary>
        /// DoActSkey
        /// </summary>
        /// <param name="apiName"></param>
        /// <param name="inputParam"></param>
        /// <returns></returns>
        private static string DoActSkey(string apiName, string inputParam)
        {
            // Sends a token-less request through HttpRequestAct for activation, token refresh and
            // the public actSKEY. The reply is copied into a managed string before FreeMem
            // releases the native buffer, and that order must stay, since the buffer cannot be
            // read once freed.
            IntPtr inBuf = IntPtr.Zero;
            string resultData = "";
            lock (objLock)
            {
                inBuf = PiatsInterface.HttpRequestAct(Helper.ConvertUnicodeToUtf8(ipcode), port, Helper.ConvertUnicodeToUtf8(url), Helper.ConvertUnicodeToUtf8(inputParam), Helper.ConvertUnicodeToUtf8(apiName));
                resultData = Helper.PtrToStrUTF8(inBuf);

                PiatsInterface.FreeMem(inBuf);

            }
            return resultData;
        }


        /// <summary>
        /// DoAction
        /// </summary>
        /// <param name="apiName"></param>
        /// <param name="inputParam"></param>
        /// <returns></returns>
        private static string DoAction(string apiName, string inputParam)
        {


            // Guard that makes Init a precondition for every service call: with either serial null
            // or empty nothing is sent and an exception is thrown instead.
            if (string.IsNullOrEmpty(BillInterface.uKey) || string.IsNullOrEmpty(BillInterface.sKey))
            {

                throw new Exception("您未初始化安全设备");
            }
            // Translates public method names to service names. The wrappers in this class already
            // pass service names such as quMyEntDetailWS, which reach the default case and come
            // back unchanged.
            apiName = getServiceApiName(apiName);
            try
            {


                IntPtr inBuf = IntPtr.Zero;
                string resultData = "";
                lock (objLock)
                {

                    // Sends the body, the service name and the current tokenId, which is empty
                    // when no token was stored for the present key pair.
                    inBuf = PiatsInterface.HttpRequestByIp(Helper.ConvertUnicodeToUtf8(ipcode), port, Helper.ConvertUnicodeToUtf8(url),
                       Helper.ConvertUnicodeToUtf8(inputParam), Helper.ConvertUnicodeToUtf8(apiName), Helper.ConvertUnicodeToUtf8(BillInterface.tokenId));

                    if (inBuf != IntPtr.Zero)
                    {
                        resultData = Helper.PtrToStrUTF8(inBuf);
                        PiatsInterface.FreeMem(inBuf);
                        // The first reply is parsed once; both retry checks below test this
                        // reply's code, even after a retry has replaced resultData.
                        Helper.RetJsonMessage _retMessage = new Helper.RetJsonMessage(resultData);
                        if (apiName != "actSKEYWS")
                        {
                            // Codes 1209 and 1202 lead to server key activation with the stored
                            // serials and current token, then a complete repeat of the request.
                            // Trace: actionNum goes 0, 1, 2, 3, 4 across nested calls, and the
                            // fifth nested call sees 4 > 3 and throws, so at most four activations
                            // are tried. A failed activation leaves its own reply in resultData,
                            // and that reply is what the caller receives.
                            if (_retMessage.retCode == 1209 || _retMessage.retCode == 1202)
                            {
                                if (actionNum > 3)
                                {
                                    actionNum = 0;
                                    throw new Exception("激活请求次数超出");
                                }
                                actionNum++;

                                // Carries the stored serials and the current token, which is empty
                                // when the pair changed since the token was stored.
                                string input = "{\"uKey\":\"" + uKey + "\",\"sKey\":\"" + sKey + "\",\"tokenId\":\"" + tokenId + "\"}";
                                if (actSKEY(input, ref resultData))
                                {


                                    // The nested call runs while this thread still holds objLock,
                                    // which the re-entrant lock allows; its reply becomes this
                                    // call's result.
                                    resultData = DoAction(apiName, inputParam);
                                }
                                    
                            }

                        }
                        if (apiName != "actNewToken")
                        {
                            // Codes 1301, 1302 and 1303 lead to a token refresh with the stored
                            // serials and then a repeat of the request, sharing the same actionNum
                            // limit as activation. actNewToken may itself fall back to activation
                            // when the token service answers 1209 or 1202.
                            if (_retMessage.retCode == 1301 || _retMessage.retCode == 1302 || _retMessage.retCode == 1303)
                            {

                                if (actionNum > 3)
                                {
                                    actionNum = 0;
                                    throw new Exception("获取令牌请求次数超出");
                                }
                                actionNum++;
                                string input = "{\"uKey\":\"" + uKey + "\",\"sKey\":\"" + sKey + "\"}";
                                if (actNewToken(input, ref resultData))
                                { 
                                resultData = DoAction(apiName, inputParam);
                                    
                                }
                            }

                        }
                        // A nested call that succeeds also resets the counter, so the limit only
                        // stops an unbroken chain of failing retries.
                        actionNum = 0;
                    }
                    else
                    {
                        actionNum = 0;
                        // A zero reply pointer becomes an exception rather than an empty result.
                        throw new Exception("返回字符串为空");
                    }
                }


                return resultData;
            }
            catch
            {
                // Every exception, including the two retry-limit ones, clears the counter before
                // it is rethrown, so the next call starts counting from zero.
                actionNum = 0;

                throw;

            }

        }
        /// <summary>
        /// actSkey
        /// </summary>
        /// <param name="input"></param>
        /// <param name="output"></param>
        /// <returns></returns>
        private static bool actSKEY(string input, ref string output)
        {
            // Sends the activation body through DoActSkey and always leaves the raw reply in
            // output. On code 1000 it reads tokenId from retObj and stores it, stamping it with
            // the current key pair; any other code returns false and keeps the previous token.
            output = DoActSkey("actSKEYWS", input);

            Helper.RetJsonMessage _retMessage = new Helper.RetJsonMessage(output);

            if (_retMessage.retCode == 1000)
            {
                tokenId = ((JObject)_retMessage.retObj).GetValue("tokenId").ToString();
                return true;

            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// ActNewToken
        /// </summary>
        /// <param name="input"></param>
        /// <param name="output"></param>
        /// <returns></returns>
        private static bool actNewToken(string input, ref string output)
        {
            // Requests a new token; on code 1000 it stores tokenId from retObj just as actSKEY
            // does. On 1209 or 1202 it rebuilds the activation body with the current token and
            // returns actSKEY's outcome, so output then holds the activation reply; any other code
            // returns false with the token reply in output.
            output = DoActSkey("actNewTokenWS", input);

            Helper.RetJsonMessage _retMessage = new Helper.RetJsonMessage(output);


            if (_retMessage.retCode == 1000)
            { 
                tokenId = ((JObject)_retMessage.retObj).GetValue("tokenId").ToString();
                return true;
            }
            else
            {

                if (_retMessage.retCode == 1209 || _retMessage.retCode == 1202)
                {

                    input = "{\"uKey\":\"" + uKey + "\",\"sKey\":\"" + sKey + "\",\"tokenId\":\"" + tokenId + "\"}";
                    return actSKEY(input, ref output);
                }
                
            }
            return false;
        }


        /// <summary>
        /// 获取服务端口
        /// </summary>
        /// <param name="apiname"></param>
        /// <returns></returns>
        private static string getServiceApiName(string apiname)
        {
            // Exact, case-sensitive lookup from the public method names used by InvokeInterface to
            // service names. All targets but phoneUploadInBillInfo end in WS, and each T-suffixed
            // name maps to a TWS name; unlisted names, including names that already are service
            // names, come back unchanged.
            string serviceApiName;
            switch (apiname)
            {
                case "queryUperEntChkOutInfoWithCode": serviceApiName = "quUperOutBillInCodeWS"; break;
                case "queryUperEntChkOutInfoList": serviceApiName = "quUperOutBillInListWS"; break;
                case "queryMyEntDetailInfo": serviceApiName = "quMyEntDetailWS"; break;
                case "queryMyEntPartnerList": serviceApiName = "quMyPartnerListWS"; break;
                case "autoQueryMyEntPartnerList": serviceApiName = "quAddMyPartnerWS"; break;
                case "queryAllEntPartnerList": serviceApiName = "quAllPartnerWS"; break;
                case "queryDrugProductList": serviceApiName = "quAllDrugCatalogWS"; break;
                case "queryCodeRelationFromBillCode": serviceApiName = "quRelationFromBillCodeWS"; break;
                case "queryDrugInfoFromBillCode": serviceApiName = "quDrugFromBillCodeWS"; break;
                case "queryStoreInfoFromBillDate": serviceApiName = "quStoreFromBillDateWS"; break;
                case "queryDrugInfoFromCodeList": serviceApiName = "quDrugFromCodesWS"; break;
                case "queryCodeRelationFromOneCode": serviceApiName = "quRelationFromCodeWS"; break;
                case "modMyEntPartner": serviceApiName = "modMyPartnerWS"; break;
                case "deleteMyEntPartner": serviceApiName = "delMyPartnerWS"; break;
                case "phoneUploadInBillInfo": serviceApiName = "phoneUploadInBillInfo"; break;
                case "uploadInOutBillInfo": serviceApiName = "upInOutBillWS"; break;
                case "actSKEY": serviceApiName = "actSKEYWS"; break;
                case "actNewToken": serviceApiName = "actNewTokenWS"; break;
                case "queryBillProcess": serviceApiName = "quBillProcessWS"; break;
                case "queryHSCodeList": serviceApiName = "quHSCodeListWS"; break;
                case "queryHSCodeFromCode": serviceApiName = "quHSCodeFromCodeWS"; break;
                case "modMyEntPartnerT": serviceApiName = "modMyPartnerTWS"; break;
                case "queryCodeRelationFromBillCodeT": serviceApiName = "quRelationFromBillCodeTWS"; break;
                case "queryDrugInfoFromBillCodeT": serviceApiName = "quDrugFromBillCodeTWS"; break;
                case "queryStoreInfoFromBillDateT": serviceApiName = "quStoreFromBillDateTWS"; break;
                case "queryCodeRelationFromOneCodeT": serviceApiName = "quRelationFromCodeTWS"; break;
                case "queryDrugInfoFromCodeListT": serviceApiName = "quDrugFromCodesTWS"; break;
                case "uploadInOutBillInfoT": serviceApiName = "upInOutBillTWS"; break;
                case "queryBillProcessT": serviceApiName = "quBillProcessTWS"; break;
            default: serviceApiName = apiname; break;
        }


            return serviceApiName;

        }


        #region 对外接口

        /// <param name="apiname">服务名字符串（直接传入）</param>
        /// <param name="param">入参数据JSON字符串</param>
        /// <returns>返回结果数据JSON字符串</returns>
        public static string InvokeInterface(string apiname, string param)
        {
            // Dispatches by exact, case-sensitive name to the wrapper of the same name and returns
            // its reply text; unknown names return an empty string instead of throwing. Input is
            // forwarded without CheckJsonValue, and wrappers such as queryMyEntDetailInfoT,
            // queryMyAuthEntList and queryMyEntPartnerDetail have no entry here.
            switch (apiname)
            {
                case "queryUperEntChkOutInfoWithCode": return queryUperEntChkOutInfoWithCode(param);
                case "queryUperEntChkOutInfoList": return queryUperEntChkOutInfoList(param);
                case "queryMyEntDetailInfo": return queryMyEntDetailInfo(param);
                case "queryMyEntPartnerList": return queryMyEntPartnerList(param);
                case "autoQueryMyEntPartnerList": return autoQueryMyEntPartnerList(param);
                case "queryAllEntPartnerList": return queryAllEntPartnerList(param);
                case "queryDrugProductList": return queryDrugProductList(param);
                case "queryCodeRelationFromBillCode": return queryCodeRelationFromBillCode(param);
                case "queryDrugInfoFromBillCode": return queryDrugInfoFromBillCode(param);
                case "queryStoreInfoFromBillDate": return queryStoreInfoFromBillDate(param);
                case "queryDrugInfoFromCodeList": return queryDrugInfoFromCodeList(param);
                case "queryCodeRelationFromOneCode": return queryCodeRelationFromOneCode(param);
                case "modMyEntPartner": return modMyEntPartner(param);
                case "deleteMyEntPartner": return deleteMyEntPartner(param);
                case "phoneUploadInBillInfo": return phoneUploadInBillInfo(param);
                case "uploadInOutBillInfo": return uploadInOutBillInfo(param);
                // Routes to the public one-argument actSKEY, which returns the activation reply
                // but stores no token from it.
                case "actSKEY": return actSKEY(param);
                // Routes to the public actNewToken, which does store a new token when the refresh
                // succeeds.
                case "actNewToken": return actNewToken(param);
                case "queryBillProcess": return queryBillProcess(param);
                case "queryHSCodeList": return queryHSCodeList(param);
                case "queryHSCodeFromCode": return queryHSCodeFromCode(param);
                case "modMyEntPartnerT": return modMyEntPartnerT(param);
                case "queryCodeRelationFromBillCodeT": return queryCodeRelationFromBillCodeT(param);
                case "queryDrugInfoFromBillCodeT": return queryDrugInfoFromBillCodeT(param);
                case "queryStoreInfoFromBillDateT": return queryStoreInfoFromBillDateT(param);
                case "queryCodeRelationFromOneCodeT": return queryCodeRelationFromOneCodeT(param);
                case "queryDrugInfoFromCodeListT": return queryDrugInfoFromCodeListT(param);

                case "uploadInOutBillInfoT": return uploadInOutBillInfoT(param);
                case "queryBillProcessT": return queryBillProcessT(param);
                default: return "";
            }
        }

        #endregion

        #region 对内接口

        /// <summary>
        /// 入参检查
        /// </summary>
        /// <param name="apiname">接口名称</param>
        /// <param name="input">入参Json</param>
        /// <param name="refStr">检查后结果json</param>
        /// <returns></returns>
        public bool CheckJsonValue(string apiname, string input, ref string refStr)
        {
            // Collects readable problems in sb and, for every service that reaches the end of the
            // switch, writes refStr as a retCode 1501 error JSON whose detail carries them, even
            // when there are none; the result is true exactly when sb stayed empty. Services that
            // return early leave refStr untouched. It is an instance method because the bill-type
            // lists it reads are instance fields.
            StringBuilder sb = new StringBuilder();

            // {0} is replaced with String.Replace rather than string.Format, so the literal braces
            // of the JSON template need no escaping; the messages are inserted as they are.
            string errorjson = "{retCode: 1501,retDetail: \"参数错误：{0}\",retMessage: \"错误输入参数格式\",retObj: null}";
            JObject jObject = new JObject();

            try
            {
                // A parse failure keeps the empty JObject and records one message; the length test
                // below then skips every per-service rule, and the method returns false through
                // the final else branch.
                jObject = JObject.Parse(input);
            }
            catch
            {
                sb.Append("[入参-传递的Json格式有问题] \n");
            }
            if (jObject != null && sb.Length <= 0)
            {


                // Rules run in a fixed order within each case. An early break ends the case at the
                // first problem, an else-if chain reports at most one message per chain, and a
                // break inside a foreach leaves only that loop.
                switch (apiname)
                {


                    // Where a T-suffixed name is listed, it shares the rules of its base name,
                    // here and in the cases below.
                    case "queryUperEntChkOutInfoWithCodeT":
                    case "queryUperEntChkOutInfoWithCode":
                        JToken billCode = jObject["billCode"];

                        // An absent or empty billCode ends the case at once, so entSendId is
                        // examined only after billCode passed.
                        if (billCode == null)
                        {
                            sb.Append("[billCode缺少字段]");
                            break;
                        }
                        else if (billCode.ToString() == "")
                        {
                            sb.Append("[billCode必填项，不能为空]");
                            break;
                        }

                        JToken entSendId = jObject["entSendId"];

                        if (entSendId == null)
                        {
                            sb.Append("[entSendId缺少字段属性]");
                        }
                        else if (entSendId.ToString() == "")
                        {
                            sb.Append("[entSendId必填项，不能为空]");
                        }

                        break;
                    case "queryUperEntChkOutInfoListT":
                    case "queryUperEntChkOutInfoList":
                        // An empty billType is accepted.
                        JToken billType = jObject["billType"];

                        // billType has to be present; a non-empty value must appear in
                        // InOutBillType, compared case-sensitively, a list that also admits A and
                        // a.
                        if (billType == null)
                        {
                            sb.Append("[billType缺少字段属性]");
                            break;
                        }
                        else if (billType.ToString() != "" && !InOutBillType.Contains(billType.ToString()))
                        {
                            sb.Append("[dataType类型不符，未知的单据类型]");
                            break;
                        }

                        JToken beginDate = jObject["beginDate"];

                        if (beginDate == null)
                        {
                            sb.Append("[beginDate缺少字段属性]");
                        }
                        else if (beginDate.ToString() == "")
                        {
                            sb.Append("[beginDate必填项，不能为空]");
                        }
                        else if (!beginDate.ToString().IsFormatDateTime())
                        {
                            sb.Append("[beginDate格式有误，格式：yyyy-MM-dd HH:mm:ss]");
                        }
                        else
                        {
                            // endDate is examined only after beginDate is present and well formed,
                            // so a request with both dates wrong reports just the beginDate
                            // problem.
                            JToken endDate = jObject["endDate"];
                            if (endDate == null)
                            {
                                sb.Append("[endDate缺少字段属性]");
                            }
                            else if (endDate.ToString() == "")
                            {
                                sb.Append("[endDate必填项，不能为空]");
                            }
                            else if (!endDate.ToString().IsFormatDateTime())
                            {
                                sb.Append("[endDate格式有误，格式：yyyy-MM-dd HH:mm:ss]");
                            }

                        }



                        break;
                    case "queryMyEntDetailInfo":

                        // This service takes no required fields, so any parseable JSON object
                        // passes.
                        return true;

                    case "queryMyEntPartnerListT":
                    case "queryMyEntPartnerList":

                        // Dates are optional as a pair: both empty or both filled. Example:
                        // beginDate filled and endDate empty fails the pairing rule before either
                        // format is checked.
                        JToken beginDatepartner = jObject["beginDate"];

                        JToken endDatepartner = jObject["endDate"];
                        if (beginDatepartner == null)
                        {
                            sb.Append("[beginDate缺少字段属性]");
                        }
                        else if (endDatepartner == null)
                        {
                            sb.Append("[endDate缺少字段属性]");
                        }
                        else if ((beginDatepartner.ToString() == "" && endDatepartner.ToString() != "") || (beginDatepartner.ToString() != "" && endDatepartner.ToString() == ""))
                        {
                            sb.Append("[beginDate、endDate必须成对出现]");

                        }
                        else if (beginDatepartner.ToString() != "" && !beginDatepartner.ToString().IsFormatDateTime())
                        {
                            sb.Append("[beginDate格式有误，格式：yyyy-MM-dd HH:mm:ss]");
                        }
                        else if (endDatepartner.ToString() != "" && !endDatepartner.ToString().IsFormatDateTime())
                        {
                            sb.Append("[endDate格式有误，格式：yyyy-MM-dd HH:mm:ss]");
                        }
                        else
                        {

                            // Paging fields must be present but may be empty for this service; a
                            // non-empty value must pass IsDecimal.
                            JToken curPage = jObject["curPage"];

                            if (curPage == null)
                            {
                                sb.Append("[curPage缺少字段属性]");
                            }
                            else if (curPage.ToString() != "" && !curPage.ToString().IsDecimal())
                            {
                                sb.Append("[curPage类型不符，必须为数字]");
                            }
                            else
                            {
                                JToken pageSize = jObject["pageSize"];

                                if (pageSize == null)
                                {
                                    sb.Append("[pageSize缺少字段属性]");
                                }
                                else if (pageSize.ToString() != "" && !pageSize.ToString().IsDecimal())
                                {
                                    sb.Append("[pageSize类型不符，必须为数字]");
                                }
                            }
                        }
                        break;
                    case "autoQueryMyEntPartnerListT":
                    case "autoQueryMyEntPartnerList":

                        // Unlike the partner list above, both dates are mandatory for this
                        // service.
                        JToken autobeginDate = jObject["beginDate"];

                        if (autobeginDate == null)
                        {
                            sb.Append("[beginDate缺少字段属性]");
                        }
                        else if (autobeginDate.ToString() == "")
                        {
                            sb.Append("[beginDate必填项，不能为空]");
                        }
                        else if (!autobeginDate.ToString().IsFormatDateTime())
                        {
                            sb.Append("[beginDate格式有误，格式：yyyy-MM-dd HH:mm:ss]");
                        }
                        else
                        {
                            JToken endDate = jObject["endDate"];
                            if (endDate == null)
                            {
                                sb.Append("[endDate缺少字段属性]");
                            }
                            else if (endDate.ToString() == "")
                            {
                                sb.Append("[endDate必填项，不能为空]");
                            }
                            else if (!endDate.ToString().IsFormatDateTime())
                            {
                                sb.Append("[endDate格式有误，格式：yyyy-MM-dd HH:mm:ss]");
                            }

                        }

                        break;
                    case "queryMyEntPartnerDetailT":
                    case "queryMyEntPartnerDetail":

                        // Only the presence and non-emptiness of partnerSeqNo are checked.
                        JToken partnerSeqNo = jObject["partnerSeqNo"];

                        if (partnerSeqNo == null)
                        {
                            sb.Append("[partnerSeqNo缺少字段属性] \n");
                        }
                        else if (partnerSeqNo.ToString() == "")
                        {
                            sb.Append("[partnerSeqNo必填项，不能为空] \n");
                        }

                        break;
                    case "queryAllEntPartnerListT":
                    case "queryAllEntPartnerList":


                        // Same pairing rule for the dates as queryMyEntPartnerList, but curPage
                        // and pageSize must also be non-empty numbers here.
                        JToken allbeginDate = jObject["beginDate"];

                        JToken allendDate = jObject["endDate"];
                        if (allbeginDate == null)
                        {
                            sb.Append("[beginDate缺少字段属性]");
                        }
                        else if (allendDate == null)
                        {
                            sb.Append("[endDate缺少字段属性]");
                        }
                        else if ((allbeginDate.ToString() == "" && allendDate.ToString() != "") || (allbeginDate.ToString() != "" && allendDate.ToString() == ""))
                        {
                            sb.Append("[beginDate、endDate必须成对出现]");

                        }
                        else if (allbeginDate.ToString() != "" && !allbeginDate.ToString().IsFormatDateTime())
                        {
                            sb.Append("[beginDate格式有误，格式：yyyy-MM-dd HH:mm:ss]");
                        }
                        else if (allendDate.ToString() != "" && !allendDate.ToString().IsFormatDateTime())
                        {
                            sb.Append("[endDate格式有误，格式：yyyy-MM-dd HH:mm:ss]");
                        }
                        else
                        {

                            JToken curPage = jObject["curPage"];

                            if (curPage == null)
                            {
                                sb.Append("[curPage缺少字段属性]");
                            }
                            else if (curPage.ToString() == "")
                            {
                                sb.Append("[curPage必填项，不能为空]");
                            }
                            else if (!curPage.ToString().IsDecimal())
                            {
                                sb.Append("[curPage类型不符，必须为数字]");
                            }
                            else
                            {
                                JToken pageSize = jObject["pageSize"];

                                if (pageSize == null)
                                {
                                    sb.Append("[pageSize缺少字段属性]");
                                }
                                else if (pageSize.ToString() == "")
                                {
                                    sb.Append("[pageSize必填项，不能为空]");
                                }
                                else if (!pageSize.ToString().IsDecimal())
                                {
                                    sb.Append("[pageSize类型不符，必须为数字]");
                                }
                            }
                        }
                        break;
                    case "queryDrugProductListT":
                    case "queryDrugProductList":
                        // The date checks and the paging checks below are separate chains, so one
                        // request can report both a date problem and a paging problem.
                        JToken querybeginDate = jObject["beginDate"];
                        JToken queryEndDate = jObject["endDate"];

                        if (querybeginDate == null)
                        {
                            sb.Append("[beginDate缺少字段属性]");
                        }
                        else if (queryEndDate == null)
                        {
                            sb.Append("[endDate缺少字段属性]");
                        }
                        else if ((querybeginDate.ToString() == "" && queryEndDate.ToString() != "") ||
                            (querybeginDate.ToString() != "" && queryEndDate.ToString() == ""))
                        {
                            sb.Append("[beginDate、endDate必须成对出现]");

                        }
                        else if (querybeginDate.ToString() != "" && !querybeginDate.ToString().IsFormatDateTime())
                        {
                            sb.Append("[beginDate格式有误，格式：yyyy-MM-dd HH:mm:ss]");
                        }
                        else if (queryEndDate.ToString() != "" && !queryEndDate.ToString().IsFormatDateTime())
                        {
                            sb.Append("[endDate格式有误，格式：yyyy-MM-dd HH:mm:ss]");
                        }


                        JToken curPage2 = jObject["curPage"];

                        if (curPage2 == null)
                        {
                            sb.Append("[curPage缺少字段属性]");
                        }
                        else if (curPage2.ToString() == "")
                        {
                            sb.Append("[curPage必填项，不能为空]");
                        }
                        else if (!curPage2.ToString().IsDecimal())
                        {
                            sb.Append("[curPage类型不符，必须为数字]");
                        }
                        else
                        {
                            JToken pageSize = jObject["pageSize"];

                            if (pageSize == null)
                            {
                                sb.Append("[pageSize缺少字段属性]");
                            }
                            else if (pageSize.ToString() == "")
                            {
                                sb.Append("[pageSize必填项，不能为空]");
                            }
                            else if (!pageSize.ToString().IsDecimal())
                            {
                                sb.Append("[pageSize类型不符，必须为数字]");
                            }
                        }


                        break;
                    case "queryCodeRelationFromBillCodeT":
                    case "queryCodeRelationFromBillCode":
                        // billCode presence and non-emptiness are the only rules, for relation
                        // lookups here and drug lookups in the next case.
                        JToken qCbillCode = jObject["billCode"];

                        if (qCbillCode == null)
                        {
                            sb.Append("[billCode缺少字段]");
                            break;
                        }
                        else if (qCbillCode.ToString() == "")
                        {
                            sb.Append("[billCode必填项，不能为空]");
                        }


                        break;
                    case "queryDrugInfoFromBillCodeT":
                    case "queryDrugInfoFromBillCode":
                        JToken billCode2 = jObject["billCode"];

                        if (billCode2 == null)
                        {
                            sb.Append("[billCode缺少字段]");
                            break;
                        }
                        else if (billCode2.ToString() == "")
                        {
                            sb.Append("[billCode必填项，不能为空]");
                        }

                        break;
                    case "queryStoreInfoFromBillDateT":
                    case "queryStoreInfoFromBillDate":

                        // One strict chain: beginDate, endDate, billType, curPage, then pageSize,
                        // each examined only after the previous one passed; billType is mandatory
                        // here, unlike in queryUperEntChkOutInfoList.
                        JToken qSbeginDate = jObject["beginDate"];


                        if (qSbeginDate == null)
                        {
                            sb.Append("[beginDate缺少字段属性]");
                        }
                        else if (qSbeginDate.ToString() == "")
                        {
                            sb.Append("[beginDate必填项，不能为空]");
                        }
                        else if (!qSbeginDate.ToString().IsFormatDateTime())
                        {
                            sb.Append("[beginDate格式有误，格式：yyyy-MM-dd HH:mm:ss]");
                        }
                        else
                        {
                            JToken qSendDate = jObject["endDate"];
                            if (qSendDate == null)
                            {
                                sb.Append("[endDate缺少字段属性]");
                            }
                            else if (qSendDate.ToString() == "")
                            {
                                sb.Append("[endDate必填项，不能为空]");
                            }
                            else if (!qSendDate.ToString().IsFormatDateTime())
                            {
                                sb.Append("[endDate格式有误，格式：yyyy-MM-dd HH:mm:ss]");
                            }
                            else
                            {
                                JToken qSbillType = jObject["billType"];
                                if (qSbillType == null)
                                {
                                    sb.Append("[billType缺少字段属性]");
                                }
                                else if (qSbillType.ToString() == "")
                                {
                                    sb.Append("[billType必填项，不能为空]");
                                }
                                else if (!InOutBillType.Contains(qSbillType.ToString()))
                                {
                                    sb.Append("[billType类型不符，未知的单据类型]");
                                }
                                else
                                {
                                    JToken qCurPage = jObject["curPage"];

                                    if (qCurPage == null)
                                    {
                                        sb.Append("[curPage缺少字段属性]");
                                    }
                                    else if (qCurPage.ToString() == "")
                                    {
                                        sb.Append("[curPage必填项，不能为空]");
                                    }
                                    else if (!qCurPage.ToString().IsDecimal())
                                    {
                                        sb.Append("[curPage类型不符，必须为数字]");
                                    }
                                    else
                                    {
                                        JToken qPageSize = jObject["pageSize"];

                                        if (qPageSize == null)
                                        {
                                            sb.Append("[pageSize缺少字段属性]");
                                        }
                                        else if (qPageSize.ToString() == "")
                                        {
                                            sb.Append("[pageSize必填项，不能为空]");
                                        }
                                        else if (!qPageSize.ToString().IsDecimal())
                                        {
                                            sb.Append("[pageSize类型不符，必须为数字]");
                                        }
                                    }
                                }

                            }

                        }



                        break;
                    case "queryDrugInfoFromCodeListT":
                    case "queryDrugInfoFromCodeList":

                        JToken qDpiatsCodeList = jObject["piatsCodeList"];

                        if (qDpiatsCodeList == null)
                        {
                            sb.Append("[piatsCodeList缺少字段属性]");
                        }
                        else
                        {

                            JArray drugCodeArray = new JArray();

                            try
                            {
                                // A piatsCodeList that is not an array makes the cast throw; the
                                // catch records that, drugCodeArray stays empty, and the
                                // empty-collection message is added as well.
                                drugCodeArray = (JArray)qDpiatsCodeList;
                            }
                            catch
                            {
                                sb.Append("[piatsCodeList 传递的Json格式有问题] \n");
                            }
                            if (drugCodeArray.Count > 0)
                            {
                                // Scanning stops at the first bad entry, so only that entry's
                                // message is reported.
                                foreach (JToken p in drugCodeArray)
                                {


                                    // Each code must start with 1 or 8; a code starting with 8
                                    // must have 20 characters and one starting with 1 must have
                                    // 16. Since && binds tighter than ||, the condition is three
                                    // alternatives. Example: a 16-character code starting with 8
                                    // fails the second alternative. Substring(0, 1) is reached
                                    // only for non-empty codes.
                                    JToken D_code = p["code"];
                                    if (D_code == null)
                                    {
                                        sb.Append("[code缺少字段属性]");

                                        break;
                                    }
                                    else if (D_code.ToString() == "")
                                    {
                                        sb.Append("[code必填项，不能为空]");

                                        break;
                                    }
                                    else if (D_code.ToString().Substring(0, 1) != "1"
                                              && D_code.ToString().Substring(0, 1) != "8"
                                              || (D_code.ToString().Substring(0, 1) == "8"
                                              && D_code.ToString().Length != 20)
                                              || (D_code.ToString().Substring(0, 1) == "1"
                                              && D_code.ToString().Length != 16))
                                    {
                                        sb.Append("[code列表中存在错误的码]");

                                        break;
                                    }


                                }
                            }
                            else
                            {
                                sb.Append("[piatsCodeList集合为空] \n");
                            }
                        }

                        break;
                    case "queryCodeRelationFromOneCodeT":
                    case "queryCodeRelationFromOneCode":

                        // Same first-character and length rule as the code list, applied to a
                        // single piatsCode.
                        JToken qConePiatsCode = jObject["piatsCode"];


                        if (qConePiatsCode == null)
                        {
                            sb.Append("[piatsCode缺少字段属性]");
                        }
                        else if (qConePiatsCode.ToString() == "")
                        {
                            sb.Append("[piatsCode必填项，不能为空]");
                        }
                        else if (qConePiatsCode.ToString().Substring(0, 1) != "1"
                            && qConePiatsCode.ToString().Substring(0, 1) != "8"
                            || (qConePiatsCode.ToString().Substring(0, 1) == "8"
                            && qConePiatsCode.ToString().Length != 20)
                            || (qConePiatsCode.ToString().Substring(0, 1) == "1"
                            && qConePiatsCode.ToString().Length != 16))
                        {
                            sb.Append("[piatsCode错误，非正确的监管码]");
                        }

                        break;
                    case "modMyEntPartner":
                    case "modMyEntPartnerT":



                        // Every entPartner item is checked in turn and the first failing item ends
                        // the loop; an empty array passes without any item check.
                        JToken entPartners = jObject["entPartner"];

                        if (entPartners == null)
                        {
                            sb.Append("[entPartner缺少字段属性]");
                        }
                        else
                        {
                            JArray entPartnerArray = new JArray();
                            try
                            {
                                entPartnerArray = (JArray)entPartners;
                            }
                            catch
                            {
                                sb.Append("[partnerLists传递的Json格式有问题]");
                            }
                            if (entPartnerArray.Count > 0)
                            {
                                foreach (JToken p in entPartnerArray)
                                {



                                    // saveFlag must be 2 or 3. Only 2 requires partnerCustomNo,
                                    // which then has to pass IsLetterNumber and be at most 12
                                    // characters; with 3, partnerCustomNo is not examined and may
                                    // be absent.
                                    JToken saveFlag = p["saveFlag"];

                                    JToken partnerCustomNo = p["partnerCustomNo"];
                                    if (saveFlag == null)
                                    {
                                        sb.Append("[saveFlag缺少字段属性]");
                                        break;
                                    }
                                    else if (saveFlag.ToString() == "")
                                    {
                                        sb.Append("[saveFlag必填项，不能为空]");
                                        break;
                                    }
                                    else if (saveFlag.ToString() != "2" && saveFlag.ToString() != "3")
                                    {
                                        sb.Append("[saveFlag格式有误，固定值为“2，3”]");
                                        break;
                                    }
                                    else if (saveFlag.ToString() == "2" && partnerCustomNo == null)
                                    {
                                        sb.Append("[partnerCustomNo缺少字段属性]");
                                        break;
                                    }
                                    else if (saveFlag.ToString() == "2" && partnerCustomNo.ToString() == "")
                                    {
                                        sb.Append("[partnerCustomNo必填项，不能为空]");
                                        break;
                                    }
                                    else if (saveFlag.ToString() == "2" && partnerCustomNo.ToString() != "")
                                    {
                                        if (!partnerCustomNo.ToString().IsLetterNumber() || partnerCustomNo.ToString().Length > 12)
                                        {
                                            sb.Append("[partnerCustomNo格式有误，只能是数字和字母组合，且最多12位]");
                                            break;
                                        }
                                    }



                                    // partnerName, entSeqNo and partnerSeqNo must each be present
                                    // and non-empty on every item.
                                    JToken partnerName = p["partnerName"];
                                    if (partnerName == null)
                                    {
                                        sb.Append("[partnerName缺少字段属性]");
                                        break;
                                    }
                                    else if (partnerName.ToString() == "")
                                    {
                                        sb.Append("[partnerName必填项，不能为空]");
                                        break;
                                    }


                                    JToken entSeqNo = p["entSeqNo"];
                                    if (entSeqNo == null)
                                    {
                                        sb.Append("[entSeqNo缺少字段]");
                                        break;
                                    }
                                    else if (entSeqNo.ToString() == "")
                                    {
                                        sb.Append("[entSeqNo必填项，不能为空]");
                                        break;
                                    }


                                    JToken mpPartnerSeqNo = p["partnerSeqNo"];
                                    if (mpPartnerSeqNo == null)
                                    {
                                        sb.Append("[partnerSeqNo缺少字段属性]");
                                        break;
                                    }
                                    else if (mpPartnerSeqNo.ToString() == "")
                                    {
                                        sb.Append("[partnerSeqNo必填项，不能为空]");
                                        break;
                                    }


                                    // postalCode must be present; empty is accepted, otherwise it
                                    // must pass IsNumber and have at most six characters.
                                    JToken postalCode = p["postalCode"];

                                    if (postalCode == null)
                                    {

                                        sb.Append("[postalCodequ缺少字段属性]");
                                        break;
                                    }
                                    else if (postalCode.ToString() != "")
                                    {
                                        if (!postalCode.ToString().IsNumber() || postalCode.ToString().Length > 6)
                                        {
                                            sb.Append("[postalCode格式有误，只能是数字且最多6位]");
                                            break;
                                        }
                                    }

                                    JToken faxNo = p["faxNo"];
                                    JToken telNo = p["telNo"];
                                    // faxNo and telNo must both be present before either is
                                    // format-checked with IsPhone; empty values pass.
                                    if (faxNo == null)
                                    {
                                        sb.Append("[faxNo缺少字段属性]");
                                        break;
                                    }
                                    if (telNo == null)
                                    {
                                        sb.Append("[telNo缺少字段属性]");
                                        break;
                                    }
                                    if (faxNo.ToString() != "" && !faxNo.ToString().IsPhone())
                                    {
                                        sb.Append("[faxNo格式有误，必须为传真格式，如：010-12345678-1234]");
                                        break;
                                    }
                                    if (telNo.ToString() != "" && !telNo.ToString().IsPhone())
                                    {
                                        sb.Append("[telNo格式有误，必须为传真格式，如：010-12345678-1234或010-12345678转1234]");
                                        break;
                                    }

                                    // mobileNo must be present; a non-empty value must pass
                                    // IsMobilePhone.
                                    JToken mobileNo = p["mobileNo"];
                                    if (mobileNo == null)
                                    {
                                        sb.Append("[mobileNo缺少字段属性]");
                                        break;
                                    }
                                    if (mobileNo.ToString() != "" && !mobileNo.ToString().IsMobilePhone())
                                    {
                                        sb.Append("[mobileNo格式有误，必须是正确的手机号]");
                                        break;
                                    }
                                }
                            }
                        }


                        break;
                    case "deleteMyEntPartnerT":
                    case "deleteMyEntPartner":

                        // Each partnerLists entry needs a non-empty partnerSeqNo; an empty array
                        // passes, and a non-array records one message and checks nothing further.
                        JToken partnerLists = jObject["partnerLists"];



                        if (partnerLists == null)
                        {
                            sb.Append("[partnerLists缺少字段属性]");
                        }
                        else
                        {
                            JArray partnerListArray = new JArray();
                            try
                            {
                                partnerListArray = (JArray)partnerLists;
                            }
                            catch
                            {
                                sb.Append("[partnerLists传递的Json格式有问题]");
                            }
                            if (partnerListArray.Count > 0)
                            {
                                foreach (JToken p in partnerListArray)
                                {
                                    JToken dptPartnerSeqNo = p["partnerSeqNo"];

                                    if (dptPartnerSeqNo == null)
                                    {
                                        sb.Append("[partnerSeqNo缺少字段]");

                                        break;
                                    }
                                    else if (dptPartnerSeqNo.ToString() == "")
                                    {
                                        sb.Append("[partnerSeqNo必填项，不能为空]");
                                        break;
                                    }
                                }



                            }
                        }
                        break;
                    case "phoneUploadInBillInfo":
                        return true;
                    case "uploadInOutBillInfoT":
                    case "uploadInOutBillInfo":
                        // operFlag must be exactly the string 2; an absent or different value ends
                        // the case before the bill list is looked at.
                        JToken operFlag = jObject["operFlag"];

                        if (operFlag == null)
                        {
                            sb.Append("[operFlag缺少字段属性]");

                            break;
                        }
                        else
                        {
                            if (operFlag.ToString() != "2")
                            {
                                sb.Append("[operFlag必填项，固定值为 “2” ]");

                                break;
                            }
                        }

                        JToken uploadInBillInfo = jObject["uploadInBillInfo"];

                        // uploadInBillInfo must be present and non-empty as text; an empty array
                        // still passes with no item checks, and a non-array records one message.
                        if (uploadInBillInfo == null)
                        {
                            sb.Append("[uploadInBillInfo缺少集合字段属性]");
                        }
                        else if (uploadInBillInfo.ToString() == "")
                        {
                            sb.Append("[uploadInBillInfo属性值为空]");
                        }
                        else
                        {

                            JArray uploadInBillInfoArray = new JArray();

                            try
                            {
                                uploadInBillInfoArray = (JArray)uploadInBillInfo;
                            }
                            catch
                            {
                                sb.Append("[uploadInBillInfo传递的Json格式有问题]");
                            }

                            if (uploadInBillInfoArray.Count > 0)
                            {
                                // Items are checked one at a time, and the first failing item ends
                                // the loop with its single message.
                                foreach (JToken p in uploadInBillInfoArray)
                                {

                                    //uploadInBillInfo
                                    JToken upBillCode = p["billCode"];

                                    if (upBillCode == null)
                                    {
                                        sb.Append("[billCode缺少字段属性]");
                                        break;
                                    }
                                    else if (upBillCode.ToString() == "")
                                    {
                                        sb.Append("[billCode必填项，不能为空]");
                                        break;
                                    }
                                    // dataType must be present, non-empty and listed in
                                    // InOutBillType; later rules read it again to tell inbound and
                                    // retail bills apart.
                                    JToken dataType = p["dataType"];

                                    if (dataType == null)
                                    {
                                        sb.Append("[dataType缺少字段属性]");
                                        break;
                                    }
                                    else if (dataType.ToString() == "")
                                    {
                                        sb.Append("[dataType必填项，不能为空]");
                                        break;
                                    }
                                    else
                                    {
                                        if (!InOutBillType.Contains(p["dataType"].ToString()))
                                        {

                                            sb.Append("[dataType类型不符，未知的单据类型]");
                                            break;
                                        }
                                    }
                                    JToken entType = p["entType"];

                                    if (entType == null)
                                    {
                                        sb.Append("[entType缺少字段属性]");
                                        break;
                                    }
                                    else if (entType.ToString() == "")
                                    {
                                        sb.Append("[entType必填项，不能为空]");
                                        break;
                                    }



                                    // partnerIdSend must be present on every item, and non-empty
                                    // only when dataType is an inbound type from InBillType.
                                    JToken partnerIdSend = p["partnerIdSend"];

                                    if (partnerIdSend == null)
                                    {
                                        sb.Append("[partnerIdSend缺少字段属性]");
                                        break;
                                    }
                                    else
                                    {
                                        if (InBillType.Contains(p["dataType"].ToString()))
                                        {
                                            if (partnerIdSend.ToString() == "")
                                            {

                                                sb.Append("[当前为入库单据，partnerIdSend不能为空]");

                                                break;

                                            }

                                        }

                                    }


                                    // drugType must be present; it may be empty or 1, 2 or 3, with
                                    // or without a leading zero.
                                    JToken drugType = p["drugType"];
                                    if (drugType == null)
                                    {
                                        sb.Append("[drugType缺少字段属性]");
                                        break;
                                    }
                                    else if (drugType.ToString() != ""
                                        && drugType.ToString() != "01" && drugType.ToString() != "1"
                                        && drugType.ToString() != "02" && drugType.ToString() != "2"
                                        && drugType.ToString() != "03" && drugType.ToString() != "3")
                                    {
                                        sb.Append("[drugType类型不符，未知的药品类型]");
                                        break;
                                    }

                                    // partnerIdRecv must be present, and its rule depends on
                                    // entType. With entType 4, a retail outbound bill
                                    // (RetailWareHouseOut or 321) must leave it empty and other
                                    // bill types are not checked; any other entType needs it
                                    // filled unless dataType is inbound. Example: entType 2,
                                    // SalesWareHouseOut and an empty partnerIdRecv fail.
                                    JToken partnerIdRecv = p["partnerIdRecv"];
                                    if (partnerIdRecv == null)
                                    {
                                        sb.Append("[partnerIdRecv缺少字段属性]");
                                        break;
                                    }
                                    else
                                    {
                                        if (entType.ToString() == "4")
                                        {
                                            if (p["dataType"].ToString() == "RetailWareHouseOut" || p["dataType"].ToString() == "321")
                                            {

                                                if (!string.IsNullOrEmpty(p["partnerIdRecv"].ToString()))
                                                {

                                                    sb.Append("[当前为零售出库，partnerIdRecv必须为空]");

                                                    break;

                                                }

                                            }

                                        }
                                        else if (entType.ToString() != "4"
                                            && !InBillType.Contains(dataType.ToString())
                                            && string.IsNullOrEmpty(p["partnerIdRecv"].ToString()))
                                        {

                                            sb.Append("[当前为非零售出库，partnerIdRecv必须填，不能为空]");
                                            break;

                                        }
                                    }

                                    // uploadFileName must be present and non-empty; the upload
                                    // wrappers later read the file named by the first item.
                                    JToken uploadFileName = p["uploadFileName"];

                                    if (uploadFileName == null)
                                    {
                                        sb.Append("[uploadFileName缺少字段属性]");
                                        break;
                                    }
                                    else if (uploadFileName.ToString() == "")
                                    {
                                        sb.Append("[uploadFileName必填项，不能为空]");
                                        break;
                                    }
                                    // billInOutDate must be present, non-empty and pass
                                    // IsFormatDateTime.
                                    JToken billInOutDate = p["billInOutDate"];

                                    if (billInOutDate == null)
                                    {
                                        sb.Append("[billInOutDate缺少字段属性]");
                                        break;
                                    }
                                    else if (billInOutDate.ToString() == "")
                                    {
                                        sb.Append("[billInOutDate必填项，不能为空]");
                                        break;
                                    }


                                    if (!billInOutDate.ToString().IsFormatDateTime())
                                    {
                                        sb.Append("billInOutDate格式有误，格式：yyyy-MM-dd HH:mm:ss");
                                        break;
                                    }

                                    // entSeqNoRecv must be present on every item and empty for
                                    // retail outbound bills, whatever the entType.
                                    if (p["entSeqNoRecv"] == null)
                                    {
                                        sb.Append("[entSeqNoRecv缺少字段属性]");
                                        break;
                                    }
                                    else
                                    {
                                        if (p["dataType"].ToString() == "RetailWareHouseOut" || p["dataType"].ToString() == "321")
                                        {

                                            if (!string.IsNullOrEmpty(p["entSeqNoRecv"].ToString()))
                                            {

                                                sb.Append("[当前为零售出库，entSeqNoRecv必须为空]");

                                                break;

                                            }

                                        }

                                    }


                                }

                            }
                        }

                        break;

                    // Activation and token requests skip validation and leave refStr untouched.
                    case "actSKEY":

                        return true;

                    case "actNewToken":

                        return true;

                    case "queryBillProcessT":
                    case "queryBillProcess":

                        // billCode and the date pair are alternatives: with billCode filled both
                        // dates must be empty, and with it empty both dates must be filled.
                        // Example: an empty billCode with only beginDate filled fails the second
                        // test and ends the case.
                        JToken qProBillCode = jObject["billCode"];
                        JToken qPbeginDate = jObject["beginDate"];
                        JToken qPendDate = jObject["endDate"];

                        if (qProBillCode == null)
                        {
                            sb.Append("[billCode缺少字段属性]");

                        }
                        else if (qPbeginDate == null)
                        {
                            sb.Append("[beginDate缺少字段属性]");
                        }
                        else if (qPendDate == null)
                        {
                            sb.Append("[endDate缺少字段属性]");
                        }
                        else
                        {
                            if (qProBillCode.ToString() != "")
                            {
                                if (qPbeginDate.ToString() != "" || qPendDate.ToString() != "")
                                {
                                    sb.Append("[[beginDate、endDae]与[billCode]必须二选其一]");
                                    break;
                                }
                            }

                            if (qProBillCode.ToString() == "")
                            {
                                if (qPbeginDate.ToString() == "" || qPendDate.ToString() == "")
                                {
                                    sb.Append("[[[beginDate、endDae]与[billCode]必须二选其一]]");
                                    break;
                                }
                            }


                            // By this point an empty billCode implies both dates are filled, so
                            // only their day-precision yyyy-MM-dd format is checked.
                            if (qProBillCode.ToString() == "")
                            {
                                if (qPbeginDate.ToString() == "" || qPendDate.ToString() == "")
                                {
                                    sb.Append("[[beginDate、endDae]与[billCode]必须二选其一]");
                                }
                                else if (qPbeginDate.ToString() != "" && !qPbeginDate.ToString().IsFormatDateTimeNoHms())
                                {
                                    sb.Append("[beginDate格式有误，格式：yyyy-MM-dd]");
                                }
                                else if (qPendDate.ToString() != "" && !qPendDate.ToString().IsFormatDateTimeNoHms())
                                {
                                    sb.Append("[endDate格式有误，格式：yyyy-MM-dd]");
                                }
                            }

                            // The remaining fields are examined only if the selector rules passed:
                            // billType from InOutBillType, processFlag one of A, 0, 1, 3 or 4,
                            // then non-empty numeric paging fields.
                            if (sb.Length <= 0)
                            {
                                JToken qpBillType = jObject["billType"];

                                if (qpBillType == null)
                                {
                                    sb.Append("[billType缺少字段属性]");
                                }
                                else if (qpBillType.ToString() == "")
                                {
                                    sb.Append("[billType必填项，不能为空]");
                                }
                                else if (!InOutBillType.Contains(qpBillType.ToString()))
                                {
                                    sb.Append("[billType类型不符，未知的单据类型]");
                                }
                                else
                                {
                                    JToken qpProcessFlag = jObject["processFlag"];

                                    if (qpProcessFlag == null)
                                    {
                                        sb.Append("[processFlag缺少字段属性]");
                                    }
                                    else if (qpProcessFlag.ToString() == "")
                                    {
                                        sb.Append("[processFlag必填项，不能为空]");
                                    }
                                    else if (qpProcessFlag.ToString() != "A" && qpProcessFlag.ToString() != "0" && qpProcessFlag.ToString() != "1" && qpProcessFlag.ToString() != "3" && qpProcessFlag.ToString() != "4")
                                    {
                                        sb.Append("[processFlag状态类型不符，未知的状态类型]");
                                    }
                                    else
                                    {
                                        JToken qpCurPage = jObject["curPage"];

                                        if (qpCurPage == null)
                                        {
                                            sb.Append("[curPage缺少字段属性]");
                                        }
                                        else if (qpCurPage.ToString() == "")
                                        {
                                            sb.Append("[curPage必填项，不能为空]");
                                        }
                                        else if (!qpCurPage.ToString().IsDecimal())
                                        {
                                            sb.Append("[curPage类型不符，必须为数字]");
                                        }
                                        else
                                        {
                                            JToken qppageSize = jObject["pageSize"];

                                            if (qppageSize == null)
                                            {
                                                sb.Append("[pageSize缺少字段属性]");
                                            }
                                            else if (qppageSize.ToString() == "")
                                            {
                                                sb.Append("[pageSize必填项，不能为空]");
                                            }
                                            else if (!qppageSize.ToString().IsDecimal())
                                            {
                                                sb.Append("[pageSize类型不符，必须为数字]");
                                            }
                                        }
                                    }
                                }
                            }
                        }



                        break;
                    case "queryHSCodeList":

                        return true;

                    case "queryHSCodeFromCode":

                        return true;


                    // Any service without its own case passes unchecked and leaves refStr
                    // untouched.
                    default:
                        return true;
                }
                // refStr is written on success too, then with an empty detail.
                refStr = errorjson.Replace("{0}", sb.ToString());
                if (sb.Length <= 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // Reached only after a parse failure, since jObject is never null here; sb is then
                // non-empty and the result is false.
                refStr = errorjson.Replace("{0}", sb.ToString());
                if (sb.Length <= 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        #endregion


        #region 第三方接口

        /// <summary>
        /// 获取新令牌
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string actNewToken(string input)
        {
            // Drops the success flag and returns whatever the private actNewToken left in output:
            // the token reply, or the activation reply after a fallback.
            string output = "";
            actNewToken(input, ref output);
            return output;
        }

        /// <summary>
        /// 激活skey
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string actSKEY(string input)
        {

            // Returns the raw activation reply; unlike the private overload, it does not store a
            // token from it.
            return DoActSkey("actSKEYWS", input);

        }

        #region 出入库单据相关功能

        /// <summary>
        /// 查询企业间流向单(通过码查询)
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string queryUperEntChkOutInfoWithCode(string input)
        {
            // Like every wrapper below, a thin call into DoAction with a fixed service name;
            // DoAction adds the initialization check, the token and the retries, and any exception
            // from it reaches the caller.
            return DoAction("quUperOutBillInCodeWS", input);

        }
        /// <summary>
        /// 查询企业间流向单(通过码查询)
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string queryUperEntChkOutInfoWithCodeT(string input)
        {

            // T variant calling the TWS service; InvokeInterface has no entry for it.
            return DoAction("quUperOutBillInCodeTWS", input);

        }

        /// <summary>
        /// 查询上游企业出入库单据信息(通过时间段)
        /// </summary>
        /// <param name="input">入参</param>
        /// <returns></returns>
        public static string queryUperEntChkOutInfoList(string input)
        {
            // Time-range query of upstream bills; CheckJsonValue's rules for this name require
            // beginDate and endDate.
            return DoAction("quUperOutBillInListWS", input);

        }

        /// <summary>
        /// 查询上游企业出入库单据信息(通过时间段)
        /// </summary>
        /// <param name="input">入参</param>
        /// <returns></returns>
        public static string queryUperEntChkOutInfoListT(string input)
        {
            // TWS counterpart, again without an InvokeInterface entry.
            return DoAction("quUperOutBillInListTWS", input);

        }

        /// <summary>
        /// 查询本企业详细信息
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string queryMyEntDetailInfo(string input)
        {
            // Needs no body fields according to CheckJsonValue, but still requires Init and goes
            // through DoAction's retries.
            return DoAction("quMyEntDetailWS", input);

        }

        /// <summary>
        /// 查询本企业详细信息
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string queryMyEntDetailInfoT(string input)
        {
            // TWS counterpart without an InvokeInterface entry.
            return DoAction("quMyEntDetailTWS", input);

        }

        /// <summary>
        /// 查询当前企业伙伴列表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string queryMyEntPartnerList(string input)
        {

            // Partner list query whose dates and paging fields are optional according to
            // CheckJsonValue.
            return DoAction("quMyPartnerListWS", input);

        }

        /// <summary>
        /// 查询当前企业伙伴列表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string queryMyEntPartnerListT(string input)
        {

            return DoAction("quMyPartnerListTWS", input);

        }

        public static string queryMyAuthEntList(string input)
        {

            // Has no case in CheckJsonValue or InvokeInterface: the former accepts any body for it
            // and the latter returns an empty string for its name.
            return DoAction("quMyAuthEntListWS", input);

        }

        /// <summary>
        /// 补充企业伙伴列表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string autoQueryMyEntPartnerList(string input)
        {
            // Both dates are required for this service in CheckJsonValue.
            return DoAction("quAddMyPartnerWS", input);

        }

        /// <summary>
        /// 补充企业伙伴列表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string autoQueryMyEntPartnerListT(string input)
        {
            return DoAction("quAddMyPartnerTWS", input);

        }
        /// <summary>
        /// 查询企业伙伴
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string queryAllEntPartnerList(string input)
        {
            // Paging fields are required for this service in CheckJsonValue, while the dates are
            // optional as a pair.
            return DoAction("quAllPartnerWS", input);


        }
        /// <summary>
        /// 查询企业伙伴
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string queryAllEntPartnerListT(string input)
        {
            return DoAction("quAllPartnerTWS", input);


        }


        /// <summary>
        /// queryDrugProductList
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string queryDrugProductList(string input)
        {

            // Catalog query; CheckJsonValue requires the paging fields and accepts the dates only
            // as a pair.
            return DoAction("quAllDrugCatalogWS", input);

        }
        /// <summary>
        /// queryDrugProductList
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string queryDrugProductListT(string input)
        {

            return DoAction("quAllDrugCatalogTWS", input);

        }
        /// <summary>
        /// queryCodeRelationFromBillCode
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string queryCodeRelationFromBillCode(string input)
        {
            return DoAction("quRelationFromBillCodeWS", input);

        }
        /// <summary>
        /// queryDrugInfoFromBillCode
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string queryDrugInfoFromBillCode(string input)
        {

            return DoAction("quDrugFromBillCodeWS", input);


        }

        /// <summary>
        /// queryStoreInfoFromBillDate
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string queryStoreInfoFromBillDate(string input)
        {
            // Store query; CheckJsonValue requires the dates, billType and paging fields for it.
            return DoAction("quStoreFromBillDateWS", input);

        }

        /// <summary>
        /// queryDrugInfoFromCodeList
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string queryDrugInfoFromCodeList(string input)
        {

            // Looks up drug data for the codes in piatsCodeList; CheckJsonValue enforces the
            // first-character and length rule on each code.
            return DoAction("quDrugFromCodesWS", input);

        }

        /// <summary>
        /// queryCodeRelationFromOneCode
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string queryCodeRelationFromOneCode(string input)
        {
            // Single-code relation lookup, validated with the same code rule.
            return DoAction("quRelationFromCodeWS", input);

        }
        /// <summary>
        /// 修改企业伙伴
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string modMyEntPartner(string input)
        {
            // Partner changes; CheckJsonValue validates each entPartner item, including the
            // saveFlag rules.
            return DoAction("modMyPartnerWS", input);
        }

        /// <summary>
        /// 修改企业伙伴
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string modMyEntPartnerT(string input)
        {
            return DoAction("modMyPartnerTWS", input);
        }
        /// <summary>
        /// 删除企业伙伴
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string deleteMyEntPartner(string input)
        {
            // Partner deletion by a list of partnerSeqNo values.
            return DoAction("delMyPartnerWS", input);
        }

        /// <summary>
        /// 删除企业伙伴
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string deleteMyEntPartnerT(string input)
        {
            // Not listed in InvokeInterface, unlike modMyEntPartnerT.
            return DoAction("delMyPartnerTWS", input);
        }

        /// <summary>
        /// queryMyEntPartnerDetail
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string queryMyEntPartnerDetail(string input)
        {
            // Neither this nor its T variant has an InvokeInterface entry; CheckJsonValue checks
            // only partnerSeqNo for it.
            return DoAction("quMyPartnerDetailWS", input);

        }
        /// <summary>
        /// 查询企业伙伴明细
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string queryMyEntPartnerDetailT(string input)
        {
            return DoAction("quMyPartnerDetailTWS", input);
        }

        /// <summary>
        /// queryBillProcess
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string queryBillProcess(string input)
        {
            // CheckJsonValue treats billCode and the date pair as alternatives for this query.
            return DoAction("quBillProcessWS", input);

        }

        /// <summary>
        /// queryHSCodeList
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string queryHSCodeList(string input)
        {
            // No field rules apply in CheckJsonValue to either HS code service.
            return DoAction("quHSCodeListWS", input);

        }
        /// <summary>
        /// queryHSCodeFromCode
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string queryHSCodeFromCode(string input)
        {
            return DoAction("quHSCodeFromCodeWS", input);

        }





        /// <summary>
        /// queryCodeRelationFromBillCode
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string queryCodeRelationFromBillCodeT(string input)
        {
            return DoAction("quRelationFromBillCodeTWS", input);
        }

        /// <summary>
        /// queryDrugInfoFromBillCodeT
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string queryDrugInfoFromBillCodeT(string input)
        {

            return DoAction("quDrugFromBillCodeTWS", input);
        }

        /// <summary>
        /// queryStoreInfoFromBillDateT
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string queryStoreInfoFromBillDateT(string input)
        {

            return DoAction("quStoreFromBillDateTWS", input);
        }

        /// <summary>
        /// queryCodeRelationFromOneCodeT
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string queryCodeRelationFromOneCodeT(string input)
        {
            return DoAction("quRelationFromCodeTWS", input);

        }

        /// <summary>
        /// queryDrugInfoFromCodeListT
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string queryDrugInfoFromCodeListT(string input)
        {

            return DoAction("quDrugFromCodesTWS", input);

        }

        /// <summary>
        /// phoneUploadInBillInfo
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string phoneUploadInBillInfo(string input)
        {


            // The service name equals the public name, so getServiceApiName's mapping leaves it as
            // it is.
            return DoAction("phoneUploadInBillInfo", input);


        }
        /// <param name="input"></param>
        /// <returns>base64decode后是文件的二进制</returns>
        public static string uploadInOutBillInfoT(string input)
        {
            // Prepares the bill file for the TWS upload and always gzips it, whatever entType
            // says, unlike uploadInOutBillInfo. An absent file, content under 40 characters or a
            // nonzero decryption status returns a retCode 1111 error JSON without calling the
            // service; invalid JSON or an absent uploadInBillInfo array throws instead.
            string errorjson = "{retCode: 1111,retDetail: \"参数错误：{0}\",retMessage: \"错误输入参数格式\",retObj: null}";
            JObject jObject = JObject.Parse(input);

            // Only the first uploadInBillInfo item names the file; the service receives any other
            // items as given.
            string filename = ((JObject)((JArray)jObject["uploadInBillInfo"])[0])["uploadFileName"].ToString();


            string fileContent = "";
            // uploadModel 1 takes the content from the fileContent field; any other or absent
            // value reads the file named by uploadFileName from disk.
            if (jObject["uploadModel"] != null && jObject["uploadModel"].ToString() == "1")
            {
                //base64字符串
                fileContent = jObject["fileContent"].ToString();
            }
            else
            {
                FileInfo fi = new FileInfo(filename);
                if (!fi.Exists)
                {
                    return errorjson.Replace("{0}", "文件不存在");
                }

                // Reads the whole file as text with StreamReader's default UTF-8 decoding, so the
                // header and encrypted payload must be stored as characters.
                FileStream fs = new FileStream(filename, FileMode.Open);

                StreamReader sr = new StreamReader(fs);
                fileContent = sr.ReadToEnd();
                fs.Flush();
                fs.Close();
                sr.Close();
            }



            string headMess = string.Empty;
            string key = string.Empty;
            string showData = string.Empty;

            // The content needs at least 40 characters: a 40-character header, whose characters 8
            // to 39 form the 32-character key, followed by the encrypted text. Example: 100
            // characters give a 32-character key and a 60-character payload; exactly 40 give an
            // empty payload.
            if (fileContent.Length > 39)
            {
                //获取文件头
                headMess = fileContent.Substring(0, 40);

                key = headMess.Substring(8);
                //获取文件放密内容
                string fileMessage = fileContent.Substring(40);


                //解密出数据
                int decryRet = CryptTool.Decrypt(fileMessage, key, ref showData);


                // Any nonzero status from CryptTool.Decrypt stops the upload before the service is
                // called.
                if (decryRet != 0)
                {
                    return errorjson.Replace("{0}", "[文件解密失败]");
                }


                //压缩二进制

                byte[] bytes = Helper.CompressFileByte(Encoding.UTF8.GetBytes(showData));



                ((JObject)((JArray)jObject["uploadInBillInfo"])[0])["uploadFileName"] = Path.GetFileName(filename) + ".gz";
                // Together with the renamed entry above, the service receives the bare file name
                // plus .gz, for example bill.xml.gz for dir\bill.xml, and base64 of the gzipped
                // decrypted text in fileContent.
                jObject["fileContent"] = Convert.ToBase64String(bytes);
            }
            else
            {
                return errorjson.Replace("{0}", "[文件内容格式不正确或文件内容为空]");
            }


            // The rewritten object is sent, so the request carries decrypted, compressed data
            // instead of the file as read.
            return DoAction("upInOutBillTWS", jObject.ToString());

        }
        /// <summary>
        /// queryBillProcessT
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string queryBillProcessT(string input)
        {
            return DoAction("quBillProcessTWS", input);

        }
        /// <summary>
        /// 上传出入库单据信息 与包装关系数据信息
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string uploadInOutBillInfo(string input)
        {

            // Same file handling as uploadInOutBillInfoT, but compression depends on the first
            // item's entType and the target is upInOutBillWS.
            string errorjson = "{retCode: 1111,retDetail: \"参数错误：{0}\",retMessage: \"错误输入参数格式\",retObj: null}";
            JObject jObject = JObject.Parse(input);


            string filename = ((JObject)((JArray)jObject["uploadInBillInfo"])[0])["uploadFileName"].ToString();
            bool isCompress = true;
            string entType = ((JObject)((JArray)jObject["uploadInBillInfo"])[0])["entType"].ToString();
            // entType 1, 2, 5, 6 and 9 are gzipped and renamed with .gz; 3 and 4 are sent
            // uncompressed under the bare file name; any other value returns an error JSON before
            // any file is read.
            switch (entType)
            {
                case "1":
                case "2":
                case "5":
                case "6":
                case "9"://药品经营企业
                    isCompress = true;
                    break;
                case "3":
                case "4"://药品生产企业（或疫苗生产企业）
                    isCompress = false;
                    break;
                default:
                    return errorjson.Replace("{0}", "企业类型不存在！");

            }
            string fileContent = "";
            if (jObject["uploadModel"] != null && jObject["uploadModel"].ToString() == "1")
            {
                //base64字符串
                fileContent = jObject["fileContent"].ToString();
            }
            else
            {
                FileInfo fi = new FileInfo(filename);
                if (!fi.Exists)
                {
                    return errorjson.Replace("{0}", "文件不存在！");
                }

                FileStream fs = new FileStream(filename, FileMode.Open);

                StreamReader sr = new StreamReader(fs);
                fileContent = sr.ReadToEnd();
                fs.Flush();
                fs.Close();
                sr.Close();
            }



            string headMess = string.Empty;
            string key = string.Empty;
            string showData = string.Empty;

            // Same 40-character header layout as in uploadInOutBillInfoT: characters 8 to 39 are
            // the key and the rest is the encrypted text.
            if (fileContent.Length > 39)
            {
                //获取文件头
                headMess = fileContent.Substring(0, 40);

                key = headMess.Substring(8);
                //获取文件放密内容
                string fileMessage = fileContent.Substring(40);


                //解密出数据
                int decryRet = CryptTool.Decrypt(fileMessage, key, ref showData);

                if (decryRet != 0)
                {
                    return errorjson.Replace("{0}", "[文件解密失败]");
                }

                // The decrypted text is re-encoded as UTF-8 once, before either branch uses it.
                byte[] showdatabytes = Encoding.UTF8.GetBytes(showData);

                if (isCompress)
                {//如果药企压缩后再次传输,2、9企业压缩后再上传

                    byte[] bytes = Helper.CompressFileByte(showdatabytes);
                    ((JObject)((JArray)jObject["uploadInBillInfo"])[0])["uploadFileName"] = Path.GetFileName(filename) + ".gz";
                    jObject["fileContent"] = Convert.ToBase64String(bytes);
                }
                else
                {//其他企业不压缩后再次传输
                    ((JObject)((JArray)jObject["uploadInBillInfo"])[0])["uploadFileName"] = Path.GetFileName(filename);
                    // The uncompressed branch still base64-encodes, so fileContent is base64 in
                    // both branches and only the name suffix and the compression differ.
                    jObject["fileContent"] = Convert.ToBase64String(showdatabytes);

                }
            }
            else
            {

                return errorjson.Replace("{0}", "[文件内容格式不正确或文件内容为空]");
            }


            // Reached only when decryption succeeded; DoAction then applies the usual
            // initialization check and retries.
            return DoAction("upInOutBillWS", jObject.ToString());
        }

        /// <summary>
        /// SaveBase64StringContentToFile
        /// </summary>
        /// <param name="content"></param>
        private static void SaveBase64StringContentToFile(string content)
        {

            // Decodes base64 and overwrites the fixed file path below with the bytes; invalid
            // base64 throws FormatException.
            byte[] outPut = Convert.FromBase64String(content);

            File.WriteAllBytes(@"D:\texttext.gz", outPut);

        }
        #endregion


        #endregion


        #region 变量

        /// <summary>
        /// Inbound bill types, each given as a name and numeric code pair; matching is exact and
        /// case-sensitive through List.Contains. CheckJsonValue uses it to decide when
        /// partnerIdSend is required and when an empty partnerIdRecv is allowed.
        /// </summary>
        private List<string> InBillType = new List<string>() { "AllocateWareHouseIn", "104", //调拨入库
             "ProduceWareHouseIn", "101", //生产入库
             "PurchaseWareHouseIn", "102",
                //采购入库
             "ReturnWareHouseIn", "103",  //退货入库
             "RemnantStoreIn", "106"    //残损入库
        };
        //出库单据与入库单据
        private List<string> InOutBillType = new List<string>() { "A","a", "AllocateWareHouseOut","203", //调拨出库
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
        #endregion



    }
}
