/*
 * Null-tolerant JsonObject lookups: a null object or missing key gives null or default(T), so
 * calls such as Get("paging").Get<object>("next") chain without checks.
 */
using Facebook;
using System;
using System.Collections.Generic;

namespace FeedBack
{
    public static class JsonExtensions
    {
        public static JsonObject Get(this JsonObject target, string key)
        {
            if (target == null || !target.Keys.Contains(key))
                return null;

            return target[key] as JsonObject;
        }

        public static T Get<T>(this JsonObject target, string key)
        {
            if (target == null || !target.Keys.Contains(key))
                return default(T);

            // The cast throws when the stored value isn't a T.
            return (T)target[key];
        }

        public static IEnumerable<JsonObject> GetArray(this JsonObject target, string key)
        {
            if (target == null || !target.Keys.Contains(key))
                return null;

            // A separate iterator makes the key check run now rather than at first enumeration;
            // non-object elements come out null.
            return SafeGetArray(target, key);
        }

        private static IEnumerable<JsonObject> SafeGetArray(this JsonObject target, string key)
        {
            foreach (var entry in target[key] as JsonArray)
                yield return entry as JsonObject;
        }
    }
}
