// Stand-in for Oculus.Newtonsoft.Json (Oculus's copy of Json.NET): forwards to the NuGet Newtonsoft.Json and throws this namespace's JsonException.
using System;

namespace Oculus.Newtonsoft.Json
{
    public class JsonException : Exception
    {
        public JsonException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    public static class JsonConvert
    {
        public static string SerializeObject(object value)
        {
            try
            {
                return global::Newtonsoft.Json.JsonConvert.SerializeObject(value);
            }
            catch (global::Newtonsoft.Json.JsonException e)
            {
                // Every failure here becomes this base JsonException, whereas Json.NET throws
                // subtypes such as JsonReaderException or JsonSerializationException.
                throw new JsonException(e.Message, e);
            }
        }

        public static T DeserializeObject<T>(string value)
        {
            try
            {
                return global::Newtonsoft.Json.JsonConvert.DeserializeObject<T>(value);
            }
            catch (global::Newtonsoft.Json.JsonException e)
            {
                throw new JsonException(e.Message, e);
            }
        }
    }
}
