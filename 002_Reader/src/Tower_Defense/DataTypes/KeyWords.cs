using System;
using System.Collections.Generic;
using System.Linq;

namespace Tower_Defense.DataTypes
{
    /// <summary>
    /// Dictionary from string to int that also allows access by position. The string Add maps a
    /// null key to an empty one.
    /// </summary>
    public class KeyWords : IDictionary<string, int>
    {
        #region Variables

        public Dictionary<string, int> KeywordsList;

        #endregion

        #region Constructors

        public KeyWords()
        {
            this.KeywordsList = new Dictionary<string, int>();
        }

        #endregion

        #region Code

        /// <summary>
        /// Access the list by index.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public int this[int index]
        {
            get
            {
                // Copies all pairs on each call. Index order is the dictionary's enumeration
                // order, which removals can change.
                return this.KeywordsList.ToArray()[index].Value;
            }
            set
            {
                // Only the value changes. The key keeps its position in the order.
                string key = this.KeywordsList.ToArray()[index].Key;
                this.KeywordsList[key] = value;
            }
        }

        #endregion

        #region Add Code

        /// <summary>
        /// Adds an item to the dictionary with the specified key and value.
        /// </summary>
        /// <param name="key">The object to use as the key of the element to add.</param>
        /// <param name="value">The object to use as the value of the element to add.</param>
        public void Add(string key, int value)
        {
            // Null becomes the empty key, so null and "" collide as duplicates.
            if (key == null)
            {
                key = string.Empty;
            }

            this.KeywordsList.Add(key, value);
        }

        #endregion

        #region IDictionary<string,int>

        /// <summary>
        /// Determines whether the dictionary contains an element with the specified key.
        /// </summary>
        public bool ContainsKey(string key)
        {
            // No null mapping here, so a null key throws.
            return this.KeywordsList.ContainsKey(key);
        }

        /// <summary>
        /// Gets the keys of the dictionary.
        /// </summary>
        public ICollection<string> Keys
        {
            get { return this.KeywordsList.Keys; }
        }

        /// <summary>
        /// Removes the element with the specified key from the dictionary.
        /// </summary>
        public bool Remove(string key)
        {
            return this.KeywordsList.Remove(key);
        }

        /// <summary>
        /// Gets the value associated with the specified key.
        /// </summary>
        public bool TryGetValue(string key, out int value)
        {
            return this.KeywordsList.TryGetValue(key, out value);
        }

        /// <summary>
        /// Gets the values of the dictionary.
        /// </summary>
        public ICollection<int> Values
        {
            get { return this.KeywordsList.Values; }
        }

        /// <summary>
        /// Gets or sets the element with the specified key.
        /// </summary>
        public int this[string key]
        {
            get
            {
                return this.KeywordsList[key];
            }
            set
            {
                this.KeywordsList[key] = value;
            }
        }

        /// <summary>
        /// Adds a key and value pair to the collection.
        /// </summary>
        public void Add(KeyValuePair<string, int> item)
        {
            // This overload has no null mapping, so a null key throws.
            this.KeywordsList.Add(item.Key, item.Value);
        }

        /// <summary>
        /// Removes all items from the collection.
        /// </summary>
        public void Clear()
        {
            this.KeywordsList.Clear();
        }

        /// <summary>
        /// Determines whether the collection contains a specific pair.
        /// </summary>
        public bool Contains(KeyValuePair<string, int> item)
        {
            // Compares key and value together.
            return this.KeywordsList.Contains(item);
        }

        /// <summary>
        /// Copies the pairs of the collection to an array.
        /// </summary>
        public void CopyTo(KeyValuePair<string, int>[] array, int arrayIndex)
        {
            // A too-short array throws after only part of the pairs have been copied.
            int index = arrayIndex;

            KeyValuePair<string, int>[] list = this.KeywordsList.ToArray();

            for (int i = 0; i < list.Length; ++i)
            {
                array[index++] = list[i];
            }
        }

        /// <summary>
        /// Gets the number of elements contained in the collection.
        /// </summary>
        public int Count
        {
            get { return this.KeywordsList.Count; }
        }

        /// <summary>
        /// Gets a value indicating whether the collection is read-only.
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Removes the given pair, if the collection holds it.
        /// </summary>
        public bool Remove(KeyValuePair<string, int> item)
        {
            // Removes only an exact key and value match.
            return ((ICollection<KeyValuePair<string, int>>)this.KeywordsList).Remove(item);
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        public IEnumerator<KeyValuePair<string, int>> GetEnumerator()
        {
            return this.KeywordsList.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.KeywordsList.GetEnumerator();
        }

        #endregion
    }
}
