/*
 * Holds a general's name fields, skill slot IDs and keyed skills and units in a form XmlSerializer
 * can write. The two dictionaries are hidden from the serializer and exposed as DictionaryEntry
 * arrays instead; their getters flatten the dictionaries and their setters rebuild them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using System.Xml.Serialization;

using Tower_Defense.Generals.Skills;

namespace Tower_Defense.State_Machine
{
    public class GeneralData
    {
        public string Name;
        public string LastName;
        public string FirstName;

        /// <summary>
        /// XmlSerializer cannot write dictionaries, so skills goes through SkillsSerializer and
        /// units through UnitsSerializer.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, Skill> skills;
        public string slot1ID;
        public string slot2ID;

        [XmlIgnore]
        public Dictionary<string, UnitData> units;

        /// <summary>
        /// Starts with empty strings and dictionaries, so the serializer setters always have a
        /// dictionary to clear.
        /// </summary>
        public GeneralData()
        {
            Name = "";
            LastName = "";
            FirstName = "";

            skills = new Dictionary<string, Skill>();
            slot1ID = "";
            slot2ID = "";

            units = new Dictionary<string, UnitData>();
        }

        [System.Xml.Serialization.XmlArray("Skills")]
        [System.Xml.Serialization.XmlArrayItem("SkillsItem", typeof(DictionaryEntry))]
        public DictionaryEntry[] SkillsSerializer
        {
            get
            {
                DictionaryEntry[] entries = new DictionaryEntry[skills.Count];

                for (int i = 0; i < entries.Count(); ++i)
                {
                    // Pairs the i-th key with the i-th value, since Dictionary keeps Keys and
                    // Values in matching order. Each ElementAt walks from the start, so n entries
                    // cost about n squared steps.
                    entries[i] = new DictionaryEntry(skills.Keys.ElementAt<string>(i), skills.Values.ElementAt<Skill>(i));
                }
                return entries;
            }
            set
            {
                // Replaces the current contents. A repeated key throws from Add, and a value that
                // is not a Skill fails the cast.
                skills.Clear();

                for (int i = 0; i < value.Count(); ++i)
                {
                    skills.Add((string)value[i].Key, (Skill)value[i].Value);
                }
            }
        }
        [System.Xml.Serialization.XmlArray("Units")]
        [System.Xml.Serialization.XmlArrayItem("UnitsItem", typeof(DictionaryEntry))]
        public DictionaryEntry[] UnitsSerializer
        {
            get
            {
                DictionaryEntry[] entries = new DictionaryEntry[units.Count];

                for (int i = 0; i < entries.Count(); ++i)
                {
                    entries[i] = new DictionaryEntry(units.Keys.ElementAt<string>(i), units.Values.ElementAt<UnitData>(i));
                }
                return entries;
            }
            set
            {
                // Same rebuild as for skills, with UnitData values.
                units.Clear();

                for (int i = 0; i < value.Count(); ++i)
                {
                    units.Add((string)value[i].Key, (UnitData)value[i].Value);
                }
            }
        }
	}
}
