// Stand-in for Photon PUN 1.x: ExitGames.Client.Photon.Hashtable, the property table of rooms and players.
using System.Collections.Generic;
using System.Linq;

namespace ExitGames.Client.Photon
{
    /// <summary>A dictionary whose indexer gives null for a missing key (callers rely on it).</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable()
        {
        }

        public Hashtable(int capacity) : base(capacity)
        {
        }

        public new object this[object key]
        {
            get
            {
                object value;
                // A null key gives null here; Photon's Hashtable throws on it.
                return key != null && TryGetValue(key, out value) ? value : null;
            }
            set
            {
                base[key] = value;
            }
        }

        public object Clone()
        {
            Hashtable copy = new Hashtable(Count);
            foreach (KeyValuePair<object, object> pair in this)
            {
                copy.Add(pair.Key, pair.Value);
            }
            return copy;
        }

        public override string ToString()
        {
            return "{" + string.Join(", ", this.Select(p => p.Key + "=" + p.Value)) + "}";
        }
    }
}
