/*
 * Callback signatures for route handling, given the engine and the client socket, and for warning
 * notices.
 */
using AwesomeMarkets.App.Server.Base;
using RestSharp;
using System.Net.Sockets;

namespace VeltaTra.App.WebServer.Base
{
    public delegate void EventOnRoute(WebServerEngine webServer, Socket clientSocket, RouteEventArgs args);
    public delegate void EventOnWarning(object sender, InfoEventArgs args);
}
