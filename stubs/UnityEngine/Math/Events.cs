// Stand-in for UnityEngine.Events: UnityEvent and UnityAction. Listeners are added in code (none come from scene data)
// and, as in Unity, a copy made by Object.Instantiate starts without them.
using System;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent
    {
        private UnityAction m_calls;

        public void AddListener(UnityAction call) { m_calls += call; }

        public void Invoke()
        {
            m_calls?.Invoke();
        }
    }
}
