/*
 * Wraps an XNA GraphicsDeviceManager and turns the engine's render-state calls (culling, depth,
 * blending, fill mode, viewport, clears, render targets) into XNA 4.0 state objects on its
 * GraphicsDevice. XNA 4.0 state objects are replaced rather than edited, so each setter builds a
 * new state object and copies over, from the current one, the fields it does not change. Alpha
 * test and user clip planes have no device counterpart and are only recorded in fields. The
 * constructor stores the device manager, creates the effect, mesh, texture and RTS managers over
 * the content directory, then calls their OnDeviceReset with the device. Later loss, reset and
 * dispose calls go out to them in that same order.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Base3DWrappers;
using EvteLor.Rendering.DeviceManager.MadTextureManager;
using EvteLor.Rendering.DeviceManager.MadMeshManager;
using EvteLor.Rendering.DeviceManager.MadRTSManager;
using EvteLor.Rendering.DeviceManager.MadEffectManager;
using EvteLor.Definitions.MadFog;
using System.Collections.Generic;

namespace EvteLor.Rendering.DeviceManager
{
    class DeviceManager 
    {
        #region Private Fields

        /// <summary>
        /// Mirrors the fill mode last set through WireFrameRendering, so its setter can skip
        /// rebuilding the rasterizer state when nothing changes; it starts false, matching the
        /// solid fill of a default RasterizerState.
        /// </summary>
        private bool WireFrameOn = false;

        // XNA 4.0 has no user clip planes nor alpha test on the device: they are kept here, for the shaders to clip by
        private const int MaxUserClipPlanes = 6;
        private Plane[] UserClipPlanes = new Plane[MaxUserClipPlanes];
        private bool[] UserClipPlanesEnabled = new bool[MaxUserClipPlanes];
        private bool AlphaTestEnabled = false;
        /// <summary>
        /// Always with reference 0 describes a test that lets every alpha value through, so these
        /// defaults amount to no alpha test.
        /// </summary>
        private CompareFunction AlphaFunction = CompareFunction.Always;
        private int ReferenceAlpha = 0;

        private BinaryContentLoaderInterface BinaryContentLoader;

        #endregion


        #region Access to Sub Management

        /// <summary>
        /// Public sub-managers, each created once in SubManagement_Initialize; callers reach
        /// effects, meshes, textures and RTS objects through them.
        /// </summary>
        public EvteLor.Rendering.DeviceManager.MadEffectManager.EffectManager EffectManager;
        public EvteLor.Rendering.DeviceManager.MadMeshManager.MeshManager MeshManager;
        public EvteLor.Rendering.DeviceManager.MadTextureManager.TextureManager TextureManager;
        public EvteLor.Rendering.DeviceManager.MadRTSManager.RTSManager RTSManager;
        /// <summary>
        /// The four sub-managers in effect, mesh, texture, RTS order; each loop over this array
        /// notifies them of loss, reset, disposal and disposal checks in that order.
        /// </summary>
        private Mad3DCollection[] SubManagerList;


        #endregion

        #region Device Fields

        private GraphicsDeviceManager graphics;
        private SizeClass resolution;
        private string ContentDirectory;

        #endregion


        #region Constructor and Initialization


        /// <summary>
        /// The order matters: graphics must be set before SubManagement_OnDeviceReset reads
        /// graphics.GraphicsDevice, and SubManagement_Initialize must build SubManagerList before
        /// the reset loop walks it. The reset hands each sub-manager graphics.GraphicsDevice as it
        /// stands at this point.
        /// </summary>
        public DeviceManager(GraphicsDeviceManager Graphics,
                   SizeClass Resolution, string ContentDirectory,
                   BinaryContentLoaderInterface BinaryContentLoader)
        {
            this.resolution = Resolution;
            this.ContentDirectory = ContentDirectory;
            this.InitializeDevice(Graphics);
            this.SubManagement_Initialize(BinaryContentLoader);
            this.SubManagement_OnDeviceReset();
        }

        #endregion


        #region Properties

        /// <summary>
        /// Divides the longer back buffer side by the shorter, so the result is at least 1 in
        /// either orientation: 1280x720 and 720x1280 both give about 1.78. Sides below 1 are
        /// clamped to 1, so a zero-sized back buffer gives a finite ratio rather than a division by
        /// zero.
        /// </summary>
        public float AspectRatio
        {
            get
            {
                float w = graphics.GraphicsDevice.PresentationParameters.BackBufferWidth;
                float h = graphics.GraphicsDevice.PresentationParameters.BackBufferHeight;
                if (w < 1.0f) { w = 1.0f; }
                if (h < 1.0f) { h = 1.0f; }

                return Math.Max(w, h) / Math.Min(w, h);
            }
        }

        #endregion

        #region Begin End

        public void BeginScene()
        {
        }
        public void EndScene()
        {
        }

        #endregion


        #region Target and Viewport


        public void ClearTarget(ColorClass ClearColor)
        {
            graphics.GraphicsDevice.Clear(ClearOptions.Target, ClearColor.BaseColor, 1.0f, 0);
        }

        /// <summary>
        /// Clears only depth, to Value cast to float; depth runs from 0 to 1, so as an int only 0
        /// (near) and 1 (far) fall inside that range. Clear requires a colour, but it is ignored
        /// because Target is not in the options.
        /// </summary>
        public void ClearZBuffer(int Value)
        {
            graphics.GraphicsDevice.Clear(ClearOptions.DepthBuffer, this.tempColor.BaseColor, (float)Value, 0);
        }

        /// <summary>
        /// Same depth conversion as ClearZBuffer; stencil is not in the options, so the trailing 0
        /// has no effect.
        /// </summary>
        public void ClearTargetAndZBuffer(ColorClass ClearColor, int Value)
        {
            graphics.GraphicsDevice.Clear(ClearOptions.DepthBuffer | ClearOptions.Target, ClearColor.BaseColor, (float)Value, 0);
        }

        /// <summary>
        /// Colour passed to Clear by ClearZBuffer, where the target is not cleared, so its value
        /// never reaches the screen.
        /// </summary>
        private ColorClass tempColor = ColorClass.CreateAs_Black();

        /// <summary>
        /// Builds a fresh Viewport with the full 0 to 1 depth range; assigning it replaces the
        /// device's previous viewport as a whole.
        /// </summary>
        public void SetViewPort(PointClass Location, SizeClass Size)
        {
            Viewport view_port = new Viewport();
            view_port.X = Location.X;
            view_port.Y = Location.Y;
            view_port.Width = Size.Width;
            view_port.Height = Size.Height;
            view_port.MinDepth = 0.0f;
            view_port.MaxDepth = 1.0f;
            graphics.GraphicsDevice.Viewport = view_port;
        }

        #endregion


        #region Rendering Commands

        /// <summary>
        /// Translates between XNA's CullMode and the engine's own enum. The getter throws on any
        /// value it does not map. The setter builds a new RasterizerState that carries over only
        /// the current FillMode, so changing culling keeps wireframe on or off, while every other
        /// rasterizer field takes the RasterizerState default.
        /// </summary>
        public EvteLor.Definitions.MadShaders.CullMode CullingMode
        {
            get
            {
                switch (graphics.GraphicsDevice.RasterizerState.CullMode)
                {
                    case CullMode.CullClockwiseFace:
                        return EvteLor.Definitions.MadShaders.CullMode.CullClockwiseFace;
                    case CullMode.CullCounterClockwiseFace:
                        return EvteLor.Definitions.MadShaders.CullMode.CullCounterClockwiseFace;
                    case CullMode.None:
                        return EvteLor.Definitions.MadShaders.CullMode.CullNone;
                }
                throw new Exception("device manager scdh7");
            }
            set
            {
                switch (value)
                {
                    case EvteLor.Definitions.MadShaders.CullMode.CullNone:
                        // XNA 4.0 does not allow a state object to be changed once it has been
                        // bound, so each case assigns a new one instead of editing RasterizerState
                        // in place.
                        graphics.GraphicsDevice.RasterizerState = new RasterizerState { CullMode = CullMode.None, FillMode = graphics.GraphicsDevice.RasterizerState.FillMode };
                        break;
                    case EvteLor.Definitions.MadShaders.CullMode.CullCounterClockwiseFace:
                        graphics.GraphicsDevice.RasterizerState = new RasterizerState { CullMode = CullMode.CullCounterClockwiseFace, FillMode = graphics.GraphicsDevice.RasterizerState.FillMode };
                        break;
                    case EvteLor.Definitions.MadShaders.CullMode.CullClockwiseFace:
                        graphics.GraphicsDevice.RasterizerState = new RasterizerState { CullMode = CullMode.CullClockwiseFace, FillMode = graphics.GraphicsDevice.RasterizerState.FillMode };
                        break;
                    default:
                        throw new Exception("device manager logic error szdoifj09");

                }
            }
        }


        #region Z-Buffers


        /// <summary>
        /// Each of the three depth setters rebuilds DepthStencilState from the current enable flag,
        /// compare function and write flag and changes just one of them; stencil and any other
        /// fields take the DepthStencilState defaults.
        /// </summary>
        public bool ZBufferEnable
        {
            get
            {
                return graphics.GraphicsDevice.DepthStencilState.DepthBufferEnable;
            }
            set
            {
                graphics.GraphicsDevice.DepthStencilState = new DepthStencilState { DepthBufferEnable = value, DepthBufferFunction = graphics.GraphicsDevice.DepthStencilState.DepthBufferFunction, DepthBufferWriteEnable = graphics.GraphicsDevice.DepthStencilState.DepthBufferWriteEnable };
            }
        }

        /// <summary>
        /// Depth reading is expressed through the compare function: off means Always, which passes
        /// every fragment without looking at stored depth, and on means LessEqual. The getter
        /// treats any function other than Always as on, so Less or Greater set elsewhere also reads
        /// as true.
        /// </summary>
        public bool ZBufferReadEnable
        {
            get
            {
                return graphics.GraphicsDevice.DepthStencilState.DepthBufferFunction != CompareFunction.Always;
            }
            set
            {
                if (value) //TRUE
                {
                    graphics.GraphicsDevice.DepthStencilState = new DepthStencilState { DepthBufferEnable = graphics.GraphicsDevice.DepthStencilState.DepthBufferEnable, DepthBufferFunction = CompareFunction.LessEqual, DepthBufferWriteEnable = graphics.GraphicsDevice.DepthStencilState.DepthBufferWriteEnable };
                }
                else
                {
                    graphics.GraphicsDevice.DepthStencilState = new DepthStencilState { DepthBufferEnable = graphics.GraphicsDevice.DepthStencilState.DepthBufferEnable, DepthBufferFunction = CompareFunction.Always, DepthBufferWriteEnable = graphics.GraphicsDevice.DepthStencilState.DepthBufferWriteEnable };
                }
            }
        }

        public bool ZBufferWriteEnable
        {
            get
            {
                return graphics.GraphicsDevice.DepthStencilState.DepthBufferWriteEnable;
            }
            set
            {
                graphics.GraphicsDevice.DepthStencilState = new DepthStencilState { DepthBufferEnable = graphics.GraphicsDevice.DepthStencilState.DepthBufferEnable, DepthBufferFunction = graphics.GraphicsDevice.DepthStencilState.DepthBufferFunction, DepthBufferWriteEnable = value };
            }
        }

        #endregion


        #region Alpha Blending

        /// <summary>
        /// Standard transparency, result = src * srcAlpha + dest * (1 - srcAlpha); with srcAlpha
        /// 0.25, a quarter of the fragment's colour is added to three quarters of what is already
        /// there.
        /// </summary>
        public void AlphaBlendEnable()
        {
            AlphaBlendEnable(Blend.SourceAlpha, Blend.InverseSourceAlpha);
        }
        /// <summary>
        /// Additive: source and destination are summed at full weight, so overlapping draws only
        /// get brighter.
        /// </summary>
        public void AlphaBlendEnable_ONEONE()
        {
            AlphaBlendEnable(Blend.One, Blend.One);
        }
        /// <summary>
        /// Uses the same factors as AlphaBlendEnable().
        /// </summary>
        public void AlphaBlendEnable_AVERAGE()
        {
            AlphaBlendEnable(Blend.SourceAlpha, Blend.InverseSourceAlpha);
        }

        /// <summary>
        /// Applies one pair of factors to both the colour and the alpha channels; the blend
        /// function stays at the BlendState default of addition.
        /// </summary>
        public void AlphaBlendEnable(Blend sourceBlend, Blend destBlend)
        {
            graphics.GraphicsDevice.BlendState = new BlendState { ColorSourceBlend = sourceBlend, AlphaSourceBlend = sourceBlend, ColorDestinationBlend = destBlend, AlphaDestinationBlend = destBlend };
        }

        #endregion

        public void AlphaBlendDisable()
        {
            graphics.GraphicsDevice.BlendState = BlendState.Opaque;
        }

        /// <summary>
        /// Swaps only FillMode and keeps the current CullMode, so it composes with CullingMode; the
        /// early return means setting the current value rebuilds nothing.
        /// </summary>
        public bool WireFrameRendering
        {
            get
            { return WireFrameOn; }
            set
            {
                if (value == WireFrameOn)
                {
                    return;
                }
                WireFrameOn = value;
                if (WireFrameOn)
                {
                    graphics.GraphicsDevice.RasterizerState = new RasterizerState { CullMode = graphics.GraphicsDevice.RasterizerState.CullMode, FillMode = FillMode.WireFrame };
                }
                else
                {
                    graphics.GraphicsDevice.RasterizerState = new RasterizerState { CullMode = graphics.GraphicsDevice.RasterizerState.CullMode, FillMode = FillMode.Solid };
                }
            }
        }


        #region Alpha Test


        /// <summary>
        /// Defaults the comparison to Greater: with reference_alpha 128, alpha above 128 passes and
        /// 128 itself does not.
        /// </summary>
        public void AlphaTestEnable(int reference_alpha)
        {
            AlphaTestEnable(CompareFunction.Greater, reference_alpha);
        }

        /// <summary>
        /// Nothing is sent to the device; the three values only wait in fields.
        /// </summary>
        public void AlphaTestEnable(CompareFunction compare, int reference_alpha)
        {
            this.AlphaTestEnabled = true; // XNA 4.0 has no alpha test on the device: kept here for the shaders to discard by
            this.AlphaFunction = compare;
            this.ReferenceAlpha = reference_alpha;
        }

        public void AlphaTestDisable()
        {
            this.AlphaTestEnabled = false; // XNA 4.0 has no alpha test on the device: kept here for the shaders to discard by
        }

        #endregion

        #endregion


        #region Resolution


        public SizeClass Resolution
        {
            get { return resolution; }
        }

        #endregion


        #region Clip Planes


        /// <summary>
        /// Returns the lowest index from 0 to 4 whose plane is disabled. The loop stops one short
        /// of MaxUserClipPlanes, so when 0 to 4 are all enabled it returns 5 without checking
        /// whether plane 5 is enabled.
        /// </summary>
        public int GetFreeClipIndex()
        {
            int i;
            for (i = 0; i < MaxUserClipPlanes - 1; i++)
            {
                if (!UserClipPlanesEnabled[i]) // XNA 4.0 has no user clip planes: kept here for the shaders to clip by
                {
                    return i;
                }
            }
            return i;
        }

        /// <summary>
        /// Index must be 0 to 5, or the array access throws IndexOutOfRangeException; enabling an
        /// index already in use overwrites its plane.
        /// </summary>
        public void EnableClipPlane(int Index, PlaneClass ClipPlane)
        {
            UserClipPlanes[Index] = ClipPlane.BasePlane; // XNA 4.0 has no user clip planes: kept here for the shaders to clip by
            UserClipPlanesEnabled[Index] = true;
        }
        /// <summary>
        /// Only the flag is cleared and the plane stays in UserClipPlanes; EnableClipPlane
        /// overwrites it when the index is reused.
        /// </summary>
        public void DisableClipPlane(int Index)
        {
            UserClipPlanesEnabled[Index] = false; // XNA 4.0 has no user clip planes: kept here for the shaders to clip by
        }

        #endregion


        #region RenderTarget

        /// <summary>
        /// Binds renderTarget2D as the single render target and returns what was bound at slot 0,
        /// or null when drawing went to the back buffer. Passing the returned value back restores
        /// that target, with null meaning the back buffer. Only slot 0 is captured, so targets
        /// bound at other slots are not restored.
        /// </summary>
        public RenderTarget2D SwapRenderTarget(RenderTarget2D renderTarget2D)
        {
            RenderTargetBinding[] bound = graphics.GraphicsDevice.GetRenderTargets();
            RenderTarget2D temp = bound.Length > 0 ? (RenderTarget2D)bound[0].RenderTarget : null;
            graphics.GraphicsDevice.SetRenderTarget(renderTarget2D);
            return temp;
        }

        /// <summary>
        /// Returns the previous preferred depth format, so a caller can restore it by calling again
        /// with it. ApplyChanges makes the device manager apply the new preference to the back
        /// buffer straight away.
        /// </summary>
        public DepthFormat SwapDepthStencilBuffer(DepthFormat depthStencilBuffer)
        {
            // XNA 4.0 has no DepthStencilBuffer: the back buffer's depth buffer is set by its format, each render target carries its own
            DepthFormat temp = graphics.PreferredDepthStencilFormat;
            graphics.PreferredDepthStencilFormat = depthStencilBuffer;
            graphics.ApplyChanges();
            return temp;
        }

        #endregion


        #region FOG

        public void SetFog(FogInfo FogInfo)
        {
        }

        #endregion


        #region Device Sub System

        internal void DebugResetTest()
        {
            throw new Exception("The method or operation is not implemented.");
        }


        #region Sub Mangement Manuver

        /// <summary>
        /// Effects and Meshes paths are joined with a literal backslash and Textures with
        /// Path.Combine; for a ContentDirectory of Content, all three give Content\Effects-style
        /// paths on Windows. RTSManager takes no directory.
        /// </summary>
        private void SubManagement_Initialize(BinaryContentLoaderInterface BinaryContentLoader)
        {
            this.BinaryContentLoader = BinaryContentLoader;
            this.EffectManager = new EvteLor.Rendering.DeviceManager.MadEffectManager.EffectManager(this.ContentDirectory + @"\Effects");
            this.MeshManager = new EvteLor.Rendering.DeviceManager.MadMeshManager.MeshManager(this.ContentDirectory + @"\Meshes");
            this.TextureManager = new EvteLor.Rendering.DeviceManager.MadTextureManager.TextureManager(Path.Combine(this.ContentDirectory, "Textures"));
            this.RTSManager = new EvteLor.Rendering.DeviceManager.MadRTSManager.RTSManager();
            this.SubManagerList = new Mad3DCollection[] { EffectManager, MeshManager, TextureManager, RTSManager };
        }

        public void SubManagement_DeviceLost()
        {
            for (int i = 0; i < this.SubManagerList.Length; i++)
            {
                SubManagerList[i].OnDeviceLost();
            }
        }
        /// <summary>
        /// Passes the current device and the stored BinaryContentLoader, so each sub-manager can
        /// build its device resources; the constructor calls this right after
        /// SubManagement_Initialize.
        /// </summary>
        public void SubManagement_OnDeviceReset()
        {
            for (int i = 0; i < this.SubManagerList.Length; i++)
            {
                SubManagerList[i].OnDeviceReset(graphics.GraphicsDevice, this.BinaryContentLoader);
            }
        }

        /// <summary>
        /// Disposes every sub-manager; SubManagerList and the public fields still refer to them
        /// afterwards.
        /// </summary>
        public void SubManagement_Dispose()
        {
            for (int i = 0; i < this.SubManagerList.Length; i++)
            {
                SubManagerList[i].Dispose();
            }
        }


        /// <summary>
        /// Runs each sub-manager's own parameterless DisposalCheck, without any keep lists.
        /// </summary>
        public void SubManagement_DisposalCheck()
        {
            for (int i = 0; i < this.SubManagerList.Length; i++)
            {
                SubManagerList[i].DisposalCheck();
            }
        }

        /// <summary>
        /// Unlike the parameterless form, this sweeps only the mesh and texture managers, sparing
        /// the listed names even when they have no references; effects and RTS are not checked.
        /// Each array is copied into a List, so a null array throws ArgumentNullException.
        /// </summary>
        public void SubManagement_DisposalCheck(string[] Keep_Meshes, string[] Keep_StandardTextures, string[] Keep_FurTextures, string[] Keep_CubeTextures)
        {
            MeshManager.DisposalCheck(new List<string>(Keep_Meshes));
            TextureManager.DisposalCheck(new List<string>(Keep_StandardTextures),
                                         new List<string>(Keep_FurTextures),
                                         new List<string>(Keep_CubeTextures));
        }

        #endregion

        #endregion


        #region Device Manangement

        #region Device Management Property

        public GraphicsDeviceManager Graphics
        {
            get
            {
                return this.graphics;
            }
        }

        public GraphicsDevice Device
        {
            get
            {
                return this.graphics.GraphicsDevice;
            }
        }


        public bool DeviceIsLost
        {
            get { return false; }
        }

        #endregion

        #region Initialize

        /// <summary>
        /// Only stores the device manager; nothing on the device is configured here.
        /// </summary>
        public void InitializeDevice(GraphicsDeviceManager Graphics)
        {
            this.graphics = Graphics;
        }

        #endregion

        #endregion
    }
}
