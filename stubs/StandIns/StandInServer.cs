// Stand-in: the HTTP side shared by the stand-in servers of this program. An HttpListener on
// 127.0.0.1 hands each request, with its body, to the server's Handle on one thread.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace StandIns
{
    public abstract class StandInServer
    {
        private readonly HttpListener listener = new HttpListener();

        protected StandInServer(int port)
        {
            BaseUrl = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(BaseUrl + "/");
        }

        /// <summary>
        /// http://127.0.0.1:port, without a trailing slash.
        /// </summary>
        public string BaseUrl { get; private set; }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        /// <summary>
        /// Answers one request with the JSON text to send back, or null for an unknown path.
        /// </summary>
        protected abstract string Handle(HttpListenerRequest request, byte[] body);

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // the listener was closed by Stop
                }
                HttpListenerResponse response = context.Response;
                string reply;
                try
                {
                    MemoryStream body = new MemoryStream();
                    context.Request.InputStream.CopyTo(body);
                    reply = Handle(context.Request, body.ToArray());
                    if (reply == null)
                    {
                        response.StatusCode = 404;
                        reply = "no such path: " + context.Request.Url.AbsolutePath;
                    }
                }
                catch (Exception ex)
                {
                    response.StatusCode = 500;
                    reply = ex.Message;
                }
                byte[] data = Encoding.UTF8.GetBytes(reply);
                response.ContentType = "application/json; charset=utf-8";
                response.ContentLength64 = data.Length;
                response.OutputStream.Write(data, 0, data.Length);
                response.Close();
            }
        }
    }
}
