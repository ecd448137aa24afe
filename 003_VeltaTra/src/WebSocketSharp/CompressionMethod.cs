/*
 * Per-message compression options for WebSocket frames, none or Deflate, stored in one byte.
 */
namespace WebSocketSharp
{
  public enum CompressionMethod : byte
  {
    None = 0x0,
    Deflate = 0x1
  }
}
