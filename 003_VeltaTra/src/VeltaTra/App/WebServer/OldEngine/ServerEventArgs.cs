/*
 * Payload classes that carry a message, an exception with a message, or parsed request parameters.
 */
using System;

namespace VeltaTra.App.WebServer.OldEngine
{
    public class InfoEventArgs
    {
        public string message;
    }

    public class ErrorEventArgs
    {
        public Exception exception;
        public string message;
    }

    public class RouteEventArgs
    {
        public RequestParams requestParams;
    }
}
