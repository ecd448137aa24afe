/*
 * Signature for route handlers, given the server, the client socket and route arguments.
 */
using System.Net.Sockets;

namespace VeltaTra.App.WebServer.OldEngine
{
    public delegate void EventOnRoute
    (
        WebServer webServer,
        Socket clientSocket,
        RouteEventArgs args
    );
}
