using Microsoft.Xna.Framework.Content;

using Tower_Defense.DataTypes;

namespace Tower_Defense_Content_Readers
{
    public class BattleCollectionReader : ContentTypeReader<BattleCollection>
    {
        protected override BattleCollection Read(ContentReader input, BattleCollection existingInstance)
        {
            existingInstance = new BattleCollection();

            int count = input.ReadInt32();

            for (int i = 0; i < count; i++)
            {
                BattleCollectionRecord temp = new BattleCollectionRecord();
                temp.BattleID = input.ReadString();

                temp.AssetID = input.ReadString();

                temp.BattleData = input.ReadExternalReference<BattleData>();

                existingInstance.Battles.Add(temp.BattleID, temp);
            }

            return existingInstance;
        }
    }
}
