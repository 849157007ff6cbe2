/*
 * Runs the audio manager on the game's sound banks. It checks that a stopped background plays
 * again when it is asked for again, and that stopping the Effects category leaves a 3D cue of
 * another category playing and following its source.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using NothingEngine;
using NothingEngine.Cameras;
using NothingEngine.Managers;
using Xunit;

namespace KnightsOfJadora.Tests.Engine
{
    /// <summary>
    /// The audio manager's background music and 3D sounds, with the game's XACT banks on OpenAL's null output.
    /// </summary>
    public class AudioManagerTests
    {
        private const string Backgrounds = "Content\\Backgrounds.xsb";

        /// <summary>
        /// Needs the shared test game, since the manager is a game component; each test removes its
        /// manager from the game's components at the end.
        /// </summary>
        private static AudioManager NewAudioManager()
        {
            Assert.NotNull(TestGame.Game);
            AudioManager audio = new AudioManager("audioManager", "Content\\TowerDefSounds.xgs", "Content\\Interface.xsb", "Content\\GameObjects.xwb");
            audio.AddSoundBank(Backgrounds);
            return audio;
        }

        [Fact]
        public void ABackgroundThatHasStoppedPlaysAgainWhenItIsAskedForAgain()
        {
            AudioManager audio = NewAudioManager();
            // Update is called after each start or stop, and the state is checked only after such
            // a call.
            audio.StartBackground(Backgrounds, "Nobility");
            audio.Update(new GameTime());
            audio.StopCatagory("Music", AudioStopOptions.Immediate);
            audio.Update(new GameTime());
            Assert.True(audio.Background.IsStopped);

            // The same name as the stopped background, which must play again rather than stay
            // stopped.
            audio.StartBackground(Backgrounds, "Nobility");
            audio.Update(new GameTime());

            Assert.Equal("Nobility", audio.Background.Name);
            Assert.True(audio.Background.IsPlaying);
            TestGame.Game.Components.Remove(audio);
        }

        [Fact]
        public void StoppingTheEffectsKeepsFollowingThe3DSoundsOfOtherCategories()
        {
            AudioManager audio = NewAudioManager();
            FirstPersonCamera camera = new FirstPersonCamera("camera");
            camera.Initialize();
            audio.Enable3DAudio(camera);
            // The source starts 3 units to the camera's side and is later moved to 5.
            GameBase source = new GameBase("source", camera.Position + new Vector3(3, 0, 0));
            Cue music = audio.PlaySound(Backgrounds, "Battles", source);
            audio.Update(new GameTime());
            Assert.True(music.IsPlaying);

            audio.StopCatagory("Effects", AudioStopOptions.Immediate);
            audio.Update(new GameTime());
            source.Position = camera.Position + new Vector3(5, 0, 0);
            audio.Update(new GameTime());

            Assert.True(music.IsPlaying);
            // The cue's Distance variable follows the move even after the Effects stop: 5, to
            // three decimal places.
            Assert.Equal(5f, music.GetVariable("Distance"), 3);
            TestGame.Game.Components.Remove(audio);
        }
    }
}
