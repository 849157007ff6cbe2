using System;
using System.Collections.Generic;
using System.Linq;

namespace Tower_Defense.DataTypes
{
    /// <summary>
    /// Dictionary of strings that also allows access by position. The string Add maps a null key to
    /// an empty one.
    /// </summary>
    public class ConversationDatabase : IDictionary<string, string>
    {
        #region Variables

        public Dictionary<string, string> ConversationList;

        #endregion

        #region Constructors

        public ConversationDatabase()
        {
            this.ConversationList = new Dictionary<string, string>();
        }


        #endregion

        #region Code

        /// <summary>
        /// Access the list by index.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public string this[int index]
        {
            // Copies every pair on each call, so the cost grows with the count. Position follows
            // the dictionary's enumeration order, which removals can change.
            get
            {
                return this.ConversationList.ToArray()[index].Value;
            }
            set
            {
                // Replaces only the value. The key at that position keeps its place in the order.
                // An out-of-range index throws.
                string key = this.ConversationList.ToArray()[index].Key;
                this.ConversationList[key] = value;
            }
        }


        #endregion

        #region Add Code

        /// <summary>
        /// Adds an item to the dictionary with the specified key and value.
        /// </summary>
        /// <param name="key">The object to use as the key of the element to add.</param>
        /// <param name="value">The object to use as the value of the element to add.</param>
        public void Add(string key, string value)
        {
            // A null key and an empty key end up the same, so adding both throws on the second one
            // as a duplicate.
            if (key == null)
            {
                key = string.Empty;
            }

            this.ConversationList.Add(key, value);
        }

        #endregion

        #region IDictionary<string,string>

        /// <summary>
        /// Determines whether the dictionary contains an element with the specified key.
        /// </summary>
        /// <param name="key">The key to locate in the dictionary.</param>
        /// <returns>
        /// True if the dictionary contains an element with the key; otherwise, false.
        /// </returns>
        public bool ContainsKey(string key)
        {
            // No null mapping here. A null key throws rather than finding the entry stored under
            // the empty key.
            return this.ConversationList.ContainsKey(key);
        }

        /// <summary>
        /// Removes the element with the specified key from the dictionary.
        /// </summary>
        /// <param name="key">The key of the element to remove.</param>
        /// <returns>
        /// True if the element was removed. False if 'key' is not found in the dictionary.
        /// </returns>
        public bool Remove(string key)
        {
            return this.ConversationList.Remove(key);
        }

        /// <summary>
        /// Gets the value associated with the specified key.
        /// </summary>
        /// <param name="key">The key whose value to get.</param>
        /// <param name="value">
        /// When this method returns, the value associated with the specified key, if the key is found; 
        /// otherwise, the default value for the type of the value parameter. 
        /// This parameter is passed uninitialized.
        /// </param>
        /// <returns>
        /// True if the dictionary contains an element with the surpplied key; otherwise, false.
        /// </returns>
        public bool TryGetValue(string key, out string value)
        {
            return this.ConversationList.TryGetValue(key, out value);
        }

        /// <summary>
        /// Gets an ICollection<string>  containing the keys of the IDictionary<string, string>.
        /// </summary>
        /// <value></value>
        public ICollection<string> Keys
        {
            // Live view: later changes to the dictionary show through it.
            get { return this.ConversationList.Keys; }
        }

        /// <summary>
        /// Gets an ICollection<string> containing the values in the IDictionary<string, string>.
        /// </summary>
        /// <value></value>
        public ICollection<string> Values
        {
            get { return this.ConversationList.Values; }
        }

        /// <summary>
        /// Gets or sets the element with the specified key.
        /// </summary>
        /// <value></value>
        public string this[string key]
        {
            get
            {
                return this.ConversationList[key];
            }
            set
            {
                this.ConversationList[key] = value;
            }
        }

        /// <summary>
        /// Adds an item to the ICollection<string>.
        /// </summary>
        /// <param name="item">The object to add to the ICollection<string>.</param>
        public void Add(KeyValuePair<string, string> item)
        {
            // This overload has no null mapping, so a null key throws.
            this.ConversationList.Add(item.Key, item.Value);
        }

        /// <summary>
        /// Removes all items from the ICollection<string>.
        /// </summary>
        public void Clear()
        {
            this.ConversationList.Clear();
        }

        /// <summary>
        /// Determines whether the ICollection<string> contains a specific value.
        /// </summary>
        /// <param name="item">The object to locate in the ICollection<string>.</param>
        /// <returns>
        /// True if item is found in the ICollection<string>; otherwise, false.
        /// </returns>
        public bool Contains(KeyValuePair<string, string> item)
        {
            // Matches on both key and value, not on the key alone.
            return this.ConversationList.Contains(item);
        }

        /// <summary>
        /// Copies the elements of the ICollection<string> to an Array, starting at a particular Array index.
        /// </summary>
        /// <param name="array">The one-dimensional Array that is the destination of the elements copied from ICollection<string>. The Array must have zero-based indexing.</param>
        /// <param name="arrayIndex">The zero-based index in array at which copying begins.</param>
        public void CopyTo(KeyValuePair<string, string>[] array, int arrayIndex)
        {
            // There is no room check up front. A short array throws partway through, after some
            // pairs have already been copied.
            int index = arrayIndex;

            KeyValuePair<string, string>[] list = this.ConversationList.ToArray();

            for (int i = 0; i < list.Length; ++i)
            {
                array[index++] = list[i];
            }
        }

        /// <summary>
        /// Removes the first occurrence of a specific object from the ICollection<string>.
        /// </summary>
        /// <param name="item">The object to remove from the ICollection<string>.</param>
        /// <returns>
        /// True if item was successfully removed from the ICollection<string>; otherwise, false. 
        /// This method also returns false if item is not found in the original ICollection<string>.
        /// </returns>
        public bool Remove(KeyValuePair<string, string> item)
        {
            // Removes only when both key and value match the stored pair.
            return ((ICollection<KeyValuePair<string, string>>)this.ConversationList).Remove(item);
        }

        /// <summary>
        /// Gets the number of elements contained in the ICollection<string>.
        /// </summary>
        /// <value></value>
        public int Count
        {
            get { return this.ConversationList.Count; }
        }

        /// <summary>
        /// Gets a value indicating whether the ICollection<string> is read-only.
        /// </summary>
        /// <value></value>
        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An IEnumerator that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return this.ConversationList.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An IEnumerator object that can be used to iterate through the collection.
        /// </returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.ConversationList.GetEnumerator();
        }

        #endregion

    }
}
