/*
 * Reply type adding nothing to the shared errors list and success flag.
 */
namespace Awesome.Iiko.EvbeNor.Models
{
    public class HeartbeatResponse : ResponseBase { }
}
