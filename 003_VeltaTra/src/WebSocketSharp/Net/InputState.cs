/*
 * Tracks whether an HTTP request reader is on the request line or in the headers.
 */
namespace WebSocketSharp.Net
{
  internal enum InputState
  {
    RequestLine,
    Headers
  }
}
