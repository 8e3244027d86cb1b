/*
 * Plays an intro over the live scene before a level. For half a second a title texture shrinks
 * from six times its size to its normal size; then the camera shakes and an explosion sound
 * starts, and the component finishes once a 3 second display timer has run out and the sound has
 * stopped. Begin(Levels) loads the title texture and resets the timers, End frees that texture,
 * and Dispose frees the shader and sound. Render draws the whole scene in four passes before
 * drawing the title quad.
 */
using System;
using Base3DWrappers;
using GameObjects;
using EvteLor.Definitions;
using EvteLor.Definitions.MadMesh;
using EvteLor.Definitions.MadShaders;
using MadPhysicsDefinitions;
using MadPhysicsDefinitions.Bodies;

namespace GameMainLoop
{
    public class LevelStartScreen_Component:MainLoopComponent
    {
        private const float DisplayTime = 3;

        /// <summary>
        /// Length of the zoom before the shake, and also the divisor that turns the remaining time
        /// into a zoom fraction in Render.
        /// </summary>
        private static float SurvivalTime = .5f;

        public bool finished;

        private float DisplayTimer;
        private ShaderInfo LevelStartScreenShader;
        /// <summary>
        /// Its settings are refilled in every Begin and handed to the camera at the moment the zoom
        /// ends.
        /// </summary>
        private CameraShakeClass CameraShake = new CameraShakeClass();
        private MatrixClass tempM = MatrixClass.Create();
        private MatrixClass RenderMatrix = MatrixClass.Create();
        private MatrixClass SurvivalRenderMatrix = MatrixClass.Create();
        private SoundWrapper InitialSound;
        Levels Level;

        private float SurvivalTimer;

        public override void Init(GameInstance GameInstance)
        {
            base.Init(GameInstance);

            LevelStartScreenShader = new ShaderInfo();
            LevelStartScreenShader.CullMode = CullMode.None;
            LevelStartScreenShader.Effect = StandardShaders.PositionTexture;
            LevelStartScreenShader.LightingOn = false;
            LevelStartScreenShader.MaterialStruct.Ambient.SetAs_White();
            LevelStartScreenShader.MeshPrimitive = MadPrimitives.Quad;
            LevelStartScreenShader.Pass = 0;
            LevelStartScreenShader.AlphaTest = 0;
            LevelStartScreenShader.ZBuffer = ZBuffer.ReadWrite;
            LevelStartScreenShader.Initialize(GameInstance.RenderController);

            InitialSound = new SoundWrapper(GameInstance, new EntityNameStruct("Explosion_Big", (string)null));

            tempM.SetAs_Translation(0, -.03f, 0);
            RenderMatrix.SetAs_Scaling(1,2,1);
            RenderMatrix.SetAs_Multiply(RenderMatrix, tempM);
        }

        public override void Begin()
        {
            // Reuses the level from the last Begin(Levels) call, or the default value of Levels if
            // there was none.
            Begin(Level);
        }

        private bool IsSurvival
        {
            get{return true;}
        }

        public void Begin(Levels Level)
        {
            this.Level = Level;
            finished = false;
            DisplayTimer = DisplayTime;

            CameraShake.Duration = 2.4f;
            CameraShake.Cycle_Vertical = 60;
            CameraShake.Amplitude_Vertical = .01f;
            CameraShake.Cycle_Horizantal = 40;
            CameraShake.Amplitude_Horizantal = .01f;

            String TextureName = "text_Survival_intro";
            SurvivalTimer = SurvivalTime;

            // The texture loaded here is freed by End, not by Dispose.
            LevelStartScreenShader.TextureID = GameInstance.RenderController.LoadStandardTexture(ref TextureName);
        }

        public override void Dispose()
        {
            LevelStartScreenShader.Dispose(GameInstance.RenderController);
            InitialSound.Dispose();
        }

        public override bool Finished
        {
            get{return finished;}
        }

        public override void AnimateController(int ControllerIndex, float SecondsElapsed, Vector2Class AnalogueStick)
        {
        }

        public override void Animate(float SecondsElapsed)
        {
            // The camera animates every frame, including during the zoom, so the shake started
            // below can play out.
            GameInstance.Scene.CameraContainer.Animate(SecondsElapsed);

            // During the zoom nothing else advances, and DisplayTimer does not count down. The
            // frame in which the zoom timer reaches zero or below starts the shake and the sound
            // once, so the 3 seconds count from the shake.
            if(SurvivalTimer > 0)
            {
                SurvivalTimer -= SecondsElapsed;
                if(SurvivalTimer <= 0)
                {
                    GameInstance.Scene.CameraContainer.ShakeTest(CameraShake);
                    InitialSound.Play(false, true);
                }

                return;
            }

            // to get here we must have shook all ready!

            if(DisplayTimer < 0 && !InitialSound.IsPlaying)
            {
                // The check comes before the decrement, so finishing is noticed one frame after
                // the timer goes negative, and not before the explosion sound ends.
                finished = true;
            }


            DisplayTimer -= SecondsElapsed;
        }

        public override void Render(float SecondsElapsed)
        {
            GameInstance.RenderController.BeginRender_0_LinearDepth(WhiteColor);
            GameInstance.Scene.Draw_0_Initial_LinearDepth(SecondsElapsed);
            GameInstance.RenderController.BeginRender_1_AlphaTest();
            GameInstance.Scene.Draw_1_AlphaTest();
            GameInstance.RenderController.BeginRender_2_Lighting();
            GameInstance.Scene.Draw_2_Lighting();
            GameInstance.RenderController.BeginRender_3_AlphaBlend();
            GameInstance.Scene.Draw_3_AlphaBlend();

            if (IsSurvival)
            {
                // The remaining fraction runs from 1 down to 0, clamped at 0, and maps to a scale
                // of 1 + 5 × fraction. With 0.25 s left the fraction is 0.5, so the scale is 3.5,
                // and the quad is scaled 7 by 3.5; once the timer is spent it stays at 2 by 1.
                float Percentual = Math.Max(0, SurvivalTimer / SurvivalTime);
                Percentual = 1 + (5 * Percentual);

                tempM.SetAs_Translation(0, 0, 0);
                SurvivalRenderMatrix.SetAs_Scaling(2 * Percentual, 1 * Percentual, 1);
                SurvivalRenderMatrix.SetAs_Multiply(SurvivalRenderMatrix, tempM);

                GameInstance.RenderController.Render(LevelStartScreenShader, SurvivalRenderMatrix);
                
                return;
            }
            

            GameInstance.RenderController.Render(LevelStartScreenShader, RenderMatrix);
        }

        public override void ButtonDown(int ControllerIndex, MadButtons Button)
        {
        }

        public override void End()
        {
            // Setting the ID to -1 after freeing means a second End call does not free the texture
            // again.
            if(LevelStartScreenShader.TextureID >= 0)
            {
                GameInstance.RenderController.FreeTexture(LevelStartScreenShader.TextureID);
                LevelStartScreenShader.TextureID = -1;
            }
        }

        public override void ButtonUp(int ControllerIndex, MadButtons Button)
        {
        }

        public override void OnCollisionBegin(PhysicsBody Body1, PhysicsBody Body2, System.Collections.Generic.List<CollisionInfoClass> Info)
        {
        }

        public override MainLoopStates MainLoopState
        {
            get{return MainLoopStates.LevelStartScreen;}
        }
    }
}
