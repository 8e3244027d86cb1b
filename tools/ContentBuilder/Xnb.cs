using System.IO;
using System.Text;

namespace ContentBuilder
{
    /// <summary>
    /// MonoGame content files (.xnb) as ContentManager reads them, uncompressed, for DesktopGL.
    /// </summary>
    static class Xnb
    {
        const string Texture2DReader = "Microsoft.Xna.Framework.Content.Texture2DReader, Microsoft.Xna.Framework.Graphics, Version=4.0.0.0, Culture=neutral, PublicKeyToken=842cf8be1de50553";

        /// <summary>
        /// A 1x1 Texture2D, surface format Color, one level, transparent black.
        /// </summary>
        public static byte[] BlankTexture2D()
        {
            MemoryStream Body = new MemoryStream();
            BinaryWriter B = new BinaryWriter(Body);
            B.Write7BitEncodedInt(1);           // type readers
            B.Write(Texture2DReader);
            B.Write(0);                         // reader version
            B.Write7BitEncodedInt(0);           // shared resources
            B.Write7BitEncodedInt(1);           // the object: reader 1
            B.Write(0);                         // SurfaceFormat.Color
            B.Write(1);                         // width
            B.Write(1);                         // height
            B.Write(1);                         // levels
            B.Write(4);                         // level 0: bytes
            B.Write(new byte[4]);

            MemoryStream Stream = new MemoryStream();
            BinaryWriter W = new BinaryWriter(Stream);
            W.Write(Encoding.ASCII.GetBytes("XNBd"));
            W.Write((byte)5);                   // format version
            W.Write((byte)0);                   // flags: not compressed
            W.Write((int)(10 + Body.Length));   // file size
            W.Write(Body.ToArray());
            return Stream.ToArray();
        }
    }
}
