using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Content;
using Tower_Defense.DataTypes;
using NothingEngine.Objects;
using Microsoft.Xna.Framework.Graphics;

namespace Tower_Defense_Content_Readers
{
    /// <summary>
    /// Reader for the monster data type. Its what will be used
    /// to store the monster during battle
    /// </summary>
    public class MonsterDataTypeReader : ContentTypeReader<MonsterData>
    {
        #region Type Reader Code

        /// <summary>
        /// Reads in the monster data.
        /// </summary>
        /// <param name="input">The stream passed in by the xna runtime to read content from</param>
        /// <param name="existingInstance">This will always be null</param>
        /// <returns></returns>
        protected override MonsterData Read(ContentReader input, MonsterData existingInstance)
        {
            #region Create New Monster Data

            // A new instance is always built, so any instance passed in is ignored.
            existingInstance = new MonsterData();

            #endregion

            #region Read Data

            // The read order must match the writer exactly: animations, asset id, exp, exp bonus,
            // hp, name, object id, sound effects, speed, strengths, taunts, weaknesses.
            existingInstance.animations = input.ReadExternalReference<AnimationCollection>();

            existingInstance.assetid = input.ReadString();
            existingInstance.exp = input.ReadInt32();
            existingInstance.expbonus = input.ReadInt32();

            existingInstance.hp = input.ReadInt32();

            existingInstance.name = input.ReadString();

            existingInstance.objectid = input.ReadString();

            ReadDictionary(input, ref existingInstance.soundeffects);

            existingInstance.speed = input.ReadSingle();

            ReadStringArrayList(input, ref existingInstance.strengthskeywords);

            // Taunts are stored as a count followed by strings. A count of zero gives an empty
            // array, not null.
            int count = input.ReadInt32();
            string[] taunts = new string[count];

            for (int i = 0; i < count; i++)
            {
                taunts[i] = input.ReadString();
            }

            existingInstance.taunts = taunts;

            ReadStringArrayList(input, ref existingInstance.weaknesskeywords);

            #endregion

            return existingInstance;
        }

        /// <summary>
        /// Reads in a string dictionary
        /// </summary>
        /// <param name="input"></param>
        /// <param name="dictionary"></param>
        private void ReadDictionary(ContentReader input, ref Dictionary<string, string> dictionary)
        {
            // This replaces the caller's dictionary with a fresh one. A repeated key makes
            // Dictionary.Add throw ArgumentException.
            dictionary = new Dictionary<string, string>();

            int count = input.ReadInt32();

            for (int i = 0; i < count; i++)
            {
                // C# evaluates arguments left to right, so the key is read from the stream before
                // the value.
                dictionary.Add(input.ReadString(), input.ReadString());
            }
        }

        /// <summary>
        /// Reads in a list of string.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="list"></param>
        private void ReadStringArrayList(ContentReader input, ref List<string> list)
        {
            // This replaces the caller's list with a fresh one, so any default entries are
            // dropped.
            list = new List<string>();


            int count = input.ReadInt32();

            for (int i = 0; i < count; i++)
            {
                list.Add(input.ReadString());
            }

        }

        #endregion
    }

    /// <summary>
    /// Read the animation collection
    /// </summary>
    public class AnimationCollectionTypeReader : ContentTypeReader<AnimationCollection>
    {
        /// <summary>
        /// Read in an animation collection
        /// </summary>
        /// <param name="input"></param>
        /// <param name="existingInstance"></param>
        /// <returns></returns>
        protected override AnimationCollection Read(ContentReader input, AnimationCollection existingInstance)
        {
            #region Read Animation Count

            // The count sits before the image in the stream, so it must be read first.
            int count = input.ReadInt32();

            #endregion

            AnimationCollection animations = new AnimationCollection();

            #region Read Animation Image
            // A single texture is shared by every animation in the collection.
            animations.image = input.ReadObject<Texture2D>();
            #endregion

            #region Read All Animations

            for (int i = 0; i < count; i++)
            {
                AnimationData data = input.ReadObject<AnimationData>();
                // Animations are keyed by their own name field.
                animations.Add(data.name, data);
            }

            #endregion

            return animations;
        }
    }
}
