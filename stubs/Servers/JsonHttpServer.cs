// Part of the stand-ins for the servers the plugin talks to (the loyalty service and the POS
// integration API cannot be had here): a websocket-sharp HttpServer on loopback that reads JSON
// requests and writes JSON answers.
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Servers
{
    public abstract class JsonHttpServer : IDisposable
    {
        protected readonly HttpServer Server;

        protected JsonHttpServer(int port)
        {
            Server = new HttpServer(IPAddress.Loopback, port);
            Server.OnGet += (sender, e) => Handle(e);
            Server.OnPost += (sender, e) => Handle(e);
            Server.OnPatch += (sender, e) => Handle(e);
        }

        public int Port => Server.Port;

        public TextWriter Out { get; set; } = TextWriter.Null;

        /// <summary>
        /// While set, every route answers 503 with an HTML page, as a proxy in front of a stopped
        /// service does.
        /// </summary>
        public bool Down { get; set; }

        public void Start() => Server.Start();

        protected abstract (int Status, object Body) Answer(string method, string path, WebSocketSharp.Net.HttpListenerRequest request, string body);

        private void Handle(HttpRequestEventArgs e)
        {
            string body;
            using (var reader = new StreamReader(e.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            if (Down)
            {
                Out.WriteLine($"{GetType().Name} <- {e.Request.HttpMethod} {e.Request.Url.PathAndQuery} -> 503 (down)");
                e.Response.StatusCode = 503;
                e.Response.ContentType = "text/html; charset=utf-8";
                e.Response.WriteContent(Encoding.UTF8.GetBytes("<html><body><h1>503 Service Unavailable</h1></body></html>"));
                return;
            }
            (int Status, object Body) answer;
            try
            {
                answer = Answer(e.Request.HttpMethod, e.Request.Url.AbsolutePath.Trim('/'), e.Request, body);
            }
            catch (Exception ex)
            {
                answer = (400, new { success = false, errors = new[] { ex.Message } });
            }
            lock (Out)
            {
                Out.WriteLine($"{GetType().Name} <- {e.Request.HttpMethod} {e.Request.Url.PathAndQuery} {body}");
                Out.WriteLine($"{GetType().Name} -> {answer.Status}");
            }
            e.Response.StatusCode = answer.Status;
            e.Response.ContentType = "application/json; charset=utf-8";
            e.Response.WriteContent(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer.Body)));
        }

        public virtual void Dispose() => Server.Stop();
    }
}
