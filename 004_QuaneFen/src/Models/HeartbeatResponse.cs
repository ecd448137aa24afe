/*
 * Adds nothing to ResponseBase, so only the errors list and success flag are read.
 */
using Newtonsoft.Json;

namespace QuaneFen.Models
{
    public class HeartbeatResponse: ResponseBase
    {
    }
}
