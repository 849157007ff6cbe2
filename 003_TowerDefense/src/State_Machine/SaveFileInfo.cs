/*
 * Holds one saved game's summary (name, play time, timestamp, gold, experience, last battle and
 * town, image, file name), and SaveFileList is an XML-serializable list of these summaries.
 */
#region Using Statements

using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using System.Xml.Serialization;
#endregion

namespace Tower_Defense.State_Machine
{

    public class SaveFileInfo
    {
        public string Name;
        /// <summary>
        /// A duration stored as a DateTime; the save panel shows its hours from Ticks and its
        /// minutes and seconds from Minute and Second.
        /// </summary>
        public DateTime TotalTimePlayed;
        public DateTime TimeStamp;
        public int CurrentGold;
        public int CurrentExp;
        public string LastBattle;
        public string LastTown;
        public string ImageAsset;

        public string FileName;

        /// <summary>
        /// Strings start empty and numbers at zero, so a new entry has no null fields.
        /// </summary>
        public SaveFileInfo()
        {
            Name = "";
            TotalTimePlayed = new DateTime();
            TimeStamp = new DateTime();
            CurrentGold = 0;
            CurrentExp = 0;
            LastBattle = "";
            LastTown = "";
            ImageAsset = "";
            FileName = "";
        }
    }

    /// <summary>
    /// This class holds the list of save file descriptions
    /// </summary>
    [XmlInclude(typeof(SaveFileInfo))]
    public class SaveFileList : List<SaveFileInfo>
    {
    }
}
