// Stand-in for UnityEngine.Object: identity, the "destroyed is null" rule, Destroy at the end of the frame,
// Instantiate (deep copy of a GameObject hierarchy, references inside it remapped), DontDestroyOnLoad and FindObjectOfType(s).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        readonly int instanceId = ++nextId;
        internal bool destroyed;
        string objName;

        public virtual string name { get { return objName; } set { objName = value; } }

        public int GetInstanceID() { return instanceId; }
        public override int GetHashCode() { return instanceId; }
        public override bool Equals(object other) { return other is Object o && o == this; }
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }

        public static implicit operator bool(Object o) { return Alive(o); }
        public static bool operator ==(Object a, Object b)
        {
            bool aa = Alive(a), ba = Alive(b);
            if (!aa || !ba) return aa == ba;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (!Alive(obj)) return;
            if (t > 0f) EngineHost.Delay(t, () => Destroy(obj));
            else EngineHost.QueueDestroy(obj);
        }
        public static void DestroyImmediate(Object obj) { if (Alive(obj)) obj.DestroyNow(); }

        internal virtual void DestroyNow() { destroyed = true; }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            // Unity's DontDestroyOnLoad only works on a root GameObject or a component on one, and
            // warns about anything else; this stub instead moves the whole hierarchy that holds
            // the target, found through its root, into the DontDestroyOnLoad scene.
            go.transform.root.gameObject.scene = SceneManagement.Scene.DontDestroy;
        }

        // [] Instantiate
        public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, null, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Clone(original, null, position, rotation);
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Clone(original, parent, position, rotation);
        }

        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation, Action<GameObject> beforeAwake = null)
        {
            if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType());
                Serializer.CopyFields(original, copy, null);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject go = srcGo.CloneHierarchy(map);
            go.name = srcGo.name + "(Clone)";
            foreach (var pair in map) Serializer.CopyFields(pair.Key, pair.Value, map);
            if (position.HasValue) go.transform.position = position.Value;
            if (rotation.HasValue) go.transform.rotation = rotation.Value;
            beforeAwake?.Invoke(go);
            if (parent != null) go.transform.SetParent(parent, position.HasValue);
            else go.scene = SceneManagement.SceneManager.ActiveSceneForNewObjects;
            go.RunActivation();
            return map[original];
        }

        // [] Find
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (GameObject go in GameObject.AllInScenes())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsAssignableFrom(typeof(GameObject))) found.Add(go);
                foreach (Component c in go.ComponentList)
                    if (type.IsInstanceOfType(c) && (!(c is Behaviour b) || b.enabled)) found.Add(c);
            }
            return found.ToArray();
        }
    }
}
