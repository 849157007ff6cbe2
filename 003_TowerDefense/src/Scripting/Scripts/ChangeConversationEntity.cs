/*
 * Asks the active map scene's player to change resources between two monster names taken from a
 * text argument. The string overload tokenizes the text, and the array overload reads the first
 * two tokens and returns a ScriptData that is true, or false when another scene is active.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using NothingEngine;
using NothingEngine.Scenes;
using NothingEngine.Scripting;
using Tower_Defense.Scenes;
using Tower_Defense.State_Machine;

namespace Tower_Defense.Scripting.Scripts
{
	public class ChangeConversationEntity : ScriptBase
	{
		#region Constructor
		public ChangeConversationEntity(): base("ChangeConversationEntity")
		{
			// Lists the two possible results as the text forms of true and false.
			returnedDataDescription = new ScriptData();
			returnedDataDescription.ReturnType = typeof(bool);
			returnedDataDescription.Data = new string[]
			{
				true.ToString(),
				false.ToString()
			};
		}
		#endregion

		public object Execute(string[] args)
		{
			ScriptData returnData = new ScriptData();
			returnData.ReturnType = typeof(bool);

			if(Component.GetService<SceneManager>().CurrentScene.GetType() == typeof(MapScene))
			{
				String deadMonsterName = String.Empty;
				String newMonsterName = String.Empty;

				// The literal "null", in any case, means no name, so the field stays empty.
				if(args[0].ToLower() != "null")
				{
					deadMonsterName = args[0];
				}
				if(args[1].ToLower() != "null")
				{
					newMonsterName = args[1];
				}

				((MapScene)Component.GetService<SceneManager>().CurrentScene).player.ChangeResources(deadMonsterName, newMonsterName);
				returnData.Data = true;
			}
			else
			{
				returnData.Data = false;
			}

			return returnData;
		}

		public override string[] ParseArguments(string args)
		{
			// Matches bare words or quoted runs, so a "b c" yields tokens a and b c.
			string pattern = "[^\\s\"']+|\"([^\"]*)\"|'([^']*)'";
			List<string> arguments = new List<string>();
			Regex regex = new Regex(pattern);
			MatchCollection matches = regex.Matches(args);

			foreach(Match match in matches)
			{
				arguments.Add(match.Value.Trim(new char[] { '\"', '\'' }));
			}

			return arguments.ToArray();
		}

		#region ScriptableObject Overrides

		public override object Execute(string args)
		{
			// Tokenizes the raw text first, then delegates to the array overload.
			return Execute(ParseArguments(args));
		}

		#endregion

	}
}
