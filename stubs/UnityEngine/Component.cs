// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour: the lifecycle messages found by name
// (Awake, OnEnable, Start, Update, FixedUpdate, LateUpdate, OnDisable, OnDestroy) and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject != null ? gameObject.name : base.name; } set { if (gameObject != null) gameObject.name = value; else base.name = value; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
        public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return gameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
        public T[] GetComponentsInParent<T>(bool includeInactive = false) { return gameObject.GetComponentsInParent<T>(includeInactive); }
        public bool CompareTag(string tag) { return gameObject.CompareTag(tag); }

        public void BroadcastMessage(string methodName, object parameter) { gameObject.BroadcastMessage(methodName, parameter); }

        internal override void DestroyNow()
        {
            // Destroying a Transform takes its whole game object here, whereas Unity refuses to
            // destroy a Transform component and logs an error.
            if (this is Transform) { gameObject.DestroyNow(); return; }
            DestroyComponent(true);
        }

        internal virtual void DestroyComponent(bool alone)
        {
            if (destroyed) return;
            if (this is Behaviour b)
            {
                if (alone) b.Deactivate();
                if (b.awoken) Messages.Invoke(this as MonoBehaviour, "OnDestroy");
            }
            destroyed = true;
            if (alone) gameObject.ComponentList.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;
        internal bool awoken, onEnableCalled, started;

        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (value == enabledFlag) return;
                enabledFlag = value;
                if (gameObject == null || !gameObject.IsLive || !gameObject.activeInHierarchy) return;
                if (value) Activate(); else Deactivate();
            }
        }
        public bool isActiveAndEnabled { get { return enabledFlag && gameObject.activeInHierarchy; } }

        internal void Activate()
        {
            if (!awoken)
            {
                awoken = true;
                EngineHost.Register(this);
                Messages.Invoke(this as MonoBehaviour, "Awake");
                if (destroyed || !gameObject.activeInHierarchy) return;
            }
            if (enabledFlag && !onEnableCalled)
            {
                onEnableCalled = true;
                Messages.Invoke(this as MonoBehaviour, "OnEnable");
                if (!started) EngineHost.QueueStart(this);
            }
        }

        internal void Deactivate()
        {
            if (this is MonoBehaviour mb && !gameObject.activeInHierarchy) mb.StopAllCoroutines();
            if (onEnableCalled)
            {
                onEnableCalled = false;
                Messages.Invoke(this as MonoBehaviour, "OnDisable");
            }
        }

        internal void RunStart()
        {
            if (started || destroyed) return;
            started = true;
            Messages.Invoke(this as MonoBehaviour, "Start");
        }

        internal bool Runs { get { return started && !destroyed && enabledFlag && onEnableCalled && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutine.Start(this, routine, null);
        }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = Messages.Find(GetType(), methodName);
            if (m == null) return null;
            var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
            if (!gameObject.activeInHierarchy) return null;
            return Coroutine.Start(this, routine, methodName);
        }
        public void StopCoroutine(Coroutine routine) { routine?.Stop(); }
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in EngineHost.Coroutines.Where(c => c.owner == this && c.Root == routine).ToArray()) c.Stop();
        }
        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in EngineHost.Coroutines.Where(c => c.owner == this && c.methodName == methodName).ToArray()) c.Stop();
        }
        public void StopAllCoroutines()
        {
            foreach (Coroutine c in EngineHost.Coroutines.Where(c => c.owner == this).ToArray()) c.Stop();
        }
    }

    // Finds and calls the messages that Unity sends by name.
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type type, string name)
        {
            if (cache.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethod)
                    .OrderBy(m => m.GetParameters().Length).FirstOrDefault();
                if (found != null) break;
            }
            cache[(type, name)] = found;
            return found;
        }

        internal static object Convert(object arg, Type type)
        {
            if (type.IsInstanceOfType(arg)) return arg;
            if (arg == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsEnum) return Enum.ToObject(type, arg);
            return System.Convert.ChangeType(arg, type, System.Globalization.CultureInfo.InvariantCulture);
        }

        internal static bool Has(MonoBehaviour mb, string name) { return mb != null && Find(mb.GetType(), name) != null; }

        internal static bool Invoke(MonoBehaviour mb, string name, object arg = null, bool hasArg = false)
        {
            if (ReferenceEquals(mb, null)) return false;
            MethodInfo m = Find(mb.GetType(), name);
            if (m == null) return false;
            ParameterInfo[] ps = m.GetParameters();
            if (hasArg && ps.Length == 1 && arg != null && !ps[0].ParameterType.IsInstanceOfType(arg))
            {
                MethodInfo better = mb.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == 1 && x.GetParameters()[0].ParameterType.IsInstanceOfType(arg));
                if (better != null) { m = better; ps = m.GetParameters(); }
            }
            object[] args = ps.Length == 0 ? null : new[] { Convert(arg, ps[0].ParameterType) };
            try
            {
                object result = m.Invoke(mb, args);
                if (result is IEnumerator routine && mb.gameObject.activeInHierarchy) Coroutine.Start(mb, routine, name);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            return true;
        }
    }
}
