using System;
using System.Linq;
using Microsoft.Xna.Framework.Content;
using Tower_Defense.DataTypes;

namespace Tower_Defense_Content_Readers
{
    /// <summary>
    /// Reader for the monster database. It holds a record
    /// for every monster that can appear in battle
    /// </summary>
    public class MonsterDatabaseReader : ContentTypeReader<MonsterDatabase>
    {
        #region Type Reader Code

        /// <summary>
        /// Reads in the monster database.
        /// </summary>
        /// <param name="input">The stream passed in by the xna runtime to read content from</param>
        /// <param name="existingInstance">This will always be null</param>
        /// <returns></returns>
        protected override MonsterDatabase Read(ContentReader input, MonsterDatabase existingInstance)
        {
            #region Create New Database

            existingInstance = new MonsterDatabase();

            #endregion

            #region Read Data

            // Each record is a monster id, an asset id, and then an external reference to that
            // monster's data asset.
            int count = input.ReadInt32();

            for (int i = 0; i < count; i++)
            {
                MonsterDatabaseRecord record = new MonsterDatabaseRecord();

                record.MonsterID = input.ReadString();
                record.AssetID = input.ReadString();

                // External references are loaded through the ContentManager, which caches assets,
                // so the same monster data asset is shared across loads.
                record.MonsterData = input.ReadExternalReference<MonsterData>();

                existingInstance.Monsters.Add(record.MonsterID, record);
            }

            #endregion

            return existingInstance;
        }

        #endregion
    }
}
