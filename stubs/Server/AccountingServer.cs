// Stand-in for the accounting service, which can't be had here: its login API, its script login
// and a page of its site, on HttpListener, for the accounts it is given.
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

namespace MisKuentas.Server
{
    public class AccountingServer : IDisposable
    {
        public const string LoginPath = "/api/login";
        public const string ScriptLoginPath = "/script/login";
        public const string CookieName = "mksession";

        private readonly HttpListener listener = new HttpListener();
        private readonly IDictionary<string, string> accounts;
        // sessionId -> RFC, from the login API; cookie value -> RFC, from the script login.
        private readonly ConcurrentDictionary<string, string> sessionIds = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, string> siteSessions = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Prefix is the address to listen on, ending in a slash; accounts maps each RFC to its
        /// password.
        /// </summary>
        public AccountingServer(string prefix, IDictionary<string, string> accounts)
        {
            this.accounts = accounts;
            listener.Prefixes.Add(prefix);
        }

        public void Start()
        {
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose() => listener.Close();

        private void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;

                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            string path = context.Request.Url.AbsolutePath;

            if (path == LoginPath)
            {
                Write(response, "application/json", JsonConvert.SerializeObject(Login(ReadForm(context.Request))));
            }
            else if (path == ScriptLoginPath)
            {
                ScriptLogin(ReadForm(context.Request), response);
            }
            else
            {
                string token = context.Request.Cookies[CookieName]?.Value;
                string body = token != null && siteSessions.TryGetValue(token, out string rfc)
                    ? $"<h1>Bienvenido, {WebUtility.HtmlEncode(rfc)}</h1>"
                    : "<h1>Inicie sesión para continuar</h1>";
                Write(response, "text/html; charset=utf-8", $"<!DOCTYPE html><html><body>{body}</body></html>");
            }

            // Close, not Dispose: Mono's Dispose aborts the connection that the client keeps alive.
            response.Close();
        }

        private object Login(NameValueCollection form)
        {
            string rfc = form["_rfc"];

            if (rfc == null || !accounts.TryGetValue(rfc, out string password) || password != form["_psw"])
            {
                return new { status = "error", msg = "RFC o contraseña incorrectos" };
            }

            string sessionId = NewId();
            sessionIds[sessionId] = rfc;
            return new { status = "ok", response = new { sessionId } };
        }

        private void ScriptLogin(NameValueCollection form, HttpListenerResponse response)
        {
            string sessionId = form["session_id"];

            if (sessionId == null || !sessionIds.TryGetValue(sessionId, out string rfc) || rfc != form["_rfc"])
            {
                response.StatusCode = 401;
                return;
            }

            string token = NewId();
            siteSessions[token] = rfc;
            response.Headers.Add(HttpResponseHeader.SetCookie, $"{CookieName}={token}; Path=/");
        }

        private static NameValueCollection ReadForm(HttpListenerRequest request)
        {
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                return HttpUtility.ParseQueryString(reader.ReadToEnd());
            }
        }

        private static void Write(HttpListenerResponse response, string contentType, string text)
        {
            byte[] body = Encoding.UTF8.GetBytes(text);
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }

        private static string NewId() => Guid.NewGuid().ToString("N");
    }
}
