/*
 * Declares the engine's shared contracts: callback delegates for button, key, state-change and
 * named Vector3 input events; enums for a major direction, a 3x3 anchor point and a camera kind;
 * and the IGameBase interface. IGameBase groups per-frame Draw and Update, lookup of another
 * object by string id through FindObject, and disposal state through IsDisposed plus a settable
 * IsDisposable flag.
 */
#region using statements
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using NothingEngine.Objects;
#endregion

namespace NothingEngine
{
    #region game base delegates

    public delegate void buttoneventdelegate(object sender, Buttons button);
    public delegate void keyeventdelegate(object sender, Keys key);

    public delegate void statechangedeventdelegate(object sender);
    public delegate void vectorinputeventdelegate(string eventname, Vector3 value);

    #endregion

    #region game base enums

    /// <summary>
    /// Some members are aliases: Horizontal and X share Width's value and Vertical shares Height's,
    /// so a switch cannot list both an alias and the member it copies.
    /// </summary>
    public enum MajorDirection
    {
        Width,
        Height,
        SourceRectSmallest,
        SourceRectLargest,
        Horizontal = Width,
        Vertical = Height,
        X = Width
    };

    /// <summary>
    /// The first nine names form a 3x3 grid in row order, so values 0 to 8 run left to right and
    /// then top to bottom; every later name reuses one of them, e.g. Right equals MiddleRight (5)
    /// and Bottom equals BottomCenter (7).
    /// </summary>
    public enum ReferencePoint
    {
        TopLeft,      TopCenter,      TopRight,
        MiddleLeft,   Center,         MiddleRight,
        BottomLeft,   BottomCenter,   BottomRight,
        LeftTop = TopLeft, TopLeftCorner = TopLeft, Zero = TopLeft,
        TopMiddle = TopCenter, UpperCenter = TopCenter,
        CenterLeft = MiddleLeft, LeftMiddle = MiddleLeft,
        MiddleCenter = Center, AlignCenter = Center,
        CenterRight = MiddleRight, RightMiddle = MiddleRight, Right = MiddleRight,
        BottomLeftCorner = BottomLeft,
        Bottom = BottomCenter, BottomMiddle = BottomCenter
    }

    public enum CameraTypes
    {
        FirstPerson,
    }
    #endregion

    public interface IGameBase
    {
        #region properties

        string objectID { get; set; }
        Vector3 Position { get; set; }
        Vector3 Velocity { get; set; }

        #endregion

        #region regular functions
        
        void Draw(GameTime gameTime);
        void Update(GameTime gameTime);

        #endregion

        #region object messaging

        IGameBase FindObject(string id);

        #endregion

        #region finalizer/IDisposable related

        void Dispose();
        bool IsDisposed { get; }
        bool IsDisposable { get; set; }

        #endregion
    }
}
