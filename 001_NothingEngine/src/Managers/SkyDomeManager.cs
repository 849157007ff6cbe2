/*
 * A game component meant to manage sky domes by name. Initialize and Update only defer to the
 * GameComponent base, and SetSkyDome has an empty body.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using NothingEngine.Objects;

namespace NothingEngine.Managers
{
    public class SkyDomeManager : GameBaseComponent
    {
        #region Fields

        Dictionary<string,SkyDome> domes;
        SkyDome current;
        #endregion Fields

        #region Constructors

        /// <summary>
        /// Passing the Id to GameBaseComponent binds this manager to Component.Game.
        /// </summary>
        public SkyDomeManager(String Id)
            : base(Id)
        {
        }

        #endregion Constructors

        #region Methods

        public void SetSkyDome(string Id)
        {

        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        #endregion Methods
    }
}
