using System;

namespace NothingEngine.Scripting
{
    /// <summary>
    /// Simple data structure used in the ScriptEngine
    /// </summary>
    public class ScriptData
    {

        /// <summary>
        /// The C# type that Data represents
        /// </summary>
        public Type ReturnType;

        /// <summary>
        /// The value of the script.
        /// </summary>
        public Object Data;
    }


}
