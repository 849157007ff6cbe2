/*
 * Script named BattleUnlocked that reports whether a battle, given by ID, may be played. It finds
 * the map location holding that battle and reads the matching condition. It treats NONE as
 * unlocked; otherwise it asks the BattleComplete script about that condition.
 */
using System;
using Microsoft.Xna.Framework;
using System.Linq;
using NothingEngine;
using NothingEngine.Scripting;
using Tower_Defense.Scenes;
using Tower_Defense.State_Machine;

namespace Tower_Defense.Scripting.Scripts
{
    public class BattleUnlockedScript : ScriptBase
    {
        public BattleUnlockedScript()
            : base("BattleUnlocked")
        {
            // Describes the result for callers: a bool whose possible values are listed as the
            // strings True and False.
            returnedDataDescription = new ScriptData();
            returnedDataDescription.ReturnType = typeof(bool);
            returnedDataDescription.Data = new string[] { true.ToString(), false.ToString() };
        }

        public override object Execute(string args)
        {
            ScriptData returnData = new ScriptData();
            returnData.ReturnType = typeof(bool);

            #region Lookup the battle conditions for the battle

            ScriptManager sm = Component.GetService<ScriptManager>();
            DataTypes.BattleCollection battles = Component.GetService<DataTypes.BattleCollection>();
            StateMachine stateMachine = Component.GetService<StateMachine>();
            
            // If no location holds the ID, the loop is skipped and the result's Data is never
            // assigned.
            Objects.MapLocation location = stateMachine.LookUpMapLocationByBattleID(args);

            if (location != null)
            {
                for (int i = 0; i < location.BattleIDs.Count(); i++)
                {
                    // Battle IDs and conditions are parallel arrays matched by index; if the ID
                    // appears more than once, the last match sets the result.
                    if (args == location.BattleIDs[i])
                    {
                        // ToUpper makes the check ignore case, so none and None also count as
                        // unlocked.
                        if (location.BattleConditions[i].ToUpper() == "NONE")
                        {
                            returnData.Data = true;
                        }
                        else
                        {
                            // Passes the condition string as the argument to BattleComplete and
                            // copies only its Data, keeping this script's own bool return type.
                            returnData.Data = ((ScriptData)sm["BattleComplete"].Execute(location.BattleConditions[i])).Data;
                        }
                    }
                }
            }
                        
            #endregion

            return returnData;
        }
    }
}
