/*
 * Deserializes a ParticleTileData from compiled content: the emitter name, then a count and that
 * many parameter objects, each read by the content reader registered for its type.
 */
using System.Collections.Generic;
using System.Linq;


using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using NothingEngine.Objects;

using Tower_Defense.DataTypes;

namespace Tower_Defense_Content_Readers
{
    public class ParticleDataReader : ContentTypeReader<ParticleTileData>
    {
        protected override ParticleTileData Read(ContentReader input, ParticleTileData existingInstance)
        {
            if (existingInstance == null)
                existingInstance = new ParticleTileData();

            existingInstance.EmitterName = input.ReadString();

            int numParams = input.ReadInt32();
            List<object> parameters = new List<object>();

            for (int i = 0; i < numParams; i++)
            {
                // Reads must follow the writer's order; a count of zero gives an empty parameters
                // array.
                parameters.Add(input.ReadObject<object>());
            }
            existingInstance.parameters = parameters.ToArray();

            return existingInstance;
        }

        
    }
}
