/*
 * Shared reply shape: a success flag and a read-only list of error messages, both read from JSON.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace QuaneFen.Models
{
    public class ResponseBase
    {
        [JsonProperty("errors")]
        public ReadOnlyCollection<string> Errors { get; set; }

        [JsonProperty("success")]
        public bool IsSuccess { get; set; }
    }
}
