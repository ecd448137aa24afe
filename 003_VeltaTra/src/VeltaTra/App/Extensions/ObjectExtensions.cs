/*
 * Serializes any object to a string, as JSON with Newtonsoft.Json or as XML with XmlSerializer.
 * StringExtensions reads these strings back.
 */
using System.IO;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace VeltaTra.App.Extensions
{
    public static class ObjectExtensions
    {
        public static string ToJson(this object source, Formatting formatting = Formatting.Indented)
        {
            // Reference loops are skipped instead of raising an error, so graphs with back
            // references still serialize. Null members are written out explicitly.
            var jsonSerializerSettings = new JsonSerializerSettings
            {
                Formatting = formatting,
                NullValueHandling = NullValueHandling.Include,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                PreserveReferencesHandling = PreserveReferencesHandling.None,
                ObjectCreationHandling = ObjectCreationHandling.Replace
            };
            // A null source gives an empty string, not the JSON text null.
            if(source != null)
            {
                return JsonConvert.SerializeObject(source, jsonSerializerSettings);
            }
            return string.Empty;
        } 

        /// <summary>
        /// Serializes the object's public properties with XmlSerializer.
        /// </summary>
        public static string ToXml(this object source)
        {
            using (var writer = new StringWriter())
            {
                // Uses the runtime type rather than the static one. A null source fails at GetType
                // with NullReferenceException.
                new XmlSerializer(source.GetType()).Serialize(writer, source);
                return writer.ToString();
            }
        }
    }
}
