/*
 * Script named UpdateHookRead that records its argument in the player's Hooksread collection and
 * reports true in a bool-typed ScriptData.
 */
using System.Linq;
using NothingEngine.Scripting;
using NothingEngine;
using Tower_Defense.State_Machine;

namespace Tower_Defense.Scripting.Scripts
{
    public class UpdateHooksReadScript : ScriptBase
    {
        public UpdateHooksReadScript()
            : base("UpdateHookRead")
        {
            returnedDataDescription = new ScriptData();
            returnedDataDescription.ReturnType = typeof(bool);
            // Lists the two possible results as text.
            returnedDataDescription.Data = new string[] { true.ToString(), false.ToString() };
        }

        public override object Execute(string args)
        {
            ScriptData scriptData = new ScriptData();
            scriptData.ReturnType = typeof(bool);
            StateMachine machine = Component.GetService<StateMachine>();
            // The Contains check keeps each hook recorded once; a repeated call adds nothing but
            // still returns true.
            if (!machine.Player.Hooksread.Contains(args))
            {
                machine.Player.Hooksread.Add(args);
            }
            scriptData.Data = true;

            return scriptData;
        }
    }
}
