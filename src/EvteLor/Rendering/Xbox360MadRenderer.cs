/*
 * Drives a deferred renderer over an XNA graphics device: it loads and reference-counts meshes,
 * textures and effects through a device manager, and draws ShaderInfo items with a shared effect
 * that carries camera, light and global values. A frame is a strict sequence held in RenderMode:
 * PreRender, an optional BeginShadowMap, then BeginRender_0_LinearDepth, _1_AlphaTest,
 * _2_Lighting, _3_AlphaBlend and EndRender. Later steps walk through any skipped ones, and
 * out-of-order calls throw. With a shadow map, the initial pass fills four render targets that
 * later full-screen and light-volume passes read. Draw state (effect, pass, depth, culling, alpha)
 * is cached in fields, so the device is changed only when a value differs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Base3DWrappers;
using EvteLor.Definitions;
using EvteLor.Definitions.MadShaders;
using EvteLor.Definitions.MadMesh;
using EvteLor.Definitions.MadLights;
using EvteLor.Definitions.MadSplatter;
using EvteLor.Definitions.MadDepthBlur;
using EvteLor.Definitions.MadMaterial;
using EvteLor.Definitions.MadFog;
using EvteLor.Rendering.MadCamera;
using EvteLor.Rendering.DeviceManager.MadMeshManager;
using EvteLor.Rendering.DeviceManager.MadTextureManager;
using EvteLor.Rendering.DeviceManager.MadEffectManager;
using EvteLor.Rendering.MadMesh3D;
using CullMode = EvteLor.Definitions.MadShaders.CullMode;

namespace EvteLor.Rendering
{
public partial class MadRenderer : RenderControllerInterface
{
    #region Constructor & General Definitions

    #region Defined Texture Formats
    /// <summary>
    /// These formats size the deferred targets made in InitializeDeferredLayers. The shadow map and
    /// first position target store two 16-bit floats per texel, the second position target one
    /// 32-bit float, the initial target 8-bit RGBA, and the normal target 10 bits per colour
    /// channel with 2 bits of alpha.
    /// </summary>
    private const SurfaceFormat ShadowMapTargetFormat = SurfaceFormat.HalfVector2;
    private const SurfaceFormat PositionTargetFormat = SurfaceFormat.HalfVector2;
    private const SurfaceFormat PositionTargetFormat2 = SurfaceFormat.Single;
    private const SurfaceFormat InitialTargetFormat = SurfaceFormat.Color;
    private const SurfaceFormat NormalTargetFormat = SurfaceFormat.Rgba1010102;

    #endregion

    #region Third Level Variable Declarations
    //Effects
    private EffectParameter SharedCamEffect_ViewProj3D;
    private EffectParameter SharedCamEffect_ZFarPlane;
    private EffectParameter SharedCamEffect_ZNearPlane;
    private EffectParameter SharedCamEffect_EyePos;
    private EffectParameter SharedCamEffect_GlobalPosition;
    private EffectParameter SharedCamEffect_InvViewProj3D;
    /// <summary>
    /// Upper bound on instances per draw in StandardInstancedRender, and also the instance count
    /// passed when LoadMesh builds the InstancedPlane primitive. The two arrays below and that mesh
    /// therefore agree on a batch size of 48.
    /// </summary>
    private const int MaxInstancedCount = 48;

    /// <summary>
    /// Initialize sets this to the full resolution and SetViewPort replaces it; the depth range is
    /// always 0 to 1.
    /// </summary>
    private Microsoft.Xna.Framework.Graphics.Viewport ViewPort = new Microsoft.Xna.Framework.Graphics.Viewport();

    private ShaderInfo SplatterRenderShader;

    private BinaryContentLoaderInterface BinaryContentLoader = null;

    private EvteLor.Rendering.DeviceManager.DeviceManager DeviceManager = null;
    /// <summary>
    /// Index of the shared world-update effect in the effect manager, -1 until SubInitialize loads
    /// it; every camera, light and global value in CommitChanges is written through it.
    /// </summary>
    private int SharedEffect = -1;
    private Camera camera = null;
    /// <summary>
    /// Flattened RGB table built in SubInitialize, three floats per material specular entry,
    /// uploaded once as MtrlSpecularTable.
    /// </summary>
    private float[] SpecularTable = null;
    /// <summary>
    /// Scratch array for SetBones; a ShaderInfo with more than 50 bones throws there.
    /// </summary>
    private Matrix[] BoneMatrices = new Matrix[50];
    /// <summary>
    /// Makes CommitChanges upload the specular table, half-pixel sizes and UseGlobalPosition on its
    /// first call only.
    /// </summary>
    private bool InitialValueSet = false;
    /// <summary>
    /// Cleared by SetViewableWorld so that the next CommitChanges sends the bounds again.
    /// </summary>
    private bool ViewableWorldSet = false;
    /// <summary>
    /// True only for frames that began with BeginShadowMap; it selects the multi-target deferred
    /// path and gates splatter and light-volume draws.
    /// </summary>
    private bool ShadowMapping = false;
    /// <summary>
    /// Staging buffers that StandardInstancedRender refills for each batch and uploads whole.
    /// </summary>
    private Matrix[] InstancedMatrices = new Matrix[MaxInstancedCount];
    private Vector4[] InstancedMaterials = new Vector4[MaxInstancedCount];
    /// <summary>
    /// Counts draws since the last BeginRender_0_LinearDepth; group draws add the list size,
    /// instanced draws add one.
    /// </summary>
    public int DebugRenderCount = 0;
    public bool UseLinearTexture = false;
    /// <summary>
    /// Reused world matrix that RenderSplatter fills for each splatter.
    /// </summary>
    private MatrixClass SplatterWorld = MatrixClass.Create();
    Dictionary<int, PlaneClass> clipPlanes = new Dictionary<int, PlaneClass>();
    List<PlaneClass> currentClipPlanes = new List<PlaneClass>();

    private ShaderInfo BackgroundRenderShader;
    private ShaderInfo InitialTransferShader;
    private ShaderInfo BlendRenderShader;
    private ShaderInfo LuminanceRenderShader;
    private ShaderInfo FinalRenderShader;
    private ShaderInfo FinalRenderShader_Debug;
    private ShaderInfo ShadowRenderShader;
    private int ScreenTriangleTest;
    /// <summary>
    /// Negative half-pixel sizes computed from the resolution in InitializeDeferredLayers and sent
    /// once to the shared effect.
    /// </summary>
    private float HalfPixelSizeX;
    private float HalfPixelSizeY;
    private bool LuminanceTest;
    private ShaderInfo DownSizeShader;
    private ShaderInfo SubLightingRenderShader;
    private ShaderInfo GlobalLightingRenderShader;
    #endregion

    #region Second Level variable declation

    /// <summary>
    /// Bounds sent to the shared effect; SetViewableWorld clamps them to plus or minus 1000 on each
    /// axis.
    /// </summary>
    private Vector3Class ViewableWorldMin = Vector3Class.Create(-1000, -1000, -1000);
    private Vector3Class ViewableWorldMax = Vector3Class.Create(1000, 1000, 1000);

    /// <summary>
    /// Current frame stage. It is Done between frames, and PreRender requires that.
    /// </summary>
    private RenderModes RenderMode = RenderModes.Done;
    private ColorClass WhiteColor = ColorClass.CreateAs_White();
    private ColorClass BlackColor = ColorClass.CreateAs_Black();

    /// <summary>
    /// Read each time BeginRender_2_Lighting draws the shadow composite, and sent as SoftShadow.
    /// </summary>
    public bool UseSoftShadow = true;

    /// <summary>
    /// Effect index and pass currently begun on the device, -1 when none. SetEffect compares
    /// against them to skip redundant Begin and BeginPass calls, and EndActiveEffects closes them.
    /// </summary>
    private int CurrentEffect = -1;
    private int CurrentPass = -1;
    /// <summary>
    /// Last depth and cull states applied. SetZBuffer and SetCullMode touch the device only when a
    /// draw needs a different one, and OnReset re-reads both from the device.
    /// </summary>
    private ZBuffer currentZBuffer = ZBuffer.Unknown;
    private CullMode currentCullMode = CullMode.Unknown;
    /// <summary>
    /// Scratch matrix for the skybox translation in Render.
    /// </summary>
    MatrixClass tempM1 = MatrixClass.Create();
    MatrixClass tempM2 = MatrixClass.Create();
    /// <summary>
    /// Last blend and alpha-test switches applied by PrepAlpha; both start false.
    /// </summary>
    bool AlphaBlendEnabled;
    bool AlphaTestEnabled;
    
    /// <summary>
    /// Returns the field itself rather than a copy, so callers see and can change the same list
    /// instance.
    /// </summary>
    public List<PlaneClass> ClipPlanes
    {
        get
        {
            return currentClipPlanes;
        }
    }

    private List<int> CameraClipPlaneIndices = new List<int>();

    #endregion

    /// <summary>
    /// Stages of a frame in order. The Begin and End methods step through ShadowMapping,
    /// Initial_LinearDepth, Initial_AlphaTest, Lighting, Alpha and Done.
    /// </summary>
    private enum RenderModes
    {
        ShadowMapping = 0,
        Initial_LinearDepth = 1,
        Initial_AlphaTest = 2,
        Lighting = 3,
        Blend = 4,
        Luminance = 5,
        Blur = 6,
        Alpha = 7,
        Done = 8,
    }

    #endregion

    #region First Level Methods

    /// <summary>
    /// Must run before any other member. It builds the device manager that every load and draw goes
    /// through and sets the viewport to the whole resolution. SubInitialize then loads the shared
    /// effect and the deferred, lighting and splatter resources.
    /// </summary>
    public void Initialize(GraphicsDeviceManager Graphics, Settings Settings, BinaryContentLoaderInterface BinaryContentLoader)
    {
        this.BinaryContentLoader = BinaryContentLoader;
        this.DeviceManager = new EvteLor.Rendering.DeviceManager.DeviceManager(Graphics, Settings.Resolution, Settings.ContentDirectory, BinaryContentLoader);

        ViewPort.X = 0;
        ViewPort.Y = 0;
        ViewPort.Width = Settings.Resolution.Width;
        ViewPort.Height = Settings.Resolution.Height;
        ViewPort.MinDepth = 0.0f;
        ViewPort.MaxDepth = 1.0f;

        // Runs after DeviceManager exists, because every load in SubInitialize goes through it.
        SubInitialize(Settings);
    }

    void SubInitialize(Settings Settings)
    {
        camera = new Camera();
        // The shared effect is loaded first; CommitChanges and every pass write camera and light
        // values into it.
        SharedEffect = this.LoadEffect(StandardShaders.Fight3D_Deferred_WorldUpdate);
        // Deferred layers must come before lighting and splatter setup, because those copy the
        // render-target indices (PositionTexture, NormalTexture and so on) into their
        // extra-texture lists. Called earlier, they would store -1.
        this.InitializeDeferredLayers();
        this.InitializeLighting();
        this.InitializeSplatter();

        // Packs each ColorClass entry as three floats in 0..1, with entry i at 3i, 3i+1 and 3i+2.
        // Entry 2 with R=255, G=128, B=0 gives 1.0, about 0.502 and 0.0 at indices 6, 7 and 8.
        SpecularTable = new float[MaterialClass.SpecularTable.Length * 3];
        for (int i = 0; i < MaterialClass.SpecularTable.Length; i++)
        {
            ColorClass Color = MaterialClass.SpecularTable[i];
            SpecularTable[3 * i + 0] = Color.R / 255f;
            SpecularTable[3 * i + 1] = Color.G / 255f;
            SpecularTable[3 * i + 2] = Color.B / 255f;
        } 
    }

    /// <summary>
    /// Replaces the viewport rectangle and resets the depth range to 0..1.
    /// </summary>
    public void SetViewPort(PointClass Location, SizeClass Size)
    {
        ViewPort.X = Location.X;
        ViewPort.Y = Location.Y;
        ViewPort.Width = Size.Width;
        ViewPort.Height = Size.Height;
        ViewPort.MinDepth = 0.0f;
        ViewPort.MaxDepth = 1.0f;
    }

    #endregion

    #region Common rendering methods
    public void DebugResetTest()
    {
        this.DeviceManager.DebugResetTest();
    }

    public bool DeviceIsLost
    {
        get
        {
            return DeviceManager.DeviceIsLost;
        }
    }

    private FogInfo CurrentFog = new FogInfo();

    /// <summary>
    /// Update adds frame time to TotalSecondsElapsed. PreRender moves that total into
    /// SecondsElapsed, which animated textures advance by during the frame.
    /// </summary>
    private float SecondsElapsed = 0;
    private float TotalSecondsElapsed = 0;

    /// <summary>
    /// Starts a frame and throws unless the previous frame reached EndRender.
    /// </summary>
    public void PreRender()
    {
        if (RenderMode != RenderModes.Done)
        {
            throw new Exception("Render Order Logic Error dugh897");
        }
        // Takes all time accumulated since the last PreRender as this frame's step and zeroes the
        // accumulator; two Update(0.016) calls make SecondsElapsed 0.032.
        SecondsElapsed = TotalSecondsElapsed;
        TotalSecondsElapsed -= SecondsElapsed;
        CommitChanges(false);
    }

    public SizeClass Resolution
    {
        get
        {
            return DeviceManager.Resolution;
        }
    }

    public void CommitChanges()
    {
        this.CommitChanges(false);
    }

    //Stuff for the global effect hooks...

    private bool DepthBlurUpdate = true;
    /// <summary>
    /// DepthBlurUpdate starts true, so the first CommitChanges pushes the default depth-blur
    /// settings; SetDepthBlur raises it again.
    /// </summary>
    private DepthBlur CurrentDepthBlur = new DepthBlur();

    public LightClass GetGlobalLight()
    {
        return GlobalLight;
    }

    /// <summary>
    /// Runs the device manager's disposal check; the overload below also passes name lists of
    /// meshes and textures to keep.
    /// </summary>
    public void Flush()
    {
        DeviceManager.SubManagement_DisposalCheck();
    }

    public void Flush(string[] Keep_Meshes, string[] Keep_StandardTextures, string[] Keep_FurTextures, string[] Keep_CubeTextures)
    {
        DeviceManager.SubManagement_DisposalCheck(Keep_Meshes, Keep_StandardTextures, Keep_FurTextures, Keep_CubeTextures);
    }
    /// <summary>
    /// Pushes per-frame shared state. Camera and global light are sent on every call, and the
    /// viewable-world bounds only after SetViewableWorld. The specular table and half-pixel sizes
    /// go only on the first call, and depth-blur values only after SetDepthBlur. OnReset then
    /// resyncs cached device state before the shared effect commits.
    /// </summary>
    public void CommitChanges(bool Force)
    {
        // Force is passed through to the camera refresh and the camera parameter update.
        SetEffectPool_Camera(this.DeviceManager.EffectManager[SharedEffect], Force);
        SetLight(SharedEffect, GlobalLight);


        if (!ViewableWorldSet)
        {
            this.DeviceManager.EffectManager[SharedEffect].SetValue("ViewableWorldMin", ViewableWorldMin);
            this.DeviceManager.EffectManager[SharedEffect].SetValue("ViewableWorldMax", ViewableWorldMax);
            ViewableWorldSet = true;
        }

        if (!InitialValueSet)
        {
            this.DeviceManager.EffectManager[SharedEffect].SetValue("MtrlSpecularTable", SpecularTable);
            this.DeviceManager.EffectManager[SharedEffect].SetValue("HalfPixelSizeX", HalfPixelSizeX);
            this.DeviceManager.EffectManager[SharedEffect].SetValue("HalfPixelSizeY", HalfPixelSizeY);
            this.DeviceManager.EffectManager[SharedEffect].SetValue("UseGlobalPosition", false);
            InitialValueSet = true;
        }

        if (DepthBlurUpdate)
        {
            DepthBlurUpdate = false;

            // Depth-blur values live on the shadow composite effect, not the shared one. The five
            // blur parameters are sent only when blur is enabled, so with it off the effect keeps
            // its earlier ones.
            this.DeviceManager.EffectManager[ShadowRenderShader.EffectID].SetValue("DepthBlurEnabled", CurrentDepthBlur.Enable);
            if (CurrentDepthBlur.Enable)
            {
                this.DeviceManager.EffectManager[ShadowRenderShader.EffectID].SetValue("DepthBlur_FocusPoint", CurrentDepthBlur.FocusPoint);
                this.DeviceManager.EffectManager[ShadowRenderShader.EffectID].SetValue("DepthBlur_Exponential", CurrentDepthBlur.Exponential);
                this.DeviceManager.EffectManager[ShadowRenderShader.EffectID].SetValue("DepthBlur_Start", CurrentDepthBlur.Start);
                this.DeviceManager.EffectManager[ShadowRenderShader.EffectID].SetValue("DepthBlur_End", CurrentDepthBlur.End);
                this.DeviceManager.EffectManager[ShadowRenderShader.EffectID].SetValue("DepthBlur_MaxBlur", CurrentDepthBlur.MaxBlur);
            }

        }

        // The resync must happen before the commit, so that the next draw re-begins its effect and
        // the cull and depth caches match the device.
        OnReset();

        this.DeviceManager.EffectManager[SharedEffect].CommitChanges();
    }


    /// <summary>
    /// Reads cull mode and depth flags back from the device and forgets the active effect and pass.
    /// The next SetEffect then calls Begin and BeginPass again instead of assuming they are active.
    /// </summary>
    private void OnReset()
    {
        currentCullMode = DeviceManager.CullingMode;

        CurrentEffect = -1;
        CurrentPass= -1;
        currentZBuffer = GetZBuffer();
    }

    /// <summary>
    /// Clamps each axis to plus or minus 1000 and marks the bounds dirty for the next
    /// CommitChanges. A min of (-5000, 0, -20) becomes (-1000, 0, -20), and a max of (200, 3000,
    /// 20) becomes (200, 1000, 20). The values are copied into the renderer's own vectors.
    /// </summary>
    public void SetViewableWorld(Vector3Class ViewableWorldMin, Vector3Class ViewableWorldMax)
    {
        float MaxSize = 1000.0f;

        this.ViewableWorldMin.SetValue(Math.Max(ViewableWorldMin.X, -MaxSize), Math.Max(ViewableWorldMin.Y, -MaxSize), Math.Max(ViewableWorldMin.Z, -MaxSize));
        this.ViewableWorldMax.SetValue(Math.Min(ViewableWorldMax.X, MaxSize), Math.Min(ViewableWorldMax.Y, MaxSize), Math.Min(ViewableWorldMax.Z, MaxSize));

        ViewableWorldSet = false;
    }

    /// <summary>
    /// Starts a shadow-map frame. It computes the light matrices around Center, switches to
    /// ShadowMapping mode with the flag set, binds the shadow target and clears it to white with
    /// depth 1. Casters drawn until BeginRender_0_LinearDepth go through ShadowRender.
    /// </summary>
    public void BeginShadowMap(Vector3Class Center)
    {
        PrepShadowRender(Center);

        ShadowMapping = true;
        RenderMode = RenderModes.ShadowMapping;
        SetUpShadowMapClipPlanes();

        LoadShadowMapLayers();
        this.DeviceManager.BeginScene();

        this.DeviceManager.ClearTargetAndZBuffer(this.WhiteColor, 1);
    }

    /// <summary>
    /// Starts the camera pass. Called from Done, it behaves as if an empty shadow pass had run,
    /// with ShadowMapping false; called after BeginShadowMap, it closes that scene first. Any other
    /// stage throws.
    /// </summary>
    public void BeginRender_0_LinearDepth(ColorClass ClearColor)
    {
        DebugRenderCount = 0;

        if (RenderMode == RenderModes.Done)
        {
            ShadowMapping = false;
            RenderMode = RenderModes.ShadowMapping;
            LoadShadowMapLayers();
        }
        else
        {
            // Ends the shadow-map scene, closing the active pass and effect before EndScene so the
            // next pass starts clean.
            ClearCameraClipPlanes();
            EndActiveEffects();
            this.DeviceManager.EndScene();
        }

        if (RenderMode != RenderModes.ShadowMapping)
        {
            throw new Exception("MadRender Logic Exception zef4wd " + RenderMode);
        }

        // The clear colour goes into the background shader's ambient, so the full-screen
        // background draw paints it.
        this.BackgroundRenderShader.MaterialStruct.Ambient.SetValue(ClearColor);
        RenderMode = RenderModes.Initial_LinearDepth;
        SetUpCameraClipPlanes();
        // With a shadow map, this binds the initial, position, second-position and normal targets
        // together; without one, it binds the back buffer.
        LoadInitial_LinearDepthLayers(ShadowMapping);
        this.DeviceManager.BeginScene();

        this.DeviceManager.ClearTargetAndZBuffer(BlackColor, 1);

        // UseGlobalPosition is switched on only around the background draw and reset right after
        // it.
        this.DeviceManager.EffectManager[SharedEffect].SetValue("UseGlobalPosition", true);
        Render(BackgroundRenderShader, FullScreenRenderWorld);
        this.DeviceManager.EffectManager[SharedEffect].SetValue("UseGlobalPosition", false);
    }

    /// <summary>
    /// Legal only straight after BeginRender_0_LinearDepth. It changes the mode, which PrepAlpha,
    /// SetEffect and SetMaterial read.
    /// </summary>
    public void BeginRender_1_AlphaTest()
    {
        if (RenderMode != RenderModes.Initial_LinearDepth)
        {
            throw new Exception("MadRender Logic Exception szdfwe4 " + RenderMode);
        }

        RenderMode = RenderModes.Initial_AlphaTest;
    }

    /// <summary>
    /// Moves from the initial passes to lighting, running the alpha-test step first if it was
    /// skipped. With a shadow map, the multi-target scene ends and the back buffer is bound and
    /// cleared. A full-screen ShadowRenderShader draw then composes the filled targets.
    /// </summary>
    public void BeginRender_2_Lighting()
    {
        if (RenderMode == RenderModes.Initial_LinearDepth)
        {
            BeginRender_1_AlphaTest();
        }

        if (RenderMode != RenderModes.Initial_AlphaTest)
        {
            throw new Exception("MadRender Logic Exception szdfwe4 " + RenderMode);
        }

        ClearCameraClipPlanes();

        if (ShadowMapping)
        {
            EndActiveEffects();
            this.DeviceManager.EndScene();
            LoadLightingLayers(ShadowMapping, false);
            this.DeviceManager.BeginScene();
            this.DeviceManager.ClearTargetAndZBuffer(BlackColor, 1);
        }

        RenderMode = RenderModes.Lighting;

        if (ShadowMapping)
        {
            // Pass 0 of the composite effect; the soft-shadow and linear-texture switches are read
            // from the public fields at this moment.
            ShadowRenderShader.Pass = 0;
            this.DeviceManager.EffectManager[ShadowRenderShader.EffectID].SetValue("SoftShadow", UseSoftShadow);
            this.DeviceManager.EffectManager[ShadowRenderShader.EffectID].SetValue("UseLinearTexture", UseLinearTexture);
            this.DoFinalRender(ShadowRenderShader, FullScreenRenderWorld);

            // After this draw, later uses resend only the extras (the bound target textures);
            // world, base texture and alpha stay as committed.
            ShadowRenderShader.WorldUpdate = false;
            ShadowRenderShader.TextureUpdate = false;
            ShadowRenderShader.ExtrasUpdate = true;
            ShadowRenderShader.AlphaUpdate = false;
        }
    }

    /// <summary>
    /// Reaches Lighting through any skipped steps, then sets Alpha mode. That mode turns on normal
    /// blending in PrepAlpha and depth-texture reads in SetZBuffer.
    /// </summary>
    public void BeginRender_3_AlphaBlend()
    {

        if (RenderMode == RenderModes.Initial_LinearDepth)
        {
            BeginRender_1_AlphaTest();
        }

        if (RenderMode == RenderModes.Initial_AlphaTest)
        {
            BeginRender_2_Lighting();
        }

        if (RenderMode != RenderModes.Lighting)
        {
            throw new Exception("MadRender Logic Exception so9uf09 " + RenderMode);
        }
        RenderMode = RenderModes.Alpha;
    }

    /// <summary>
    /// Closes the frame from any stage after BeginRender_0_LinearDepth by stepping through the
    /// missing stages, so calling it straight after the linear-depth pass still runs the lighting
    /// composite. It then ends the active effect and the scene and returns to Done.
    /// </summary>
    public void EndRender()
    {

        if (RenderMode == RenderModes.Initial_LinearDepth)
        {
            BeginRender_1_AlphaTest();
        }

        if (RenderMode == RenderModes.Initial_AlphaTest)
        {
            BeginRender_2_Lighting();
        }

        if (RenderMode == RenderModes.Lighting)
        {
            BeginRender_3_AlphaBlend();
        }

        if (RenderMode != RenderModes.Alpha)
        {
            throw new Exception("MadRender Logic Exception so9uf09 " + RenderMode);
        }

        EndActiveEffects();

        this.DeviceManager.EndScene();
        RenderMode = RenderModes.Done;
    }

    /// <summary>
    /// Ends the pass before the effect, matching Begin and BeginPass order, and resets both to -1.
    /// </summary>
    private void EndActiveEffects()
    {
        if (CurrentPass >= 0)
        {
            this.DeviceManager.EffectManager[CurrentEffect].EndPass(CurrentPass);
            CurrentPass = -1;
        }
        if (CurrentEffect >= 0)
        {
            this.DeviceManager.EffectManager[CurrentEffect].End();
            CurrentEffect = -1;
        }
    }
    #endregion

    #region Core Functions

    /// <summary>
    /// Reads mesh data from its content file without handing it to the device; the mesh manager
    /// lock covers both the name lookup and the read.
    /// </summary>
    public MeshData GetMeshData(string MeshName)
    {
        BinaryReader Reader;
        lock (this.DeviceManager.MeshManager)
        {
            // MeshName is a by-value parameter, so any change GetFileName makes through ref stays
            // inside this method.
            Reader = BinaryContentLoader.LoadContent(this.DeviceManager.MeshManager.GetFileName(ref MeshName));
            MeshData MeshData = new MeshData(Reader, false);
            Reader.Close();
            return MeshData;
        }
    }

    public EvteLor.Definitions.MadCamera.CameraInterface Camera
    {
        get
        {
            return camera;
        }
    }

    public void ClearTarget(ColorClass ClearColor)
    {
        this.DeviceManager.ClearTarget(ClearColor);
    }

    public void ClearZBuffer()
    {
        this.DeviceManager.ClearZBuffer(1);
    }

    /// <summary>
    /// Applies the ShaderInfo's depth mode only if it differs from the cached one. It then decides,
    /// per draw, whether the shader should read the deferred position textures.
    /// </summary>
    private void SetZBuffer(ShaderInfo Info)
    {
        if (Info.ZBuffer != currentZBuffer)
        {
            switch (Info.ZBuffer)
            {
                case ZBuffer.ReadWrite:
                    this.DeviceManager.ZBufferReadEnable = true;
                    this.DeviceManager.ZBufferWriteEnable = true;
                    break;
                case ZBuffer.ReadOnly:
                    this.DeviceManager.ZBufferReadEnable = true;
                    this.DeviceManager.ZBufferWriteEnable = false;
                    break;
                case ZBuffer.None:
                    this.DeviceManager.ZBufferReadEnable = false;
                    this.DeviceManager.ZBufferWriteEnable = false;
                    break;
                case ZBuffer.WriteOnly:
                    this.DeviceManager.ZBufferReadEnable = false;
                    this.DeviceManager.ZBufferWriteEnable = true;
                    break;
            }

            currentZBuffer = Info.ZBuffer;
        }

        // Depth textures are used only in the Alpha stage of a shadow-mapped frame, and only by
        // shaders that read depth. For example, a ReadOnly shader in Alpha mode gets true and a
        // WriteOnly one gets false.
        bool UseDepthTexture = ShadowMapping
            && Info.ZBuffer != ZBuffer.None
            && Info.ZBuffer != ZBuffer.WriteOnly
            && RenderMode == RenderModes.Alpha;

        // Written to the shared effect on every draw, so a draw that doesn't need it clears a flag
        // left by the previous draw.
        this.DeviceManager.EffectManager[SharedEffect].SetValue("UseDepthTexture", UseDepthTexture);

        if (UseDepthTexture)
        {
            this.DeviceManager.EffectManager[Info.EffectID].SetValue("PositionTexture", this.DeviceManager.TextureManager[PositionTexture].Texture);
            this.DeviceManager.EffectManager[Info.EffectID].SetValue("PositionTexture2", this.DeviceManager.TextureManager[PositionTexture2].Texture);
        }
    }

    /// <summary>
    /// Maps the device's read and write flags back to a ZBuffer value; the four checks cover every
    /// combination of the two flags.
    /// </summary>
    private ZBuffer GetZBuffer()
    {
        if (this.DeviceManager.ZBufferReadEnable == true && this.DeviceManager.ZBufferWriteEnable == true)
        {
            return ZBuffer.ReadWrite;
        }

        if (this.DeviceManager.ZBufferReadEnable == true && this.DeviceManager.ZBufferWriteEnable != true)
        {
            return ZBuffer.ReadOnly;
        }

        if (this.DeviceManager.ZBufferReadEnable != true && this.DeviceManager.ZBufferWriteEnable != true)
        {
            return ZBuffer.None;
        }

        if (this.DeviceManager.ZBufferReadEnable != true && this.DeviceManager.ZBufferWriteEnable == true)
        {
            return ZBuffer.WriteOnly;
        }

        throw new Exception("poo on you");
    }

    /// <summary>
    /// Chooses the cull mode for a draw. A reflected camera mirrors the scene, which reverses
    /// triangle winding, so clockwise and counter-clockwise culling are swapped while None stays as
    /// it is. The device is touched only on change.
    /// </summary>
    private void SetCullMode(ShaderInfo Info)
    {
        CullMode ActiveCullMode = Info.CullMode;
        if (camera.Reflected)
        {
            switch (Info.CullMode)
            {
                case CullMode.CullClockwiseFace:
                    ActiveCullMode = CullMode.CullCounterClockwiseFace;
                    break;
                case CullMode.CullCounterClockwiseFace:
                    ActiveCullMode = CullMode.CullClockwiseFace;
                    break;
            }
        }
        if (ActiveCullMode != currentCullMode)
        {
            DeviceManager.CullingMode = ActiveCullMode;
            currentCullMode = ActiveCullMode;
        }
    }

    /// <summary>
    /// Any ShaderInfo with a fur texture index other than -1 throws NotSupportedException here;
    /// StandardRenderGroup calls this for its first item.
    /// </summary>
    private void SetFurHack(ShaderInfo Info)
    {
        //Fur Hack must be done after texture set if it needs it
        if (Info.Fur_Textures != -1)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Accumulates frame time for PreRender to consume.
    /// </summary>
    public void Update(float SecondsElapsed)
    {
        TotalSecondsElapsed += SecondsElapsed;
    }

    /// <summary>
    /// Picks the current and next frame of a frame-array texture from the ShaderInfo's own clock
    /// and sends both, plus a blend weight. FrameRate is used as seconds per frame. Example:
    /// Duration 2, CurentTime 5.6 and FrameRate 0.25 wrap to 1.6, giving frame 6 (with at least
    /// seven frames) and MergeValue 0.4.
    /// </summary>
    private void SetAnimatedTexture(ShaderInfo Info, float secondsElapsed)
    {
        if (Info.Animated_Textures != -1)
        {
            MadFurTexture Texture = (MadFurTexture)DeviceManager.TextureManager[Info.Animated_Textures];
            // An empty frame array leaves the effect untouched and doesn't advance the clock.
            if (Texture.Textures.Length < 1)
            {
                return;
            }
            // Wraps the clock into the range from 0 up to Duration by subtracting whole multiples
            // in one step rather than in a loop.
            if (Info.CurentTime >= Info.Duration)
            {
                int MultiplesToSubtract = (int)(Info.CurentTime / Info.Duration);
                Info.CurentTime -= MultiplesToSubtract * Info.Duration;
            }

            // The frame is clamped to the valid range, so a Duration longer than frame count times
            // FrameRate holds on the last frame.
            int Frame = Math.Max(0, Math.Min(Texture.Textures.Length - 1, (int)Math.Floor(Info.CurentTime / Info.FrameRate)));

            float MergeValue = (Info.CurentTime - Frame * Info.FrameRate) / Info.FrameRate;

            
            try
            {
                DeviceManager.EffectManager[Info.EffectID].SetValue("BaseTexture", Texture.Textures[Frame]);
            }
            catch
            {
                throw new Exception(string.Format("animated texture error, tell dana {0}, {1}, {2}, {3}", Info.FrameRate, Info.Duration, Frame, Texture.Textures.Length ));
            }

            // The last frame blends into frame 0, so the animation loops without a jump.
            if (Frame == Texture.Textures.Length - 1)
            {
                DeviceManager.EffectManager[Info.EffectID].SetValue("MergeTexture", Texture.Textures[0]);
            }
            else
            {
                DeviceManager.EffectManager[Info.EffectID].SetValue("MergeTexture", Texture.Textures[Frame + 1]);
            }

            DeviceManager.EffectManager[Info.EffectID].SetValue("MergeValue", MergeValue);
            // Time advances after the values are sent, so the new time shows on the next draw of
            // this ShaderInfo; each draw of it within a frame advances it again.
            Info.CurentTime += secondsElapsed;
        }
    }

    /// <summary>
    /// Begins the effect and pass a draw needs, ending whatever was active first. For the listed
    /// lighting, particle and water shaders, the pass comes from the stage, not the ShaderInfo. It
    /// is 0 without a shadow map or in the initial stages and 1 in Alpha; any other stage throws.
    /// </summary>
    private void SetEffect(ShaderInfo Info)
    {
        int Pass = Info.Pass;

        switch (Info.Effect)
        {
            case StandardShaders.Fight3D_Lighting:
            case StandardShaders.Particle_Snow:
            case StandardShaders.Particle_Spark:
            case StandardShaders.Particle_Water:
            case StandardShaders.Water:
            case StandardShaders.Water_Multi:
                if (ShadowMapping == false)
                {
                    Pass = 0;
                }
                else if (RenderMode == RenderModes.Initial_LinearDepth)
                {
                    Pass = 0;
                }
                else if (RenderMode == RenderModes.Initial_AlphaTest)
                {
                    Pass = 0;
                }
                else if (RenderMode == RenderModes.Alpha)
                {
                    Pass = 1;
                }
                else
                {
                    throw new Exception("Mad Renderer Logic error zosd9u98");
                }
                break;
        }

        // Switching effects must end the old pass and effect before the new Begin; the cached IDs
        // are then updated to match.
        if (CurrentEffect != Info.EffectID)
        {
            if (CurrentEffect >= 0)
            {
                DeviceManager.EffectManager[CurrentEffect].EndPass(CurrentPass);
                DeviceManager.EffectManager[CurrentEffect].End();
            }

            DeviceManager.EffectManager[Info.EffectID].Begin();
            DeviceManager.EffectManager[Info.EffectID].BeginPass(Pass);
            CurrentEffect = Info.EffectID;
            CurrentPass = Pass;
        }
        else
        {
            if (CurrentPass != Info.Pass)
            {
                DeviceManager.EffectManager[CurrentEffect].EndPass(CurrentPass);
                DeviceManager.EffectManager[Info.EffectID].BeginPass(Pass);
                CurrentPass = Pass;
            }
        }
    }

    /// <summary>
    /// Copies each bone's matrix into the shared 50-slot array and uploads it with IsBoned true; a
    /// null bone list sends only IsBoned false. EffectID is a separate argument so that
    /// ShadowRender can target the shadow effect instead of the item's own.
    /// </summary>
    private void SetBones(ShaderInfo Info, int EffectID)
    {
        //set bone matrices
        if (Info.Bones != null)
        {
            if (Info.Bones.Length > BoneMatrices.Length)
            {
                throw new Exception("Too many bones : " + Info.Bones.Length);
            }

            for (int i = 0; i < Info.Bones.Length; i++)
            {
                BoneMatrices[i] = Info.Bones[i].BaseMatrix;
            }

            this.DeviceManager.EffectManager[EffectID].SetValue("BoneMatrices", BoneMatrices);
            this.DeviceManager.EffectManager[EffectID].SetValue("IsBoned", true);
        }
        else
        {
            this.DeviceManager.EffectManager[EffectID].SetValue("IsBoned", false);
        }
    }

    /// <summary>
    /// With a TextureID of 0 or more, binds the base texture and sends UseTexture true; a negative
    /// ID sends only UseTexture false.
    /// </summary>
    private void SetBaseTexture(ShaderInfo Info)
    {
        //set base texture
        if (Info.TextureID >= 0)
        {
            this.DeviceManager.EffectManager[Info.EffectID].SetValue("BaseTexture", this.DeviceManager.TextureManager[Info.TextureID].Texture);
            this.DeviceManager.EffectManager[Info.EffectID].SetValue("UseTexture", true);
        }
        else
        {
            this.DeviceManager.EffectManager[Info.EffectID].SetValue("UseTexture", false);  
        }
    }

    /// <summary>
    /// Sends each named extra value, pairing keys and values by index, so each values list must be
    /// at least as long as its keys list. A null keys list skips that kind.
    /// </summary>
    private void SetExtras(ShaderInfo Info)
    {
        if (Info.Extra_Textures_Keys != null)
        {
            for (int i = 0; i < Info.Extra_Textures_Keys.Count; i++)
            {
                this.DeviceManager.EffectManager[Info.EffectID].SetValue(
                    Info.Extra_Textures_Keys[i],
                    this.DeviceManager.TextureManager[Info.Extra_Textures_Values[i]].Texture);
            }
        }

        if (Info.Extra_Ints_Keys != null)
        {
            for (int i = 0; i < Info.Extra_Ints_Keys.Count; i++)
            {
                // Integer extras are sent to the effect as floats.
                this.DeviceManager.EffectManager[Info.EffectID].SetValue(
                    Info.Extra_Ints_Keys[i],
                    (float)Info.Extra_Ints_Values[i]);
            }
        }

        if (Info.Extra_Floats_Keys != null)
        {
            for (int i = 0; i < Info.Extra_Floats_Keys.Count; i++)
            {
                // These three float keys stay on the ShaderInfo but are not sent to the effect
                // here.
                if (Info.Extra_Floats_Keys[i] != "AnimatedFrameRate" &&
                    Info.Extra_Floats_Keys[i] != "MaxFurDistance" &&
                    Info.Extra_Floats_Keys[i] != "MinFurDistance")
                this.DeviceManager.EffectManager[Info.EffectID].SetValue(
                    Info.Extra_Floats_Keys[i],
                    Info.Extra_Floats_Values[i]);
            }
        }

        if (Info.Extra_Matrices_Keys != null)
        {
            for (int i = 0; i < Info.Extra_Matrices_Keys.Count; i++)
            {
                this.DeviceManager.EffectManager[Info.EffectID].SetValue(
                    Info.Extra_Matrices_Keys[i],
                    Info.Extra_Matrices_Values[i].BaseMatrix);
            }
        }

        if (Info.Extra_FloatArrays_Keys != null)
        {
            for (int i = 0; i < Info.Extra_FloatArrays_Keys.Count; i++)
            {
                this.DeviceManager.EffectManager[Info.EffectID].SetValue(
                    Info.Extra_FloatArrays_Keys[i],
                    Info.Extra_FloatArrays_Values[i]);
            }
        }
    }


    /// <summary>
    /// Turns blending and alpha testing on or off for a draw, changing the device only when a
    /// switch flips, and a negative AlphaTest disables both. Blending is on only in the Lighting,
    /// Luminance and Alpha stages: averaging in the first two, normal blending in Alpha. Testing is
    /// on in every stage except Initial_LinearDepth.
    /// </summary>
    private void PrepAlpha(ShaderInfo Info)
    {
        bool InitialAlpha = (RenderMode == RenderModes.Alpha || RenderMode == RenderModes.Lighting || RenderMode == RenderModes.Luminance) && Info.AlphaTest >= 0;
        bool InitialAlphaTest = Info.AlphaTest >= 0 && RenderMode != RenderModes.Initial_LinearDepth;
        if (InitialAlpha != AlphaBlendEnabled)
        {
            AlphaBlendEnabled = InitialAlpha;
            if (AlphaBlendEnabled)
            {
                if (RenderMode == RenderModes.Lighting)
                {
                    DeviceManager.AlphaBlendEnable_AVERAGE();
                }
                else if (RenderMode == RenderModes.Luminance)
                {
                    DeviceManager.AlphaBlendEnable_AVERAGE();
                }
                else
                {
                    DeviceManager.AlphaBlendEnable();
                }
            }
            else
            {
                DeviceManager.AlphaBlendDisable();
            }
        }

        if (InitialAlphaTest != AlphaTestEnabled)
        {
            AlphaTestEnabled = InitialAlphaTest;
            if (!AlphaTestEnabled)
            {
                DeviceManager.AlphaTestDisable();
            }
        }
        // The reference value is resent on every draw because each ShaderInfo has its own
        // threshold: AlphaTest 0.5 gives 127 and 1.0 gives 255.
        if (AlphaTestEnabled)
        {
            this.DeviceManager.AlphaTestEnable((int)(Info.AlphaTest * 255));
        }
    }
    /// <summary>
    /// In the Alpha and initial stages, sends Info.Alpha when blending or testing is on and 1.0
    /// otherwise. In other stages, the effect's Alpha keeps its earlier value.
    /// </summary>
    private void SetAlpha(ShaderInfo Info)
    {
        if (AlphaBlendEnabled || AlphaTestEnabled)
        {
            if (RenderMode == RenderModes.Alpha
                || RenderMode == RenderModes.Initial_LinearDepth
                || RenderMode == RenderModes.Initial_AlphaTest)
            {
                this.DeviceManager.EffectManager[Info.EffectID].SetValue("Alpha", Info.Alpha);
                return;
            }
        }
        if (RenderMode == RenderModes.Alpha
            || RenderMode == RenderModes.Initial_LinearDepth
            || RenderMode == RenderModes.Initial_AlphaTest)
        {
            this.DeviceManager.EffectManager[Info.EffectID].SetValue("Alpha", 1.0f);
        }
    }

    /// <summary>
    /// Full lighting is computed only in the initial stages and only for lit items. Otherwise
    /// diffuse is black and specular zero, so the item contributes ambient only. Splatter
    /// intensity, shadow intensity and ambient are sent every time.
    /// </summary>
    private void SetMaterial(int EffectID, ShaderInfo Info)
    {
        bool UseFullLighting = Info.LightingOn &&
            (RenderMode == RenderModes.Initial_LinearDepth
            || RenderMode == RenderModes.Initial_AlphaTest);

        this.DeviceManager.EffectManager[EffectID].SetValue("UseFullLighting", UseFullLighting);
        if (UseFullLighting)
        {
            this.DeviceManager.EffectManager[EffectID].SetValue("LightPolarize_Min", Info.LightPolarize_Min);
        }
        this.DeviceManager.EffectManager[EffectID].SetValue("SplatterIntensity", Info.SplatterIntensity);
        this.DeviceManager.EffectManager[EffectID].SetValue("ShadowIntensity", Info.ShadowIntensity);
        this.DeviceManager.EffectManager[EffectID].SetValue("MaxSpecularPwr", 100.0f);
        this.DeviceManager.EffectManager[EffectID].SetValue("MtrlAmbient", Info.MaterialStruct.Ambient, 255);
        if (UseFullLighting)
        {
            this.DeviceManager.EffectManager[EffectID].SetValue("MtrlDiffuse", Info.MaterialStruct.Diffuse, 255);
            // The specular index is sent as a float that selects an entry of MtrlSpecularTable;
            // with index 0, a fixed power of 100 is used.
            this.DeviceManager.EffectManager[EffectID].SetValue("MtrlSpecular", (float)Info.MaterialStruct.SpecularIndex);
            if (Info.MaterialStruct.SpecularIndex != 0)
            {
                this.DeviceManager.EffectManager[EffectID].SetValue("MtrlSpecPwr", Info.MaterialStruct.SpecularSharpness);
            }
            else
            {
                this.DeviceManager.EffectManager[EffectID].SetValue("MtrlSpecPwr", 100.0f);
            }
        }
        else
        {
            this.DeviceManager.EffectManager[EffectID].SetValue("MtrlDiffuse", this.BlackColor);
            this.DeviceManager.EffectManager[EffectID].SetValue("MtrlSpecular", (float)0);
            this.DeviceManager.EffectManager[EffectID].SetValue("MtrlSpecPwr", 100.0f);
        }
    }

    /// <summary>
    /// Four planes bounding the shadow box in X and Z, rebuilt by PrepShadowRender for each shadow
    /// frame.
    /// </summary>
    PlaneClass[] ShadowMapClipPlanes = new PlaneClass[] { new PlaneClass(), new PlaneClass(), new PlaneClass(), new PlaneClass() };
    private void SetUpCameraClipPlanes()
    {
    }

    private void SetUpShadowMapClipPlanes()
    {
    }

    /// <summary>
    /// Disables every clip plane whose index is listed in CameraClipPlaneIndices.
    /// </summary>
    private void ClearCameraClipPlanes()
    {
        foreach (int i in CameraClipPlaneIndices)
        {
            DisableClipPlane(i);
        }
    }
    #endregion

    #region propreties

    /// <summary>
    /// Keeps a reference to the given fog settings.
    /// </summary>
    public void SetFog(FogInfo FogInfo)
    {
        CurrentFog = FogInfo;
    }

    /// <summary>
    /// Keeps the given instance and marks it dirty, so the next CommitChanges sends it to the
    /// composite effect.
    /// </summary>
    public void SetDepthBlur(DepthBlur DepthBlur)
    {
        CurrentDepthBlur = DepthBlur;
        DepthBlurUpdate = true;
    }

    /// <summary>
    /// Returns the stored instance, not a copy; edits to it reach the effect only after
    /// SetDepthBlur flags them.
    /// </summary>
    public DepthBlur GetDepthBlur()
    {
        return CurrentDepthBlur;
    }

    #endregion

    #region Device Level Implementations

    /// <summary>
    /// Refreshes the camera's render-side values before SubSetEffectPool_Camera reads them.
    /// </summary>
    private void SetEffectPool_Camera(MadEffect Effect, bool Force)
    {
        Camera.RenderRefresh(Force);
        SubSetEffectPool_Camera(Effect, Force);
    }

    /// <summary>
    /// On the first call, caches the shared effect's camera parameter handles and sets ViewProj2D,
    /// which is set only then. Every call writes the 3D view-projection and its inverse, the near
    /// and far planes, the eye position and GlobalPosition.
    /// </summary>
    private void SubSetEffectPool_Camera(MadEffect Effect, bool Force)
    {
        if (SharedCamEffect_ViewProj3D == null)
        {
            SharedCamEffect_ViewProj3D = Effect.Effect.Parameters["ViewProj3D"];
            SharedCamEffect_ZFarPlane = Effect.Effect.Parameters["ZFarPlane"];
            SharedCamEffect_ZNearPlane = Effect.Effect.Parameters["ZNearPlane"];
            SharedCamEffect_EyePos = Effect.Effect.Parameters["EyePos"];
            SharedCamEffect_GlobalPosition = Effect.Effect.Parameters["GlobalPosition"];
            SharedCamEffect_InvViewProj3D = Effect.Effect.Parameters["InvViewProj3D"];
            
            Effect.Effect.Parameters["ViewProj2D"].SetValue(Camera.ViewProj2D.BaseMatrix);
        }

        SharedCamEffect_ViewProj3D.SetValue(Camera.ViewProjection_Render.BaseMatrix);
        SharedCamEffect_ZFarPlane.SetValue(Camera.ZFarPlane_Render);
        SharedCamEffect_ZNearPlane.SetValue(Camera.ZNearPlane_Render);
        SharedCamEffect_EyePos.SetValue(Camera.Position_Render.BaseVector);
        SharedCamEffect_InvViewProj3D.SetValue(Camera.InvViewProjection_Render.BaseMatrix);

        // GlobalPosition is the point at far-plane distance along the view direction: position (0,
        // 5, 0), direction (0, 0, 1) and far 100 give (0, 5, 100). It uses the render thread's
        // scratch vector, so this must run on that thread.
        float factor = Camera.ZFarPlane_Render;

        GlobalTempValues.RenderThread.TempVector3_1.SetAs_Multiply(Camera.DirectionVector_Render, ref factor);
        GlobalTempValues.RenderThread.TempVector3_1.SetAs_Add(GlobalTempValues.RenderThread.TempVector3_1, Camera.Position_Render);
        SharedCamEffect_GlobalPosition.SetValue(GlobalTempValues.RenderThread.TempVector3_1.BaseVector);
    }


    #region Aquire
    /// <summary>
    /// Collects the distinct names of loaded fur textures, skipping null slots.
    /// </summary>
    public string [] GetLoadedFurTextureNames()
    {
        List<string> pool = new List<string>();
        foreach (MadTexture madtexture in this.DeviceManager.TextureManager.GetLoadedObjects())
        {
            if (madtexture != null && madtexture.TextureType == TextureManager.TextureTypes.Fur)
            {
                string name = madtexture.Name;
                if (!pool.Contains(name))
                {
                    pool.Add(name);
                }
            }
        }
        return pool.ToArray();
    }

    /// <summary>
    /// Unlike the fur variant, the standard and cube name lists keep duplicate names.
    /// </summary>
    public string[] GetLoadedTextureNames()
    {
        List<string> pool = new List<string>();
        foreach (MadTexture madtexture in DeviceManager.TextureManager.GetLoadedObjects())
        {
            if (madtexture != null && madtexture.TextureType == TextureManager.TextureTypes.Standard)
            {
                pool.Add(madtexture.Name);
            }
        }
        return pool.ToArray();
    }

    public string[] GetLoadedCubeTextureNames()
    {
        List<string> pool = new List<string>();
        foreach (MadTexture madtexture in this.DeviceManager.TextureManager.GetLoadedObjects())
        {
            if (madtexture != null && madtexture.TextureType == TextureManager.TextureTypes.Cube)
            {
                pool.Add(madtexture.Name);
            }
        }
        return pool.ToArray();
    }

    /// <summary>
    /// Lists loaded meshes except built-in primitives, matched by the names of MadPrimitives values
    /// 0 through 9; LoadMesh registers primitives under those names.
    /// </summary>
    public string[] GetLoadedMeshNames()
    {
        List<string> pool = new List<string>();
        foreach (MadMesh mesh in DeviceManager.MeshManager.GetLoadedObjects())
        {
            if (mesh != null)
            {
                //hack to get rid of primitives
                bool SkipMe = false;
                for (int i = 0; i < 10; i++)
                {
                    string name = ((MadPrimitives)i).ToString();
                    if (mesh.Name == name)
                    {
                        SkipMe = true;
                        break;
                    }
                }

                if (!SkipMe)
                {
                    pool.Add(mesh.Name);
                }
            }
        }
        return pool.ToArray();
    }
    #endregion

    /// <summary>
    /// Texture-manager indices of the deferred render targets, -1 until InitializeDeferredLayers
    /// creates them.
    /// </summary>
    private int ShadowMapTexture = -1;
    private int InitialTexture = -1;
    private int PositionTexture = -1;
    private int PositionTexture2 = -1;
    private int NormalTexture = -1;

    /// <summary>
    /// World matrix for full-screen draws; InitializeDeferredLayers replaces it with a scale of two
    /// in X and Y.
    /// </summary>
    MatrixClass FullScreenRenderWorld = MatrixClass.Create();

    #endregion

    #region Splatter

    /// <summary>
    /// Projects one splatter onto the scene by drawing a sphere that reads the deferred position
    /// targets. Without a shadow-mapped frame those targets aren't filled, so the call does
    /// nothing.
    /// </summary>
    public void RenderSplatter(Splatter Splatter)
    {
        if (ShadowMapping == false)
        {
            return;
        }

        // Per-splatter values are set on the effect first; DoFinalRender's commit pushes them
        // along with the world matrix.
        this.DeviceManager.EffectManager[SplatterRenderShader.EffectID].SetValue("SplatterPosition", Splatter.Position);
        this.DeviceManager.EffectManager[SplatterRenderShader.EffectID].SetValue("SplatterAlpha", Splatter.Alpha);
        this.DeviceManager.EffectManager[SplatterRenderShader.EffectID].SetValue("SplatterRadius", Splatter.Radius);
        this.DeviceManager.EffectManager[SplatterRenderShader.EffectID].SetValue("TextureRepetition", Splatter.TextureRepetition);
        this.DeviceManager.EffectManager[SplatterRenderShader.EffectID].SetValue("SplatterTexture", this.DeviceManager.TextureManager[Splatter.TextureID].Texture);
        // GetTransform fills SplatterWorld, using a render-thread scratch matrix.
        Splatter.GetTransform(SplatterWorld, GlobalTempValues.RenderThread.TempMatrix_2);

        this.DoFinalRender(SplatterRenderShader, SplatterWorld);
        // All update flags are raised again so that the next splatter resends world, texture,
        // extras and alpha.
        SplatterRenderShader.WorldUpdate = true;
        SplatterRenderShader.TextureUpdate = true;
        SplatterRenderShader.ExtrasUpdate = true;
        SplatterRenderShader.AlphaUpdate = true;
    }

    /// <summary>
    /// Sets up the splatter pass: read-only depth, counter-clockwise culling, no lighting, a sphere
    /// mesh, and the two position targets as extra textures. It runs after
    /// InitializeDeferredLayers, so those indices are valid.
    /// </summary>
    private void InitializeSplatter()
    {
        SplatterRenderShader = new ShaderInfo();
        SplatterRenderShader.CullMode = CullMode.CullCounterClockwiseFace;
        SplatterRenderShader.Effect = StandardShaders.FightSplatter;
        SplatterRenderShader.LightingOn = false;
        SplatterRenderShader.AlphaTest = 0.0f;
        SplatterRenderShader.MaterialStruct.Ambient.SetAs_White();
        SplatterRenderShader.MeshPrimitive = MadPrimitives.Sphere;
        SplatterRenderShader.ZBuffer = ZBuffer.ReadOnly;
        SplatterRenderShader.Initialize(this);

        SplatterRenderShader.Extra_Textures_Keys = new List<string>();
        SplatterRenderShader.Extra_Textures_Values = new List<int>();
        SplatterRenderShader.Extra_Textures_Keys.Add("PositionTexture");
        SplatterRenderShader.Extra_Textures_Values.Add(PositionTexture);

        SplatterRenderShader.Extra_Textures_Keys.Add("PositionTexture2");
        SplatterRenderShader.Extra_Textures_Values.Add(PositionTexture2);
    }

    #endregion

    #region Deferred

    /// <summary>
    /// Typed views of the deferred targets; each casts the texture-manager entry to
    /// MadRenderTarget.
    /// </summary>
    private RenderTarget2D NormalTarget
    {
        get
        {
            return ((MadRenderTarget)this.DeviceManager.TextureManager[NormalTexture]).RenderTarget;
        }
    }

    private RenderTarget2D ShadowMapTarget
    {
        get
        {
            return ((MadRenderTarget)this.DeviceManager.TextureManager[ShadowMapTexture]).RenderTarget;
        }
    }

    private RenderTarget2D DownScaleTarget(int i)
    {
        return ((MadRenderTarget)this.DeviceManager.TextureManager[DownScaleTextures[i]]).RenderTarget;
    }

    private RenderTarget2D PositionTarget
    {
        get
        {
            return ((MadRenderTarget)this.DeviceManager.TextureManager[PositionTexture]).RenderTarget;
        }
    }

    private RenderTarget2D PositionTarget2
    {
        get
        {
            return ((MadRenderTarget)this.DeviceManager.TextureManager[PositionTexture2]).RenderTarget;
        }
    }

    private RenderTarget2D InitialTarget
    {
        get
        {
            return ((MadRenderTarget)this.DeviceManager.TextureManager[InitialTexture]).RenderTarget;
        }
    }

    private void LoadShadowMapLayers()
    {
        this.DeviceManager.Device.SetRenderTarget(this.ShadowMapTarget);
    }

    /// <summary>
    /// test is the ShadowMapping flag. True binds the four deferred targets as simultaneous
    /// outputs; false goes to the back buffer.
    /// </summary>
    private void LoadInitial_LinearDepthLayers(bool test)
    {
        if (test)
        {
            this.DeviceManager.Device.SetRenderTargets(this.InitialTarget, this.PositionTarget, this.PositionTarget2, this.NormalTarget);
        }
        else
        {
            LoadLightingLayers(true, true);
        }
    }

    /// <summary>
    /// Binding null selects the back buffer; with both flags false, the current target stays bound.
    /// </summary>
    private void LoadLightingLayers(bool test, bool force)
    {
        if (force || test)
        {
            this.DeviceManager.Device.SetRenderTarget(null);
        }
    }


    private void LuminancePrep()
    {
        
    }

    /// <summary>
    /// Creates five back-buffer-sized render targets and the background full-screen shader. It also
    /// creates the shadow composite shader, which reads the position, second-position, shadow-map
    /// and initial targets.
    /// </summary>
    private void InitializeDeferredLayers()
    {
        // Half-pixel sizes are negative: at 1280×720 they are -0.000390625 and about -0.000694.
        HalfPixelSizeX = -0.5f / DeviceManager.Resolution.Width;
        HalfPixelSizeY = -0.5f / DeviceManager.Resolution.Height;

        ShadowMapTexture = this.DeviceManager.TextureManager.CreateRenderTarget("_ShadowMapTexture", this.DeviceManager.Device.PresentationParameters.BackBufferWidth, this.DeviceManager.Device.PresentationParameters.BackBufferHeight, 1, MadRenderer.ShadowMapTargetFormat);
        InitialTexture = this.DeviceManager.TextureManager.CreateRenderTarget("_InitialTexture", this.DeviceManager.Device.PresentationParameters.BackBufferWidth, this.DeviceManager.Device.PresentationParameters.BackBufferHeight, 1, MadRenderer.InitialTargetFormat);
        NormalTexture = this.DeviceManager.TextureManager.CreateRenderTarget("_NormalTexture", this.DeviceManager.Device.PresentationParameters.BackBufferWidth, this.DeviceManager.Device.PresentationParameters.BackBufferHeight, 1, MadRenderer.NormalTargetFormat);
        PositionTexture = this.DeviceManager.TextureManager.CreateRenderTarget("_PositionTexture", this.DeviceManager.Device.PresentationParameters.BackBufferWidth, this.DeviceManager.Device.PresentationParameters.BackBufferHeight, 1, MadRenderer.PositionTargetFormat);
        PositionTexture2 = this.DeviceManager.TextureManager.CreateRenderTarget("_PositionTexture2", this.DeviceManager.Device.PresentationParameters.BackBufferWidth, this.DeviceManager.Device.PresentationParameters.BackBufferHeight, 1, MadRenderer.PositionTargetFormat2);
        //the renderer holds its own targets, so that Flush leaves them
        foreach (int Target in new int[] { ShadowMapTexture, InitialTexture, NormalTexture, PositionTexture, PositionTexture2 })
        {
            this.DeviceManager.TextureManager.IncrRef(Target);
        }

        BackgroundRenderShader = new ShaderInfo();
        BackgroundRenderShader.CullMode = CullMode.None;
        BackgroundRenderShader.Effect = StandardShaders.Fight3D_Deferred_Initial_Background;
        BackgroundRenderShader.LightingOn = false;
        BackgroundRenderShader.MaterialStruct.Ambient.SetAs_White();
        BackgroundRenderShader.MeshPrimitive = MadPrimitives.Plane;
        BackgroundRenderShader.ZBuffer = ZBuffer.None;
        BackgroundRenderShader.Initialize(this);


        //initialize shadow
        ShadowRenderShader = new ShaderInfo();
        ShadowRenderShader.CullMode = CullMode.None;
        ShadowRenderShader.Effect = StandardShaders.Deferred_ShadowMapping;
        ShadowRenderShader.LightingOn = false;
        ShadowRenderShader.AlphaTest = 0.0f;
        ShadowRenderShader.MaterialStruct.Ambient.SetAs_White();
        ShadowRenderShader.MeshPrimitive = MadPrimitives.Plane;
        ShadowRenderShader.ZBuffer = ZBuffer.None;
        ShadowRenderShader.Initialize(this);

        ShadowRenderShader.Extra_Textures_Keys = new List<string>();
        ShadowRenderShader.Extra_Textures_Values = new List<int>();
        ShadowRenderShader.Extra_Textures_Keys.Add("PositionTexture");
        ShadowRenderShader.Extra_Textures_Values.Add(PositionTexture);

        ShadowRenderShader.Extra_Textures_Keys.Add("PositionTexture2");
        ShadowRenderShader.Extra_Textures_Values.Add(PositionTexture2);

        ShadowRenderShader.Extra_Textures_Keys.Add("ShadowTexture");
        ShadowRenderShader.Extra_Textures_Values.Add(ShadowMapTexture);

        ShadowRenderShader.Extra_Textures_Keys.Add("InitialTexture");
        ShadowRenderShader.Extra_Textures_Values.Add(InitialTexture);

        //initialize framerender
        FullScreenRenderWorld = MatrixClass.Create();
        // Doubles the unit plane in X and Y for the full-screen passes that draw with this matrix.
        FullScreenRenderWorld.SetAs_Scaling(2.0f, 2.0f, 1.0f);
    }

    /// <summary>
    /// Resizes all five deferred targets to Size. The indices stay the same, so shaders that list
    /// them as extras keep working.
    /// </summary>
    private void DeferredResize(SizeClass Size)
    {
        this.DeviceManager.TextureManager.Resize(ShadowMapTexture, this.DeviceManager.Device, Size.Width, Size.Height);
        this.DeviceManager.TextureManager.Resize(InitialTexture, this.DeviceManager.Device, Size.Width, Size.Height);
        this.DeviceManager.TextureManager.Resize(NormalTexture, this.DeviceManager.Device, Size.Width, Size.Height);
        this.DeviceManager.TextureManager.Resize(PositionTexture, this.DeviceManager.Device, Size.Width, Size.Height);
        this.DeviceManager.TextureManager.Resize(PositionTexture2, this.DeviceManager.Device, Size.Width, Size.Height);
    }

    private void LuminanceResize(SizeClass Size)
    {
    }

    /// <summary>
    /// Draws an internal pass such as the shadow composite, a splatter or a light volume. It
    /// follows StandardRender's state steps but skips material, bones and animated textures, and
    /// sends the base texture only for a valid TextureID. The effect is committed only if something
    /// changed, then the ShaderInfo's mesh is drawn.
    /// </summary>
    private void DoFinalRender(ShaderInfo Info, MatrixClass World)
    {
        this.SetZBuffer(Info);
        this.SetCullMode(Info);
        this.PrepAlpha(Info);
        int EffectID = Info.EffectID;
        this.DeviceManager.WireFrameRendering = Info.RenderWireFrame;
        this.SetEffect(Info);

        bool SetSomething = false;


        if (Info.TextureUpdate == true && Info.TextureID >= 0)
        {
            this.SetBaseTexture(Info);
            SetSomething = true;
        }
        if (Info.ExtrasUpdate == true)
        {
            this.SetExtras(Info);
            SetSomething = true;
        }
        if (Info.AlphaUpdate == true)
        {
            this.SetAlpha(Info);
            SetSomething = true;
        }
        if (Info.WorldUpdate == true)
        {
            // Parameters set after BeginPass reach the shader only through the CommitChanges call
            // below.
            this.DeviceManager.EffectManager[EffectID].SetValue("World", World.BaseMatrix);
            SetSomething = true;
        }

        if (SetSomething == true)
        {
            this.DeviceManager.EffectManager[EffectID].CommitChanges();
        }

        this.DeviceManager.MeshManager[Info.MeshID].Draw();
    }


    #endregion

    #region Test

    int Test_ScreenTriangleMeshID = -1;
    int Test_ScreenPlaneMeshID = -1;
    int Test_ScreenPlane2MeshID = -1;

    int Test_ScreenEffectID = -1;
    int Test_ScreenEffectID2 = -1;



    public void UpdateScreenTriangleTest(int val)
    {
    }

    public void UpdateLuminanceTest()
    {
    }

    #endregion

    #region Shadows

    /// <summary>
    /// Raises every update flag on the three internal shaders so that their next draw resends
    /// everything.
    /// </summary>
    private void ResetGlobalShaders()
    {
        ShadowRenderShader.WorldUpdate = true;
        ShadowRenderShader.TextureUpdate = true;
        ShadowRenderShader.ExtrasUpdate = true;
        ShadowRenderShader.AlphaUpdate = true;

        SubLightingRenderShader.WorldUpdate = true;
        SubLightingRenderShader.TextureUpdate = true;
        SubLightingRenderShader.ExtrasUpdate = true;
        SubLightingRenderShader.AlphaUpdate = true;

        SplatterRenderShader.WorldUpdate = true;
        SplatterRenderShader.TextureUpdate = true;
        SplatterRenderShader.ExtrasUpdate = true;
        SplatterRenderShader.AlphaUpdate = true;
    }

    private MatrixClass LightProj = MatrixClass.Create();
    private MatrixClass LightView = MatrixClass.Create();
    private ShaderInfo ShadowShader = null;
    /// <summary>
    /// Defaults place the light at (0, 100, 0), with half-extents of 20, 30 and 20 around the
    /// shadow centre.
    /// </summary>
    private Vector3Class ShadowLightPosition = Vector3Class.Create(0, 100, 0);
    private Vector3Class ShadowMapDimensions = Vector3Class.Create(20, 30, 20);

    /// <summary>
    /// Copies both vectors; they take effect at the next BeginShadowMap.
    /// </summary>
    public void SetShadowMap(Vector3Class ShadowLightPosition, Vector3Class ShadowMapDimensions)
    {
        this.ShadowLightPosition.SetValue(ShadowLightPosition);
        this.ShadowMapDimensions.SetValue(ShadowMapDimensions);
    }

    /// <summary>
    /// Created lazily on the first shadow frame. This one effect, with read-write depth, draws
    /// every caster.
    /// </summary>
    private void Shadow_Init()
    {
        ShadowShader = new ShaderInfo();
        ShadowShader.Effect = StandardShaders.Fight3D_Deferred_ShadowMapping;
        ShadowShader.MeshPrimitive = MadPrimitives.Plane;
        ShadowShader.ZBuffer = ZBuffer.ReadWrite;
        ShadowShader.Initialize(this);
    }

    /// <summary>
    /// Builds the light's orthographic view-projection around Center and sends it, with MaxDistance
    /// and LightPosition, to the shared effect. It then rebuilds the four clip planes.
    /// </summary>
    private void PrepShadowRender(Vector3Class Center)
    {
        if (ShadowShader == null)
        {
            Shadow_Init();
        }

        // The shadow effect is begun here, once per shadow frame; ShadowRender draws without
        // calling SetEffect.
        SetZBuffer(ShadowShader);
        SetEffect(ShadowShader);

        Vector3Class HalfShadowDim = ShadowMapDimensions;
        Vector3Class ShadowLightPosition = this.ShadowLightPosition;
        
        
        // The dimensions act as half-extents: Left is Center.X minus X and Right is Center.X plus
        // X, and likewise for Near and Far in Z.
        float Left = Center.X - HalfShadowDim.X;
        float Right = Center.X + HalfShadowDim.X;
        float Near = Center.Z - HalfShadowDim.Z;
        float Far = Center.Z + HalfShadowDim.Z;

        // RadiusX is the largest X-plus-Z distance from the light to the box's four corners. With
        // Center (0,0,0), dimensions (20,30,20) and light (0,100,0), each corner is 20+20 = 40
        // away. MaxValue is then 40 + (100 − (0 − 30)) = 170, which becomes the far plane.
        float RadiusX = Math.Abs(ShadowLightPosition.X - Left) + Math.Abs(ShadowLightPosition.Z - Near);
        RadiusX = Math.Max(RadiusX, Math.Abs(ShadowLightPosition.X - Right) + Math.Abs(ShadowLightPosition.Z - Near));
        RadiusX = Math.Max(RadiusX, Math.Abs(ShadowLightPosition.X - Left) + Math.Abs(ShadowLightPosition.Z - Far));
        RadiusX = Math.Max(RadiusX, Math.Abs(ShadowLightPosition.X - Right) + Math.Abs(ShadowLightPosition.Z - Far));

        float MaxXZ = RadiusX;

        float MaxValue = MaxXZ + (ShadowLightPosition.Y - (Center.Y - HalfShadowDim.Y));

        // The width spans plus or minus X and the height plus or minus Z of the dimensions, with
        // near at 0.1 and far at MaxValue.
        this.LightProj.SetAs_OrthographicOffCenter
            (
                -HalfShadowDim.X, 
                HalfShadowDim.X, 
                -HalfShadowDim.Z, 
                HalfShadowDim.Z,
                0.1f,
                MaxValue
            );

        // X is the up vector. When the light sits straight above Center, the view direction runs
        // along Y, and a Y up vector would be parallel to it.
        GlobalTempValues.RenderThread.TempVector3_1.SetValue(1, 0, 0);
        LightView.SetAs_LookAt(ShadowLightPosition, Center, GlobalTempValues.RenderThread.TempVector3_1);

        // View times projection, sent to the shared effect as LightViewProj3D.
        MatrixClass.Multiply(LightView, LightProj, GlobalTempValues.RenderThread.TempMatrix_1);
        this.DeviceManager.EffectManager[SharedEffect].SetValue("LightViewProj3D", GlobalTempValues.RenderThread.TempMatrix_1.BaseMatrix);
        this.DeviceManager.EffectManager[SharedEffect].SetValue("MaxDistance", MaxValue);
        this.DeviceManager.EffectManager[SharedEffect].SetValue("LightPosition", ShadowLightPosition);

        // Planes at Left, Right, Near and Far, each with its normal pointing into the box.
        GlobalTempValues.RenderThread.TempVector3_1.SetValue(Left, 0, 0);
        GlobalTempValues.RenderThread.TempVector3_2.SetValue(1, 0, 0);
        ShadowMapClipPlanes[0].SetFromPointNormal(GlobalTempValues.RenderThread.TempVector3_1, GlobalTempValues.RenderThread.TempVector3_2);

        GlobalTempValues.RenderThread.TempVector3_1.SetValue(Right, 0, 0);
        GlobalTempValues.RenderThread.TempVector3_2.SetValue(-1, 0, 0);
        ShadowMapClipPlanes[1].SetFromPointNormal(GlobalTempValues.RenderThread.TempVector3_1, GlobalTempValues.RenderThread.TempVector3_2);

        GlobalTempValues.RenderThread.TempVector3_1.SetValue(0, 0, Near);
        GlobalTempValues.RenderThread.TempVector3_2.SetValue(0, 0, 1);
        ShadowMapClipPlanes[2].SetFromPointNormal(GlobalTempValues.RenderThread.TempVector3_1, GlobalTempValues.RenderThread.TempVector3_2);

        GlobalTempValues.RenderThread.TempVector3_1.SetValue(0, 0, Far);
        GlobalTempValues.RenderThread.TempVector3_2.SetValue(0, 0, -1);
        ShadowMapClipPlanes[3].SetFromPointNormal(GlobalTempValues.RenderThread.TempVector3_1, GlobalTempValues.RenderThread.TempVector3_2);
    }

    /// <summary>
    /// Draws a caster into the shadow map with the single shadow effect begun in PrepShadowRender,
    /// whatever effect the item normally uses. Only the item's alpha, culling, wireframe, bones and
    /// world are taken. Both the shared and shadow effects commit, because the light matrices live
    /// on the shared one.
    /// </summary>
    private void ShadowRender(ShaderInfo Info, MatrixClass World)
    {
        int EffectID = ShadowShader.EffectID;

        PrepAlpha(Info);
        this.SetCullMode(Info);
        this.DeviceManager.WireFrameRendering = Info.RenderWireFrame;

        SetBones(Info, EffectID);

        //set if boned
        if (Info.Bones != null)
        {
            this.DeviceManager.EffectManager[EffectID].SetValue("Boned", true);
        }
        else
        {
            this.DeviceManager.EffectManager[EffectID].SetValue("Boned", false);  
        }

        //set global matrices....
        this.DeviceManager.EffectManager[EffectID].SetValue("World", World.BaseMatrix);

        this.DeviceManager.EffectManager[SharedEffect].CommitChanges();
        this.DeviceManager.EffectManager[EffectID].CommitChanges();

        this.DeviceManager.MeshManager[Info.MeshID].Draw();
    }

    #endregion

    #region DownSizing

    private int[] DownScaleTextures;
    private int[] DownScaleSizes;
    private Vector2Class SourceDimensions = new Vector2Class();
    private Vector2Class DestDimensions = new Vector2Class();

    #endregion

    #region Lighting

    private void SetLight(ShaderInfo Info, LightClass Light)
    {
        SetLight(Info.EffectID, Light);
    }

    /// <summary>
    /// Writes a light's parameters to an effect. Diffuse/specular and ambient colours go with a
    /// scale of 255 divided by PowerMultiplier, so a larger multiplier passes a smaller scale.
    /// Direction and angle are sent only for directional lights; for other lights the effect keeps
    /// its earlier values.
    /// </summary>
    private void SetLight(int EffectID, LightClass Light)
    {
        this.DeviceManager.EffectManager[EffectID].SetValue("Light_Position", Light.Position);
        this.DeviceManager.EffectManager[EffectID].SetValue("Light_DiffuseSpecular", Light.DiffuseSpecular, 255 / Light.PowerMultiplier);
        this.DeviceManager.EffectManager[EffectID].SetValue("Light_Attenuation", Light.Attenuation);
        this.DeviceManager.EffectManager[EffectID].SetValue("Light_Ambient", Light.Ambient, 255 / Light.PowerMultiplier);
        this.DeviceManager.EffectManager[EffectID].SetValue("Light_AreaCenter", Light.AreaCenter);
        this.DeviceManager.EffectManager[EffectID].SetValue("Light_IsLocal", Light.IsLocal);
        this.DeviceManager.EffectManager[EffectID].SetValue("Light_AreaRadius", Light.AreaRadius);
        this.DeviceManager.EffectManager[EffectID].SetValue("Light_IsDirectional", Light.IsDirectional);
        if (Light.IsDirectional)
        {
            this.DeviceManager.EffectManager[EffectID].SetValue("Light_Direction", Light.Direction);
            this.DeviceManager.EffectManager[EffectID].SetValue("Light_Angle", Light.Angle);
        }
    }


    #region Public Base Methods
    /// <summary>
    /// Set to LightClass.DefaultLight by InitializeLighting; CommitChanges sends it to the shared
    /// effect on every call.
    /// </summary>
    private LightClass GlobalLight;

    /// <summary>
    /// Keeps a reference to the light; it reaches the shared effect at the next CommitChanges.
    /// </summary>
    public void SetGlobalLight(LightClass GlobalLight)
    {
        this.GlobalLight = GlobalLight;
    }
    #endregion

    /// <summary>
    /// Sets the global light on its own shader and draws full screen; afterwards only the extras
    /// are resent on later uses.
    /// </summary>
    private void GlobalLightingRenderPass()
    {
        SetLight(GlobalLightingRenderShader, GlobalLight); 
        this.DoFinalRender(GlobalLightingRenderShader, FullScreenRenderWorld);

        GlobalLightingRenderShader.WorldUpdate = false;
        GlobalLightingRenderShader.TextureUpdate = false;
        GlobalLightingRenderShader.ExtrasUpdate = true;
        GlobalLightingRenderShader.AlphaUpdate = false;
    }

    /// <summary>
    /// Adds one light's contribution by drawing its volume mesh with MeshTransform while reading
    /// the normal and position targets; it acts only in shadow-mapped frames. Culling and depth are
    /// forced on each call to clockwise culling and no depth test. That overrides the
    /// counter-clockwise, read-only settings from initialization.
    /// </summary>
    public void RenderLight(int MeshID, LightClass Light, MatrixClass MeshTransform)
    {
        if (ShadowMapping == false)
        {
            return;
        }

        this.SetLight(SubLightingRenderShader, Light);
        SubLightingRenderShader.CullMode = CullMode.CullClockwiseFace;
        SubLightingRenderShader.ZBuffer = ZBuffer.None;

        SubLightingRenderShader.MeshID = MeshID;
        this.DoFinalRender(SubLightingRenderShader, MeshTransform);

        // World and extras stay flagged because each light has its own transform; texture and
        // alpha keep their committed values.
        SubLightingRenderShader.WorldUpdate = true;
        SubLightingRenderShader.TextureUpdate = false;
        SubLightingRenderShader.ExtrasUpdate = true;
        SubLightingRenderShader.AlphaUpdate = false;
    }

    /// <summary>
    /// Sets the default global light and the light-volume shader: Particle_Quad effect, sphere
    /// mesh, no lighting, with the normal and both position targets as extras.
    /// </summary>
    private void InitializeLighting()
    {
        GlobalLight = LightClass.DefaultLight;

        SubLightingRenderShader = new ShaderInfo();
        SubLightingRenderShader.CullMode = CullMode.CullCounterClockwiseFace;
        SubLightingRenderShader.Effect = StandardShaders.Particle_Quad;
        SubLightingRenderShader.LightingOn = false;
        SubLightingRenderShader.AlphaTest = 0.0f;
        SubLightingRenderShader.MaterialStruct.Ambient.SetAs_White();
        SubLightingRenderShader.MeshPrimitive = MadPrimitives.Sphere;
        SubLightingRenderShader.ZBuffer = ZBuffer.ReadOnly;
        SubLightingRenderShader.Initialize(this);

        SubLightingRenderShader.Extra_Textures_Keys = new List<string>();
        SubLightingRenderShader.Extra_Textures_Values = new List<int>();
        SubLightingRenderShader.Extra_Textures_Keys.Add("NormalTexture");
        SubLightingRenderShader.Extra_Textures_Values.Add(NormalTexture);

        SubLightingRenderShader.Extra_Textures_Keys.Add("PositionTexture");
        SubLightingRenderShader.Extra_Textures_Values.Add(PositionTexture);

        SubLightingRenderShader.Extra_Textures_Keys.Add("PositionTexture2");
        SubLightingRenderShader.Extra_Textures_Values.Add(PositionTexture2);
    }

    #endregion

    #region Render Methods

    /// <summary>
    /// For a skybox, World is overwritten with itself translated to the camera position, so the
    /// caller's matrix carries that offset afterwards; UseGlobalPosition is on only for the draw.
    /// </summary>
    public void Render(ShaderInfo Info, MatrixClass World, bool SkyBox)
    {

        if (SkyBox)
        {
            this.DeviceManager.EffectManager[SharedEffect].SetValue("UseGlobalPosition", true);
            tempM1.SetAs_Translation(Camera.Position_Render);

            World.SetAs_Multiply(World, tempM1);
        }
        SubRender(Info, World);
        if (SkyBox)
        {
            this.DeviceManager.EffectManager[SharedEffect].SetValue("UseGlobalPosition", false);
        }
    }

    public void Render(ShaderInfo Info, MatrixClass World)
    {
        SubRender(Info, World);
    }

    /// <summary>
    /// In the shadow stage draws go to ShadowRender; in every other stage they go to
    /// StandardRender.
    /// </summary>
    public void SubRender(ShaderInfo Info, MatrixClass World)
    {
        DebugRenderCount++;
        if (RenderMode == RenderModes.ShadowMapping)
        {
            ShadowRender(Info, World);
        }
        else
        {
            StandardRender(Info, World);
        }
    }

    /// <summary>
    /// Draws count items that share one mesh and effect, and is not allowed in the shadow stage.
    /// DebugRenderCount grows by the list size, not by count.
    /// </summary>
    public void RenderGroup(List<ShaderInfo> Info, List<MatrixClass> World, int count)
    {
        this.DebugRenderCount += Info.Count;
        if (RenderMode == RenderModes.ShadowMapping)
        {
            throw new Exception("Group Shadow Not Supported");
        }
        else
        {
            StandardRenderGroup(Info, World, count);
        }
    }

    /// <summary>
    /// Counts as a single draw; in the shadow stage it throws.
    /// </summary>
    public void InstancedRender(ShaderInfo Info, List<MatrixClass> World, List<Vector4Class> MaterialSet, int count)
    {
        DebugRenderCount += 1;
        if (RenderMode == RenderModes.ShadowMapping)
        {
            throw new Exception("Instanced Shadow Not Supported");
        }
        else
        {
            StandardInstancedRender(Info, World, MaterialSet, count);
        }
    }

    /// <summary>
    /// Draws one ShaderInfo through the caching steps in order: depth, cull, alpha state, then
    /// effect and pass. It then sends the parameter groups whose update flags are set, commits if
    /// anything changed, and draws the mesh.
    /// </summary>
    private void StandardRender(ShaderInfo Info, MatrixClass World)
    {
        // Skips the item when its alpha-test threshold is greater than its alpha, as with
        // AlphaTest 0.5 and Alpha 0.3; a negative AlphaTest with Alpha 0 still draws.
        if (Info.AlphaTest > Info.Alpha)
        {
            return;
        }

        int EffectID = Info.EffectID;

        SetZBuffer(Info);
        SetCullMode(Info);
        PrepAlpha(Info);

        DeviceManager.WireFrameRendering = Info.RenderWireFrame;
        // Effect and pass begin before any parameters are set; the later CommitChanges pushes them
        // into the active pass.
        SetEffect(Info);

        bool SetSomething = false;


        if (Info.TextureUpdate == true)
        {
            this.SetBaseTexture(Info);
            SetSomething = true;
        }
        if (Info.MaterialUpdate == true)
        {
            SetMaterial(Info.EffectID, Info);
            SetSomething = true;
        }
        if (Info.ExtrasUpdate == true)
        {
            SetExtras(Info);
            SetSomething = true;
        }
        if (Info.AlphaUpdate == true)
        {
            SetAlpha(Info);
            SetSomething = true;
        }
        if (Info.BoneUpdate == true)
        {
            SetBones(Info, EffectID);
            SetSomething = true;
        }
        if (Info.AnimatedTextureUpdate == true)
        {
            SetAnimatedTexture(Info, this.SecondsElapsed);
            SetSomething = true;
        }
        if (Info.WorldUpdate == true)
        {
            DeviceManager.EffectManager[EffectID].SetValue("World", World.BaseMatrix);
            SetSomething = true;
        }

        if (SetSomething == true)
        {
            DeviceManager.EffectManager[EffectID].CommitChanges();
        }

        DeviceManager.MeshManager[Info.MeshID].Draw();
    }

    /// <summary>
    /// Batches items that share a mesh. Depth, cull, alpha state, effect, wireframe, the fur check
    /// and the base texture come from Info[0] only, and the mesh is prepared once. Each of the
    /// first count items then sets its own bones, animated texture, material, extras, alpha and
    /// world, commits both effects and draws. An empty Info list throws at Info[0].
    /// </summary>
    private void StandardRenderGroup(List<ShaderInfo> Info, List<MatrixClass> World, int count)
    {
        //takes in count due to memory problems

        int EffectID = Info[0].EffectID;

        SetZBuffer(Info[0]);
        SetCullMode(Info[0]);
        PrepAlpha(Info[0]);

        SetEffect(Info[0]);

        this.DeviceManager.WireFrameRendering = Info[0].RenderWireFrame;

        SetFurHack(Info[0]);
        SetBaseTexture(Info[0]);

        DeviceManager.MeshManager[Info[0].MeshID].PrepForGroup();

        for (int i = 0; i < count; i++)
        {
            SetBones(Info[i], EffectID);
            SetAnimatedTexture(Info[i], this.SecondsElapsed);
            // Material goes to the first item's effect, which is the one currently begun.
            SetMaterial(Info[0].EffectID, Info[i]);
            SetExtras(Info[i]);
            SetAlpha(Info[i]);

            this.DeviceManager.EffectManager[EffectID].SetValue("World", World[i].BaseMatrix);

            this.DeviceManager.EffectManager[SharedEffect].CommitChanges();
            this.DeviceManager.EffectManager[EffectID].CommitChanges();

            DeviceManager.MeshManager[Info[0].MeshID].RenderGroupItem();
            //VertexOffsets will still be in place hopefully
        }
    }

    /// <summary>
    /// Packs up to 48 world matrices and material vectors per batch and draws each batch with one
    /// call. A count of 100 gives batches of 48, 48 and 4, and 0 draws nothing. Full lighting is
    /// set directly from the stage rather than through SetMaterial.
    /// </summary>
    private void StandardInstancedRender(ShaderInfo Info, List<MatrixClass> World, List<Vector4Class> MaterialSet, int count)
    {
        //takes in count due to memory problems

        //this will only work for Meshes with one set of triangles,
        //so things like water and splashes has to be drawn one by one

        int EffectID = Info.EffectID;

        SetZBuffer(Info);
        SetCullMode(Info);
        PrepAlpha(Info);

        SetEffect(Info);

        this.DeviceManager.WireFrameRendering = Info.RenderWireFrame;
        this.DeviceManager.EffectManager[Info.EffectID].SetValue("UseFullLighting", Info.LightingOn && (RenderMode == RenderModes.Initial_AlphaTest || RenderMode == RenderModes.Initial_LinearDepth));
        SetBaseTexture(Info);
        SetAlpha(Info);
        DeviceManager.MeshManager[Info.MeshID].PrepForGroup();
        
        int Loaded = 0;
        for (int i = 0; i < count; i++)
        {
            this.InstancedMatrices[Loaded] = World[i].BaseMatrix;
            this.InstancedMaterials[Loaded] = MaterialSet[i].BaseVector;
            Loaded++;
            //VertexOffsets will still be in place hopefully
            if(Loaded == MadRenderer.MaxInstancedCount || i == count - 1)
            {
                this.DeviceManager.EffectManager[EffectID].SetValue("World", this.InstancedMatrices);
                this.DeviceManager.EffectManager[EffectID].SetValue("MaterialSet", this.InstancedMaterials);

                this.DeviceManager.EffectManager[SharedEffect].CommitChanges();
                this.DeviceManager.EffectManager[EffectID].CommitChanges();

                DeviceManager.MeshManager[Info.MeshID].RenderInstancedItem(Loaded);
                Loaded = 0;
            }
        }
    }

    #endregion

    #region Management Methods
    /// <summary>
    /// Returns a texture's index by name, creating it from its file if absent, and adds a reference
    /// either way, so each successful load needs a matching FreeTexture. Callers hold the texture
    /// manager lock; this takes the DeviceManager lock inside it.
    /// </summary>
    private int ActualLoadTexture(ref string TextureName, int MipLevels, TextureManager.TextureTypes Type)
    {
        lock (this.DeviceManager)
        {
            int Here = this.DeviceManager.TextureManager.GetIndex(ref TextureName);
            if (Here < 0)
            {
                string FileName = this.DeviceManager.TextureManager.GetFileName(ref TextureName, Type);
                Here = this.DeviceManager.TextureManager.CreateTexture(ref TextureName, ref FileName, Type);
            }

            this.DeviceManager.TextureManager.IncrRef(Here);

            return Here;
        }
    }

    /// <summary>
    /// Finds or builds a primitive mesh registered under the enum's name, using fixed sizes and
    /// segment counts, and adds a reference; unknown enum values throw.
    /// </summary>
    public int LoadMesh(MadPrimitives MeshPrimitive)
    {
        lock (DeviceManager.MeshManager)
        {
            string name = MeshPrimitive.ToString();
            int Here = DeviceManager.MeshManager.GetIndex(ref name);

            if (Here < 0)
            {
                switch (MeshPrimitive)
                {
                    case MadPrimitives.Cube:
                        Here = DeviceManager.MeshManager.CreateBoxMesh(MeshPrimitive.ToString(), 1, 1, 1);
                        break;
                    case MadPrimitives.Cone:
                        Here = DeviceManager.MeshManager.CreateConeMesh(DeviceManager, MeshPrimitive.ToString(), 1, 1, 20, 20);
                        break;
                    case MadPrimitives.Sphere:
                        Here = DeviceManager.MeshManager.CreateSphereMesh(DeviceManager, MeshPrimitive.ToString(), 1, 20, 20);
                        break;
                    case MadPrimitives.Cylinder:
                        Here = DeviceManager.MeshManager.CreateCylinderMesh(MeshPrimitive.ToString(), 1, 1, 20, 20);
                        break;
                    case MadPrimitives.Plane:
                        Here = DeviceManager.MeshManager.CreatePlaneMesh(DeviceManager, MeshPrimitive.ToString(), 1, 1);
                        break;
                    case MadPrimitives.InstancedPlane:
                        // Built for MaxInstancedCount instances, matching
                        // StandardInstancedRender's batch size.
                        Here = DeviceManager.MeshManager.CreateInstancedPlaneMesh(DeviceManager, MeshPrimitive.ToString(), 1, 1, MaxInstancedCount);
                        break;
                    case MadPrimitives.ScreenPlane:
                        Here = DeviceManager.MeshManager.CreateScreenTriangleMesh(DeviceManager, MeshPrimitive.ToString());
                        break;
                    case MadPrimitives.Dorn:
                        Here = DeviceManager.MeshManager.CreateScreenPlaneMesh(DeviceManager, MeshPrimitive.ToString(), 1, 1, 10);
                        break;
                    default:
                        throw new Exception("Undefined Mesh Primitive " + MeshPrimitive.ToString());
                }
            }

            DeviceManager.MeshManager.IncrRef(Here);

            return Here;
        }
    }



    /// <summary>
    /// Always builds a new mesh named Grid without a lookup. The side length is Columns times
    /// UnitSize, so 8 columns of 2.5 give a 20 by 20 grid.
    /// </summary>
    public int CreateGrid(float UnitSize, int Columns)
    {
        lock (DeviceManager.MeshManager)
        {
            int Here = DeviceManager.MeshManager.CreateGridMesh(DeviceManager, "Grid", Columns * UnitSize, Columns * UnitSize, Columns, Columns);
            DeviceManager.MeshManager.IncrRef(Here);
            return Here;
        }
    }

    /// <summary>
    /// Waits while the global load lock is set, sleeping GlobalLoadLockSleepDuration milliseconds
    /// per check, or spinning when that is 0 or less. It then finds or loads the mesh and adds a
    /// reference.
    /// </summary>
    public int LoadMesh(ref string MeshName)
    {
        while (GlobalTempValues.GlobalLoadLock)
        {
            if (GlobalTempValues.GlobalLoadLockSleepDuration > 0)
            {
                Thread.Sleep(GlobalTempValues.GlobalLoadLockSleepDuration);
            }
        }
        lock (DeviceManager.MeshManager)
        {
            // The name is lower-cased and written back to the caller through ref, so lookups
            // ignore case.
            MeshName = MeshName.ToLower();
            int Here = DeviceManager.MeshManager.GetIndex(ref MeshName);

            if (Here < 0)
            {
                string FileName = DeviceManager.MeshManager.GetFileName(ref MeshName);

                bool GenerateTangents = false;

                BinaryReader Reader = BinaryContentLoader.LoadContent(FileName);
                MeshData3D MeshData = new MeshData3D(Reader, GenerateTangents, ref MeshName);
                Reader.Close();

                Here = MeshData.AddMeshToDeviceManager(DeviceManager);
            }

            DeviceManager.MeshManager.IncrRef(Here);

            return Here;
        }
    }

    public void FreeMesh(int MeshID)
    {
        lock (DeviceManager.MeshManager)
        {
            DeviceManager.MeshManager.DecrRef(MeshID);
        }
    }

    /// <summary>
    /// This overload skips the global load wait and passes 0 mip levels.
    /// </summary>
    public int LoadStandardTexture(ref string TextureName)
    {
        lock (this.DeviceManager.TextureManager)
        {
            return ActualLoadTexture(ref TextureName, 0, TextureManager.TextureTypes.Standard);
        }
    }

    public int LoadStandardTexture(string TextureName, int MipLevels)
    {
        return LoadStandardTexture(ref TextureName, MipLevels);
    }

    /// <summary>
    /// Waits on the global load lock in the same way as LoadMesh before loading.
    /// </summary>
    public int LoadStandardTexture(ref string TextureName, int MipLevels)
    {
        while (GlobalTempValues.GlobalLoadLock)
        {
            if (GlobalTempValues.GlobalLoadLockSleepDuration > 0)
            {
                Thread.Sleep(GlobalTempValues.GlobalLoadLockSleepDuration);
            }
        }

        lock (this.DeviceManager.TextureManager)
        {
            return ActualLoadTexture(ref TextureName, MipLevels, TextureManager.TextureTypes.Standard);
        }
    }

    /// <summary>
    /// Cube maps share the texture manager's name lookup and reference counts with the other
    /// texture kinds.
    /// </summary>
    public int LoadCubeMapTexture(ref string MapName)
    {
        while (GlobalTempValues.GlobalLoadLock)
        {
            if (GlobalTempValues.GlobalLoadLockSleepDuration > 0)
            {
                Thread.Sleep(GlobalTempValues.GlobalLoadLockSleepDuration);
            }
        }

        lock (DeviceManager.TextureManager)
        {
            int Here = DeviceManager.TextureManager.GetIndex(ref MapName);
            if (Here < 0)
            {
                string FileName = DeviceManager.TextureManager.GetFileName(ref MapName, TextureManager.TextureTypes.Cube);
                Here = DeviceManager.TextureManager.CreateCubeTexture(ref MapName, ref FileName);
            }

            DeviceManager.TextureManager.IncrRef(Here);

            return Here;
        }
    }

    public int LoadFurTexture(ref string FurName, int Layers)
    {
        return LoadFurTexture(ref FurName, Layers, 0);
    }

    /// <summary>
    /// Only a Layers value of 0 or less is accepted; a positive count throws before any waiting or
    /// locking.
    /// </summary>
    public int LoadFurTexture(ref string FurName, int Layers, int MipLevels)
    {
        if (Layers > 0)
        {
            throw new NotSupportedException();
        }

        while (GlobalTempValues.GlobalLoadLock)
        {
            if (GlobalTempValues.GlobalLoadLockSleepDuration > 0)
            {
                Thread.Sleep(GlobalTempValues.GlobalLoadLockSleepDuration);
            }
        }

        lock (DeviceManager.TextureManager)
        {
            int Here = DeviceManager.TextureManager.GetIndex(ref FurName);
            if (Here < 0)
            {
                Here = DeviceManager.TextureManager.CreateFurTexture(ref FurName, MipLevels, TextureManager.TextureTypes.Fur);
            }

            DeviceManager.TextureManager.IncrRef(Here);

            return Here;
        }
    }

    /// <summary>
    /// Always creates a Color-format target under UniqueName and adds one reference.
    /// </summary>
    public int LoadRenderTargetTexture(ref string UniqueName, int width, int height)
    {
        lock (this.DeviceManager.TextureManager)
        {
            int Here = this.DeviceManager.TextureManager.CreateRenderTarget(UniqueName, width,  height, 1, SurfaceFormat.Color);
            DeviceManager.TextureManager.IncrRef(Here);

            return Here;
        }
    }

    public void FreeTexture(int TextureID)
    {
        lock (DeviceManager.TextureManager)
        {
            DeviceManager.TextureManager.DecrRef(TextureID);
        }
    }

    /// <summary>
    /// The nested FreeTexture calls re-enter the same lock, which .NET monitors allow on the same
    /// thread.
    /// </summary>
    public void FreeTexture(int[] TextureIDs)
    {
        lock (DeviceManager.TextureManager)
        {
            foreach (int TextureID in TextureIDs)
            {
                FreeTexture(TextureID);
            }
        }
    }

    public void FreeRTS(int RTSID)
    {
        lock (DeviceManager.RTSManager)
        {
            DeviceManager.RTSManager.DecrRef(RTSID);
        }
    }

    /// <summary>
    /// Ensures the base effect exists, then adds Count clones named "_CE_" plus the shader name
    /// with reference count 0, so LoadEffect can hand them out without cloning later.
    /// </summary>
    public void PreLoadCustomEffect(StandardShaders Shader, int Count)
    {
        lock (DeviceManager.EffectManager)
        {
            string ShaderName = Shader.ToString();
            int ShaderIndex = DeviceManager.EffectManager.GetIndex(ref ShaderName);

            if (ShaderIndex < 0)
            {
                ShaderIndex = DeviceManager.EffectManager.CreateEffect(Shader);
            }

            string OtherName = "_CE_" + Shader.ToString();

            for (int i = 0; i < Count; i++)
            {
                int EffectIndex = DeviceManager.EffectManager.CloneEffect(Shader, ShaderIndex, OtherName);
                DeviceManager.EffectManager[EffectIndex].RefCount = 0;
            }
        }
    }

    public int LoadEffect(StandardShaders Shader)
    {
        return this.LoadEffect(Shader, false, null);
    }

    /// <summary>
    /// Returns either a shared effect or, when Custom is true, a per-item copy. With shader Water
    /// and ItemName Boat, the copy is named _CE_Water_Boat and reused by that name. Without a name,
    /// an unreferenced _CE_ clone is taken, or a new one is cloned. Only the returned index gets
    /// the added reference.
    /// </summary>
    public int LoadEffect(StandardShaders Shader, bool Custom, string ItemName)
    {
        while (GlobalTempValues.GlobalLoadLock)
        {
            if (GlobalTempValues.GlobalLoadLockSleepDuration > 0)
            {
                Thread.Sleep(GlobalTempValues.GlobalLoadLockSleepDuration);
            }
        }

        lock (DeviceManager.EffectManager)
        {
            string ShaderName = Shader.ToString();
            int ShaderIndex = DeviceManager.EffectManager.GetIndex(ref ShaderName);

            if (ShaderIndex < 0)
            {
                ShaderIndex = DeviceManager.EffectManager.CreateEffect(Shader);
            }

            if (Custom)
            {
                int EffectIndex = -1;
                string OtherName = "_CE_" + Shader.ToString();
                if (!string.IsNullOrEmpty(ItemName))
                {
                    OtherName = OtherName + "_" + ItemName;
                    EffectIndex = DeviceManager.EffectManager.GetIndex(ref OtherName);
                }
                else
                {
                    EffectIndex = DeviceManager.EffectManager.GetNoReferenceIndex(OtherName);
                }
                
                if (EffectIndex < 0)
                {
                    ShaderIndex = DeviceManager.EffectManager.CloneEffect(Shader, ShaderIndex, OtherName);
                }
                else
                {
                    ShaderIndex = EffectIndex;
                }
            }

            DeviceManager.EffectManager.IncrRef(ShaderIndex);

            return ShaderIndex;
        }
    }

    public void FreeEffect(int EffectID)
    {
        lock (DeviceManager.EffectManager)
        {
            DeviceManager.EffectManager.DecrRef(EffectID);
        }
    }
    #endregion

    /// <summary>
    /// Does no setup; Initialize must be called before anything else.
    /// </summary>
    public MadRenderer()
        : base()
    {
    }

    /// <summary>
    /// Sum of loaded textures, meshes and effects, including the renderer's own targets and
    /// shaders.
    /// </summary>
    public int LoadedItemCount
    {
        get
        {
            return this.DeviceManager.TextureManager.Count + this.DeviceManager.MeshManager.Count + this.DeviceManager.EffectManager.Count;
        }
    }

    #region Fur Code
    /// <summary>
    /// Frame count of a frame-array texture; the index must refer to a MadFurTexture, or the cast
    /// throws.
    /// </summary>
    public int GetFrameCount(int FurTextureIndex)
    {
        return ((MadFurTexture)this.DeviceManager.TextureManager[FurTextureIndex]).Textures.Length;
    }

    #endregion
}
}
