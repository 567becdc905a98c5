using System;
using System.Net;
using System.Text;
using BackItUp.NLogger;
using BIUCore.Models;

namespace BackItUp.Infrastructure.Services
{
    public class HttpServerEventArgs : EventArgs
    {
        public HttpServerEventArgs(string query, OnlineTarget storageType)
        {
            Query = query;
            StorageType = storageType;
        }

        /// <summary>
        /// The query of the redirect, "?" included.
        /// </summary>
        public string Query { get; private set; }

        public OnlineTarget StorageType { get; private set; }
    }

    /// <summary>
    /// The listener on this machine that a provider's sign-in page redirects to. Each request to
    /// its path raises Callback with the request's query, then gets a page telling the user to
    /// return to the application.
    /// </summary>
    public class OnlineStorageHttpServer
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string path;

        public OnlineStorageHttpServer(int port, string path, OnlineTarget storageType)
        {
            this.path = path;
            StorageType = storageType;
            listener.Prefixes.Add("http://localhost:" + port + path);
        }

        public event EventHandler<HttpServerEventArgs> Callback;

        public OnlineTarget StorageType { get; set; }

        /// <summary>
        /// Serves the redirects until StopListen; the thread of the caller runs it. When the port
        /// cannot be had, the failure is logged and no redirect arrives.
        /// </summary>
        public void listen()
        {
            try
            {
                listener.Start();
            }
            catch (HttpListenerException ex)
            {
                LogHelper.UILogger.Error("OnlineStorageHttpServer cannot listen on " + string.Join(" ", listener.Prefixes), ex);
                return;
            }
            catch (ObjectDisposedException)
            {
                // StopListen came first.
                return;
            }

            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException)
                {
                    // StopListen ends the wait for the next request.
                    return;
                }

                // Other requests of the browser (its icon) are not redirects.
                if (context.Request.Url.AbsolutePath == path)
                {
                    EventHandler<HttpServerEventArgs> handler = Callback;
                    if (handler != null)
                    {
                        handler(this, new HttpServerEventArgs(context.Request.Url.Query, StorageType));
                    }
                }
                else
                {
                    context.Response.StatusCode = 404;
                }

                byte[] page = Encoding.UTF8.GetBytes("<html><head><title>Success</title></head><body><p>You can return to the application.</p></body></html>");
                context.Response.ContentType = "text/html; charset=utf-8";
                context.Response.OutputStream.Write(page, 0, page.Length);
                context.Response.Close();
            }
        }

        public void StopListen()
        {
            if (listener.IsListening)
            {
                listener.Stop();
            }

            listener.Close();
        }
    }
}
