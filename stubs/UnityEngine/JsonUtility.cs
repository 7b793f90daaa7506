// Stand-in for Unity's JsonUtility, following Unity's field rules: public and [SerializeField]
// fields of [Serializable] types, lists and arrays, enums as numbers; no properties or
// dictionaries. System.Text.Json does the parsing and writing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj, bool prettyPrint = false) =>
            obj == null ? "" : Write(obj, obj.GetType()).ToJsonString(Options(prettyPrint));

        /// <summary>
        /// Unity's FromJson throws for types derived from UnityEngine.Object such as MonoBehaviour
        /// or ScriptableObject; this stub creates the instance and fills it.
        /// </summary>
        public static T FromJson<T>(string json)
        {
            object target = New(typeof(T));
            FromJsonOverwrite(json, target);
            return (T)target;
        }

        internal static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrWhiteSpace(json)) return;
            Overwrite(objectToOverwrite, JsonNode.Parse(json).AsObject());
        }

        // ---- which fields Unity serializes ----
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static readonly Type[] engineBases = { typeof(object), typeof(Object), typeof(ScriptableObject), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ValueType) };

        internal static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var cached)) return cached;
            var levels = new List<IEnumerable<FieldInfo>>();
            for (var t = type; t != null && !engineBases.Contains(t); t = t.BaseType)
                levels.Insert(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(Serialized));
            return fieldCache[type] = levels.SelectMany(l => l).ToArray();
        }

        internal static bool Serialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && SerializableType(f.FieldType);

        static bool SerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && SerializableType(t.GetElementType());
            if (IsList(t)) return SerializableType(t.GetGenericArguments()[0]);
            return SerializableClass(t);
        }

        internal static bool SerializableClass(Type t) =>
            (t.IsDefined(typeof(SerializableAttribute), false) || (t.IsValueType && t.Namespace == "UnityEngine")) && !t.IsAbstract && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System");

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        static object New(Type t) => t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
            ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

        static readonly JsonSerializerOptions compact = Make(false), pretty = Make(true);
        static JsonSerializerOptions Make(bool indent) => new JsonSerializerOptions
        {
            WriteIndented = indent,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
        };
        internal static JsonSerializerOptions Options(bool indent) => indent ? pretty : compact;

        // ---- writing ----
        static JsonNode Write(object v, Type t)
        {
            if (t == typeof(string)) return JsonValue.Create((string)v ?? "");
            if (t.IsEnum) return JsonValue.Create(Convert.ToInt64(v));
            if (v is bool b) return JsonValue.Create(b);
            if (v is float f) return JsonValue.Create(f);
            if (v is double d) return JsonValue.Create(d);
            if (t.IsPrimitive) return JsonValue.Create(Convert.ToInt64(v));
            if (typeof(Object).IsAssignableFrom(t)) return new JsonObject { ["instanceID"] = (v as Object)?.GetInstanceID() ?? 0 };
            if (t.IsArray || IsList(t))
            {
                var elem = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var arr = new JsonArray();
                if (v != null) foreach (var e in (IList)v) arr.Add(Write(e, elem));
                return arr;
            }
            var o = new JsonObject();
            v ??= New(t);
            // Fields come from the runtime type, so a subclass instance also writes its extra
            // fields, where Unity writes by the declared field type.
            foreach (var field in Fields(v.GetType())) o[field.Name] = Write(field.GetValue(v), field.FieldType);
            return o;
        }

        // ---- reading ----
        static void Overwrite(object target, JsonObject json)
        {
            foreach (var f in Fields(target.GetType()))
                if (json.TryGetPropertyValue(f.Name, out var node) && node != null)
                    f.SetValue(target, Read(node, f.FieldType, f.GetValue(target)));
        }

        static double Number(JsonNode n) =>
            n.GetValueKind() == JsonValueKind.String ? double.Parse(n.GetValue<string>(), CultureInfo.InvariantCulture) : n.GetValue<double>();

        static object Read(JsonNode n, Type t, object existing)
        {
            var kind = n.GetValueKind();
            if (t == typeof(string)) return kind == JsonValueKind.String ? n.GetValue<string>() : n.ToJsonString();
            if (t == typeof(bool)) return kind == JsonValueKind.True || (kind == JsonValueKind.Number && Number(n) != 0);
            if (t.IsEnum) return kind == JsonValueKind.String ? Enum.Parse(t, n.GetValue<string>(), true) : Enum.ToObject(t, (long)Number(n));
            if (t.IsPrimitive) return Convert.ChangeType(Number(n), t, CultureInfo.InvariantCulture);
            if (typeof(Object).IsAssignableFrom(t))
                return kind == JsonValueKind.String ? Resources.Load(n.GetValue<string>(), t) : existing;
            if (t.IsArray || IsList(t))
            {
                var elem = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var items = n.AsArray().Select(e => e == null ? null : Read(e, elem, null)).ToList();
                if (t.IsArray)
                {
                    var arr = Array.CreateInstance(elem, items.Count);
                    for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
                    return arr;
                }
                var list = (IList)Activator.CreateInstance(t);
                foreach (var item in items) list.Add(item);
                return list;
            }
            var target = existing ?? New(t);
            Overwrite(target, n.AsObject());
            return target;
        }
    }
}
