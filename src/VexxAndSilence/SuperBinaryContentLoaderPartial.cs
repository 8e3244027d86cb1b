/*
 * Serves game content packed into MadContent.moj under the content root. The constructor reads the
 * file's index of entry names, offsets and lengths, then keeps the first ByteCount bytes of the
 * data block in memory. LoadContent returns a BinaryReader over one entry, taken from that block
 * when the entry's offset lies inside it and otherwise read from disk into the shared VariableData
 * buffer. Load<T> passes asset names to an XNA ContentManager, first swapping a texture name for
 * its language-specific file when the constructor found one. MyMemoryStream is the read-only
 * stream under those readers, and MyContentManager loads assets by paths relative to its root.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace VexxAndSilence
{
    public class SuperBinaryContentLoaderPartial : Base3DWrappers.BinaryContentLoaderInterface
    {
        private string ContentFile;
        private int LoadedBytesEnd;
        private long DataStartPosition;
        private byte[] LoadedFilesData;
        private byte[] VariableData;
        private Dictionary<string, string> LanguageTextureMap = new Dictionary<string, string>();

        private List<Microsoft.Xna.Framework.Content.ContentManager> ContentManagerStack = new List<Microsoft.Xna.Framework.Content.ContentManager>();


        private List<string> LoadedFiles = new List<string>();
        private List<int> LoadedFileIndices = new List<int>();
        private List<int> LoadedFilesLengths = new List<int>();

        public SuperBinaryContentLoaderPartial(Microsoft.Xna.Framework.Content.ContentManager ContentManager, string ISOlanguage)
        {
            // Slot 0 of the stack serves every Load call and RootDirectory.
            this.ContentManagerStack.Add(new MyContentManager(ContentManager));

            string RootDirectory = ContentManager.RootDirectory;
            ContentFile = Path.Combine(RootDirectory, "MadContent.moj");
            FileStream ContentFileStream = File.Open(ContentFile, FileMode.Open, FileAccess.Read);
            BinaryReader BR = new BinaryReader(ContentFileStream);
            // Index layout: an Int32 count, then for each entry a length-prefixed string name, an
            // Int32 offset into the data block and an Int32 length. Three Int32 values follow, the
            // first being the count of bytes to keep in memory.
            int NumLoadedFiles = BR.ReadInt32();
            for (int i = 0; i < NumLoadedFiles; i++)
            {
                // Names are joined to the root and lowercased, so LoadContent matches a
                // root-joined name regardless of case.
                LoadedFiles.Add(Path.Combine(RootDirectory, BR.ReadString()).ToLower());
                LoadedFileIndices.Add(BR.ReadInt32());
                LoadedFilesLengths.Add(BR.ReadInt32());
            }

            int ByteCount = BR.ReadInt32();
            int Unk1 = BR.ReadInt32();
            int Unk2 = BR.ReadInt32();

            LoadedBytesEnd = ByteCount;


            // Entry offsets count from here, and LoadContent seeks from this point for entries
            // kept on disk.
            DataStartPosition = ContentFileStream.Position;
            LoadedFilesData = BR.ReadBytes(this.LoadedBytesEnd);
            ContentFileStream.Close();

            // Sizes the shared buffer to the largest entry starting at or after the in-memory end.
            // With ByteCount 500 and entries at offsets 600 (300 bytes) and 900 (50 bytes), it
            // gets 300 bytes; with no entry past the end, it is empty.
            int MaxLenght = 0;
            for (int i = 0; i < LoadedFiles.Count; i++)
            {
                if (LoadedFileIndices[i] >= LoadedBytesEnd && LoadedFilesLengths[i] > MaxLenght)
                {
                    MaxLenght = LoadedFilesLengths[i];
                }
            }
            VariableData = new byte[MaxLenght];

            this.FindLanguageTextures(ISOlanguage);
        }

        /// <summary>
        /// Maps each texture in the Standard folder whose name ends in an underscore plus the
        /// language code to the same path without that suffix. For language "de",
        /// .../Standard/logo_de.xnb gives the lowercased full-path key .../standard/logo, pointing
        /// to .../Standard/logo_de; both drop the last four characters.
        /// </summary>
        private void FindLanguageTextures(string ISOlanguage)
        {
            LanguageTextureMap.Clear();

            string Path1 = Path.Combine(ContentManagerStack[0].RootDirectory, "MadContent", "Textures", "Standard");
            string LanguageSubString = "_" + ISOlanguage.ToLower();

            foreach (string file in Directory.GetFiles(Path1))
            {
                if (file.Length < 3 + 4 + 1)
                {
                    break;
                }
                string filename = file.Substring(0, file.Length - 4).ToLower();
                if (filename.EndsWith(LanguageSubString))
                {
                    // file ends with language-specific substring
                    // add to map
                    string basename = filename.Substring(0, filename.Length - LanguageSubString.Length);
                    LanguageTextureMap[basename.ToLower()] = file.Substring(0, file.Length - 4);
                }
            }

        }
        
        #region BinaryContentLoaderInterface Members

        public BinaryReader LoadContent(string filename)
        {
            MyMemoryStream MMS = null;
            // The name must be given joined to the content root, as the index stores it; case is
            // ignored.
            int loc = this.LoadedFiles.IndexOf(filename.ToLower());
            if (loc < 0)
            {
                throw new Exception("missing file : " + filename);
            }
            else
            {
                int FilePos = LoadedFileIndices[loc];
                int FileSize = LoadedFilesLengths[loc];

                // Entries starting inside the in-memory block are served without touching the
                // file.
                if (FilePos < LoadedBytesEnd)
                {
                    //return from the area already read
                    MMS = new MyMemoryStream(LoadedFilesData, FilePos, FileSize);
                    return new BinaryReader(MMS);
                }
                else
                {
                    // The file is reopened for each on-disk entry and its bytes land in
                    // VariableData. A reader from this branch must therefore be used up before the
                    // next on-disk load overwrites that buffer.
                    FileStream FS = File.Open(this.ContentFile, FileMode.Open, FileAccess.Read);
                    FS.Position = this.DataStartPosition + FilePos;
                    FS.Read(VariableData, 0, FileSize);
                    FS.Close();

                    MMS = new MyMemoryStream(VariableData, 0, FileSize);
                    return new BinaryReader(MMS);
                }
            }
        }

        public string RootDirectory
        {
            get { return ContentManagerStack[0].RootDirectory; }
        }

        public T Load<T>(string filename)
        {
            // Keys are full lowercased paths, so only a root-joined name matching a scanned
            // texture gets swapped.
            if (LanguageTextureMap.ContainsKey(filename.ToLower()))
            {
                filename = LanguageTextureMap[filename.ToLower()];
            }
            return ContentManagerStack[0].Load<T>(filename);
        }

        #endregion

        #region -- helper class --

        /// <summary>
        /// Reading is the only supported operation; BinaryReader is built on CanRead and Read.
        /// </summary>
        public class MyMemoryStream : Stream
        {
            private int CurrentPosition;
            private int EndPosition;
            private byte[] BaseArray;


            public MyMemoryStream(byte[] BaseArray, int StartPosition, int Length)
            {
                this.CurrentPosition = StartPosition;
                this.EndPosition = StartPosition + Length;
                this.BaseArray = BaseArray;
            }

            #region Stream Members

            public override bool CanRead
            {
                get { return true;  }
            }

            public override bool CanSeek
            {
                get { throw new Exception("The method or operation is not implemented."); }
            }

            public override bool CanWrite
            {
                get { throw new Exception("The method or operation is not implemented."); }
            }

            public override void Flush()
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public override long Length
            {
                get { throw new Exception("The method or operation is not implemented."); }
            }

            public override long Position
            {
                get
                {
                    throw new Exception("The method or operation is not implemented.");
                }
                set
                {
                    throw new Exception("The method or operation is not implemented.");
                }
            }

            /// <summary>
            /// Copies count bytes from the current position and advances by count, so reads must
            /// stay inside the entry and the backing array.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count)
            {
                Array.Copy(this.BaseArray, this.CurrentPosition, buffer, offset, count);
                CurrentPosition += count;
                return count;
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public override void SetLength(long value)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            #endregion
        }

        #endregion
    }
    public class MyContentManager : Microsoft.Xna.Framework.Content.ContentManager
    {
        public MyContentManager(Microsoft.Xna.Framework.Content.ContentManager BaseManager)
            : base(BaseManager.ServiceProvider, BaseManager.RootDirectory)
        {
        }

        /// <summary>
        /// For example, with root Content, the name Content/MadContent/Textures/Standard/logo_de
        /// becomes MadContent/Textures/Standard/logo_de before ReadAsset runs.
        /// </summary>
        public override T Load<T>(string assetName)
        {
            // the game names its assets from the working folder, the root included
            return ReadAsset<T>(System.IO.Path.GetRelativePath(RootDirectory, assetName), null);
        }
    }
}
