using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NothingEngine.Interfaces;

namespace NothingEngine.Objects
{
	/// <summary>
	/// A 2D Sprite with animation capabilities.
	/// The animation cycles that you would use rely on the CurrentAnimationName property.
	/// 
	/// Key Notation:
	/// c - creature = player, baddie 
	/// 
	/// i - inanimate = explosion, weapon 
	/// 
	/// s - stationary = NPC 
	/// 
	/// </summary>
	public class AnimatedSprite2D : Sprite2D
	{  
		protected AnimationCollection animationCollection;

		protected AnimationData currentAnimation;

		/// <summary>
		/// Game time in milliseconds of the last frame step, not of the last Update call. It starts
		/// at zero, so the first Update measures the whole elapsed game time.
		/// </summary>
		protected double oldMilliseconds;

		protected int currentFrame;

		protected bool isPaused;

		protected bool runAnimationOnce;

		protected bool runAndHold;

		protected int startFrame;

		/// <summary>
		/// Shared by two modes: the frame a hold stops on, and the frame a run-once returns to when
		/// goHome is set.
		/// </summary>
		protected int endFrame;

		protected string lastAnimation;

		protected bool goHome;

		/// <summary>
		/// Constructor taking only the asset name and the animation collection
		/// </summary>
		public AnimatedSprite2D(string id, string assetname, AnimationCollection animationCollection) 
            : base(id, assetname)
		{
			initialize(animationCollection);
		}

		/// <summary>
		/// This constructor will set up a minimal amount of stuff for the sprite.
		/// Things like the spirte effects, referencepoint and source rectangle will
		/// not have to be be specified.
		/// </summary>
		/// <param name="id">The id.</param>
		/// <param name="position">The position.</param>
		/// <param name="rotation">The rotation in radians</param>
		/// <param name="assetname">The assetname as specified in the content pipeline</param>
		/// <param name="referencepoint">Specifies the referencepoint for the origin coordinate</param>
		/// <param name="color">Specifies the color of the sprite drawn in the XNA coordinate format with four channels (R/G/B/A) ranging from 0-255</param>
		public AnimatedSprite2D(string id, Vector3 position, float rotation, string assetname, ReferencePoint referencepoint, Color color, AnimationCollection animationCollection)
			: base(id, position, rotation, 
				   assetname, referencepoint, color)
		{
			initialize(animationCollection);
		}

		/// <summary>
		/// This constructor will set up a minimal amount of stuff for the sprite.
		/// Things like the spirte source rectangle will  not have  to be be specified.
		/// </summary>
		/// <param name="id">The id.</param>
		/// <param name="position">The position.</param>
		/// <param name="rotation">The rotation in radians</param>
		/// <param name="effect">The effect that the sprite will be drawn with</param>
		/// <param name="assetname">The assetname as specified in the content pipeline</param>
		/// <param name="referencepoint">Specifies the referencepoint for the origin coordinate</param>
		/// <param name="color">Specifies the color of the sprite drawn in the XNA coordinate format with four channels (R/G/B/A) ranging from 0-255</param>
		public AnimatedSprite2D(string id, Vector3 position, float rotation, 
								SpriteEffects effect, string assetname, 
								ReferencePoint referencepoint, Color color, AnimationCollection animationCollection)
							: base(id, position, rotation, effect, 
									assetname, referencepoint, color)
		{
			initialize(animationCollection);
		}

		/// <summary>
		/// This constructor will set up a minimal amount of stuff for the sprite.
		/// </summary>
		/// <param name="id">The id.</param>
		/// <param name="position">The position.</param>
		/// <param name="rotation">The rotation in radians</param>
		/// <param name="effect">The effect that the sprite will be drawn with</param>
		/// <param name="assetname">The assetname as specified in the content pipeline</param>
		/// <param name="referencepoint">Specifies the referencepoint for the origin coordinate</param>
		/// <param name="color">Specifies the color of the sprite drawn in the XNA coordinate format with four channels (R/G/B/A) ranging from 0-255</param>
		public AnimatedSprite2D(string id, Vector3 position,
								Rectangle sourcerectangle, float rotation,
								SpriteEffects effect, string assetname,
								ReferencePoint referencepoint, Color color, AnimationCollection animationCollection)
			: base(id, position, sourcerectangle, rotation, effect, 
					assetname,  referencepoint, color)
		{
			initialize(animationCollection);
		}

		/// <summary>
		/// This constructor will set up a minimal amount of stuff for the sprite.
		/// Things like the spirte effects, referencepoint and source rectangle will
		/// not have to be be specified.
		/// </summary>
		/// <param name="id">The id.</param>
		/// <param name="position">The position.</param>
		/// <param name="size">The size.</param>
		/// <param name="rotation">The rotation in radians</param>
		/// <param name="assetname">The assetname as specified in the content pipeline</param>
		/// <param name="referencepoint">Specifies the referencepoint for the origin coordinate</param>
		/// <param name="color">Specifies the color of the sprite drawn in the XNA coordinate format with four channels (R/G/B/A) ranging from 0-255</param>
		public AnimatedSprite2D(string id, Vector3 position, Point size,
								float rotation, string assetname, 
								ReferencePoint referencepoint, Color color, AnimationCollection animationCollection)
			: base(id, position, size, rotation, assetname,  referencepoint, color)
		{
			initialize(animationCollection);
		}

		/// <summary>
		/// This constructor will set up a minimal amount of stuff for the sprite.
		/// Things like the the referencepoint and source rectangle will
		/// not have to be be specified.
		/// </summary>
		/// <param name="id">The id.</param>
		/// <param name="position">The position.</param>
		/// <param name="size">The size.</param>
		/// <param name="rotation">The rotation in radians</param>
		/// <param name="effect">The effect that the sprite will be drawn with</param>
		/// <param name="assetname">The assetname as specified in the content pipeline</param>
		/// <param name="referencepoint">Specifies the referencepoint for the origin coordinate</param>
		/// <param name="color">Specifies the color of the sprite drawn in the XNA coordinate format with four channels (R/G/B/A) ranging from 0-255</param>
		public AnimatedSprite2D(string id, Vector3 position, Point size,
								float rotation, SpriteEffects effect, 
								string assetname, ReferencePoint referencepoint,
								Color color, AnimationCollection animationCollection)
			: base(id, position, size, rotation, effect, assetname, referencepoint, color)
		{
			initialize(animationCollection);
		}


		/// <summary>
		/// This is the general purpose constructor for a 2D Sprite.
		/// </summary>
		/// <param name="id">The id.</param>
		/// <param name="position">The position.</param>
		/// <param name="size">The size.</param>
		/// <param name="sourcerectangle">The source rectangle, specified portion of the sprite sheet.</param>
		/// <param name="rotation">The rotation in radians</param>
		/// <param name="effect">The effect that the sprite will be drawn with</param>
		/// <param name="assetname">The assetname as specified in the content pipeline</param>
		/// <param name="referencepoint">Specifies the referencepoint for the origin coordinate</param>
		/// <param name="color">Specifies the color of the sprite drawn in the XNA coordinate format with four channels (R/G/B/A) ranging from 0-255</param>
		public AnimatedSprite2D(string id, Vector3 position, 
								Point size, Rectangle sourcerectangle,
								float rotation, SpriteEffects effect,
								string assetname, ReferencePoint referencepoint,
								Color color, AnimationCollection animationCollection)
			: base(id, position, size, sourcerectangle, rotation, effect, 
					assetname, referencepoint, color)
		{
			initialize(animationCollection);
		}

		/// <summary>
		/// This constructor does the same as the one preceding it, except
		/// it only takes a Texture2D reference, and not the name inside the 
		/// game's content.
		/// </summary>
		/// <param name="id">The id.</param>
		/// <param name="position">The position.</param>
		/// <param name="size">The size.</param>
		/// <param name="sourcerectangle">The source rectangle, specified portion of the sprite sheet.</param>
		/// <param name="rotation">The rotation in radians</param>
		/// <param name="effect">The effect that the sprite will be drawn with</param>
		/// <param name="image">The texture2D that wil be copied into the sprite's texture</param>
		/// <param name="referencepoint">Specifies the referencepoint for the origin coordinate</param>
		/// <param name="color">Specifies the color of the sprite drawn in the XNA coordinate format with four channels (R/G/B/A) ranging from 0-255</param>
		public AnimatedSprite2D(string id, Vector3 position, Point size, Rectangle sourcerectangle,
			float rotation, SpriteEffects effect, Texture2D image, ReferencePoint referencepoint,
			Color color, AnimationCollection animationCollection)
			: base(id, position, size, sourcerectangle, rotation, effect, image, referencepoint, color)
		{
			initialize(animationCollection);
		}

		/// <summary>
		/// This constructor does the same as the one preceding it, except
		/// it only takes a Texture2D reference, and not the name inside the 
		/// game's content, and it also does NOT size the Sprite2d to the texture
		/// if the parameter is set!
		/// </summary>
		/// <param name="id">The ID.</param>
		/// <param name="position">The position.</param>
		/// <param name="sourcerectangle">The sourcerectangle.</param>
		/// <param name="rotation">The rotation.</param>
		/// <param name="effect">The effect.</param>
		/// <param name="image">The image.</param>
		/// <param name="referencepoint">The referencepoint.</param>
		/// <param name="color">The color.</param>
		public AnimatedSprite2D(string id, Vector3 position, Rectangle sourcerectangle,
			float rotation, SpriteEffects effect, Texture2D image, ReferencePoint referencepoint,
			Color color, AnimationCollection animationCollection)
			: base(id, position, sourcerectangle, rotation, effect, image, referencepoint, color, false)
		{
			initialize(animationCollection);
		}

		/// <summary>
		/// This constructor does the same as the one preceding it, except
		/// it only takes a Texture2D reference, and not the name inside the 
		/// game's content, and it also does NOT size the Sprite2d to the texture"
		/// Good for animated sprites that arent displayed properly on startup.
		/// </summary>
		/// <param name="id">The ID.</param>
		/// <param name="position">The position.</param>
		/// <param name="sourcerectangle">The sourcerectangle.</param>
		/// <param name="rotation">The rotation.</param>
		/// <param name="effect">The effect.</param>
		/// <param name="referencepoint">The referencepoint.</param>
		/// <param name="color">The color.</param>
		public AnimatedSprite2D(string id, Vector3 position, Rectangle sourcerectangle,
			float rotation, SpriteEffects effect, ReferencePoint referencepoint,
			Color color, AnimationCollection animationCollection)
			: base(id, position, sourcerectangle, rotation, effect, animationCollection.image, referencepoint, color, false)
		{
			initialize(animationCollection);
		}

		/// <summary>
		/// Method to create an instance of the animation collection
		/// </summary>
		/// <param name="keys"></param>
		/// <param name="animations"></param>
		/// <returns></returns>
		public static AnimationCollection CreateAnimationCollection(string[] keys, AnimationData[] animations)
		{
			return new AnimationCollection(keys, animations);
		}

		/// <summary>
		/// Helper method to smooth out the 1 animation at a time case
		/// </summary>
		/// <param name="key"></param>
		/// <param name="animation"></param>
		/// <returns></returns>
		public static AnimationCollection CreateAnimationCollection(string key, AnimationData animation)
		{
			return new AnimationCollection(new string[] { key }, new AnimationData[] { animation });
		}

		/// <summary>
		/// Another method to create an instance of the animation collection method,
		/// differing by how the animation collection is specified
		/// </summary>
		/// <param name="animationNames"></param>
		/// <param name="startingPoints"></param>
		/// <param name="cellsize"></param>
		/// <param name="imagesize"></param>
		/// <param name="numofCells"></param>
		/// <param name="fps"></param>
		/// <returns></returns>
		public static AnimationCollection CreateAnimationCollection(
			string[] animationNames, Point[] startingPoints,
			Point[] cellsize, Point[] imagesize,
			Int32[] numofcells, Int32[] fps, ReferencePoint[] referencepoints)
		{
			return new AnimationCollection(animationNames, startingPoints,
										   cellsize, imagesize, numofcells, fps, referencepoints);
		}

		/// <summary>
		/// Helper method to smooth out the 1 animation at a time case
		/// </summary>
		/// <param name="key"></param>
		/// <param name="animation"></param>
		/// <returns></returns>
		public static AnimationCollection CreateAnimationCollection(
			string animationName, Point startingPoint,
			Point cellsize, Point imagesize, 
			Int32 numofcells, Int32 fps, ReferencePoint referencepoint)
		{
			return new AnimationCollection(new String[]{animationName},
										   new Point[]{startingPoint},
										   new Point[]{cellsize}, 
										   new Point[]{imagesize}, 
										   new Int32[]{numofcells}, 
										   new Int32[]{fps},
										   new ReferencePoint[]{referencepoint});
		}

		// Setup that handles the animation collection being passed in
		private void initialize(AnimationCollection theCollection)
		{
			// A null image leaves the texture set by the base constructor in place.
			if (theCollection.image != null)
			{                    
				this.Image = theCollection.image;
			}
			this.animationCollection = theCollection;

			// Set the current animation and frame
			if (this.animationCollection.Count > 0)
			{
				// The first entry is the starting animation. With an empty collection none is
				// chosen, and Update, AnimationSpeed and CurrentAnimationName then fail on a null
				// reference.
				this.currentAnimation = this.animationCollection[0];
				this.currentFrame = 0;
				this.framesInUpdate = 0;

				this.sourcerectangle = this.currentAnimation.cells[this.currentFrame];

                // An explicit origin takes precedence over the animation's reference point.
                // SetOrigin applies the same rule on later switches.
                if (this.currentAnimation.origin.HasValue)
                    this.Origin = this.currentAnimation.origin.Value;
                else
				    this.ReferencePoint = this.currentAnimation.referencePoint;
			}

			// Size follows the first cell, or the base constructor's source rectangle when the
			// collection is empty.
			this.Size = new Point(this.sourcerectangle.Width, this.sourcerectangle.Height);
		}

		/// <summary>
		/// Property for setting the animation speed of the currently running animation
		/// </summary>
		public double AnimationSpeed
		{
			get
			{
				return this.currentAnimation.millisecondsPerFrame;
			}
			set
			{
				// The value is milliseconds per frame, so larger means slower. It must stay
				// positive because Update divides elapsed time by it.
				this.currentAnimation.millisecondsPerFrame = value;
			}
		}


		/// <summary>
		/// Changes the sprite's current animation cycle.  
		/// Key notation - do animation to add and review - removed subscripts
		/// c - creature - schmedlap 
		/// i - inanimate - boom 
		/// s - stationary - guy
		/// </summary>
		public String CurrentAnimationName
		{
            get 
            { 
                return currentAnimation.name;  
            }
            set
            {
				// Switching restarts at frame 0 with an empty accumulator but leaves
				// oldMilliseconds alone, so time since the last step still counts toward the first
				// advance.
				this.currentAnimation = this.animationCollection[value];
				this.currentFrame = 0;
				this.framesInUpdate = 0;
				this.sourcerectangle = this.currentAnimation.cells[this.currentFrame];
				// Reassigning the same scale recomputes Size from the new animation's first cell,
				// whose dimensions may differ from the previous one.
				this.Scale = this.scale;
                this.SetOrigin();
            }
		}

        private void SetOrigin()
        {
            // Set the origin
            if (this.currentAnimation.origin.HasValue)
                this.Origin = this.currentAnimation.origin.Value;
            else
                this.ReferencePoint = this.currentAnimation.referencePoint;
        }

		/// <summary>
		/// Property for getting the animation collections (for editing)
		/// </summary>
		public AnimationCollection AnimationCollection
		{
			get
			{
				return this.animationCollection;
			}
		}

		/// <summary>
		/// This is a specialized version changing animation states.
		/// This method specifically tells the animator to loop the animation.  It will
		/// take wiht it the ReferencePoint of the animation it needs to start.
		/// </summary>
		/// <param name="animation">The key for the animation.</param>
		public void LoopAnimation(String animation)
		{
			runAnimationOnce = false;
            this.runAndHold = false;
			this.Paused = false;
			// The flags are cleared before switching, so the next Update treats the new animation
			// as a plain loop.
			this.CurrentAnimationName = animation;
		}          

		/// <summary>
		/// This is a specialized version changing animation states.
		/// This method specifically tells the animator to run the animation once, and only once, and then
		/// pause it
		/// </summary>
		/// <param name="animation">The key for the animation.</param>
		public void RunAnimationOnce(string animation)
		{
			this.runAnimationOnce = true;
            this.runAndHold = false;
			this.Paused = false;
            this.goHome = false;
            // Records the animation that was running. Update reads it only when goHome is set, and
            // this overload sets goHome to false.
            this.lastAnimation = this.CurrentAnimationName;
			this.CurrentAnimationName = animation;
		}

        /// <summary>
        /// This will run an animation once
        /// </summary>
        /// <param name="animation">The key for the animation</param>
        /// <param name="goHome">If true, the animation will end on a certain frame</param>
        /// <param name="homeAnimation">The key for the animation to end on</param>
        /// <param name="homeFrame">The frame of the animation</param>
        public void RunAnimationOnce(string animation, bool goHome, string homeAnimation, int homeFrame)
        {
            this.runAnimationOnce = true;
            this.runAndHold = false;
            this.Paused = false;
            this.goHome = goHome;
            // The home frame indexes homeAnimation's cells, not those of animation, so it must be
            // in range for the home animation.
            if (goHome)
                this.endFrame = homeFrame;
            this.lastAnimation = homeAnimation;
            this.CurrentAnimationName = animation;
        }

        /// <summary>
        /// Runs the animation once and tells it to loop between 2 of the frames to simulate "holding"
        /// </summary>
        /// <param name="animation">The key for the animation</param>
        /// <param name="startFrame">The first frame of the 2 frames</param>
        /// <param name="endFrame">The second frame of the 2 frames</param>
        public void RunAnimationHold(string animation, int startFrame, int endFrame)
        {
            this.runAnimationOnce = false;
            this.runAndHold = true;
            this.Paused = false;
            this.CurrentAnimationName = animation;
            // These must come after the switch, because its setter resets the frame and
            // accumulator to 0.
            this.currentFrame = startFrame;
            this.framesInUpdate = startFrame;
            this.endFrame = endFrame;
        }

        /// <summary>
        /// Runs the animation once and tells it to loop between 2 of the frames to simulate "holding".
        /// Doesnt need the animation key because we use the data from when we were calling the animation.
        /// Call this method when you are already in the middle of a loop.
        /// </summary>
        /// <param name="startFrame">The first frame of the 2 frames</param>
        /// <param name="endFrame">The second frame of the 2 frames</param>
        public void RunAnimationHold(int startFrame, int endFrame)
        {
            this.runAnimationOnce = false;
            this.runAndHold = true;
            this.Paused = false;
            // The frame is set without switching animation, so startFrame and endFrame must be
            // valid indices into the current animation's cells.
            this.currentFrame = startFrame;
            this.framesInUpdate = startFrame;
            this.endFrame = endFrame;
        }

        /// <summary>
        /// Tells the animation to run up to a new frame. This is used for full body attack animations
        /// </summary>
        /// <param name="endFrame">The frame the animation will hold on</param>
        public void ExtendHold(int endFrame)
        {
            // Raising the limit while pinned lets the next Update advance past the old endFrame
            // again, since the accumulator was held at the old value.
            this.endFrame = endFrame;
        }

		/// <summary>
		/// Property for getting and setting the animation's pause setting
		/// </summary>
		public Boolean Paused
		{
			get
			{
				return this.isPaused;
			}
			set
			{
				this.isPaused = value;
			}
		}

		/// <summary>
		/// property for getting and setting the animation's current frame
		/// </summary>
		public Int32 CurrentFrame
		{
			get
			{
				return this.currentFrame;
			}
			set
			{
				// The accumulator is kept in step so the next Update continues from this frame
				// instead of jumping back. The value is not range-checked before Update indexes
				// the cells with it.
				this.currentFrame = value;
				this.framesInUpdate = value;
			}
		}

		/// <summary>
		/// Gets the full size of the current animation frame
		/// </summary>
		public Point OriginalSize
		{
			get 
			{ 
				return new Point(this.currentAnimation.cells[this.currentFrame].Width,
								 this.currentAnimation.cells[this.currentFrame].Height); 
			}
		}

		/// <summary>
		/// Specify the Scaling that should be applied when drawing
		/// out the Sprite
		/// </summary>
		public override Vector2 Scale
		{
			get { return scale; }
			set 
			{
				// Size is the current cell scaled and truncated: a 32x48 cell at scale (1.5, 1.5)
				// gives 48x72. It is recalculated only when Scale is set, not on each frame
				// change.
				this.size = new Point((int)(this.OriginalSize.X * value.X), (int)(this.OriginalSize.Y * value.Y));
				scale = value; 
				this.UpdateDestinationRectangle(); 
			}
		}

		double currentMilliseconds;
		double millsSinceLastUpdate;
		/// <summary>
		/// Fractional frame position, of which currentFrame is the truncation. At 100 ms per frame,
		/// 250 ms since the last step adds 2.5, moving from frame 0 to frame 2 and keeping the half
		/// frame for the next step.
		/// </summary>
		double framesInUpdate;

		/// <summary>
		/// This to update the animated sprite's animation 
		/// and other sprite goodies: position.
		/// Inherited classes should make sure they call this base 
		/// </summary>
		/// <param name="gametime">ClassType: GameTime required for various time sensitive variable updates</param>
		public override void Update(GameTime gametime)
		{
			// Figure out the current and old time
			this.currentMilliseconds = gametime.TotalGameTime.TotalMilliseconds;
			// Elapsed time is measured from the last frame step, so short Update intervals
			// accumulate until they reach one frame's duration.
			this.millsSinceLastUpdate = this.currentMilliseconds - this.oldMilliseconds;

			// Check to see if we've waited long enough since the last frame change
			// to advance our animation frame

			if (millsSinceLastUpdate >= this.currentAnimation.millisecondsPerFrame)
			{
				// check to see if the animation is paused
				if (!this.isPaused)
				{       
					// advance the frame
					this.framesInUpdate += this.millsSinceLastUpdate / this.currentAnimation.millisecondsPerFrame;

					// In hold mode the position is pinned at endFrame rather than wrapped. With
					// endFrame 4, an accumulator reaching 4.7 is reset to 4 and the sprite stays
					// on frame 4.
					if (!this.runAndHold)
						this.currentFrame = (Int32)this.framesInUpdate;
					else
                        if (this.framesInUpdate <= this.endFrame)
							this.currentFrame = (Int32)this.framesInUpdate;
                        else
                        {
                            this.currentFrame = this.endFrame;
                            this.framesInUpdate = this.endFrame;
                        }

				}
				
				// if the animation has reached it's end, rewind it
				if (!this.runAndHold && this.currentFrame > this.currentAnimation.cells.Count() - 1)
				{
					// Any overshoot rewinds to frame 0 rather than wrapping by the cell count, so
					// a large time gap restarts the cycle. Hold mode never rewinds here.
					this.currentFrame = 0;
					this.framesInUpdate = 0;

                    if (this.runAnimationOnce) // If we only want to run animation once, then pause it
                    {
                        // A run-once without goHome ends paused on frame 0, because the rewind has
                        // already happened.
                        this.Paused = true;
                        if (this.goHome) // If we want to go to a specific frame at the end 
                        {
                            // The switch resets the frame to 0, so the home frame is applied after
                            // it. The pause set above survives, because the setter does not touch
                            // it.
                            this.CurrentAnimationName = this.lastAnimation;
                            this.currentFrame = this.endFrame;
                            this.framesInUpdate = this.endFrame;

                            this.SetOrigin();
                        }
                    }
				}                

				// update the sprite with the new source rectangle
				this.sourcerectangle = this.currentAnimation.cells[this.currentFrame];
				// store our old time for next frame
				this.oldMilliseconds = this.currentMilliseconds;
			}
		}

		/// <summary>
		/// Clones this instance.
		/// When using the copy on any class that inherits from animated sprite,
		/// you'll likely have to retype the cast it to that type
		/// </summary>
		/// <returns>Gameobject object of the current type</returns>
		public new AnimatedSprite2D Clone()
		{
			AnimatedSprite2D returnValue = (AnimatedSprite2D)base.Clone();
			// The clone holds the collection returned by Clone(false) instead of this one, since
			// Dispose nulls out and clears the collection a sprite holds.
			returnValue.animationCollection = this.animationCollection.Clone(false);
			return returnValue;
		}

		/// <summary>
		/// Performs application-defined tasks associated with 
		/// freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public override void Dispose()
		{
			for (int i = 0; i < this.animationCollection.Count; i++)
            {
                this.animationCollection[i] = null;
            }
                
			this.animationCollection.Clear();
			// After this the sprite has no current animation, so Update and the animation
			// properties must not be called on it.
			this.currentAnimation = null;

			base.Dispose();
		}
	}
}
