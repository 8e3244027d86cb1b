/*
 * Holds everything needed to draw one item: the effect, the mesh (by name or primitive), the main
 * texture, the material, render states and named extra parameters kept in parallel key and value
 * lists. Write and Read persist the descriptive fields in one fixed binary order. The reader
 * constructors pass old effect values through DeprShaderMap. Initialize turns names into resource
 * IDs through a RenderControllerInterface, and Dispose frees those IDs and sets them back to -1.
 * Clone copies resource IDs, while the copy constructor copies only the description, so an object
 * built by it needs Initialize before its IDs are valid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using EvteLor.Definitions.MadMaterial;
using EvteLor.Definitions.MadMesh;
using Base3DWrappers;
using Utilities;

namespace EvteLor.Definitions.MadShaders
{
    /// <summary>
    /// Completely Windows/Xbox360 Compatible
    /// </summary>
    public class ShaderInfo
    {
        /// <summary>
        /// Leaves every field at its default. Clone uses it and then fills the fields.
        /// </summary>
        public ShaderInfo() { }

        /// <summary>
        /// The reader must be positioned at a record laid out as Write produces it. Resources are
        /// loaded at once, with Custom false and no item name.
        /// </summary>
        public ShaderInfo(RenderControllerInterface RenderController, BinaryReader breader)
        {
            Read(breader);

            //Old Shader map to new :
            Effect = DeprShaderMap(Effect);

            Initialize(RenderController, false, null);
        }

        /// <summary>
        /// Same as the reader constructor, except Custom and ItemName are passed through to
        /// LoadEffect.
        /// </summary>
        public ShaderInfo(RenderControllerInterface RenderController, BinaryReader breader, bool Custom, string ItemName)
        {
            Read(breader);

            //Old Shader map to new :
            Effect = DeprShaderMap(Effect);

            Initialize(RenderController, Custom, ItemName);
        }

        /// <summary>
        /// Reads and remaps only. All resource IDs stay -1 until Initialize is called.
        /// </summary>
        public ShaderInfo(BinaryReader breader)
        {
            Read(breader);

            //Old Shader map to new :
            Effect = DeprShaderMap(Effect);
        }

        public StandardShaders Effect = StandardShaders.Standard3D;

        public string MeshName;
        /// <summary>
        /// Used only when MeshName is null or empty; a non-empty name takes precedence in
        /// Initialize and Write.
        /// </summary>
        public MadPrimitives MeshPrimitive = MadPrimitives.none;

        public string TextureName;

        /// <summary>
        /// Each effect takes a certain number of texture, and each
        /// texture type has a certain name, here is the dictionary of
        /// extra textures used by that effect and their names.
        /// 
        /// BumpMappedColored3D = DiffuseMap, NormalMap
        /// CartoonBonedBumpMappedColored3D  = DiffuseMap, NormalMap
        /// CartoonBonedBumpMappedTextured3D = DiffuseMap, NormalMap
        /// CartoonBumpMappedColored3D = DiffuseMap, NormalMap
        /// CartoonBumpMappedTextured3D = DiffuseMap, NormalMap
        /// BonedTextured3D = DiffuseMap, NormalMap
        /// BonedSpecularTextured3D = DiffuseMap, NormalMap
        /// CartoonBonedTextured3D = DiffuseMap, NormalMap
        /// </summary>
        public Dictionary<string, string> Extra_TextureNames;

        /// <summary>
        /// Used by Effects that use multiple render passes instead of multiple
        /// techniques like Fur Mapping.
        /// </summary>
        public int Pass = 0;

        public bool RenderWireFrame = false;

        public ZBuffer ZBuffer;

        public bool LightingOn = true;

        public float LightPolarize_Min = 0;

        /// <summary>
        /// Written and read with the record, and copied by Clone and the copy constructor.
        /// </summary>
        public float SplatterIntensity = -0.1f;

        public Base3DWrappers.MatrixClass[] Bones;

        public MaterialClass MaterialStruct = MaterialClass.DefaultMaterial;

        /// <summary>
        /// An ID of -1 means nothing is loaded. Dispose frees only IDs of 0 or more, and then sets
        /// them back to -1.
        /// </summary>
        public int EffectID = -1;
        public int MeshID = -1;
        public int TextureID = -1;

        /// <summary>
        /// Passed to LoadFurTexture as the pass count when the fur density texture is loaded.
        /// </summary>
        public int TotalPasses=1;

        /// <summary>
        /// Each key list is indexed in step with its value list, and Write, Read, Clone and
        /// Initialize all rely on this. Add to or remove from both lists together.
        /// </summary>
        public List<string> Extra_Textures_Keys;
        /// <summary>
        /// Holds IDs returned by the render controller. Only Initialize fills it, and Write does
        /// not persist it.
        /// </summary>
        public List<int> Extra_Textures_Values;

        public List<string> Extra_Ints_Keys;
        public List<int> Extra_Ints_Values;

        public List<string> Extra_Floats_Keys;
        public List<float> Extra_Floats_Values;
        
        public List<string> Extra_Matrices_Keys;
        public List<MatrixClass> Extra_Matrices_Values;

        public List<string> Extra_FloatArrays_Keys;
        public List<float[]> Extra_FloatArrays_Values;

        /// <summary>
        /// ID of the texture loaded for the FurDensityTextureBase entry, or -1.
        /// </summary>
        public int Fur_Textures = -1;
        private bool framerateset = false;
        private float frameRate = 0;
        /// <summary>
        /// Read once from the AnimatedFrameRate float entry and cached. The key must exist, because
        /// IndexOf returns -1 for a missing key and indexing with -1 throws. Later edits to the
        /// float lists are not seen.
        /// </summary>
        public float FrameRate
        {
            get
            {
                if (!framerateset)
                {
                    frameRate = Extra_Floats_Values[Extra_Floats_Keys.IndexOf("AnimatedFrameRate")];
                    framerateset = true;
                }
                return frameRate;
            }
        }
        public float FurWidth = 1;
        public float Fur_MaxDistance = 5;
        /// <summary>
        /// Initialize raises MaxFurDistance to MinFurDistance if it is smaller, so with both
        /// defaults at 5 the range starts empty.
        /// </summary>
        public float Fur_MinDistance = 5;

        /// <summary>
        /// ID of the animated texture, or -1. AnimatedTextureUpdate is true exactly when this is
        /// not -1.
        /// </summary>
        public int Animated_Textures = -1;

        /// <summary>
        /// Set by Initialize to the animated texture's frame count times FrameRate.
        /// </summary>
        public float Duration = 0;
        public float CurentTime = 0;

        public float AlphaTest = -1;
        public float Alpha = 1;
        public float ShadowIntensity = -1;

        public CullMode CullMode = CullMode.CW;

        public DrawOrder AlphaSort;

        public void Initialize(RenderControllerInterface RenderController)
        {
            Initialize(RenderController, false, null);
        }

        /// <summary>
        /// Loads the effect, the extra textures, the mesh and the main texture, and stores their
        /// IDs. Calling it again without Dispose overwrites the earlier IDs without freeing them.
        /// </summary>
        public void Initialize(RenderControllerInterface RenderController, bool Custom, string ItemName)
        {
            EffectID = RenderController.LoadEffect(Effect, Custom, ItemName);

            if (Extra_TextureNames != null)
            {
                // The texture ID lists are rebuilt on each call, but only when Extra_TextureNames
                // exists.
                Extra_Textures_Keys = new List<string>();
                Extra_Textures_Values = new List<int>();

                foreach (string key in Extra_TextureNames.Keys)
                {
                    // The fur density texture goes to Fur_Textures, not into the ID lists. The
                    // float entries must include FurPassOffset. MinFurDistance is read only when
                    // MaxFurDistance is present, and must then exist too.
                    if (key == "FurDensityTextureBase")
                    {
                        string temp = Extra_TextureNames[key];
                        Fur_Textures = RenderController.LoadFurTexture(ref temp, TotalPasses);
                        FurWidth = Extra_Floats_Values[Extra_Floats_Keys.IndexOf("FurPassOffset")];
                        if (Extra_Floats_Keys.Contains("MaxFurDistance"))
                        {
                            Fur_MaxDistance = Extra_Floats_Values[Extra_Floats_Keys.IndexOf("MaxFurDistance")];
                            Fur_MinDistance = Extra_Floats_Values[Extra_Floats_Keys.IndexOf("MinFurDistance")];
                            // The maximum is raised to the minimum, so a maximum of 3 with a
                            // minimum of 5 leaves both at 5.
                            if (Fur_MaxDistance < Fur_MinDistance)
                                Fur_MaxDistance = Fur_MinDistance;
                        }
                    }
                    else if (key == "AnimatedTextureBase")
                    {
                        string temp1 = Extra_TextureNames[key];
                        // The animated texture is loaded through LoadFurTexture with -1 passes.
                        // For example, 10 frames with FrameRate 0.1 gives a Duration of 1. This
                        // needs the AnimatedFrameRate float entry.
                        Animated_Textures = RenderController.LoadFurTexture(ref temp1, -1);
                        Duration = RenderController.GetFrameCount(Animated_Textures) * FrameRate;
                    }
                    else if (key == "EnvironmentMap")
                    {
                        Extra_Textures_Keys.Add(key);
                        string temp2 = Extra_TextureNames[key];
                        // The environment map is loaded as a cube map and is kept in the ID lists
                        // under its key.
                        Extra_Textures_Values.Add(RenderController.LoadCubeMapTexture(ref temp2));
                    }
                    else
                    {
                        // Any other key is loaded as a standard texture. The key and its ID are
                        // appended together so their indexes stay matched.
                        Extra_Textures_Keys.Add(key);
                        string temp3 = Extra_TextureNames[key];
                        Extra_Textures_Values.Add(RenderController.LoadStandardTexture(ref temp3));
                    }
                }
            }

            // A mesh name wins over a primitive. With neither, MeshID is -1 and no mesh is drawn
            // from this record.
            if (!string.IsNullOrEmpty(MeshName))
            {
                MeshID = RenderController.LoadMesh(ref MeshName);
            }
            else if(MeshPrimitive >= 0)
            {
                MeshID = RenderController.LoadMesh(MeshPrimitive);
            }
            else
            {
                MeshID = -1;
            }

            // The ID is reset first, so a null TextureName leaves it at -1 even after a previous
            // load.
            TextureID = -1;
            if (TextureName != null)
            {
                TextureID = RenderController.LoadStandardTexture(ref TextureName);
            }
        }

        /// <summary>
        /// Each ID is set back to -1 or each list to null after it is freed, so a second call frees
        /// nothing twice. Objects made by Clone share these IDs, so disposing one leaves the others
        /// holding freed IDs.
        /// </summary>
        public void Dispose(RenderControllerInterface RenderController)
        {
            if (EffectID >= 0)
            {
                RenderController.FreeEffect(EffectID);
                EffectID = -1;
            }
            if (MeshID >= 0)
            {
                RenderController.FreeMesh(MeshID);
                MeshID = -1;
            }
            if (TextureID >= 0)
            {
                RenderController.FreeTexture(TextureID);
                TextureID = -1;
            }
            if (Extra_Textures_Keys != null)
            {
                for (int i = 0; i < Extra_Textures_Keys.Count; i++)
                {
                    // An entry keyed exactly FurDensityTexture is left unfreed here; the texture
                    // Initialize loads for fur is freed through Fur_Textures below.
                    if (Extra_Textures_Keys[i] == "FurDensityTexture")
                        continue;

                    RenderController.FreeTexture(Extra_Textures_Values[i]);
                }
                // The lists are dropped, and Initialize builds them again from Extra_TextureNames.
                Extra_Textures_Keys = null;
                Extra_Textures_Values = null;
            }
            if (Fur_Textures != -1)
            {
                RenderController.FreeTexture(Fur_Textures);
                Fur_Textures = -1;
            }
            if (Animated_Textures != -1)
            {
                RenderController.FreeTexture(Animated_Textures);
                Animated_Textures = -1;
            }
        }
        
        /// <summary>
        /// Copies the description together with the loaded resource IDs, so the clone draws with
        /// the same resources without loading them again. Collections become new lists, but the
        /// Bones array and the float arrays inside them are the same objects. The material is
        /// cloned. The update flags and the cached frame rate are not copied, so they start at
        /// their defaults.
        /// </summary>
        public ShaderInfo Clone()
        {
            ShaderInfo info=new ShaderInfo();

            info.Alpha = this.Alpha;
            info.AlphaSort = this.AlphaSort;
            info.AlphaTest = this.AlphaTest;
            info.Animated_Textures = this.Animated_Textures;
            info.Bones = this.Bones;
            info.CullMode = this.CullMode;
            info.CurentTime = this.CurentTime;
            info.Duration = this.Duration;
            info.Effect = this.Effect;
            info.EffectID = this.EffectID;
            if (Extra_FloatArrays_Keys != null)
            {
                info.Extra_FloatArrays_Keys = new List<string>(Extra_FloatArrays_Keys);
                info.Extra_FloatArrays_Values = new List<float[]>(Extra_FloatArrays_Values);
            }
            if (Extra_Floats_Keys != null)
            {
                info.Extra_Floats_Keys = new List<string>(Extra_Floats_Keys);
                info.Extra_Floats_Values = new List<float>(Extra_Floats_Values);
            }
            if (Extra_Ints_Keys != null)
            {
                info.Extra_Ints_Keys = new List<string>(Extra_Ints_Keys);
                info.Extra_Ints_Values = new List<int>(Extra_Ints_Values);
            }
            if (Extra_Matrices_Keys != null)
            {
                info.Extra_Matrices_Keys = new List<string>(Extra_Matrices_Keys);
                info.Extra_Matrices_Values = new List<MatrixClass>(Extra_Matrices_Values);
            }
            if (Extra_TextureNames != null)
            {
                info.Extra_TextureNames = new Dictionary<string, string>(Extra_TextureNames);
            }
            if (Extra_Textures_Keys != null)
            {
                info.Extra_Textures_Keys = new List<string>(Extra_Textures_Keys);
                info.Extra_Textures_Values = new List<int>(Extra_Textures_Values);
            }
            info.Fur_MaxDistance = this.Fur_MaxDistance;
            info.Fur_MinDistance = this.Fur_MinDistance;
            info.Fur_Textures = this.Fur_Textures;
            info.FurWidth = this.FurWidth;
            info.LightingOn = this.LightingOn;
            info.SplatterIntensity = this.SplatterIntensity;
            info.LightPolarize_Min = this.LightPolarize_Min;
            info.MaterialStruct = this.MaterialStruct.Clone();
            info.MeshID = this.MeshID;
            info.MeshName = this.MeshName;
            info.MeshPrimitive = this.MeshPrimitive;
            info.Pass = this.Pass;
            info.RenderWireFrame = this.RenderWireFrame;
            info.ShadowIntensity = this.ShadowIntensity;
            info.TextureID = this.TextureID;
            info.TextureName = this.TextureName;
            info.TotalPasses = this.TotalPasses;
            info.ZBuffer = this.ZBuffer;

            return info;
        }

        /// <summary>
        /// For the listed effects, the effect is reduced to Standard3D and the texture name, all
        /// extra entries and the animated texture ID are cleared. Standard2D and every other effect
        /// return unchanged.
        /// </summary>
        private void EffectSimplifyTest()
        {
            switch (Effect)
            {
                case StandardShaders.AnimatedTextured:
                case StandardShaders.Standard3D:
                case StandardShaders.Merged3DTextured:
                case StandardShaders.EnvironmentMapped3D:
                case StandardShaders.BumpMapped3D:
                    Effect = StandardShaders.Standard3D;
                    break;
                case StandardShaders.Standard2D:
                    return;
                default:
                    return;
            }
            TextureName = null;
            Extra_FloatArrays_Keys = null;
            Extra_FloatArrays_Values = null;
            Extra_Floats_Keys = null;
            Extra_Floats_Values = null;
            Extra_Ints_Keys = null;
            Extra_Ints_Values = null;

            Extra_Matrices_Keys = null;
            Extra_Matrices_Values = null;
            Extra_TextureNames = null;
            Extra_Textures_Keys = null;
            Extra_Textures_Values = null;

            Animated_Textures = -1;
        }

        /// <summary>
        /// True while bones are present, or while InitialBoneUpdate is still set.
        /// </summary>
        public bool BoneUpdate
        {
            get
            {
                return (Bones != null && Bones.Length > 0) || InitialBoneUpdate;
            }
        }
        public bool AnimatedTextureUpdate
        {
            get
            {
                return Animated_Textures!=-1;
            }
        }

        /// <summary>
        /// Flags that each start true.
        /// </summary>
        public bool WorldUpdate = true;
        public bool TextureUpdate = true;
        public bool MaterialUpdate = true;
        public bool ExtrasUpdate = true;
        public bool AlphaUpdate = true;
        public bool DepthTextureUpdate = true;
        public bool InitialBoneUpdate = true;


        /// <summary>
        /// Copies only descriptive data. EffectID, MeshID, TextureID, Fur_Textures, Bones and the
        /// texture ID lists keep their defaults, so the copy needs Initialize. Animated_Textures,
        /// however, is copied. MaterialStruct is the same object as the base's, unlike in Clone.
        /// </summary>
        public ShaderInfo(ShaderInfo BaseShader)
        {
            Effect = BaseShader.Effect;
            MeshName = BaseShader.MeshName;
            MeshPrimitive = BaseShader.MeshPrimitive;
            TextureName = BaseShader.TextureName;
            if (BaseShader.Extra_TextureNames != null)
            {
                this.Extra_TextureNames = new Dictionary<string, string>(BaseShader.Extra_TextureNames);
            }
            Pass = BaseShader.Pass;
            TotalPasses = BaseShader.TotalPasses;
            RenderWireFrame = BaseShader.RenderWireFrame;
            ZBuffer = BaseShader.ZBuffer;
            LightingOn = BaseShader.LightingOn;
            LightPolarize_Min = BaseShader.LightPolarize_Min;
            SplatterIntensity = BaseShader.SplatterIntensity;
            MaterialStruct = BaseShader.MaterialStruct;
            if (BaseShader.Extra_FloatArrays_Keys != null)
            {
                this.Extra_FloatArrays_Keys = new List<string>(BaseShader.Extra_FloatArrays_Keys);
                this.Extra_FloatArrays_Values = new List<float[]>(BaseShader.Extra_FloatArrays_Values);
            }
            if (BaseShader.Extra_Floats_Keys != null)
            {
                this.Extra_Floats_Keys = new List<string>(BaseShader.Extra_Floats_Keys);
                this.Extra_Floats_Values = new List<float>(BaseShader.Extra_Floats_Values);
            }
            if (BaseShader.Extra_Ints_Keys != null)
            {
                this.Extra_Ints_Keys = new List<string>(BaseShader.Extra_Ints_Keys);
                this.Extra_Ints_Values = new List<int>(BaseShader.Extra_Ints_Values);
            }
            if (BaseShader.Extra_Matrices_Keys != null)
            {
                this.Extra_Matrices_Keys = new List<string>(BaseShader.Extra_Matrices_Keys);
                this.Extra_Matrices_Values = new List<MatrixClass>(BaseShader.Extra_Matrices_Values);
            }
            Duration = BaseShader.Duration;
            CurentTime = BaseShader.CurentTime;
            Animated_Textures = BaseShader.Animated_Textures;
            AlphaTest = BaseShader.AlphaTest;
            Alpha = BaseShader.Alpha;
            ShadowIntensity = BaseShader.ShadowIntensity;
            CullMode = BaseShader.CullMode;
            AlphaSort = BaseShader.AlphaSort;
        }

        /// <summary>
        /// Field order here is the file format, and Read must consume the same order. Each enum is
        /// stored in one byte. Resource IDs, the texture ID lists and Bones are not written.
        /// </summary>
        public void Write(BinaryWriter bwriter)
        {
            bwriter.Write((byte)Effect);

            // A null or empty name is written as an empty string followed by the primitive byte;
            // Read uses the empty string to know that the byte follows.
            if (!string.IsNullOrEmpty(MeshName))
            {
                bwriter.Write(MeshName);
            }
            else
            {
                bwriter.Write("");
                bwriter.Write((byte)MeshPrimitive);
            }
            // A presence flag comes before the optional texture name.
            if (TextureName == null)
            {
                bwriter.Write(false);
            }
            else
            {
                bwriter.Write(true);
                bwriter.Write(TextureName);
            }
            bwriter.Write(TotalPasses);
            bwriter.Write(Pass);
            bwriter.Write(LightingOn);
            bwriter.Write(LightPolarize_Min);
            bwriter.Write(SplatterIntensity);
            MaterialStruct.Write(bwriter);
            bwriter.Write(AlphaTest);
            bwriter.Write(Alpha);

            if (Extra_TextureNames == null)
            {
                // A count of -1 marks a missing collection, so Read can tell null apart from
                // empty, which is written as 0.
                bwriter.Write(-1);
            }
            else
            {
                bwriter.Write(Extra_TextureNames.Count);
                foreach (string key in Extra_TextureNames.Keys)
                {
                    bwriter.Write(key);
                    bwriter.Write(Extra_TextureNames[key]);
                }
            }

            if (Extra_Ints_Keys == null)
            {
                bwriter.Write(-1);
            }
            else
            {
                bwriter.Write(Extra_Ints_Keys.Count);
                for (int i = 0; i < Extra_Ints_Keys.Count; i++)
                {
                    bwriter.Write(Extra_Ints_Keys[i]);
                    bwriter.Write(Extra_Ints_Values[i]);
                }
            }

            if (Extra_Floats_Keys == null)
            {
                bwriter.Write(-1);
            }
            else
            {
                bwriter.Write(Extra_Floats_Keys.Count);
                for (int i = 0; i < Extra_Floats_Keys.Count; i++)
                {
                    bwriter.Write(Extra_Floats_Keys[i]);
                    // FurPassOffset is written from FurWidth rather than from the list, so changes
                    // made to FurWidth at runtime are saved.
                    if (Extra_Floats_Keys[i] == "FurPassOffset")
                    {
                        bwriter.Write(FurWidth);
                    }
                    else
                    {
                        bwriter.Write(Extra_Floats_Values[i]);
                    }
                }
            }

            if (Extra_Matrices_Keys == null)
            {
                bwriter.Write(-1);
            }
            else
            {
                bwriter.Write(Extra_Matrices_Keys.Count);
                for (int i = 0; i < Extra_Matrices_Keys.Count; i++)
                {
                    bwriter.Write(Extra_Matrices_Keys[i]);
                    SerialUtilities.Write(bwriter, Extra_Matrices_Values[i]);
                }
            }

            if (Extra_FloatArrays_Keys == null)
            {
                bwriter.Write(-1);
            }
            else
            {
                bwriter.Write(Extra_FloatArrays_Keys.Count);
                for (int i = 0; i < Extra_FloatArrays_Keys.Count; i++)
                {
                    bwriter.Write(Extra_FloatArrays_Keys[i]);
                    SerialUtilities.Write(bwriter, Extra_FloatArrays_Values[i]);
                }
            }
            bwriter.Write((byte)ZBuffer);

            bwriter.Write(ShadowIntensity);
            bwriter.Write((byte)CullMode);
            bwriter.Write((byte)AlphaSort);
        }

        /// <summary>
        /// Mirrors Write field for field. Fields whose flag or count says they are absent are not
        /// reset, so on a reused object they keep their earlier values.
        /// </summary>
        public void Read(BinaryReader breader)
        {
            this.Effect = (StandardShaders)breader.ReadByte();

            this.MeshName = breader.ReadString();
            // An empty name means the record stores a primitive byte instead.
            if (MeshName == "")
            {
                MeshName = null;
                MeshPrimitive = (MadPrimitives)breader.ReadByte();
            }
            if (breader.ReadBoolean())
                this.TextureName = breader.ReadString();
            this.TotalPasses = breader.ReadInt32();
            this.Pass = breader.ReadInt32();
            this.LightingOn = breader.ReadBoolean();
            this.LightPolarize_Min = breader.ReadSingle();
            this.SplatterIntensity = breader.ReadSingle();
            this.MaterialStruct = new MaterialClass(breader);
            this.AlphaTest = breader.ReadSingle();
            this.Alpha = breader.ReadSingle();
            int count = breader.ReadInt32();

            // A count of -1 leaves the dictionary as it was, which is null on a fresh object.
            if (count >= 0)
            {
                Extra_TextureNames = new Dictionary<string, string>();
                for (int i = 0; i < count; i++)
                {
                    string key = breader.ReadString();
                    // A key that repeats overwrites its earlier value instead of throwing.
                    Extra_TextureNames[key] = breader.ReadString();
                }
            }

            count = breader.ReadInt32();
            if (count >= 0)
            {
                Extra_Ints_Keys = new List<string>();
                Extra_Ints_Values = new List<int>();
                for (int i = 0; i < count; i++)
                {
                    Extra_Ints_Keys.Add(breader.ReadString());
                    Extra_Ints_Values.Add(breader.ReadInt32());
                }
            }
            count = breader.ReadInt32();
            if (count >= 0)
            {
                Extra_Floats_Keys = new List<string>();
                Extra_Floats_Values = new List<float>();
                for (int i = 0; i < count; i++)
                {
                    Extra_Floats_Keys.Add(breader.ReadString());
                    Extra_Floats_Values.Add(breader.ReadSingle());
                    // FurWidth is taken from the stored FurPassOffset so that it matches what
                    // Write saved.
                    if (Extra_Floats_Keys[i] == "FurPassOffset")
                    {
                        FurWidth = Extra_Floats_Values[i];
                    }
                }
            }
            count = breader.ReadInt32();
            if (count >= 0)
            {
                Extra_Matrices_Keys = new List<string>();
                Extra_Matrices_Values = new List<MatrixClass>();
                for (int i = 0; i < count; i++)
                {
                    Extra_Matrices_Keys.Add(breader.ReadString());
                    Extra_Matrices_Values.Add(SerialUtilities.ReadMatrix(breader));
                }
            }

            count = breader.ReadInt32();
            if (count >= 0)
            {
                Extra_FloatArrays_Keys = new List<string>();
                Extra_FloatArrays_Values = new List<float[]>();
                for (int i = 0; i < count; i++)
                {
                    Extra_FloatArrays_Keys.Add(breader.ReadString());
                    Extra_FloatArrays_Values.Add(SerialUtilities.ReadFloatArray(breader));
                }
            }
            // The final fields follow the five extra sections in the same order in which Write
            // emits them.
            this.ZBuffer = (ZBuffer)breader.ReadByte();

            ShadowIntensity = breader.ReadSingle();
            CullMode = (CullMode)breader.ReadByte();
            AlphaSort = (DrawOrder)breader.ReadByte();
        }

        /// <summary>
        /// Maps a deprecated effect to the current effect that replaces it. Any value whose name
        /// does not start with depr, compared without case, is returned as is; this includes a
        /// value with no enum name, whose ToString is a number.
        /// </summary>
        public static StandardShaders DeprShaderMap(StandardShaders Shader)
        {
            if (Shader.ToString().ToLower().StartsWith("depr") == false)
                return Shader;

            // For example, deprStandard2DTextured becomes Standard2D and deprBonedEnvMapped3D
            // becomes EnvironmentMapped3D.
            switch (Shader)
            {
                //3D ELements
                case StandardShaders.deprBumpMappedColored3D:
                case StandardShaders.deprBumpMappedTextured3D:
                case StandardShaders.deprBonedBumpMappedTextured3D:
                case StandardShaders.deprBonedBumpMappedColored3D:
                case StandardShaders.deprCartoonBumpMappedColored3D:
                case StandardShaders.deprCartoonBumpMappedTextured3D:
                case StandardShaders.deprCartoonBonedBumpMappedTextured3D:
                case StandardShaders.deprCartoonBonedBumpMappedColored3D:
                    return StandardShaders.BumpMapped3D;
                case StandardShaders.deprStandard3DColored:
                case StandardShaders.deprStandard3DTextured:
                case StandardShaders.deprSpecular3DColored:
                case StandardShaders.deprSpecular3DTextured:
                case StandardShaders.deprBonedColored3D:
                case StandardShaders.deprBonedTextured3D:
                case StandardShaders.deprBonedSpecularTextured3D:
                case StandardShaders.deprCartoonBonedTextured3D:
                    return StandardShaders.Standard3D;
                case StandardShaders.deprEnvironmentMappedTextured3D:
                case StandardShaders.deprEnvironmentMappedColored3D:
                case StandardShaders.deprBonedEnvMapped3D:
                    return StandardShaders.EnvironmentMapped3D;

                //Particle Shader
                case StandardShaders.deprParticleShaderTextured:
                case StandardShaders.deprParticleShaderColored:
                    return StandardShaders.ParticleShader;

                //2D Elements
                case StandardShaders.deprStandard2DColored:
                case StandardShaders.deprStandard2DTextured:
                    return StandardShaders.Standard2D;

                case StandardShaders.deprAnimatedTexturedBoned:
                    return StandardShaders.AnimatedTextured;

                default:
                    // A depr value not listed in any case throws, so each new deprecated member
                    // needs its own case.
                    throw new Exception("Unknown Shader : " + Shader.ToString());
            }
        }
    }
}
