/*
 * Adds an HTTP status code with no JsonProperty attribute, settable only inside its assembly.
 */
using Newtonsoft.Json;
using System.Net;

namespace QuaneFen.Models
{
    public class SetOrderResponse: ResponseBase
    {
        public HttpStatusCode StatusCode { get; internal set; }
    }
}
