using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NothingEngine.Objects
{
    /// <summary>
    /// An ordered set of named animations that play from one image.
    /// </summary>
    public class AnimationCollection
    {
        #region Fields
        /// <summary>
        /// The image that holds every cell of the animations.
        /// </summary>
        public Texture2D image;
        /// <summary>
        /// Parallel to animations: the key at index i names the animation at index i. Add, Clear
        /// and Clone keep both lists the same length.
        /// </summary>
        private List<string> keys = new List<string>();
        private List<AnimationData> animations = new List<AnimationData>();
        #endregion Fields

        #region Constructors
        public AnimationCollection()
        {
        }

        /// <summary>
        /// Pairs keys with animations by index. animations needs at least as many entries as keys,
        /// or indexing it throws; extra animations are ignored.
        /// </summary>
        public AnimationCollection(string[] keys, AnimationData[] animations)
        {
            for (int i = 0; i < keys.Length; i++)
            {
                Add(keys[i], animations[i]);
            }
        }

        /// <summary>
        /// Every array is read at each index of names, so each must be at least as long as names.
        /// </summary>
        public AnimationCollection(string[] names, Point[] startingPoints, Point[] cellSizes, Point[] imageSizes,
            int[] numberOfCells, int[] fps, ReferencePoint[] referencePoints)
        {
            for (int i = 0; i < names.Length; i++)
            {
                Add(names[i], new AnimationData(startingPoints[i], cellSizes[i], imageSizes[i], numberOfCells[i], fps[i],
                    referencePoints[i], null));
            }
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// The number of animations.
        /// </summary>
        public int Count
        {
            get { return animations.Count; }
        }

        public AnimationData this[int index]
        {
            get { return animations[index]; }
            // Replaces the animation only; the key at that index and the new animation's name stay
            // as they were.
            set { animations[index] = value; }
        }

        /// <summary>
        /// The animation stored under the key.
        /// </summary>
        public AnimationData this[string key]
        {
            // Duplicate keys are allowed and the first match wins. A missing key gives IndexOf -1,
            // which makes the list indexer throw ArgumentOutOfRangeException.
            get { return animations[keys.IndexOf(key)]; }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Adds an animation under the key, which becomes its name.
        /// </summary>
        public void Add(string key, AnimationData animation)
        {
            // A null animation is still stored under its key.
            if (animation != null)
            {
                animation.name = key;
            }
            keys.Add(key);
            animations.Add(animation);
        }

        public void Clear()
        {
            keys.Clear();
            animations.Clear();
        }

        /// <summary>
        /// Copies the collection; the animations themselves are copied too when cloneAnimations is true.
        /// </summary>
        public AnimationCollection Clone(bool cloneAnimations)
        {
            AnimationCollection copy = new AnimationCollection();
            // The image is shared, never copied, even when cloneAnimations is true.
            copy.image = image;
            for (int i = 0; i < animations.Count; i++)
            {
                copy.keys.Add(keys[i]);
                copy.animations.Add(cloneAnimations && animations[i] != null ? animations[i].Clone() : animations[i]);
            }
            return copy;
        }
        #endregion Methods
    }
}
