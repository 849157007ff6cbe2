#region using statements

// math stuff
using System;

// xna stuff

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;

using Microsoft.Xna.Framework.Graphics.PackedVector;

#endregion

namespace NothingEngine.Objects
{
    /// <summary>
    /// A half-transparent clock face sprite that turns a separate hand sprite through one full turn
    /// over the given duration and calls timerDone once that duration has passed.
    /// </summary>
    public class OnScreenTimer : Sprite2D
    {
        double timeInMills;
        double elapsedTime;
        EventHandler timerDone;
        bool timerFired;

        Sprite2D clockHand;
        Vector3 clockHandOffset;

        float RotationPerSecond;

        public OnScreenTimer(
            string id, 
            Vector3 position, 
            string clockAsset,
            Sprite2D clockHand,
            Vector3 handOffset,
            double timeInMills,
            EventHandler timerDone)
            : base(id, clockAsset, ReferencePoint.Center)
        {
            this.timerDone = timerDone;
            this.clockHand = clockHand;

            this.Color = new Color(255, 255, 255, 128);
            this.clockHand.Color = new Color(255, 255, 255, 128);

            this.clockHandOffset = handOffset;
            // Assigned only after clockHand and clockHandOffset are stored, because the overridden
            // Position setter also moves the hand.
            this.Position = position;           
            
            this.timeInMills = timeInMills;

            // Radians per second for one full turn over the duration; e.g. timeInMills 4000 gives
            // 2π / 4 ≈ 1.571 rad/s.
            RotationPerSecond = (float)(Math.PI * 2) / ((float)timeInMills / 1000.0f);
        }

        public override Vector3 Position
        {
            get
            {
                return base.Position;
            }
            set
            {
                // Z coordinate cannot be set, because it would mean
                // this is drawn behind the background.
                base.Position = value + new Vector3(0, 0, 0.1f);
                // The hand is placed from the caller's value plus its offset, not from the
                // Z-shifted face position.
                clockHand.Position = value + clockHandOffset;
            }
        }

        public override void Update(GameTime gameTime)
        {
            // Accumulates from construction and is never reset, so the hand keeps turning past one
            // revolution after the timer fires.
            elapsedTime += gameTime.ElapsedGameTime.TotalMilliseconds;

            // update the hand image ... always update
            clockHand.Rotation = RotationPerSecond * (float)elapsedTime / 1000.0f;

            // timer is done ... invoke what the caller defined
            if (elapsedTime >= timeInMills && !timerFired)
            {
                // invoke the event
                timerFired = true;
                // timerFired makes this run only once; a null timerDone throws here when the time
                // is reached.
                timerDone.Invoke(this, new EventArgs());
            }
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            clockHand.Draw(gameTime);
        }
    }
}
