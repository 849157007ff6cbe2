/*
 * Shared base for subclasses such as Griffon: it forwards every constructor argument to Unit and
 * adds a range bonus constant and a radius modifier field for them to use.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NothingEngine;
using NothingEngine.Managers;
using NothingEngine.User_Interface;
using NothingEngine.Objects;
using Tower_Defense.Objects;
using Tower_Defense.Scenes;
using Tower_Defense.Battles;

namespace Tower_Defense.Units
{
    public class NjalUnit : Unit
    {
        #region Constants
        protected const float WandRangeBonus = 1f;

        protected float radiusModifier;
        #endregion

        public NjalUnit(string id, string name, AnimationCollection animation, Texture2D icon, Grid grid)
            : base(id, name, animation, icon, grid)
        {
        }
    }
}
