/*
 * Connection states of a WebSocket, in the order a connection passes through them.
 */
namespace WebSocketSharp
{
  public enum WebSocketState : ushort
  {
    Connecting = 0,
    Open = 1,
    Closing = 2,
    Closed = 3
  }
}
