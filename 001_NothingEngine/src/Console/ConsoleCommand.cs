/*
 * Base class for console commands. It splits a raw input line into word and operator tokens, finds
 * game objects by ID across the game's components, and reads or writes their fields and properties
 * by member name through reflection. Subclasses override Execute, usually parsing first and then
 * calling the lookup and get/set helpers. Text values are converted with the member type's static
 * Parse(string), and failures come back as message strings rather than exceptions.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;

namespace NothingEngine.Console
{
    public class ConsoleCommand
    {
        /// <summary>
        /// Command word; ParseArguments drops the first token equal to it, so it must match the
        /// typed word exactly, case included.
        /// </summary>
        public string name;
        /// <summary>
        /// Symbols that ParseArguments always emits as separate tokens; because '-' and '.' are
        /// listed, "-5" becomes "-", "5" and "1.5" becomes "1", ".", "5".
        /// </summary>
        protected static string[] operatorString = new string[] {".","=","+", "-", "*", "/",")",",",";" };
        public ConsoleCommand(string name)
        {
            this.name = name;
        }

        public virtual object Execute(string args)
        { 
            return "Cannot Excute From Base Class";
        }

        public static T GetService<T>()
        {
            return Component.GetService<T>();
        }

        /// <summary>
        /// Asks each game component whose base type comes from the IGameBase assembly to search for
        /// the ID, and returns the first non-null answer in component order; null when none finds
        /// it.
        /// </summary>
        public IGameBase FindObject(string objectID)
        {
            foreach (Microsoft.Xna.Framework.IGameComponent component in Component.Game.Components )
            {
                if( component.GetType().BaseType.Assembly == typeof(IGameBase).Assembly)
                {
                    IGameBase res = ((IGameBase)component).FindObject(objectID);

                    if (res != null)
                    {
                        return res;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Looks up an instance field, public or not, on the object's runtime type; null when there
        /// is none. GetProperty below does the same for properties.
        /// </summary>
        public static FieldInfo GetField(object gameObject, string fieldName)
        {
            return gameObject.GetType().GetField(fieldName,
                  BindingFlags.Instance |
                  BindingFlags.Public |
                  BindingFlags.NonPublic);
        }

        public static PropertyInfo GetProperty(object gameObject, string propertyName)
        {
            return gameObject.GetType().GetProperty(propertyName,
                  BindingFlags.Instance |
                  BindingFlags.Public |
                  BindingFlags.NonPublic);
        }

        /// <summary>
        /// Returns a FieldInfo or, failing that, a PropertyInfo typed as object; a field wins when
        /// both share the name, and null means neither exists.
        /// </summary>
        public static object GetMember(object gameObject, string name)
        {
            object res = GetField(gameObject, name);

            if (res == null)
            {
                res = GetProperty(gameObject, name);
            }

            return res;
        }

        public static MethodInfo GetMethod(object gameObject, string methodName)
        {
            return gameObject.GetType().GetMethod(methodName,
                BindingFlags.Instance |
                BindingFlags.Public |
                BindingFlags.NonPublic);

        }

        /// <summary>
        /// Converts the text through the field type's public static Parse(string), for example
        /// int.Parse("5") gives 5, then stores it; a type without such a method gets an error
        /// message, and any exception from parsing or setting is returned as its message instead of
        /// propagating.
        /// </summary>
        public static string SetField(object gameObject, FieldInfo field, string value, string fieldName)
        {
            if (field != null)
            {
                MethodInfo tryParse = field.FieldType.GetMethod("Parse", new Type[] { typeof(string) });

                try
                {
                    object p = null;
                    if (tryParse != null)
                    {
                        p = tryParse.Invoke(field,new object[] { value });
                    }
                    else
                    {
                        return "ERROR: No parser available for : " + fieldName;
                    }

                    field.SetValue(gameObject, p);
                }
                catch (Exception e)
                {
                    return e.Message;
                }
                return "Set " + gameObject.ToString() + "." + fieldName + "=" + value + " Successfully";
            }

            return fieldName + " was null";
        }

        /// <summary>
        /// Property counterpart of SetField, storing through the non-indexed setter.
        /// </summary>
        public static string SetProperty(object gameObject, PropertyInfo property, string value, string fieldName)
        {
            if (property != null)
            {
                MethodInfo tryParse = property.PropertyType.GetMethod("Parse", new Type[] { typeof(string) });

                try
                {
                    object p = null;
                    if (tryParse != null)
                    {
                        p = tryParse.Invoke(property,new object[] { value });
                    }
                    else
                    {
                        return "ERROR: No Parser available for : " + fieldName;
                    }

                    property.SetValue(gameObject, p,null);
                }
                catch (Exception e)
                {
                    return e.Message;
                }
                return "Set "+gameObject.ToString()+"."+fieldName+"="+value+" Successfully";
            }
            return fieldName + " was null";
        }

        /// <summary>
        /// Reads the named field, else the named property, passing index as its single indexer
        /// argument when given; null is returned both when no member matches and when the member's
        /// value is null.
        /// </summary>
        public static object GetValue(object result, string fieldName, object index)
        {

            FieldInfo f = GetField(result, fieldName);
            if (f != null)
            {
                return f.GetValue(result);
            }
            else
            {
                PropertyInfo p = GetProperty(result, fieldName);
                if (p != null)
                {
                    if (index != null)
                    {
                        return p.GetValue(result, new object[] { index });
                    }
                    else
                    {
                        return p.GetValue(result, null);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Dispatches to SetField or SetProperty in the same field-before-property order as
        /// GetValue; the returned object is always a status string.
        /// </summary>
        public static object SetValue(object result, string fieldName, string value)
        {
            FieldInfo f = GetField(result, fieldName);
            if (f != null)
            {
                return SetField(result, f, value, fieldName);
            }
            else
            {
                PropertyInfo p = GetProperty(result, fieldName);
                if (p != null)
                {
                    return SetProperty(result, p, value, fieldName);
                }
            }

            return result.ToString() + "."+fieldName+" was null";
        }

        /// <summary>
        /// Tokenises a raw line. Example: "findobject player.x=5" is padded to "findobject player .
        /// x = 5", split on spaces and the command word removed, giving player, ., x, =, 5.
        /// </summary>
        public virtual string[] ParseArguments(string args)
        {
            // set every operator apart, so that a word holding several is split at each of them
            foreach (string symbol in operatorString)
            {
                args = args.Replace(symbol, " " + symbol + " ");
            }

            string[] arguments = args.Split(' ');
            List<string> argsList = arguments.ToList();

            // Only the first matching token is removed; a line without the command word loses
            // nothing.
            argsList.Remove(name);


            List<string> parsed = new List<string>();
            // After padding each token is usually a lone word or a lone symbol; a symbol token
            // like "." splits into empty parts around it, which RemoveAll discards, leaving just
            // the symbol.
            foreach (string argument in argsList)
            {
                List<string> word = new List<string>();
                foreach (string symbol in operatorString)
                {
                    if (argument.Contains(symbol))
                    {
                        string[] splitstrings = argument.Split(symbol.ToCharArray());
                        foreach (string part in splitstrings)
                        {
                            word.Add(part.Trim());
                            word.Add(symbol.ToString());
                        }
                        // Every part was followed by the symbol, so the extra symbol after the
                        // last part is taken off.
                        word.RemoveAt(word.Count - 1);
                        // Only the first listed symbol found in a token is split on.
                        break;
                    }
                }

                if (word.Count == 0)
                {
                    parsed.Add(argument.Trim());
                }
                else
                {
                    parsed.AddRange(word);
                }

                parsed.RemoveAll((p) => string.IsNullOrEmpty(p));
            }

            return parsed.ToArray();
        }

        /// <summary>
        /// Everything before the separator's first occurrence goes left, later tokens go right, and
        /// every occurrence is dropped, so a, =, b, =, c gives left [a] and right [b, c]; without
        /// the separator all tokens go left and right is empty.
        /// </summary>
        public static void SeperateHands(string[] args, string seperationOperator, out string[] leftHand, out string[] rightHand)
        {
            List<string> _leftHand = new List<string>();
            List<string> _rightHand = new List<string>();
            bool leftSide = true;
            foreach(string arg in args)
            {
                if(arg == seperationOperator)
                {
                    leftSide = false;
                    continue;
                }
                if(leftSide)
                {
                    _leftHand.Add(arg);
                }
                else
                {
                    _rightHand.Add(arg);
                }
            }

            rightHand = _rightHand.ToArray();
            leftHand = _leftHand.ToArray();
        }
    }
}
