// Stand-in for the Develope CMS framework: settings objects (configs, sites, pages, labels) kept as JSON under App_Data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.Encodings.Web;
using System.Text.Unicode;

namespace Develope.Config
{
    public abstract class Persistable
    {
        /// <summary>The key of this object within its file.</summary>
        [JsonIgnore]
        public abstract string PersistKey { get; }

        /// <summary>The file: named after the nearest framework class, so a shop subclass shares its base's file.</summary>
        [JsonIgnore]
        public string PersistFile
        {
            get
            {
                var t = GetType();
                while (!(t.Namespace ?? "").StartsWith("Develope")) t = t.BaseType;
                return Path.Combine(Develope.Environment.Current.CmsDataPhysicalPath, t.Name.ToLowerInvariant() + "s.json");
            }
        }

        public void Save() => Develope.Persistency.PersistableStore.Write(PersistFile, PersistKey, this);

        public void Delete() => Develope.Persistency.PersistableStore.Write(PersistFile, PersistKey, null);
    }
}

namespace Develope.Persistency
{
    public static class PersistableStore
    {
        internal static readonly JsonSerializerOptions Options = new()
        {
            WriteIndented = true,
            Encoder = JavaScriptEncoder.Create(UnicodeRanges.All),
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        };

        private static readonly Dictionary<string, JsonObject> cache = new();

        private static JsonObject load(string file)
        {
            if (!cache.TryGetValue(file, out var obj))
            {
                obj = File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file))!.AsObject() : new JsonObject();
                cache[file] = obj;
            }
            return obj;
        }

        public static object Read(string file, string key, Type type)
        {
            lock (cache)
            {
                var node = load(file)[key];
                return node?.Deserialize(type, Options);
            }
        }

        public static IEnumerable<T> ReadAll<T>(string file)
        {
            lock (cache)
            {
                var result = new List<T>();
                foreach (var item in load(file))
                    result.Add(item.Value.Deserialize<T>(Options));
                return result;
            }
        }

        public static void Write(string file, string key, object value)
        {
            lock (cache)
            {
                var obj = load(file);
                if (value == null) obj.Remove(key);
                else obj[key] = JsonSerializer.SerializeToNode(value, value.GetType(), Options);
                Directory.CreateDirectory(Path.GetDirectoryName(file)!);
                File.WriteAllText(file, obj.ToJsonString(Options));
            }
        }
    }
}

namespace Develope.Helpers
{
    public static class PersistableHelper
    {
        public static void Save(Develope.Config.Persistable obj) => obj.Save();
    }
}

/// <summary>In the global namespace, so every caller sees it whatever it imports.</summary>
public static class PersistableExtensions
{
    /// <summary>The stored version of the object with this key, or null when none is stored.</summary>
    public static T AsActual<T>(this T obj) where T : Develope.Config.Persistable
        => (T)global::Develope.Persistency.PersistableStore.Read(obj.PersistFile, obj.PersistKey, obj.GetType());

    /// <summary>The stored version, or this one stored now.</summary>
    public static T AsActualOrCreate<T>(this T obj) where T : Develope.Config.Persistable
    {
        var actual = obj.AsActual();
        if (actual != null) return actual;
        obj.Save();
        return obj;
    }
}
