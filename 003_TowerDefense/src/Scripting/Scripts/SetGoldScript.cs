/*
 * Script named SetGold that sets the player's gold to the integer in its argument and reports
 * success.
 */
using Microsoft.Xna.Framework;
using NothingEngine;
using NothingEngine.Scripting;
using Tower_Defense.State_Machine;

namespace Tower_Defense.Scripting.Scripts
{
    public class SetGoldScript : ScriptBase
    {
        public SetGoldScript()
            : base("SetGold")
        {
            returnedDataDescription = new ScriptData();
            returnedDataDescription.ReturnType = typeof(bool);
            returnedDataDescription.Data = new string[] { true.ToString(), false.ToString() };
        }

        public override object Execute(string args)
        {
            ScriptData returnData = new ScriptData();
            returnData.ReturnType = typeof(bool);
            
            StateMachine stateMachine = Component.GetService<StateMachine>();
            
            // Replaces the gold amount instead of adding to it. int.Parse throws on text that is
            // not a whole number or does not fit an int, so no result is returned in that case.
            stateMachine.Player.Gold = int.Parse(args);
            returnData.Data = true;
            return returnData;
        }
    }
}
