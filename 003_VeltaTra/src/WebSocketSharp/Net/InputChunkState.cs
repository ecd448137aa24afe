/*
 * Stages of reading a chunked HTTP body: chunk data, end of data, trailer and end.
 */
namespace WebSocketSharp.Net
{
  internal enum InputChunkState
  {
    None,
    Data,
    DataEnded,
    Trailer,
    End
  }
}
