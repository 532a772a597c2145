/*
 * Exposes a web endpoint that passes a function name and input data to
 * DrugSuperviseManager.FL_Command and returns the output as a UTF-8 stream. Parameters come from
 * the query string, or from a form-encoded body on POST. Until the static _isInit flag is set,
 * calls enter a locked loop that runs Init, executes the command and then acts on the returned
 * retCode, which can restart the loop. Once _isInit is set, calls go straight to FL_Command.
 * Exceptions are logged and answered with a serialized Content carrying code 3001.
 */
using System;
using System.Text;
using EVTARIA.Service.MultiMix.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Specialized;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using EVTARIA.Service.MultiMix.Business;
using System.IO;
using System.Web;
using EVTARIA.Service.MultiMix.Server.Model;
using EVTARIA.Service.MultiMix.Business.Log;


namespace EVTARIA.Service.MultiMix.Server
{
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    [ServiceContract(Namespace = "")]
    public class MultiMixService
    {
        /// <summary>
        /// Stays 0 until Init first returns 0; from then on FL_Command skips the initialization
        /// loop.
        /// </summary>
        static int _isInit = 0;
        /// <summary>
        /// Taken around the whole retry loop in FL_Command.
        /// </summary>
        static readonly object _initLock = new object();
        /// <summary>
        /// GetData creates this writer only if it is null, while FL_Command replaces it with a new
        /// instance on every call.
        /// </summary>
        static TextLog _textLog;

      
        /// <summary>
        /// Ignores abc and returns a fixed Content with code 3001 as JSON, writing the same JSON to
        /// the log first.
        /// </summary>
        [WebGet(UriTemplate = "GetData/Test/{abc}", ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        public string GetData(string abc)
        {
            Model.Content model = new Model.Content();

            model.retCode = 3001;
            model.retMessage = "服务异常";
            model.retDetail = "test";
            model.retObj = "";

            string output = JsonConvert.SerializeObject(model);

            if (_textLog == null)
            {
                _textLog = new TextLog();
            }
            _textLog.CreatLog(output);
            return output;
        }

        /// <summary>
        /// Method "*" routes every HTTP verb to this operation, and the bare body style hands the
        /// raw request body over as the stream.
        /// </summary>
        [WebInvoke(Method = "*", UriTemplate = "/?functionName={functionName}&indata={indata}", BodyStyle = WebMessageBodyStyle.Bare)]
        [OperationContract]
        public Stream FL_Command(string functionName, string indata, Stream stream=null)
        {
            Model.Content model = new Model.Content();
            _textLog = new TextLog();
            string outdata = "";
            int retCode = 0;
            try
            {
                IncomingWebRequestContext request = WebOperationContext.Current.IncomingRequest;
                string method = request.Method;
                // The body replaces both query values; a key missing from the body leaves that
                // value null, because the NameValueCollection indexer returns null.
                if (method.ToUpper() == "POST")
                {
                    StreamReader sr = new StreamReader(stream);
                    string content = sr.ReadToEnd();
                    sr.Dispose();
                    NameValueCollection collection = HttpUtility.ParseQueryString(content);
                    functionName = collection["functionName"];
                    indata = collection["indata"];
                }
                if (_isInit == 0)
                {
                    // Set by either certificate download, so each call triggers at most one
                    // download-and-retry.
                    bool _interInitState = false;
                    string errorinfo = "";

                    Definition def = UserManager.GetUserDefinition();
                    lock (_initLock)
                    while (true)
                    {
                        // Runs again on each pass of the loop; a result of 0 marks the service as
                        // initialized and runs the command straight away.
                        int retInt = DrugSuperviseManager.Init(def.Ukey, "123456", ref errorinfo);
                        if (retInt == 0)
                        {
                            _isInit = 1;
                            DrugSuperviseManager.FL_Command(
                    functionName, indata,
                    out outdata, out retCode);

                            // If outdata is not a JSON object, this cast throws and the catch
                            // block answers instead.
                            JObject jo = (JObject)JsonConvert.DeserializeObject(outdata);
                            string UKEY_ID = "", DEV_NAME = "";

                            if (DrugSuperviseManager.InitUKey(def.Ukey, ref UKEY_ID, ref DEV_NAME) == 0)
                            {
                                // When retCode is 1202 and InitSKey succeeds, actSKEY runs and the
                                // loop starts over, so Init and the command run again.
                                if (jo["retCode"].ToString() == "1202")
                                {
                                    string SKey = "", SKEY_ID = "";
                                    if (DrugSuperviseManager.InitSKey("123456", ref SKey, ref SKEY_ID) == 0)
                                    {
                                        DrugSuperviseManager.actSKEY(UKEY_ID, SKey);
                                        continue;
                                    }
                                }

                                // After a certificate download has already happened in this call,
                                // ClearUkeyNoDownInfo runs instead, and the output falls through
                                // to be returned.
                                if (jo["retCode"].ToString() == "1212" || jo["retCode"].ToString() == "1211")
                                {
                                    //必须要下载证书
                                    if (!_interInitState)
                                    {
                                        DrugSuperviseManager.DownLoadCertificate(UKEY_ID);
                                        _interInitState = true;
                                        continue;
                                    }
                                    else
                                    {
                                        DrugSuperviseManager.ClearUkeyNoDownInfo(UKEY_ID);
                                    }
                                }

                                // For functions that IsZxFunction accepts, retCode 1000 or 1001
                                // saves the certificate state for this UKEY_ID.
                                if (DrugSuperviseManager.IsZxFunction(functionName))
                                {
                                    if (jo["retCode"].ToString() == "1000" || jo["retCode"].ToString() == "1001")
                                    {
                                        DrugSuperviseManager.SaveCertificateState(UKEY_ID);
                                    }
                                }
                            }

                            // Reached whenever no branch restarted the loop, including when
                            // InitUKey fails; the command output is returned unchanged.
                            return new MemoryStream(Encoding.UTF8.GetBytes(outdata));   //成功返回业务数据

                        }
                        else
                        {
                            string UKEY_ID = "", DEV_NAME = "";
                            // Any other Init failure, or a second 1433/1434, is logged and
                            // answered with errorinfo as plain text rather than Content JSON.
                            if (DrugSuperviseManager.InitUKey(def.Ukey, ref UKEY_ID, ref DEV_NAME) == 0
                                && (retInt == 1433 || retInt == 1434) && !_interInitState)
                                //UKEY需要下载证书
                            {
                                DrugSuperviseManager.DownLoadCertificate(UKEY_ID);
                                _interInitState = true;
                                continue;
                            }
                            _textLog.CreatLog("retCode=" + retInt + "  errorInfo:" + errorinfo);
                            return new MemoryStream(Encoding.UTF8.GetBytes(errorinfo));//返回错误消息
                        }
                    }
                }
                else
                {
                    // Once initialized, the command output is returned with no retCode handling.
                    DrugSuperviseManager.FL_Command(
        functionName, indata,
        out outdata, out retCode);

                    return new MemoryStream(Encoding.UTF8.GetBytes(outdata));   //成功返回业务数据

                }
            }
            catch (Exception ex)
            {
                // The log keeps the full exception text, while the response carries only the
                // FilterExceptionMsg version in retDetail.
                _textLog.CreatLog(ex.ToString());
                model.retCode = 3001;
                model.retMessage = "服务异常";
                model.retDetail = DrugSuperviseManager.FilterExceptionMsg(ex.ToString());
                model.retObj = "";

                 return new MemoryStream(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(model)));
            }
        }
    }
}
