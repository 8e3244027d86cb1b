/*
 * Shows full-screen tip images one at a time on a black background. Begin loads the first tip, and
 * pressing A asks for the next one. That request is met at the start of the next Render, which
 * frees the previous texture and loads the following one, returning to the first after the last. B
 * sets Finished, and End frees the texture currently loaded.
 */
using System.Collections.Generic;
using GameObjects;
using GameObjectCollections;
using MadPhysicsDefinitions.Bodies;
using MadPhysicsDefinitions;
using GameObjectCollections.Menu;
using EvteLor.Definitions.MadShaders;
using EvteLor.Definitions.MadMesh;
using Base3DWrappers;

namespace GameMainLoop
{
    public class Tips_Component : MainLoopComponent
    {
        bool finished;
        /// <summary>
        /// Index into TipsTextureNames of the loaded tip. -1 before the first load lets the first
        /// increment reach 0.
        /// </summary>
        int CurrentTip = -1;
        /// <summary>
        /// Set by ButtonDown and cleared by Render after the texture swap, so the swap happens at
        /// most once per frame.
        /// </summary>
        bool NextTipRequest;
        static readonly string[] TipsTextureNames = new string[]
        {
            "sp_Tip_001",
            "sp_Tip_002",
            "sp_Tip_003",
            "sp_Tip_004",
            "sp_Tip_005",
            "sp_Tip_006",
        };
        EvteLor.Definitions.MadShaders.ShaderInfo TipsShader;
        
        public override void Init(GameInstance GameInstance)
        {
            base.Init(GameInstance);

            TipsShader = new ShaderInfo();
            TipsShader.CullMode = CullMode.None;
            TipsShader.Effect = StandardShaders.Transparancy1AlphaNoRenderNoLightningTextureNoMesh;
            TipsShader.LightingOn = false;
            TipsShader.MaterialStruct.Ambient.SetAs_White();
            TipsShader.MeshPrimitive = MadPrimitives.Sprite;
            TipsShader.Pass = EvteLor.Rendering.MadRenderer.QuadRenderPass_NoAlpha0;
            TipsShader.ZBuffer = ZBuffer.LessEqual;
            TipsShader.AlphaTest = 0.0f;
            TipsShader.Alpha = 1.0f;
            TipsShader.Initialize(GameInstance.RenderController);
        }

        /// <summary>
        /// To avoid RBs upsetting the current scene!
        /// </summary>
        void InitNextTexture()
        {
            // A negative ID means no texture is loaded; End sets -1 so the next Begin frees
            // nothing.
            if (TipsShader.TextureID >= 0)
            {
                GameInstance.RenderController.FreeTexture(TipsShader.TextureID);
            }
            // Wraps around: after index 5 the next index is (5 + 1) % 6 = 0.
            CurrentTip = (CurrentTip + 1) % TipsTextureNames.Length;
            TipsShader.TextureID = GameInstance.RenderController.LoadStandardTexture(TipsTextureNames[CurrentTip], 1);
        }

        public override void End()
        {
            GameInstance.RenderController.FreeTexture(TipsShader.TextureID);
            TipsShader.TextureID = -1;
        }

        public override void Begin()
        {
            // Each visit starts again from the first tip.
            CurrentTip = -1;
            InitNextTexture();
            finished = false;
        }

        public override bool Finished
        {
            get
            {
                return finished;
            }
        }

        public override void Dispose()
        {
            TipsShader.Dispose(GameInstance.RenderController);
        }
        
        public override void AnimateController(int ControllerIndex, float SecondsElapsed, Vector2Class AnalogueStick)
        {
            // Nothing to do here.
        }

        public override void Animate(float SecondsElapsed)
        {
            // Nothing to do here.
        }

        public override void Render(float SecondsElapsed)
        {
            // Texture swaps happen here rather than in ButtonDown, so they run at a fixed point in
            // the frame.
            if (NextTipRequest)
            {
                InitNextTexture();
                NextTipRequest = false;
            }

            GameInstance.RenderController.BeginRender_0_LinearDepth(MainLoopComponent.BlackColor);
            GameInstance.RenderController.BeginRender_3_AlphaBlend();

            GameInstance.RenderController.Render(TipsShader, MainLoopComponent.FullScreenTransform);
        }

        public override void ButtonDown(int ControllerIndex, MadButtons Button)
        {
            switch (Button)
            {
                case MadButtons.B:
                    finished = true;
                    break;
                case MadButtons.A:
                    // Show the next tip
                    NextTipRequest = true;
                    break;
            }
        }
        
        public override void ButtonUp(int ControllerIndex, MadButtons Button)
        {
        }
        
        public override void OnCollisionBegin(PhysicsBody Body1, PhysicsBody Body2, List<CollisionInfoClass> Info)
        {
            return;
        }

        public override MainLoopStates MainLoopState
        {
            get
            {
                return MainLoopStates.Tips;
            }
        }
    }
}
