/*
 * Holds the shared state of a purchasable ability or piece of gear: name, description, icon, a
 * base cost turned into a displayed price by the player's Knowledge skill, and a 30-second
 * cooldown. Update watches the executable flag, and when it goes from false back to true between
 * two Update calls it starts a cooldown timer; Executable stays false until the timer runs out.
 * While not executable, Update shrinks two rectangles in step with the elapsed cooldown, and Draw
 * paints a dark, half-transparent copy of the icon over them. Execute must be supplied by a
 * subclass.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NothingEngine;
using NothingEngine.Objects;

namespace Tower_Defense.Unlockables
{
    /// <summary>
    /// Character abilities & gear
    /// </summary>
    public class Unlockable : GameBase
    {
        /// <summary>
        /// Values for the type argument, shown to the player as the unlockable's category.
        /// </summary>
        protected const String TypeEquipment = "Equipment";
        protected const String TypeSpecialAbility = "Special Ability";

        /// <summary>
        /// Cooldown length in milliseconds (30 seconds), compared against the time accumulated in
        /// Update.
        /// </summary>
        protected const double cooldownTime = 30000;

        protected bool executable = true;

        protected String name;
        protected String description;
        protected Sprite2D icon;
        protected int cost;
        protected String costString;

        protected String type;

        /// <summary>
        /// Milliseconds elapsed in the current cooldown; -1 means no cooldown is running, which
        /// Executable requires.
        /// </summary>
        protected double currentCooldown = -1;

        /// <summary>
        /// The executable flag as seen at the end of the last Update, used to detect the
        /// false-to-true edge that starts a cooldown.
        /// </summary>
        protected bool wasExecutable = true;

        /// <summary>
        /// Shrinking copies of the icon's source and destination rectangles that the disabled
        /// overlay is drawn with.
        /// </summary>
        protected Rectangle disabledSourceRect = new Rectangle();
        private Color disabledColor = new Color(0.0f, 0.0f, 0.0f, 0.5f);
        protected Rectangle disabledDestinationRect = new Rectangle();

        /// <summary>
        /// Static, so one sprite batch and one overlay texture are shared by every unlockable and
        /// created at most once, on the first construction that finds them null.
        /// </summary>
        static private SpriteBatch spriteBatch = Component.GetService<SpriteBatch>();
        static private Texture2D disabledTexture;

        /// <summary>
        /// Unlockable ctor
        /// </summary>
        /// <param name="id">Component ID</param>
        /// <param name="name">name</param>
        /// <param name="description">description</param>
        /// <param name="cost">cost</param>
        /// <param name="unlockableIcon">interface icon</param>
        /// <param name="type">Equipment , Special Ability</param>
        public Unlockable(String id, String name, String description, int cost, Texture2D unlockableIcon, String type) : base(id, new Vector3(), new Vector3())
        {
            icon = new Sprite2D(id + "icon", unlockableIcon);

            this.name = name;
            this.description = description;
            this.cost = cost;

            this.type = type;

            // Cost is read here, so the StateMachine service and its player must already exist
            // when any unlockable is built.
            UpdateCostString();

            if (disabledTexture == null)
            {
                disabledTexture = new Texture2D(Component.Game.GraphicsDevice, 1, 1);
                disabledTexture.SetData<Color>(new Color[] { Color.White });
            }
            if (spriteBatch == null)
            {
                spriteBatch = new SpriteBatch(Component.Game.GraphicsDevice);
            }
        }

        /// <summary>
        /// Price = (base - base * Knowledge modifier) * 2, truncated; e.g. base 10 with modifier
        /// 0.25 gives (10 - 2.5) * 2 = 15. The setter changes only the base, so UpdateCostString
        /// must be called afterwards to refresh the shown text.
        /// </summary>
        public virtual int Cost
        {
            get
            {
                return (int)((cost - cost *
                    Component.GetService<Tower_Defense.State_Machine.StateMachine>().Player.Njal.Skills["Knowledge"].GetModifier()) * 2f);
            }
            set
            {
                cost = value;
            }
        }

        public virtual String CostString
        {
            get
            {
                return costString;
            }
            set
            {
                costString = value;
            }
        }

        /// <summary>
        /// Updates the user interface string of Cost
        /// </summary>
        public virtual void UpdateCostString()
        {
            // Caches the discounted price as text; it goes stale if the base cost or the Knowledge
            // modifier changes until this is called again.
            costString = Cost.ToString();
        }

        /// <summary>
        /// Name
        /// </summary>
        public String Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        /// <summary>
        /// Description
        /// </summary>
        public String Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
            }
        }

        /// <summary>
        /// Used to execute an Unlockable ability if it's appropriate (and the
        /// Unlockable is allowed to execute)
        /// </summary>
        public virtual void Execute()
        {
            // The base class has no ability of its own, so every subclass that can be executed
            // overrides this.
            throw new Exception(objectID + ": Cannot Execute From Unlockable Base Class");
        }

        /// <summary>
        /// Interface icon
        /// </summary>
        public Sprite2D Icon
        {
            get
            {
                return icon;
            }
            set
            {
                icon = value;
            }
        }

        /// <summary>
        /// If true the unlockable can be executed
        /// </summary>
        public virtual bool Executable
        {
            get
            {
                // True only when the flag is set and no cooldown is counting, so an item stays
                // unusable for the whole 30 seconds after the flag comes back on.
                return executable && currentCooldown == -1;
            }
            set
            {
                executable = value;
            }
        }

        public String Type
        {
            get
            {
                return type;
            }
        }

        /// <summary>
        /// Draws the unlockable
        /// </summary>
        /// <param name="gameTime">game time</param>
        public override void Draw(GameTime gameTime)
        {
            icon.Draw(gameTime);
            // The overlay is drawn after the icon so it darkens the part of the icon whose
            // cooldown is still pending.
            if (!Executable)
            {
                spriteBatch.Draw(icon.Image, disabledDestinationRect, disabledSourceRect, disabledColor,
                    0, icon.Origin, SpriteEffects.None, 0);
            }
        }

        /// <summary>
        /// Resets the unlockable's cooldown
        /// </summary>
        public virtual void ResetCooldown()
        {
            // Setting wasExecutable too stops the next Update from seeing a false-to-true edge and
            // starting a fresh cooldown.
            wasExecutable = true;
            currentCooldown = -1;
            executable = true;
        }

        /// <summary>
        /// Updates the unlockable
        /// </summary>
        /// <param name="gameTime">game time</param>
        public override void Update(GameTime gameTime)
        {
            // Start cooldown timer when the ability becomes executable again
            if (!wasExecutable && executable)
            {
                // Fires once, on the first Update after the flag returns to true; the timer starts
                // at 0 and counts up.
                currentCooldown = 0;
            }

            // Updates cooldown timer
            if (currentCooldown != -1)
            {
                currentCooldown += gameTime.ElapsedGameTime.TotalMilliseconds;
                if (currentCooldown >= cooldownTime)
                {
                    // Back to -1 marks the cooldown as over, which lets Executable return true.
                    currentCooldown = -1;
                }
            }

            if (!Executable)
            {
                disabledSourceRect = icon.SourceRectangle;
                // The overlay height shrinks linearly as the cooldown runs: with a 100-pixel icon,
                // after 15000 ms it is 100 * (1 - 0.5) = 50. While the flag is false and no timer
                // runs, currentCooldown is -1 and the factor is just over 1, which truncates to
                // the full height.
                disabledSourceRect.Height = (int)(icon.SourceRectangle.Height * (1 - currentCooldown / cooldownTime));

                disabledDestinationRect = icon.DestinationRect;
                disabledDestinationRect.Height = (int)(icon.DestinationRect.Height * (1 - currentCooldown / cooldownTime));
            }

            // Saved last so that the next Update compares against this frame's flag.
            wasExecutable = executable;
        }
    }
}
