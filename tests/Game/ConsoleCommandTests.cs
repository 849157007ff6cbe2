/*
 * Builds the game's console and state machine and loads the scripts, then sends console commands
 * in two ways: typed key by key through fresh InputHelpers, or executed directly. Each command
 * must change the state machine's player or battle-scale table, and the console's last line is
 * taken as the reply. Dispose removes both components from the shared test game, so the next test
 * starts without them.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using NothingEngine;
using NothingEngine.Console;
using NothingEngine.Scripting;
using Tower_Defense.Scenes;
using Tower_Defense.State_Machine;
using Xunit;

namespace KnightsOfJadora.Tests.TowerDefense
{
    public class ConsoleCommandTests : IDisposable
    {
        private ConsoleManager console;
        private StateMachine stateMachine;

        /// <summary>
        /// The game's console and state machine, and the scripts SplashScene makes once the player has pressed Start.
        /// </summary>
        public ConsoleCommandTests()
        {
            Assert.NotNull(TestGame.Game);
            console = new ConsoleManager("console", new Type[] { typeof(StateMachine) });
            stateMachine = new StateMachine("stateMachine");
            new ScriptManager(new Type[] { typeof(SplashScene) }, new string[] { "Tower_Defense.Scripting.Scripts" }, true);
        }

        public void Dispose()
        {
            TestGame.Game.Components.Remove(stateMachine);
            TestGame.Game.Components.Remove(console);
            console.Dispose();
        }

        /// <summary>
        /// Runs one command line and returns the newest console line, which the tests treat as the
        /// command's reply.
        /// </summary>
        private string Reply(string line)
        {
            console.Execute(line);
            return console.Lines.Last();
        }

        /// <summary>
        /// One key pressed, as the game's one InputHelper would see it (its typing mode carried over), then the console's update.
        /// </summary>
        private InputHelper Press(Keys key)
        {
            // Read from the InputHelper service before the new helper is built, so the flag comes
            // from the previous key press.
            bool typing = Component.GetService<InputHelper>() != null && Component.GetService<InputHelper>().InTypingMode;
            InputHelper inputHelper = new InputHelper(new KeyboardState(key), null, new KeyboardState(), null, null);
            inputHelper.InTypingMode = typing;
            // The console reads the pressed key in its Update, so each key needs its own Update
            // call.
            console.Update(new GameTime());
            return inputHelper;
        }

        [Fact]
        public void SetGoldTypedAtTheConsoleSetsThePlayersGold()
        {
            Press(Keys.OemTilde);
            Assert.True(stateMachine.ConsoleUp);
            foreach (char c in "setgold 500")
            {
                // Maps each character to a key: a space to Space, a digit d to D0 + d, a
                // lower-case letter to A plus its offset. For example '5' gives Keys.D5 and 's'
                // gives Keys.S. Only lower-case letters, digits and spaces are handled.
                Press(c == ' ' ? Keys.Space : char.IsDigit(c) ? Keys.D0 + (c - '0') : Keys.A + (c - 'a'));
            }
            InputHelper inputHelper = Press(Keys.Enter);

            Assert.Equal(500, stateMachine.Player.Gold);
            // The console echoes the command after a "> " prefix, then prints the reply, and
            // nothing else is written.
            Assert.Equal(new[] { "> setgold 500", "Gold Set" }, console.Lines);
            // Once the command has been handled, the helper that carried Enter no longer reports
            // Enter as down.
            Assert.False(inputHelper.CheckKeyboardState(Keys.Enter, KeyState.Down));
            Press(Keys.OemTilde);
            Assert.False(stateMachine.ConsoleUp);
        }

        [Fact]
        public void SetExpSetsThePlayersExperience()
        {
            Assert.Equal("Exp Set", Reply("setexp 1200"));
            Assert.Equal(1200, stateMachine.Player.CurrentExpTotal);
        }

        [Fact]
        public void SetBScaleSetsTheBattlesMonsterScale()
        {
            Assert.Equal("Scale Set", Reply("setbscale Kaz2 3.5"));
            Assert.Equal(3.5f, stateMachine.GetBattleScale("Kaz2"));
        }

        [Fact]
        public void SetBackgroundColorOutsideABattleAnswersWithTheError()
        {
            // Outside a battle, this command answers with an ERROR line.
            Assert.StartsWith("ERROR: ", Reply("setbackgroundcolor 10 20 30"));
        }
    }
}
