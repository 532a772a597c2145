/*
 * Stand-in for the supervision platform and the update service, which cannot be had here.
 * Not the real platform: one HttpListener console server that answers only the services this
 * project calls. Enterprises come from platform.json beside it; tokens, key activations,
 * certificates and partners live in memory for as long as the process runs, and every reply is
 * computed from the request and that state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PlatformStandIn
{
    public class Platform
    {
        /// <summary>UKEY number -> file certificate (SKEY) number issued by DownLoadCertificate</summary>
        public readonly Dictionary<string, string> Certificates = new Dictionary<string, string>();
        /// <summary>UKEY number -> SKEY number saved by SaveCertificateRelation</summary>
        public readonly Dictionary<string, string> Relations = new Dictionary<string, string>();
        /// <summary>UKEY numbers reported in use by SaveCertificateState</summary>
        public readonly HashSet<string> CertificateStates = new HashSet<string>();
        /// <summary>
        /// Set by the tests to answer a platform request (service name, input) themselves, as the
        /// real platform may with an error; null, or a null reply, leaves the request to this class.
        /// </summary>
        public Func<string, JObject, JObject> Intercept;

        private readonly Dictionary<string, string> activated = new Dictionary<string, string>();
        private readonly Dictionary<string, string> tokens = new Dictionary<string, string>();
        private readonly Dictionary<string, List<JObject>> partners = new Dictionary<string, List<JObject>>();
        private readonly List<JObject> bills = new List<JObject>();
        private readonly JArray enterprises, drugs, packages, outBills;
        private readonly HttpListener listener = new HttpListener();
        private int issued;

        public Platform(string dataFile)
        {
            JObject data = JObject.Parse(File.ReadAllText(dataFile));
            enterprises = (JArray)data["enterprises"];
            drugs = (JArray)data["drugs"];
            packages = (JArray)data["packages"];
            outBills = (JArray)data["outBills"];
        }

        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8091/";
            new Platform(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "platform.json")).Start(prefix);
            Console.WriteLine("监管平台与升级服务替身: " + prefix);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start(string prefix)
        {
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context = listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Serve(context));
                }
            }) { IsBackground = true }.Start();
        }

        private void Serve(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            string path = request.Url.AbsolutePath;
            string reply;
            context.Response.ContentType = "application/json; charset=utf-8";
            lock (this)
            {
                try
                {
                    if (path.EndsWith("/requestEntrance"))
                    {
                        reply = Request(request.Headers["serviceName"] ?? "", request.Headers["tokenId"] ?? "", body).ToString(Formatting.None);
                    }
                    else if (path.StartsWith("/AutoUpdate/UpdateService.asmx"))
                    {
                        context.Response.ContentType = "text/xml; charset=utf-8";
                        reply = UpdateService(path.Substring(path.LastIndexOf('/') + 1), request.QueryString["ZxUCerNo"], body);
                    }
                    else
                    {
                        context.Response.StatusCode = 404;
                        reply = "";
                    }
                }
                catch (Exception ex)
                {
                    context.Response.StatusCode = ex is KeyNotFoundException ? 404 : 500;
                    reply = ex.Message;
                }
            }
            byte[] bytes = Encoding.UTF8.GetBytes(reply);
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        #region 升级服务

        private string UpdateService(string operation, string uKeyNo, string body)
        {
            string sKeyNo = null;
            if (body != "")
            {
                // SOAP 1.1: the operation is the element inside Body, its parameters the children.
                XElement call = XDocument.Parse(body).Descendants().First(e => e.Name.LocalName == "Body").Elements().First();
                operation = call.Name.LocalName;
                uKeyNo = (string)call.Elements().FirstOrDefault(e => e.Name.LocalName == "ZxUCerNo");
                sKeyNo = (string)call.Elements().FirstOrDefault(e => e.Name.LocalName == "ZxSCerNo");
            }
            if (Enterprise(uKeyNo) == null)
            {
                throw new KeyNotFoundException("未知的数字证书 " + uKeyNo);
            }
            switch (operation)
            {
                case "DownLoadCertificate":
                    // A key keeps its certificate until its download record is cleared.
                    if (!Certificates.ContainsKey(uKeyNo))
                    {
                        Certificates[uKeyNo] = "SKEY" + (++issued).ToString("0000000000");
                    }
                    return Certificates[uKeyNo];
                case "ClearUkeyNoDownInfo":
                    Certificates.Remove(uKeyNo);
                    break;
                case "SaveCertificateState":
                    CertificateStates.Add(uKeyNo);
                    break;
                case "SaveCertificateRelation":
                    Relations[uKeyNo] = sKeyNo;
                    break;
                default:
                    throw new KeyNotFoundException("未知的操作 " + operation);
            }
            if (body == "")
            {
                return "<boolean xmlns=\"http://tempuri.org/\">true</boolean>";
            }
            return "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><" + operation + "Response xmlns=\"http://tempuri.org/\"/></s:Body></s:Envelope>";
        }

        #endregion

        #region 监管平台

        private JObject Request(string serviceName, string tokenId, string body)
        {
            JObject input = body == "" ? new JObject() : JObject.Parse(body);
            // The T variants are served like the plain services.
            if (serviceName.EndsWith("TWS"))
            {
                serviceName = serviceName.Substring(0, serviceName.Length - 3) + "WS";
            }
            JObject intercepted = Intercept == null ? null : Intercept(serviceName, input);
            if (intercepted != null)
            {
                return intercepted;
            }
            string uKey = (string)input["uKey"], sKey = (string)input["sKey"], value;
            switch (serviceName)
            {
                case "actNewTokenWS":
                    if (!activated.TryGetValue(uKey ?? "", out value) || value != sKey)
                    {
                        return Reply(1202, "文件证书未激活", null);
                    }
                    return Reply(1000, "调用成功", new JObject { ["tokenId"] = NewToken(uKey) });
                case "actSKEYWS":
                    if (!Certificates.TryGetValue(uKey ?? "", out value) || value != sKey)
                    {
                        return Reply(1211, "文件证书与数字证书不匹配，请重新下载证书", null);
                    }
                    activated[uKey] = sKey;
                    return Reply(1000, "调用成功", new JObject { ["tokenId"] = NewToken(uKey) });
            }
            if (!tokens.TryGetValue(tokenId, out uKey))
            {
                return Reply(1301, "令牌无效", null);
            }
            JObject own = Enterprise(uKey);
            string entSeqNo = (string)own["entSeqNo"];
            if (!partners.ContainsKey(entSeqNo))
            {
                partners[entSeqNo] = new List<JObject>();
            }
            List<JObject> myPartners = partners[entSeqNo];
            switch (serviceName)
            {
                case "quMyEntDetailWS":
                    return Reply(1000, "调用成功", new JObject { ["curRasEntBase"] = EntBase(own), ["rasRelPerList"] = own["rasRelPerList"] });
                case "quMyPartnerListWS":
                    return Page(myPartners.Where(p => Matches(p, input, "partnerName", true) && Matches(p, input, "partnerCapitalName", true)
                        && Matches(p, input, "partnerCustomNo", false) && Matches(p, input, "partnerSeqNo", false) && InDates(p["updateDate"], input)), input, "entPartnerList");
                case "quAllPartnerWS":
                    return Page(enterprises.Where(e => e != own).Select(e => EntBase((JObject)e)), input, "entPartnerList");
                case "quMyPartnerDetailWS":
                    JObject partner = myPartners.FirstOrDefault(p => (string)p["partnerSeqNo"] == (string)input["partnerSeqNo"]);
                    if (partner == null)
                    {
                        return Reply(1001, "调用成功，但没有返回值", null);
                    }
                    return Reply(1000, "调用成功", new JObject { ["entPartner"] = partner, ["curRasEntBase"] = EntBase(EnterpriseBySeqNo((string)partner["partnerSeqNo"])) });
                case "modMyPartnerWS":
                    foreach (JToken item in (JArray)input["entPartner"])
                    {
                        string partnerSeqNo = (string)item["partnerSeqNo"];
                        JObject existing = myPartners.FirstOrDefault(p => (string)p["partnerSeqNo"] == partnerSeqNo);
                        JObject ent = EnterpriseBySeqNo(partnerSeqNo);
                        if ((string)item["saveFlag"] == "3" && existing == null && ent != null && ent != own)
                        {
                            existing = new JObject
                            {
                                ["copCode"] = entSeqNo, ["entSeqNo"] = ent["entSeqNo"], ["partnerSeqNo"] = partnerSeqNo, ["partnerName"] = ent["entFullName"],
                                ["partnerStatus"] = 1, ["partnerType"] = ent["entType"], ["partnerTypeName"] = ent["entTypeName"], ["isEnrollEnt"] = 1,
                                ["refEntSeqNo"] = ent["refEntSeqNo"], ["partnerCapitalName"] = ent["entCapitalName"]
                            };
                            myPartners.Add(existing);
                        }
                        else if ((string)item["saveFlag"] != "2" || existing == null)
                        {
                            return Reply(1502, "往来单位不存在或已添加", partnerSeqNo);
                        }
                        // An add and an edit both keep the fields that were sent.
                        foreach (string field in new[] { "partnerCustomNo", "postalCode", "faxNo", "telNo", "mobileNo" })
                        {
                            existing[field] = item[field];
                        }
                        existing["updateDate"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                    return Reply(1000, "调用成功", null);
                case "delMyPartnerWS":
                    foreach (JToken item in (JArray)input["partnerLists"])
                    {
                        if (myPartners.RemoveAll(p => (string)p["partnerSeqNo"] == (string)item["partnerSeqNo"]) == 0)
                        {
                            return Reply(1502, "往来单位不存在", (string)item["partnerSeqNo"]);
                        }
                    }
                    return Reply(1000, "调用成功", null);
                case "upInOutBillWS":
                    return Upload(input, entSeqNo, myPartners);
                case "quBillProcessWS":
                    JObject process = Page(bills.Where(b => (string)b["entSeqNo"] == entSeqNo && Matches(b, input, "billCode", false) && InDates(b["uploadDate"], input)
                        && ((string)input["billType"] == "A" || Matches(b, input, "billType", false)) && ((string)input["processFlag"] == "A" || Matches(b, input, "processFlag", false))), input, "chkInoutProcessResponse");
                    if (process["retObj"].HasValues)
                    {
                        process["retObj"]["chkInoutProcessLists"] = new JObject { ["chkInoutProcessResponse"] = process["retObj"]["chkInoutProcessResponse"] };
                        ((JObject)process["retObj"]).Remove("chkInoutProcessResponse");
                    }
                    return process;
                case "quDrugFromBillCodeWS":
                    return List("drugList", BillCodes((string)input["billCode"], entSeqNo).Select(DrugOfCode));
                case "quRelationFromBillCodeWS":
                    return List("codeRelationList", BillCodes((string)input["billCode"], entSeqNo).SelectMany(CodeRelations).Distinct(JToken.EqualityComparer));
                case "quDrugFromCodesWS":
                    return List("drugList", ((JArray)input["piatsCodeList"]).Select(c => DrugOfCode((string)c["code"])));
                case "quRelationFromCodeWS":
                    return List("codeRelationList", CodeRelations((string)input["piatsCode"]));
                case "quAllDrugCatalogWS":
                    return Page(drugs.Where(d => Matches(d, input, "physicName", true) && InDates(d["updateDate"], input)
                        && d["subTypeList"].Any(t => ((string)t["approveNo"]).Contains((string)input["authorizedNo"] ?? ""))), input, "productList");
                case "quUperOutBillInCodeWS":
                    JToken outBill = outBills.FirstOrDefault(b => (string)b["entRecvId"] == entSeqNo && (string)b["billCode"] == (string)input["billCode"] && (string)b["entSendId"] == (string)input["entSendId"]);
                    if (outBill == null)
                    {
                        return Reply(1001, "调用成功，但没有返回值", null);
                    }
                    return Reply(1000, "调用成功", new JObject { ["chkOutInfo"] = outBill, ["drugList"] = new JArray(outBill["codes"].Select(c => DrugOfCode((string)c))) });
                case "quUperOutBillInListWS":
                    return Page(outBills.Where(b => (string)b["entRecvId"] == entSeqNo && InDates(b["billDate"], input)
                        && ((string)input["billType"] == "A" || Matches(b, input, "billType", false))), input, "chkOutInfoList");
            }
            return Reply(1503, "服务不存在", serviceName);
        }

        /// <summary>
        /// Reads the bill file the way the library sent it (base64, gzip when the name ends in
        /// .gz), checks the counterpart and the codes, and keeps the bill with its processing
        /// result: 2 when every code is in the catalogue, 3 otherwise.
        /// </summary>
        private JObject Upload(JObject input, string entSeqNo, List<JObject> myPartners)
        {
            JObject info = (JObject)input["uploadInBillInfo"][0];
            byte[] file = Convert.FromBase64String((string)input["fileContent"]);
            if (((string)info["uploadFileName"]).EndsWith(".gz"))
            {
                MemoryStream unzipped = new MemoryStream();
                new GZipStream(new MemoryStream(file), CompressionMode.Decompress).CopyTo(unzipped);
                file = unzipped.ToArray();
            }
            List<string> codes = XDocument.Parse(Encoding.UTF8.GetString(file).TrimStart('\uFEFF')).Descendants("Data").Select(d => (string)d.Attribute("Code")).ToList();
            string billCode = (string)info["billCode"];
            string counterpart = (string)info["partnerIdSend"] == entSeqNo ? (string)info["partnerIdRecv"] : (string)info["partnerIdSend"];
            if (!string.IsNullOrEmpty(counterpart) && !myPartners.Any(p => (string)p["partnerSeqNo"] == counterpart))
            {
                return Reply(1504, "往来单位未在监管平台添加", counterpart);
            }
            if (codes.Count == 0)
            {
                return Reply(1505, "单据中没有监管码", billCode);
            }
            if (bills.Any(b => (string)b["entSeqNo"] == entSeqNo && (string)b["billCode"] == billCode))
            {
                return Reply(1506, "单据已上报", billCode);
            }
            List<string> unknown = codes.Where(c => DrugOfCode(c) == null).ToList();
            string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            bills.Add(new JObject
            {
                ["entSeqNo"] = entSeqNo, ["billCode"] = billCode, ["billType"] = info["dataType"], ["partnerIdSend"] = info["partnerIdSend"], ["partnerIdRecv"] = info["partnerIdRecv"],
                ["billInOutDate"] = info["billInOutDate"], ["uploadDate"] = now, ["codes"] = new JArray(codes), ["processFlag"] = unknown.Count == 0 ? "2" : "3", ["processDate"] = now,
                ["noteInfo"] = unknown.Count == 0 ? "处理成功" : "监管码不存在：" + string.Join(",", unknown)
            });
            return Reply(1000, "调用成功", new JObject { ["billCode"] = billCode });
        }

        /// <summary>The codes of an uploaded bill or of an out bill sent to this enterprise.</summary>
        private IEnumerable<string> BillCodes(string billCode, string entSeqNo)
        {
            JToken bill = bills.FirstOrDefault(b => (string)b["entSeqNo"] == entSeqNo && (string)b["billCode"] == billCode)
                ?? outBills.FirstOrDefault(b => (string)b["entRecvId"] == entSeqNo && (string)b["billCode"] == billCode);
            return bill == null ? new string[0] : bill["codes"].Select(c => (string)c);
        }

        /// <summary>The catalogue entry whose code prefix and resource code start the code, or null.</summary>
        private JObject DrugOfCode(string code)
        {
            foreach (JToken drug in drugs)
            {
                foreach (JToken subType in drug["subTypeList"])
                {
                    JToken resCode = subType["resCodeList"].FirstOrDefault(r => (code ?? "").StartsWith((string)r["codePrefix"] + (string)r["resCode"]));
                    if (resCode != null)
                    {
                        return new JObject
                        {
                            ["code"] = code, ["productCode"] = drug["productCode"], ["physicName"] = drug["physicName"], ["productName"] = drug["productName"], ["entName"] = drug["entName"],
                            ["prodSeqNo"] = subType["prodSeqNo"], ["approveNo"] = subType["approveNo"], ["prepnSpec"] = subType["prepnSpec"], ["packageSpec"] = subType["packageSpec"],
                            ["codeLevel"] = resCode["codeLevel"], ["pkgRatio"] = resCode["pkgRatio"]
                        };
                    }
                }
            }
            return null;
        }

        /// <summary>The package the code belongs to: the package code, then each code in it.</summary>
        private IEnumerable<JToken> CodeRelations(string code)
        {
            JToken package = packages.FirstOrDefault(p => (string)p["code"] == code || p["children"].Any(c => (string)c == code));
            if (package == null)
            {
                return new JToken[0];
            }
            return new JToken[] { new JObject { ["parentCode"] = "", ["code"] = package["code"], ["codeLevel"] = package["codeLevel"] } }
                .Concat(package["children"].Select(c => new JObject { ["parentCode"] = package["code"], ["code"] = c, ["codeLevel"] = "1" }));
        }

        /// <summary>The rows that were found, or 1001 when none were.</summary>
        private static JObject List(string listName, IEnumerable<JToken> rows)
        {
            JArray list = new JArray(rows.Where(r => r != null));
            if (list.Count == 0)
            {
                return Reply(1001, "调用成功，但没有返回值", null);
            }
            return Reply(1000, "调用成功", new JObject { [listName] = list });
        }

        private string NewToken(string uKey)
        {
            string token = Guid.NewGuid().ToString("N");
            tokens[token] = uKey;
            return token;
        }

        private JObject Enterprise(string uKey)
        {
            return (JObject)enterprises.FirstOrDefault(e => (string)e["ukey"] == uKey && uKey != null);
        }

        private JObject EnterpriseBySeqNo(string entSeqNo)
        {
            return (JObject)enterprises.FirstOrDefault(e => (string)e["entSeqNo"] == entSeqNo);
        }

        /// <summary>The enterprise's own fields, without its key and contacts.</summary>
        private static JObject EntBase(JObject ent)
        {
            JObject entBase = (JObject)ent.DeepClone();
            entBase.Remove("ukey");
            entBase.Remove("rasRelPerList");
            return entBase;
        }

        private static bool Matches(JToken row, JObject input, string field, bool contains)
        {
            string wanted = (string)input[field] ?? "", actual = (string)row[field] ?? "";
            return wanted == "" || (contains ? actual.Contains(wanted) : actual == wanted);
        }

        private static bool InDates(JToken date, JObject input)
        {
            string begin = (string)input["beginDate"] ?? "", end = (string)input["endDate"] ?? "", value = (string)date ?? "";
            // A date-only end ("yyyy-MM-dd") takes in the whole day.
            return (begin == "" || string.CompareOrdinal(value, begin) >= 0) && (end == "" || string.CompareOrdinal(value, 0, end, 0, end.Length) <= 0);
        }

        /// <summary>One page (curPage from 1) with the totals, or 1001 when nothing matched.</summary>
        private static JObject Page(IEnumerable<JToken> rows, JObject input, string listName)
        {
            List<JToken> all = rows.ToList();
            int curPage, pageSize;
            if (!int.TryParse((string)input["curPage"], out curPage) || curPage < 1) curPage = 1;
            if (!int.TryParse((string)input["pageSize"], out pageSize) || pageSize < 1) pageSize = 15;
            if (all.Count == 0)
            {
                return Reply(1001, "调用成功，但没有返回值", null);
            }
            return Reply(1000, "调用成功", new JObject
            {
                ["pageResponse"] = new JObject { ["totalPages"] = (all.Count + pageSize - 1) / pageSize, ["totalRecords"] = all.Count },
                [listName] = new JArray(all.Skip((curPage - 1) * pageSize).Take(pageSize))
            });
        }

        private static JObject Reply(int retCode, string retMessage, JToken retObj)
        {
            return new JObject { ["retCode"] = retCode, ["retDetail"] = "", ["retMessage"] = retMessage, ["retObj"] = retObj };
        }

        #endregion
    }
}
