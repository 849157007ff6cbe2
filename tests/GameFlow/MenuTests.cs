/*
 * Plays through the main menu and the screens it leads to: Press Start, Buy It Now in trial mode,
 * the intro pages, the options and the two picture viewers. It uses PlayedGame's input and frame
 * calls and checks scenes, private fields and the saved options file. Each test begins with
 * ToMenu, which brings the shared game back from whatever scene it was left in. Reach waits for a
 * scene and then 60 more frames before the next key is pressed. Choose presses Down until a button
 * is selected, and the assert helpers compare the options with the audio engine's category volumes
 * and with Options.xml.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using NothingEngine;
using NothingEngine.Managers;
using NothingEngine.Scenes;
using NothingEngine.User_Interface;
using Tower_Defense.Scenes;
using Tower_Defense.State_Machine;
using Xunit;
using Scenes = Tower_Defense.State_Machine.StateMachine.Scenes;

namespace KnightsOfJadora.Tests.GameFlow
{
    public class MenuTests
    {
        [Fact]
        public void MenuEscapeShowsPressStartExitInTrialShowsBuyItNowAndNewGameShowsTheIntroPagesThenTheMap()
        {
            MenuScene menu = ToMenu();

            // Escape on the menu goes back to the Press Start screen, and Enter there returns to
            // the menu.
            PlayedGame.Press(Keys.Escape);
            Assert.Equal(Scenes.Splash, PlayedGame.CurrentScene);
            PlayedGame.Press(Keys.Enter);
            Assert.True(Reach(Scenes.Menu));

            // In trial mode Exit Game shows Buy It Now, whose Escape asks the game to exit: the platform's run loop would
            // end, a loop this test's game does not run, so it plays on.
            Choose(menu, "ExitGameButton");
            PlayedGame.Press(Keys.Enter);
            Assert.True(Reach(Scenes.BuyItNow));
            // Reads the framework platform's private _isExiting flag: it is 0 before Escape and 1
            // after Escape asks to exit. It is then set back to 0 so the game keeps playing.
            object platform = Field(PlayedGame.Game, "Platform");
            FieldInfo exiting = platform.GetType().GetField("_isExiting", BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.Equal(0, (int)exiting.GetValue(platform));
            PlayedGame.Press(Keys.Escape);
            Assert.Equal(1, (int)exiting.GetValue(platform));
            exiting.SetValue(platform, 0);

            // Bought, the game leaves Buy It Now for the Menu, which drops its Unlock button; in trial mode again, it has it.
            Guide.SetTrialModeForTest(false);
            try
            {
                // finally turns trial mode back on even if an assert fails, so whatever runs next
                // starts in trial mode.
                Assert.True(Reach(Scenes.Menu));
                Assert.Null(menu.FindObject("UnlockFullGameButton"));
            }
            finally
            {
                Guide.SetTrialModeForTest(true);
            }
            // Two frames in trial mode are enough for the menu to show its Unlock button again.
            PlayedGame.RunFrames(2);
            Assert.IsType<Button>(menu.FindObject("UnlockFullGameButton"));

            Choose(menu, "NewGameButton");
            PlayedGame.Press(Keys.Enter);
            Assert.True(Reach(Scenes.Intro));
            // Enters for pages 1 to 3 stay on Intro; the fourth Enter, after the loop, reaches
            // Map.
            for (int page = 1; page < 4; page++)
            {
                PlayedGame.Press(Keys.Enter);
                Assert.Equal(Scenes.Intro, PlayedGame.CurrentScene);
            }
            PlayedGame.Press(Keys.Enter);
            Assert.Equal(Scenes.Map, PlayedGame.CurrentScene);
            Assert.IsType<MapScene>(Component.GetService<SceneManager>().CurrentScene);
        }

        [Fact]
        public void OptionsLevelsSetTheAudioCategoriesRestoreDefaultsAndSaveWritesTheOptionsTheStartReads()
        {
            HelpAndOptionsScene help = ToHelpAndOptions(ToMenu());
            Choose(help, "OptionsButton");
            PlayedGame.Press(Keys.Enter);
            Assert.True(Reach(Scenes.Options));
            StateMachine stateMachine = Component.GetService<StateMachine>();
            // Music Level, Effects Level, Restore Defaults, Save
            List<Button> rows = (List<Button>)Field(Component.GetService<SceneManager>().CurrentScene, "buttons");

            // Restore Defaults comes first so the level steps start from 0.5 and 0.5, whatever an
            // earlier run saved.
            Choose(rows, 2);
            PlayedGame.Press(Keys.Enter);
            AssertLevels(0.5, 0.5);
            Choose(rows, 0);
            // Each Right or Left changes a level by 0.1: one Right takes music from 0.5 to 0.6,
            // and two Lefts take effects from 0.5 to 0.3.
            PlayedGame.Press(Keys.Right);
            AssertLevels(0.6, 0.5);
            Choose(rows, 1);
            PlayedGame.Press(Keys.Left);
            PlayedGame.Press(Keys.Left);
            AssertLevels(0.6, 0.3);

            Choose(rows, 2);
            PlayedGame.Press(Keys.Enter);
            AssertLevels(0.5, 0.5);
            // The file is read here as well, and after Restore Defaults it holds 0.5 and 0.5.
            AssertOptionsFile(0.5, 0.5);

            // Starting from the defaults, one Right and one Left give 0.6 and 0.4. Save (row 3)
            // returns to Help and Options, and the file then holds those values.
            Choose(rows, 0);
            PlayedGame.Press(Keys.Right);
            Choose(rows, 1);
            PlayedGame.Press(Keys.Left);
            Choose(rows, 3);
            PlayedGame.Press(Keys.Enter);
            Assert.True(Reach(Scenes.HelpAndOptions));
            AssertOptionsFile(0.6, 0.4);

            // A new start: no options yet and the categories at full volume, until the start reads the saved file.
            stateMachine.Options = null;
            Component.GetService<AudioManager>().SetCatagoryVolume("Music", 1f);
            Component.GetService<AudioManager>().SetCatagoryVolume("Effects", 1f);
            // SetupOptions must fill Options again and put the saved levels back into both
            // categories; otherwise AssertLevels fails on null options or on volumes of 1.0.
            stateMachine.SetupOptions();
            AssertLevels(0.6, 0.4);

            PlayedGame.Press(Keys.Escape);
            Assert.True(Reach(Scenes.Menu));
        }

        [Fact]
        public void HowToPlayAndBestiaryPageThroughTheirPicturesAndReturn()
        {
            HelpAndOptionsScene help = ToHelpAndOptions(ToMenu());
            ImageViewer viewer = Component.GetService<ImageViewer>();
            // Both pages use the one ImageViewer service, so the same loop body checks each of
            // them.
            foreach (KeyValuePair<string, Scenes> page in new Dictionary<string, Scenes>
                { { "HowToPlayButton", Scenes.HowToPlay }, { "BestiaryButton", Scenes.Bestiary } })
            {
                Choose(help, page.Key);
                PlayedGame.Press(Keys.Enter);
                Assert.True(Reach(page.Value));
                Assert.True(viewer.Visible && viewer.Enabled);
                int count = viewer.ImageData.ContentFiles.Count;
                Assert.True(count > 1);
                Assert.Equal(0, viewer.CurrentImageIndex);
                Assert.NotNull(viewer.CurrentImage);

                PlayedGame.Press(Keys.Right);
                Assert.Equal(1, viewer.CurrentImageIndex);
                // After one Right the index is 1. count more Rights stop at the last image, count
                // - 1; with 5 images the index stops at 4 and does not wrap.
                for (int i = 0; i < count; i++)
                {
                    PlayedGame.Press(Keys.Right);
                }
                Assert.Equal(count - 1, viewer.CurrentImageIndex);
                PlayedGame.Press(Keys.Left);
                Assert.Equal(count - 2, viewer.CurrentImageIndex);
                Assert.NotNull(viewer.CurrentImage);

                PlayedGame.Press(Keys.Escape);
                Assert.True(Reach(Scenes.HelpAndOptions));
                // Leaving a page hides and disables the viewer, so it cannot take input on Help
                // and Options.
                Assert.False(viewer.Visible || viewer.Enabled);

                // The pad's B button returns as well.
                Choose(help, page.Key);
                PlayedGame.Press(Keys.Enter);
                Assert.True(Reach(page.Value));
                // A pad state with only B pressed and both sticks and triggers at zero.
                PlayedGame.Press(new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.B));
                Assert.True(Reach(Scenes.HelpAndOptions));
                Assert.False(viewer.Visible || viewer.Enabled);
            }

            Choose(help, "BackButton");
            PlayedGame.Press(Keys.Enter);
            Assert.True(Reach(Scenes.Menu));
        }

        /// <summary>
        /// Brings the game to the Menu from where another test left it: the start, the Press Start screen, the Menu, or
        /// the Map or a battle (cancelling a conversation, then through the pause menu's Main Menu and its Yes).
        /// </summary>
        internal static MenuScene ToMenu()
        {
            Scenes scene = PlayedGame.CurrentScene;
            // From Logo this first waits for Splash; Enter then leaves the Press Start screen.
            if (scene == Scenes.Logo || scene == Scenes.Splash)
            {
                Assert.True(PlayedGame.RunUntil(Scenes.Splash));
                PlayedGame.Press(Keys.Enter);
            }
            else if (scene == Scenes.Map || scene == Scenes.Game || scene == Scenes.Pause)
            {
                // Up to three Escapes: one may close a conversation on the map and another pauses.
                // Pause itself needs none, so the loop stops at once.
                for (int i = 0; i < 3 && PlayedGame.CurrentScene != Scenes.Pause; i++)
                {
                    PlayedGame.Press(Keys.Escape);
                }
                // ExitGameButton is the pause menu's Main Menu entry. Enter asks for confirmation,
                // Left moves to Yes and the second Enter picks it.
                Choose((Scene)Component.GetService<SceneManager>().CurrentScene, "ExitGameButton");
                PlayedGame.Press(Keys.Enter);
                PlayedGame.Press(Keys.Left);
                PlayedGame.Press(Keys.Enter);
            }
            // When the game is already on the menu, neither branch runs and Reach only waits out
            // the frames.
            Assert.True(Reach(Scenes.Menu));
            return Assert.IsType<MenuScene>(Component.GetService<SceneManager>().CurrentScene);
        }

        private static HelpAndOptionsScene ToHelpAndOptions(MenuScene menu)
        {
            Choose(menu, "OptionsButton");
            PlayedGame.Press(Keys.Enter);
            Assert.True(Reach(Scenes.HelpAndOptions));
            return Assert.IsType<HelpAndOptionsScene>(Component.GetService<SceneManager>().CurrentScene);
        }

        /// <summary>
        /// Runs until the scene shows, then until its fade in is over.
        /// </summary>
        private static bool Reach(Scenes scene)
        {
            bool reached = PlayedGame.RunUntil(scene);
            // The 60 frames run even if RunUntil failed. The result needs both that RunUntil
            // succeeded and that the scene is still current afterward, so a scene that only
            // flashes past fails.
            PlayedGame.RunFrames(60);
            return reached && PlayedGame.CurrentScene == scene;
        }

        /// <summary>
        /// Presses Down until the scene's button is selected.
        /// </summary>
        private static void Choose(Scene scene, string buttonId)
        {
            // Assert.IsType fails if the id is missing or is not a Button, and the last assert
            // fails if eight Downs never select it.
            Button button = Assert.IsType<Button>(scene.FindObject(buttonId));
            for (int i = 0; i < 8 && !button.isSelected; i++)
            {
                PlayedGame.Press(Keys.Down);
            }
            Assert.True(button.isSelected);
        }

        private static void Choose(List<Button> rows, int row)
        {
            // The loop is bounded by the number of rows, enough for one full cycle if Down wraps;
            // with four rows, going from row 0 to row 3 takes three presses.
            for (int i = 0; i < rows.Count && !rows[row].isSelected; i++)
            {
                PlayedGame.Press(Keys.Down);
            }
            Assert.True(rows[row].isSelected);
        }

        private static object Field(object owner, string name)
        {
            // Returns the raw value for the caller to cast, and searches base classes for the same
            // reason as the typed reader in MapTests.
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null)
                {
                    return field.GetValue(owner);
                }
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        /// <summary>
        /// The options the state machine holds, and the volumes of the XACT categories.
        /// </summary>
        private static void AssertLevels(double music, double effects)
        {
            OptionsData options = Component.GetService<StateMachine>().Options;
            // Values are compared to 3 decimal places because levels reached in 0.1 steps are not
            // exact in floating point. Each category's volume is read from the first element of
            // the XACT category's private _volume array.
            Assert.Equal(music, options.MusicLevel, 3);
            Assert.Equal(effects, options.EffectsLevel, 3);
            AudioEngine engine = (AudioEngine)Field(Component.GetService<AudioManager>(), "audioengine");
            Assert.Equal(music, ((float[])Field(engine.GetCategory("Music"), "_volume"))[0], 3);
            Assert.Equal(effects, ((float[])Field(engine.GetCategory("Effects"), "_volume"))[0], 3);
        }

        private static void AssertOptionsFile(double music, double effects)
        {
            // The path is StorageDevice.RootFolder plus the "Knights Of Jadora SaveData"
            // container. The (double) cast parses the element's text and throws if the element is
            // missing.
            XElement options = XElement.Load(Path.Combine(StorageDevice.RootFolder, "Knights Of Jadora SaveData", "Options.xml"));
            Assert.Equal(music, (double)options.Element("MusicLevel"), 3);
            Assert.Equal(effects, (double)options.Element("EffectsLevel"), 3);
        }
    }
}
