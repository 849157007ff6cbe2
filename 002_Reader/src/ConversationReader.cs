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
                ConversationCollectionRecord temp = new ConversationCollectionRecord();
                temp.ConversationId = input.ReadString();

                temp.AssetId = input.ReadString();

                temp.Conversation = input.ReadExternalReference<TowerDefenseConversationNode>();

                existingInstance.collection.Add(temp.ConversationId, temp);

            }

            return existingInstance;
        }



    }
}
