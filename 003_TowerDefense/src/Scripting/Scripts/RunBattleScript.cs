using System;
using NothingEngine;
using NothingEngine.Scripting;
using Tower_Defense.State_Machine;
using Tower_Defense.Battles;
using Tower_Defense.DataTypes;


namespace Tower_Defense.Scripting.Scripts
{
    public class RunBattleScript:ScriptBase
    {
        public RunBattleScript()
            : base("RunBattle")
        {
            // Declares what this script can return: a bool whose possible values are listed as the
            // strings of true and false.
            this.returnedDataDescription = new ScriptData();
            returnedDataDescription.ReturnType = typeof(bool);
            returnedDataDescription.Data = new string[] { true.ToString(), false.ToString() };

        }

        /// <summary>
        /// The argument is the key of the battle to run in the battle collection; the result always
        /// reports true once the battle has started.
        /// </summary>
        public override object Execute(string args)
        {
            ScriptData s = new ScriptData();
            s.ReturnType = typeof(bool);
            
            StateMachine sm = Component.GetService<StateMachine>();

            // What is in the collection of battles
            BattleCollection battles = Component.GetService<BattleCollection>();

            // What is the specific battle we are trying to run
            BattleData data = battles.Battles[args].BattleData.Clone();

            // Convert the battle data in to battle information.
            BattleInformation battleInformation = new BattleInformation(data);
            
            //Make sure somebody knows something is going on.
            sm.StartBattle(battleInformation);


            s.Data = true;

            return s;
        }
    }
}
