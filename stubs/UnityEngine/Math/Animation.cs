// Stand-in for UnityEngine animation: Animator (parameters kept in dictionaries, nothing animates), AnimatorStateInfo,
// AnimatorControllerParameter, AnimationCurve and Keyframe.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9,
    }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public AnimatorControllerParameterType type { get; set; }
    }

    public struct AnimatorStateInfo
    {
        private readonly string m_name;

        internal AnimatorStateInfo(string name, float normalizedTime)
        {
            m_name = name;
            this.normalizedTime = normalizedTime;
        }

        public float normalizedTime { get; private set; }
        public bool IsName(string name)
        {
            return m_name != null && (name == m_name || m_name.EndsWith("." + name, StringComparison.Ordinal));
        }
    }

    public class Animator : Behaviour
    {
        // Kept per animator; a copy made by Object.Instantiate gets its own on first use.
        private class Store
        {
            public Animator owner;
            public Dictionary<string, object> values = new Dictionary<string, object>();
            public Dictionary<string, AnimatorControllerParameterType> types = new Dictionary<string, AnimatorControllerParameterType>();
            public Dictionary<int, float> layerWeights = new Dictionary<int, float>();
            public Dictionary<int, string> states = new Dictionary<int, string>();
            public Dictionary<int, float> stateStarted = new Dictionary<int, float>();
        }

        private Store m_store;

        private Store S
        {
            get
            {
                if (m_store == null || !ReferenceEquals(m_store.owner, this))
                {
                    Store copy = new Store { owner = this };
                    if (m_store != null)
                    {
                        copy.values = new Dictionary<string, object>(m_store.values);
                        copy.types = new Dictionary<string, AnimatorControllerParameterType>(m_store.types);
                        copy.layerWeights = new Dictionary<int, float>(m_store.layerWeights);
                        copy.states = new Dictionary<int, string>(m_store.states);
                        copy.stateStarted = new Dictionary<int, float>(m_store.stateStarted);
                    }
                    m_store = copy;
                }
                return m_store;
            }
        }

        public float speed { get; set; } = 1f;
        public bool isInitialized { get { return gameObject != null && gameObject.activeInHierarchy; } }

        // The parameters the scripts have set so far (there is no controller asset to list them).
        public AnimatorControllerParameter[] parameters
        {
            get
            {
                List<AnimatorControllerParameter> result = new List<AnimatorControllerParameter>();
                foreach (KeyValuePair<string, AnimatorControllerParameterType> pair in S.types)
                {
                    result.Add(new AnimatorControllerParameter { name = pair.Key, type = pair.Value });
                }
                return result.ToArray();
            }
        }

        private void Set(string name, object value, AnimatorControllerParameterType type)
        {
            S.values[name] = value;
            S.types[name] = type;
        }

        private T Get<T>(string name)
        {
            object value;
            return S.values.TryGetValue(name, out value) && value is T ? (T)value : default(T);
        }

        public void SetBool(string name, bool value) { Set(name, value, AnimatorControllerParameterType.Bool); }
        public bool GetBool(string name) { return Get<bool>(name); }
        public void SetFloat(string name, float value) { Set(name, value, AnimatorControllerParameterType.Float); }
        /// <summary>
        /// The trigger stays true until it is overwritten, since no transition consumes it here as
        /// one would in Unity.
        /// </summary>
        public void SetTrigger(string name) { Set(name, true, AnimatorControllerParameterType.Trigger); }

        public void SetLayerWeight(int layerIndex, float weight)
        {
            S.layerWeights[layerIndex] = weight;
        }

        // The state started on that layer (nothing starts one here, so none); normalizedTime counts seconds as if each state lasted 1 s.
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            string state;
            S.states.TryGetValue(layerIndex, out state);
            float started;
            float time = S.stateStarted.TryGetValue(layerIndex, out started) ? (Time.time - started) * speed : 0f;
            return new AnimatorStateInfo(state, time);
        }
    }

    public struct Keyframe
    {
        [SerializeField] private float m_Time;
        [SerializeField] private float m_Value;

        public float time { get { return m_Time; } set { m_Time = value; } }
        public float value { get { return m_Value; } set { m_Value = value; } }
    }

    // A curve through its keys, straight lines between them and flat beyond the ends.
    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] private Keyframe[] m_keys;

        public AnimationCurve()
            : this(new Keyframe[0])
        {
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public Keyframe[] keys
        {
            get { return (Keyframe[])m_keys.Clone(); }
            set
            {
                m_keys = value != null ? (Keyframe[])value.Clone() : new Keyframe[0];
                Array.Sort(m_keys, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public float Evaluate(float time)
        {
            if (m_keys.Length == 0)
            {
                return 0f;
            }
            if (time <= m_keys[0].time)
            {
                return m_keys[0].value;
            }
            for (int i = 1; i < m_keys.Length; i++)
            {
                if (time <= m_keys[i].time)
                {
                    Keyframe a = m_keys[i - 1];
                    Keyframe b = m_keys[i];
                    float span = b.time - a.time;
                    // Keys carry no tangents here, so each span is a straight line, where Unity
                    // shapes each span with the keys' in and out tangents.
                    return span > 0f ? a.value + (b.value - a.value) * (time - a.time) / span : b.value;
                }
            }
            return m_keys[m_keys.Length - 1].value;
        }
    }
}
