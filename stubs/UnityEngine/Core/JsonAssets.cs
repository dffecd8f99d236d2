// Stand-in for the Unity engine: builds prefabs and data assets from JSON files (see Resources.cs for the format).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    internal static class JsonAssets
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();

        private sealed class Context
        {
            internal AssetStore Store;
            internal GameObject Root;
        }

        private static JsonDocument Parse(byte[] data)
        {
            var options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
            int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
            return JsonDocument.Parse(new ReadOnlyMemory<byte>(data, skip, data.Length - skip), options);
        }

        /// <summary>A data asset: the requested type (or "$type") filled from the JSON object's members.</summary>
        internal static Object ReadAsset(byte[] data, Type type, AssetStore store)
        {
            using (JsonDocument doc = Parse(data))
            {
                JsonElement root = doc.RootElement;
                if ((type.IsAbstract || type == typeof(Object)) && root.TryGetProperty("$type", out JsonElement typeName))
                {
                    type = FindType(typeName.GetString()) ?? type;
                }
                if (type.IsAbstract || type == typeof(Object))
                {
                    Debug.LogWarning("The asset gives no concrete \"$type\" and none was asked for.");
                    return null;
                }
                Object obj = typeof(ScriptableObject).IsAssignableFrom(type)
                    ? ScriptableObject.Create(type)
                    : (Object)Construct(type);
                if (obj == null)
                {
                    return null;
                }
                Fill(obj, root, new Context { Store = store });
                if (obj is ScriptableObject)
                {
                    ScriptMessages.Send(obj, "OnEnable");
                }
                return obj;
            }
        }

        // An engine object such as a Material or a RenderTexture is built through a constructor (the shortest one
        // taking default arguments when it has no parameterless one), so its own fields are set up before filling.
        private static object Construct(Type type)
        {
            if (type.GetConstructor(Members & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) == null)
            {
                ConstructorInfo[] ctors = type.GetConstructors();
                Array.Sort(ctors, (a, b) => a.GetParameters().Length.CompareTo(b.GetParameters().Length));
                foreach (ConstructorInfo ctor in ctors)
                {
                    ParameterInfo[] parameters = ctor.GetParameters();
                    var args = new object[parameters.Length];
                    for (int i = 0; i < args.Length; i++)
                    {
                        Type p = parameters[i].ParameterType;
                        args[i] = p.IsValueType ? Activator.CreateInstance(p) : null;
                    }
                    try
                    {
                        return ctor.Invoke(args);
                    }
                    catch (TargetInvocationException)
                    {
                    }
                }
            }
            return Cloner.CreateBlank(type);
        }

        /// <summary>A prefab template: out of the scene, its scripts get no messages until it is instantiated.</summary>
        internal static GameObject BuildPrefab(byte[] data, AssetStore store)
        {
            using (JsonDocument doc = Parse(data))
            {
                var fills = new List<KeyValuePair<object, JsonElement>>();
                GameObject root = BuildNode(doc.RootElement, null, fills);
                var context = new Context { Store = store, Root = root };
                foreach (KeyValuePair<object, JsonElement> fill in fills)
                {
                    Fill(fill.Key, fill.Value, context);
                }
                return root;
            }
        }

        private static GameObject BuildNode(JsonElement node, Transform parent, List<KeyValuePair<object, JsonElement>> fills)
        {
            var go = new GameObject(node.TryGetProperty("name", out JsonElement n) ? n.GetString() : "GameObject", true);
            if (parent != null)
            {
                go.transform.m_Parent = parent;
                parent.m_Children.Add(go.transform);
            }
            if (node.TryGetProperty("active", out JsonElement active))
            {
                go.m_ActiveSelf = active.GetBoolean();
            }
            if (node.TryGetProperty("tag", out JsonElement tag))
            {
                go.tag = tag.GetString();
            }
            if (node.TryGetProperty("layer", out JsonElement layer))
            {
                go.layer = layer.GetInt32();
            }
            var context = new Context();
            if (node.TryGetProperty("position", out JsonElement position))
            {
                go.transform.localPosition = (Vector3)Convert(position, typeof(Vector3), context);
            }
            if (node.TryGetProperty("rotation", out JsonElement rotation))
            {
                go.transform.localRotation = (Quaternion)Convert(rotation, typeof(Quaternion), context);
            }
            if (node.TryGetProperty("scale", out JsonElement scale))
            {
                go.transform.localScale = (Vector3)Convert(scale, typeof(Vector3), context);
            }
            if (node.TryGetProperty("components", out JsonElement components))
            {
                foreach (JsonElement entry in components.EnumerateArray())
                {
                    string typeName = entry.GetProperty("type").GetString();
                    Type type = FindType(typeName);
                    Component c = type == null ? null
                        : typeof(Transform).IsAssignableFrom(type) ? go.transform
                        : typeof(Component).IsAssignableFrom(type) ? go.CreateComponent(type) : null;
                    if (c == null)
                    {
                        Debug.LogWarning("Prefab '" + go.name + "': unknown component type '" + typeName + "'.");
                        continue;
                    }
                    if (c is MonoBehaviour)
                    {
                        SerializedDefaults(c, 0);
                    }
                    if (entry.TryGetProperty("enabled", out JsonElement enabled) && c is Behaviour)
                    {
                        ((Behaviour)c).m_Enabled = enabled.GetBoolean();
                    }
                    if (entry.TryGetProperty("fields", out JsonElement fields))
                    {
                        fills.Add(new KeyValuePair<object, JsonElement>(c, fields));
                    }
                }
            }
            if (node.TryGetProperty("children", out JsonElement children))
            {
                foreach (JsonElement child in children.EnumerateArray())
                {
                    BuildNode(child, go.transform, fills);
                }
            }
            return go;
        }

        /// <summary>
        /// As Unity's serializer: a script's serialized fields are never null after loading
        /// (strings "", arrays and lists empty, [Serializable] classes built), up to its depth limit.
        /// </summary>
        private static void SerializedDefaults(object target, int depth)
        {
            for (Type t = target.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Members))
                {
                    if (!Cloner.IsSerialized(f) || f.GetValue(target) != null || typeof(Object).IsAssignableFrom(f.FieldType))
                    {
                        continue;
                    }
                    Type ft = f.FieldType;
                    if (ft == typeof(string))
                    {
                        f.SetValue(target, "");
                    }
                    else if (ft.IsArray)
                    {
                        f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
                    }
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        f.SetValue(target, Activator.CreateInstance(ft));
                    }
                    else if (ft.IsClass && depth < 7)
                    {
                        object value = Cloner.CreateBlank(ft);
                        SerializedDefaults(value, depth + 1);
                        f.SetValue(target, value);
                    }
                }
            }
        }

        /// <summary>A type by full name from any loaded assembly; a bare name is tried in UnityEngine.</summary>
        internal static Type FindType(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            if (s_Types.TryGetValue(name, out Type found) && found != null)
            {
                return found;
            }
            found = Type.GetType(name, false);
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                found = found ?? assembly.GetType(name, false) ?? assembly.GetType("UnityEngine." + name, false);
            }
            s_Types[name] = found;
            return found;
        }

        // Sets fields (any visibility) or else settable properties, by name.
        private static void Fill(object target, JsonElement members, Context context)
        {
            if (members.ValueKind != JsonValueKind.Object)
            {
                return;
            }
            foreach (JsonProperty p in members.EnumerateObject())
            {
                if (p.Name.StartsWith("$", StringComparison.Ordinal))
                {
                    continue;
                }
                MemberInfo member = FindMember(target.GetType(), p.Name);
                try
                {
                    if (member is FieldInfo)
                    {
                        var field = (FieldInfo)member;
                        field.SetValue(target, Convert(p.Value, field.FieldType, context));
                    }
                    else if (member is PropertyInfo)
                    {
                        var property = (PropertyInfo)member;
                        property.SetValue(target, Convert(p.Value, property.PropertyType, context));
                    }
                    else
                    {
                        Debug.LogWarning(target.GetType().Name + " has no field '" + p.Name + "'.");
                    }
                }
                catch (Exception e)
                {
                    Debug.LogWarning(target.GetType().Name + "." + p.Name + ": " + (e.InnerException ?? e).Message);
                }
            }
        }

        private static MemberInfo FindMember(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                FieldInfo field = t.GetField(name, Members);
                if (field != null && !field.IsLiteral)
                {
                    return field;
                }
                PropertyInfo property = t.GetProperty(name, Members);
                if (property != null && property.GetSetMethod(true) != null && property.GetIndexParameters().Length == 0)
                {
                    return property;
                }
            }
            return null;
        }

        private static object Convert(JsonElement v, Type t, Context context)
        {
            Type underlying = Nullable.GetUnderlyingType(t);
            if (v.ValueKind == JsonValueKind.Null)
            {
                return t.IsValueType && underlying == null ? Activator.CreateInstance(t) : null;
            }
            t = underlying ?? t;
            if (t == typeof(string))
            {
                return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
            }
            if (t.IsEnum)
            {
                return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString(), true) : Enum.ToObject(t, v.GetInt64());
            }
            if (t == typeof(bool))
            {
                return v.ValueKind == JsonValueKind.String ? bool.Parse(v.GetString()) : v.GetBoolean();
            }
            if (t == typeof(char))
            {
                return v.GetString()[0];
            }
            if (t.IsPrimitive || t == typeof(decimal))
            {
                double d = v.ValueKind == JsonValueKind.String ? double.Parse(v.GetString(), CultureInfo.InvariantCulture) : v.GetDouble();
                return System.Convert.ChangeType(d, t, CultureInfo.InvariantCulture);
            }
            if (typeof(Object).IsAssignableFrom(t))
            {
                return v.ValueKind == JsonValueKind.String ? Reference(v.GetString(), t, context) : null;
            }
            if (t.IsArray)
            {
                Type element = t.GetElementType();
                var items = new List<object>();
                foreach (JsonElement item in v.EnumerateArray())
                {
                    items.Add(Convert(item, element, context));
                }
                Array array = Array.CreateInstance(element, items.Count);
                for (int i = 0; i < items.Count; i++)
                {
                    array.SetValue(items[i], i);
                }
                return array;
            }
            if (t.IsGenericType && typeof(IList).IsAssignableFrom(t))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (JsonElement item in v.EnumerateArray())
                {
                    list.Add(Convert(item, t.GetGenericArguments()[0], context));
                }
                return list;
            }
            if (v.ValueKind == JsonValueKind.Array || v.ValueKind == JsonValueKind.String)
            {
                return FromNumbers(v, t);
            }
            if (t == typeof(object))
            {
                return v.ValueKind == JsonValueKind.Number ? (object)v.GetDouble() : v.ValueKind == JsonValueKind.True;
            }
            object instance = Cloner.CreateBlank(t);
            Fill(instance, v, context);
            return instance;
        }

        // [x, y, z] for vectors, [r, g, b(, a)] or "#RRGGBB(AA)" for colors, [x, y, w, h] for rects; a quaternion takes
        // [x, y, z, w] or three Euler angles.
        private static object FromNumbers(JsonElement v, Type t)
        {
            var numbers = new List<double>();
            if (v.ValueKind == JsonValueKind.String)
            {
                string hex = v.GetString().TrimStart('#');
                for (int i = 0; i + 1 < hex.Length; i += 2)
                {
                    numbers.Add(int.Parse(hex.Substring(i, 2), NumberStyles.HexNumber) / 255.0);
                }
            }
            else
            {
                foreach (JsonElement item in v.EnumerateArray())
                {
                    numbers.Add(item.GetDouble());
                }
            }
            if (numbers.Count == 3)
            {
                MethodInfo euler = t.GetMethod("Euler", new[] { typeof(float), typeof(float), typeof(float) });
                if (euler != null && euler.IsStatic)
                {
                    return euler.Invoke(null, new object[] { (float)numbers[0], (float)numbers[1], (float)numbers[2] });
                }
            }
            foreach (ConstructorInfo ctor in t.GetConstructors())
            {
                ParameterInfo[] parameters = ctor.GetParameters();
                if (parameters.Length != numbers.Count || !Array.TrueForAll(parameters, p => p.ParameterType.IsPrimitive))
                {
                    continue;
                }
                var args = new object[numbers.Count];
                for (int i = 0; i < args.Length; i++)
                {
                    args[i] = System.Convert.ChangeType(numbers[i], parameters[i].ParameterType, CultureInfo.InvariantCulture);
                }
                return ctor.Invoke(args);
            }
            throw new FormatException("cannot read " + v.GetRawText() + " as " + t.Name);
        }

        // "#path" names an object inside the prefab being built ("#" its root); other strings are asset paths.
        private static Object Reference(string path, Type t, Context context)
        {
            if (path.StartsWith("#", StringComparison.Ordinal) && context.Root != null)
            {
                Transform found = path.Length == 1 ? context.Root.transform : context.Root.transform.Find(path.Substring(1));
                if (found == null)
                {
                    return null;
                }
                return t.IsAssignableFrom(typeof(GameObject)) ? found.gameObject : (Object)found.gameObject.GetComponent(t);
            }
            Object asset = context.Store != null ? context.Store.Load(path, t) : null;
            return asset ?? Resources.Load(path, t);
        }
    }
}
