/*
 * Wraps a Dictionary so it can go through .NET serialization. GetObjectData stores the keys and
 * values as two parallel lists, and the protected constructor rebuilds the entries pair by pair
 * from those lists.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PELVABEX
{
    [Serializable]
    public class SerializableDictionary<K, V> : ISerializable
    {
        private Dictionary<K, V> _inner;

        public SerializableDictionary() { _inner = new Dictionary<K, V>(); }

        protected SerializableDictionary(SerializationInfo info, StreamingContext context)
        {
            // An empty dictionary writes no members, so MemberCount is zero and deserializing it
            // yields an empty dictionary.
            if ((info != null) && info.MemberCount > 0)
            {
                List<K> keys = info.GetValue("_keys", typeof(List<K>)) as List<K>;
                List<V> values = info.GetValue("_values", typeof(List<V>)) as List<V>;
                for (int i = 0; i < keys.Count; i++)
                {
                    // Goes through inner because the field is unset when this constructor runs;
                    // the property creates it on first use.
                    this.inner.Add(keys[i], values[i]);
                }
                keys.Clear();
                values.Clear();
            }
        }

        private Dictionary<K, V> inner { get {
                if (null == _inner)
                    _inner = new Dictionary<K, V>();
                return _inner;
            } }
        public bool ContainsKey(K key) { return this.inner.ContainsKey(key); }
        public Dictionary<K, V>.KeyCollection Keys { get { return this.inner.Keys; } }
        public Dictionary<K, V>.ValueCollection Values { get { return this.inner.Values; } }
        public V this[K key] { get { return this.inner[key]; } set { this.inner[key] = value; } }
        public bool Remove(K key) { return this.inner.Remove(key); }
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            List<K> keys = new List<K>();
            List<V> values = new List<V>();
            if (this.inner.Count > 0)
            {
                foreach (K key in this.inner.Keys)
                    keys.Add(key);

                // Dictionary enumerates Values in the same order as Keys, so index i in both lists
                // forms one pair.
                foreach (V value in this.inner.Values)
                    values.Add(value);

                info.AddValue("_keys", keys);
                info.AddValue("_values", values);
            }
        }
    }
}
