/*
 * Controls an OldEngine WebServer bound to an address and port (9002 by default) and keeps the
 * last pair used. Restart makes both arguments optional.
 */
using System.Net;

namespace VeltaTra.App.WebServer.OldEngine
{
    public interface IWebServerHandler
    {
        OldEngine.WebServer WebServer { get; set; }
        IPAddress LastAddress { get; set; }
        int LastPort { get; set; }
        void Start(IPAddress address, int port = 9002);
        void Stop();
        void Restart(IPAddress address = null, int? port = null);
    }
}
