/*
 * Thin Json.NET wrappers as extension methods: parse a string into T, or write any object as JSON
 * text.
 */
using Newtonsoft.Json;

namespace Plugin.App.Extensions
{
    public static class JsonExtensions
    {
        public static T JsonToObject<T>(this string json) => JsonConvert.DeserializeObject<T>(json);

        public static string StringToJson(this object value, Formatting formatting) =>
            JsonConvert.SerializeObject(value, formatting);
    }
}
