using System;
using Microsoft.Xna.Framework;

namespace NothingEngine.Scripting
{
    /// <summary>
    /// Base of the scripts the ScriptManager finds: each is known by its id and returns a ScriptData from Execute.
    /// </summary>
    public class ScriptBase : GameBase
    {
        #region Fields
        /// <summary>
        /// What the script returns: its type and its possible values.
        /// </summary>
        protected ScriptData returnedDataDescription;
        #endregion Fields

        #region Constructors
        public ScriptBase(string id)
            : base(id, Vector3.Zero, Vector3.Zero)
        {
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Runs the script with its arguments; returns a ScriptData.
        /// </summary>
        public virtual object Execute(string args)
        {
            return returnedDataDescription;
        }

        /// <summary>
        /// Splits the arguments on spaces and commas.
        /// </summary>
        public virtual string[] ParseArguments(string args)
        {
            return args.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
        }
        #endregion Methods
    }
}
