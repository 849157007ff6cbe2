/*
 * Drives a new game from the main menu onto the kingdom map with PlayedGame's key, pad and frame
 * calls, then checks the map scene by reading its private fields with reflection. Each test starts
 * with NewGameOnTheMap, which uses ToMenu to leave whatever scene an earlier test left the game
 * in, because the scenes and services come from the static Component.GetService and carry over
 * between tests. The optional callback runs while the intro pages show, so its changes are already
 * in place when the map opens. Shown, Text and Missions fold whitespace so wrapped text compares
 * as single-spaced strings, and Field searches base types so inherited private fields are found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using NothingEngine;
using NothingEngine.Objects;
using NothingEngine.Scenes;
using NothingEngine.User_Interface;
using Tower_Defense.DataTypes;
using Tower_Defense.Objects;
using Tower_Defense.Scenes;
using Tower_Defense.State_Machine;
using Tower_Defense.User_Interface;
using Xunit;

namespace KnightsOfJadora.Tests.GameFlow
{
    /// <summary>
    /// The kingdom map of a new game: its towns, info panel, conversations and the scripts they run.
    /// </summary>
    public class MapTests
    {
        [Fact]
        public void ArrowKeysMoveBetweenUnlockedTownsTheInfoPanelDescribesThemXTrainsAndEscapePauses()
        {
            // Winning the siege of Caldonia (recorded here while the intro shows) unlocks Myoria, whose hook then plays.
            NewGameOnTheMap(stateMachine => stateMachine.Player.MissionsCompleted.Add("CalM"));
            StateMachine stateMachine = Component.GetService<StateMachine>();
            MapScene map = CurrentMap();
            // map.player holds the conversation now playing; it is set here because Myoria's hook
            // opened with the map.
            Assert.NotNull(map.player);
            // Escape with a conversation open only closes the conversation; it does not pause, so
            // the scene stays Map.
            PlayedGame.Press(Keys.Escape);
            Assert.Null(map.player);
            Assert.Equal(StateMachine.Scenes.Map, PlayedGame.CurrentScene);

            // With CalM won, only Caldonia and Myoria have enabled buttons; the names are sorted
            // so the check does not depend on the order of MapLocations.
            KingdomMap kingdom = Field<KingdomMap>(map, "kingdomMap");
            Assert.Equal(new[] { "Caldonia", "Myoria" },
                kingdom.MapLocations.Where(l => l.LocationButton.Enabled).Select(l => l.LocationName).OrderBy(n => n));

            // Caldonia is selected at first. Its gold label shows earned over GoldKnownAbout, so a
            // report of 120 would read "Gold Earned: 0/120"; the > 0 check makes sure that total
            // is a real one.
            InfoPanel panel = Field<InfoPanel>(map, "infoPanel");
            Assert.Equal("Caldonia", stateMachine.Player.LastTownName);
            Assert.Equal("Caldonia", Text(panel, "nameLabel"));
            Assert.Equal("Duke Caldor", Text(panel, "leaderLabel"));
            Assert.True(stateMachine.Player.LocationReports["Caldonia"].GoldKnownAbout > 0);
            Assert.Equal("Gold Earned: 0/" + stateMachine.Player.LocationReports["Caldonia"].GoldKnownAbout, Text(panel, "goldLabel"));
            Assert.Equal("Equipment", Text(panel, "unlockableLabel"));
            Assert.Equal("Fang Bow", Text(panel, "unlockableDescriptionLabel"));
            // The unlockable icon is the lockedIcon sprite object itself, so the Fang Bow reward
            // is drawn as locked.
            Assert.Same(Field<Sprite2D>(panel, "lockedIcon"), Field<Sprite2D>(panel, "unlockableIcon"));
            Assert.Equal(new[] { "The Siege Of Caldonia: Completed" }, Missions(panel));

            // Myoria lies above Caldonia; Mercia above it and Delmoor to its right are still locked.
            PlayedGame.Press(Keys.Up);
            Assert.Equal("Myoria", stateMachine.Player.LastTownName);
            // Compares Y positions so that "above" means higher on screen, where Y is smaller.
            Assert.True(Town(kingdom, "Myoria").LocationButtonPosition.Y < Town(kingdom, "Caldonia").LocationButtonPosition.Y);
            Assert.Equal("Myoria", Text(panel, "nameLabel"));
            Assert.Equal("Lady Myra", Text(panel, "leaderLabel"));
            Assert.Equal(new[] { "The Myorian Fields: Available" }, Missions(panel));
            // Up from Myoria and Right lead only toward locked towns, and the check below shows
            // that neither press moved the selection.
            PlayedGame.Press(Keys.Up);
            PlayedGame.Press(Keys.Right);
            Assert.Equal("Myoria", stateMachine.Player.LastTownName);

            PlayedGame.Press(Keys.Down);
            Assert.Equal("Caldonia", stateMachine.Player.LastTownName);

            // The left stick goes the way of the nearest of the four directions: mostly up (and a little right) to Myoria,
            // mostly down (and a little right) back to Caldonia.
            PlayedGame.Press(LeftStick(80));
            Assert.Equal("Myoria", stateMachine.Player.LastTownName);
            PlayedGame.Press(LeftStick(-80));
            Assert.Equal("Caldonia", stateMachine.Player.LastTownName);

            // X opens the upgrade scene. Escape there returns to the same MapScene instance, so
            // the map, kingdom and panel references this test holds are still valid afterward.
            PlayedGame.Press(Keys.X);
            Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Upgrade));
            Assert.IsType<UpgradeUnitsScene>(Component.GetService<SceneManager>().CurrentScene);
            PlayedGame.Press(Keys.Escape);
            Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Map));
            Assert.Same(map, Component.GetService<SceneManager>().CurrentScene);

            // With no conversation open, Escape pauses. A second Escape goes back to the map, and
            // map.player stays null, so the hook that was closed earlier does not play again.
            PlayedGame.Press(Keys.Escape);
            Assert.Equal(StateMachine.Scenes.Pause, PlayedGame.CurrentScene);
            PlayedGame.Press(Keys.Escape);
            Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Map));
            Assert.Null(map.player);
        }

        [Fact]
        public void HooksPlayOnceAndEnterPlaysTheTownsConversationWithPortraitsAndResponses()
        {
            // With no callback, Caldonia's battle is the only one unlocked, and its hook is what
            // plays.
            NewGameOnTheMap(null);
            StateMachine stateMachine = Component.GetService<StateMachine>();
            MapScene map = CurrentMap();

            // The hook of the first battle plays as the map opens: the general on the left and the town's leader on the
            // right stand on the scroll, the arrow marks the first response.
            ConversationPlayer hook = map.player;
            Assert.NotNull(hook);
            Assert.Equal("Messenger: A rider from Caldonia! Duke Caldor calls for aid.", Shown(hook, "displayText"));
            Assert.Equal("We ride for Caldonia at once. Tell Duke Caldor we will come when we are ready.", Shown(hook, "responseText"));
            // The bounds assume a 1280x720 screen. Both portraits must fit inside it, and the left
            // portrait must end before the right one begins.
            Rectangle screen = new Rectangle(0, 0, 1280, 720);
            Rectangle left = Field<Sprite2D>(hook, "leftEntity").Rect;
            Rectangle right = Field<Sprite2D>(hook, "rightEntity").Rect;
            Assert.True(screen.Contains(left) && screen.Contains(right));
            Assert.True(left.Right <= right.Left);
            Rectangle responses = Field<Rectangle>(hook, "responseTextRectangle");
            Sprite2D arrow = Field<Sprite2D>(hook, "selectionArrow");
            // While the first response is selected, the arrow's top lines up with the top of the
            // response area; pressing Down must move it lower.
            Assert.Equal(responses.Y, arrow.Rect.Top);

            PlayedGame.Press(Keys.Down);
            Assert.True(arrow.Rect.Top > responses.Y);
            // Enter on the second response closes the hook. The five frames after it check that
            // the hook does not open again.
            PlayedGame.Press(Keys.Enter);
            Assert.Null(map.player);
            PlayedGame.RunFrames(5);
            Assert.Null(map.player);

            // With no conversation open, Enter opens the selected town's own conversation.
            PlayedGame.Press(Keys.Enter);
            ConversationPlayer town = map.player;
            Assert.NotNull(town);
            Assert.Equal("Duke Caldor: Welcome to Caldonia. Goblins and wolves gather beyond our walls. The kingdom must hold here first.",
                Shown(town, "displayText"));
            // Shown joins the response lines, so all three responses appear here as one string.
            Assert.Equal("Defend Caldonia: The Siege Of Caldonia Where will the enemy strike next? Farewell, Duke Caldor.",
                Shown(town, "responseText"));
            PlayedGame.Press(Keys.Escape);
            Assert.Null(map.player);
            Assert.Equal(StateMachine.Scenes.Map, PlayedGame.CurrentScene);

            PlayedGame.Press(Keys.Enter);
            town = map.player;
            // Down, Down, Up leaves the second response selected. Choosing it continues in the
            // same ConversationPlayer with no responses, which is why this checks Assert.Same and
            // an empty responseText.
            PlayedGame.Press(Keys.Down);
            PlayedGame.Press(Keys.Down);
            PlayedGame.Press(Keys.Up);
            PlayedGame.Press(Keys.Enter);
            Assert.Same(town, map.player);
            Assert.Equal("", Shown(town, "responseText"));
            Assert.StartsWith("Duke Caldor: Our scouts see them marching on", Shown(town, "displayText"));
            // Hooksread ends up holding only CalM, the hook read at the start; the town
            // conversation adds no entry.
            PlayedGame.Press(Keys.Enter);
            Assert.Null(map.player);
            PlayedGame.RunFrames(5);
            Assert.Null(map.player);
            Assert.Equal(new[] { "CalM" }, stateMachine.Player.Hooksread);
        }

        [Fact]
        public void ConversationsRunTheScriptsInTheirTextAndTheirPreAndPostFunctions()
        {
            NewGameOnTheMap(null);
            StateMachine stateMachine = Component.GetService<StateMachine>();
            MapScene map = CurrentMap();
            Assert.StartsWith("Messenger: A rider from Caldonia!", Shown(map.player, "displayText"));
            // This Escape closes the opening hook, so the Enter below opens Caldonia's
            // conversation.
            PlayedGame.Press(Keys.Escape);

            // BattleUnlocked offers the battle; GetBattleCompleteStatus adds nothing while it is not won.
            PlayedGame.Press(Keys.Enter);
            Assert.StartsWith("Defend Caldonia: The Siege Of Caldonia Where", Shown(map.player, "responseText"));
            PlayedGame.Press(Keys.Escape);

            // Marking CalM won between two conversations changes the text of the next one: the
            // battle's response now ends in " - Completed".
            stateMachine.Player.MissionsCompleted.Add("CalM");
            PlayedGame.Press(Keys.Enter);
            Assert.StartsWith("Defend Caldonia: The Siege Of Caldonia - Completed Where", Shown(map.player, "responseText"));
            // Once Caldonia is won, the second response names Myoria as the next target.
            PlayedGame.Press(Keys.Down);
            PlayedGame.Press(Keys.Enter);
            Assert.Equal("Duke Caldor: Our scouts see them marching on Myoria.", Shown(map.player, "displayText"));
            PlayedGame.Press(Keys.Enter);

            // Myoria's battle is now unlocked: its hook plays, and its answer runs UpdateHookRead.
            PlayedGame.RunFrames(2);
            Assert.Equal("Messenger: A rider from Myoria! Lady Myra calls for aid.", Shown(map.player, "displayText"));
            // Myo1 goes into Hooksread only when the hook's answer is chosen, not when the hook
            // first shows.
            Assert.DoesNotContain("Myo1", stateMachine.Player.Hooksread);
            PlayedGame.Press(Keys.Down);
            PlayedGame.Press(Keys.Enter);
            Assert.Null(map.player);
            Assert.Contains("Myo1", stateMachine.Player.Hooksread);
        }

        [Fact]
        public void ABattleWithNoHookConversationAndNoUnlockableIsMarkedReadAndListedBelowTheSpecialAbilityLine()
        {
            // These steps change shared services that later tests also read. The original hook
            // record and UnlockableId are saved here and put back in finally, even if an assert
            // fails.
            ConversationCollection conversations = Component.GetService<ConversationCollection>();
            ConversationCollectionRecord hook = conversations.collection["Myo1"];
            BattleData myorianFields = Component.GetService<BattleCollection>().Battles["Myo1"].BattleData;
            string unlockable = myorianFields.UnlockableId;
            try
            {
                // Caldonia won: Myoria's battle opens, with no conversation to bring its news and no reward.
                NewGameOnTheMap(stateMachine =>
                {
                    stateMachine.Player.MissionsCompleted.Add("CalM");
                    conversations.collection.Remove("Myo1");
                    myorianFields.UnlockableId = "";
                });
                MapScene map = CurrentMap();
                // With no Myo1 conversation, nothing plays when the map opens, but Myo1 is still
                // recorded as read.
                Assert.Null(map.player);
                Assert.Contains("Myo1", Component.GetService<StateMachine>().Player.Hooksread);

                PlayedGame.Press(Keys.Up);
                InfoPanel panel = Field<InfoPanel>(map, "infoPanel");
                Assert.Equal("Myoria", Text(panel, "nameLabel"));
                // With an empty UnlockableId the label reads "Special Ability:". The mission list
                // must start at or below that label's bottom edge (Position.Y + Size.Y), so the
                // two cannot overlap.
                Label ability = Field<Label>(panel, "unlockableLabel");
                Assert.Equal("Special Ability:", Text(panel, "unlockableLabel"));
                Assert.True(Field<Label>(panel, "missionLabel").Position.Y >= ability.Position.Y + ability.Size.Y);
                Assert.Equal(new[] { "The Myorian Fields: Available" }, Missions(panel));
            }
            finally
            {
                conversations.collection["Myo1"] = hook;
                myorianFields.UnlockableId = unlockable;
            }
        }

        /// <summary>
        /// From wherever the game was left, to the menu, New Game, through the intro pages (running duringIntro while they
        /// show) to the map, where the hook of the first battle plays.
        /// </summary>
        private static void NewGameOnTheMap(Action<StateMachine> duringIntro)
        {
            ToMenu();
            MenuScene menu = Assert.IsType<MenuScene>(Component.GetService<SceneManager>().CurrentScene);
            Button newGame = (Button)menu.FindObject("NewGameButton");
            // Up is pressed at most six times; if New Game is still not selected, the Enter goes
            // to some other button and the RunUntil check below fails.
            for (int i = 0; i < 6 && !newGame.isSelected; i++)
            {
                PlayedGame.Press(Keys.Up);
            }
            PlayedGame.Press(Keys.Enter);
            Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Intro));
            // The callback runs after Intro is reached and before its pages are passed, so the
            // state it sets is already there when the map decides what to show.
            if (duringIntro != null)
            {
                duringIntro(Component.GetService<StateMachine>());
            }
            // Four Enters pass the four intro pages; the last one leads to the map.
            for (int page = 0; page < 4; page++)
            {
                PlayedGame.Press(Keys.Enter);
            }
            Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Map));
            // Two more frames give the opening hook, if there is one, time to start, so callers
            // can read map.player.
            PlayedGame.RunFrames(2);
        }

        /// <summary>
        /// To the main menu: from the start through the splash screen, from the map or a battle through the pause menu's
        /// Main Menu and its Yes.
        /// </summary>
        private static void ToMenu()
        {
            // At most eight passes; each pass moves the game one scene closer to the menu. The
            // final RunUntil fails the test if the menu was never reached.
            for (int attempt = 0; attempt < 8 && PlayedGame.CurrentScene != StateMachine.Scenes.Menu; attempt++)
            {
                switch (PlayedGame.CurrentScene)
                {
                    case StateMachine.Scenes.Logo:
                        // From Logo this only waits for Splash; the next pass handles Splash.
                        PlayedGame.RunUntil(StateMachine.Scenes.Splash);
                        break;
                    case StateMachine.Scenes.Splash:
                        PlayedGame.Press(Keys.Enter);
                        PlayedGame.RunUntil(StateMachine.Scenes.Menu);
                        break;
                    case StateMachine.Scenes.Pause:
                        // ExitGameButton is the pause menu's Main Menu entry. The first Enter
                        // opens its confirmation, Left moves to Yes and the second Enter picks it;
                        // RunUntil is given 300.
                        Button mainMenu = (Button)Component.GetService<SceneManager>().CurrentScene.FindObject("ExitGameButton");
                        for (int i = 0; i < 8 && !mainMenu.isSelected; i++)
                        {
                            PlayedGame.Press(Keys.Up);
                        }
                        PlayedGame.Press(Keys.Enter);
                        PlayedGame.Press(Keys.Left);
                        PlayedGame.Press(Keys.Enter);
                        PlayedGame.RunUntil(StateMachine.Scenes.Menu, 300);
                        break;
                    case StateMachine.Scenes.Map:
                        // An open conversation takes the first Escape, so a second Escape is
                        // needed to pause; the Pause case runs on the next pass.
                        if (CurrentMap().player != null)
                        {
                            PlayedGame.Press(Keys.Escape);
                        }
                        PlayedGame.Press(Keys.Escape);
                        break;
                    default:
                        // For any other scene, press Escape, run 200 frames, then let the loop
                        // look at the scene again.
                        PlayedGame.Press(Keys.Escape);
                        PlayedGame.RunFrames(200);
                        break;
                }
            }
            Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Menu));
        }

        /// <summary>
        /// The first player's pad with the left stick pushed all the way at the angle, in degrees from the right, counter
        /// clockwise.
        /// </summary>
        private static GamePadState LeftStick(double degrees)
        {
            // Converts degrees to radians; cos and sin then give a unit vector, so 90 gives (0,
            // 1), straight up. The right stick, triggers, buttons and D-pad are left at rest.
            double radians = degrees * Math.PI / 180;
            return new GamePadState(new GamePadThumbSticks(new Vector2((float)Math.Cos(radians), (float)Math.Sin(radians)), Vector2.Zero),
                new GamePadTriggers(), new GamePadButtons(), new GamePadDPad());
        }

        private static MapLocation Town(KingdomMap kingdom, string name)
        {
            // Single fails if the name is missing or appears more than once.
            return kingdom.MapLocations.Single(l => l.LocationName == name);
        }

        private static MapScene CurrentMap()
        {
            // Fails the test unless the scene manager's current scene is a MapScene.
            return Assert.IsType<MapScene>(Component.GetService<SceneManager>().CurrentScene);
        }

        /// <summary>
        /// The text a conversation shows, its lines and wrapping joined by single spaces.
        /// </summary>
        private static string Shown(ConversationPlayer player, string field)
        {
            // A null field becomes "", so a conversation with no responses yields an empty string.
            // Runs of whitespace become one space, so "Where will\n the enemy" becomes "Where will
            // the enemy".
            return Regex.Replace(Field<string>(player, field) ?? "", @"\s+", " ").Trim();
        }

        private static string Text(InfoPanel panel, string label)
        {
            // Folds whitespace in a panel label's Text in the same way.
            return Regex.Replace(Field<Label>(panel, label).Text, @"\s+", " ").Trim();
        }

        /// <summary>
        /// The info panel's missions, each as "name: status".
        /// </summary>
        private static string[] Missions(InfoPanel panel)
        {
            var names = Field<List<Label>>(panel, "missionCompleteLabels");
            var states = Field<List<Label>>(panel, "missionCompleteStatusLabels");
            // The two lists are paired by index, so the status list must be at least as long as
            // the name list. Only the name has its whitespace folded; each status is used as is.
            return names.Select((name, i) => Regex.Replace(name.Text, @"\s+", " ").Trim() + " " + states[i].Text).ToArray();
        }

        private static T Field<T>(object owner, string name)
        {
            // Starts at the runtime type and walks up through base classes, because GetField does
            // not return private fields that a base class declares. The cast throws if the field
            // holds some other type.
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null)
                {
                    return (T)field.GetValue(owner);
                }
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }
    }
}
