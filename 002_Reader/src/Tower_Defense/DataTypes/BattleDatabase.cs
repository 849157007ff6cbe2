/*
 * Wraps a dictionary of string keys and string values behind the IDictionary interface, passing
 * most members straight to the public BattleList field. It adds an integer indexer that reaches
 * entries by their position in enumeration order. Its two-argument Add stores a null key as the
 * empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tower_Defense.DataTypes
{
    public class BattleDatabase : IDictionary<string, string>
    {
        /// <summary>
        /// Every wrapper member works on this one dictionary, which is also public and can be
        /// changed directly.
        /// </summary>
        public Dictionary<string, string> BattleList;
    
        public BattleDatabase()
        {
            BattleList = new Dictionary<string, string>();
        }

        public string this[int index]
        {
            get
            {
                // Each read copies every entry to a new array, so the cost grows with Count. An
                // index outside 0 to Count-1 throws.
                return BattleList.ToArray()[index].Value;

            }
            set
            {
                // Looks up the key at that position in enumeration order and overwrites only its
                // value.
                BattleList[BattleList.Keys.ElementAt(index)] = value;
            }
        }

        public void Add(string key, string value)
        {
            // A null key becomes the empty string, so it collides with a later Add of the empty
            // string and throws as a duplicate.
            key = key == null ? string.Empty : key;

            BattleList.Add(key, value);
        }

        public bool ContainsKey(string key)
        {
            return BattleList.ContainsKey(key);
        }

        public bool Remove(string key)
        {
            return BattleList.Remove(key);
        }

        public bool TryGetValue(string key, out string value)
        {
            return BattleList.TryGetValue(key, out value);
        }

        public ICollection<string> Keys
        {
            get { return BattleList.Keys; }
        }

        public ICollection<string> Values
        {
            get { return BattleList.Values; }
        }

        public string this[string key]
        {
            get
            {
                return BattleList[key];
            }
            set
            {
                BattleList[key] = value;
            }
        }

        /// <summary>
        /// Unlike the two-argument Add, this overload passes a null key straight to the dictionary,
        /// which rejects it.
        /// </summary>
        public void Add(KeyValuePair<string, string> item)
        {
            BattleList.Add(item.Key, item.Value);
        }

        public void Clear()
        {
            BattleList.Clear();
        }

        public bool Contains(KeyValuePair<string, string> item)
        {
            return BattleList.Contains(item);
        }

        public void CopyTo(KeyValuePair<string, string>[] array, int arrayIndex)
        {
            var list = BattleList.ToArray();
            for (int i = 0; i < list.Length; i++)
            {
                // Writes Count entries starting at arrayIndex. If the array is too short, the
                // write throws partway through.
                array[arrayIndex + i] = list[i];
            }
        }

        public bool Remove(KeyValuePair<string, string> item)
        {
            // The cast reaches the collection-level Remove, which removes an entry only when both
            // its key and its value match.
            return ((ICollection<KeyValuePair<string, string>>)BattleList).Remove(item);
        }

        public int Count
        {
            get { return BattleList.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return BattleList.GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return BattleList.GetEnumerator();
        }




    }


    
}
