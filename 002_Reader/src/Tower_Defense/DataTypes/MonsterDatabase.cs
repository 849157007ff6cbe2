/*
 * Holds monster records in a dictionary with string keys, which the constructor creates empty.
 * Each record pairs a monster ID and an asset ID with that monster's MonsterData.
 */
using System.Collections.Generic;


using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using NothingEngine;
using NothingEngine.Objects;

using Tower_Defense.Battles;


namespace Tower_Defense.DataTypes
{
    public class MonsterDatabase
    {
        public Dictionary<string, MonsterDatabaseRecord> Monsters;

        public MonsterDatabase()
        {
            this.Monsters = new Dictionary<string, MonsterDatabaseRecord>();
        }

    }

    public class MonsterDatabaseRecord
    {
        public string MonsterID;
        public string AssetID;
        public MonsterData MonsterData;
    }
}
