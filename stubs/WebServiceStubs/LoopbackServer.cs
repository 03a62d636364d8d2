// Shared HTTP plumbing of the stand-in services in this folder: listens on 127.0.0.1 on a given port
// and hands every request to the service, each on its own thread.
using System;
using System.Net;
using System.Text;

namespace WebServiceStubs
{
    public abstract class LoopbackServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public string BaseAddress { get; }

        protected LoopbackServer(int port)
        {
            BaseAddress = string.Format("http://127.0.0.1:{0}/", port);
            _listener.Prefixes.Add(BaseAddress);
            _listener.Start();
            _listener.BeginGetContext(OnRequest, null);
        }

        /// <summary>
        /// Answers one request: sets the status on the response when it is not 200 and returns the body.
        /// </summary>
        protected abstract byte[] Handle(HttpListenerRequest request, HttpListenerResponse response, string path);

        protected static byte[] Text(string body) => Encoding.UTF8.GetBytes(body);

        private void OnRequest(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = _listener.EndGetContext(result);
                _listener.BeginGetContext(OnRequest, null);
            }
            catch (Exception) // the listener was stopped
            {
                return;
            }

            var response = context.Response;
            byte[] body;
            try
            {
                response.ContentType = "application/json; charset=utf-8";
                body = Handle(context.Request, response, context.Request.Url.AbsolutePath.TrimStart('/'));
            }
            catch (Exception e)
            {
                response.StatusCode = 500;
                body = Text(e.Message);
            }
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
