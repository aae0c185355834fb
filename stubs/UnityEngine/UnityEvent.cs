// Stand-in for UnityEngine.Events: listeners added in code, and the persistent listeners a data file gives
// (a target object, a method name found on one of its components, an optional argument), which Instantiate
// copies with the rest of the object.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public string argument;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        internal void AddPersistent(Object target, string method, string argument)
        {
            m_PersistentCalls.Add(new PersistentCall { target = target, methodName = method, argument = argument });
        }

        protected void InvokePersistent(object[] dynamicArgs)
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray())
            {
                GameObject go = call.target as GameObject ?? (call.target as Component)?.gameObject;
                if (!go) continue;
                // This stub runs the first public method of that name with at most one parameter
                // found on any component of the target's GameObject, then stops at that component;
                // Unity instead binds the method on the target object's own type.
                foreach (Component c in go.ComponentList.ToArray())
                {
                    MethodInfo m = c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                        .FirstOrDefault(x => x.Name == call.methodName && x.GetParameters().Length <= 1);
                    if (m == null) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    object[] args = ps.Length == 0 ? null
                        : new[] { !string.IsNullOrEmpty(call.argument) ? Messages.Convert(call.argument, ps[0].ParameterType)
                                  : dynamicArgs.Length > 0 ? dynamicArgs[0] : Messages.Convert(null, ps[0].ParameterType) };
                    try { m.Invoke(c, args); }
                    catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                    break;
                }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [NonSerialized] List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { (listeners ?? (listeners = new List<UnityAction>())).Add(call); }
        public void RemoveAllListeners() { listeners?.Clear(); }

        public void Invoke()
        {
            InvokePersistent(new object[0]);
            if (listeners != null) foreach (UnityAction a in listeners.ToArray()) a();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { (listeners ?? (listeners = new List<UnityAction<T0>>())).Add(call); }

        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            if (listeners != null) foreach (UnityAction<T0> a in listeners.ToArray()) a(arg0);
        }
    }
}
