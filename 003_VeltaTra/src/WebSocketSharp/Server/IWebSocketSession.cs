/*
 * Read-only view of one WebSocket session: its state, handshake context, id, subprotocol and start
 * time.
 */
using System;
using WebSocketSharp.Net.WebSockets;

namespace WebSocketSharp.Server
{
  public interface IWebSocketSession
  {
    WebSocketState ConnectionState { get; }
    WebSocketContext Context { get; }
    string ID { get; }
    string Protocol { get; }
    DateTime StartTime { get; }
  }
}
