/*
 * Extends ConversationNode with asset locations and loaded textures for a left entity, a right
 * entity and a background. The constructor sets every location to an empty string instead of null.
 * The reader loads a texture only when its location is non-empty, so for an empty location the
 * texture field stays null.
 */
using NothingEngine.ContentPipeline;


using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace Tower_Defense.DataTypes
{
    public class TowerDefenseConversationNode : ConversationNode
    {
        public string LeftEntitylocation;
        public string RightEntitylocation;
        public string Backgroundlocation;

        public Texture2D LeftEntityTexture;
        public Texture2D RightEntityTexture;
        public Texture2D BackgroundTexture;

        

        public TowerDefenseConversationNode()
        {
            LeftEntitylocation = "";
            RightEntitylocation = "";
            Backgroundlocation = "";
        }
    }
}
