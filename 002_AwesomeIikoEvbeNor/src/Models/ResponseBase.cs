/*
 * Fields every reply shares: the errors list and the success flag, read from JSON.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace Awesome.Iiko.EvbeNor.Models
{
    public class ResponseBase
    {
        [JsonProperty("errors")]
        public ReadOnlyCollection<string> Errors { get; set; }

        [JsonProperty("success")]
        public bool IsSuccess { get; set; }
    }
}
