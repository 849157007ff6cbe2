/*
 * Console command "setgold" that hands the first parsed argument to the script registered as
 * "SetGold" and returns "Gold Set" as its result.
 */
using System;
using NothingEngine.Console;
using NothingEngine.Scripting;
using NothingEngine;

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
