/*
 * Holds one player's campaign state: gold and experience with string copies kept for display,
 * owned and slotted unlockables, location reports, completed missions and four generals. BuyUnit
 * picks a general's unit table and, if the purchase succeeds, returns a fresh clone of that unit.
 * Clone makes a copy that gets its own Njal, Richard and Rosealia, while every other reference
 * stays shared with the source.
 */
using Microsoft.Xna.Framework;
using NothingEngine;
using NothingEngine.Objects;
using System;
using System.Collections.Generic;
using Tower_Defense.Battles;
using Tower_Defense.Generals;
using Tower_Defense.Unlockables;
using Tower_Defense.Units;

namespace Tower_Defense.Objects
{
    public class Player : GameBase
    {
        protected int gold;
        /// <summary>
        /// Updated only through the Gold setter; writing the gold field directly leaves this text
        /// out of date.
        /// </summary>
        public string GoldString = "0";

        protected int currentExpTotal;
        public string CurrentExpTotalString = "0";

        public List<Unlockable> Unlockables;

        const int NumberOfUnlockableSlots = 4;
        /// <summary>
        /// Fixed at four entries, each null until something is assigned to it.
        /// </summary>
        public Unlockable[] UnlockableSlots = new Unlockable[NumberOfUnlockableSlots];

        public Dictionary<string, LocationReport> LocationReports;

        public List<string> MissionsCompleted;
        public string LastTownName;
        public string LastBattleName;

        public General Njal;
        public General Rosealia;
        public General Richard;
        public General Misc;

        public List<string> Hooksread;

        /// <summary>
        /// Only these three lists are created here; LocationReports and the generals stay null
        /// until they are assigned.
        /// </summary>
        public Player(string id)
            : base(id, new Vector3(0, 0, 0), new Vector3(0, 0, 0))
        {
            Hooksread = new List<string>();
            Unlockables = new List<Unlockable>();
            MissionsCompleted = new List<string>();
        }

        public int Gold
        {
            get
            {
                return gold;
            }
            set
            {
                gold = value;
                GoldString = gold.ToString();
            }
        }

        public int CurrentExpTotal
        {
            get
            {
                return currentExpTotal;
            }
            set
            {
                currentExpTotal = value;
                CurrentExpTotalString = currentExpTotal.ToString();
            }
        }

        /// <summary>
        /// Buy receives the player by ref, and `this` cannot be passed by ref, so a local copy of
        /// the reference is used. The stored unit is a template: on success a clone is returned
        /// with cloneIcon false and resetAnimation true. A failed purchase falls through to return
        /// null.
        /// </summary>
        public Unit BuyUnit(Generals.Generals general, string unitType)
        {
            Player player = this;
            switch (general)
            {
                case Generals.Generals.Misc:
                    if (Misc.Units[unitType].Buy(ref player))
                        return Misc.Units[unitType].Clone(false, true);
                    break;
                case Generals.Generals.Njal:
                    if (Njal.Units[unitType].Buy(ref player))
                        return Njal.Units[unitType].Clone(false, true);
                    break;
                case Generals.Generals.Richard:
                    if (Richard.Units[unitType].Buy(ref player))
                        return Richard.Units[unitType].Clone(false, true);
                    break;
                case Generals.Generals.Rosealia:
                    if (Rosealia.Units[unitType].Buy(ref player))
                        return Rosealia.Units[unitType].Clone(false, true);
                    break;
                default:
                    throw new Exception("Unknown General Type In Player.BuyUnit()");
            }
            return null;
        }

        /// <summary>
        /// MemberwiseClone shares the lists, dictionary, slot array and Misc with the original;
        /// only the three generals cloned below are separate objects.
        /// </summary>
        public Player Clone()
        {
            Player result = (Player)this.MemberwiseClone();
            result.Njal = Njal.Clone();
            result.Richard = Richard.Clone();
            result.Rosealia = Rosealia.Clone();
            return result;
        }
    }
}
