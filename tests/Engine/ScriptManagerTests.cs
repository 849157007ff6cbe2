/*
 * Defines a script in a namespace the script manager is told to search. It checks that the manager
 * finds the script by its id and that argument parsing splits on commas and spaces.
 */
using System;
using NothingEngine.Scripting;
using Xunit;

namespace KnightsOfJadora.Tests.Scripting.Scripts
{
    public class EchoScript : ScriptBase
    {
        public EchoScript() : base("Echo") { }

        public override object Execute(string args)
        {
            ScriptData data = new ScriptData();
            data.ReturnType = typeof(string[]);
            // The parsed arguments are returned as the data, with string[] recorded as their type.
            data.Data = ParseArguments(args);
            return data;
        }
    }
}

namespace KnightsOfJadora.Tests.Engine
{
    public class ScriptManagerTests
    {
        [Fact]
        public void ScriptsInTheNamedNamespacesAreFoundByTheirId()
        {
            // The namespace is given without the KnightsOfJadora prefix, and EchoScript is still
            // expected to be found.
            ScriptManager manager = new ScriptManager(new Type[] { typeof(ScriptManagerTests) }, new string[] { "Tests.Scripting.Scripts" });

            Assert.Contains("Echo", manager.Names);
            // A comma and a double space both separate arguments, and no empty entries may remain.
            ScriptData result = (ScriptData)manager["Echo"].Execute("CalM, Del1  Kaz1");
            Assert.Equal(new[] { "CalM", "Del1", "Kaz1" }, (string[])result.Data);
        }
    }
}
