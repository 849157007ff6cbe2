/*
 * Stores a save game in a form XmlSerializer can write and read. Plain lists, an array and
 * GeneralData hold most of the state. The location-report dictionary is excluded and goes through
 * the LocationReportsSerializer property as an array of key/value entries instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NothingEngine;
using NothingEngine.Objects;
using Tower_Defense.Battles;
using Tower_Defense.Generals;
using Tower_Defense.Units;
using Tower_Defense.Unlockables;
using Tower_Defense.Objects;
using Microsoft.Xna.Framework.Storage;
using System.Xml.Serialization;

namespace Tower_Defense.State_Machine 
{
    public class SaveData
    {
        public List<string> UnlockablesIDs;
        public string[] UnlockableSlotsIDs;
        public List<string> MissionsCompleted;
        public GeneralData Njal;
        public GeneralData Rosealia;
        public GeneralData Richard;

        /// <summary>
        /// XmlSerializer cannot handle Dictionary, so this field is skipped and written through the
        /// array property below.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, LocationReport> LocationReports;

        [XmlArray("LocationReports"), XmlArrayItem("LocationReportsItem", typeof(System.Collections.DictionaryEntry))]
        public System.Collections.DictionaryEntry[] LocationReportsSerializer
        {
            get
            {
                // Pairs each key and value by index. For a Dictionary, Keys and Values list their
                // items in the same order, so each entry keeps its own key and value together.
                System.Collections.DictionaryEntry[] retArray = new System.Collections.DictionaryEntry[LocationReports.Count];
                for (int index = 0; index < retArray.Count(); ++index)
                    retArray[index] = new System.Collections.DictionaryEntry(LocationReports.Keys.ElementAt(index), LocationReports.Values.ElementAt(index));
                return retArray;
            }
            set
            {
                // Clears and refills the dictionary the constructor created. A repeated key makes
                // Add throw, and each entry must cast to a string key and a LocationReport value.
                LocationReports.Clear();
                for (int index = 0; index < value.Count(); ++index)
                    LocationReports.Add(((string)value[index].Key), ((LocationReport)value[index].Value));
            }
        }

        public SaveData()
        {
            // Starts as a one-element array whose only entry is null.
            UnlockableSlotsIDs = new String[1];
            UnlockablesIDs = new List<String>();
            MissionsCompleted = new List<string>();
            LocationReports = new Dictionary<string, LocationReport>();
            // Each general starts as an empty GeneralData, so a fresh SaveData is never left with
            // null general fields.
            Njal = new GeneralData();
            Rosealia = new GeneralData();
            Richard = new GeneralData();
        }
        
    }
}
