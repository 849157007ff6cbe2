/*
 * Script registered as "GetBattleCompleteStatus" that tells whether the player has completed a
 * given mission. It returns " - Completed" for a completed mission and an empty string otherwise.
 * The two strings listed in returnedDataDescription are exactly these possible results, so a
 * caller can append the result directly to a mission label.
 */
using System;
using System.Linq;
using NothingEngine.Scripting;
using Tower_Defense.State_Machine;
using NothingEngine;

namespace Tower_Defense.Scripting.Scripts
{
    public class GetBattleCompleteStatusScript : ScriptBase
    {
        public GetBattleCompleteStatusScript()
            : base("GetBattleCompleteStatus")
        {
            this.returnedDataDescription = new ScriptData();
            returnedDataDescription.ReturnType = typeof(string);
            returnedDataDescription.Data = new string[] { "", " - Completed" };
        }

        public override object Execute(string args)
        {
            ScriptData returnedData = new ScriptData();
            returnedData.ReturnType = typeof(string);

            StateMachine stateMachine = Component.GetService<StateMachine>();

            string[] arguments = this.ParseArguments(args);

            // Only the first parsed argument is used, trimmed of whitespace, and it must match an
            // entry in MissionsCompleted exactly.
            if (stateMachine.Player.MissionsCompleted.Contains(arguments[0].Trim()))
            {
                returnedData.Data = " - Completed";
            }
            else
            {
                returnedData.Data = "";
            }

            return returnedData;
        }
    }
}
