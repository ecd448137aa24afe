/*
 * Lifecycle states of a server, from ready through running and shutting down to stopped.
 */
namespace WebSocketSharp.Server
{
  internal enum ServerState
  {
    Ready,
    Start,
    ShuttingDown,
    Stop
  }
}
