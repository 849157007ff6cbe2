/*
 * Console command that sets the current scene's background color from three byte arguments taken
 * as red, green and blue.
 */
using System;

using Microsoft.Xna.Framework;

using NothingEngine;
using NothingEngine.Console;
using NothingEngine.Scenes;
using NothingEngine.Scripting;


namespace Tower_Defense.Console.Commands
{
    class SetBackgroundColorCommand : ConsoleCommand
    {
        public SetBackgroundColorCommand() : base("setbackgroundcolor") { }

        public object Execute(string[] args)
        {
            ((Scenes.GameScene)GetService<SceneManager>().CurrentScene).backgroundColor = new Color(byte.Parse(args[0]), byte.Parse(args[1]), byte.Parse(args[2]));
            
            return "Color Set";
        }

        public override object Execute(string args)
        {
            return Execute(ParseArguments(args));
        }
    }
}
