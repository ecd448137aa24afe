/*
 * Names the two byte orders, little-endian and big-endian.
 */
namespace WebSocketSharp
{
  public enum ByteOrder
  {
    Little = 0,
    Big = 1
  }
}
