/*
 * Checks the opening of the shared game, which StartTestsFirst runs before the other test classes:
 * Logo, then a Splash that waits for a key, where Enter takes the keyboard as player one and opens
 * the Menu with its five buttons.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using NothingEngine;
using NothingEngine.Scenes;
using NothingEngine.User_Interface;
using Tower_Defense.Scenes;
using Tower_Defense.State_Machine;
using Xunit;

namespace KnightsOfJadora.Tests.GameFlow
{
    public class StartTests
    {
        [Fact]
        public void EnterOnTheSplashScreenMakesTheKeyboardThePlayerAndOpensTheMenu()
        {
            Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Splash));
            SceneManager sceneManager = Component.GetService<SceneManager>();
            Assert.IsType<LogoScene>(sceneManager.LastScene);
            Assert.IsType<SplashScene>(sceneManager.CurrentScene);

            // Five more frames must leave Splash showing, so it does not move on by itself.
            PlayedGame.RunFrames(5);
            Assert.Equal(StateMachine.Scenes.Splash, PlayedGame.CurrentScene);

            PlayedGame.Press(Keys.Enter);
            Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Menu));

            InputHelper inputHelper = Component.GetService<InputHelper>();
            // A keyboard Enter must set player one with no controller.
            Assert.Equal(PlayerIndex.One, inputHelper.CurrentPlayer);
            Assert.False(inputHelper.UsingController);
            MenuScene menu = Assert.IsType<MenuScene>(sceneManager.CurrentScene);
            Assert.All(new[] { "NewGameButton", "ContinueGameButton", "OptionsButton", "UnlockFullGameButton", "ExitGameButton" },
                id => Assert.IsType<Button>(menu.FindObject(id)));
        }
    }
}
