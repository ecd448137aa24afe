/*
 * Signature for handlers of error events carrying ErrorEventArgs.
 */
namespace VeltaTra.App.WebServer.Base
{
    public delegate void EventOnError(object sender, ErrorEventArgs args);
}
