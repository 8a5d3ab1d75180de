using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace MyAdminApiLib.FastJSON {
    /// <summary>
    /// Writes requests as JSON.
    /// </summary>
    public static class JSONSerializer
    {
        /// <summary>
        /// type is the declared type of obj, null for its runtime type. Only property names are
        /// camel cased; dictionary keys stay as given.
        /// </summary>
        public static string ObjectToJSON(object obj, Type type, bool camelCaseNames, bool skipNullValues, IList<JsonConverter> converters)
        {
            var settings = new JsonSerializerSettings
            {
                NullValueHandling = skipNullValues ? NullValueHandling.Ignore : NullValueHandling.Include
            };

            if (camelCaseNames)
            {
                settings.ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() };
            }

            if (converters != null)
            {
                settings.Converters = converters;
            }

            return JsonConvert.SerializeObject(obj, type, settings);
        }
    }
}
