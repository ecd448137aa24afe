/*
 * Handler signatures for parsed WebSocket commands and for unrecognized raw command text.
 */
namespace VeltaTra.App.Handlers
{
    public delegate void WebSocketEventCommand(object sender, WebSocketDataObject data);
    public delegate void WebSocketEventUnknownCommand(object sender, string data);
}
