// Stand-in for UnityEngine.GameObject: components, active state, layer and tag, the lifecycle calls
// (Awake/OnEnable on first activation, OnDisable, OnDestroy), SendMessage/BroadcastMessage and Find.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Activation runs Behaviours parents first and deactivation children first, and only while the
    /// object is live (not destroyed and in a scene); CloneHierarchy records each original-to-copy
    /// pair in its map for the caller.
    /// </summary>
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> ComponentList = new List<Component>();
        bool activeSelfFlag = true;
        Scene ownScene;
        internal bool everActive;

        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") {}
        public GameObject(string name) : this(name, SceneManager.ActiveSceneForNewObjects) {}
        internal GameObject(string name, Scene scene)
        {
            this.name = name;
            ownScene = scene;
            AddInternal(new Transform());
            EngineHost.Register(this);
        }
        internal GameObject(string name, Scene scene, Type transformType)
        {
            this.name = name;
            ownScene = scene;
            AddInternal((Component)Activator.CreateInstance(transformType));
            EngineHost.Register(this);
        }

        public Transform transform { get; internal set; }
        public GameObject gameObject { get { return this; } }

        public Scene scene
        {
            get { return transform.parent != null ? transform.root.gameObject.ownScene : ownScene; }
            internal set { ownScene = value; }
        }
        internal bool IsLive { get { return !destroyed && scene != null; } }

        public bool activeSelf { get { return activeSelfFlag; } }
        public bool activeInHierarchy
        {
            get { return activeSelfFlag && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (value == activeSelfFlag) return;
            bool wasActive = activeInHierarchy;
            if (!value && wasActive && IsLive) Deactivate();
            activeSelfFlag = value;
            if (value && activeInHierarchy && IsLive) RunActivation();
        }

        // Awake and OnEnable for every object of this hierarchy that is now active, parents first.
        internal void RunActivation()
        {
            if (!activeInHierarchy || !IsLive) return;
            everActive = true;
            foreach (Component c in ComponentList.ToArray())
            {
                if (c is Behaviour b && !c.destroyed) b.Activate();
            }
            foreach (Transform child in transform.Children.ToArray())
            {
                if (child.gameObject.activeSelf) child.gameObject.RunActivation();
            }
        }

        internal void Deactivate()
        {
            foreach (Transform child in transform.Children.ToArray())
            {
                if (child.gameObject.activeSelf) child.gameObject.Deactivate();
            }
            foreach (Component c in ComponentList.ToArray())
            {
                if (c is Behaviour b) b.Deactivate();
            }
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (activeInHierarchy && IsLive) Deactivate();
            DestroyTree();
            if (transform.parent != null) transform.parent.Children.Remove(transform);
        }

        void DestroyTree()
        {
            foreach (Transform child in transform.Children.ToArray()) child.gameObject.DestroyTree();
            foreach (Component c in ComponentList.ToArray()) c.DestroyComponent(false);
            destroyed = true;
        }

        // [] Components
        internal void AddInternal(Component c)
        {
            c.gameObject = this;
            if (c is Transform t) transform = t;
            ComponentList.Add(c);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            foreach (var req in type.GetCustomAttributes(typeof(RequireComponent), true).Cast<RequireComponent>())
            {
                if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            }
            var c = (Component)Activator.CreateInstance(type);
            AddInternal(c);
            if (c is Behaviour b && activeInHierarchy && IsLive) b.Activate();
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (Component c in ComponentList)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public Component GetComponent(string type)
        {
            return ComponentList.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type);
        }
        public T[] GetComponents<T>() { return ComponentList.Where(c => !c.destroyed && c is T).Cast<T>().ToArray(); }
        public Component[] GetComponents(Type type) { return ComponentList.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray(); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var list = new List<Component>();
            CollectInChildren(type, includeInactive, list);
            return list.ToArray();
        }
        void CollectInChildren(Type type, bool includeInactive, List<Component> list)
        {
            if (destroyed || (!includeInactive && !activeInHierarchy)) return;
            list.AddRange(GetComponents(type));
            foreach (Transform child in transform.Children) child.gameObject.CollectInChildren(type, includeInactive, list);
        }
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                Component c = t.gameObject.GetComponent(typeof(T));
                if (c != null) return (T)(object)c;
            }
            return default(T);
        }
        /// <summary>
        /// Unlike Unity, where includeInactive false skips inactive objects, this stub ignores the
        /// argument and collects components from every object up to the root, active or not.
        /// </summary>
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (Transform t = transform; t != null; t = t.parent) list.AddRange(t.gameObject.GetComponents<T>());
            return list.ToArray();
        }

        public bool CompareTag(string tag) { return this.tag == tag; }

        // [] Messages
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in ComponentList.ToArray())
            {
                if (c is MonoBehaviour mb && !c.destroyed) received |= Messages.Invoke(mb, methodName, value, value != null);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            if (!activeInHierarchy) return;
            // Each object is sent the message with DontRequireReceiver, and options only travels
            // down the recursion, so no error is logged when nothing receives it, unlike Unity
            // with RequireReceiver.
            SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
            foreach (Transform child in transform.Children.ToArray()) child.gameObject.BroadcastMessage(methodName, parameter, options);
        }

        // [] Find
        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string[] parts = name.Trim('/').Split('/');
                foreach (GameObject root in AllInScenes().Where(g => g.transform.parent == null && g.name == parts[0]))
                {
                    Transform t = root.transform.Find(string.Join("/", parts.Skip(1)));
                    // A one-part path returns the root even when it is inactive, whereas Unity's
                    // Find returns only active objects.
                    if (parts.Length == 1) return root;
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return AllInScenes().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        internal static IEnumerable<GameObject> AllInScenes() { return EngineHost.AllObjects().Where(g => g.IsLive); }

        // [] Copies
        internal GameObject CloneHierarchy(Dictionary<Object, Object> map)
        {
            var copy = new GameObject(name, null, transform.GetType());
            copy.activeSelfFlag = activeSelfFlag;
            copy.tag = tag;
            copy.layer = layer;
            map[this] = copy;
            map[transform] = copy.transform;
            copy.transform.CopyLocal(transform);
            foreach (Component c in ComponentList)
            {
                if (c is Transform || c.destroyed) continue;
                var cc = (Component)Activator.CreateInstance(c.GetType());
                copy.AddInternal(cc);
                if (c is Behaviour b) ((Behaviour)cc).enabledFlag = b.enabledFlag;
                map[c] = cc;
            }
            foreach (Transform child in transform.Children)
            {
                if (child.gameObject.destroyed) continue;
                GameObject cg = child.gameObject.CloneHierarchy(map);
                cg.transform.AttachTo(copy.transform);
            }
            return copy;
        }
    }
}
