/*
 * HTTP authentication schemes. Each nonzero value is a single distinct bit.
 */
namespace WebSocketSharp.Net
{
  public enum AuthenticationSchemes
  {
    None = 0,
    Digest = 1,
    Basic = 8,
    Anonymous = 0x8000
  }
}
