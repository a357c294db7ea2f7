/*
 * Wraps a Dictionary so Unity can save and load it: Unity serializes only the parallel _keys and
 * _values arrays. OnBeforeSerialize fills those arrays from the live dictionary, and
 * OnAfterDeserialize rebuilds the dictionary from them and then drops them. The dictionary is
 * created lazily, so each member first checks for null. Reads, removals and enumeration on a
 * never-created dictionary behave as on an empty one, while Add, the indexer setter and the Keys
 * and Values getters create it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Utils
{
    [System.Serializable]
    public class SerializableDictionaryBase<TKey, TValue> : DrawableDictionary, IDictionary<TKey, TValue>, ISerializationCallbackReceiver
    {
        // Dictionary is NonSerialized because we are using Unity's built-in system of serializing
        // ourselves via _keys and _values below
        [System.NonSerialized]
        Dictionary<TKey, TValue> _dict;

        // These are populated by Unity at deserialization time. The actual deserialized
        // data has to be stored in non-serialized form (due to Unity limitations), which we
        // do in OnAfterDeserialize() below by transferring the data to _dict.
        [SerializeField]
        TKey[] _keys;
        [SerializeField]
        TValue[] _values;

        /// <summary>
        /// Reports 0 before the dictionary exists, without creating one.
        /// </summary>
        public int Count
        {
            get
            {
                return (_dict == null) ? 0 : _dict.Count;
            }
        }

        public void Add (TKey key, TValue value)
        {
            if (_dict == null)
            {
                _dict = new Dictionary<TKey, TValue>();
            }
            _dict.Add (key, value);
        }

        public bool ContainsKey (TKey key)
        {
            if (_dict == null)
            {
                return false;
            }
            return _dict.ContainsKey (key);
        }

        /// <summary>
        /// Creates the dictionary first so the caller gets its live key collection, which reflects
        /// keys added later, rather than a detached empty one.
        /// </summary>
        public ICollection<TKey> Keys
        {
            get
            {
                if(_dict == null)
                {
                    _dict = new Dictionary<TKey, TValue>();
                }
                return _dict.Keys;
            }
        }

        public bool Remove(TKey key)
        {
            if (_dict == null)
            {
                return false;
            }
            return _dict.Remove(key);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            if (_dict == null)
            {
                value = default(TValue);
                return false;
            }
            return _dict.TryGetValue(key, out value);
        }

        /// <summary>
        /// Like Keys, this creates the dictionary so the returned value collection stays tied to
        /// later changes.
        /// </summary>
        public ICollection<TValue> Values
        {
            get
            {
                if (_dict == null)
                {
                    _dict = new Dictionary<TKey, TValue>();
                }
                return _dict.Values;
            }
        }

        /// <summary>
        /// The getter throws KeyNotFoundException when no dictionary exists, as Dictionary does for
        /// an absent key; the setter creates it and then adds or overwrites.
        /// </summary>
        public TValue this[TKey key]
        {
            get
            {
                if (_dict == null)
                {
                    throw new KeyNotFoundException();
                }
                return _dict [key];
            }
            set
            {
                if(_dict == null)
                {
                    _dict = new Dictionary<TKey, TValue>();
                }
                _dict [key] = value;
            }
        }

        public void Clear()
        {
            if (_dict != null)
            {
                _dict.Clear();
            }
        }

        void ICollection<KeyValuePair<TKey,TValue>>.Add (KeyValuePair<TKey,TValue> item)
        {
            if (_dict == null)
            {
                _dict = new Dictionary<TKey, TValue>();
            }
            ((ICollection<KeyValuePair<TKey,TValue>>)_dict).Add (item);
        }

        bool ICollection<KeyValuePair<TKey,TValue>>.Contains (KeyValuePair<TKey,TValue> item)
        {
            if(_dict == null)
            {
                return false;
            }
            return ((ICollection<KeyValuePair<TKey,TValue>>)_dict).Contains (item);
        }

        void ICollection<KeyValuePair<TKey,TValue>>.CopyTo (KeyValuePair<TKey,TValue>[] array, int arrayIndex)
        {
            if (_dict == null)
            {
                return;
            }
            ((ICollection<KeyValuePair<TKey,TValue>>)_dict).CopyTo (array, arrayIndex);
        }

        bool ICollection<KeyValuePair<TKey,TValue>>.Remove (KeyValuePair<TKey,TValue> item)
        {
            if (_dict == null)
            {
                return false;
            }
            return ((ICollection<KeyValuePair<TKey,TValue>>)_dict).Remove (item);
        }

        bool ICollection<KeyValuePair<TKey,TValue>>.IsReadOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the concrete Dictionary enumerator so foreach on this type needs no interface
        /// call; with no dictionary it enumerates a fresh empty one.
        /// </summary>
        public Dictionary<TKey,TValue>.Enumerator GetEnumerator()
        {
            if (_dict == null)
            {
                return new Dictionary<TKey, TValue>().GetEnumerator();
            }
            return _dict.GetEnumerator ();
        }

        /// <summary>
        /// The interface enumerators return an empty sequence when nothing has been stored yet.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            if (_dict == null)
            {
                return System.Linq.Enumerable.Empty<KeyValuePair<TKey, TValue>>().GetEnumerator();
            }
            return ((System.Collections.IEnumerable)_dict).GetEnumerator ();
        }

        IEnumerator<KeyValuePair<TKey, TValue>> System.Collections.Generic.IEnumerable<KeyValuePair<TKey,TValue>>.GetEnumerator ()
        {
            if (_dict == null)
            {
                return System.Linq.Enumerable.Empty<KeyValuePair<TKey, TValue>>().GetEnumerator();
            }
            return ((IEnumerable<KeyValuePair<TKey,TValue>>)_dict).GetEnumerator ();
        }

        // Load dictionary from lists
        void UnityEngine.ISerializationCallbackReceiver.OnAfterDeserialize ()
        {
            // If either array is null, the existing dictionary is left as it is, though both
            // arrays are still cleared below.
            if (_keys != null && _values != null)
            {
                if(_dict == null)
                {
                    // Presized to the key count, since at most that many entries are added.
                    _dict = new Dictionary<TKey, TValue> (_keys.Length);
                }
                else   // Optional - you may wish to not clear if you know you'll never
                    // have duplicate entries in the serialized form:
                {
                    _dict.Clear ();
                }
                // Pairs keys and values by index; keys past the end of _values get default(TValue)
                // and extra values are ignored. A repeated key keeps its last assignment: keys [a,
                // b, a] with values [1, 2] give b = 2 and a = default(TValue).
                for (int i = 0; i < _keys.Length; i++)
                {
                    if (i < _values.Length)
                    {
                        _dict [_keys [i]] = _values [i];
                    }
                    else
                    {
                        _dict [_keys [i]] = default(TValue);
                    }
                }
            }
            // The arrays are dropped so the data lives only in _dict until the next save rebuilds
            // them.
            _keys = null;
            _values = null;
        }

        // Save the dictionary to lists
        void UnityEngine.ISerializationCallbackReceiver.OnBeforeSerialize ()
        {
            // An empty or never-created dictionary is written as null arrays rather than
            // zero-length ones.
            if (_dict == null || _dict.Count == 0)
            {
                _keys = null;
                _values = null;
            }
            else
            {
                // Both arrays are sized to Count, so i stays in range while walking the
                // enumerator, and keys and values stay aligned by index in the dictionary's
                // enumeration order.
                int count = _dict.Count;
                _keys = new TKey[count];
                _values = new TValue[count];
                int i = 0;
                var enumerator = _dict.GetEnumerator ();
                while(enumerator.MoveNext())
                {
                    _keys [i] = enumerator.Current.Key;
                    _values [i] = enumerator.Current.Value;
                    i++;
                }
            }
        }
    }
}
