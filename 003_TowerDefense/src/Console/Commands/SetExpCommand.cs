/*
 * Registers the console command "setexp", which hands the first parsed argument to the "SetExp"
 * script from the ScriptManager service and then replies "Exp Set".
 */
using System;
using Tower_Defense;
using NothingEngine;
using NothingEngine.Console;
using NothingEngine.Scripting;
using Tower_Defense.State_Machine;
using Tower_Defense.Battles;
using Tower_Defense.Generals;

namespace Tower_Defense.Console.Commands
{
    public class SetExpCommand : ConsoleCommand
    {
        public SetExpCommand()
            : base("setexp") { }

        public override object Execute(string args)
        {
            Component.GetService<ScriptManager>()["SetExp"].Execute(ParseArguments(args)[0]);
            return "Exp Set";
        }
    }
}
