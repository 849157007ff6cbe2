using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace NothingEngine.Objects
{
    public class DamageType
    {
        public string[] keywords;
        public int damage;

        /// <summary>
        /// Blank Constructor, need properties to be set after this
        /// </summary>
        public DamageType()
        {
        }

        /// <summary>
        /// Creates a damage type with the given keywords and damage amount.
        /// </summary>
        /// <param name="keywords"></param>
        /// <param name="damage"></param>
        public DamageType(string[] keywords, int damage)
        {
            this.keywords = keywords;
            this.damage = damage;
        }

        public override string ToString()
        {
            string words = "";
            // Throws if keywords is null, as after the blank constructor. For example,
            // {"fire","ice"} becomes "fire,ice".
            foreach (string s in keywords)
            {
                words += s + ",";
            }
            words = words.TrimEnd(',');

            return "{" + GetType().FullName + "; damage:" + damage + " keywords:" + words + "}";
        }

        /// <summary>
        /// Shallow copy, so the clone shares the same keywords array as the original.
        /// </summary>
        public DamageType Clone()
        {
            return (DamageType)MemberwiseClone();
        }
    }
}
