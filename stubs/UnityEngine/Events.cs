// Stand-in for UnityEngine.Events: UnityEvent with 0 to 3 arguments. Persistent calls (what a scene
// wires in the inspector, by target and method name) are serialized and copied by Instantiate;
// listeners added at run time are not. Invoke runs the persistent calls, then the runtime ones.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    /// <summary>
    /// PersistentCall is public here, with public fields, so code can build persistent calls
    /// directly. In Unity the class is internal, and such calls come from the inspector.
    /// </summary>
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public bool hasArgument;
        public Object objectArgument;
        public string stringArgument;
        public float floatArgument;
        public int intArgument;
        public bool boolArgument;

        internal void Invoke(object[] dynamicArgs)
        {
            if (!target) return;
            var methods = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(m => m.Name == methodName).ToArray();
            foreach (var m in methods)
            {
                var ps = m.GetParameters();
                if (hasArgument)
                {
                    if (ps.Length != 1) continue;
                    Type t = ps[0].ParameterType;
                    object a = t == typeof(string) ? stringArgument : t == typeof(float) ? floatArgument : t == typeof(int) ? intArgument
                        : t == typeof(bool) ? boolArgument : t.IsEnum ? Enum.ToObject(t, intArgument) : (object)objectArgument;
                    m.Invoke(target, new[] { a });
                    return;
                }
                if (ps.Length == dynamicArgs.Length && ps.Select(p => p.ParameterType).SequenceEqual(dynamicArgs.Select((a, i) => a?.GetType() ?? ps[i].ParameterType)))
                {
                    m.Invoke(target, dynamicArgs);
                    return;
                }
            }
            foreach (var m in methods)
                if (m.GetParameters().Length == 0)
                {
                    m.Invoke(target, null);
                    return;
                }
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        [NonSerialized] internal List<Delegate> m_Calls;

        internal List<Delegate> Calls => m_Calls ?? (m_Calls = new List<Delegate>());

        public int GetPersistentEventCount() => m_PersistentCalls.Count;

        public void RemoveAllListeners() => Calls.Clear();

        protected void InvokeAll(params object[] args)
        {
            foreach (var p in m_PersistentCalls.ToArray())
            {
                try
                {
                    p.Invoke(args);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                }
            }
            foreach (var d in Calls.ToArray())
            {
                try
                {
                    d.DynamicInvoke(args);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Calls.Add(call);
        public void RemoveListener(UnityAction call) => Calls.Remove(call);
        public void Invoke() => InvokeAll();
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => Calls.Remove(call);
        public void Invoke(T0 arg0) => InvokeAll(arg0);
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Calls.Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => Calls.Remove(call);
        public void Invoke(T0 arg0, T1 arg1) => InvokeAll(arg0, arg1);
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => Calls.Add(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => Calls.Remove(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) => InvokeAll(arg0, arg1, arg2);
    }
}
