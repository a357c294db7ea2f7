// Stand-in for UnityEngine.Events: UnityEvent and UnityAction. Listeners are added in code (none come from scene data)
// and, as in Unity, a copy made by Object.Instantiate starts without them.
using System;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class UnityEvent
    {
        private UnityAction m_calls;

        public void AddListener(UnityAction call) { m_calls += call; }
        public void RemoveListener(UnityAction call) { m_calls -= call; }
        public void RemoveAllListeners() { m_calls = null; }

        public void Invoke()
        {
            m_calls?.Invoke();
        }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        private UnityAction<T0> m_calls;

        public void AddListener(UnityAction<T0> call) { m_calls += call; }
        public void RemoveListener(UnityAction<T0> call) { m_calls -= call; }
        public void RemoveAllListeners() { m_calls = null; }

        public void Invoke(T0 arg0)
        {
            m_calls?.Invoke(arg0);
        }
    }
}
