/*
 * Checks that ParseArguments drops the command's name, splits the rest into names and the
 * operators . and =, keeps the operators as items, ignores doubled spaces, and gives nothing when
 * no arguments follow.
 */
using NothingEngine.Console.Commands;
using Xunit;

namespace KnightsOfJadora.Tests.Engine
{
    public class ConsoleCommandTests
    {
        [Fact]
        public void ArgumentsDropTheCommandNameAndSplitOnOperators()
        {
            FindObjectCommand command = new FindObjectCommand();

            Assert.Equal(new[] { "stateMachine", ".", "Player" }, command.ParseArguments("findobject stateMachine.Player"));
            Assert.Equal(new[] { "gold", "=", "500" }, command.ParseArguments("findobject  gold=500"));
            Assert.Equal(new[] { "player", ".", "Gold", "=", "500" }, command.ParseArguments("findobject player.Gold=500"));
            Assert.Empty(command.ParseArguments("findobject"));
        }
    }
}
