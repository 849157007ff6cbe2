/*
 * A script registered as "Debug" that echoes its argument string back as string ScriptData. For
 * example, "5" becomes "ARGS: 5", and a null argument gives "ARGS: ".
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using NothingEngine.Objects;
using NothingEngine.Scenes;
using NothingEngine.User_Interface;
using NothingEngine.Scripting;

namespace Tower_Defense.Scripting.Scripts
{
	public class DebugScript : ScriptBase
	{
		#region Constructor
		/// <summary>
		/// Creates a new Debug Script
		/// </summary>
		public DebugScript(): base("Debug")
		{
			returnedDataDescription = new ScriptData();
			returnedDataDescription.ReturnType = typeof(string);
			returnedDataDescription.Data = new string[]
			{
				"Returns Passed In Value"
			};
		}
		#endregion

		public override object Execute(string args)
		{
			return new ScriptData
			{
				Data = "ARGS: " + args,
				ReturnType = typeof(string)
			};
		}

	}
}
