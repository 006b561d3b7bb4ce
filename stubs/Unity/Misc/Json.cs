// Stand-in of Unity (JsonUtility, Unity.Serialization.Json.JsonSerialization): not the real engine; only what src/ uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    // Unity's serialization rules for Newtonsoft.Json: instance fields that are public or [SerializeField],
    // not [NonSerialized], not readonly; no properties, delegates or UnityEngine.Object references.
    class UnityFieldsResolver : DefaultContractResolver
    {
        readonly bool allowDictionaries;

        public UnityFieldsResolver(bool allowDictionaries) { this.allowDictionaries = allowDictionaries; }

        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            var members = new List<MemberInfo>();
            var chain = new List<Type>();
            for (Type t = objectType; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
            foreach (Type t in chain)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    if (!IsSerializableType(f.FieldType)) continue;
                    members.Add(f);
                }
            }
            return members;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty p = base.CreateProperty(member, memberSerialization);
            p.Readable = true;
            p.Writable = true;
            return p;
        }

        bool IsSerializableType(Type t)
        {
            if (typeof(Delegate).IsAssignableFrom(t) || typeof(Object).IsAssignableFrom(t)) return false;
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && IsSerializableType(t.GetElementType());
            // Only the element type is checked, so a List of Lists or of arrays passes here;
            // Unity's serializer skips such nested containers.
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (typeof(IDictionary).IsAssignableFrom(t)) return allowDictionaries;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        internal static string Write(object obj, JsonSerializerSettings settings, bool pretty)
        {
            var sw = new StringWriter(System.Globalization.CultureInfo.InvariantCulture);
            using (var w = new JsonTextWriter(sw))
            {
                w.Formatting = pretty ? Formatting.Indented : Formatting.None;
                w.Indentation = 4;
                JsonSerializer.Create(settings).Serialize(w, obj);
            }
            return sw.ToString();
        }

        // Parse and mapping errors come out as ArgumentException, as Unity reports them.
        internal static T Read<T>(string json, JsonSerializerSettings settings)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(json, settings);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldsResolver(false),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        public static string ToJson(object obj, bool prettyPrint = false)
        {
            if (obj == null) return "";
            return UnityFieldsResolver.Write(obj, settings, prettyPrint);
        }

        public static T FromJson<T>(string json) => UnityFieldsResolver.Read<T>(json, settings);
    }
}

namespace Unity.Serialization.Json
{
    using UnityEngine;

    // Same field rules as JsonUtility, plus dictionaries and "$type" for fields holding a derived or abstract type.
    public static class JsonSerialization
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldsResolver(true),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            TypeNameHandling = TypeNameHandling.Auto,
        };

        public static string ToJson<T>(T value) => UnityFieldsResolver.Write(value, settings, true);

        public static T FromJson<T>(string json) => UnityFieldsResolver.Read<T>(json, settings);
    }
}
