/*
 * Rebuilds an Elipse from compiled content by reading six floats in a fixed order: A, B, rotation,
 * then the X, Y and Z of the center.
 */
using System;
using Microsoft.Xna.Framework.Content;
using NothingEngine.Shapes;
using NothingEngine.Objects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NothingEngine;

namespace Tower_Defense_Content_Readers
{
    public class ElipseReader : ContentTypeReader<Elipse>
    {

        #region Type Reader Code

        protected override Elipse Read(ContentReader input, Elipse existingInstance)
        {
            float A = input.ReadSingle();
            float B = input.ReadSingle();
            float rot = input.ReadSingle();

            Vector3 center = new Vector3(input.ReadSingle(), input.ReadSingle(), input.ReadSingle());


            // When the content pipeline passes in an existing instance, only its four fields are
            // overwritten. Otherwise a new Elipse is created first.
            if (existingInstance == null)
            {
                existingInstance = new Elipse();
            }

            existingInstance.A = A;
            existingInstance.B = B;
            existingInstance.Rotation = rot;
            existingInstance.Center = center;

            return existingInstance;
        }

        #endregion


    }
}
