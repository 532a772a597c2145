/*
 * Support code for the native transport: it converts strings to the UTF-8 byte arrays the native
 * routines take, copies zero-terminated native replies into .NET strings, gzips upload payloads
 * and models the platform's JSON envelopes. RetJsonMessage is how BillInterface reads retCode and
 * retObj from every reply, and its string constructor turns parse failures into codes 1700 or 1800
 * instead of throwing. ReqJsonMessage describes the request envelope fields.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Net.Sockets;
using Newtonsoft.Json;
using System.Runtime.InteropServices;
using Newtonsoft.Json.Linq;

namespace DrugSuperviseAPI
{
    public class Helper
    {
        public class RetJsonMessage
        {
            /// <summary>
            /// 返回结果
            /// </summary>
            public int retCode { get; set; }
            /// <summary>
            /// 结果信息
            /// </summary>
            public string retMessage { get; set; }
            /// <summary>
            /// 明细信息
            /// </summary>
            public string retDetail { get; set; }
            /// <summary>
            /// 结果数据
            /// </summary>
            public object retObj { get; set; }

            public string Source
            {
                get;
                set;
            }

            /// <summary>
            /// Deserializes into a temporary instance and copies its fields; retObj survives only
            /// as a JObject or JArray, so a scalar or null retObj becomes null and code casting it
            /// must expect that. Source is set only when parsing succeeds.
            /// </summary>
            public RetJsonMessage(string json)
            {

                try
                {
                    RetJsonMessage r = JsonConvert.DeserializeObject<RetJsonMessage>(json);
                    this.retCode = r.retCode;
                    this.retMessage = r.retMessage;
                    this.retDetail = r.retDetail;
                    if (r.retObj is Newtonsoft.Json.Linq.JObject)
                    {
                        retObj = r.retObj;
                    }
                    else if (r.retObj is Newtonsoft.Json.Linq.JArray)
                    {
                        retObj = r.retObj;
                    }
                    else
                    {
                        retObj = null;
                    }
                    this.Source = json;
                }
                catch (Exception ex)
                {
                    // Non-empty text that fails to parse yields 1700; null or empty text, which
                    // fails inside deserialization or the field copy, yields 1800.
                    if (json != null && json != "")
                    {
                        this.retCode = 1700;
                        this.retMessage = "接口返回结果错误，其数据不是规定的JSON格式";
                        this.retDetail = "JSON反序列化错误：" + ex.Message;
                        this.retObj = null;
                    }
                    else
                    {
                        this.retCode = 1800;
                        this.retMessage = "接口返回结果为空";
                        this.retDetail = "接口结果为空，未能进行反序列化";
                        this.retObj = null;
                    }
                }
            }
            public RetJsonMessage()
            {

            }


        }
        public class ReqJsonMessage
        {
            public ReqJsonMessage()
            {

            }
            /// <summary>
            /// ReqJsonMessage
            /// </summary>
            /// <param name="req">访问内容</param>
            public ReqJsonMessage(string req)
            {

                // A null or empty req leaves every field null; any other text is deserialized
                // without a catch, so invalid JSON throws to the caller.
                if (!string.IsNullOrEmpty(req))
                {
                    ReqJsonMessage r = JsonConvert.DeserializeObject<ReqJsonMessage>(req);

                    this.reqParams = r.reqParams;
                    this.serviceType = r.serviceType;
                    this.timeStamp = r.timeStamp;
                    this.verify = r.verify;
                    this.version = r.version;


                }
            }
            /// <summary>
            /// 请求参数，JSON格式字符串
            /// </summary>
            public string reqParams { get; set; }
            /// <summary>
            /// 版本号 1.0
            /// </summary>
            public string version { get; set; }
            /// <summary>
            /// 时间戳 yyyyMMddhhmmss
            /// </summary>
            public string timeStamp { get; set; }
            /// <summary>
            /// 业务平台 0云平台 1国平台 	签名时必输
            /// </summary>
            public string serviceType { get; set; }
            /// <summary>
            /// 验证信息 	MD5(“用户注册码+{“version”:“1.0”,“timeStamp”:“20110512201137”,“reqParams”:“{}”，“serviceType”:“0”}”)），用户注册码在用户激活后生成并记录于安全设备
            /// </summary>
            public string verify { get; set; }





        }
        /// <summary>
        /// ConvertUnicodeToUtf8
        /// </summary>
        /// <param name="srcStr"></param>
        /// <returns></returns>
        public static byte[] ConvertUnicodeToUtf8(string srcStr)
        {
            // Encodes as UTF-16 and then converts to UTF-8, which gives the same bytes as
            // Encoding.UTF8.GetBytes; no terminating zero byte is appended.
            byte[] srcByte = System.Text.UnicodeEncoding.Unicode.GetBytes(srcStr);
            return System.Text.UnicodeEncoding.Convert(System.Text.Encoding.Unicode, System.Text.Encoding.UTF8, srcByte);
        }


        /// <summary>
        /// 将UTF8编码的输入字符串转换成.NET字符串
        /// </summary>
        /// <param name="pt"></param>
        /// <returns></returns>
        public static string PtrToStrUTF8(IntPtr pt)
        {
            // Asks the native library for the byte length of the zero-terminated buffer, copies
            // exactly that many bytes and decodes them as UTF-8. The pointer is not freed here, so
            // callers release it with FreeMem afterwards.
            int count = GetArrayLength(pt);
            byte[] b = new byte[count];
            Marshal.Copy(pt, b, 0, count);
            return Encoding.UTF8.GetString(b);
        }

        /// <summary>
        /// 功能提供C风格函数调用
        /// 返回系统分配的,以0x00结尾的byte数组的长度
        /// </summary>
        /// <param name="allocMemPoint"></param>
        /// <returns></returns>
        [DllImport("CPiatsClient.dll")]
         
        public static extern int GetArrayLength(IntPtr allocMemPoint);

        
      

        /// <summary>
        /// CompressionFile
        /// </summary>
        /// <param name="fileBinary"></param>
        /// <returns></returns>
        public static byte[] CompressFileByte(byte[] fileBinary)
        {
            // Finish writes the remaining compressed data and the gzip trailer into ms before
            // ToArray reads it; reading first would yield an incomplete stream. The result is one
            // gzip member holding fileBinary.
            MemoryStream ms = new MemoryStream();
            ICSharpCode.SharpZipLib.GZip.GZipOutputStream outStream = new ICSharpCode.SharpZipLib.GZip.GZipOutputStream(ms);
            outStream.Write(fileBinary, 0, fileBinary.Length);
            outStream.Finish();
            byte[] gzBuffer = ms.ToArray();
            outStream.Flush();
            outStream.Close();
            ms.Close();
            return gzBuffer;
        }


    }
}
