// Stand-in for Unity's serialization: which fields a component keeps (public or [SerializeField], not
// [NonSerialized]), their copy on Instantiate (references inside the copied hierarchy point to the copies,
// lists, arrays and [Serializable] classes copied), and the defaults Unity gives them (empty strings,
// arrays and lists; blank placeholder objects for the engine-typed fields that a data file leaves unset).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Serializer
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        internal static readonly Assembly EngineAssembly = typeof(Object).Assembly;

        internal static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out FieldInfo[] found)) return found;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object) && t != typeof(Component)
                 && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Transform); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Unity also keeps a compiler-generated backing field that is marked with
                    // [field: SerializeField]. This stub skips every compiler-generated field, so
                    // such a value is neither copied on Instantiate nor given a default here.
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || f.IsDefined(typeof(CompilerGeneratedAttribute))) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
                    if (!Serializable(f.FieldType)) continue;
                    list.Add(f);
                }
            }
            found = list.ToArray();
            fieldCache[type] = found;
            return found;
        }

        static bool Serializable(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && SerializableElement(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return SerializableElement(t.GetGenericArguments()[0]);
            return SerializableElement(t);
        }

        static bool SerializableElement(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray || t.IsGenericType || t.IsAbstract || t.IsInterface || t == typeof(object) || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsValueType) return t.Assembly == EngineAssembly || t.IsDefined(typeof(SerializableAttribute));
            return t.IsDefined(typeof(SerializableAttribute));
        }

        // [] Instantiate's copy
        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            if (src is Transform) return;
            foreach (FieldInfo f in Fields(src.GetType())) f.SetValue(dst, CopyValue(f.GetValue(src), f.FieldType, map));
        }

        static object CopyValue(object value, Type type, Dictionary<Object, Object> map)
        {
            if (value == null) return null;
            if (value is Object o) return map != null && map.TryGetValue(o, out Object mapped) ? mapped : o;
            if (value is string || type.IsPrimitive || type.IsEnum) return value;
            if (value is Array arr)
            {
                Type et = type.GetElementType();
                Array copy = Array.CreateInstance(et, arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), et, map), i);
                return copy;
            }
            if (value is IList list && type.IsGenericType)
            {
                Type et = type.GetGenericArguments()[0];
                var copy = (IList)Activator.CreateInstance(type);
                foreach (object e in list) copy.Add(CopyValue(e, et, map));
                return copy;
            }
            if (type.IsValueType && type.Assembly == EngineAssembly) return value;
            object clone = New(value.GetType());
            CopyFields(value, clone, map);
            return clone;
        }

        internal static object New(Type t)
        {
            return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
        }

        // [] Unity's defaults for what a data file leaves unset
        internal static void FillDefaults(object target, Component owner, bool placeholders)
        {
            foreach (FieldInfo f in Fields(target.GetType()))
            {
                Type t = f.FieldType;
                object v = f.GetValue(target);
                if (v is Object obj && obj) continue;
                if (v != null && !(v is Object))
                {
                    if (v is IList list) { foreach (object e in list) if (e != null && !(e is Object) && !(e is string) && !e.GetType().IsValueType) FillDefaults(e, owner, placeholders); }
                    else if (!t.IsValueType && !(v is string)) FillDefaults(v, owner, placeholders);
                    continue;
                }
                if (t == typeof(string)) f.SetValue(target, "");
                else if (t.IsArray) f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsGenericType) f.SetValue(target, Activator.CreateInstance(t));
                else if (typeof(Object).IsAssignableFrom(t))
                {
                    if (placeholders) f.SetValue(target, Placeholder(t, f.Name, owner));
                }
                else if (!t.IsValueType)
                {
                    object inner = New(t);
                    f.SetValue(target, inner);
                    FillDefaults(inner, owner, placeholders);
                }
            }
        }

        static Object Placeholder(Type t, string name, Component owner)
        {
            if (t.Assembly != EngineAssembly || t.IsAbstract || t == typeof(Object) || t == typeof(Component)) return null;
            // In Unity an object field that nothing assigns stays null. This stub instead makes a
            // new GameObject named after the field, on the owner's layer and attached under the
            // owner's transform. It returns that object, its transform, or a new component of the
            // field's type on it; for other engine assets it returns a fresh named instance.
            if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
            {
                bool rect = owner.transform is RectTransform || typeof(RectTransform).IsAssignableFrom(t) || t.Namespace == "UnityEngine.UI";
                var go = new GameObject(name, null, rect ? typeof(RectTransform) : typeof(Transform));
                go.layer = owner.gameObject.layer;
                go.transform.AttachTo(owner.transform);
                if (t == typeof(GameObject)) return go;
                if (typeof(Transform).IsAssignableFrom(t)) return go.transform;
                Component c = go.AddComponent(t);
                FillDefaults(c, c, false);
                return c;
            }
            if (t.GetConstructor(Type.EmptyTypes) == null) return null;
            var asset = (Object)Activator.CreateInstance(t);
            asset.name = name;
            return asset;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute {}
}
