/*
 * Builds a MonsterEmitter from compiled content by reading Max and Variance as Int32 values and
 * Step as a float.
 */
using System;
using Microsoft.Xna.Framework.Content;
using Tower_Defense.DataTypes;
using Tower_Defense.Battles;

namespace Tower_Defense_Content_Readers
{
    public class MonsterEmitterReader : ContentTypeReader<MonsterEmitter>
    {

        #region Type Reader Code

        protected override MonsterEmitter Read(ContentReader input, MonsterEmitter existingInstance)
        {
            #region Create New Emitter

            // Arguments are evaluated left to right, so the stream must hold max, then variance,
            // then step.
            MonsterEmitter emitter = new MonsterEmitter(input.ReadInt32(), input.ReadInt32(), input.ReadSingle());

            #endregion

            return emitter;
        }



        #endregion
    }
}
