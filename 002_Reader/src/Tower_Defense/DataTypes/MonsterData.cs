using System.Collections.Generic;
using System.Linq;
using NothingEngine.Objects;
using Microsoft.Xna.Framework.Graphics;
using System.ComponentModel;

namespace Tower_Defense.DataTypes
{
    public class MonsterData
    {
        #region Variables

        /*
         * The name of the monster. This is used in the conversation
         * system for battle taunts. So just the name here.
         */
        public string name;      

        public string apdloc;

        /*
         * A collection of all the animations this monster will play
         */
        public AnimationCollection animations; 

        /*
         * The asset id of the apd file used when displaying the object
         */
        public string assetid;

        /*
         * How fast this monster moves. 
         */
        public float speed;

        /*
         * The hit points of this monster. Damage dealt to it
         * will be subtracted from this number. When it reaches
         * zero, the monster is dead. 
         */
        public int hp;

        /*
         * The id of the this monsters equivalent object data
         * stored in the game database on the content level
         */
        public string objectid;

        /*
         * What elemental skills this monster is weak against.
         * Like "Fire" "Ice" "Heal". The elemental system is pretty
         * set in place. We'll just stick with that. List stored as
         * <elementid>;<elemenid>
         */
        [TypeConverter(typeof(ArrayListConverter))]
        public List<string> weaknesskeywords;

        /*
         * What spells this monster has a bonus verses.
         * List stored as <elementid>;<elemenid>
         */
        [TypeConverter(typeof(ArrayListConverter))]
        public List<string> strengthskeywords;

        /*
         * The key is the situation.
         * The data is the asset id of the sound effect
         */
        public Dictionary<string, string> soundeffects;

        /*
         * An array of all the taunts this monster will take when
         * he is in battle
         */
        public string[] taunts;

        public int exp; //How much exp this monster gives up
        public int expbonus; //This monster's potential exp bonus

        #endregion

        #region Constructors

        public MonsterData()
        {
            // The collections start empty. Taunts, animations and the string fields stay null
            // until they are set.
            this.soundeffects = new Dictionary<string, string>();

            this.weaknesskeywords = new List<string>();
            this.strengthskeywords = new List<string>();
        }


        #endregion

        #region Clone Code
        /// <summary>
        /// Returns a copy of this monster. However, each
        /// monster has their own animations. So the 
        /// monster no longer uses any shared animations
        /// data.
        /// </summary>
        /// <returns></returns>
        public MonsterData Clone()
        {
            // MemberwiseClone is shallow: the copy shares soundeffects, both keyword lists and
            // taunts with the original. Only animations is replaced below.
            MonsterData copy = (MonsterData)this.MemberwiseClone();

            // animations must be non-null here, or this line throws NullReferenceException.
            copy.animations = copy.animations.Clone(false);

            return copy;
        }

        #endregion
    }
}
