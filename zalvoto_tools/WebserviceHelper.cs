/*
 * Each public method builds a request through CreateRequest, sends it through Send, which parses
 * the whole response body as XML, and takes one string out of that document. POST and GET turn the
 * parameters into form-encoded name=value pairs with ParsToString and read the root element's
 * text. SOAP instead wraps them as child elements in a SOAP 1.1 envelope and reads the method's
 * Result element. One timeout, in milliseconds, covers both connecting and reading.
 */
using System.Collections;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Web;
using System.Xml;

namespace zalvoto_tools
{
    /// <summary>Calls a method of an ASMX web service over HTTP POST, HTTP GET or SOAP 1.1 and returns the string it returned.</summary>
    public static class WebserviceHelper
    {
        /// <summary>
        /// Used for the SOAPAction header, the method element's xmlns and the Result lookup, so all
        /// three agree with the service's namespace.
        /// </summary>
        private const string Namespace = "http://tempuri.org/";

        public static string QueryPostWebService_String(string url, string methodName, Hashtable pars, int timeout)
        {
            HttpWebRequest request = CreateRequest(url + "/" + methodName, "POST", timeout);
            request.ContentType = "application/x-www-form-urlencoded";
            // The form body: for example {a=1, b="x y"} gives "a=1&b=x+y", with the pairs in the
            // Hashtable's enumeration order.
            return ReadString(Send(request, Encoding.UTF8.GetBytes(ParsToString(pars))));
        }

        public static string QueryGetWebService_String(string url, string methodName, Hashtable pars, int timeout)
        {
            HttpWebRequest request = CreateRequest(url + "/" + methodName + "?" + ParsToString(pars), "GET", timeout);
            return ReadString(Send(request, null));
        }

        public static string QuerySoapWebService_String(string url, string methodName, Hashtable pars, int timeout)
        {
            HttpWebRequest request = CreateRequest(url, "POST", timeout);
            request.ContentType = "text/xml; charset=utf-8";
            request.Headers.Add("SOAPAction", "\"" + Namespace + methodName + "\"");
            StringBuilder body = new StringBuilder();
            body.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>");
            body.Append("<" + methodName + " xmlns=\"" + Namespace + "\">");
            foreach (DictionaryEntry p in pars)
            {
                // Values are XML-escaped but keys are written raw, so each key must be a valid
                // element name.
                body.Append("<" + p.Key + ">" + SecurityElement.Escape(p.Value.ToString()) + "</" + p.Key + ">");
            }
            body.Append("</" + methodName + "></soap:Body></soap:Envelope>");
            XmlDocument doc = Send(request, Encoding.UTF8.GetBytes(body.ToString()));
            return doc.GetElementsByTagName(methodName + "Result", Namespace)[0].InnerText;
        }

        private static HttpWebRequest CreateRequest(string url, string method, int timeout)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Timeout = timeout;
            // Timeout limits GetResponse and GetRequestStream; ReadWriteTimeout extends the same
            // limit to writing the body and reading the answer.
            request.ReadWriteTimeout = timeout;
            return request;
        }

        private static string ParsToString(Hashtable pars)
        {
            StringBuilder sb = new StringBuilder();
            foreach (DictionaryEntry p in pars)
            {
                if (sb.Length > 0) sb.Append("&");
                sb.Append(HttpUtility.UrlEncode(p.Key.ToString()) + "=" + HttpUtility.UrlEncode(p.Value.ToString()));
            }
            return sb.ToString();
        }

        private static XmlDocument Send(HttpWebRequest request, byte[] data)
        {
            if (data != null)
            {
                // ContentLength is set before the request stream is opened, as HttpWebRequest
                // requires.
                request.ContentLength = data.Length;
                using (Stream s = request.GetRequestStream()) s.Write(data, 0, data.Length);
            }
            XmlDocument doc = new XmlDocument();
            using (WebResponse response = request.GetResponse())
            using (Stream s = response.GetResponseStream())
            {
                doc.Load(s);
            }
            return doc;
        }

        // An ASMX string answer over POST or GET: <string xmlns="http://tempuri.org/">...</string>
        private static string ReadString(XmlDocument doc)
        {
            return doc.DocumentElement.InnerText;
        }
    }
}
