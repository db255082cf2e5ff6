// Stand-in for UnityEngine.Events: UnityAction and UnityEvent with 0 to 4 arguments (run-time listeners).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    [Serializable]
    public abstract class UnityEventBase<TAction> where TAction : Delegate
    {
        [NonSerialized] private List<TAction> _listeners;
        protected List<TAction> Listeners => _listeners ??= new List<TAction>();
        public void AddListener(TAction call) => Listeners.Add(call);
        /// <summary>
        /// This stub removes only the first matching entry. Unity removes every run-time call with
        /// the same target and method.
        /// </summary>
        public void RemoveListener(TAction call) => Listeners.Remove(call);
        public void RemoveAllListeners() => Listeners.Clear();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase<UnityAction>
    {
        public void Invoke() { foreach (var l in Listeners.ToArray()) l(); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase<UnityAction<T0, T1>>
    {
        public void Invoke(T0 a0, T1 a1) { foreach (var l in Listeners.ToArray()) l(a0, a1); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase<UnityAction<T0, T1, T2, T3>>
    {
        public void Invoke(T0 a0, T1 a1, T2 a2, T3 a3) { foreach (var l in Listeners.ToArray()) l(a0, a1, a2, a3); }
    }
}
