/*
 * Script registered as "SetExp" that overwrites the player's total experience with the integer
 * given as its argument and then reports true.
 */
using NothingEngine.Scripting;
using Tower_Defense.State_Machine;
using NothingEngine;

namespace Tower_Defense.Scripting.Scripts
{
    public class SetExpScript : ScriptBase
    {
        public SetExpScript()
            : base("SetExp")
        {
            this.returnedDataDescription = new ScriptData();
            returnedDataDescription.ReturnType = typeof(bool);
            returnedDataDescription.Data = new string[]{ true.ToString(), false.ToString() };
        }

        public override object Execute(string args)
        {
            ScriptData returnedData = new ScriptData();
            returnedData.ReturnType = typeof(bool);

            StateMachine stateMachine = Component.GetService<StateMachine>();

            // The whole argument string is parsed, so it must be a plain integer or int.Parse
            // throws FormatException. The value replaces the current total rather than adding to
            // it.
            stateMachine.Player.CurrentExpTotal = int.Parse(args);

            returnedData.Data = true;

            return returnedData;
        }
    }
}
