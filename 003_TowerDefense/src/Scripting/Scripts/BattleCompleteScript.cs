/*
 * A script registered as "BattleComplete" that reports, as a boolean ScriptData, whether every
 * battle ID it is given is among the player's completed missions. The constructor describes "True"
 * and "False" as its possible results. Execute stops at the first ID that is not completed, and
 * returns true when no IDs are given.
 */
using System;
using NothingEngine;
using NothingEngine.Scenes;
using NothingEngine.Scripting;
using Tower_Defense.Scenes;
using Tower_Defense.State_Machine;

namespace Tower_Defense.Scripting.Scripts
{
	public class BattleCompleteScript : ScriptBase
	{
		#region Constructor
		public BattleCompleteScript(): base("BattleComplete")
		{
			returnedDataDescription = new ScriptData();
			returnedDataDescription.ReturnType = typeof(bool);
			returnedDataDescription.Data = new string[]
			{
				true.ToString(),
				false.ToString()
			};
		}
		#endregion

		#region ScriptableObject Overrides

		public override object Execute(string args)
		{
			ScriptData returnData = new ScriptData();
			returnData.ReturnType = typeof(bool);

			StateMachine sm = Component.GetService<StateMachine>();

			foreach(String arg in ParseArguments(args))
			{
				if(!sm.Player.MissionsCompleted.Contains(arg))
				{
					returnData.Data = false;
					return returnData;
				}
			}

			returnData.Data = true;
			return returnData;
		}

		#endregion

	}
}
