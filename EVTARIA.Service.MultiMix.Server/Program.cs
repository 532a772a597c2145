/*
 * Starts a local web service and keeps it running. On startup it creates the SQLite database from
 * Schema.sql when the configured file is missing, then opens the host on the port from the user
 * settings. It then starts two timers that periodically re-upload bill information and re-query
 * bill processing. Every request body reaches WCF as raw bytes. For FL_Command only, a custom
 * formatter fills the function name and indata from the address template and passes the body on as
 * a stream.
 */
using System;
using System.Configuration;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.Threading;
using EVTARIA.Service.MultiMix.Business;
using EVTARIA.Service.MultiMix.DataAccess.DBUtility;

namespace EVTARIA.Service.MultiMix.Server
{
    /// <summary>
    /// 服务启动：建库、监听、定时重传与查询处理状态
    /// </summary>
    public class Program
    {
        /// <summary>
        /// Kept in static fields so the timers stay referenced; an unreferenced
        /// System.Threading.Timer can be collected and stop firing.
        /// </summary>
        private static Timer uploadTimer;
        private static Timer processTimer;

        static void Main(string[] args)
        {
            string dbFile = AppDomain.CurrentDomain.BaseDirectory + ConfigurationManager.ConnectionStrings["SqLiteConn"].ConnectionString;
            if (!File.Exists(dbFile))
            {
                // The script runs only when the file is missing, so an existing database never
                // receives later schema changes.
                SqliteHelper.ExecuteNonQuery(File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "Schema.sql"));
            }
            WebServiceHost host = CreateHost(UserManager.GetUserDefinition().ServerPort);
            host.Open();

            // Both values are milliseconds and serve as due time and as period, so the first run
            // comes one interval after startup. A missing setting converts to 0, which starts the
            // callback at once. Callbacks run on pool threads and can overlap if one run outlasts
            // the interval.
            int uploadInterval = Convert.ToInt32(ConfigurationManager.AppSettings["AgainUploadBillInfoInterval"]);
            int processInterval = Convert.ToInt32(ConfigurationManager.AppSettings["AgainQueryBillProcessInterval"]);
            uploadTimer = new Timer(state => DrugSuperviseManager.AgainUploadBillInfo(), null, uploadInterval, uploadInterval);
            processTimer = new Timer(state => DrugSuperviseManager.AgainQueryBillProcess(), null, processInterval, processInterval);
            Console.WriteLine("MultiMixService 已启动：" + host.BaseAddresses[0]);
            // Main never returns and the host is never closed; the process serves until it is
            // stopped.
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// MultiMixService at http://127.0.0.1:{port}/MultiMixService.svc/, GET and form POST alike
        /// </summary>
        public static WebServiceHost CreateHost(string port)
        {
            // Listens on the loopback address only, so only local clients can reach it. The port
            // string is inserted as it stands.
            WebServiceHost host = new WebServiceHost(typeof(MultiMixService), new Uri("http://127.0.0.1:" + port + "/MultiMixService.svc/"));
            WebHttpBinding binding = new WebHttpBinding();
            // Treating every content type as Raw stops WCF from parsing form, XML or JSON bodies.
            // This lets the formatter read the body as bytes.
            binding.ContentTypeMapper = new RawContentTypeMapper();
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(MultiMixService), binding, "");
            // Must be added before Open, because behaviours apply when the host opens.
            endpoint.Behaviors.Add(new FormPostBehavior());
            return host;
        }
    }

    /// <summary>
    /// 请求体一律按原始字节读取，表单 POST 才能交给 FL_Command 的 Stream 参数
    /// </summary>
    public class RawContentTypeMapper : WebContentTypeMapper
    {
        public override WebContentFormat GetMessageFormatForContentType(string contentType)
        {
            return WebContentFormat.Raw;
        }
    }

    /// <summary>
    /// FL_Command 的参数：functionName、indata 取自地址模板，原始请求体作为 Stream 传入
    /// </summary>
    public class FormPostBehavior : WebHttpBehavior
    {
        protected override IDispatchMessageFormatter GetRequestDispatchFormatter(OperationDescription operationDescription, ServiceEndpoint endpoint)
        {
            // Any other operation keeps the standard formatter. Find returns null when the
            // operation has no WebInvoke attribute, so FL_Command needs one with a UriTemplate.
            if (operationDescription.Name == "FL_Command")
            {
                WebInvokeAttribute invoke = operationDescription.Behaviors.Find<WebInvokeAttribute>();
                return new FormPostFormatter(new UriTemplate(invoke.UriTemplate), endpoint.Address.Uri);
            }
            return base.GetRequestDispatchFormatter(operationDescription, endpoint);
        }
    }

    /// <summary>
    /// Fills FL_Command's three arguments in order: function name, indata, then the request body as
    /// a stream.
    /// </summary>
    public class FormPostFormatter : IDispatchMessageFormatter
    {
        private UriTemplate template;
        private Uri baseAddress;

        public FormPostFormatter(UriTemplate template, Uri baseAddress)
        {
            this.template = template;
            this.baseAddress = baseAddress;
        }

        public void DeserializeRequest(Message message, object[] parameters)
        {
            UriTemplateMatch match = template.Match(baseAddress, message.Headers.To);
            parameters[0] = match.BoundVariables["functionName"];
            parameters[1] = match.BoundVariables["indata"];
            // Mono 的原始消息直接带有请求体 Stream，.NET 的原始消息体为 <Binary> 元素
            System.Reflection.PropertyInfo streamProperty = message.GetType().GetProperty("Stream");
            // An empty body becomes an empty stream, so the operation never receives null.
            if (message.IsEmpty)
            {
                parameters[2] = new MemoryStream();
            }
            else if (streamProperty != null)
            {
                parameters[2] = streamProperty.GetValue(message, null);
            }
            else
            {
                System.Xml.XmlDictionaryReader reader = message.GetReaderAtBodyContents();
                // The body is read fully into memory before the operation runs.
                reader.ReadStartElement("Binary");
                parameters[2] = new MemoryStream(reader.ReadContentAsBase64());
            }
        }

        public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
        {
            // Never reached for replies; WebHttpBehavior gets the reply formatter through a
            // separate method that this class does not replace.
            throw new NotSupportedException();
        }
    }
}
