/*
 * Tracks the last line terminator seen, CR or LF, while reading a line.
 */
namespace WebSocketSharp.Net
{
  internal enum LineState
  {
    None,
    Cr,
    Lf
  }
}
