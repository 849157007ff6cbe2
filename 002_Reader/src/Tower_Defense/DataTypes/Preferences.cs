using System.Xml.Serialization;

using Microsoft.Xna.Framework;

namespace Tower_Defense.DataTypes
{
    /// <summary>
    /// Structure to hold save preferences
    /// </summary>
    public class Prefrences
    {
        /// <summary>
        /// keywords
        /// </summary>
        public string KeywordsPref;

        /// <summary>
        /// path for built animations
        /// </summary>
        public string AnimationBuildpath;
        public string Monsterdatapath;
        public string TilesPath;
        public string Conversationdatabasepath;
        public string Battledatabasepath;
    }


}
