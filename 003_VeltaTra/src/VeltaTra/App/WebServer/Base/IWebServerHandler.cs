/*
 * Contract for controlling a web server engine's lifecycle on an address and port.
 */
using System.Net;

namespace VeltaTra.App.WebServer.Base
{
    public interface IWebServerHandler
    {

        WebServerEngine WebServer { get; set; }
        IPAddress LastAddress { get; set; }
        int LastPort { get; set; }

        /// <summary>
        /// The port defaults to 9002 when omitted.
        /// </summary>
        void Start(IPAddress address, int port = 9002);
        void Stop();
        void Restart(IPAddress address = null, int? port = null);
    }
}
