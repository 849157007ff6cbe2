/*
 * Reads a kingdom map from compiled content: a location count, the map ID and the background
 * texture, then one block per location. Each block is copied into a MapLocationData and appended
 * to the map. It holds the button's three state textures and position, a mission marker texture,
 * the leader and location names, two semicolon-separated lists and a marker position.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Tower_Defense.DataTypes;

namespace Tower_Defense_Content_Readers
{
    public class KingdomMapTypeReader : ContentTypeReader<KingdomMapData>
    {
        protected override KingdomMapData Read(ContentReader input, KingdomMapData existingInstance)
        {
            // The count comes first in the stream, ahead of the ID, so it must be read here even
            // though the loop uses it only later.
            int locationCount = input.ReadInt32();

            KingdomMapData mapdata = new KingdomMapData();
            mapdata.ID = input.ReadString();
            mapdata.mapBackground = input.ReadObject<Texture2D>();

            for(int i=0;i<locationCount;i++ )
            {
                Texture2D inactiveImage = input.ReadObject<Texture2D>();
                Texture2D activeImage = input.ReadObject<Texture2D>();
                Texture2D selectedImage = input.ReadObject<Texture2D>();

                Vector3 pos = new Vector3(input.ReadSingle(), input.ReadSingle(), input.ReadSingle());

                Texture2D missionMarker = input.ReadObject<Texture2D>();

                string leaderName = input.ReadString();
                string locationName = input.ReadString();

                // Split turns "a;b" into two entries, while an empty string still gives one empty
                // entry.
                string[] conditions = input.ReadString().Split(';');
                string[] battleIds = input.ReadString().Split(';');

                Vector3 markerPos = input.ReadVector3();


                MapLocationData location = new MapLocationData();
                location.locationname = locationName;
                location.leadername = leaderName;

                location.battleconditions = conditions;
                location.battleids = battleIds;


                location.MissionMarker = missionMarker;

                location.LocationButton.inactiveImage = inactiveImage;
                location.LocationButton.activeImage = activeImage;
                location.LocationButton.selectedImage = selectedImage;

                location.LocationButton.position = pos;

                location.position = markerPos;

                mapdata.mapLocations.Add(location);
            }


            return mapdata;
        }
    }
}
