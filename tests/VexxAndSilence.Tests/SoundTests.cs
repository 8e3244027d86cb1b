/*
 * Drives two sound players through their shared playback calls and checks when they report a sound
 * as playing. The first player reads a generated WAV tone from an in-memory content loader. The
 * second opens the XACT banks under Content. Tone builds raw 16-bit PCM, Wav wraps it in a RIFF
 * header, and SoundEffectPlayer stores the result under "beep" before building the player.
 * AnimateUntil advances a player with real sleeps, so a sound ending or a finished delegate firing
 * can happen before the assertions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Base3DWrappers;
using Microsoft.Xna.Framework.Audio;
using Xunit;

namespace VexxAndSilence.Tests
{
    /// <summary>
    /// xUnit runs tests that share this collection name one at a time, never in parallel with each
    /// other.
    /// </summary>
    [Collection("Game")]
    public class SoundTests
    {
        #region Test data

        const int Rate = 22050;

        // a quarter second of 16 bit mono square wave
        static byte[] Tone()
        {
            // Integer division gives 22050 / 4 = 5512 samples at two bytes each, so 11024 bytes.
            byte[] Pcm = new byte[Rate / 4 * 2];
            for (int i = 0; i < Pcm.Length / 2; i++)
            {
                // The sign flips every 50 samples, a 100-sample period, which is about 220.5 Hz at
                // this rate.
                short Sample = (short)((i / 50) % 2 == 0 ? 8000 : -8000);
                Pcm[i * 2] = (byte)Sample;
                Pcm[i * 2 + 1] = (byte)(Sample >> 8);
            }
            return Pcm;
        }

        static byte[] Wav(byte[] Pcm)
        {
            MemoryStream Stream = new MemoryStream();
            BinaryWriter W = new BinaryWriter(Stream);
            // The RIFF size is the file length less its first 8 bytes: a 44-byte header plus data,
            // minus 8, is 36 plus the data.
            W.Write(Encoding.ASCII.GetBytes("RIFF")); W.Write(36 + Pcm.Length); W.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            // fmt chunk: 16 bytes, format 1 (PCM), one channel, the rate, Rate * 2 bytes per
            // second and block align 2 for 16-bit mono, then 16 bits per sample.
            W.Write(16); W.Write((short)1); W.Write((short)1); W.Write(Rate); W.Write(Rate * 2); W.Write((short)2); W.Write((short)16);
            W.Write(Encoding.ASCII.GetBytes("data")); W.Write(Pcm.Length); W.Write(Pcm);
            return Stream.ToArray();
        }

        // the content loader the SoundEffect player reads its sounds through
        class MemoryContentLoader : BinaryContentLoaderInterface
        {
            public Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
            public BinaryReader LoadContent(string filename) { return new BinaryReader(new MemoryStream(Files[filename])); }
            public string RootDirectory { get { return ""; } }
            /// <summary>
            /// The cast through object succeeds only when T is SoundEffect, and a name not in Files
            /// throws KeyNotFoundException.
            /// </summary>
            public T Load<T>(string filename) { return (T)(object)SoundEffect.FromStream(new MemoryStream(Files[filename])); }
        }

        static VelvoDor.SoundEffectVersion.XBOXSoundPlayer SoundEffectPlayer()
        {
            MemoryContentLoader Loader = new MemoryContentLoader();
            Loader.Files["beep"] = Wav(Tone());
            return new VelvoDor.SoundEffectVersion.XBOXSoundPlayer(Loader);
        }

        static void AnimateUntil(MadSoundDefinitions.SoundPlayerInterface Player, Func<bool> Done)
        {
            // Stops as soon as Done holds or after 300 steps of 10 ms (about three seconds), so a
            // sound that never ends fails the next assertion instead of hanging.
            for (int i = 0; i < 300 && !Done(); i++)
            {
                Thread.Sleep(10);
                Player.Animate(0.01f, Vector3Class.Create(), Vector3Class.Create(0, 0, -1), Vector3Class.Create(0, 1, 0), Vector3Class.Create());
            }
        }

        #endregion

        [Fact]
        public void SoundEffectPlayerPlaysReportsPlayingAndStops()
        {
            VelvoDor.SoundEffectVersion.XBOXSoundPlayer Player = SoundEffectPlayer();
            int SoundID = Player.LoadSound("beep.wav");

            Player.PlaySound(SoundID, false, false);
            Assert.True(Player.SoundIsPlaying(SoundID));

            Player.StopSound(SoundID);
            Assert.False(Player.SoundIsPlaying(SoundID));
        }

        [Fact]
        public void SoundEffectPlayerCallsFinishedDelegateWhenNonLoopingSoundEnds()
        {
            VelvoDor.SoundEffectVersion.XBOXSoundPlayer Player = SoundEffectPlayer();
            int SoundID = Player.LoadSound("beep.wav");
            int Finished = 0;

            Player.PlaySound(SoundID, false, () => Finished++);
            // One 0.01 s step is far short of the 0.25 s tone, so the delegate must not have run
            // yet.
            Player.Animate(0.01f, Vector3Class.Create(), Vector3Class.Create(0, 0, -1), Vector3Class.Create(0, 1, 0), Vector3Class.Create());
            Assert.Equal(0, Finished);

            AnimateUntil(Player, () => Finished > 0);
            // The loop stops at the first call, so exactly one call means the end was reported
            // once.
            Assert.Equal(1, Finished);
            Assert.False(Player.SoundIsPlaying(SoundID));
        }

        [Fact]
        public void XactPlayerPlaysCueStopsPausedCueAndLetsCueEnd()
        {
            // the game's own (placeholder) banks, opened as Game1 opens them
            VelvoDor.XACT.XBOXSoundPlayer Player = new VelvoDor.XACT.XBOXSoundPlayer(Path.Combine("Content", "Sounds.xgs"), Path.Combine("Content", "Sound Bank.xsb"),
                Path.Combine("Content", "Wave Bank.xwb"), Path.Combine("Content", "Wave Bank Streaming.xwb"), new string[4]);
            int SoundID = Player.LoadSound(Path.Combine("Sounds", "Main_theme.wav"));

            Player.PlaySound(SoundID, false, false);
            Assert.True(Player.SoundIsPlaying(SoundID));

            // Pausing first gives StopPausedSounds a paused cue to act on.
            Player.PauseActiveSounds();
            Player.StopPausedSounds();
            Assert.False(Player.SoundIsPlaying(SoundID));

            Player.PlaySound(SoundID, false, false);
            // The cue is started again and must end on its own within AnimateUntil's three-second
            // bound.
            AnimateUntil(Player, () => !Player.SoundIsPlaying(SoundID));
            Assert.False(Player.SoundIsPlaying(SoundID));
        }
    }
}
