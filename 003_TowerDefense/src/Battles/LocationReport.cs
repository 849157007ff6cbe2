/*
 * Tracks one location's progress: its name, an unlock flag, and per-mission gold and experience
 * records keyed by battle ID. It also keeps location-wide totals of gold earned and gold known
 * about as sums over those missions. The update methods keep each mission's highest value and then
 * rebuild the matching total from scratch. The dictionary is marked XmlIgnore, so XML round-trips
 * go through MissionCompleteStatusSerializer as a DictionaryEntry array, and its setter rebuilds
 * both totals while loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Tower_Defense.Battles
{
    public class LocationReport
    {
        /// <summary>
        /// Best results recorded for a single mission; each field only ever rises through the
        /// Update methods.
        /// </summary>
        public class GoldStat
        {
            public int GoldKnownAbout;

            public int GoldEarned;

            public int ExpKnownAbout;

            public int ExpEarned;
        }

        public string LocationName;

        public bool UnlockableUnlocked;

        public int GoldKnownAbout;

        public int GoldEarned;

        [XmlIgnore]
        public Dictionary<string, GoldStat> MissionsCompleteStatus;

        public LocationReport()
        {
            this.LocationName = "";

            this.UnlockableUnlocked = false;

            this.GoldKnownAbout = 0;

            this.GoldEarned = 0;

            this.MissionsCompleteStatus = new Dictionary<string, GoldStat>();
        }

        /// <summary>
        /// The battle ID must already be a key, or the indexer throws KeyNotFoundException.
        /// Example: missions hold 30 and 50; updating the second with 40 leaves it at 50, and the
        /// resum gives GoldEarned 80.
        /// </summary>
        public void UpdateGoldEarned(string battleID, int gold)
        {
            if (gold > MissionsCompleteStatus[battleID].GoldEarned)
            {
                this.MissionsCompleteStatus[battleID].GoldEarned = gold;
            }

            // Resumming every mission, instead of adding a difference, keeps the total consistent
            // with the dictionary; only positive values are counted.
            GoldEarned = 0;
            foreach (GoldStat goldStat in MissionsCompleteStatus.Values)
            {
                if (goldStat.GoldEarned > 0)
                {
                    GoldEarned += goldStat.GoldEarned;
                }
            }
        }

        /// <summary>
        /// Same keep-the-highest rule for experience, but no location-wide experience total exists,
        /// so nothing is resummed.
        /// </summary>
        public void UpdateExpEarned(string battleID, int exp)
        {
            if (exp > MissionsCompleteStatus[battleID].ExpEarned)
            {
                this.MissionsCompleteStatus[battleID].ExpEarned = exp;
            }
        }

        /// <summary>
        /// Mirrors UpdateGoldEarned for the gold the player has learned about: it keeps the highest
        /// value per mission, then rebuilds GoldKnownAbout.
        /// </summary>
        public void UpdateGoldKnownAbout(string battleID, int gold)
        {
            if (gold > MissionsCompleteStatus[battleID].GoldKnownAbout)
            {
                this.MissionsCompleteStatus[battleID].GoldKnownAbout = gold;
            }

            GoldKnownAbout = 0;
            foreach (GoldStat goldStat in MissionsCompleteStatus.Values)
            {
                if (goldStat.GoldKnownAbout > 0)
                {
                    GoldKnownAbout += goldStat.GoldKnownAbout;
                }
            }
        }

        [XmlArray("MissionCompleteStatus")]
        [XmlArrayItem("MissionCompleteStatusItem", Type = typeof(System.Collections.DictionaryEntry))]
        public System.Collections.DictionaryEntry[] MissionCompleteStatusSerializer
        {
            set
            {
                // Clearing first makes a load replace any existing mission data instead of merging
                // with it. Duplicate keys in the incoming array would make Add throw
                // ArgumentException.
                MissionsCompleteStatus.Clear();
                GoldEarned = 0;
                GoldKnownAbout = 0;

                for (int i = 0; i < value.Count(); i++)
                {
                    // Each entry's Value must be a GoldStat and its Key a string, or the casts
                    // throw InvalidCastException.
                    GoldStat goldStat = (GoldStat)value[i].Value;

                    this.MissionsCompleteStatus.Add((string)value[i].Key, goldStat);

                    if (goldStat.GoldEarned >= 0)
                    {
                        GoldEarned += goldStat.GoldEarned;
                    }

                    if (goldStat.GoldKnownAbout >= 0)
                    {
                        GoldKnownAbout += goldStat.GoldKnownAbout;
                    }
                }
            }

            // Pairs the i-th key with the i-th value, which relies on a Dictionary enumerating
            // Keys and Values in matching order.
            get
            {
                System.Collections.DictionaryEntry[] loacationReport = new System.Collections.DictionaryEntry[this.MissionsCompleteStatus.Count];

                for (int i = 0; i < loacationReport.Count(); i++)
                {
                    loacationReport[i] = new System.Collections.DictionaryEntry(this.MissionsCompleteStatus.Keys.ElementAt(i), this.MissionsCompleteStatus.Values.ElementAt(i));
                }

                return loacationReport;
            }
        }
    }
}
