using Newtonsoft.Json;

namespace VeltaTra.App.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Returns null for null JSON; malformed JSON throws from Json.NET.
        /// </summary>
        public static T GetObjectFromJson<T>(this string source) 
            where T : class
        {
            return JsonConvert.DeserializeObject<T>(source);
        } 
    }
}
