// Stand-in for the Develope shop framework: keeps each visitor's basket and order model as JSON files under App_Data/shop-state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Develope.Shop.Services
{
    public static class ShopStateStore
    {
        private static readonly object sync = new();
        private static readonly JsonSerializerOptions options = new()
        {
            WriteIndented = false,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        };

        private static string file(string visitorId, string key)
        {
            var safe = string.Concat((visitorId + "_" + key).Split(Path.GetInvalidFileNameChars())).Replace('~', '-').Replace(' ', '_');
            return Path.Combine(Develope.Environment.Current.CmsDataPhysicalPath, "shop-state", safe + ".json");
        }

        public static T Get<T>(string visitorId, string key) => (T)Get(visitorId, key, typeof(T));

        public static object Get(string visitorId, string key, Type type)
        {
            if (string.IsNullOrEmpty(visitorId)) return null;
            var f = file(visitorId, key);
            lock (sync)
            {
                if (!File.Exists(f)) return null;
                try { return JsonSerializer.Deserialize(File.ReadAllText(f), type, options); }
                catch (JsonException) { return null; }
            }
        }

        public static void Set(string visitorId, string key, object value)
        {
            if (string.IsNullOrEmpty(visitorId)) return;
            var f = file(visitorId, key);
            lock (sync)
            {
                if (value == null) { if (File.Exists(f)) File.Delete(f); return; }
                Directory.CreateDirectory(Path.GetDirectoryName(f)!);
                File.WriteAllText(f, JsonSerializer.Serialize(value, value.GetType(), options));
            }
        }
    }
}
