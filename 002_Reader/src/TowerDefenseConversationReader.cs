/*
 * Rebuilds a conversation tree from the stream, depth first. Each node carries three optional
 * texture references, its ID, optional pre-function and post-function settings, its text and a
 * child count. Each child is read in full, grandchildren included, before the next sibling. Read
 * hands off to ReadNode, which calls itself once per child and attaches each result with AddChild.
 */
using Microsoft.Xna.Framework.Content;

using Tower_Defense.DataTypes;

namespace Tower_Defense_Content_Readers
{
    public class TowerDefenseConversationReader : ContentTypeReader<TowerDefenseConversationNode>
    {
        protected override TowerDefenseConversationNode Read(ContentReader input, TowerDefenseConversationNode existingInstance)
        {
            return this.ReadNode(input, existingInstance);
        }

        /// <summary>
        /// This method is virtual, and the recursive calls go through this.ReadNode, so an override
        /// in a subclass is also used for every child node.
        /// </summary>
        protected virtual TowerDefenseConversationNode ReadNode(ContentReader input, TowerDefenseConversationNode existingInstance)
        {
            if (existingInstance == null)
                existingInstance = new TowerDefenseConversationNode();

            existingInstance.LeftEntitylocation = input.ReadString();
            // A texture reference follows only when its location string is non-empty. Otherwise
            // the next value in the stream is the next location string, so this check has to
            // mirror how the node was written.
            if (!string.IsNullOrEmpty(existingInstance.LeftEntitylocation))
                existingInstance.LeftEntityTexture = input.ReadExternalReference<Microsoft.Xna.Framework.Graphics.Texture2D>();

            existingInstance.RightEntitylocation = input.ReadString();
            if (!string.IsNullOrEmpty(existingInstance.RightEntitylocation))
                existingInstance.RightEntityTexture = input.ReadExternalReference<Microsoft.Xna.Framework.Graphics.Texture2D>();

            existingInstance.Backgroundlocation = input.ReadString();
            if (!string.IsNullOrEmpty(existingInstance.Backgroundlocation))
                existingInstance.BackgroundTexture = input.ReadExternalReference<Microsoft.Xna.Framework.Graphics.Texture2D>();

            existingInstance.ConversationID = input.ReadString();

            existingInstance.Prefunction = input.ReadBoolean();
            // The three function strings are present only when the flag is true. Reading them in
            // any other case would misalign every field after them.
            if (existingInstance.Prefunction)
            {
                existingInstance.PrefunctionName = input.ReadString();
                existingInstance.PrefunctionParams = input.ReadString();
                existingInstance.PreResultCondition = input.ReadString();
            }

            existingInstance.Postfunction = input.ReadBoolean();
            if (existingInstance.Postfunction)
            {
                existingInstance.PostfunctionName = input.ReadString();
                existingInstance.PostfunctionParams = input.ReadString();
                existingInstance.PostResultCondition = input.ReadString();
            }

            existingInstance.NodeText = input.ReadString();

            // The child count comes right after NodeText, and a count of zero ends this branch of
            // the recursion. For example, a root with two children, where the first child has one
            // child of its own, is read as: root, child one, grandchild, child two.
            int childCount = input.ReadInt32();
            for (int i = 0; i < childCount; i++)
            {
                // Each child is read into a fresh node, so only the root can reuse a passed-in
                // instance.
                existingInstance.AddChild(this.ReadNode(input, new TowerDefenseConversationNode()));
            }

            return existingInstance;
        }
    }
}
