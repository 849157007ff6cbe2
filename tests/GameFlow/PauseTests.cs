/*
 * Drives the single shared game from PlayedGame through its pause menu on the keyboard, checking
 * where each button leads and what it keeps or restores. The helpers build on each other: Choose
 * moves the selection and presses Enter, Answer settles a Yes/No box, EndConversation escapes a
 * playing conversation, ToMenu reaches the Menu from the start screens or the Map, and NewGame
 * goes from there through the Intro to the Map. Each test continues from wherever earlier tests
 * left the game, so the helpers first look at the current scene. The second test writes and
 * deletes save files under the XNA_STORAGE_ROOT folder, with trial mode off only inside a try
 * block that turns it back on.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using NothingEngine;
using NothingEngine.Scenes;
using NothingEngine.User_Interface;
using Tower_Defense.Objects;
using Tower_Defense.Scenes;
using Tower_Defense.State_Machine;
using Xunit;

namespace KnightsOfJadora.Tests.GameFlow
{
    public class PauseTests
    {
        private static SceneManager Scenes
        {
            get { return Component.GetService<SceneManager>(); }
        }

        private static StateMachine State
        {
            get { return Component.GetService<StateMachine>(); }
        }

        /// <summary>
        /// A missing object, or one that is not a Button, counts as not selected, so Choose keeps
        /// pressing instead of failing on a null.
        /// </summary>
        private static bool IsSelected(Scene scene, string buttonId)
        {
            Button button = scene.FindObject(buttonId) as Button;
            return button != null && button.isSelected;
        }

        /// <summary>
        /// Moves the selection of the menu or pause menu down (or up) to the button and presses Enter on it.
        /// </summary>
        private static void Choose(string buttonId, Keys move = Keys.Down)
        {
            // The scene is read once, before any key is pressed, so every lookup in the loop
            // searches this scene even if a press changes the current one.
            Scene scene = Scenes.CurrentScene;
            // At most six presses, stopping as soon as the button is selected, so a button already
            // selected gets none; if six are not enough, the assert fails with the button id as
            // its message.
            for (int i = 0; i < 6 && !IsSelected(scene, buttonId); i++)
            {
                PlayedGame.Press(move);
            }
            Assert.True(IsSelected(scene, buttonId), buttonId);
            PlayedGame.Press(Keys.Enter);
        }

        /// <summary>
        /// Answers the pause menu's Yes/No box: Left selects Yes, Right selects No.
        /// </summary>
        private static void Answer(Keys yesOrNo)
        {
            // The key moves the box's selection and Enter confirms it; the callers pass Left for
            // Yes and Right for No.
            PlayedGame.Press(yesOrNo);
            PlayedGame.Press(Keys.Enter);
        }

        private static void EndConversation()
        {
            // Escape is pressed up to five times while the map scene's player field is non-null,
            // and the Null assert fails if that is not enough; the cast throws unless the current
            // scene is a MapScene.
            for (int i = 0; i < 5 && ((MapScene)Scenes.CurrentScene).player != null; i++)
            {
                PlayedGame.Press(Keys.Escape);
            }
            Assert.Null(((MapScene)Scenes.CurrentScene).player);
        }

        /// <summary>
        /// From the start screens, the Menu or the Map (through Pause and Main Menu), to the Menu.
        /// </summary>
        private static void ToMenu()
        {
            // Enter is pressed only once Splash shows, so a game still at its Logo is first run
            // until Splash.
            if (PlayedGame.CurrentScene == StateMachine.Scenes.Logo || PlayedGame.CurrentScene == StateMachine.Scenes.Splash)
            {
                Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Splash));
                PlayedGame.Press(Keys.Enter);
            }
            else if (PlayedGame.CurrentScene == StateMachine.Scenes.Map)
            {
                // On the Map any conversation is ended first so that Escape opens Pause; other
                // scenes, such as the Menu itself, fall through to the final wait.
                EndConversation();
                PlayedGame.Press(Keys.Escape);
                Assert.Equal(StateMachine.Scenes.Pause, PlayedGame.CurrentScene);
                Choose("ExitGameButton");
                Answer(Keys.Left);
            }
            Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Menu));
        }

        /// <summary>
        /// New Game from the Menu, through the Intro pages, to the Map with its first hook conversation playing.
        /// </summary>
        private static void NewGame()
        {
            ToMenu();
            Choose("NewGameButton", Keys.Up);
            Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Intro));
            // Four Enter presses pass the Intro pages; RunUntil then allows the Map up to its
            // frame limit.
            for (int i = 0; i < 4; i++)
            {
                PlayedGame.Press(Keys.Enter);
            }
            Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Map));
        }

        [Fact]
        public void PauseFromABattleQuitsToTheMapAndFromTheMapResumesOffersHelpAndLeavesForTheMenu()
        {
            NewGame();
            // After NewGame a conversation is playing on the Map; Enter is pressed up to ten times
            // until the Game scene shows, then RunUntil waits out any fade.
            for (int i = 0; i < 10 && PlayedGame.CurrentScene != StateMachine.Scenes.Game; i++)
            {
                PlayedGame.Press(Keys.Enter);
            }
            Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Game));
            GameScene battle = (GameScene)Scenes.CurrentScene;
            Assert.True(State.BattleRunning);
            // Gold goes 500 below and exp 70 above the battle's starting values so that quitting
            // can be checked to put both back.
            State.Player.Gold = battle.StartingGold - 500;
            State.Player.CurrentExpTotal = battle.StartingExp + 70;

            PlayedGame.Press(Keys.Escape);
            Assert.Equal(StateMachine.Scenes.Pause, PlayedGame.CurrentScene);
            PauseScene pause = (PauseScene)Scenes.CurrentScene;
            // During a battle Pause must offer QuitButton and not UpgradeStatsButton; the reverse
            // is checked on the Map further down.
            Assert.NotNull(pause.FindObject("QuitButton"));
            Assert.Null(pause.FindObject("UpgradeStatsButton"));
            Choose("ResumeGameButton");
            Assert.Equal(StateMachine.Scenes.Game, PlayedGame.CurrentScene);
            // Resume must return the very same GameScene instance, so the battle was kept rather
            // than rebuilt.
            Assert.Same(battle, Scenes.CurrentScene);

            PlayedGame.Press(Keys.Escape);
            Choose("QuitButton");
            // No on the quit box must leave Pause showing and the battle running; Yes then ends
            // it, reaches the Map and restores the starting gold and exp stored on the battle.
            Answer(Keys.Right);
            Assert.Equal(StateMachine.Scenes.Pause, PlayedGame.CurrentScene);
            Assert.True(State.BattleRunning);
            Choose("QuitButton");
            Answer(Keys.Left);
            Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Map));
            Assert.False(State.BattleRunning);
            Assert.Equal(battle.StartingGold, State.Player.Gold);
            Assert.Equal(battle.StartingExp, State.Player.CurrentExpTotal);

            EndConversation();
            PlayedGame.Press(Keys.Escape);
            Assert.Equal(StateMachine.Scenes.Pause, PlayedGame.CurrentScene);
            // The PauseScene captured during the battle is queried again; its buttons must now be
            // the Map's set.
            Assert.NotNull(pause.FindObject("UpgradeStatsButton"));
            Assert.Null(pause.FindObject("QuitButton"));
            // Escape on Pause goes straight back to the Map.
            PlayedGame.Press(Keys.Escape);
            Assert.Equal(StateMachine.Scenes.Map, PlayedGame.CurrentScene);

            PlayedGame.Press(Keys.Escape);
            Choose("HelpAndOptions");
            Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.HelpAndOptions));
            PlayedGame.Press(Keys.Escape);
            Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Pause));

            Choose("ExitGameButton");
            // After No, twenty frames pass so that a delayed change of scene would show before Yes
            // is given.
            Answer(Keys.Right);
            PlayedGame.RunFrames(20);
            Assert.Equal(StateMachine.Scenes.Pause, PlayedGame.CurrentScene);
            Choose("ExitGameButton");
            Answer(Keys.Left);
            Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Menu));
        }

        [Fact]
        public void SaveAndLoadAreDisabledInTrialAndOtherwiseSaveRestoreFromPauseAndContinueGameAndDeleteGames()
        {
            NewGame();
            EndConversation();
            // The storage root is the folder PlayedGame made for this run; saves already there are
            // recorded so that only new files are compared.
            string folder = Path.Combine(Environment.GetEnvironmentVariable("XNA_STORAGE_ROOT"), "Knights Of Jadora SaveData");
            Directory.CreateDirectory(folder);
            string[] savesBefore = Directory.GetFiles(folder, "save*.sav");

            // Console output is redirected to capture the trial-mode messages; the finally
            // restores the original writer even if a press throws.
            TextWriter console = Console.Out;
            StringWriter guide = new StringWriter();
            Console.SetOut(guide);
            try
            {
                PlayedGame.Press(Keys.Escape);
                Choose("SaveGameButton");
                Choose("LoadGameButton");
                PlayedGame.RunFrames(40);
            }
            finally
            {
                Console.SetOut(console);
            }
            // In trial mode Save and Load must leave Pause showing, print both disabled messages
            // and add no save file.
            Assert.Equal(StateMachine.Scenes.Pause, PlayedGame.CurrentScene);
            Assert.Contains("saving is disabled during trial mode", guide.ToString().ToLowerInvariant());
            Assert.Contains("loading is disabled during trial mode", guide.ToString().ToLowerInvariant());
            Assert.Equal(savesBefore, Directory.GetFiles(folder, "save*.sav"));

            // Trial mode is off only inside this try; the finally turns it back on so later tests
            // see trial mode again.
            Guide.SetTrialModeForTest(false);
            try
            {
                Choose("ResumeGameButton");
                Player player = State.Player;
                // These values go into the save and are checked again after each load by restored.
                player.Gold = 4321;
                player.CurrentExpTotal = 1234;
                player.Richard.Skills["Diplomacy"].Value = 4;
                player.Njal.Units["Griffon"].Unlocked = true;
                player.Unlockables.Add(State.GetUnlockable("StopTimeUnlockable"));
                player.UnlockableSlots[1] = State.GetUnlockable("StopTimeUnlockable");
                player.MissionsCompleted.Add("CalM");
                ((MapScene)Scenes.CurrentScene).SelectLocation("Myoria");

                PlayedGame.Press(Keys.Escape);
                Choose("SaveGameButton");
                Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Save));
                PlayedGame.Press(Keys.Enter);
                PlayedGame.RunFrames(5);
                // Exactly one new save file must appear, named save plus the count of earlier
                // saves in four digits: with two earlier saves it is save0002.sav; fileInfo.dat
                // must list it.
                string saveFile = Path.GetFileName(Assert.Single(Directory.GetFiles(folder, "save*.sav").Except(savesBefore)));
                Assert.Equal("save" + savesBefore.Length.ToString("D4") + ".sav", saveFile);
                Assert.Contains("<string>StopTimeUnlockable</string>", File.ReadAllText(Path.Combine(folder, saveFile)));
                Assert.Contains("<FileName>" + saveFile + "</FileName>", File.ReadAllText(Path.Combine(folder, "fileInfo.dat")));
                PlayedGame.Press(Keys.Escape);
                Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Pause));

                // change overwrites every value restored checks, so a pass shows each value came
                // back from the save; restored reads State.Player afresh instead of relying on the
                // captured player.
                Action change = () =>
                {
                    player = State.Player;
                    player.Gold = 10;
                    player.CurrentExpTotal = 20;
                    player.Richard.Skills["Diplomacy"].Value = 1;
                    player.Njal.Units["Griffon"].Unlocked = false;
                    player.Unlockables.Remove(State.GetUnlockable("StopTimeUnlockable"));
                    player.UnlockableSlots[1] = null;
                    player.MissionsCompleted.Clear();
                    player.LastTownName = "Caldonia";
                };
                Action restored = () =>
                {
                    Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Map));
                    player = State.Player;
                    Assert.Equal(4321, player.Gold);
                    Assert.Equal(1234, player.CurrentExpTotal);
                    Assert.Equal(4, player.Richard.Skills["Diplomacy"].Value);
                    Assert.True(player.Njal.Units["Griffon"].Unlocked);
                    Assert.Contains(State.GetUnlockable("StopTimeUnlockable"), player.Unlockables);
                    Assert.Same(State.GetUnlockable("StopTimeUnlockable"), player.UnlockableSlots[1]);
                    Assert.Equal(new[] { "CalM" }, player.MissionsCompleted);
                    Assert.Equal("Myoria", player.LastTownName);
                };

                change();
                Choose("LoadGameButton");
                Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Load));
                // Two Enter presses in the Load scene must bring the Map with the saved values.
                PlayedGame.Press(Keys.Enter);
                PlayedGame.Press(Keys.Enter);
                restored();

                change();
                ToMenu();
                // Continue from the Menu must open the same Load scene and load the same save.
                Choose("ContinueGameButton");
                Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Load));
                PlayedGame.Press(Keys.Enter);
                PlayedGame.Press(Keys.Enter);
                restored();

                EndConversation();
                PlayedGame.Press(Keys.Escape);
                Choose("LoadGameButton");
                Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Load));
                // One Delete and Enter per save file present; afterwards no save file and no
                // FileName entry in fileInfo.dat may remain.
                int saves = Directory.GetFiles(folder, "save*.sav").Length;
                for (int i = 0; i < saves; i++)
                {
                    PlayedGame.Press(Keys.Delete);
                    PlayedGame.Press(Keys.Enter);
                }
                Assert.Empty(Directory.GetFiles(folder, "save*.sav"));
                Assert.DoesNotContain("<FileName>", File.ReadAllText(Path.Combine(folder, "fileInfo.dat")));
                // With no saves left, two more Enter presses must leave the Load scene showing.
                PlayedGame.Press(Keys.Enter);
                PlayedGame.Press(Keys.Enter);
                PlayedGame.RunFrames(5);
                Assert.Equal(StateMachine.Scenes.Load, PlayedGame.CurrentScene);
                PlayedGame.Press(Keys.Escape);
                Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Pause));
                Choose("ExitGameButton");
                Answer(Keys.Left);
                Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Menu));
            }
            finally
            {
                Guide.SetTrialModeForTest(true);
            }
            // Two frames pass with trial mode back on; the Menu must then show ContinueGameButton
            // disabled and offer UnlockFullGameButton.
            PlayedGame.RunFrames(2);
            MenuScene menu = (MenuScene)Scenes.CurrentScene;
            Assert.False(((Button)menu.FindObject("ContinueGameButton")).Enabled);
            Assert.NotNull(menu.FindObject("UnlockFullGameButton"));
        }
    }
}
