using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;

namespace NothingEngine.Scripting
{
    /// <summary>
    /// Holds one instance of every script class found in the searched namespaces, keyed by each
    /// script's objectID.
    /// </summary>
    public class ScriptManager : GameBase
    {
        protected Dictionary<string, ScriptBase> scripts = new Dictionary<string, ScriptBase>();

        public ScriptManager(Type[] scriptType, string[] namespaces)
            : base("ScriptManager", Vector3.Zero, Vector3.Zero)
        {
            GenerateScripts(scriptType, namespaces);
        }
        /// <summary>
        /// Unlike the other constructor, this one requires Component.Game and throws without it.
        /// When loadService is true, it also registers itself as a service before any scripts are
        /// built.
        /// </summary>
        public ScriptManager(Type[] scriptType, string[] namespaces, bool loadService)
            : base("ScriptManager", Vector3.Zero, Vector3.Zero)
        {
            //if for whatever reason, the Component.Game is null - then we want to blow up in the constructor - because the script manager
            //is useless
            if (Component.Game != null)
            {
                //check to see if this service should be loaded - by the concrete Game Object class
                if (loadService)
                {
                    Component.AddService<ScriptManager>(this);
                }
                
                //generate the scripts from the Asset types passed in...
                GenerateScripts(scriptType, namespaces);
            }
            else
            {
                throw new Exception("A Component.Game must contain a valid game object for the Script Manager to run");
            }
        }


        protected virtual void GenerateScripts(Type[] scriptType, string[] namespaces)
        {
            //add the defined script's interface namespace and the script's class namespace so we can iterate it
            Dictionary<string, Type> namespaceSearchList = new Dictionary<string, Type>();
            // namespaces needs at least as many entries as scriptType. Each type only locates an
            // assembly for the namespace at the same index. A repeated namespace throws from
            // Dictionary.Add.
            for (int index = 0; index < scriptType.Count(); index++)
            {
                namespaceSearchList.Add(namespaces[index], scriptType[index]);
            }

            //always add our local assembly
            namespaceSearchList.Add("Scripting.Scripts", typeof(ScriptManager));

            
            foreach (KeyValuePair<string, Type> pair in namespaceSearchList)
            {
                //go through all of the defined types looking for a class in the searched namespace
                Type[] types = pair.Value.Assembly.GetTypes();
                
                foreach (Type t in types)
                {
                    if (t.Namespace != null)
                    {
                        // Contains is a substring match, so nested namespaces also match. Every
                        // matching type needs a public parameterless constructor, an objectID
                        // property and a ScriptBase base class.
                        if (t.Namespace.Contains(pair.Key))
                        {
                            //generate a new instance of the class and add it to the list
                            ConstructorInfo ci = t.GetConstructor(new Type[0]);
                            object o = ci.Invoke(new object[] { });

                            string id = (string)t.GetProperty("objectID").GetValue(o, null);
                            // Two scripts reporting the same objectID throw ArgumentException.
                            this.scripts.Add(id, (ScriptBase)o);
                        }
                    }
                }
            }
        }

        public string[] Names
        {
            get { return this.scripts.Keys.ToArray<string>(); }
        }

        public ScriptBase this[string key]
        {
            get { return this.scripts[key]; }
            // The setter adds or replaces, while the getter throws KeyNotFoundException for an
            // unknown key.
            set
            {
                if (this.scripts.Keys.Contains<string >(key) == true)
                {
                    this.scripts[key] = value;
                }
                else
                {
                    this.scripts.Add(key, value);
                }
            }
        }
        public ScriptBase this[int index]
        {
            // Order follows Dictionary enumeration, and ElementAt walks the values on every call.
            get { return this.scripts.Values.ElementAt<ScriptBase>(index); }
        }

    }
}
