// Replaces fastJSON.JSON of the public fastJSON library (not served): JSON text to objects and back, handed on
// to Newtonsoft.Json. As fastJSON did, an object carrying "$type" (full type name, with or without assembly)
// becomes an object of that class (the server's jData answers), ToObject<T>/ToObject(json, type) fill the given
// class, and an object without type hint becomes Dictionary<string, object> (lists List<object>, numbers
// long/double, strings stay strings), which is also what Parse gives. ToJSON writes plain JSON (enums as names).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace fastJSON
{
    public class JSON
    {
        public static readonly JSON Instance = new JSON();

        private const string TypeKey = "$type";

        private readonly JsonSerializerSettings readSettings;

        private JSON()
        {
            readSettings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Objects,
                MetadataPropertyHandling = MetadataPropertyHandling.ReadAhead,
                SerializationBinder = new TypeHintBinder(),
                DateParseHandling = DateParseHandling.None,
                FloatParseHandling = FloatParseHandling.Double,
                MissingMemberHandling = MissingMemberHandling.Ignore,
                NullValueHandling = NullValueHandling.Ignore,
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                Converters = { new StringEnumConverter(), new UntypedObjectConverter() },
            };
        }

        #region reading

        /// <summary>The object the JSON describes: a typed object when it carries "$type", else fastJSON's Parse shapes.</summary>
        public object ToObject(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                return null;
            return JsonConvert.DeserializeObject<object>(json, readSettings);
        }

        public T ToObject<T>(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                return default(T);
            return JsonConvert.DeserializeObject<T>(json, readSettings);
        }

        public object ToObject(string json, Type type)
        {
            if (string.IsNullOrWhiteSpace(json))
                return null;
            return JsonConvert.DeserializeObject(json, type ?? typeof(object), readSettings);
        }

        /// <summary>
        /// The JSON as plain values: Dictionary&lt;string, object&gt; for objects, List&lt;object&gt; for arrays, string, long,
        /// double, bool or null; type hints are kept as ordinary "$type" entries.
        /// </summary>
        public object Parse(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                return null;
            using (var reader = new JsonTextReader(new System.IO.StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
            {
                return ToPlain(JToken.ReadFrom(reader), null);
            }
        }

        /// <summary>
        /// Plain values of the token; with a serializer, objects with a type hint become typed objects.
        /// </summary>
        internal static object ToPlain(JToken token, JsonSerializer serializer)
        {
            if (token == null)
                return null;
            switch (token.Type)
            {
                case JTokenType.Object:
                    var obj = (JObject)token;
                    if (serializer != null)
                    {
                        var hint = obj[TypeKey] as JValue;
                        Type type = hint != null && hint.Type == JTokenType.String ? TypeHintBinder.Resolve((string)hint.Value) : null;
                        if (type != null)
                            return obj.ToObject(type, serializer);
                    }
                    var dict = new Dictionary<string, object>();
                    foreach (var p in obj.Properties())
                        dict[p.Name] = ToPlain(p.Value, serializer);
                    return dict;
                case JTokenType.Array:
                    return token.Select(t => ToPlain(t, serializer)).ToList();
                case JTokenType.Integer:
                    var v = ((JValue)token).Value;
                    if (v is System.Numerics.BigInteger)
                        return (double)(System.Numerics.BigInteger)v;
                    return Convert.ToInt64(v);
                case JTokenType.Float:
                    return Convert.ToDouble(((JValue)token).Value);
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                case JTokenType.Boolean:
                    return (bool)((JValue)token).Value;
                case JTokenType.Date:
                    return ((JValue)token).Value;
                default:
                    var value = token as JValue;
                    return value != null && value.Value != null ? value.Value.ToString() : token.ToString();
            }
        }

        #endregion

        #region writing

        public string ToJSON(object obj)
        {
            return ToJSON(obj, false, true, true, true, false);
        }

        public string ToJSON(object obj, bool enableSerializerExtensions)
        {
            return ToJSON(obj, enableSerializerExtensions, true, true, true, false);
        }

        public string ToJSON(object obj, bool enableSerializerExtensions, bool enableFastGuid, bool enableOptimizedDatasetSchema, bool serializeNullValues)
        {
            return ToJSON(obj, enableSerializerExtensions, enableFastGuid, enableOptimizedDatasetSchema, serializeNullValues, false);
        }

        /// <summary>
        /// JSON text of the object. enableSerializerExtensions writes "$type" hints; serializeNullValues writes
        /// members that are null; indent lays the text out on lines. (Guids and data sets are written in the
        /// usual form whatever enableFastGuid / enableOptimizedDatasetSchema say.)
        /// </summary>
        public string ToJSON(object obj, bool enableSerializerExtensions, bool enableFastGuid, bool enableOptimizedDatasetSchema, bool serializeNullValues, bool indent)
        {
            var settings = new JsonSerializerSettings
            {
                TypeNameHandling = enableSerializerExtensions ? TypeNameHandling.Objects : TypeNameHandling.None,
                SerializationBinder = new TypeHintBinder(),
                NullValueHandling = serializeNullValues ? NullValueHandling.Include : NullValueHandling.Ignore,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                DateFormatString = "yyyy-MM-ddTHH:mm:ssZ",
                DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                Formatting = indent ? Formatting.Indented : Formatting.None,
                Converters = { new StringEnumConverter() },
            };
            return JsonConvert.SerializeObject(obj, settings);
        }

        #endregion

        /// <summary>Resolves "$type" values with or without assembly; writes them without assembly.</summary>
        private class TypeHintBinder : ISerializationBinder
        {
            private static readonly Dictionary<string, Type> cache = new Dictionary<string, Type>();

            public Type BindToType(string assemblyName, string typeName)
            {
                string full = string.IsNullOrEmpty(assemblyName) ? typeName : typeName + ", " + assemblyName;
                Type type = Resolve(full);
                if (type == null)
                    throw new JsonSerializationException("Unknown type in JSON type hint: " + full);
                return type;
            }

            public void BindToName(Type serializedType, out string assemblyName, out string typeName)
            {
                assemblyName = null;
                typeName = serializedType.FullName;
            }

            internal static Type Resolve(string hint)
            {
                if (string.IsNullOrEmpty(hint))
                    return null;
                lock (cache)
                {
                    Type cached;
                    if (cache.TryGetValue(hint, out cached))
                        return cached;
                }
                Type type = null;
                try
                {
                    type = Type.GetType(hint, false);
                }
                catch (Exception) { }
                if (type == null)
                {
                    // without (or with a different) assembly: search the loaded assemblies by full name
                    string fullName = hint;
                    int comma = FirstTopLevelComma(hint);
                    if (comma > 0)
                        fullName = hint.Substring(0, comma).Trim();
                    foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        try
                        {
                            type = asm.GetType(fullName, false);
                        }
                        catch (Exception) { }
                        if (type != null)
                            break;
                    }
                }
                if (type != null)
                    lock (cache)
                        cache[hint] = type;
                return type;
            }

            private static int FirstTopLevelComma(string s)
            {
                int depth = 0;
                for (int i = 0; i < s.Length; i++)
                {
                    if (s[i] == '[') depth++;
                    else if (s[i] == ']') depth--;
                    else if (s[i] == ',' && depth == 0) return i;
                }
                return -1;
            }
        }

        /// <summary>Members (and roots) of type object: typed by "$type", else fastJSON's plain shapes.</summary>
        private class UntypedObjectConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(object);
            }

            public override bool CanWrite
            {
                get { return false; }
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                    return null;
                return ToPlain(JToken.Load(reader), serializer);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
    }
}
