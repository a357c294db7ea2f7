// Stand-in for LitJson: JsonMapper and JsonData over Newtonsoft.Json's JToken.
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LitJson
{
    /// <summary>A parsed JSON value; objects are read by key and values converted by cast.</summary>
    public class JsonData
    {
        private readonly JToken m_token;

        internal JsonData(JToken token)
        {
            m_token = token ?? JValue.CreateNull();
        }

        /// <summary>The member of an object; throws as LitJson does when the key is missing.</summary>
        public JsonData this[string prop]
        {
            get
            {
                JObject obj = m_token as JObject;
                if (obj == null)
                {
                    throw new InvalidOperationException("Instance of JsonData is not a dictionary");
                }
                JToken value;
                if (!obj.TryGetValue(prop, out value))
                {
                    throw new System.Collections.Generic.KeyNotFoundException(prop);
                }
                return new JsonData(value);
            }
        }

        public static explicit operator bool(JsonData data) { return data.m_token.Value<bool>(); }
        public static explicit operator int(JsonData data) { return data.m_token.Value<int>(); }
        public static explicit operator string(JsonData data) { return data.m_token.Type == JTokenType.Null ? null : data.m_token.Value<string>(); }

        public override string ToString()
        {
            return m_token.Type == JTokenType.String ? m_token.Value<string>() : m_token.ToString(Formatting.None);
        }
    }

    public static class JsonMapper
    {
        public static JsonData ToObject(string json)
        {
            return new JsonData(JToken.Parse(json));
        }
    }
}
