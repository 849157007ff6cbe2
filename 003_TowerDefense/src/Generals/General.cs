/*
 * Models a general as a name, a portrait sprite, a skill dictionary, two equipment slots and a
 * dictionary of units, and converts it to and from a GeneralData save record. The first
 * constructor starts with empty skills and units, while the second rebuilds a general from saved
 * data by creating a fixed set of four units for its type and then loading each unit's saved state
 * by dictionary key. GetData reverses that path, and Clone produces a copy with its own skill and
 * unit objects. Both constructors fill EquipIds according to the general type.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using NothingEngine;
using NothingEngine.Managers;
using NothingEngine.Objects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Tower_Defense;
using Tower_Defense.Units;
using Tower_Defense.Unlockables;
using Tower_Defense.State_Machine;
using Tower_Defense.Generals.Skills;
using Tower_Defense.Objects;
using Tower_Defense.User_Interface;

namespace Tower_Defense.Generals
{
    /// <summary>
    /// GameBase is constructed with the id and two zero vectors, so a general carries no meaningful
    /// position of its own.
    /// </summary>
    public class General : GameBase
    {
        protected string firstname;
        protected string lastname;
        protected Dictionary<string, Skill> skills;
        protected Unlockable slot1;
        protected Unlockable slot2;
        protected Dictionary<string, Unit> units;
        protected Sprite2D generalPicture;

        public Generals GeneralType;
        /// <summary>
        /// Ids of the unlockables tied to this general type; the Misc type gets none in either
        /// constructor.
        /// </summary>
        public List<string> EquipIds = new List<string>();

        /// <summary>
        /// Fresh general: skills and units start empty and both slots stay null until UpdateSlots
        /// or the setters fill them.
        /// </summary>
        public General(string id, string firstname, string lastname, Texture2D generalPicture, Generals general)
            : base(id, new Vector3(), new Vector3())
        {
            Skills = new Dictionary<string, Skill>();
            Units = new Dictionary<string, Unit>();
            this.generalPicture = new Sprite2D(id + "Picture", generalPicture);
            this.lastname = lastname;
            this.firstname = firstname;
            GeneralType = general;
            switch (general)
            {
                case Generals.Njal:
                    EquipIds.Add("WandOfTheUnblinkableEyeUnlockable");
                    EquipIds.Add("EberonsRobeUnlockable");
                    break;
                case Generals.Richard:
                    EquipIds.Add("DivineLanceUnlockable");
                    EquipIds.Add("SwordOfMightUnlockable");
                    break;
                case Generals.Rosealia:
                    EquipIds.Add("FangBowUnlockable");
                    EquipIds.Add("QuiverOfSpeedUnlockable");
                    break;

            }
        }

        /// <summary>
        /// The skills dictionary is taken from the data object itself rather than copied, so both
        /// refer to the same instance afterwards.
        /// </summary>
        public General(string id, Texture2D generalPicture, Generals general, GeneralData data,
            Unlockable slot1, Unlockable slot2) : base(id, new Vector3(), new Vector3())
        {
            this.generalPicture = new Sprite2D(id + "Picture", generalPicture);
            GeneralType = general;
            lastname = data.LastName;
            firstname = data.FirstName;
            Skills = data.skills;
            Slot1 = slot1;
            Slot2 = slot2;

            units = new Dictionary<string, Unit>();
            // The dictionary keys are the names used to look up saved unit data, and they are not
            // always the unit class names, for example "Halberdier" holds a Lancer and "Peltist" a
            // MountedArcher.
            switch (general)
            {
                case Generals.Njal:
                    Units.Add("Novices", new Novices("NovicesGeneralUnit", this, null));
                    Units.Add("Griffon", new Griffon("GriffonGeneralUnit", this, null));
                    Units.Add("Golem", new Golem("GolemGeneralUnit", this, null));
                    Units.Add("Meteor", new Meteor("MeteorGeneralUnit", this, null));
                    EquipIds.Add("WandOfTheUnblinkableEyeUnlockable");
                    EquipIds.Add("EberonsRobeUnlockable");
                    break;
                case Generals.Misc:
                    Units.Add("LitOil", new LitOil("LitOilMiscUnit", this, null));
                    Units.Add("TarPit", new TarPit("TarPitMiscUnit", this, null));
                    Units.Add("PitTrap", new PitTrap("PitTrapMiscUnit", this, null));
                    Units.Add("Barricade", new Barricade("BarricadeMiscUnit", this, null));
                    break;
                case Generals.Richard:
                    Units.Add("Spearman", new Spearman("SpearmanGeneralUnit", this, null));
                    Units.Add("Halberdier", new Lancer("LancerGeneralUnit", this, null));
                    Units.Add("Berzerker", new Swordsman("SwordsmanGeneralUnit", this, null));
                    Units.Add("Knight", new Knight("KnightGeneralUnit", this, null));
                    EquipIds.Add("DivineLanceUnlockable");
                    EquipIds.Add("SwordOfMightUnlockable");
                    break;
                case Generals.Rosealia:
                    Units.Add("Peltist", new MountedArcher("MountedArcherGeneralUnit", this, null));
                    Units.Add("Archers", new Archers("ArchersGeneralUnit", this, null));
                    Units.Add("Crossbowman", new Crossbowman("CrossbowmanGeneralUnit", this, null));
                    Units.Add("Cannon", new Cannon("CannonGeneralUnit", this, null));
                    EquipIds.Add("FangBowUnlockable");
                    EquipIds.Add("QuiverOfSpeedUnlockable");
                    break;
            }
            // Runs after the switch so every unit exists before its state is loaded; a key missing
            // from data.units makes the dictionary indexer throw KeyNotFoundException.
            foreach (KeyValuePair<string, Unit> unit in Units)
                unit.Value.SetData(data.units[unit.Key]);
        }

        /// <summary>
        /// Joins the first and last name with one space, for example "Ann" and "Lee" give "Ann
        /// Lee".
        /// </summary>
        public string Name
        {
            get { return firstname + " " + lastname; }
        }

        public string LastName
        {
            get { return lastname; }
        }

        public string FirstName
        {
            get { return firstname; }
        }

        public Dictionary<string, Skill> Skills
        {
            get { return skills; }
            set { skills = value; }
        }

        public Unlockable Slot1
        {
            get { return slot1; }
            set { slot1 = value; }
        }

        public Unlockable Slot2
        {
            get { return slot2; }
            set { slot2 = value; }
        }

        public Dictionary<string, Unit> Units
        {
            get { return units; }
            set { units = value; }
        }

        public Sprite2D Icon
        {
            get { return generalPicture; }
            set { generalPicture = value; }
        }

        /// <summary>
        /// Builds a save record from the current state: the names, the same skills dictionary
        /// reference, the slot unlockables' object ids, and a new UnitData entry for each unit
        /// under its existing key.
        /// </summary>
        public GeneralData GetData()
        {
            GeneralData data = new GeneralData();
            data.Name = Name;
            data.LastName = lastname;
            data.FirstName = firstname;
            data.skills = skills;
            // An empty slot is stored as an empty id rather than null.
            if (slot1 != null)
                data.slot1ID = slot1.objectID;
            else
                data.slot1ID = "";
            if (slot2 != null)
                data.slot2ID = slot2.objectID;
            else
                data.slot2ID = "";
            data.units = new Dictionary<string, UnitData>();

            foreach (KeyValuePair<string, Unit> unit in units)
                data.units.Add(unit.Key, unit.Value.GetData());

            return data;
        }

        /// <summary>
        /// Fills the first empty slot, checking slot1 before slot2; when both are already taken the
        /// unlockable is ignored.
        /// </summary>
        public void UpdateSlots(Unlockable unlockable)
        {
            if (slot1 == null)
                Slot1 = unlockable;
            else if (slot2 == null)
                Slot2 = unlockable;
        }
        public General Clone()
        {
            // MemberwiseClone copies only references, so the clone shares EquipIds, the slots and
            // the portrait sprite with the original until the lines below replace the
            // dictionaries.
            General clone = (General)MemberwiseClone();
            clone.skills = new Dictionary<string, Skill>();
            clone.Units = new Dictionary<string, Unit>();
            // The clone's dictionaries are keyed by each skill's and unit's Name rather than the
            // original keys, so Add throws if two of them share a name.
            foreach (Skill skill in skills.Values)
                clone.skills.Add(skill.Name, skill.Clone());
            foreach (Unit unit in units.Values)
                clone.units.Add(unit.Name, unit.Clone(true, true));
            return clone;
        }
    }
}
