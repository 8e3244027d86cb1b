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
    [Collection("Game")]
    public class SoundTests
    {
        #region Test data

        const int Rate = 22050;

        // a quarter second of 16 bit mono square wave
        static byte[] Tone()
        {
            byte[] Pcm = new byte[Rate / 4 * 2];
            for (int i = 0; i < Pcm.Length / 2; i++)
            {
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
            W.Write(Encoding.ASCII.GetBytes("RIFF")); W.Write(36 + Pcm.Length); W.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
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
            public T Load<T>(string filename) { return (T)(object)SoundEffect.FromStream(new MemoryStream(Files[filename])); }
        }

        static VelvoDor.SoundEffectVersion.XBOXSoundPlayer SoundEffectPlayer()
        {
            MemoryContentLoader Loader = new MemoryContentLoader();
            Loader.Files["beep"] = Wav(Tone());
            return new VelvoDor.SoundEffectVersion.XBOXSoundPlayer(Loader);
        }

        // XACT global settings (.xgs, format 42) with one category "Default" and no variables
        static byte[] Xgs()
        {
            MemoryStream Stream = new MemoryStream();
            BinaryWriter W = new BinaryWriter(Stream);
            W.Write(0x46534758); W.Write((short)0); W.Write((short)42); W.Write((short)0); W.Write(0L); W.Write((byte)3);
            W.Write((short)1); W.Write((short)0); W.Write((short)0); W.Write((short)0); W.Write((short)0); W.Write((short)0); W.Write((short)0);
            // categories at 77, names at 87, variables and their names (none) at 95
            W.Write(77); W.Write(95); W.Write(0); W.Write(0); W.Write(0); W.Write(0); W.Write(87); W.Write(95); W.Write(0); W.Write(0); W.Write(0);
            W.Write((byte)0xff); W.Write((short)0); W.Write((short)0); W.Write((byte)0); W.Write((short)0); W.Write((byte)0xb4); W.Write((byte)2);
            W.Write(Encoding.ASCII.GetBytes("Default\0"));
            return Stream.ToArray();
        }

        // XACT sound bank (.xsb, format 43): one simple cue "beep", track 0 of wave bank "Wave Bank"
        static byte[] Xsb()
        {
            MemoryStream Stream = new MemoryStream();
            BinaryWriter W = new BinaryWriter(Stream);
            W.Write(0x4B424453); W.Write((short)0); W.Write((short)43); W.Write((short)0); W.Write(0L); W.Write((byte)1);
            W.Write((short)1); W.Write((short)0); W.Write((short)0); W.Write((short)1); W.Write((byte)1); W.Write((short)1); W.Write((short)5); W.Write((short)0);
            // simple cues at 143, cue names at 138, wave bank names at 74
            W.Write(143); W.Write(0); W.Write(138); W.Write(0); W.Write(0); W.Write(0); W.Write(74); W.Write(0); W.Write(0); W.Write(148);
            W.Write(Encoding.ASCII.GetBytes("Wave Bank".PadRight(64, '\0')));
            W.Write(Encoding.ASCII.GetBytes("beep\0"));
            W.Write((byte)0); W.Write(148);
            // the sound: simple, category 0, 0 dB, no pitch, track 0 of wave bank 0
            W.Write((byte)0); W.Write((short)0); W.Write((byte)0xb4); W.Write((short)0); W.Write((byte)0); W.Write((short)0); W.Write((short)0); W.Write((byte)0);
            return Stream.ToArray();
        }

        // XACT wave bank (.xwb, version 46) holding the given 16 bit mono PCM tracks
        static byte[] Xwb(string BankName, params byte[][] Tracks)
        {
            int PlayRegion = 136 + 24 * Tracks.Length;
            int DataLength = 0;
            foreach (byte[] Track in Tracks)
            {
                DataLength += Track.Length;
            }
            MemoryStream Stream = new MemoryStream();
            BinaryWriter W = new BinaryWriter(Stream);
            W.Write(Encoding.ASCII.GetBytes("WBND")); W.Write(46); W.Write(44);
            W.Write(52); W.Write(84); W.Write(136); W.Write(24 * Tracks.Length); W.Write(0); W.Write(0); W.Write(0); W.Write(0); W.Write(PlayRegion); W.Write(DataLength);
            W.Write(0); W.Write(Tracks.Length); W.Write(Encoding.ASCII.GetBytes(BankName.PadRight(64, '\0'))); W.Write(24); W.Write(0); W.Write(0);
            int Offset = 0;
            foreach (byte[] Track in Tracks)
            {
                W.Write(0); W.Write(1 << 2 | Rate << 5 | 2 << 23 | 1 << 31); W.Write(Offset); W.Write(Track.Length); W.Write(0); W.Write(0);
                Offset += Track.Length;
            }
            foreach (byte[] Track in Tracks)
            {
                W.Write(Track);
            }
            return Stream.ToArray();
        }

        static void AnimateUntil(MadSoundDefinitions.SoundPlayerInterface Player, Func<bool> Done)
        {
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
            Player.Animate(0.01f, Vector3Class.Create(), Vector3Class.Create(0, 0, -1), Vector3Class.Create(0, 1, 0), Vector3Class.Create());
            Assert.Equal(0, Finished);

            AnimateUntil(Player, () => Finished > 0);
            Assert.Equal(1, Finished);
            Assert.False(Player.SoundIsPlaying(SoundID));
        }

        [Fact]
        public void XactPlayerPlaysCueStopsPausedCueAndLetsCueEnd()
        {
            string Dir = Path.Combine(AppContext.BaseDirectory, "SoundTests");
            Directory.CreateDirectory(Dir);
            File.WriteAllBytes(Path.Combine(Dir, "Sounds.xgs"), Xgs());
            File.WriteAllBytes(Path.Combine(Dir, "Sound Bank.xsb"), Xsb());
            File.WriteAllBytes(Path.Combine(Dir, "Wave Bank.xwb"), Xwb("Wave Bank", Tone()));
            File.WriteAllBytes(Path.Combine(Dir, "Wave Bank Streaming.xwb"), Xwb("Wave Bank Streaming"));

            VelvoDor.XACT.XBOXSoundPlayer Player = new VelvoDor.XACT.XBOXSoundPlayer(Path.Combine("SoundTests", "Sounds.xgs"), Path.Combine("SoundTests", "Sound Bank.xsb"),
                Path.Combine("SoundTests", "Wave Bank.xwb"), Path.Combine("SoundTests", "Wave Bank Streaming.xwb"), new string[4]);
            int SoundID = Player.LoadSound("Sounds\\Beep.wav");

            Player.PlaySound(SoundID, false, false);
            Assert.True(Player.SoundIsPlaying(SoundID));

            Player.PauseActiveSounds();
            Player.StopPausedSounds();
            Assert.False(Player.SoundIsPlaying(SoundID));

            Player.PlaySound(SoundID, false, false);
            AnimateUntil(Player, () => !Player.SoundIsPlaying(SoundID));
            Assert.False(Player.SoundIsPlaying(SoundID));
        }
    }
}
