/*
 * Console command that takes the first parsed argument as an object ID and returns the object
 * found by the base class search, or a usage string when no argument is given.
 */
using System;
using System.Linq;

namespace NothingEngine.Console.Commands
{
    public class FindObjectCommand : ConsoleCommand
    {
        public FindObjectCommand()
            : base("findobject")
        {

        }

        public override object Execute(string args)
        {
            string[] arguments = ParseArguments(args);
            if (arguments.Count() > 0)
            {
               return this.FindObject(arguments[0]);
            }
            else
            {
                return "USAGE: findobject <objectID>";
            }
        }
    }
}
