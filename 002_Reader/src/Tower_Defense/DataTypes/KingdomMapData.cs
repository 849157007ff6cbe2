/*
 * Holds a loaded kingdom map: its ID, its background texture and its locations. Each location has
 * a button with three state textures, a mission marker, leader and location names, lists of battle
 * conditions and battle IDs, and a marker position.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Tower_Defense.DataTypes
{
    public class KingdomMapData
    {
        public string ID;

        public Texture2D mapBackground;
        public List<MapLocationData> mapLocations;


        public KingdomMapData()
        {
            mapLocations = new List<MapLocationData>();
        }
    }

    public class MapLocationData
    {
        public ButtonData LocationButton;

        public Texture2D MissionMarker;

        public string leadername;
        public string locationname;

        public string[] battleconditions;
        public string[] battleids;

        public Vector3 position;

        public MapLocationData()
        {
            // The button is created here so that a reader can set its fields straight away.
            LocationButton = new ButtonData();
        }
    }

    public class ButtonData
    {
        public Texture2D inactiveImage;
        public Texture2D activeImage;
        public Texture2D selectedImage;

        public Vector3 position;

    }

}
