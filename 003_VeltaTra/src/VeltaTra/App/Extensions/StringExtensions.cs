/*
 * Turns JSON or XML text back into objects of the type given as the type argument, reversing
 * ToJson and ToXml.
 */
using System.IO;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace VeltaTra.App.Extensions
{
    public static class StringExtensions
    {
        public static T GetObjectFromJson<T>(this string source) 
            where T : class
        {
            // The JSON text null deserializes to a null result.
            return JsonConvert.DeserializeObject<T>(source);
        } 

        /// <summary>
        /// Reads an object written by ToXml.
        /// </summary>
        public static T FromXml<T>(this string source)
        {
            using (var reader = new StringReader(source))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
