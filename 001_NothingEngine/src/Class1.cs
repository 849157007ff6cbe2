/*
 * Declares an empty public class in the engine namespace; it has no members or behavior.
 */
using NothingEngine.Managers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace NothingEngine
{
    public class Class1
    {
    }
}
