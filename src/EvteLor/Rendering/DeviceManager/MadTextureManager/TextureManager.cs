/*
 * Loads and creates textures for a Mad3DCollection. InsertObject returns each entry's index, which
 * callers then use as the handle for the indexer and the other methods. Files are looked up in a
 * subfolder of LocalContentDirectory named after the TextureTypes value, such as Standard or Fur,
 * and content is loaded through BinaryContentLoader by path without its extension. Every create
 * method first throws DeviceLostException when _device is null. Fur textures are sets of numbered
 * layer files matched against a listing of the Fur folder taken once in the constructor, so files
 * added later are not seen. DisposalCheck frees zero-reference entries unless their name is in the
 * keep list for their type.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace EvteLor.Rendering.DeviceManager.MadTextureManager
{
    class TextureManager : Mad3DCollection
    {
        #region Types of textures

        /// <summary>
        /// The names double as subfolder names through Type.ToString(); DisposalCheck switches on
        /// them and throws for any other value.
        /// </summary>
        public enum TextureTypes
        {
            Standard = 0, Fur = 1, Cube = 2, RenderTarget = 3
        };
        #endregion


        #region Private Fields

        /// <summary>
        /// Full paths of every file in the Fur folder at construction time; CreateFurTexture checks
        /// candidate names against this list, not against the disk.
        /// </summary>
        private List<string> FurFileInfo;

        #endregion

        #region Constructor and Initialization

        /// <summary>
        /// Create an Instance of the Engine's Texture Manager.
        /// </summary>
        /// <param name="dir"></param>
        public TextureManager(string dir)
            : base(dir)
        {
            // GetFileName appends this after a dot, and GetExistingObjects trims it together with
            // the dot.
            FileExtension = "xnb";
            InitFurFiles();
        }
        #endregion


        #region Object Locator

        public MadTexture this[int index]
        {
            get
            {
                return (MadTexture)GetObject(index);
            }
        }
        #endregion


        #region FileNames and Locations


        /// <summary>
        /// The untyped forms throw because a name alone does not say which type folder to use;
        /// callers must use the overloads that take a TextureTypes.
        /// </summary>
        public override string GetFileName(ref string ObjectName)
        {
            //Avoid just using this method...
            throw new Exception("Invalid Call");
        }

        public override List<string> GetExistingObjects()
        {
            throw new Exception("Invalid Call");
        }


        

        /// <summary>
        /// ObjectName is only read despite the ref. For "rock" and Standard the result is
        /// LocalContentDirectory\Standard\rock.xnb.
        /// </summary>
        public string GetFileName(ref string ObjectName, TextureManager.TextureTypes Type)
        {
            string Local = Path.Combine(LocalContentDirectory, Type.ToString());
            return Path.Combine(Local, string.Format("{0}.{1}", ObjectName, FileExtension));
        }

        /// <summary>
        /// Lists names with the folder prefix and its separator (TypeLocal.Length + 1) and the
        /// ".xnb" suffix (4 characters) removed: ...\Fur\mane_0.xnb becomes "mane_0". Fur names are
        /// listed only when they end in "_0", with that suffix stripped to give "mane", so each fur
        /// set appears once. A missing type folder makes Directory.GetFiles throw.
        /// </summary>
        public List<string> GetExistingObjects(TextureManager.TextureTypes Type)
        {
            List<string> ObjectList = new List<string>();
            string TypeLocal = Path.Combine(LocalContentDirectory, Type.ToString());
            foreach (string ContentRoute in Directory.GetFiles(TypeLocal))
            {
                if (ContentRoute.EndsWith(FileExtension))
                {
                    string AddToList = ContentRoute.Substring(TypeLocal.Length + 1);
                    AddToList = AddToList.Substring(0, AddToList.Length - (FileExtension.Length + 1));
                    if (Type == TextureTypes.Fur)
                    {
                        if (AddToList.EndsWith("_0"))
                        {
                            ObjectList.Add(AddToList.Substring(0, AddToList.Length - 2));
                        }
                        continue;
                    }
                    ObjectList.Add(AddToList);

                }
            }
            return ObjectList;
        }
        #endregion

        #region Create Texture


        /// <summary>
        /// miplevels 1 gives a single level; any other value, 0 or 9 alike, asks for a full mip
        /// chain.
        /// </summary>
        public int CreateTexture(ref string name, int width, int height,
           int miplevels, SurfaceFormat format,
           TextureTypes TextureType)
        {
            if (_device == null)
            {
                throw new DeviceLostException();
            }

            Texture2D txt2d = new Texture2D(_device, width, height, miplevels != 1, format);


            MadTexture NewTexture = new MadTexture(name, txt2d, TextureType);
            return this.InsertObject(NewTexture);
        }
        
        /// <summary>
        /// image_file is trimmed by its last four characters, such as ".xnb", and the caller sees
        /// the shortened string through the ref; a name shorter than four characters throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public int CreateTexture(ref string name, ref string image_file,
            TextureManager.TextureTypes TextureType)
        {
            if (_device == null)
            {
                throw new DeviceLostException();
            }

            Texture2D txt2D = null;

            image_file = image_file.Substring(0, image_file.Length - 4);

            txt2D = BinaryContentLoader.Load<Texture2D>(image_file);

            MadTexture NewTexture = new MadTexture(name, txt2D, TextureType);

            return this.InsertObject(NewTexture);
        }


        #endregion


        #region RenderTargets

        /// <summary>
        /// Lets callers pass a name that is not a variable; it forwards to the ref overload.
        /// </summary>
        public int CreateRenderTarget(string Name, int Width, int Height, int MipLevels, SurfaceFormat Format)
        {
            return CreateRenderTarget(ref Name, Width, Height, MipLevels, Format);
        }

        public int CreateRenderTarget(ref string Name, int Width, int Height, int MipLevels, SurfaceFormat Format)
        {
            if (_device == null)
            {
                throw new DeviceLostException();
            }


            // The RenderTarget2D is created inside this constructor with _device, so it already
            // exists when the index is returned.
            MadRenderTarget NewTexture = new MadRenderTarget(_device, Name, Width, Height, MipLevels, Format);

            return this.InsertObject(NewTexture);
        }

        #endregion


        #region Create Cube Texture

        /// <summary>
        /// Same four-character trim as CreateTexture, also visible to the caller; the entry is
        /// tagged Cube whatever folder the file came from.
        /// </summary>
        public int CreateCubeTexture(ref string name, ref string image_file)
        {
            if (_device == null)
            {
                throw new DeviceLostException();
            }

            TextureCube txtCube = null;

            image_file = image_file.Substring(0, image_file.Length - 4);

            txtCube = BinaryContentLoader.Load<TextureCube>(image_file);

            MadTexture NewTexture = new MadTexture(name, txtCube, TextureTypes.Cube);

            return this.InsertObject(NewTexture);
        }


        #endregion

        #region Outdated Texture Code

        #region Shift To RenderTarget


        /// <summary>
        /// A MadRenderTarget entry throws here for any non-null texture, because its Texture setter
        /// accepts only null; plain MadTexture entries simply take the new texture.
        /// </summary>
        public void SetRenderTargetTexture(int RenderTargetTextureID, Texture2D texture2D)
        {
            ((MadTexture)this.GetObject(RenderTargetTextureID)).Texture = texture2D;
        }

        /// <summary>
        /// Replaces the entry in the same slot, so existing indices stay valid. Name, format,
        /// reference count and the one-or-many mip choice (through LevelCount) carry over, and the
        /// old target is disposed before the swap.
        /// </summary>
        public void Resize(int RenderTargetTextureID, GraphicsDevice graphicsDevice, int Width, int Height)
        {
            MadRenderTarget Old = (MadRenderTarget)this[RenderTargetTextureID];
            MadRenderTarget New = new MadRenderTarget(graphicsDevice, Old.Name, Width, Height, Old.RenderTarget.LevelCount, Old.RenderTarget.Format);
            New.RefCount = Old.RefCount;
            Old.Dispose();
            this.Mad3DList[RenderTargetTextureID] = New;
        }


        #endregion


        #endregion


        #region Create Fur Texture


        /// <summary>
        /// Throws if the Fur folder does not exist, since Directory.GetFiles needs it.
        /// </summary>
        private void InitFurFiles()
        {
            string Local = Path.Combine(LocalContentDirectory, TextureTypes.Fur.ToString());
            FurFileInfo = new List<string>(Directory.GetFiles(Local));
        }


        /// <summary>
        /// For each layer i it tries Name_i, then Name_0i, then Name_00i, and stops at the first i
        /// with none of them. For mane_000 to mane_011, i=0 finds mane_000 on the third try, and
        /// i=10 finds mane_010 on the second, giving 12 layers.
        /// </summary>
        public int CreateFurTexture(ref string FurName, int MipLevels, TextureTypes TextureType)
        {
            if (_device == null)
            {
                throw new DeviceLostException();
            }
            List<Texture> FurTextures = new List<Texture>();
            int i = 0;
            string TextureFileName;
            while (true)
            {
                TextureFileName = string.Format("{0}_{1}", FurName, i);
                TextureFileName = this.GetFileName(ref TextureFileName, TextureTypes.Fur);
                if (!FurFileInfo.Contains(TextureFileName))
                {
                    TextureFileName = string.Format("{0}_0{1}", FurName, i);
                    TextureFileName = this.GetFileName(ref TextureFileName, TextureTypes.Fur);
                    if (!FurFileInfo.Contains(TextureFileName))
                    {
                        TextureFileName = string.Format("{0}_00{1}", FurName, i);
                        TextureFileName = this.GetFileName(ref TextureFileName, TextureTypes.Fur);
                        if (!FurFileInfo.Contains(TextureFileName))
                        {
                            break;
                        }
                    }
                }
                // Drops the four-character ".xnb" from the full path found in the listing, giving
                // the asset path the loader takes.
                TextureFileName = TextureFileName.Substring(0, TextureFileName.Length - 4);
                FurTextures.Add(BinaryContentLoader.Load<Texture2D>(TextureFileName));
                i++;
            }

            // With no layer 0 file the loop breaks at once, and the MadFurTexture gets an empty
            // array.
            return InsertObject(new MadFurTexture(FurName, FurTextures.ToArray()));
        }
        #endregion


        #region DisposalCheck

        /// <summary>
        /// Runs only while DisposeRefZero is set. Null slots and entries that still have references
        /// are skipped. A zero-reference "rock" of type Standard is kept if Keep_S contains "rock"
        /// and passed to DisposeIndex otherwise.
        /// </summary>
        public void DisposalCheck(List<string> Keep_S, List<string> Keep_F, List<string> Keep_C)
        {
            bool Handled = false;
            for (int i = 0; i < this.Mad3DList.Count; i++)
            {
                if (DisposeRefZero)
                {
                    if (Mad3DList[i] != null && Mad3DList[i].RefCount == 0)
                    {
                        // Reset to true for each zero-reference entry, so a keep from an earlier
                        // entry does not carry over.
                        Handled = true;
                        switch (((MadTexture)Mad3DList[i]).TextureType)
                        {
                            case TextureTypes.Cube:
                                if (Keep_C.Contains(Mad3DList[i].Name))
                                {
                                    Handled = false;
                                }
                                break;
                            case TextureTypes.Fur:
                                if (Keep_F.Contains(Mad3DList[i].Name))
                                {
                                    Handled = false;
                                }
                                break;
                            case TextureTypes.Standard:
                                if (Keep_S.Contains(Mad3DList[i].Name))
                                {
                                    Handled = false;
                                }
                                break;
                            // No keep list covers render targets, so at zero references they are
                            // always disposed.
                            case TextureTypes.RenderTarget:
                                break;
                            default:
                                throw new Exception("Texture Dispose error oi8dy987");
                        }

                        if (Handled) { DisposeIndex(i); }
                    }
                }
            }
        }


        #endregion
    }
}
