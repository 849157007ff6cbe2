/*
 * Console command setbscale that forwards a named scale and a float value to the StateMachine's
 * AdjustScale.
 */
using System;
using NothingEngine.Console;

namespace Tower_Defense.Console.Commands
{
    public class SetBScaleCommand : ConsoleCommand
    {
        public SetBScaleCommand()
            : base("setbscale")
        {
        }

        public override object Execute(string args)
        {
            string[] arguments = ParseArguments(args);
            // Token 0 is skipped; tokens 1 and 2 give the name and the value, and float.Parse
            // throws on a value that is not a number.
            NothingEngine.Component.GetService<Tower_Defense.State_Machine.StateMachine>().AdjustScale(arguments[1], float.Parse(arguments[2]));
            return "Scale Set";
        }

        public override string[] ParseArguments(string args)
        {
            return args.Split(' ');
        }
    }
}
