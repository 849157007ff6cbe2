/*
 * Builds a MonsterWave from its ID, a start time in milliseconds and a counted list of hordes.
 * Each horde is read by MonsterHordeReader through ReadObject.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;

using Tower_Defense.Battles;

namespace Tower_Defense_Content_Readers
{
    public class MonsterWaveReader : ContentTypeReader<MonsterWave>
    {
        protected override MonsterWave Read(ContentReader input, MonsterWave existingInstance)
        {
            string id = input.ReadString();
            
            // Any instance passed in is discarded, because MonsterWave takes its ID in its
            // constructor.
            existingInstance = new MonsterWave(id);

            existingInstance.StartTimeInMilliseconds = input.ReadSingle();
            
            

            int numHordes = input.ReadInt32();
            for (int i = 0; i < numHordes; i++)
            {
                existingInstance.AddHorde(input.ReadObject<MonsterHorde>());
            }


            return existingInstance;
        }
    }
}
