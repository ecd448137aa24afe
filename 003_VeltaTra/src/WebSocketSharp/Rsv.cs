namespace WebSocketSharp
{
  /// <summary>
  /// Indicates whether each extension defined the RSV1, RSV2 and RSV3 bits of the WebSocket frame header is set to 1, or not.
  /// </summary>
  internal enum Rsv : byte
  {
    /// <summary>
    /// Equal to 0, indicates that the RSV bit is not set to 1.
    /// </summary>
    Off = 0x0,

    /// <summary>
    /// Equal to 1, indicates that the RSV bit is set to 1.
    /// </summary>
    On = 0x1
  }
}
