/*
 * Small helpers used elsewhere: a ranged random double, a reflection lookup for a wrapped object,
 * and JObject edits that return the same JObject so calls can be chained.
 */
using System;

namespace App6
{
    public static class RandomExtensions
    {
        /// <summary>
        /// Scales the [0, 1) sample into [minValue, maxValue), e.g. a sample of 0.5 with 2 and 5
        /// gives 0.5 * 3 + 2 = 3.5.
        /// </summary>
        public static double NextDouble(this Random random, double minValue, double maxValue)
        {
            return random.NextDouble() * (maxValue - minValue) + minValue;
        }
    }

    public static class ObjectTypeHelper
    {
        public static T Cast<T>(this Java.Lang.Object obj) where T : class
        {
            // Reads a public property named "Obj" by reflection; null comes back when the type has
            // no such property or its value is not a T.
            var propInfo = obj.GetType().GetProperty("Obj");
            return propInfo == null ? null : propInfo.GetValue(obj, null) as T;
        }
    }

    public static class JsonExtensions
    {
        public static Newtonsoft.Json.Linq.JObject RemoveIfNull(this Newtonsoft.Json.Linq.JObject jobject, string propName)
        {
            // Only drops a property whose value is a JSON null; other values are left in place.
            if (jobject[propName].Type == Newtonsoft.Json.Linq.JTokenType.Null) jobject.Remove(propName);

            return jobject;
        }

        public static Newtonsoft.Json.Linq.JObject Remove(this Newtonsoft.Json.Linq.JObject jobject, string propName)
        {
            if (jobject.ContainsKey(propName)) jobject.Remove(propName);

            return jobject;
        }

        public static Newtonsoft.Json.Linq.JObject AddProperty(this Newtonsoft.Json.Linq.JObject jobject, string propName, Newtonsoft.Json.Linq.JToken value)
        {
            // An existing property keeps its value; the new value is added only when the name is
            // absent.
            if (!jobject.ContainsKey(propName)) jobject.Add(propName, value);

            return jobject;
        }
    }
}
