/*
 * Drives the console through commands and checks its replies: findobject, get along a dotted path,
 * SetValue on fields and properties, and a trace that prints a value on each thread tick until it
 * is stopped. Each test has its own console, which is removed from the game's components and
 * disposed afterwards.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using NothingEngine.Console;
using NothingEngine.Console.Commands;
using NothingEngine.Threading;
using Xunit;

namespace KnightsOfJadora.Tests.Engine
{
    public class ConsoleTests : IDisposable
    {
        private ConsoleManager console;

        public ConsoleTests()
        {
            Assert.NotNull(TestGame.Game);
            // No extra command types are passed, and the commands used here still work.
            console = new ConsoleManager("console", new Type[0]);
        }

        public void Dispose()
        {
            TestGame.Game.Components.Remove(console);
            console.Dispose();
        }

        private string Reply(string line)
        {
            console.Execute(line);
            // A command's reply is the console's last line.
            return console.Lines.Last();
        }

        [Fact]
        public void FindObjectAnswersWithTheObjectOfTheId()
        {
            Assert.Equal(typeof(ConsoleManager).FullName, Reply("findobject console"));
            // An unknown id is answered with the text null.
            Assert.Equal("null", Reply("findobject nobody"));
        }

        [Fact]
        public void GetAnswersWithTheValueThePathNames()
        {
            console.Position = new Vector3(1, 2, 3);

            Assert.Equal("2", Reply("get console.Position.Y"));
            // A missing member is reported with its owner's type and the member's name.
            Assert.Equal(typeof(ConsoleManager).FullName + ".Nothing was null", Reply("get console.Nothing"));
        }

        [Fact]
        public void SetValueParsesTheTextIntoNumericFieldsAndProperties()
        {
            Tracer tracer = new Tracer("console.Position.X", 0, null);

            // The reply gives the object's text, the member and the value; the text 5 is parsed
            // into the int field.
            Assert.Equal("Set " + tracer + ".runningThread=5 Successfully", ConsoleCommand.SetValue(tracer, "runningThread", "5"));
            Assert.Equal(5, tracer.runningThread);
            Assert.Equal("Set " + console + ".UpdateOrder=7 Successfully", ConsoleCommand.SetValue(console, "UpdateOrder", "7"));
            Assert.Equal(7, console.UpdateOrder);
        }

        [Fact]
        public void TraceShowsTheValueEveryTickUntilStopped()
        {
            ThreadManager threads = new ThreadManager();
            // Read before the trace starts, so it is the id the new trace thread gets.
            int id = threads.ThreadCount;
            console.Position = new Vector3(7, 0, 0);

            // Traces console.Position.X every 0.1 seconds.
            Assert.Equal("Trace Started: " + id, Reply("trace 0.1 console.Position.X"));
            threads.Update(new GameTime(TimeSpan.Zero, TimeSpan.Zero));
            // The tick at 100 ms prints the value; after Position changes, the tick at 200 ms
            // prints the new one.
            threads.Update(new GameTime(TimeSpan.FromMilliseconds(100), TimeSpan.Zero));
            Assert.Equal("console.Position.X = 7", console.Lines.Last());
            console.Position = new Vector3(8, 0, 0);
            threads.Update(new GameTime(TimeSpan.FromMilliseconds(200), TimeSpan.Zero));
            Assert.Equal("console.Position.X = 8", console.Lines.Last());

            Assert.Equal("Thread Stopped", Reply("trace stop " + id));
            threads.Update(new GameTime(TimeSpan.FromMilliseconds(300), TimeSpan.Zero));
            // After the stop, the tick at 300 ms adds no line.
            Assert.Equal("Thread Stopped", console.Lines.Last());

            // The thread manager is a game component and is removed so that it does not stay in
            // the shared game.
            TestGame.Game.Components.Remove(threads);
        }
    }
}
