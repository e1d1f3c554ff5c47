// Plain stand-in for Unity's JSON and saved preferences: JsonUtility with Unity's field rules on Newtonsoft.Json, PlayerPrefs in a JSON file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new FieldResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            DateParseHandling = DateParseHandling.None,
        });

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (IsList(obj.GetType())) return "{}";
            StringWriter text = new StringWriter(CultureInfo.InvariantCulture);
            serializer.Serialize(new JsonTextWriter(text) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 }, obj);
            return text.ToString();
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (IsList(type)) throw new ArgumentException("JSON must represent an object type.");
            return serializer.Deserialize(new StringReader(json), type);
        }

        static bool IsList(Type type) => type.IsArray || typeof(IList).IsAssignableFrom(type);

        // Unity's rules: the instance fields Engine.IsSerialized takes, no dictionaries.
        class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type type) => Fields(type).ToList<MemberInfo>();

            static IEnumerable<FieldInfo> Fields(Type type) => type == null || type == typeof(object) || type == typeof(Object) ? Enumerable.Empty<FieldInfo>() :
                Fields(type.BaseType).Concat(type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(f =>
                    Engine.IsSerialized(f) && !typeof(IDictionary).IsAssignableFrom(f.FieldType)));

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                property.ValueProvider = new NoNulls(property.ValueProvider, property.PropertyType);
                return property;
            }
        }

        // Unity writes no nulls: a null string is "", a null array or list is empty, a null serializable class is a new one.
        class NoNulls : IValueProvider
        {
            readonly IValueProvider inner;
            readonly Type type;
            public NoNulls(IValueProvider inner, Type type) { this.inner = inner; this.type = type; }
            public void SetValue(object target, object value) => inner.SetValue(target, value);
            public object GetValue(object target) => inner.GetValue(target) ?? (type == typeof(string) ? "" : type.IsArray ? Array.CreateInstance(type.GetElementType(), 0) :
                type.IsSubclassOf(typeof(Object)) || type.GetConstructor(Type.EmptyTypes) == null ? null : Activator.CreateInstance(type));
        }
    }

    public static class PlayerPrefs
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
        static Dictionary<string, string> values;
        static string loadedFrom;

        /// <summary>
        /// Preferences are saved as a JSON file under the data path, unlike Unity, which keeps them
        /// in a platform-specific store such as the registry.
        /// </summary>
        static string FilePath => Path.Combine(Application.dataPath, "PlayerPrefs.json");

        // Loaded on first use, and again whenever Application.dataPath has changed.
        static Dictionary<string, string> Values
        {
            get
            {
                if (loadedFrom != Application.dataPath)
                {
                    loadedFrom = Application.dataPath;
                    values = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath), settings) : new Dictionary<string, string>();
                }
                return values;
            }
        }

        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out string value) ? value : defaultValue;

        public static void SetString(string key, string value)
        {
            Values[key] = value;
            // Writes the file on every set, whereas Unity keeps changes in memory until Save is
            // called or the application quits.
            Save();
        }

        public static void Save()
        {
            string json = JsonConvert.SerializeObject(Values, Formatting.Indented);
            Directory.CreateDirectory(Application.dataPath);
            File.WriteAllText(FilePath, json);
        }
    }
}
