/*
 * Groups hordes into a wave that begins a set time after the battle starts. Update is called with
 * the current game time. Once more than the start time has passed since BattleStart, its first
 * such call stamps each horde's start time. From then on it asks every horde whether to release a
 * monster, raising AddMonster with the horde's monster ID for each release. It raises WaveComplete
 * whenever all hordes report complete. Handlers are kept in plain lists and run in the order they
 * were added.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using NothingEngine;
using Microsoft.Xna.Framework.Graphics;

using NothingEngine.Objects;

namespace Tower_Defense.Battles
{
    public delegate void AddMonsterDelegate(string monsterID);
    public delegate void WaveCompleteDelegate(MonsterWave wave);
    public class MonsterWave : GameBase
    {

        /// <summary>
        /// These lists back the custom event accessors. A handler added twice is called twice, and
        /// each remove drops only its first occurrence.
        /// </summary>
        private List<AddMonsterDelegate> addMonsterEvent;
        private List<WaveCompleteDelegate> waveCompleteEvent;


        List<MonsterHorde> hordes;
        /// <summary>
        /// The start time is stored once, in milliseconds, and both the seconds and milliseconds
        /// properties read and write this field.
        /// </summary>
        float startTimeInMills;

        double battleStart;

        public MonsterWave(string id) :base(id, new Vector3(), new Vector3())
        {
            this.addMonsterEvent = new List<AddMonsterDelegate>();
            this.waveCompleteEvent = new List<WaveCompleteDelegate>();

            this.hordes = new List<MonsterHorde>();
              
        }

        public List<MonsterHorde> Hordes
        {
            get { return hordes; }
        }

        /// <summary>
        /// Appends a horde of monsters to the game object
        /// </summary>
        /// <param name="horde"></param>
        public void AddHorde(MonsterHorde horde)
        {
            this.hordes.Add(horde);
        }

        /// <summary>
        /// The time in seconds the monster wave should start released monsters
        /// </summary>
        public float StartTimeInSeconds
        {
            // For example, setting 2.5 seconds stores 2500, which StartTimeInMilliseconds then
            // returns.
            set { startTimeInMills = value * 1000; }
            get { return startTimeInMills/1000.0f; }
        }

        public float StartTimeInMilliseconds
        {
            set { startTimeInMills = value; }

            get { return startTimeInMills; }
        }

        /// <summary>
        /// BattleStart is the game time, in milliseconds, from which Update measures the start
        /// delay.
        /// </summary>
        public double BattleStart
        {
            get { return battleStart; }
            set { battleStart = value; }
        }
        //*****************Event Code

        private bool hordesStarted = false;

        public event AddMonsterDelegate AddMonster
        {
            add { addMonsterEvent.Add(value); }
            remove { addMonsterEvent.Remove(value); }
        }

        public event WaveCompleteDelegate WaveComplete
        {
            add { waveCompleteEvent.Add(value); }
            remove { waveCompleteEvent.Remove(value); }
        }
        void FireAddMonsterEvent(string monsterID)
        {
            // Handlers run in the order they subscribed. If one throws, the remaining handlers do
            // not run and the exception reaches Update's caller.
            foreach (AddMonsterDelegate evt in addMonsterEvent)
            {
                evt(monsterID);
            }
        }

        void FireWaveCompleteEvent()
        {
            foreach (WaveCompleteDelegate evt in waveCompleteEvent)
            {
                evt(this);
            }
        }

        //*******************

        /// <summary>
        /// Handles the release and quantities of monsters to game
        /// </summary>
        /// <param name="gameTime"></param>
        public void Update(TimeSpan gameTime)
        {
            //The monster wave in the basket is ready to start releasing monsters
            if (gameTime.TotalMilliseconds - battleStart > startTimeInMills)
            {
                // hordesStarted stops the horde start times from being reset on later calls. For
                // example, with BattleStart 1000 and a start time of 500, a call at 1600 ms starts
                // the hordes, since 600 is more than 500.
                if (!hordesStarted)
                {
                    foreach (var horde in hordes)
                    {
                        horde.WaveStartTime = gameTime.TotalMilliseconds;
                    }
                    hordesStarted = true;
                }
                //The monster wave is stil in cycle and needs to update the hordes
                {
                 
                    // Every horde is updated on each call, including ones that are already
                    // complete, so one call can release a monster from several hordes.
                    bool allHordesComplete = true;
                    foreach (var horde in hordes)
                    {
                        if (horde.ReadyToRelease(gameTime))
                        {
                            //Adds the monsterID to the game object 
                            FireAddMonsterEvent(horde.MonsterID);
                        }
                        if(!horde.HordeComplete)
                            allHordesComplete = false;


                    }

                    // This is raised on every Update call for as long as all hordes report
                    // complete. A wave with no hordes raises it on its first Update past the start
                    // time.
                    if (allHordesComplete)
                        FireWaveCompleteEvent();
                }
            }
        }

        public MonsterWave Clone()
        {
            // The copy keeps the ID, the start time and clones of the hordes. It gets empty
            // handler lists, a BattleStart of 0, and hordesStarted false.
            MonsterWave result = new MonsterWave(id);
            result.StartTimeInMilliseconds = this.StartTimeInMilliseconds;
            foreach (var horde in Hordes)
            {
                result.AddHorde(horde.Clone());
            }

            return result;
        }

    }
}
