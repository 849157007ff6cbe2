/*
 * Base for general skills. It holds a name, a level in value and a description, and subclasses
 * supply the level-to-modifier mapping through both GetModifier overloads. Cost grows with the
 * square of the level, and GetValueDescription shows the next level only below MaxSkill.
 */
using NothingEngine;

namespace Tower_Defense.Generals.Skills
{
    public abstract class Skill
    {
        protected string name;
        protected int value;
        protected string description;

        protected int BaseCost = 20;
        protected int MaxSkill = 10;


        #region Construction

        public Skill()
        {
        }

        public Skill(string name, int value, string description)
        {
            this.name = name;
            this.value = value;
            this.description = description;
        }

        #endregion

        #region Public Properties

        public virtual int Value
        {
            set { this.value = value; }
            get { return this.value; }
        }

        public virtual string Description
        {
            set { this.description = value; }
            get { return this.description; }
        }

        public string Name
        {
            set { this.name = value; }
            get { return this.name; }
        }


        #endregion

        #region Public Methods

        public virtual int CalculateCost()
        {
            // Cost is 39 × BaseCost × level²; at level 2 with BaseCost 20 that is 39 × 80 = 3120,
            // and level 0 costs 0.
            return 39 * (value * (value * BaseCost));
        }

        public virtual int CalculatePreviousCost()
        {
            // The same formula for the level below; at level 1 it gives 0.
            return 39 * ((value - 1) * ((value - 1) * BaseCost));
        }


        public abstract float GetModifier();

        public abstract float GetModifier(int value);

        public virtual string GetValueDescription()
        {
            string returnvalue = description + "\n" + "Current Level:" + "\n";
            returnvalue += GetModifier().ToString() + "\n";

            if (value < this.MaxSkill)
                returnvalue += "Next Level:" + "\n" + GetModifier(value + 1).ToString() + "\n";

            return returnvalue;
        }

        /// <summary>
        /// A shallow copy. The fields declared here are strings and ints, so changing the clone's
        /// level leaves the original unchanged.
        /// </summary>
        public Skill Clone()
        {
            return (Skill)this.MemberwiseClone();
        }

        #endregion
    }
}
