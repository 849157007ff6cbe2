/*
 * Displays a scrollable kingdom map made of a background sprite with clickable map locations on
 * top, built either from a sprite and a location array or from loaded KingdomMapData. Each
 * location is given this map's two click handlers and the background's position. Position changes
 * are clamped so the background always covers the viewport, then passed to the sprite. Update
 * moves the map by Velocity and then gives every location the new map position, so locations
 * follow the scroll; UpdateKingdomMap and UpdateMapLocations do the same two steps separately, in
 * that order.
 */
#region Using Statements

using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using NothingEngine;
using NothingEngine.Objects;

using Tower_Defense.DataTypes;

#endregion

namespace Tower_Defense.Objects
{
    /// <summary>
    /// This is the game class that displays the kingdom map.
    /// </summary>
    [System.Xml.Serialization.XmlInclude(typeof(MapLocation))]
    public class KingdomMap : GameBase
    {
        #region Class Variables

        #region Internal Variables

        /// <summary>
        /// Background sprite; it is null when the map is built without an image name, and Draw and
        /// Update check for that.
        /// </summary>
        Sprite2D kingdomMap;

        /// <summary>
        /// The list of all the locations on the map.  This is set when the map is laoded from the XML file.
        /// </summary>
        public List<MapLocation> MapLocations;

        #endregion
        #endregion

        #region Initialization

        public KingdomMap()
            : this(null, (string)null)
        {
            // Nothing here.
        }

        public KingdomMap(string id)
            : this(id, (string)null)
        {
            // Nothing here.
        }

        public KingdomMap(string id, string kingdomMapName)
            : this(id, kingdomMapName, null)
        {
            // Nothing here.
        }

        /// <summary>
        /// The background sprite is only loaded when an image name is given, so the short
        /// constructors produce a map with no background.
        /// </summary>
        public KingdomMap(string id, string kingdomMapName, MapLocation[] mapLocations)
            : this(id,
            kingdomMapName != null ? new Sprite2D("kingdomMap", kingdomMapName) : null,
            mapLocations)
        {
            // Nothing here.
        }

        /// <summary>
        /// Wires each given location to this map and copies the array into a new list, so the
        /// caller's array is not kept.
        /// </summary>
        public KingdomMap(string id, Sprite2D kingdomMap, MapLocation[] mapLocations)
            : base(id, new Vector3(0, 0, 0), new Vector3(0, 0, 0))
        {
            this.kingdomMap = kingdomMap;

            if (mapLocations != null)
            {
                foreach (MapLocation mapLocation in mapLocations)
                {
                    // With no background the location keeps whatever KingdomMapPosition it already
                    // had.
                    if (kingdomMap != null)
                    {
                        mapLocation.KingdomMapPosition = kingdomMap.Position;
                    }
                    mapLocation.LocationClickedButtonEvent = new NothingEngine.buttoneventdelegate(this.MapLocationButtonClicked);
                    mapLocation.LocationClickedKeyEvent = new NothingEngine.keyeventdelegate(this.MapLocationKeyClicked);
                }

                MapLocations = new List<MapLocation>();
                MapLocations.AddRange(mapLocations);
            }
            else
            {
                // An empty list rather than null, so the foreach loops in Draw, Update, SetGame
                // and Scale work with no locations.
                MapLocations = new List<MapLocation>();
            }


            if (this.kingdomMap != null)
            {
                // Top-left anchoring makes Position the map's top-left corner, which is what
                // ClampPosition's bounds assume.
                this.kingdomMap.ReferencePoint = ReferencePoint.TopLeft;
            }
        }

        /// <summary>
        /// Builds the background and locations from loaded map data; each location's id is this
        /// map's id followed by the location name.
        /// </summary>
        public KingdomMap(string id, KingdomMapData theData) :
            base(id, new Vector3(0, 0, 0), new Vector3(0, 0, 0))
        {
            kingdomMap = new Sprite2D(id + "background", theData.mapBackground, false);

            MapLocations = new List<MapLocation>();

            // One pair of delegates is created and shared by every location, since they all route
            // to the same handlers.
            NothingEngine.buttoneventdelegate buttonEvent = new NothingEngine.buttoneventdelegate(this.MapLocationButtonClicked);
            NothingEngine.keyeventdelegate keyEvent = new NothingEngine.keyeventdelegate(this.MapLocationKeyClicked);

            MapLocation mapLocation;

            foreach (MapLocationData location in theData.mapLocations)
            {
                mapLocation = new MapLocation(id + location.locationname,
                    location.leadername,
                    location.locationname,
                    location.battleconditions,
                    location.battleids,
                    location.MissionMarker,
                    location.LocationButton.inactiveImage,
                    location.LocationButton.activeImage,
                    location.LocationButton.selectedImage);

                mapLocation.LocationButtonPosition = location.position;
                // Every location starts at the background's current position, which Update later
                // overwrites with the clamped map position.
                mapLocation.KingdomMapPosition = kingdomMap.Position;
                mapLocation.LocationClickedButtonEvent = buttonEvent;
                mapLocation.LocationClickedKeyEvent = keyEvent;

                MapLocations.Add(mapLocation);
            }
            kingdomMap.ReferencePoint = ReferencePoint.TopLeft;
        }

        public void MapLocationButtonClicked(object sender, Microsoft.Xna.Framework.Input.Buttons button)
        {

        }

        public void MapLocationKeyClicked(object sender, Microsoft.Xna.Framework.Input.Keys key)
        {

        }

        /// <summary>
        /// Passes SetGame on to the background first and then to each location.
        /// </summary>
        public void SetGame()
        {
            kingdomMap.SetGame();

            foreach (MapLocation location in MapLocations)
            {
                location.SetGame();
            }
        }
        #endregion


        #region Public Properties

        public Sprite2D MapBackground
        {
            get { return kingdomMap; }
            set { kingdomMap = value; }
        }

        public override Microsoft.Xna.Framework.Vector3 Position
        {
            get
            {
                return position;
            }
            set
            {
                // The value is clamped before it is stored, so reading Position never returns an
                // out-of-bounds value.
                position = value;
                ClampPosition(ref position);

                kingdomMap.Position = position;
            }
        }

        /// <summary>
        /// The getter reads the background's scale; the setter applies the same scale to the
        /// background and to every location so they stay in proportion.
        /// </summary>
        public Vector2 Scale
        {
            get
            {
                return kingdomMap.Scale;
            }
            set
            {
                kingdomMap.Scale = value;

                foreach (MapLocation location in MapLocations)
                {
                    location.Scale = value;
                }
            }
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// polices the bounds to ensure that the map is not moved past the corners.
        /// </summary>
        public void ClampPosition(ref Vector3 position)
        {
            // X is kept between minus the overflow width and zero, e.g. a 2000-wide image in a
            // 1280-wide viewport allows X from -720 to 0, so the right edge never comes inside the
            // screen.
            position.X = MathHelper.Clamp(position.X, -kingdomMap.Image.Width + Component.Game.GraphicsDevice.Viewport.Width, 0);
            position.Y = MathHelper.Clamp(position.Y, -kingdomMap.Image.Height + Component.Game.GraphicsDevice.Viewport.Height, 0);
        }
        #endregion

        #region Drawing Methods

        public override void Draw(GameTime gameTime)
        {

            if (kingdomMap != null)
            {
                // The background tint is reset to white every frame before drawing.
                kingdomMap.Color = Color.White;
                kingdomMap.Draw(gameTime);
            }

            // Locations are drawn after the background so they appear on top of it.
            foreach (MapLocation location in MapLocations)
            {
                location.Draw(gameTime);
            }
        }

        public override void Update(GameTime gameTime)
        {
            if (kingdomMap != null)
            {
                // Going through the Position setter means the velocity step is also clamped.
                Position += Velocity;
            }

            foreach (MapLocation location in MapLocations)
            {
                // Uses the clamped position just set, so each location moves with the map in the
                // same frame.
                location.KingdomMapPosition = position;
                location.Update(gameTime);
            }

        }

        public void UpdateKingdomMap(GameTime gameTime)
        {

            if (kingdomMap != null)
            {
                Position += Velocity;
            }
        }

        /// <summary>
        /// Call after UpdateKingdomMap so locations take the position already moved in this frame.
        /// </summary>
        public void UpdateMapLocations(GameTime gameTime)
        {
            foreach (MapLocation location in MapLocations)
            {
                location.KingdomMapPosition = Position;
                location.Update(gameTime);
            }
        }
        #endregion
    }
}
