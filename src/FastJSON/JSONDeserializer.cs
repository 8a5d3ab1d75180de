using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MyAdminApiLib.FastJSON {
    /// <summary>
    /// Reads reply bodies into plain tokens and converts tokens into the object model.
    /// </summary>
    public static class JSONDeserializer
    {
        /// <summary>
        /// Objects become Dictionary&lt;string, object&gt;, arrays List&lt;object&gt;, and values
        /// string, long, double, bool or null. Timestamps stay strings. A blank body gives null.
        /// </summary>
        public static object JSONToTokens(string json)
        {
            if (String.IsNullOrWhiteSpace(json))
            {
                return null;
            }

            try
            {
                var settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
                return ToTokens(JsonConvert.DeserializeObject<JToken>(json, settings));
            }
            catch (JsonException ex)
            {
                throw new JSONException(ex.Message, ex);
            }
        }

        private static object ToTokens(JToken token)
        {
            switch (token)
            {
                case JObject o:
                    return o.Properties().ToDictionary(p => p.Name, p => ToTokens(p.Value));
                case JArray a:
                    return a.Select(ToTokens).ToList();
                default:
                    return ((JValue)token).Value;
            }
        }

        /// <summary>
        /// Converts tokens into type, matching names whatever their case.
        /// </summary>
        public static object TokensToObject(object tokens, Type type, IList<JsonConverter> converters)
        {
            var serializer = new JsonSerializer();

            if (converters != null)
            {
                foreach (var converter in converters)
                {
                    serializer.Converters.Add(converter);
                }
            }

            try
            {
                return JToken.FromObject(tokens).ToObject(type, serializer);
            }
            catch (Exception ex) when (ex is JsonException || ex is ArgumentException || ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                throw new JSONException(ex.Message, ex);
            }
        }
    }
}
