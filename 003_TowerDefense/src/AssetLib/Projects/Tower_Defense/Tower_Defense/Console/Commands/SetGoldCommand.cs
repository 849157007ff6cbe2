using System;
using NothingEngine.Console;
using r = Tower_Defense.Resources.TowerDefenseResources;
using NothingEngine.Scripting;
using NothingEngine;
using NothingEngine.State_Machine;

namespace Tower_Defense.Console.Commands
{
    public class SetGoldCommand : NothingEngine.Console.ConsoleCommand
    {
        public SetGoldCommand()
            : base("setgold")
        {

        }
        public override object Execute(string args)
        {
            Component.GetService<ScriptManager>()["SetGold"].Execute(ParseArguments(args)[0]);
            return "Gold Set";
        }
    }
}
