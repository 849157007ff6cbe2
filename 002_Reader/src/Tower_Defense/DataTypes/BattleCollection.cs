/*
 * Plain data holders: a string-keyed dictionary of battle records, each pairing two IDs with
 * BattleData, and a texture paired with an animation collection.
 */
using System.Collections.Generic;



namespace Tower_Defense.DataTypes
{
    public class BattleCollection
    {
        /// <summary>
        /// Created empty by the constructor; nothing here ties a key to its record's BattleID.
        /// </summary>
        public Dictionary<string, BattleCollectionRecord> Battles;


        public BattleCollection()
        {
            Battles = new System.Collections.Generic.Dictionary<string, BattleCollectionRecord>();
        }
    }

    public class BattleCollectionRecord
    {
        public string BattleID;
        public string AssetID;
        public BattleData BattleData;
    }

    public class AnimationDataCollection
    {
        public Microsoft.Xna.Framework.Graphics.Texture2D theImage;
        public NothingEngine.Objects.AnimationCollection animationDataCollection;

        public AnimationDataCollection()
        {
            // theImage stays null until assigned.
            animationDataCollection = new NothingEngine.Objects.AnimationCollection();
        }

    }

   
}
