/*
 * Reads a KeyWords table from compiled content as an Int32 count followed by that many pairs of a
 * string key and an Int32 value.
 */
using System;
using Microsoft.Xna.Framework.Content;
using Tower_Defense.DataTypes;

namespace Tower_Defense_Content_Readers
{
    public class KeywordsReader : ContentTypeReader<KeyWords>
    {

        #region Type Reader Code

        protected override KeyWords Read(ContentReader input, KeyWords existingInstance)
        {
            int count = input.ReadInt32();

            existingInstance = new KeyWords();

            for (int i = 0; i < count; i++)
            {
                string key = input.ReadString();
                int value = input.ReadInt32();

                // A repeated key in the data makes this throw, because KeyWords passes it on to
                // Dictionary.Add.
                existingInstance.Add(key, value);
            }

            return existingInstance;
        }

        #endregion


    }
}
