/*
 * Reply type adding an HTTP status code whose setter is internal to this assembly.
 */
using System.Net;

namespace Awesome.Iiko.EvbeNor.Models
{
    public class SetOrderResponse : ResponseBase
    {
        public HttpStatusCode StatusCode { get; internal set; }
        
    }
}
