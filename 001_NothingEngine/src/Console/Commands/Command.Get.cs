using System;
using System.Linq;

namespace NothingEngine.Console.Commands
{
    /// <summary>
    /// get &lt;objectID&gt;.&lt;member&gt;.&lt;member&gt;...: the value of the member path of the game object.
    /// </summary>
    public class GetCommand : ConsoleCommand
    {
        public GetCommand()
            : base("get")
        {

        }

        /// <summary>
        /// Returns the value the path names, or what went wrong.
        /// </summary>
        public override object Execute(string args)
        {
            // "get player.Position.X" parses to player . Position . X; dropping the dots leaves
            // player, Position, X.
            string[] path = ParseArguments(args).Where(p => p != ".").ToArray();
            if (path.Length == 0)
            {
                return "USAGE: get <objectID>.<path>";
            }

            // A single part that matches no object returns null, which the console shows as
            // "null".
            object result = FindObject(path[0]);
            for (int i = 1; i < path.Length; i++)
            {
                if (result == null)
                {
                    return path[i - 1] + " was null";
                }
                // A member that does not exist is reported here; a member whose value is null is
                // reported on the next step.
                if (GetMember(result, path[i]) == null)
                {
                    return result.ToString() + "." + path[i] + " was null";
                }
                result = GetValue(result, path[i], null);
            }
            return result;
        }
    }
}
