/*
 * Reads a count, then that many conversation records, and adds each one to a new
 * ConversationCollection under its ConversationId. Each record is a conversation ID, an asset ID
 * and an externally referenced conversation tree.
 */
using Microsoft.Xna.Framework.Content;

using Tower_Defense.DataTypes;


namespace Tower_Defense_Content_Readers
{
    public class ConversationCollectionReader : ContentTypeReader<ConversationCollection>
    {     

        protected override ConversationCollection Read(ContentReader input, ConversationCollection existingInstance)
        {
            existingInstance = new ConversationCollection();

            int count = input.ReadInt32();

            for (int i = 0; i < count; i++)
            {
                ConversationCollectionRecord record = new ConversationCollectionRecord();
                record.ConversationId = input.ReadString();

                record.AssetId = input.ReadString();

                // The conversation tree lives in its own compiled asset. That asset is rebuilt by
                // TowerDefenseConversationReader when this reference is loaded.
                record.Conversation = input.ReadExternalReference<TowerDefenseConversationNode>();

                existingInstance.collection.Add(record.ConversationId, record);

            }

            return existingInstance;
        }



    }
}
