/*
 * Checks that ChangeConversationEntity splits its argument string into names: a quoted name keeps
 * its inner space and loses its quotes, and the bare word null stays as text.
 */
using Tower_Defense.Scripting.Scripts;
using Xunit;

namespace KnightsOfJadora.Tests.TowerDefense
{
    public class ConversationScriptTests
    {
        [Fact]
        public void ChangeConversationEntityTakesNamesInSingleOrDoubleQuotesWithoutTheQuotes()
        {
            Assert.Equal(new[] { "Goblin Chief", "Orc Warlord", "null" },
                new ChangeConversationEntity().ParseArguments("'Goblin Chief' \"Orc Warlord\" null"));
        }
    }
}
