using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ContentBuilder
{
    /// <summary>
    /// XACT files as MonoGame's AudioEngine, SoundBank and WaveBank read them, with one simple cue per name, all
    /// playing track 0.
    /// </summary>
    static class Xact
    {
        public const int Rate = 22050;

        // global settings (.xgs, format 42) with one category "Default" and no variables
        public static byte[] Xgs()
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

        // sound bank (.xsb, format 43): one simple cue per name, each the one sound: track 0 of the wave bank
        public static byte[] Xsb(string WaveBankName, List<string> CueNames)
        {
            byte[] Names = Encoding.ASCII.GetBytes(string.Join("\0", CueNames) + "\0");
            int NamesOffset = 74 + 64;
            int CuesOffset = NamesOffset + Names.Length;
            int SoundOffset = CuesOffset + 5 * CueNames.Count;

            MemoryStream Stream = new MemoryStream();
            BinaryWriter W = new BinaryWriter(Stream);
            W.Write(0x4B424453); W.Write((short)0); W.Write((short)43); W.Write((short)0); W.Write(0L); W.Write((byte)1);
            W.Write((short)CueNames.Count); W.Write((short)0); W.Write((short)0); W.Write((short)CueNames.Count); W.Write((byte)1); W.Write((short)1);
            W.Write((short)Names.Length); W.Write((short)0);
            // simple cues, cue names, wave bank names (at 74), sounds
            W.Write(CuesOffset); W.Write(0); W.Write(NamesOffset); W.Write(0); W.Write(0); W.Write(0); W.Write(74); W.Write(0); W.Write(0); W.Write(SoundOffset);
            W.Write(Encoding.ASCII.GetBytes(WaveBankName.PadRight(64, '\0')));
            W.Write(Names);
            for (int i = 0; i < CueNames.Count; i++)
            {
                W.Write((byte)0); W.Write(SoundOffset);
            }
            // the sound: simple, category 0, 0 dB, no pitch, track 0 of wave bank 0
            W.Write((byte)0); W.Write((short)0); W.Write((byte)0xb4); W.Write((short)0); W.Write((byte)0); W.Write((short)0); W.Write((short)0); W.Write((byte)0);
            return Stream.ToArray();
        }

        // wave bank (.xwb, version 46) holding the given 16 bit mono PCM tracks
        public static byte[] Xwb(string BankName, params byte[][] Tracks)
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
    }
}
