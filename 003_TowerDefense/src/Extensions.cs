/*
 * Adds a Find extension on List<T> that scans in order and returns the first element the predicate
 * accepts.
 */
#region Using Statements

using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using NothingEngine;

#endregion

namespace Tower_Defense
{
    public static class Extenstions
    {
        public static T Find<T>(this List<T> list, Predicate<T> match)
        {
            foreach (T value in list)
            {
                if (match(value))
                {
                    return value;
                }
            }
            // No match, or an empty list, gives default(T), such as null or zero.
            return default(T);
        }
    }
}
