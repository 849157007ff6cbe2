/*
 * Holds one battle's map (grid, background sprite, path, tiles and the grid cells the path covers)
 * together with its monster waves, works out reward totals from a monster database, and drives the
 * waves each frame. All three constructors build the same state from different inputs and
 * subscribe nextWave_WaveComplete to every wave's WaveComplete. A wave that reports completion is
 * queued and removed at the start of the next Update; the remaining waves then get the accumulated
 * unpaused time. When no waves remain, each BattleComplete handler is called with this object, and
 * that repeats on every later Update. CalculateGoldReward has to run before GetRewardsPerMonster,
 * because it sets GoldPerMonster.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NothingEngine;
using Microsoft.Xna.Framework.Graphics;
using Tower_Defense.DataTypes;
using NothingEngine.Objects;
using NothingEngine.Pathing;
using Tower_Defense.Objects;
using Microsoft.Xna.Framework;
using NothingEngine.Managers;
using Tower_Defense.State_Machine;

namespace Tower_Defense.Battles
{
    #region Battle Info
    public class BattleInformation : GameBase
    {
        #region events
        /// <summary>
        /// Backing store for the BattleComplete event, so that FireBattleCompleteEvent can call
        /// each handler in the order it was added.
        /// </summary>
        List<BattleCompleteDelegete> battleCompleteEvent;
        #endregion

        #region properties

        /// <summary>
        /// Waves still running. The constructors store the caller's list itself, so the removals in
        /// Update also shrink that list. AllWavesComplete tests this list for emptiness.
        /// </summary>
        List<MonsterWave> monsterWaves;
        /// <summary>
        /// Completed waves stay here after they leave monsterWaves, so that Dispose can still
        /// dispose them.
        /// </summary>
        List<MonsterWave> monsterWavesCompelete;
        /// <summary>
        /// Filled by nextWave_WaveComplete and drained at the start of Update, outside the loop
        /// that enumerates monsterWaves.
        /// </summary>
        List<MonsterWave> monsterWavesToRemove = new List<MonsterWave>();
        /// <summary>
        /// Battle clock that advances only while the StateMachine is not paused. Waves get this
        /// value instead of the raw GameTime.
        /// </summary>
        TimeSpan simulationTotalGameTime = new TimeSpan();
        public Grid Grid;
        public Sprite2D Background;
        public Path Path;
        public string MissionName;
        public List<Tile> Tiles;
        public int TotalMonsters;
        public int TotalExp;
        public int GoldPerMonster;
        public int EarnedExp;
        public int MonstersKilled;
        public int LostBattleMark;
        public int ExcellentBattleMark;
        public string UnlockableID;
        /// <summary>
        /// Grid cells covered by Path, from Grid.GetPathCells. Each constructor computes it last,
        /// after Grid and Path have been assigned.
        /// </summary>
        public List<Point> Pathmask;
        public BattleData BattleData;

        int totalGold;
        /// <summary>
        /// Stays zero until CalculateGoldReward runs.
        /// </summary>
        public int TotalGold { get { return totalGold; } }
        #endregion

        #region constructors
        /// <summary>
        /// Builds Grid and one Tile per TileData from raw data, with tile ids id + "Tile" + index.
        /// The background is built by SetupBackground, so the graphics device must already exist.
        /// BattleData stays null, and Dispose then skips it.
        /// </summary>
        public BattleInformation(
            string id,
            string missionName,
            Texture2D background,
            GridData gridData,
            Path path,
            List<TileData> tileData,
            List<MonsterWave> waves,
            string unlockableID)
            : base(id)
        {
            battleCompleteEvent = new List<BattleCompleteDelegete>();
            monsterWaves = waves;
            monsterWavesCompelete = new List<MonsterWave>();

            MissionName = missionName;
            Grid = new Grid("BattleGrid", gridData);
            Path = path;
            Tiles = new List<Tile>();
            SetupBackground(background);

            for (int i = 0; i < tileData.Count; i++)
            {
                Tiles.Add(new Tile(
                    id + "Tile" + i,
                    tileData[i]
                    ));
            }

            foreach (MonsterWave wave in monsterWaves)
                wave.WaveComplete += new WaveCompleteDelegate(nextWave_WaveComplete);

            UnlockableID = unlockableID;

            Pathmask = Grid.GetPathCells(Path);
        }
        /// <summary>
        /// Uses the given grid, tile list and background sprite as they are, without rebuilding
        /// them. BattleData stays null.
        /// </summary>
        public BattleInformation(
            string id,
            string missionName,
            Sprite2D background,
            Grid grid,
            Path path,
            List<Tile> tiles,
            List<MonsterWave> waves,
            string unlockableID)
            : base(id)
        {
            battleCompleteEvent = new List<BattleCompleteDelegete>();
            monsterWaves = waves;
            monsterWavesCompelete = new List<MonsterWave>();

            MissionName = missionName;
            Grid = grid;
            Path = path;
            Tiles = tiles;
            Background = background;

            foreach (MonsterWave wave in monsterWaves)
                wave.WaveComplete += new WaveCompleteDelegate(nextWave_WaveComplete);

            UnlockableID = unlockableID;
            Pathmask = Grid.GetPathCells(Path);
        }
        /// <summary>
        /// Builds everything from one BattleData and keeps that record, so Dispose disposes it
        /// together with the battle.
        /// </summary>
        public BattleInformation(BattleData data)
            : base(data.MissionId)
        {
            battleCompleteEvent = new List<BattleCompleteDelegete>();
            monsterWaves = data.Monsters;
            monsterWavesCompelete = new List<MonsterWave>();

            MissionName = data.MissionName;
            Grid = new Grid(id + "Grid", data.griddata);
            Path = data.currentpath;
            Tiles = new List<Tile>();

            // The postfix increment names the tiles Tile0, Tile1 and so on, matching the indices
            // the first constructor produces.
            int index = 0;
            foreach (TileData tile in data.tiledata)
            {
                Tiles.Add(new Tile(
                    id + "Tile" + index++,
                    tile
                    ));
            }

            foreach (MonsterWave wave in monsterWaves)
                wave.WaveComplete += new WaveCompleteDelegate(nextWave_WaveComplete);

            SetupBackground(data.Map);
            UnlockableID = data.UnlockableId;
            BattleData = data;
            Pathmask = Grid.GetPathCells(Path);
        }
        #endregion

        #region rewards
        /// <summary>
        /// Integer division by TotalMonsters throws DivideByZeroException when the waves hold no
        /// monsters. Example with 40 monsters and TotalExp 4790: expPerMonster is 119, and 119*40 =
        /// 4760, which truncates to 4000 through /1000*1000. That gives totalGold 3000 and
        /// GoldPerMonster 75.
        /// </summary>
        public int CalculateGoldReward(Dictionary<string, MonsterData> database)
        {
            CalculateTotals(database);

            int expPerMonster = TotalExp / TotalMonsters;
            // Math.Round leaves the integer product unchanged. The int division then drops
            // everything below a thousand before the 0.75 factor is applied, and the final cast
            // truncates.
            totalGold = (int)((int)Math.Round((double)expPerMonster * TotalMonsters, 3) / 1000 * 1000 * 0.75f);
            GoldPerMonster = totalGold / TotalMonsters;

            // Both marks are truncated monster counts. With 40 monsters, LostBattleMark is 8 and
            // ExcellentBattleMark is (int)0.8 = 0.
            LostBattleMark = (int)(TotalMonsters * 0.2f);
            ExcellentBattleMark = (int)(TotalMonsters * 0.02f);

            return totalGold;
        }
        /// <summary>
        /// Totals cover only the waves still in monsterWaves, so calling this after some waves have
        /// completed gives smaller numbers. A MonsterID missing from the database throws
        /// KeyNotFoundException.
        /// </summary>
        public void CalculateTotals(Dictionary<string, MonsterData> database)
        {
            TotalMonsters = 0;
            TotalExp = 0;
            foreach (MonsterWave w in monsterWaves)
            {
                foreach (MonsterHorde h in w.Hordes)
                {
                    TotalMonsters += h.Quantity;
                    TotalExp += database[h.MonsterID].exp * h.Quantity;
                }
            }
        }
        /// <summary>
        /// Produces one entry per horde, not per monster type, so two hordes of the same monster
        /// give two entries. The gold values are zero unless CalculateGoldReward ran first.
        /// </summary>
        public List<MonsterRewards> GetRewardsPerMonster(Dictionary<string, MonsterData> database)
        {
            List<MonsterRewards> result = new List<MonsterRewards>();
            MonsterRewards monsterRewards;

            foreach (MonsterWave w in monsterWaves)
            {
                foreach (MonsterHorde h in w.Hordes)
                {
                    monsterRewards = new MonsterRewards();
                    monsterRewards.name = database[h.MonsterID].name;
                    monsterRewards.quantity = h.Quantity;
                    monsterRewards.exp = database[h.MonsterID].exp * h.Quantity;
                    monsterRewards.gold = h.Quantity * GoldPerMonster;
                    monsterRewards.singlehp = database[h.MonsterID].hp;
                    monsterRewards.wavehp = monsterRewards.singlehp * h.Quantity;
                    monsterRewards.speed = database[h.MonsterID].speed;

                    result.Add(monsterRewards);
                }
            }
            return result;
        }
        #endregion

        #region setup
        /// <summary>
        /// Draws a 720-pixel-high slice of the texture, as wide as the viewport aspect ratio
        /// requires and right-aligned at texture x 1280, stretched over the whole viewport. For a
        /// 960x720 viewport, imageWidth is 960 and the source rectangle starts at x 320.
        /// </summary>
        void SetupBackground(Texture2D background)
        {
            int windowHeight = 720;
            int imageWidth = (int)(windowHeight * Game.GraphicsDevice.Viewport.AspectRatio);

            Viewport viewport = Game.GraphicsDevice.Viewport;
            Vector2 center = new Vector2(viewport.Width / 2, Game.GraphicsDevice.Viewport.Height / 2);

            Background = new Sprite2D(
                id + "Background",
                new Vector3(Game.GraphicsDevice.Viewport.Width / 2, Game.GraphicsDevice.Viewport.Height / 2, 1),
                new Point(Game.GraphicsDevice.Viewport.Width, Game.GraphicsDevice.Viewport.Height),
                new Rectangle(1280 - imageWidth, 0, imageWidth, windowHeight),
                0f,
                SpriteEffects.None,
                background,
                ReferencePoint.MiddleCenter,
                Color.White
                );
        }
        #endregion

        #region Events
        public event BattleCompleteDelegete BattleComplete
        {
            add { battleCompleteEvent.Add(value); }
            remove { battleCompleteEvent.Remove(value); }
        }

        /// <summary>
        /// Forwards the subscription to each wave that is still in monsterWaves at that moment.
        /// Waves removed earlier neither get the handler nor lose it on remove.
        /// </summary>
        public event AddMonsterDelegate AddMonster
        {
            add
            {
                foreach (MonsterWave wave in monsterWaves)
                {
                    wave.AddMonster += value;
                }
            }
            remove
            {
                foreach (MonsterWave wave in monsterWaves)
                {
                    wave.AddMonster -= value;
                }
            }
        }
        #endregion

        #region Event Firing
        void FireBattleCompleteEvent()
        {
            foreach (BattleCompleteDelegete d in battleCompleteEvent)
            {
                d(this);
            }
        }
        #endregion

        #region Event Handling

        void nextWave_WaveComplete(MonsterWave wave)
        {
            monsterWavesToRemove.Add(wave);     //will remove the object outside of the foreach loop
            // Also recorded as complete, so that Dispose still reaches the wave after Update
            // removes it from monsterWaves.
            monsterWavesCompelete.Add(wave);
        }
        #endregion

        #region properties
        /// <summary>
        /// Also true right after construction when the wave list is empty, which makes the first
        /// Update fire BattleComplete.
        /// </summary>
        public bool AllWavesComplete
        {
            get
            {
                return (monsterWaves.Count == 0);
            }
        }
        #endregion

        #region drawing
        /// <summary>
        /// Draw renders only the tiles, so the background has to be drawn through this separate
        /// call.
        /// </summary>
        public void DrawBackground(GameTime gameTime)
        {
            if (Background != null)
                Background.Draw(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (Tiles != null)
            {
                foreach (Tile t in Tiles)
                {
                    t.Draw(gameTime);
                }
            }
        }
        #endregion

        #region updating
        /// <summary>
        /// Order per frame: drop the waves queued last frame, advance the clock, stamp the start
        /// time on new waves, update the waves, then check for completion. A wave that completes
        /// during this frame's loop is removed only on the next Update, so BattleComplete fires one
        /// frame later.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            /*
             * instead of removing inside the foreach loop, which causes an error because the enumerator is changed
             * copy and then remove from the outside
             */
            if (monsterWavesToRemove.Count > 0)
            {
                foreach (MonsterWave wave in monsterWavesToRemove)
                {
                    monsterWaves.Remove(wave);
                }
                monsterWavesToRemove.Clear();
            }

            //update and totals for time spent in battle
            if (Component.GetService<StateMachine>() == null || !Component.GetService<StateMachine>().Paused)
            {
                // When no StateMachine service is registered, the clock always advances.
                simulationTotalGameTime = simulationTotalGameTime.Add(gameTime.ElapsedGameTime);
            }
            foreach (MonsterWave wave in monsterWaves)
            {
                // A zero BattleStart means the wave has not been stamped yet. If the clock itself
                // is still zero, for example because the game is paused from the start, the stamp
                // stays zero and is retried on later frames.
                if (wave.BattleStart == 0)
                {
                    wave.BattleStart = simulationTotalGameTime.TotalMilliseconds;
                }
                wave.Update(simulationTotalGameTime);
            }
            //check to see if all of the next waves are complete
            if (AllWavesComplete)
            {
                FireBattleCompleteEvent();
            }
        }

        #endregion

        #region dispose
        /// <summary>
        /// Assumes Grid, Background, Path, Pathmask and Tiles are all non-null. Only BattleData is
        /// checked before use.
        /// </summary>
        public override void Dispose()
        {
            for (int i = 0; i < monsterWaves.Count; i++)
            {
                monsterWaves[i].Dispose();
                monsterWaves[i] = null;
            }
            monsterWaves.Clear();
            for (int i = 0; i < monsterWavesCompelete.Count; i++)
            {
                monsterWavesCompelete[i].Dispose();
                monsterWavesCompelete[i] = null;
            }
            monsterWavesCompelete.Clear();
            Grid.Dispose();
            Grid = null;
            Background.Dispose();
            Background = null;
            Path.Dispose();
            Path = null;
            Pathmask.Clear();
            Pathmask = null;
            if (BattleData != null)
            {
                BattleData.Dispose();
                BattleData = null;
            }

            for (int i = 0; i < Tiles.Count; i++)
            {
                Tiles[i].Dispose();
                Tiles[i] = null;
            }
            Tiles.Clear();

            base.Dispose();
        }
        #endregion
    }
    #endregion

    #region Monster Rewards
    /*
     * used to store the reward information per horde due to the amount of variables
     * and speed up display
     */
    public class MonsterRewards
    {
        public string name;
        public int quantity;
        public int gold;
        public int exp;
        /// <summary>
        /// Equals singlehp * quantity for the horde. Likewise, gold is quantity * GoldPerMonster.
        /// </summary>
        public int wavehp;
        public int singlehp;
        public float speed;
    }
    #endregion
}
