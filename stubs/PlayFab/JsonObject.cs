// Stand-in for the PlayFab Unity SDK: PlayFab.Json.JsonObject, the object a CloudScript FunctionResult arrives as.
using System;
using System.Collections.Generic;

namespace PlayFab.Json
{
    // A JSON object: property name -> value (string, bool, long, double, JsonObject, List<object> or null).
    public class JsonObject : Dictionary<string, object>
    {
        public JsonObject()
            : base(StringComparer.Ordinal)
        {
        }
    }
}
