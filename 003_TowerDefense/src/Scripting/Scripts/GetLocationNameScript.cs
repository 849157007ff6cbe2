/*
 * Script named GetLocationName that treats its argument as a battle ID, asks the StateMachine
 * service for the matching map location and returns that location's name wrapped in a ScriptData
 * typed as string.
 */
using NothingEngine.Scripting;
using NothingEngine;
using Tower_Defense.State_Machine;
using Tower_Defense.User_Interface;
using Tower_Defense.Objects;

namespace Tower_Defense.Scripting.Scripts
{
    public class GetLocationNameScript : ScriptBase
    {
        public GetLocationNameScript()
            : base("GetLocationName")
        {
            // Describes the result for script callers: a string, with one line of help text.
            returnedDataDescription = new ScriptData();
            returnedDataDescription.ReturnType = typeof(string);
            returnedDataDescription.Data = new string[] { "Returns Name Of Map Location" };
        }

        public override object Execute(string args)
        {
            ScriptData scriptData = new ScriptData();
            scriptData.ReturnType = typeof(string);
            StateMachine machine = Component.GetService<StateMachine>();
            MapLocation mapLocation = machine.LookUpMapLocationByBattleID(args);
            scriptData.Data = mapLocation.LocationName;

            return scriptData;
        }
    }
}
