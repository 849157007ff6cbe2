/*
 * Turns a stored string into a ReferencePoint by case-insensitive enum name lookup. An unknown
 * name makes Enum.Parse throw.
 */
using System;
using Microsoft.Xna.Framework.Content;
using NothingEngine;

namespace Tower_Defense_Content_Readers
{
    public class ReferencePointTypeReader : ContentTypeReader<ReferencePoint>
    {
        protected override ReferencePoint Read(ContentReader input, ReferencePoint existingInstance)
        {

            return (ReferencePoint)Enum.Parse(typeof(ReferencePoint), input.ReadString(), true);
        }
    }
}
