// Stand-in for Unity: UnityEvent/UnityAction runtime listener lists (not copied by Instantiate, as in Unity).
using System;
using System.Collections.Generic;
namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public partial class UnityEvent
    {
        [NonSerialized] List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => (calls ??= new List<UnityAction>()).Add(call);
        public void RemoveListener(UnityAction call) => calls?.Remove(call);
        public void RemoveAllListeners() => calls?.Clear();
        /// <summary>
        /// Calls only listeners added in code; Unity's Invoke also calls persistent listeners set
        /// in the Inspector.
        /// </summary>
        public void Invoke() { if (calls != null) foreach (var c in calls.ToArray()) c(); }
    }

    [Serializable]
    public partial class UnityEvent<T0>
    {
        [NonSerialized] List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => (calls ??= new List<UnityAction<T0>>()).Add(call);
        public void RemoveListener(UnityAction<T0> call) => calls?.Remove(call);
        public void RemoveAllListeners() => calls?.Clear();
        public void Invoke(T0 arg0) { if (calls != null) foreach (var c in calls.ToArray()) c(arg0); }
    }
}
