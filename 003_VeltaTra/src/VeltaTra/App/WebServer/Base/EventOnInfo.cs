/*
 * Signature for handlers of informational events carrying InfoEventArgs.
 */
namespace VeltaTra.App.WebServer.Base
{
    public delegate void EventOnInfo(object sender, InfoEventArgs args);
}
