using System;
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

        private bool WireFrameOn = false;

        private BinaryContentLoaderInterface BinaryContentLoader;

        #endregion


        #region Access to Sub Management

        public EvteLor.Rendering.DeviceManager.MadEffectManager.EffectManager EffectManager;
        public EvteLor.Rendering.DeviceManager.MadMeshManager.MeshManager MeshManager;
        public EvteLor.Rendering.DeviceManager.MadTextureManager.TextureManager TextureManager;
        public EvteLor.Rendering.DeviceManager.MadRTSManager.RTSManager RTSManager;
        private Mad3DCollection[] SubManagerList;


        #endregion

        #region Device Fields

        private GraphicsDeviceManager graphics;
        private SizeClass resolution;
        private string ContentDirectory;

        #endregion


        #region Constructor and Initialization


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

        public void ClearZBuffer(int Value)
        {
            graphics.GraphicsDevice.Clear(ClearOptions.DepthBuffer, this.tempColor.BaseColor, (float)Value, 0);
        }

        public void ClearTargetAndZBuffer(ColorClass ClearColor, int Value)
        {
            graphics.GraphicsDevice.Clear(ClearOptions.DepthBuffer | ClearOptions.Target, ClearColor.BaseColor, (float)Value, 0);
        }

        private ColorClass tempColor = ColorClass.CreateAs_Black();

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

        public EvteLor.Definitions.MadShaders.CullMode CullingMode
        {
            get
            {
                switch (graphics.GraphicsDevice.RenderState.CullMode)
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
                        graphics.GraphicsDevice.RenderState.CullMode = CullMode.None;
                        break;
                    case EvteLor.Definitions.MadShaders.CullMode.CullCounterClockwiseFace:
                        graphics.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
                        break;
                    case EvteLor.Definitions.MadShaders.CullMode.CullClockwiseFace:
                        graphics.GraphicsDevice.RenderState.CullMode = CullMode.CullClockwiseFace;
                        break;
                    default:
                        throw new Exception("device manager logic error szdoifj09");

                }
            }
        }


        #region Z-Buffers


        public bool ZBufferEnable
        {
            get
            {
                return graphics.GraphicsDevice.RenderState.DepthBufferEnable;
            }
            set
            {
                graphics.GraphicsDevice.RenderState.DepthBufferEnable = value;
            }
        }

        public bool ZBufferReadEnable
        {
            get
            {
                return graphics.GraphicsDevice.RenderState.DepthBufferFunction != CompareFunction.Always;
            }
            set
            {
                if (value) //TRUE
                {
                    graphics.GraphicsDevice.RenderState.DepthBufferFunction = CompareFunction.LessEqual;
                }
                else
                {
                    graphics.GraphicsDevice.RenderState.DepthBufferFunction = CompareFunction.Always;
                }
            }
        }

        public bool ZBufferWriteEnable
        {
            get
            {
                return graphics.GraphicsDevice.RenderState.DepthBufferWriteEnable;
            }
            set
            {
                graphics.GraphicsDevice.RenderState.DepthBufferWriteEnable = value;
            }
        }

        #endregion


        #region Alpha Blending

        public void AlphaBlendEnable()
        {
            AlphaBlendEnable(Blend.SourceAlpha, Blend.InverseSourceAlpha);
        }
        public void AlphaBlendEnable_ONEONE()
        {
            AlphaBlendEnable(Blend.One, Blend.One);
        }
        public void AlphaBlendEnable_AVERAGE()
        {
            AlphaBlendEnable(Blend.SourceAlpha, Blend.InverseSourceAlpha);
        }

        public void AlphaBlendEnable(Blend sourceBlend, Blend destBlend)
        {
            graphics.GraphicsDevice.RenderState.AlphaBlendEnable = true;
            graphics.GraphicsDevice.RenderState.SourceBlend = sourceBlend;
            graphics.GraphicsDevice.RenderState.DestinationBlend = destBlend;
        }

        #endregion

        public void AlphaBlendDisable()
        {
            graphics.GraphicsDevice.RenderState.AlphaBlendEnable = false;
        }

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
                    graphics.GraphicsDevice.RenderState.FillMode = FillMode.WireFrame;
                }
                else
                {
                    graphics.GraphicsDevice.RenderState.FillMode = FillMode.Solid;
                }
            }
        }


        #region Alpha Test


        public void AlphaTestEnable(int reference_alpha)
        {
            AlphaTestEnable(CompareFunction.Greater, reference_alpha);
        }

        public void AlphaTestEnable(CompareFunction compare, int reference_alpha)
        {
            graphics.GraphicsDevice.RenderState.AlphaTestEnable = true;
            graphics.GraphicsDevice.RenderState.AlphaFunction = compare;
            graphics.GraphicsDevice.RenderState.ReferenceAlpha = reference_alpha;
        }

        public void AlphaTestDisable()
        {
            graphics.GraphicsDevice.RenderState.AlphaTestEnable = false;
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


        public int GetFreeClipIndex()
        {
            int i;
            for (i = 0; i < graphics.GraphicsDevice.GraphicsDeviceCapabilities.MaxUserClipPlanes - 1; i++)
            {
                if (!graphics.GraphicsDevice.ClipPlanes[i].IsEnabled)
                {
                    return i;
                }
            }
            return i;
        }

        public void EnableClipPlane(int Index, PlaneClass ClipPlane)
        {
            graphics.GraphicsDevice.ClipPlanes[Index].Plane = ClipPlane.BasePlane;
            graphics.GraphicsDevice.ClipPlanes[Index].IsEnabled = true;
        }
        public void DisableClipPlane(int Index)
        {
            graphics.GraphicsDevice.ClipPlanes[Index].IsEnabled = false;
        }

        #endregion


        #region RenderTarget

        public RenderTarget2D SwapRenderTarget(RenderTarget2D renderTarget2D)
        {
            RenderTarget2D temp = (RenderTarget2D)graphics.GraphicsDevice.GetRenderTarget(0);
            graphics.GraphicsDevice.SetRenderTarget(0, renderTarget2D);
            return temp;
        }

        public DepthStencilBuffer SwapDepthStencilBuffer(DepthStencilBuffer depthStencilBuffer)
        {
            DepthStencilBuffer temp = graphics.GraphicsDevice.DepthStencilBuffer;
            graphics.GraphicsDevice.DepthStencilBuffer = depthStencilBuffer;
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

        private void SubManagement_Initialize(BinaryContentLoaderInterface BinaryContentLoader)
        {
            this.BinaryContentLoader = BinaryContentLoader;
            this.EffectManager = new EvteLor.Rendering.DeviceManager.MadEffectManager.EffectManager(this.ContentDirectory + @"\Effects");
            this.MeshManager = new EvteLor.Rendering.DeviceManager.MadMeshManager.MeshManager(this.ContentDirectory + @"\Meshes");
            this.TextureManager = new EvteLor.Rendering.DeviceManager.MadTextureManager.TextureManager(this.ContentDirectory + @"\Textures");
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
        public void SubManagement_OnDeviceReset()
        {
            for (int i = 0; i < this.SubManagerList.Length; i++)
            {
                SubManagerList[i].OnDeviceReset(graphics.GraphicsDevice, this.BinaryContentLoader);
            }
        }

        public void SubManagement_Dispose()
        {
            for (int i = 0; i < this.SubManagerList.Length; i++)
            {
                SubManagerList[i].Dispose();
            }
        }


        public void SubManagement_DisposalCheck()
        {
            for (int i = 0; i < this.SubManagerList.Length; i++)
            {
                SubManagerList[i].DisposalCheck();
            }
        }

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

        public void InitializeDevice(GraphicsDeviceManager Graphics)
        {
            this.graphics = Graphics;
        }

        #endregion

        #endregion
    }
}
