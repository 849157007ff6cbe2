using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NothingEngine;
using NothingEngine.Console;
using NothingEngine.Objects;
using NothingEngine.Scenes;
using NothingEngine.Scripting;
using NothingEngine.User_Interface;
using Tower_Defense.Battles;
using Tower_Defense.Scenes;
using Tower_Defense.State_Machine;
using Tower_Defense.Units;
using Xunit;
using MessageBox = NothingEngine.User_Interface.MessageBox;

namespace KnightsOfJadora.Tests.GameFlow
{
    /// <summary>
    /// These tests share one running game through PlayedGame and the services, so each one first
    /// brings the game to a known scene from wherever the last test left it.
    /// </summary>
    public class BattleTests
    {
        /// <summary>
        /// Read on every use, because a restart or a scene change replaces what the services hand
        /// back.
        /// </summary>
        private static StateMachine Machine
        {
            get { return Component.GetService<StateMachine>(); }
        }

        private static Scene Current
        {
            get { return Component.GetService<SceneManager>().CurrentScene; }
        }

        [Fact]
        public void UnitsPickedFromTheRadialMenuArePlacedOnValidCellsFightTheWavesAndQuitAfterTheLoss()
        {
            GameScene battle = StartCaldonia();
            Assert.Equal("Caldonia", Machine.Player.LastTownName);
            Assert.True(Machine.BattleRunning);

            // The radial menu: one ring a general, the locked units shown locked and refused.
            PlayedGame.Press(Keys.Up);
            Assert.True(battle.RadialMenu.IsEnabled);
            Button[][] rings = Field<Button[][]>(battle.RadialMenu, "rings");
            // Compared by size and first pixel rather than by reference to the loaded texture.
            string lockedIcon = Looks(PlayedGame.Game.Content.Load<Texture2D>(@"User Interface\LockedIcon"));
            foreach (Button button in rings.SelectMany(ring => ring))
            {
                Unit unit = (Unit)button.Tag;
                Assert.Equal(unit.Unlocked, button.Enabled);
                Assert.Equal(!unit.Unlocked, Looks(button.InactiveImage.Image) == lockedIcon);
            }
            Assert.Equal(new[] { "Novices", "LitOil", "TarPit", "PitTrap", "Barricade", "Spearman", "Peltist" },
                rings.SelectMany(ring => ring).Where(b => b.Enabled).Select(b => ((Unit)b.Tag).Name));
            PlayedGame.Press(Keys.Up);
            // The second Up selects the ring's second button, a locked unit. Enter on it must
            // leave no unit on the cursor.
            Assert.True(rings[0][1].isSelected);
            Assert.False(((Unit)rings[0][1].Tag).Unlocked);
            PlayedGame.Press(Keys.Enter);
            Assert.Null(Field<Unit>(battle, "cursorUnit"));
            PlayedGame.Press(Keys.Escape);
            Assert.False(battle.RadialMenu.IsEnabled);

            // Placing: the masked cell (0,0) and the road (column 2) are refused, a free cell is bought; the cursor stays
            // to place another until Escape.
            Unit cursorUnit = Pick(battle, Keys.Up, "Novices");
            int gold = Machine.Player.Gold;
            Assert.Equal(new Point(0, 0), cursorUnit.GridLocation);
            // Refused on the masked (0,0). Two Rights then put the cursor on the road at (2,0).
            PlayedGame.Press(Keys.Enter);
            PlayedGame.Press(Keys.Right);
            PlayedGame.Press(Keys.Right);
            Assert.Contains(new Point(2, 0), battle.PathMask);
            PlayedGame.Press(Keys.Enter);
            Assert.Equal(gold, Machine.Player.Gold);
            Assert.Empty(BattleUnits());
            // Right moves from (2,0) to (3,0), and three Downs reach (3,3). The second Enter on
            // the now occupied cell is refused, which Assert.Single confirms.
            foreach (Keys key in new[] { Keys.Right, Keys.Down, Keys.Down, Keys.Down, Keys.Enter, Keys.Enter })
            {
                PlayedGame.Press(key);
            }
            Unit novices = Assert.Single(BattleUnits());
            Assert.Equal(new Point(3, 3), novices.GridLocation);
            Assert.Equal(gold - cursorUnit.Cost, Machine.Player.Gold);
            PlayedGame.Press(Keys.Escape);
            Assert.False(Machine.PlacingUnit);
            Assert.Null(Field<Unit>(battle, "cursorUnit"));
            Assert.Equal(StateMachine.Scenes.Game, PlayedGame.CurrentScene);

            // Traps go on the road only: refused at (3,3), a Barricade bought at (2,5), a Tar Pit at (2,3).
            Assert.Equal(new Point(3, 3), Pick(battle, Keys.Right, "Barricade").GridLocation);
            gold = Machine.Player.Gold;
            // Enter at (3,3) is refused, the cell being off the road. Left and two Downs move the
            // cursor to (2,5), where Enter buys the Barricade.
            foreach (Keys key in new[] { Keys.Enter, Keys.Left, Keys.Down, Keys.Down, Keys.Enter, Keys.Escape })
            {
                PlayedGame.Press(key);
            }
            Pick(battle, Keys.Right, "TarPit");
            // The cursor starts from (2,5), where the Barricade went, so Up Up lands on (2,3).
            foreach (Keys key in new[] { Keys.Up, Keys.Up, Keys.Enter, Keys.Escape })
            {
                PlayedGame.Press(key);
            }
            // 300 is what the Barricade and the Tar Pit cost together. The refused Enter at (3,3)
            // charged nothing.
            Assert.Equal(gold - 300, Machine.Player.Gold);
            Assert.Equal(new[] { "Barricade (2, 5)", "Novices (3, 3)", "TarPit (2, 3)" },
                BattleUnits().Select(u => u.Name + " (" + u.GridLocation.X + ", " + u.GridLocation.Y + ")").OrderBy(s => s));

            // The first wave's wolves walk the road, slowed on the tar pit, held at the barricade and hit by the novices.
            List<Monster> monsters = Field<List<Monster>>(Component.GetService<MonsterManager>(), "activeMonsters");
            bool walkedTheRoad = false, slowed = false, held = false, hit = false;
            Dictionary<Monster, float> heldAt = new Dictionary<Monster, float>();
            // Each flag is OR'ed in, so it only has to hold on one sample. The loop ends when all
            // four have held or after 60 real seconds.
            for (DateTime end = DateTime.Now.AddSeconds(60); DateTime.Now < end && !(walkedTheRoad && slowed && held && hit);)
            {
                PlayedGame.RunFrames(10);
                walkedTheRoad |= monsters.Any(m => m.CurrentGridTile == new Point(2, 4));
                // Monsters whose X is -1 are not on a grid cell yet, so they are left out of the
                // road check.
                Assert.All(monsters.Where(m => m.CurrentGridTile.X != -1), m => Assert.Equal(2, m.CurrentGridTile.X));
                slowed |= monsters.Any(m => m.CurrentGridTile == new Point(2, 3) && Field<float>(m, "speedmodifier") == 0.5f);
                foreach (Monster monster in monsters.Where(m => m.CurrentGridTile == new Point(2, 5)))
                {
                    // Held means the same monster shows the same Y on (2,5) in two samples taken
                    // 10 frames apart.
                    held |= heldAt.ContainsKey(monster) && heldAt[monster] == monster.Position.Y;
                    heldAt[monster] = monster.Position.Y;
                }
                hit |= monsters.Any(m => m.CurrentHitpoints < 14 && novices.IsInAttackRange(m));
            }
            Assert.True(walkedTheRoad && slowed && held && hit, walkedTheRoad + " " + slowed + " " + held + " " + hit);

            // Four wolves through: Game Over, paused, with Restart and Quit; Quit gives back the gold and goes to the Map.
            ChooseOnGameOver(battle, "quitinactive");
            Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Map));
            // 3000 is the new game's gold, so quitting refunds everything the lost battle spent.
            Assert.Equal(3000, Machine.Player.Gold);
            Assert.Equal(0, Machine.Player.CurrentExpTotal);
            Assert.False(Machine.BattleRunning);
            Assert.False(Machine.Paused);
            Assert.DoesNotContain("CalM", Machine.Player.MissionsCompleted);
        }

        [Fact]
        public void RestartAfterTheLossReplaysTheBattleAndWinningItPaysRecordsAndUnlocks()
        {
            GameScene battle = StartCaldonia();
            Pick(battle, Keys.Up, "Novices");
            // Five Rights from (0,0) place the Novices at (5,0).
            foreach (Keys key in new[] { Keys.Right, Keys.Right, Keys.Right, Keys.Right, Keys.Right, Keys.Enter, Keys.Escape })
            {
                PlayedGame.Press(key);
            }
            Assert.Equal(3000 - Assert.Single(BattleUnits()).Cost, Machine.Player.Gold);

            // Restart: the gold spent in the lost battle is given back and the battle starts again from its first wave.
            ConsoleManager console = Component.GetService<ConsoleManager>();
            int gold;
            console.Execute("setbscale CalM 0.1");
            // The console's reply confirms the scale was accepted before the battle is restarted.
            Assert.Equal("Scale Set", console.Lines.Last());
            try
            {
                ChooseOnGameOver(battle, "restartinactive");
                Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Game));
                Assert.NotSame(battle, Current);
                battle = (GameScene)Current;
                // The restart refunds the Novices bought above, bringing the gold back to 3000.
                Assert.Equal(3000, Machine.Player.Gold);
                Assert.False(Machine.Paused);
                Assert.Empty(BattleUnits());

                // Novices both sides of the road's top: every monster falls, none gets through.
                Pick(battle, Keys.Up, "Novices");
                foreach (Keys key in new[] { Keys.Down, Keys.Right, Keys.Enter, Keys.Right, Keys.Right, Keys.Enter, Keys.Down, Keys.Enter,
                    Keys.Left, Keys.Left, Keys.Enter, Keys.Down, Keys.Enter, Keys.Right, Keys.Right, Keys.Enter, Keys.Escape })
                {
                    PlayedGame.Press(key);
                }
                Assert.Equal(6, BattleUnits().Count);
                // Taken after the six Novices are bought, so the reward is measured on its own.
                gold = Machine.Player.Gold;
                RunUntil(() => Field<object>(battle, "battleWonResults") != null);
            }
            finally
            {
                console.Execute("setbscale CalM 1");
            }

            // Won without a monster through: the results panel, the reward, the gold and experience, the mission done.
            Sprite2D results = Field<Sprite2D>(battle, "battleWonResults");
            Assert.NotNull(results);
            Assert.Equal("Victory!", Field<Label>(results, "title").Text);
            // With no monster through, every total is earned in full.
            Assert.Equal("Gold Earned: 750/750\nExperience Earned: 1100/1100\nMonsters Killed: 24/24", Field<Label>(results, "result").Text);
            Assert.Equal("Equipment Unlocked: Yes", Field<Label>(results, "unlockableResult").Text);
            Assert.Contains(Machine.GetUnlockable("FangBowUnlockable"), Machine.Player.Unlockables);
            Assert.Contains("CalM", Machine.Player.MissionsCompleted);
            Assert.Equal(1100, Machine.Player.CurrentExpTotal);
            Assert.Equal(gold + 750, Machine.Player.Gold);

            PlayedGame.Press(Keys.Enter);
            Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Map));
            Assert.False(Machine.BattleRunning);
            ScriptManager scripts = Component.GetService<ScriptManager>();
            Assert.Equal(true, ((ScriptData)scripts["BattleUnlocked"].Execute("Myo1")).Data);
            Assert.True(Machine.LookUpMapLocationByBattleID("Myo1").LocationButton.Enabled);
            // A Map with a player set takes one Escape first, as in NewGameOnTheMap.
            if (((MapScene)Current).player != null)
            {
                PlayedGame.Press(Keys.Escape);
            }
        }

        [Fact]
        public void AMeteorStrikesTheMonstersOnItsTargetCellOnceAFall()
        {
            ConsoleManager console = Component.GetService<ConsoleManager>();
            // Meteor's random is static, so it outlives the battle. The old value is kept here so
            // the finally block can put it back for later tests.
            FieldInfo random = typeof(Meteor).GetField("random", BindingFlags.NonPublic | BindingFlags.Static);
            object meteorRandom = random.GetValue(null);
            // The scale is set before the battle starts. The finally block resets it even when an
            // assertion throws, so it never leaks into later tests.
            console.Execute("setbscale CalM 20");
            random.SetValue(null, new UpAndLeft());
            try
            {
                GameScene battle = StartCaldonia("Meteor");
                Pick(battle, Keys.Right, "Barricade");
                foreach (Keys key in new[] { Keys.Right, Keys.Right, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Enter, Keys.Escape })
                {
                    PlayedGame.Press(key);
                }
                Pick(battle, Keys.Up, "Meteor");
                foreach (Keys key in new[] { Keys.Right, Keys.Down, Keys.Enter, Keys.Escape })
                {
                    PlayedGame.Press(key);
                }
                // The cursor stays where the last unit was placed. The Barricade goes at (0,0)
                // plus Right Right and five Downs, which is (2,5). The Meteor goes at (2,5) plus
                // Right and Down, which is (3,6). One up and one left of (3,6) is (2,5), the
                // barricade's cell.
                Assert.Equal(new[] { "Barricade (2, 5)", "Meteor (3, 6)" },
                    BattleUnits().Select(u => u.Name + " (" + u.GridLocation.X + ", " + u.GridLocation.Y + ")").OrderBy(s => s));

                // The meteors fall on the road up and left of the tower, where the barricade holds the wolves: a wolf struck
                // there loses one meteor's damage, then nothing until the next meteor falls.
                List<Monster> monsters = Field<List<Monster>>(Component.GetService<MonsterManager>(), "activeMonsters");
                Dictionary<Monster, int> hitPoints = new Dictionary<Monster, int>();
                Monster struck = null;
                for (DateTime end = DateTime.Now.AddSeconds(60); DateTime.Now < end && struck == null;)
                {
                    // Hit points are snapshotted before every 5 frames. A monster that entered the
                    // list since the snapshot is skipped by ContainsKey.
                    foreach (Monster monster in monsters)
                    {
                        hitPoints[monster] = monster.CurrentHitpoints;
                    }
                    PlayedGame.RunFrames(5);
                    struck = monsters.FirstOrDefault(m => hitPoints.ContainsKey(m) && m.CurrentHitpoints < hitPoints[m]);
                }
                Assert.NotNull(struck);
                Assert.Equal(new Point(2, 5), struck.CurrentGridTile);
                int hitPointsLeft = struck.CurrentHitpoints;
                // Thirty more frames without further loss show that the damage landed once for
                // that fall, not on every frame.
                PlayedGame.RunFrames(30);
                Assert.Equal(hitPointsLeft, struck.CurrentHitpoints);
            }
            finally
            {
                random.SetValue(null, meteorRandom);
                console.Execute("setbscale CalM 1");
            }

            PlayedGame.Press(Keys.Escape);
            Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Pause));
            AbilityTests.Choose(Current, "QuitButton");
            PlayedGame.Press(Keys.Enter);
            Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Map));
        }

        [Fact]
        public void AMonsterThroughAWonBattleCostsItsShareOfTheGoldLessWhatDiplomacySaves()
        {
            ConsoleManager console = Component.GetService<ConsoleManager>();
            console.Execute("setbscale CalM 0.1");
            int gold;
            GameScene battle;
            try
            {
                battle = StartCaldonia();
                Pick(battle, Keys.Up, "Novices");
                foreach (Keys key in new[] { Keys.Down, Keys.Right, Keys.Enter, Keys.Right, Keys.Right, Keys.Enter, Keys.Down, Keys.Enter,
                    Keys.Left, Keys.Left, Keys.Enter, Keys.Down, Keys.Enter, Keys.Right, Keys.Right, Keys.Enter, Keys.Escape })
                {
                    PlayedGame.Press(key);
                }
                gold = Machine.Player.Gold;

                // The first monster on the field gets through (the call its walk makes at the road's end); the novices take
                // the rest.
                List<Monster> monsters = Field<List<Monster>>(Component.GetService<MonsterManager>(), "activeMonsters");
                RunUntil(() => monsters.Count > 0);
                // Removing the monster is counted as it getting through, not as a kill, hence
                // 23/24 below.
                Component.GetService<MonsterManager>().RemoveMonster(monsters[0]);
                RunUntil(() => Field<object>(battle, "battleWonResults") != null);
            }
            finally
            {
                console.Execute("setbscale CalM 1");
            }

            // Four monsters through lose the battle, so one costs a quarter of the gold, less the 5% of it Richard's first
            // level of Diplomacy saves: 750 * (1 - 0.95 / 4).
            Assert.Equal(1, Machine.Player.Richard.Skills["Diplomacy"].Value);
            string result = Field<Label>(Field<Sprite2D>(battle, "battleWonResults"), "result").Text;
            // 750 * (1 - 0.95 / 4) = 750 * 0.7625 = 571.875, and the fraction is dropped to give
            // 571.
            Assert.StartsWith("Gold Earned: 571/750\n", result);
            Assert.EndsWith("Monsters Killed: 23/24", result);
            Assert.Equal(gold + 571, Machine.Player.Gold);
            PlayedGame.Press(Keys.Enter);
            Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Map));
        }

        [Fact]
        public void RemovingZulgothPlaysTheFinaleThenTheCreditsThenTheMenu()
        {
            NewGameOnTheMap();
            if (((MapScene)Current).player != null)
            {
                PlayedGame.Press(Keys.Escape);
            }
            ConsoleManager console = Component.GetService<ConsoleManager>();
            console.Execute("setbscale TirM 0.01");
            try
            {
                Component.GetService<ScriptManager>()["RunBattle"].Execute("TirM");
                Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Game));
                GameScene battle = (GameScene)Current;
                Pick(battle, Keys.Up, "Novices");
                foreach (Keys key in new[] { Keys.Enter, Keys.Down, Keys.Down, Keys.Enter, Keys.Right, Keys.Enter, Keys.Up, Keys.Up, Keys.Enter, Keys.Escape })
                {
                    PlayedGame.Press(key);
                }
                Assert.Equal(4, BattleUnits().Count);

                // Zulgoth walks in at the head of the first wave and falls to the novices: the ending plays.
                List<Monster> monsters = Field<List<Monster>>(Component.GetService<MonsterManager>(), "activeMonsters");
                Monster zulgoth = null;
                RunUntil(() =>
                {
                    // The first match is kept, so the reference survives Zulgoth leaving the list
                    // once dead.
                    zulgoth = zulgoth ?? monsters.FirstOrDefault(m => m.objectID == "Zulgoth");
                    return PlayedGame.CurrentScene != StateMachine.Scenes.Game;
                });
                // Leaving the Game scene alone is not enough. Zulgoth must have died for the
                // finale to follow.
                Assert.True(zulgoth.Dead);
                Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Finale));
            }
            finally
            {
                // Put back to 3.15, not 1.
                console.Execute("setbscale TirM 3.15");
            }

            // Enter leaves the Finale for the Credits, pages through its seven pages, and the last leads to the Menu.
            PlayedGame.Press(Keys.Enter);
            Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Credits));
            // Pages 1 to 6 are each checked after an Enter and 60 frames of transition. The
            // seventh Enter leaves for the Menu.
            for (int page = 1; page < 7; page++)
            {
                PlayedGame.Press(Keys.Enter);
                PlayedGame.RunFrames(60);
                Assert.Equal(StateMachine.Scenes.Credits, PlayedGame.CurrentScene);
                Assert.Equal(page, Field<int>(Current, "currentPage"));
            }
            PlayedGame.Press(Keys.Enter);
            Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Menu));

            // A new game after the ending has no battle running: the Map's pause menu offers Training again.
            NewGameOnTheMap();
            if (((MapScene)Current).player != null)
            {
                PlayedGame.Press(Keys.Escape);
            }
            PlayedGame.Press(Keys.Escape);
            Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Pause));
            // With no battle running, the Map's pause menu offers UpgradeStatsButton and no
            // QuitButton.
            Assert.NotNull(Current.FindObject("UpgradeStatsButton"));
            Assert.Null(Current.FindObject("QuitButton"));
            PlayedGame.Press(Keys.Escape);
            Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Map));
        }

        /// <summary>
        /// Runs frames until the condition holds, for at most a minute of the game's (real) time.
        /// </summary>
        private static void RunUntil(Func<bool> condition)
        {
            // The condition is tested at most every 20 frames. The final assert tests it again, so
            // a timeout fails.
            for (DateTime end = DateTime.Now.AddSeconds(60); DateTime.Now < end && !condition();)
            {
                PlayedGame.RunFrames(20);
            }
            Assert.True(condition());
        }

        /// <summary>
        /// Runs the battle until it is lost: the game pauses under a "Game Over" box offering Restart and Quit (and Load
        /// first when saves exist); then picks the button showing the picture.
        /// </summary>
        private static void ChooseOnGameOver(GameScene battle, string picture)
        {
            RunUntil(() => Field<bool>(battle, "displaymessage"));
            MessageBox box = Field<MessageBox>(battle, "messagebox");
            Assert.Equal("Game Over", box.Text);
            Assert.True(Machine.Paused);
            string[] pictures = Field<List<Button>>(box, "buttons").Select(b => b.InactiveImage.objectID).ToArray();
            Assert.Equal(SaveLoadScene.savefilesexist() ? new[] { "loadinactive", "restartinactive", "quitinactive" } :
                new[] { "restartinactive", "quitinactive" }, pictures);
            // Bounded by the button count, so a picture the box lacks cannot loop forever. Enter
            // then presses whatever is selected.
            for (int i = 0; i < pictures.Length && pictures[box.SelectedButtonIndex] != picture; i++)
            {
                PlayedGame.Press(Keys.Right);
            }
            PlayedGame.Press(Keys.Enter);
        }

        /// <summary>
        /// Opens the radial menu on the ring of the direction, steps round it to the unit and picks it; the unit to place.
        /// </summary>
        private static Unit Pick(GameScene battle, Keys direction, string unitName)
        {
            Button[][] rings = Field<Button[][]>(battle.RadialMenu, "rings");
            Button button = rings.SelectMany(ring => ring).Single(b => ((Unit)b.Tag).Name == unitName);
            PlayedGame.Press(direction);
            // The first press only opens the menu. Each further press steps one button round the
            // ring, at most four, so a unit further round is never reached and the name check
            // below fails.
            for (int i = 0; i < 4 && !button.isSelected; i++)
            {
                PlayedGame.Press(direction);
            }
            PlayedGame.Press(Keys.Enter);
            Unit cursorUnit = Field<Unit>(battle, "cursorUnit");
            Assert.Equal(unitName, cursorUnit.Name);
            Assert.True(Machine.PlacingUnit);
            Assert.False(battle.RadialMenu.IsEnabled);
            return cursorUnit;
        }

        /// <summary>
        /// The size and first colour of a picture: the placeholder pictures are flat colours.
        /// </summary>
        private static string Looks(Texture2D texture)
        {
            // Only the top-left pixel is read. Two different pictures of the same size and first
            // colour compare equal.
            Color[] first = new Color[1];
            texture.GetData(0, new Rectangle(0, 0, 1, 1), first, 0, 1);
            return texture.Width + "x" + texture.Height + " " + first[0];
        }

        /// <summary>
        /// The units placed in the battle shown.
        /// </summary>
        private static List<Unit> BattleUnits()
        {
            return Field<List<Unit>>(Current, "activeUnits");
        }

        /// <summary>
        /// A field the object keeps to itself, declared in its class or one it derives from.
        /// </summary>
        private static T Field<T>(object owner, string name)
        {
            // Walks up from the runtime type, because GetField with NonPublic does not return
            // private fields declared on a base class. A name that no class in the chain declares
            // makes type null after System.Object, and the next GetField call then throws
            // NullReferenceException.
            Type type = owner.GetType();
            FieldInfo field = null;
            while (field == null)
            {
                field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
                type = type.BaseType;
            }
            return (T)field.GetValue(owner);
        }

        /// <summary>
        /// A new game from the Menu, whatever the game shows, Njal's units named unlocked, and Caldonia's battle started by
        /// the conversation the Map plays for it.
        /// </summary>
        private static GameScene StartCaldonia(params string[] njalUnits)
        {
            NewGameOnTheMap();
            foreach (string unit in njalUnits)
            {
                // The units are unlocked before the battle starts.
                Machine.Player.Njal.Units[unit].Unlocked = true;
            }
            // Enter is pressed at most 20 times to play through the Map's conversation, stopping
            // as soon as the scene changes.
            for (int i = 0; i < 20 && PlayedGame.CurrentScene == StateMachine.Scenes.Map; i++)
            {
                PlayedGame.Press(Keys.Enter);
            }
            Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Game));
            return Assert.IsType<GameScene>(Current);
        }

        /// <summary>
        /// From whatever the game shows (the Logo, Splash, Menu, Map or a battle), a new game on the Map.
        /// </summary>
        private static void NewGameOnTheMap()
        {
            StateMachine.Scenes scene = PlayedGame.CurrentScene;
            // The Logo leads to the Splash, so waiting for the Splash covers both.
            if (scene == StateMachine.Scenes.Logo || scene == StateMachine.Scenes.Splash)
            {
                Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Splash));
                PlayedGame.Press(Keys.Enter);
            }
            else if (scene == StateMachine.Scenes.Map || scene == StateMachine.Scenes.Game)
            {
                // A Map with a player set takes one extra Escape before the Escape that opens
                // Pause.
                if (Current is MapScene && ((MapScene)Current).player != null)
                {
                    PlayedGame.Press(Keys.Escape);
                }
                PlayedGame.Press(Keys.Escape);
                Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Pause));
                AbilityTests.Choose(Current, "ExitGameButton");
                PlayedGame.Press(Keys.Enter);
            }
            Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Menu));
            AbilityTests.Choose(Current, "NewGameButton");
            Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Intro));
            // Four Enters page through the Intro.
            for (int i = 0; i < 4; i++)
            {
                PlayedGame.Press(Keys.Enter);
            }
            Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Map));
        }

        /// <summary>
        /// Picks, for every cell a meteor falls on, the cell one up and one left of its tower; otherwise as Random does.
        /// </summary>
        private class UpAndLeft : Random
        {
            /// <summary>
            /// Only a call with a negative lower bound is pinned to -1, the bottom of its range.
            /// Calls with a non-negative lower bound, and the other Next overloads, behave as
            /// Random does.
            /// </summary>
            public override int Next(int minValue, int maxValue)
            {
                return minValue < 0 ? -1 : base.Next(minValue, maxValue);
            }
        }
    }
}
