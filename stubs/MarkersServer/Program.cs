// Stands in for the market-data server: the HTTP listener, the request parsing and the routing to the pages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace MarkersServer
{
    public static class Program
    {
        public const string CookieName = "MSESSID";
        static readonly UTF8Encoding Utf8 = new UTF8Encoding(false);

        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: MarkersServer <port> [data folder]");
                return 2;
            }
            string exeData = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            var data = new MarketData(args.Length > 1 ? Path.GetFullPath(args[1]) : exeData, exeData);
            var pages = new Pages(data, new Sessions(data));
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("MarkersServer (stand-in) listening on http://127.0.0.1:{0}/ data {1}", port, data.Folder);
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (HttpListenerException) { break; }
                new Thread(() => Serve(pages, ctx)) { IsBackground = true }.Start();
            }
            return 0;
        }

        static void Serve(Pages pages, HttpListenerContext ctx)
        {
            try
            {
                var req = new Request(ctx);
                Console.WriteLine("{0} {1} {2}", DateTime.Now.ToString("HH:mm:ss"), req.Method, ctx.Request.Url.PathAndQuery);
                if (req.Page == "stream.php" && req.Method == "POST")
                {
                    pages.Stream(req, ctx.Response);
                    return;
                }
                string reply = pages.Handle(req, out string contentType);
                Write(ctx.Response, reply, contentType, req.SetCookie);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                try { ctx.Response.Abort(); } catch { }
            }
        }

        static void Write(HttpListenerResponse resp, string text, string contentType, string cookie)
        {
            byte[] bytes = Utf8.GetBytes(text);
            resp.StatusCode = 200;
            resp.ContentType = contentType + "; charset=utf-8";
            if (cookie != null)
                resp.AppendHeader("Set-Cookie", CookieName + "=" + cookie + "; path=/");
            resp.ContentLength64 = bytes.Length;
            resp.OutputStream.Write(bytes, 0, bytes.Length);
            resp.OutputStream.Close();
        }
    }

    /// <summary>One request: the page (last path segment, lower case), the session cookie and the fields
    /// of the body (raw: split on '&' and the first '='), or of the query for GET.</summary>
    public class Request
    {
        public string Method, Page, Path, Host, SessionId, Body, SetCookie;
        public Dictionary<string, string> Fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public Request(HttpListenerContext ctx)
        {
            var r = ctx.Request;
            Method = r.HttpMethod;
            Path = r.Url.AbsolutePath;
            Page = Path.Substring(Path.LastIndexOf('/') + 1).ToLowerInvariant();
            Host = r.Url.Authority;
            SessionId = r.Cookies[Program.CookieName]?.Value;
            if (Method == "POST")
            {
                using (var sr = new StreamReader(r.InputStream, Encoding.UTF8))
                    Body = sr.ReadToEnd();
                foreach (var part in Split(Body))
                    Fields[part.Key] = part.Value;
            }
            else
                foreach (string k in r.QueryString.AllKeys.Where(k => k != null))
                    Fields[k] = r.QueryString[k];
        }

        /// <summary>The fields of a form post, decoded as a form post is ("%26" for '&amp;', '+' for a space).</summary>
        public static IEnumerable<KeyValuePair<string, string>> Split(string body)
        {
            foreach (string part in body.Split('&'))
            {
                int eq = part.IndexOf('=');
                if (eq > 0)
                    yield return new KeyValuePair<string, string>(part.Substring(0, eq), Uri.UnescapeDataString(part.Substring(eq + 1).Replace('+', ' ')));
            }
        }

        public string this[string key] => Fields.TryGetValue(key, out string v) ? v : null;
    }
}
