/*
 * Minimal HTTP server over a raw TCP socket. Start binds and listens, then a background thread
 * accepts connections and hands each one to its own thread. Each connection gets a single Receive,
 * from which the method and URL are parsed and passed as RequestParams to the OnRoute subscribers.
 * Replies go through the Send_ helpers and SendResponse, which write one response and close the
 * socket. Stop clears isRunning, closes the listening socket and aborts the accept thread.
 */
using Newtonsoft.Json;
using Serilog;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Linq;

namespace VeltaTra.App.WebServer.OldEngine
{
    public class WebServer
    {
        readonly Encoding charEncoder = Encoding.UTF8;
        public bool isRunning = false;

        Socket serverSocket;
        Thread requestListenerT;
        int timeout;


        /// <summary>
        /// timeout is in seconds and is applied in milliseconds to the listening socket and to
        /// every accepted socket; the default of 5 becomes 5000. Start returns false if the server
        /// is already running, or if creating, binding or listening fails, in which case the socket
        /// is closed.
        /// </summary>
        public bool Start(IPAddress ipAddress, int port, int timeout = 5)
        {
            // Listen backlog: at most 100 connections can wait to be accepted.
            int maxNOfCon = 100;
            if (isRunning) return false;
            this.timeout = (int)TimeSpan.FromSeconds(timeout).TotalMilliseconds;

            try
            {
                serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                serverSocket.Bind(new IPEndPoint(ipAddress, port));
                serverSocket.Listen(maxNOfCon);
                serverSocket.ReceiveTimeout = this.timeout;
                serverSocket.SendTimeout = this.timeout;
                isRunning = true;
            }
            catch
            {
                serverSocket?.Close();
                return false;
            }

            requestListenerT = new Thread(() =>
            {
                // The loop ends once Stop clears isRunning. The SocketException that Accept throws
                // when Stop closes the socket is swallowed, so the loop can check the flag again.
                while (isRunning)
                {
                    try
                    {
                        Socket clientSocket = serverSocket.Accept();

                        // Starts one thread per accepted connection. Any exception that escapes
                        // HandleTheRequest closes the client socket without sending a response.
                        Thread thread = new Thread(() =>
                        {
                            clientSocket.ReceiveTimeout = this.timeout;
                            clientSocket.SendTimeout = this.timeout;
                            try { HandleTheRequest(clientSocket); }
                            catch
                            {
                                try { clientSocket.Close(); } catch { }
                            }
                        });
                        thread.Start();
                    }
                    catch (SocketException)
                    { }
                    catch (ThreadAbortException)
                    { }
                    catch (Exception e)
                    { Log.Error(e, e.Message); }
                }
            });
            requestListenerT.Start();

            // The logged URIs come from the Ips and Port of PluginContext.WebServerConfig plus
            // localhost, not from the ipAddress and port arguments.
            var uris = PluginContext.WebServerConfig.Ips.Append("localhost").Select(item => new UriBuilder("http", item.ToString(), PluginContext.WebServerConfig.Port).Uri).ToArray();
            Log.Information("Webserver was started on: {@Uris}", uris);

            return true;
        }
        public void Stop()
        {
            if (isRunning)
            {
                // The flag is cleared before the socket is closed, so the accept loop exits
                // instead of calling Accept again.
                isRunning = false;
                try { serverSocket.Close(); } catch { }
                serverSocket = null;
                requestListenerT.Abort();
                requestListenerT = null;
                Log.Information("Web server was stopped");
            }
        }


        /// <summary>
        /// Handlers run synchronously on the connection's own thread, so a slow handler holds up
        /// only that connection.
        /// </summary>
        public event EventOnRoute OnRoute;
        void HandleTheRequest(Socket clientSocket)
        {
            // Only the first Receive, at most 10240 bytes, is parsed; anything sent after it, such
            // as the rest of a large body, is not read.
            byte[] b = new byte[10240];
            int numByte = clientSocket.Receive(b);
            string request = charEncoder.GetString(b, 0, numByte);
            // A request with no space makes Substring throw, and so does an empty read when the
            // client closes (numByte 0). The connection thread's catch then closes the socket.
            string requestMethod = request.Substring(0, request.IndexOf(" "));
            int start = request.IndexOf(requestMethod) + requestMethod.Length + 1;
            // The URL runs from after the method to the space before the first "HTTP" after it.
            // For "GET /a?b=1 HTTP/1.1": start = 4, length = 10 - 4 = 6, giving "/a?b=1".
            int length = request.IndexOf(" HTTP", start) - start;

            string url = request.Substring(start, length);
            Log.Information(requestMethod + " " + url);
            try
            {
                OnRoute?.Invoke(this, clientSocket, new RouteEventArgs()
                {
                    requestParams = RequestParams.Parse(url)
                });
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
                // An exception thrown from a handler produces a 500 whose JSON message is that
                // exception's message.
                Send_InternalServerError(clientSocket, e.Message);
            }
        }

        /// <summary>
        /// Each error helper sends an indented JSON body of code and message with the matching
        /// status line. For example, Send_NotFound(s) sends code 404 with message "Not Found".
        /// </summary>
        public void Send_BadRequest(Socket clientSocket, string text = "Bad Request") => SendResponse(clientSocket, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { code = 400, message = text }, Formatting.Indented)), "400 Bad Request", "application/json; charset=utf-8");
        public void Send_Unauthorized(Socket clientSocket, string text = "Unauthorized") => SendResponse(clientSocket, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { code = 401, message = text }, Formatting.Indented)), "401 Unauthorized", "application/json; charset=utf-8");
        public void Send_Forbidden(Socket clientSocket, string text = "Forbidden") => SendResponse(clientSocket, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { code = 403, message = text }, Formatting.Indented)), "403 Forbidden", "application/json; charset=utf-8");
        public void Send_NotFound(Socket clientSocket, string text = "Not Found") => SendResponse(clientSocket, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { code = 404, message = text }, Formatting.Indented)), "404 Not Found", "application/json; charset=utf-8");
        public void Send_TooManyRequests(Socket clientSocket, string text = "Too Many Requests") => SendResponse(clientSocket, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { code = 429, message = text }, Formatting.Indented)), "429 Too Many Requests", "application/json; charset=utf-8");
        public void Send_InternalServerError(Socket clientSocket, string text = "Internal Server Error") => SendResponse(clientSocket, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { code = 500, message = text }, Formatting.Indented)), "500 Internal Server Error", "application/json; charset=utf-8");
        public void Send_NotImplemented(Socket clientSocket, string text = "Not Implemented") => SendResponse(clientSocket, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { code = 501, message = text }, Formatting.Indented)), "501 Not Implemented", "application/json; charset=utf-8");
        public void Send_BadGateway(Socket clientSocket, string text = "Bad Gateway") => SendResponse(clientSocket, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { code = 502, message = text }, Formatting.Indented)), "502 Bad Gateway", "application/json; charset=utf-8");

        /// <summary>
        /// Wraps the object under "content" next to code 200 and "OK". The body is always
        /// serialized as JSON, even if contentType names another type.
        /// </summary>
        public void Send_Ok(Socket clientSocket, object content, string contentType = "application/json; charset=utf-8") => SendResponse(clientSocket, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { code = 200, message = "OK", content = content }, Formatting.Indented)), "200 OK", contentType);
        /// <summary>
        /// Sends the given bytes as they are, with no JSON wrapper.
        /// </summary>
        public void SendOkResponse(Socket clientSocket, byte[] bContent, string contentType)
            => SendResponse(clientSocket, bContent, "200 OK", contentType);
        public void SendResponse(Socket clientSocket, string strContent, string responseCode, string contentType)
        {
            byte[] bContent = charEncoder.GetBytes(strContent);
            SendResponse(clientSocket, bContent, responseCode, contentType);
        }
        /// <summary>
        /// Every response closes the connection after sending, so each socket serves exactly one
        /// request. Send errors are swallowed because the client may already have disconnected;
        /// the socket is closed either way.
        /// </summary>
        public void SendResponse(Socket clientSocket, byte[] bContent, string responseCode, string contentType = "application/json; charset=utf-8")
        {
            try
            {
                // Content-Length counts bytes, not characters: a body of "é" encoded as UTF-8
                // gives 2. The blank line produced by the final "\r\n\r\n" ends the headers.
                byte[] bHeader = charEncoder.GetBytes(
                            "HTTP/1.1 " + responseCode + "\r\n"
                            + "Server: Plugin\r\n"
                            + "Content-Length: " + bContent.Length.ToString() + "\r\n"
                            + "Connection: close\r\n"
                            + "Connection: close\r\n"
                            + "Content-Type: " + contentType + "\r\n\r\n");

                clientSocket.Send(bHeader);
                clientSocket.Send(bContent);
                clientSocket.Close();
            }
            catch
            {
                clientSocket.Close();
            }
        }
    }
}
