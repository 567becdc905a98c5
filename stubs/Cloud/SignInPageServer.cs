// Stand-in for the providers' web pages: the sign-in page and the "my files" page, served on loopback.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using BackItUp.OnlineService.Common;
using BIUCore.Common;

namespace BackItUp.OnlineService.Util
{
    /// <summary>
    /// Serves, on the port of CloudStandInSettings, "signin" (the provider's sign-in form, which
    /// sends the authorization code to the redirect address on this machine), "files/..." (the
    /// files of an e-mail's accounts) and "signin/files/..." (the same after the password). It
    /// starts with the first address asked of it.
    /// </summary>
    public class SignInPageServer
    {
        private static readonly SignInPageServer instance = new SignInPageServer();

        private readonly object sync = new object();
        private HttpListener listener;
        private int port;

        public static SignInPageServer Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// The provider's sign-in page, which sends its code to redirectUri.
        /// </summary>
        public Uri GetLoginUri(string provider, string redirectUri)
        {
            return GetPageUri("signin?provider=" + Uri.EscapeDataString(provider) + "&redirect_uri=" + Uri.EscapeDataString(redirectUri));
        }

        /// <summary>
        /// A page of the stand-in; it serves plain http on this machine only.
        /// </summary>
        public Uri GetPageUri(string pathAndQuery)
        {
            return new Uri("http://localhost:" + Start() + "/" + pathAndQuery);
        }

        private int Start()
        {
            lock (sync)
            {
                if (listener == null)
                {
                    port = CloudStandInSettings.PagePort;
                    HttpListener http = new HttpListener();
                    http.Prefixes.Add("http://localhost:" + port + "/");
                    http.Start();
                    listener = http;
                    new Thread(Listen) { IsBackground = true }.Start(http);
                }

                return port;
            }
        }

        private void Listen(object state)
        {
            HttpListener http = (HttpListener)state;
            while (http.IsListening)
            {
                HttpListenerContext context = http.GetContext();
                try
                {
                    Serve(context);
                }
                catch (Exception e)
                {
                    context.Response.StatusCode = 500;
                    Write(context.Response, "Error", "<p>" + WebUtility.HtmlEncode(e.Message) + "</p>");
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        private void Serve(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            NameValueCollection form = request.HttpMethod == "POST" ? ReadForm(request) : new NameValueCollection();
            string path = request.Url.AbsolutePath.Trim('/');
            string email = request.QueryString["email"];
            if (path == "signin")
            {
                ServeSignIn(context, form);
            }
            else if (path.StartsWith("files/", StringComparison.Ordinal))
            {
                // This page lists an e-mail's files with no password, unlike the providers' file
                // pages, which need a signed-in user. Only "signin/files/" asks for the password
                // first.
                Write(context.Response, "My files", FileList(email));
            }
            else if (path.StartsWith("signin/files/", StringComparison.Ordinal))
            {
                if (form["password"] != null && CloudStandIn.Instance.CheckPassword(email, form["password"]))
                {
                    Write(context.Response, "My files", FileList(email));
                }
                else
                {
                    string message = form["password"] == null ? string.Empty : "The password is wrong.";
                    Write(context.Response, "Sign in", Form(request, message, "<p>" + WebUtility.HtmlEncode(email) + "</p>"));
                }
            }
            else
            {
                context.Response.StatusCode = 404;
                Write(context.Response, "Not found", "<p>There is no such page.</p>");
            }
        }

        private static void ServeSignIn(HttpListenerContext context, NameValueCollection form)
        {
            string provider = context.Request.QueryString["provider"];
            Uri redirect;
            // Any absolute loopback address is accepted as the redirect, and no client id is asked
            // for. The providers' authorization endpoints require a client id.
            if (!Uri.TryCreate(context.Request.QueryString["redirect_uri"], UriKind.Absolute, out redirect) || !redirect.IsLoopback)
            {
                context.Response.StatusCode = 400;
                Write(context.Response, "Sign in", "<p>The redirect address must be on this machine.</p>");
                return;
            }

            string message = string.Empty;
            if (form["cancel"] != null)
            {
                Redirect(context.Response, redirect, "error=access_denied");
                return;
            }

            if (form["email"] != null)
            {
                string code = CloudStandIn.Instance.SignIn(provider, form["email"], form["password"], out message);
                if (code != null)
                {
                    // The redirect carries only the code, or error=access_denied on cancel, and
                    // passes back no state. An OAuth 2.0 authorization endpoint returns the state
                    // parameter it was sent.
                    Redirect(context.Response, redirect, "code=" + code);
                    return;
                }
            }

            string fields = "<p>E-mail <input type=\"text\" name=\"email\" value=\"" + WebUtility.HtmlEncode(form["email"]) + "\"/></p>";
            Write(context.Response, provider + " sign in", Form(context.Request, message, fields));
        }

        private static string Form(HttpListenerRequest request, string message, string fields)
        {
            return "<p>" + WebUtility.HtmlEncode(message) + "</p>"
                + "<form method=\"post\" action=\"" + WebUtility.HtmlEncode(request.Url.PathAndQuery) + "\">" + fields
                + "<p>Password <input type=\"password\" name=\"password\"/></p>"
                + "<p><input type=\"submit\" value=\"Sign in\"/> <input type=\"submit\" name=\"cancel\" value=\"Cancel\"/></p></form>";
        }

        private static string FileList(string email)
        {
            return "<ul>" + string.Concat(CloudStandIn.Instance.GetFiles(email).Select(file =>
                "<li><a href=\"" + WebUtility.HtmlEncode(new Uri(file.FullName).AbsoluteUri) + "\">" + WebUtility.HtmlEncode(file.Name) + "</a> "
                + file.LastWriteTime.ToString("g") + "</li>")) + "</ul>";
        }

        private static void Redirect(HttpListenerResponse response, Uri redirect, string parameter)
        {
            response.Redirect(redirect.AbsoluteUri + (string.IsNullOrEmpty(redirect.Query) ? "?" : "&") + parameter);
        }

        private static NameValueCollection ReadForm(HttpListenerRequest request)
        {
            NameValueCollection form = new NameValueCollection();
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                foreach (string pair in reader.ReadToEnd().Split('&').Where(pair => pair.Length > 0))
                {
                    string[] parts = pair.Split(new[] { '=' }, 2);
                    form[WebUtility.UrlDecode(parts[0])] = parts.Length > 1 ? WebUtility.UrlDecode(parts[1]) : string.Empty;
                }
            }

            return form;
        }

        private static void Write(HttpListenerResponse response, string title, string body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes("<html><head><meta charset=\"utf-8\"/><title>" + WebUtility.HtmlEncode(title) + "</title></head><body>" + body + "</body></html>");
            response.ContentType = "text/html; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
