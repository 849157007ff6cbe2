/*
 * Loads the game's assets through the engine's content, font and audio managers and checks them
 * against list files copied beside the tests. The checks are each listed texture's size, each font
 * key's printable ASCII set, and each listed cue's name in its sound bank. The audio test also
 * checks the music and effects categories and the background cue. The font and audio managers join
 * the shared test game's components and are removed at the end of their tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using NothingEngine;
using NothingEngine.ContentPipeline;
using NothingEngine.Managers;
using Xunit;

namespace KnightsOfJadora.Tests.TowerDefense
{
    /// <summary>
    /// Every texture, font and XACT bank and cue the code names loads from the game's Content folder.
    /// </summary>
    public class ContentTests
    {
        /// <summary>
        /// The keys the FontManager is indexed by; each must hold every printable ASCII character.
        /// </summary>
        private static readonly string[] FontKeys = { "Arial", "HeaderFont", "InfoPanelFont", "KootneyBold18", "KootneyBold22",
            "KootneyNormal22", "Pescadero", "PescaderoBold", "BlackChancery" };

        /// <summary>
        /// The lines of a list file copied next to the tests, less blank lines and comments.
        /// </summary>
        private static string[] ListLines(string file)
        {
            // Lines are trimmed before filtering, so an indented line starting with # is also
            // dropped.
            return File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, file)).Select(l => l.Trim())
                .Where(l => l.Length > 0 && !l.StartsWith("#")).ToArray();
        }

        [Fact]
        public void EveryListedTextureLoadsAtItsListedSize()
        {
            // A separate content manager, so its Unload at the end frees only what this test
            // loaded.
            NothingContentManager content = new NothingContentManager(TestGame.Game.Services, TestGame.Game.Content.RootDirectory);
            string[] lines = ListLines("textures.txt");
            // The list must be long, so that an empty or truncated list cannot pass with few
            // checks.
            Assert.True(lines.Length > 200);

            foreach (string line in lines)
            {
                // "name width height colour", the name may hold spaces
                Match entry = Regex.Match(line, @"^(.*\S)\s+(\d+)\s+(\d+)\s+\S+$");
                // Group 1 is greedy up to the last non-space before the two numbers, so "Stone
                // Wall 64 32 red" gives the name "Stone Wall", width 64 and height 32. The final
                // field is matched but not checked.
                Texture2D texture = content.Load<Texture2D>(entry.Groups[1].Value);
                // Compared as one "WxH" string, so a failure shows both sizes at once.
                Assert.Equal(entry.Groups[2].Value + "x" + entry.Groups[3].Value, texture.Width + "x" + texture.Height);
            }
            content.Unload();
        }

        [Fact]
        public void TheFontManagerHoldsEveryFontKeyWithTheAsciiCharacters()
        {
            TestGame.Game.RestartFontManager();
            FontManager fonts = TestGame.Game.FontManager;

            foreach (string key in FontKeys)
            {
                // The range runs from ' ' (32) to '~' (126), 95 characters. Except leaves the ones
                // the font lacks, and none may be left.
                Assert.Empty(Enumerable.Range(' ', '~' - ' ' + 1).Select(c => (char)c).Except(fonts[key].Characters));
            }
            TestGame.Game.Components.Remove(fonts);
        }

        [Fact]
        public void EveryListedCuePlaysFromItsBankAndTheCategoriesAndVariableExist()
        {
            AudioManager audio = new AudioManager("audioManager", "Content\\TowerDefSounds.xgs", "Content\\Interface.xsb", "Content\\GameObjects.xwb");
            Assert.Same(audio, Component.GetService<AudioManager>());

            foreach (string line in ListLines("cues.txt"))
            {
                // "<bank> <category>: <cue>, <cue>, ..."
                string bank = "Content\\" + line.Split(' ')[0] + ".xsb";
                audio.AddSoundBank(bank);
                // Cue names are everything after the first colon, split on commas and trimmed.
                foreach (string cueName in line.Substring(line.IndexOf(':') + 1).Split(',', StringSplitOptions.TrimEntries))
                {
                    Cue cue = audio.PlaySound(bank, cueName);
                    Assert.Equal(cueName, cue.Name);
                    // The DistanceToImpact variable is set on every cue played, and each cue is
                    // stopped at once so sounds do not pile up.
                    cue.SetVariable("DistanceToImpact", 0.5f);
                    cue.Stop(AudioStopOptions.Immediate);
                }
            }

            // Both categories are set, and Effects is also paused and resumed. Then a background
            // cue must be playing after one update.
            audio.SetCatagoryVolume("Music", 0.5f);
            audio.SetCatagoryVolume("Effects", 0.5f);
            audio.PauseCatagory("Effects");
            audio.ResumeCatagory("Effects");
            audio.StartBackground("Content\\Backgrounds.xsb", "Nobility");
            audio.Update(new GameTime());
            Assert.True(audio.Background.IsPlaying);
            audio.StopCatagory("Music", AudioStopOptions.Immediate);
            TestGame.Game.Components.Remove(audio);
        }
    }
}
