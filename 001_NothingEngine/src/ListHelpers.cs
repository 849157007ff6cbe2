/*
 * Extension helpers for List<T> that test elements with a caller's predicate. One removes every
 * match in place and returns how many it removed; the other stops at the first match.
 */
using System;
using System.Collections.Generic;

namespace NothingEngine
{
    /// <summary>
    /// Static class for added helper methods
    /// </summary>
    public static class Extensions
    {
        public static Int32 RemoveAll<T>(this List<T> list, Func<T, Boolean> match)
        {
            Int32 toReturn = 0;
            // Walking backwards keeps the indices not yet visited valid after RemoveAt.
            for (Int32 i = list.Count - 1; i >= 0; i--)
            {
                if (match(list[i]))
                {
                    list.RemoveAt(i);
                    toReturn++;
                }
            }
            return toReturn;
        }

        public static Boolean Exists<T>(this List<T> list, Func<T, Boolean> match)
        {
            for (Int32 i = 0; i < list.Count; i++)
                if (match(list[i])) 
                    return true;
            return false;
        }
    }
}
