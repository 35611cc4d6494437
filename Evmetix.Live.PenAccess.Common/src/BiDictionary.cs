using System.Collections.Generic;

namespace Evmetix.Live.PenAccess.Common
{
    /// <summary>
    /// A simple implementation for a dictionary where you can lookup on both key and value, both considered as keys (with different types).
    /// </summary>
    /// <typeparam name="Key1">The first key in the dictionary.</typeparam>
    /// <typeparam name="Key2">The second key in the dictionary.</typeparam>
    class BiDictionary<Key1, Key2>
    {
        Dictionary<Key1, Key2> _dict = new Dictionary<Key1, Key2>();
        Dictionary<Key2, Key1> _reverse_dict = new Dictionary<Key2, Key1>();

        /// <summary>
        /// Gets the value to second key based upon the first key.
        /// </summary>
        /// <param name="key1">The key to the element to get.</param>
        public Key2 this[Key1 key1]
        {
            get { return _dict[key1]; }
        }

        /// <summary>
        /// Gets the value to first key based upon the second key.
        /// </summary>
        /// <param name="key2">The key to the element to get.</param>
        public Key1 this[Key2 key2]
        {
            get { return _reverse_dict[key2]; }
        }

        /// <summary>
        /// Add a new key-value pair to the dictionary.
        /// </summary>
        /// <param name="key1">The first key.</param>
        /// <param name="key2">The second key.</param>
        public void Add(Key1 key1, Key2 key2)
        {
            _dict[key1] = key2;
            _reverse_dict[key2] = key1;
        }
    }
}
