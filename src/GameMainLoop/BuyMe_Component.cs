/*
 * Shows a timed full-screen slideshow of three textures over a black background, then reports
 * itself finished. Begin builds the shader and loads the textures, Animate advances one timer, and
 * Render picks the texture from that timer. End calls Dispose, which frees what Begin loaded, so
 * the resources exist only between Begin and End rather than from Init.
 */
using System;
using Base3DWrappers;
using GameMainLoop;
using EvteLor.Definitions;
using EvteLor.Definitions.MadMesh;
using EvteLor.Definitions.MadShaders;
using MadPhysicsDefinitions;
using MadPhysicsDefinitions.Bodies;

namespace GameMainLoop
{
    public class BuyMe_Component:MainLoopComponent
    {
        private static readonly String[] BuyMeTextureNames = {"sp_PUMP_UP_001","sp_PUMP_UP_002","sp_PUMP_UP_003"};
        /// <summary>
        /// Each texture stays up for 4.5 seconds, so three names give a 13.5 second screen.
        /// </summary>
        private const float SecondsPerTexture = 4.5f;

        private float Timer;

        private ShaderInfo BuyMeShader;

        private int[] BuyMeTextures;

        public override void Init(GameObjects.GameInstance GameInstance)
        {
            base.Init(GameInstance);
        }

        /// <summary>
        /// Builds an unlit, two-sided textured quad shader and loads one texture per name, in the
        /// same order as the name array; Render indexes this array by elapsed time.
        /// </summary>
        void RealInit()
        {
            BuyMeShader = new ShaderInfo();
            BuyMeShader.CullMode = CullMode.None;
            BuyMeShader.Effect = StandardShaders.PositionTexture;
            BuyMeShader.LightingOn = false;
            BuyMeShader.MaterialStruct.Ambient.SetAs_White();
            BuyMeShader.MeshPrimitive = MadPrimitives.Quad;
            BuyMeShader.Pass = 0;
            BuyMeShader.ZBuffer = ZBuffer.ReadWrite;
            BuyMeShader.AlphaTest = 0f;

            BuyMeShader.Alpha = 1f;

            BuyMeShader.Initialize(GameInstance.RenderController);
            BuyMeTextures = new int[BuyMeTextureNames.Length];

            for (int i = 0; i < BuyMeTextureNames.Length; i++)
            {
                BuyMeTextures[i] = GameInstance.RenderController.LoadStandardTexture(BuyMeTextureNames[i], 1);
            }
        }

        public override void Begin()
        {
            RealInit();

            Timer = 0;
        }

        public override bool Finished
        {
            // Finished once the timer passes 4.5 × 3 = 13.5 seconds; the test is strictly greater,
            // so a timer of exactly 13.5 still counts as running.
            get{return Timer > (SecondsPerTexture*BuyMeTextureNames.Length);}
        }

        public override void Dispose()
        {
            // The shader's texture is cleared before it is disposed; the texture IDs themselves
            // are freed one by one in the loop below.
            BuyMeShader.TextureID = -1;
            BuyMeShader.Dispose(GameInstance.RenderController);

            for (int i = 0; i < BuyMeTextures.Length; i++)
            {
                GameInstance.RenderController.FreeTexture(BuyMeTextures[i]);
            }
        }

        public override void AnimateController(int ControllerIndex, float SecondsElapsed, Vector2Class AnalogueStick)
        {
        }

        public override void Animate(float SecondsElapsed)
        {
            Timer += SecondsElapsed;
        }

        public override void Render(float SecondsElapsed)
        {
            // Index is the timer divided by 4.5, truncated and clamped to the last entry: at 10 s,
            // 10 / 4.5 = 2.2 gives 2; at 13.6 s, 3.02 gives 3, which the clamp turns into 2 for
            // the frame before Finished is seen.
            BuyMeShader.TextureID = BuyMeTextures[ Math.Min( (int)(Timer/SecondsPerTexture), BuyMeTextures.Length-1 ) ];

            GameInstance.RenderController.BeginRender_0_LinearDepth(BlackColor);
            GameInstance.RenderController.BeginRender_3_AlphaBlend();

            GameInstance.RenderController.Render(BuyMeShader, FullScreenTransform);
        }

        public override void ButtonDown(int ControllerIndex, MadButtons Button)
        {
        }

        public override void End()
        {
            // Ending releases the shader and textures, so the next Begin must load them again.
            Dispose();
        }

        public override void ButtonUp(int ControllerIndex, MadButtons Button)
        {
        }

        public override void OnCollisionBegin(PhysicsBody Body1, PhysicsBody Body2, System.Collections.Generic.List<CollisionInfoClass> Info)
        {
        }

        public override MainLoopStates MainLoopState
        {
            get{return MainLoopStates.BuyMe;}
        }
    }
}
