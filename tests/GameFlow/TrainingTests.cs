using Microsoft.Xna.Framework.Input;
using NothingEngine;
using NothingEngine.Console;
using NothingEngine.Scenes;
using NothingEngine.User_Interface;
using Tower_Defense.Generals.Skills;
using Tower_Defense.Objects;
using Tower_Defense.Scenes;
using Tower_Defense.State_Machine;
using Tower_Defense.Units;
using Tower_Defense.Unlockables;
using Xunit;

namespace KnightsOfJadora.Tests.GameFlow
{
    /// <summary>
    /// The Training (Upgrade) scene, played from the Map and from Pause.
    /// </summary>
    public class TrainingTests
    {
        private static StateMachine StateMachine
        {
            get { return PlayedGame.Game.Services.GetService<StateMachine>(); }
        }

        private static Player Player
        {
            get { return StateMachine.Player; }
        }

        /// <summary>
        /// Exp the game asks to raise a skill from the level v (39·v²·20).
        /// </summary>
        private static int SkillCost(int v)
        {
            return 39 * v * v * 20;
        }

        /// <summary>
        /// Brings the game to the Map with no conversation playing, from the start, the Menu (New Game) or the Map.
        /// </summary>
        private static void ToMap()
        {
            // Sixty steps at most, each moving the game on by one scene or key. From Pause,
            // Upgrade or a battle the default case only waits, the Map does not come, and the test
            // fails.
            for (int i = 0; i < 60; i++)
            {
                switch (PlayedGame.CurrentScene)
                {
                    case StateMachine.Scenes.Logo:
                        PlayedGame.RunUntil(StateMachine.Scenes.Splash);
                        break;
                    case StateMachine.Scenes.Splash:
                        PlayedGame.Press(Keys.Enter);
                        PlayedGame.RunUntil(StateMachine.Scenes.Menu);
                        break;
                    case StateMachine.Scenes.Menu:
                        Button newGame = (Button)Component.GetService<SceneManager>().CurrentScene.FindObject("NewGameButton");
                        if (!newGame.isSelected)
                        {
                            PlayedGame.Press(Keys.Down);
                            break;
                        }
                        PlayedGame.Press(Keys.Enter);
                        PlayedGame.RunUntil(StateMachine.Scenes.Intro);
                        break;
                    case StateMachine.Scenes.Intro:
                        PlayedGame.Press(Keys.Enter);
                        break;
                    case StateMachine.Scenes.Map:
                        PlayedGame.RunFrames(2);
                        // CancelEnabled is taken as no conversation playing on the Map.
                        if (StateMachine.CancelEnabled)
                        {
                            return;
                        }
                        // a conversation (a hook of a new battle) is playing: Escape cancels it
                        PlayedGame.Press(Keys.Escape);
                        break;
                    default:
                        PlayedGame.RunFrames(10);
                        break;
                }
            }
            Assert.Fail("The Map did not come: " + PlayedGame.CurrentScene);
        }

        private static void Console(string line)
        {
            // setexp and setgold set the player's totals, as the asserts after them rely on.
            Component.GetService<ConsoleManager>().Execute(line);
        }

        private static void Press(params Keys[] keys)
        {
            foreach (Keys key in keys)
            {
                PlayedGame.Press(key);
            }
        }

        [Fact]
        public void TrainingFromTheMapRaisesAndLowersSkillsPayingExpSwitchesGeneralsAndSlotsAnUnlockable()
        {
            ToMap();
            // Kept so the finally can restore it; the shared game goes on to other tests.
            int expBefore = Player.CurrentExpTotal;
            Console("setexp 5000");
            Unlockable stopTime = StateMachine.GetUnlockable("StopTimeUnlockable");
            // as a battle's reward gives it
            Player.Unlockables.Add(stopTime);
            try
            {
                Skill diplomacy = Player.Richard.Skills["Diplomacy"];
                Skill discipline = Player.Richard.Skills["Discipline"];
                Skill leadership = Player.Rosealia.Skills["Leadership"];
                int diplomacyLevel = diplomacy.Value, disciplineLevel = discipline.Value, leadershipLevel = leadership.Value;
                // Tracks the exp the game should show after each raise and refund.
                int exp = 5000;

                PlayedGame.Press(Keys.X);
                Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Upgrade));
                Assert.IsType<UpgradeUnitsScene>(Component.GetService<SceneManager>().CurrentScene);

                // Richard first; Down leaves the slots for his first skill, Enter raises it paying exp, Back lowers it refunding
                Press(Keys.Down, Keys.Enter);
                // With Diplomacy at level 2 this is 3120, leaving 1880 of the 5000.
                exp -= SkillCost(diplomacyLevel);
                Assert.Equal(diplomacyLevel + 1, diplomacy.Value);
                Assert.Equal(exp, Player.CurrentExpTotal);
                Press(Keys.Back);
                exp += SkillCost(diplomacyLevel);
                Press(Keys.Back);
                Assert.Equal(diplomacyLevel, diplomacy.Value);
                Assert.Equal(exp, Player.CurrentExpTotal);

                // Tab: Rosealia, whose second skill the same row now raises; '-' back to Richard
                Press(Keys.Down, Keys.Tab, Keys.Enter);
                exp -= SkillCost(leadershipLevel);
                Assert.Equal(leadershipLevel + 1, leadership.Value);
                // '-' returns to Richard, where the same row now raises Discipline.
                Press(Keys.OemMinus, Keys.Enter);
                exp -= SkillCost(disciplineLevel);
                Assert.Equal(disciplineLevel + 1, discipline.Value);
                Assert.Equal(exp, Player.CurrentExpTotal);

                // Up to the slots, Right to slot 2, Enter opens the unlockables owned; Right, Enter puts Stop Time there
                Press(Keys.Up, Keys.Up, Keys.Right, Keys.Enter, Keys.Right, Keys.Enter);
                Assert.Same(stopTime, Player.UnlockableSlots[1]);

                // leaving with changes asks; Yes (two to the left of Cancel) keeps them and goes back to the Map
                Press(Keys.Escape, Keys.Left, Keys.Left, Keys.Enter);
                Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Map));
                // Read again through the Player, so the check covers what Yes kept on the Player
                // the Map now has.
                Assert.Equal(disciplineLevel + 1, Player.Richard.Skills["Discipline"].Value);
                Assert.Equal(leadershipLevel + 1, Player.Rosealia.Skills["Leadership"].Value);
                Assert.Equal(diplomacyLevel, Player.Richard.Skills["Diplomacy"].Value);
                Assert.Equal(exp, Player.CurrentExpTotal);
                Assert.Same(stopTime, Player.UnlockableSlots[1]);
            }
            finally
            {
                // The slot is cleared before the unlockable is removed.
                Player.UnlockableSlots[1] = null;
                Player.Unlockables.Remove(stopTime);
                Console("setexp " + expBefore);
            }
        }

        [Fact]
        public void UpgradingAUnitsStatWithJustItsCostTakesThatCost()
        {
            ToMap();
            int goldBefore = Player.Gold;
            Unit spearman = Player.Richard.Units["Spearman"];
            int damage = spearman.BaseDamage;
            // Gold exactly the cost: the upgrade must go through when gold equals the cost and
            // leave 0, for example 150 gold against a cost of 150.
            Console("setgold " + spearman.UpgradeCost);
            try
            {
                // A property cannot be passed by ref, so the player goes through a local.
                Player player = Player;
                Assert.Equal(damage + 1, spearman.UpgadeUnit(ref player, Stats.Damage));
                Assert.Equal(0, Player.Gold);
            }
            finally
            {
                // The upgrade changed the shared Spearman itself, so its damage is put back here.
                spearman.BaseDamage = damage;
                Console("setgold " + goldBefore);
            }
        }

        [Fact]
        public void TrainingFromPauseUpgradesAndUnlocksUnitsPayingGoldWarnsOnLowGoldAndNoUndoesIt()
        {
            ToMap();
            int goldBefore = Player.Gold;
            Console("setgold 5000");
            try
            {
                Unit spearman = Player.Richard.Units["Spearman"];
                Unit halberdier = Player.Richard.Units["Halberdier"];
                int damage = spearman.BaseDamage;
                Assert.False(halberdier.Unlocked);
                int spearmanCost = spearman.UpgradeCost;
                int halberdierCost = halberdier.UpgradeCost;

                PlayedGame.Press(Keys.Escape);
                Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Pause));
                Scene pause = Component.GetService<SceneManager>().CurrentScene;
                // If UpgradeStatsButton is not reached in six Downs, Enter presses another button
                // and the RunUntil below fails.
                for (int i = 0; i < 6 && !((Button)pause.FindObject("UpgradeStatsButton")).isSelected; i++)
                {
                    PlayedGame.Press(Keys.Down);
                }
                PlayedGame.Press(Keys.Enter);
                Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Upgrade));

                // Y: the units page, Richard's Spearman's damage first; Enter pays gold for a point, Back refunds it
                Press(Keys.Y, Keys.Enter);
                Assert.Equal(damage + 1, spearman.BaseDamage);
                Assert.Equal(5000 - spearmanCost, Player.Gold);
                Press(Keys.Back);
                Assert.Equal(damage, spearman.BaseDamage);
                Assert.Equal(5000, Player.Gold);

                // Right: the locked Halberdier; Enter unlocks him paying his cost
                Press(Keys.Right, Keys.Enter);
                Assert.True(halberdier.Unlocked);
                int gold = 5000 - halberdierCost;
                Assert.Equal(gold, Player.Gold);

                // another Spearman point would leave too little gold: a warning asks first (No chosen), Yes then buys it
                Press(Keys.Left, Keys.Enter);
                Assert.Equal(gold, Player.Gold);
                Press(Keys.Enter);
                Assert.Equal(gold, Player.Gold);
                Assert.Equal(damage, spearman.BaseDamage);
                Press(Keys.Enter, Keys.Left, Keys.Enter);
                Assert.Equal(damage + 1, spearman.BaseDamage);
                Assert.Equal(gold - spearmanCost, Player.Gold);

                // Escape: back to the generals page, then the unsaved-changes box; No restores the player as he came, to Pause
                Press(Keys.Escape, Keys.Escape, Keys.Left, Keys.Enter);
                Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Pause));
                // No undoes both the Halberdier unlock and the Spearman point bought through the
                // warning, not just the last change.
                Assert.Equal(5000, Player.Gold);
                Assert.False(Player.Richard.Units["Halberdier"].Unlocked);
                Assert.Equal(damage, Player.Richard.Units["Spearman"].BaseDamage);

                // Leaves the shared game on the Map for the next test.
                PlayedGame.Press(Keys.Escape);
                Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Map));
            }
            finally
            {
                // Put back even when an assert fails.
                Console("setgold " + goldBefore);
            }
        }
    }
}
