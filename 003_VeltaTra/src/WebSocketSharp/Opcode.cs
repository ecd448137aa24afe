/*
 * Opcodes of a WebSocket frame header. Values 0x8 and above are control frames.
 */
namespace WebSocketSharp
{
  internal enum Opcode : byte
  {
    Cont = 0x0,
    Text = 0x1,
    Binary = 0x2,
    Close = 0x8,
    Ping = 0x9,
    Pong = 0xa
  }
}
