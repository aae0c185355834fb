// Stand-in for Unity's scene and prefab files: reads the JSON data files under EngineHost.DataPath.
// A node is {"name", "active", "layer", "tag", "components": [{"$type": ClassName, field: value...}], "children": [...]}.
// Field values: numbers, strings, enum names, arrays for lists and for structs (Vector3 [x,y,z], Color [r,g,b,a]),
// objects for [Serializable] classes; for an Object-typed field a string is a reference: "R:path" to a
// resource, else a path of names from the file's root ("." the root itself; "path#n" the n-th such component).
// A UnityEvent is a list of [target path, method name, argument].
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    internal class DataLoader
    {
        static readonly JsonDocumentOptions options = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
        static Dictionary<string, Type> types;

        readonly List<GameObject> roots = new List<GameObject>();
        readonly List<(object target, JsonElement json)> pending = new List<(object, JsonElement)>();
        readonly string file;

        DataLoader(string file) { this.file = file; }

        internal static JsonDocument Read(string path)
        {
            return JsonDocument.Parse(File.ReadAllText(path), options);
        }

        // A prefab: one root node, kept as an asset (no lifecycle until instantiated).
        internal static GameObject LoadPrefab(string path, JsonElement root, Action<GameObject> registered)
        {
            var loader = new DataLoader(path);
            GameObject go = loader.Build(root, null);
            registered(go);
            loader.Resolve();
            return go;
        }

        // A scene: a list of root nodes, put in the scene and activated.
        internal static List<GameObject> LoadScene(string path, JsonElement rootNodes)
        {
            var loader = new DataLoader(path);
            foreach (JsonElement node in rootNodes.EnumerateArray()) loader.roots.Add(loader.Build(node, null));
            loader.Resolve();
            return loader.roots;
        }

        // A plain asset (Material, Sprite, AudioClip...): {"asset": TypeName, fields...}.
        internal static Object LoadAsset(string path, JsonElement json)
        {
            var loader = new DataLoader(path);
            Type t = FindType(json.GetProperty("asset").GetString());
            var asset = (Object)Activator.CreateInstance(t);
            asset.name = Path.GetFileNameWithoutExtension(path);
            loader.pending.Add((asset, json));
            loader.Resolve();
            return asset;
        }

        GameObject Build(JsonElement node, Transform parent)
        {
            if (node.TryGetProperty("prefab", out JsonElement prefabPath))
            {
                GameObject prefab = Resources.Load<GameObject>(prefabPath.GetString());
                var map = new Dictionary<Object, Object>();
                GameObject copy = prefab.CloneHierarchy(map);
                foreach (var pair in map) Serializer.CopyFields(pair.Key, pair.Value, map);
                if (node.TryGetProperty("name", out JsonElement n)) copy.name = n.GetString();
                if (node.TryGetProperty("active", out JsonElement a)) copy.SetActive(a.GetBoolean());
                if (parent != null) copy.transform.AttachTo(parent);
                if (node.TryGetProperty("set", out JsonElement set))
                {
                    foreach (JsonProperty p in set.EnumerateObject())
                    {
                        Component target = copy.transform.Find(p.Name.Split(':')[0])?.gameObject.GetComponent(p.Name.Split(':')[1]);
                        if (target != null) pending.Add((target, p.Value));
                    }
                }
                return copy;
            }
            string name = node.TryGetProperty("name", out JsonElement nameEl) ? nameEl.GetString() : "GameObject";
            JsonElement comps = node.TryGetProperty("components", out JsonElement c) ? c : default;
            bool rect = comps.ValueKind == JsonValueKind.Array && comps.EnumerateArray().Any(x => TypeName(x) == "RectTransform");
            var go = new GameObject(name, null, rect ? typeof(RectTransform) : typeof(Transform));
            if (node.TryGetProperty("active", out JsonElement active) && !active.GetBoolean()) go.SetActive(false);
            if (node.TryGetProperty("layer", out JsonElement layer)) go.layer = layer.GetInt32();
            if (node.TryGetProperty("tag", out JsonElement tag)) go.tag = tag.GetString();
            if (parent != null) go.transform.AttachTo(parent);
            if (comps.ValueKind == JsonValueKind.Array)
            {
                foreach (JsonElement cj in comps.EnumerateArray())
                {
                    string typeName = TypeName(cj);
                    // A component class that is not found stops the whole load with an exception
                    // here, unlike Unity, which logs a warning and keeps the object with its other
                    // components.
                    Type t = FindType(typeName) ?? throw new Exception(file + ": no component class " + typeName);
                    Component comp = typeof(Transform).IsAssignableFrom(t) ? go.transform : (Component)Activator.CreateInstance(t);
                    if (!(comp is Transform)) go.AddInternal(comp);
                    if (comp is Behaviour b && cj.TryGetProperty("enabled", out JsonElement en)) b.enabledFlag = en.GetBoolean();
                    pending.Add((comp, cj));
                }
            }
            if (node.TryGetProperty("children", out JsonElement children))
            {
                foreach (JsonElement child in children.EnumerateArray()) Build(child, go.transform);
            }
            return go;
        }

        static string TypeName(JsonElement component) { return component.GetProperty("$type").GetString(); }

        void Resolve()
        {
            foreach (var (target, json) in pending)
            {
                foreach (JsonProperty p in json.EnumerateObject())
                {
                    if (p.Name.StartsWith("$") || p.Name == "enabled" || p.Name == "asset") continue;
                    // The fallback accepts any instance field, including private ones without
                    // SerializeField, whereas Unity fills only public fields and those marked
                    // SerializeField.
                    FieldInfo f = Serializer.Fields(target.GetType()).FirstOrDefault(x => x.Name == p.Name)
                        ?? target.GetType().GetField(p.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    // A key with no matching field throws here, while Unity drops serialized data
                    // whose field no longer exists. A key under a FormerlySerializedAs name also
                    // throws, since that attribute keeps nothing to match.
                    if (f == null) throw new Exception(file + ": " + target.GetType().Name + " has no field " + p.Name);
                    f.SetValue(target, Value(p.Value, f.FieldType, target as Component));
                }
            }
            foreach (var (target, _) in pending)
            {
                if (target is Component comp) Serializer.FillDefaults(comp, comp, comp.GetType().Assembly != Serializer.EngineAssembly);
            }
        }

        object Value(JsonElement v, Type t, Component owner)
        {
            if (v.ValueKind == JsonValueKind.Null) return null;
            if (typeof(Events.UnityEventBase).IsAssignableFrom(t))
            {
                var ev = (Events.UnityEventBase)Activator.CreateInstance(t);
                foreach (JsonElement call in v.EnumerateArray())
                {
                    string[] parts = call.EnumerateArray().Select(x => x.ValueKind == JsonValueKind.String ? x.GetString() : x.GetRawText()).ToArray();
                    ev.AddPersistent(Reference(parts[0], typeof(GameObject), owner), parts[1], parts.Length > 2 ? parts[2] : null);
                }
                return ev;
            }
            if (typeof(Object).IsAssignableFrom(t)) return Reference(v.GetString(), t, owner);
            if (t == typeof(string)) return v.GetString();
            if (t == typeof(bool)) return v.GetBoolean();
            if (t.IsEnum)
            {
                return v.ValueKind == JsonValueKind.Number ? Enum.ToObject(t, v.GetInt64()) : Enum.Parse(t, v.GetString());
            }
            if (t.IsPrimitive) return Convert.ChangeType(v.GetDouble(), t, CultureInfo.InvariantCulture);
            if (t == typeof(LayerMask)) return (LayerMask)v.GetInt32();
            if (t.IsArray)
            {
                Type et = t.GetElementType();
                object[] items = v.EnumerateArray().Select(x => Value(x, et, owner)).ToArray();
                Array arr = Array.CreateInstance(et, items.Length);
                for (int i = 0; i < items.Length; i++) arr.SetValue(items[i], i);
                return arr;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (JsonElement x in v.EnumerateArray()) list.Add(Value(x, t.GetGenericArguments()[0], owner));
                return list;
            }
            object result = Serializer.New(t);
            FieldInfo[] fields = t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(f => !f.IsInitOnly).ToArray();
            if (v.ValueKind == JsonValueKind.Array)
            {
                int i = 0;
                foreach (JsonElement x in v.EnumerateArray()) fields[i].SetValue(result, Value(x, fields[i++].FieldType, owner));
            }
            else
            {
                foreach (JsonProperty p in v.EnumerateObject())
                {
                    FieldInfo f = fields.FirstOrDefault(x => x.Name == p.Name) ?? throw new Exception(file + ": " + t.Name + " has no field " + p.Name);
                    f.SetValue(result, Value(p.Value, f.FieldType, owner));
                }
            }
            return result;
        }

        Object Reference(string path, Type t, Component owner)
        {
            if (path.StartsWith("R:"))
            {
                Object res = Resources.Load(path.Substring(2), typeof(GameObject).IsAssignableFrom(t) || typeof(Component).IsAssignableFrom(t) ? typeof(GameObject) : t);
                // A resource or object path that cannot be found throws here, where Unity would
                // load the scene and leave that reference null.
                if (res == null) throw new Exception(file + ": no resource " + path);
                return Pick(res as GameObject, t, 0) ?? res;
            }
            int index = 0;
            int hash = path.IndexOf('#');
            if (hash >= 0) { index = int.Parse(path.Substring(hash + 1)); path = path.Substring(0, hash); }
            GameObject go = FindPath(path, owner);
            if (go == null) throw new Exception(file + ": no object " + path);
            return Pick(go, t, index) ?? throw new Exception(file + ": " + path + " has no " + t.Name);
        }

        static Object Pick(GameObject go, Type t, int index)
        {
            if (go == null) return null;
            if (t.IsAssignableFrom(typeof(GameObject))) return go;
            Component[] all = go.GetComponents(t);
            return index < all.Length ? all[index] : null;
        }

        GameObject FindPath(string path, Component owner)
        {
            GameObject root = owner != null ? owner.transform.root.gameObject : roots.FirstOrDefault();
            if (path == "." || path == "") return root;
            string[] parts = path.Split('/');
            if (roots.Count > 0)
            {
                GameObject sceneRoot = roots.FirstOrDefault(r => r.name == parts[0]);
                if (sceneRoot == null) return null;
                return parts.Length == 1 ? sceneRoot : sceneRoot.transform.Find(string.Join("/", parts.Skip(1)))?.gameObject;
            }
            return root.transform.Find(path)?.gameObject;
        }

        internal static Type FindType(string name)
        {
            if (types == null || !types.ContainsKey(name))
            {
                foreach (string dll in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
                {
                    string n = Path.GetFileNameWithoutExtension(dll);
                    if (n.StartsWith("System") || n.StartsWith("Microsoft") || n.StartsWith("xunit") || n.StartsWith("testhost")) continue;
                    try { Assembly.Load(new AssemblyName(n)); } catch (Exception) {}
                }
                types = new Dictionary<string, Type>();
                foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] all;
                    try { all = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { all = e.Types.Where(x => x != null).ToArray(); }
                    foreach (Type t in all)
                    {
                        if (!typeof(Object).IsAssignableFrom(t) || t.IsNested && !t.IsNestedPublic) continue;
                        if (!types.ContainsKey(t.Name) || t.Namespace == null) types[t.Name] = t;
                    }
                }
            }
            return types.TryGetValue(name, out Type found) ? found : null;
        }
    }
}
