// Stand-in for the Unity engine: Resources.Load reads Resources/<name>.json beside the program
// (a prefab, a data asset or a placeholder), and Instantiate clones objects with their serialized
// fields, as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    // A resource file holds one of:
    //   {"prefab": {"name", "active", "components": {"Type": {"field": value}}, "children": [...]}}
    //   {"asset": "Type", "fields": {"field": value}}
    //   {"font": "Name"}    {"texture": [width, height]}
    // A reference to an object is a path of names inside the same prefab ("" is the root), or else
    // the name of another resource; {"texture": [w, h]} makes a blank texture in place.
    public static class Resources
    {
        /// <summary>
        /// Builds Unity-like objects from JSON resources and copies them for Instantiate. Load
        /// caches the result for each path. Read turns a file into a texture, a font, a data asset
        /// or a prefab. A prefab is built in two passes: first the hierarchy and its components,
        /// then their fields, so a reference by path can point anywhere in the same prefab. Cloner
        /// mirrors a hierarchy while mapping each original object to its copy, then copies the
        /// serialized fields through that map.
        /// </summary>
        internal static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object { return Load(path) as T; }

        public static Object Load(string path)
        {
            if (cache.TryGetValue(path, out var found)) return found;
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
            if (!File.Exists(file)) return null;
            using (var doc = JsonDocument.Parse(File.ReadAllText(file)))
            {
                var asset = Read(doc.RootElement, null);
                asset._name = path;
                return cache[path] = asset;
            }
        }

        static Object Read(JsonElement e, Func<string, Object> refs)
        {
            if (e.TryGetProperty("texture", out var size))
                return new Texture2D(size[0].GetInt32(), size[1].GetInt32());
            if (e.TryGetProperty("font", out var font))
                return new Font { _name = font.GetString() };
            if (e.TryGetProperty("asset", out var type))
            {
                var o = (Object)Activator.CreateInstance(FindType(type.GetString()), true);
                if (e.TryGetProperty("fields", out var fields)) Fill(o, fields, Load);
                return o;
            }
            var prefab = e.GetProperty("prefab");
            var root = Build(prefab, null);
            Func<string, Object> resolve = path => Find(root, path) ?? Load(path);
            Wire(root, prefab, resolve);
            return root;
        }

        static GameObject Build(JsonElement e, Transform parent)
        {
            var go = new GameObject(e.GetProperty("name").GetString(), false);
            if (e.TryGetProperty("active", out var active)) go.SetActiveSilently(active.GetBoolean());
            go.transform._parent = parent;
            if (!(parent is null)) parent.children.Add(go.transform);
            if (e.TryGetProperty("components", out var comps))
                foreach (var c in comps.EnumerateObject()) go.AddComponentSilently(FindType(c.Name));
            if (e.TryGetProperty("children", out var children))
                foreach (var child in children.EnumerateArray()) Build(child, go.transform);
            return go;
        }

        static void Wire(GameObject go, JsonElement e, Func<string, Object> resolve)
        {
            if (e.TryGetProperty("components", out var comps))
                foreach (var c in comps.EnumerateObject())
                    Fill(go.GetComponent(FindType(c.Name)), c.Value, resolve);
            if (e.TryGetProperty("children", out var children))
            {
                int i = 0;
                foreach (var child in children.EnumerateArray()) Wire(go.transform.children[i++].gameObject, child, resolve);
            }
        }

        static GameObject Find(GameObject root, string path)
        {
            if (path == "") return root;
            var t = root.transform.FindChild(path);
            return t is null ? null : t.gameObject;
        }

        static void Fill(object target, JsonElement fields, Func<string, Object> resolve)
        {
            foreach (var f in fields.EnumerateObject())
            {
                var field = Cloner.Fields(target.GetType()).FirstOrDefault(x => x.Name == f.Name);
                if (field == null) throw new InvalidDataException("No field " + f.Name + " in " + target.GetType());
                field.SetValue(target, Value(field.FieldType, f.Value, resolve));
            }
        }

        static object Value(Type type, JsonElement v, Func<string, Object> resolve)
        {
            if (v.ValueKind == JsonValueKind.Null) return null;
            if (typeof(Object).IsAssignableFrom(type))
            {
                var o = v.ValueKind == JsonValueKind.String ? resolve(v.GetString()) : Read(v, resolve);
                if (o is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
                return o;
            }
            if (type.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(type, v.GetString()) : Enum.ToObject(type, v.GetInt32());
            if (type == typeof(string)) return v.GetString();
            if (type == typeof(bool)) return v.GetBoolean();
            if (type.IsPrimitive) return Convert.ChangeType(v.GetDouble(), type);
            if (type == typeof(Vector2)) return new Vector2(v[0].GetSingle(), v[1].GetSingle());
            if (type == typeof(Vector3)) return new Vector3(v[0].GetSingle(), v[1].GetSingle(), v[2].GetSingle());
            if (type == typeof(Color)) return new Color(v[0].GetSingle(), v[1].GetSingle(), v[2].GetSingle(), v[3].GetSingle());
            if (type == typeof(Rect)) return new Rect(v[0].GetSingle(), v[1].GetSingle());
            var item = Cloner.ItemType(type);
            if (item != null)
            {
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(item));
                foreach (var x in v.EnumerateArray()) list.Add(Value(item, x, resolve));
                if (!type.IsArray) return list;
                var array = Array.CreateInstance(item, list.Count);
                list.CopyTo(array, 0);
                return array;
            }
            var o2 = Activator.CreateInstance(type, true);
            Fill(o2, v, resolve);
            return o2;
        }

        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        internal static Type FindType(string name)
        {
            if (types.TryGetValue(name, out var t)) return t;
            t = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                .FirstOrDefault(x => (x.FullName == name || x.Name == name) && typeof(Object).IsAssignableFrom(x));
            if (t == null) throw new InvalidDataException("Unknown type " + name);
            return types[name] = t;
        }
    }

    // Copies objects as Unity's Instantiate does: serialized fields by value, references inside the
    // copied hierarchy pointed at their copies, everything else kept as it is.
    static class Cloner
    {
        internal static Object Clone(Object original)
        {
            // A copied ScriptableObject gets no Awake or OnEnable here, though Unity sends both to
            // a new instance.
            if (original is ScriptableObject)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                Copy(original, copy, new Dictionary<Object, Object>());
                copy._name = original._name + "(Clone)";
                return copy;
            }
            var go = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var clone = Build(go, null, map);
            clone._name = go._name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component && !(pair.Key is Transform)) Copy(pair.Key, pair.Value, map);
                else if (pair.Key is Transform t) CopyTransform(t, (Transform)pair.Value);
            clone.ForTree(c => c.Activate());
            return map[original];
        }

        static GameObject Build(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source._name);
            go.SetActiveSilently(source.activeSelf);
            go.tag = source.tag;
            go.transform._parent = parent;
            if (!(parent is null)) parent.children.Add(go.transform);
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (var c in source.components)
                if (!(c is Transform)) map[c] = go.AddComponentSilently(c.GetType());
            foreach (var child in source.transform.children) Build(child.gameObject, go.transform, map);
            return go;
        }

        static void CopyTransform(Transform from, Transform to)
        {
            to.localPosition = from.localPosition;
            to.localScale = from.localScale;
            to.eulerAngles = from.eulerAngles;
            if (from is RectTransform a && to is RectTransform b) { b.anchoredPosition = a.anchoredPosition; b.rect = a.rect; }
        }

        static void Copy(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (var f in Fields(from.GetType())) f.SetValue(to, CopyValue(f.GetValue(from), f.FieldType, map));
        }

        static object CopyValue(object v, Type type, Dictionary<Object, Object> map)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var copy) ? copy : o;
            // Each copied UnityEvent starts with no listeners, while Unity's Instantiate keeps its
            // persistent listeners.
            if (v is Events.UnityEventBase) return Activator.CreateInstance(v.GetType());
            if (type.IsValueType || v is string) return v;
            var item = ItemType(type);
            if (item != null)
            {
                var source = ((IEnumerable)v).Cast<object>().Select(x => CopyValue(x, item, map)).ToList();
                if (type.IsArray)
                {
                    var array = Array.CreateInstance(item, source.Count);
                    for (int i = 0; i < source.Count; i++) array.SetValue(source[i], i);
                    return array;
                }
                var list = (IList)Activator.CreateInstance(type);
                source.ForEach(x => list.Add(x));
                return list;
            }
            var copyOf = Activator.CreateInstance(v.GetType(), true);
            Copy(v, copyOf, map);
            return copyOf;
        }

        internal static Type ItemType(Type type)
        {
            if (type.IsArray) return type.GetElementType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return type.GetGenericArguments()[0];
            return null;
        }

        // The fields Unity serializes: public or [SerializeField], of a serializable kind.
        internal static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsNotSerialized && Serializable(f.FieldType))
                        yield return f;
        }

        static bool Serializable(Type t)
        {
            var item = ItemType(t);
            if (item != null) return Serializable(item);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || typeof(Events.UnityEventBase).IsAssignableFrom(t)
                || (t.IsValueType && t.Namespace == "UnityEngine")
                || (t.IsDefined(typeof(SerializableAttribute)) && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t));
        }
    }
}
