using System.Collections.Generic;
using System.IO;

namespace ContentBuilder
{
    /// <summary>
    /// The content archive as 002 SuperBinaryContentLoaderPartial reads it: count, entries (name, index, length),
    /// byte count, two ints, data. The loader keys each entry by Path.Combine(RootDirectory, name).ToLower(),
    /// so a name is the path the game asks for, less the root "Content". Entries with the same bytes share them.
    /// </summary>
    class Moj
    {
        private List<string> Names = new List<string>();
        private List<byte[]> Files = new List<byte[]>();

        public void Add(string Name, byte[] Data)
        {
            this.Names.Add(Name);
            this.Files.Add(Data);
        }

        public byte[] ToArray()
        {
            MemoryStream Data = new MemoryStream();
            Dictionary<byte[], int> Index = new Dictionary<byte[], int>();
            foreach (byte[] File in this.Files)
            {
                if (!Index.ContainsKey(File))
                {
                    Index[File] = (int)Data.Length;
                    Data.Write(File, 0, File.Length);
                }
            }

            MemoryStream Stream = new MemoryStream();
            BinaryWriter W = new BinaryWriter(Stream);
            W.Write(this.Names.Count);
            for (int i = 0; i < this.Names.Count; i++)
            {
                W.Write(this.Names[i]);
                W.Write(Index[this.Files[i]]);
                W.Write(this.Files[i].Length);
            }
            W.Write((int)Data.Length);
            W.Write(0);
            W.Write(0);
            W.Write(Data.ToArray());
            return Stream.ToArray();
        }
    }
}
