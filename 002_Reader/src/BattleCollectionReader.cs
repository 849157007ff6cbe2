/*
 * Reads a count, then that many battle records, and adds each one to a new BattleCollection under
 * its BattleID. Each record is a battle ID string, an asset ID string and a BattleData loaded as
 * an external reference.
 */
using Microsoft.Xna.Framework.Content;

using Tower_Defense.DataTypes;

namespace Tower_Defense_Content_Readers
{
    public class BattleCollectionReader : ContentTypeReader<BattleCollection>
    {
        protected override BattleCollection Read(ContentReader input, BattleCollection existingInstance)
        {
            // Any instance passed in is ignored and replaced with a fresh collection.
            existingInstance = new BattleCollection();

            int count = input.ReadInt32();

            for (int i = 0; i < count; i++)
            {
                BattleCollectionRecord record = new BattleCollectionRecord();
                record.BattleID = input.ReadString();

                record.AssetID = input.ReadString();

                record.BattleData = input.ReadExternalReference<BattleData>();

                existingInstance.Battles.Add(record.BattleID, record);
            }

            return existingInstance;
        }
    }
}
