/*
 * Value of the MASK bit in a WebSocket frame header. On means the payload is masked.
 */
namespace WebSocketSharp
{
  internal enum Mask : byte
  {
    Off = 0x0,
    On = 0x1
  }
}
