/*
 * Value of the FIN bit in a WebSocket frame header. Final marks the last fragment of a message.
 */
namespace WebSocketSharp
{
  internal enum Fin : byte
  {
    More = 0x0,
    Final = 0x1
  }
}
