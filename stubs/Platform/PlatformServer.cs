// Stand-in for the sync platform's ASMX web service, for running and testing VeldeTec on this machine.
// It answers the methods that the service calls, over HTTP POST, HTTP GET and SOAP 1.1, and keeps all it holds
// as text in its data folder: companies.txt (appkey, id, name, record_isself, code a line) and, for each company,
// a folder named by its id with params.txt (the parameters, name=value a line) and one file a method with what
// each upload delivered (one JSON object a line).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using System.Xml;

namespace Platform
{
    public class PlatformServer
    {
        private const string Namespace = "http://tempuri.org/";
        private readonly HttpListener listener = new HttpListener();
        private readonly string dataDir;
        private readonly JavaScriptSerializer json = new JavaScriptSerializer();

        public PlatformServer(int port, string dataDir)
        {
            this.dataDir = dataDir;
            Directory.CreateDirectory(dataDir);
            listener.Prefixes.Add("http://localhost:" + port + "/");
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8731;
            string dir = args.Length > 1 ? args[1] : "platform-data";
            new PlatformServer(port, dir).Start();
            Console.WriteLine("platform stand-in: http://localhost:" + port + "/EFwebService_Synchro.asmx, data in " + Path.GetFullPath(dir));
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try { Handle(listener.GetContext()); } catch (Exception e) when (!(e is ThreadAbortException)) { if (listener.IsListening) Console.WriteLine(e); }
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        // One request a time: the method and its fields from the path and the form or query, or from the SOAP body.
        private void Handle(HttpListenerContext ctx)
        {
            string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
            string method = ctx.Request.Url.Segments.Last();
            bool soap = ctx.Request.Headers["SOAPAction"] != null;
            NameValueCollection fields;
            if (soap)
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(body);
                XmlElement call = (XmlElement)doc.GetElementsByTagName("Body", "http://schemas.xmlsoap.org/soap/envelope/")[0].FirstChild;
                // The method is taken from the body's first element, and the SOAPAction value is
                // ignored. An ASMX service dispatches a SOAP 1.1 call by its SOAPAction header by
                // default.
                method = call.LocalName;
                fields = new NameValueCollection();
                foreach (XmlElement f in call.ChildNodes) fields[f.LocalName] = f.InnerText;
            }
            else
            {
                fields = HttpUtility.ParseQueryString(ctx.Request.HttpMethod == "GET" ? ctx.Request.Url.Query : body);
            }
            string result;
            try
            {
                result = Call(method, fields);
            }
            catch (Exception e)
            {
                // This answers status 500 and puts the exception message into the ordinary
                // response envelope as the result. An ASP.NET ASMX service answers a failing SOAP
                // call with a soap:Fault element instead.
                ctx.Response.StatusCode = 500;
                result = e.Message;
            }
            string xml = soap
                ? "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><" + method + "Response xmlns=\"" + Namespace + "\"><"
                  + method + "Result>" + SecurityElement.Escape(result) + "</" + method + "Result></" + method + "Response></soap:Body></soap:Envelope>"
                : "<string xmlns=\"" + Namespace + "\">" + SecurityElement.Escape(result) + "</string>";
            byte[] data = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + xml);
            ctx.Response.ContentType = "text/xml; charset=utf-8";
            ctx.Response.OutputStream.Write(data, 0, data.Length);
            ctx.Response.Close();
        }

        private string Call(string method, NameValueCollection f)
        {
            if (method == "UpLoad_Company_Info") return Register(f);
            string[] company = Companies().FirstOrDefault(c => c[0] == f["appkey"]);
            if (company == null) return "(\"Error: appkey refused\")";
            string dir = Path.Combine(dataDir, company[1]);
            Directory.CreateDirectory(dir);
            switch (method)
            {
                case "Get_AppKey_Valid":
                    return "(\"" + company[1] + "|" + company[2] + "|" + company[3] + "\")";
                case "Get_SystemTrans_Valid":
                    DataTable table = new DataTable("Table");
                    table.Columns.Add("transname");
                    table.Columns.Add("transvalue");
                    foreach (KeyValuePair<string, string> p in Params(dir)) table.Rows.Add(p.Key, p.Value);
                    DataSet ds = new DataSet();
                    ds.Tables.Add(table);
                    return "(\"" + ds.GetXml() + "\")";
                case "Add_SystemTrans":
                    Dictionary<string, string> pars = Params(dir);
                    pars[f["transname"]] = f["transvalue"];
                    File.WriteAllLines(Path.Combine(dir, "params.txt"), pars.Select(p => p.Key + "=" + p.Value));
                    return "(\"ok\")";
                case "UpLoad_User_Info":
                    string code = "E" + (Delivered(dir, method).Count + 1).ToString("0000");
                    Deliver(dir, method, Fields(f, code));
                    return "(\"ok" + code + "\")";
                case "UpLoad_User_Info_Modify":
                    if (!Delivered(dir, "UpLoad_User_Info").Any(u => u["jieyoucode"].Equals(f["jieyoucode"]))) return "(\"Error: no such person " + f["jieyoucode"] + "\")";
                    Deliver(dir, method, Fields(f, f["jieyoucode"]));
                    return "(\"ok\")";
                case "UpLoad_User_Money":
                    Deliver(dir, method, Fields(f, null));
                    return IsOrder(dir, f["pgdh"]) ? "(\"ok\")" : "(\"系统找不到企业单据号" + f["pgdh"] + "\")";
                case "UpLoad":
                    return Records(dir, method, f, r => r != "");
                case "UpLoad_End":
                    return Records(dir, method, f, r => IsOrder(dir, r));
                case "UPLoad_MessageFeedback_Info":
                    List<string> ids = new List<string>();
                    foreach (Dictionary<string, object> m in Objects(f))
                    {
                        m["appid"] = "F" + (Delivered(dir, method).Count + 1);
                        Deliver(dir, method, m);
                        ids.Add(m["record_xh"] + "+" + m["record_number"] + ":" + m["appid"]);
                    }
                    return "ok||" + string.Join(",", ids);
                case "UPLoad_MessageReply_Info":
                    List<string> numbers = new List<string>();
                    foreach (Dictionary<string, object> m in Objects(f))
                    {
                        Deliver(dir, method, m);
                        numbers.Add(m["record_number"].ToString());
                    }
                    return "ok||" + string.Join(",", numbers);
            }
            throw new ArgumentException("no such method: " + method);
        }

        // A new company gets its id, code and appkey, which are shown as the platform's back office shows them.
        private string Register(NameValueCollection f)
        {
            int id = Companies().Count + 1;
            string code = "C" + id.ToString("0000");
            string appkey = Guid.NewGuid().ToString("N");
            File.AppendAllText(Path.Combine(dataDir, "companies.txt"), appkey + "\t" + id + "\t" + f["name"] + "\t0\t" + code + Environment.NewLine);
            Console.WriteLine("registered company " + f["name"] + ": code " + code + ", appkey " + appkey);
            return "(\"ok" + code + "\")";
        }

        // The records of an upload: those with a record_number that fits go in the first list, the others in the second.
        private string Records(string dir, string method, NameValueCollection f, Func<string, bool> fits)
        {
            List<string> taken = new List<string>(), refused = new List<string>();
            foreach (Dictionary<string, object> r in Objects(f))
            {
                string number = r.ContainsKey("record_number") ? r["record_number"].ToString() : "";
                if (fits(number))
                {
                    Deliver(dir, method, r);
                    taken.Add(number);
                }
                else
                {
                    refused.Add(number);
                }
            }
            return "ok|" + string.Join(",", taken) + "|" + string.Join(",", refused) + "|";
        }

        private bool IsOrder(string dir, string number)
        {
            return Delivered(dir, "UpLoad").Any(o => o["record_number"].Equals(number));
        }

        private List<string[]> Companies()
        {
            string file = Path.Combine(dataDir, "companies.txt");
            return File.Exists(file) ? File.ReadAllLines(file).Where(l => l != "").Select(l => l.Split('\t')).ToList() : new List<string[]>();
        }

        private static Dictionary<string, string> Params(string dir)
        {
            string file = Path.Combine(dir, "params.txt");
            Dictionary<string, string> pars = new Dictionary<string, string>();
            if (File.Exists(file))
            {
                foreach (string l in File.ReadAllLines(file).Where(l => l.Contains("="))) pars[l.Substring(0, l.IndexOf('='))] = l.Substring(l.IndexOf('=') + 1);
            }
            return pars;
        }

        private List<Dictionary<string, object>> Objects(NameValueCollection f)
        {
            // A JSON string holds no raw control character (RFC 8259): the platform refuses the whole batch.
            string text = f["objParam"];
            bool inString = false;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\\') i++;
                else if (text[i] == '"') inString = !inString;
                else if (inString && text[i] < ' ') throw new ArgumentException("invalid JSON: control character in a string");
            }
            return json.Deserialize<List<Dictionary<string, object>>>(text);
        }

        private static Dictionary<string, object> Fields(NameValueCollection f, string jieyoucode)
        {
            Dictionary<string, object> d = f.AllKeys.Where(k => k != "appkey" && k != "Linces").ToDictionary(k => k, k => (object)f[k]);
            if (jieyoucode != null) d["jieyoucode"] = jieyoucode;
            return d;
        }

        private void Deliver(string dir, string method, Dictionary<string, object> record)
        {
            File.AppendAllText(Path.Combine(dir, method + ".txt"), json.Serialize(record) + Environment.NewLine);
        }

        private List<Dictionary<string, object>> Delivered(string dir, string method)
        {
            string file = Path.Combine(dir, method + ".txt");
            return File.Exists(file) ? File.ReadAllLines(file).Select(l => json.Deserialize<Dictionary<string, object>>(l)).ToList() : new List<Dictionary<string, object>>();
        }
    }
}
