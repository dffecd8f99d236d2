/*
 * Keeps a running instance's named values in one dictionary and exposes them through an indexer,
 * membership and removal calls, and enumeration of names or name-value pairs.
 */
using System.Collections;
using System.Collections.Generic;

namespace GalsaNia.StateChart.Engine
{
    /// <summary>
    /// Named values of a running instance that the data binding shows to scripts; scripts may
    /// change them.
    /// </summary>
    public class StateProperties : IEnumerable<KeyValuePair<string, object>>
    {
        /// <summary>
        /// Names use the dictionary's default string comparer, so case matters, and a null name
        /// throws on any lookup.
        /// </summary>
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        /// <summary>
        /// Reading a missing name gives null.
        /// </summary>
        public object this[string name]
        {
            get
            {
                object value;
                // A name stored with a null value reads the same as a missing one; HasProperty
                // tells them apart.
                return _values.TryGetValue(name, out value) ? value : null;
            }
            // Setting a name that already exists overwrites its value instead of throwing.
            set { _values[name] = value; }
        }

        public bool HasProperty(string name)
        {
            return _values.ContainsKey(name);
        }

        public bool Remove(string name)
        {
            return _values.Remove(name);
        }

        public void Clear()
        {
            _values.Clear();
        }

        public int Count
        {
            get { return _values.Count; }
        }

        public IEnumerable<string> Names
        {
            get { return _values.Keys; }
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            // Adding or removing a name during enumeration makes this enumerator throw on its next
            // step.
            return _values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
