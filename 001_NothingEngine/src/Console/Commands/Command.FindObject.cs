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
            string[] n = ParseArguments(args);
            if (n.Count() > 0)
            {
               return this.FindObject(n[0]);
            }
            else
            {
                return "USAGE: findobject <objectID>";
            }
        }
    }
}
