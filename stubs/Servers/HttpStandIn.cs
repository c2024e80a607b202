// Stand-in servers: the small HTTP host the HTTP stand-ins share.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace StandIns
{
    /// <summary>Serves each request of 127.0.0.1:port with handle(method, path, query, body) → (status, body).</summary>
    public sealed class HttpStandIn : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public HttpStandIn(int port, Func<string, string, System.Collections.Specialized.NameValueCollection, string, Tuple<int, string>> handle, string contentType)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (Exception) { return; }
                    Tuple<int, string> answer;
                    try
                    {
                        string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                        answer = handle(context.Request.HttpMethod, context.Request.Url.AbsolutePath, context.Request.QueryString, body);
                    }
                    catch (Exception ex)
                    {
                        answer = Tuple.Create(500, ex.Message);
                    }
                    byte[] bytes = Encoding.UTF8.GetBytes(answer.Item2);
                    context.Response.StatusCode = answer.Item1;
                    context.Response.ContentType = contentType;
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
