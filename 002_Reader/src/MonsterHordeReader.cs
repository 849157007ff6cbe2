/*
 * Reads a horde's monster ID, quantity, duration, emitter and release interval, then passes them
 * to the MonsterHorde constructor.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;

using Tower_Defense.Battles;

namespace Tower_Defense_Content_Readers
{
    public class MonsterHordeReader : ContentTypeReader<MonsterHorde>
    {
        protected override MonsterHorde Read(ContentReader input, MonsterHorde existingInstance)
        {
            string id = input.ReadString();
            int quantity = input.ReadInt32();
            int duration = input.ReadInt32();
            MonsterEmitter emitter = input.ReadObject<MonsterEmitter>();
            // In the stream the release interval comes after the emitter, but the constructor
            // takes it before the emitter.
            int releaseInterval = input.ReadInt32();

            return new MonsterHorde(id, quantity, duration, releaseInterval, emitter);
        }
    }
}
