/*
 * Runs a vibration toy screen drawn over the live scene. A, X and Y on any controller each swap
 * the overlay image, play a laugh sound and send a rumble setting to the pressing controller, and
 * B ends the screen. Init builds the sounds and rumble settings once. The shader and three
 * textures are created in Begin and released in End, so Render and button presses need Begin
 * first. Background music plays from Begin until End.
 */
using System.Collections.Generic;
using EvteLor.Definitions.MadShaders;
using GameObjects;
using Base3DWrappers;
using MadPhysicsDefinitions.Bodies;
using MadPhysicsDefinitions;

namespace GameMainLoop
{
    public class SilentMassage_Component : MainLoopComponent
    {
        /// <summary>
        /// Size of Vibratos. It must match Textures, because Vibrate uses one index for both.
        /// </summary>
        const int VibratosCount = 3;


        /// <summary>
        /// Pairs one button's sound with its rumble setting.
        /// </summary>
        class Vibrato
        {
            public SoundWrapper Sound;
            public VibroClass Vibro;
            public bool IsActive;
        }


        /// <summary>
        /// -1 marks no texture loaded, and End sets each entry back to -1 after freeing it.
        /// </summary>
        int[] Textures = new int[] { -1, -1,-1};


        bool finished;
        ShaderInfo SilentMassageShader;
        SoundWrapper BGMusic;

        Vibrato[] Vibratos;


        public override void Init(GameInstance GameInstance)
        {
            base.Init(GameInstance);

            BGMusic = new SoundWrapper(GameInstance, new EntityNameStruct("silent_massage_music", null));
            Vibratos = new Vibrato[VibratosCount];
            int i = 0;
            // Entry 0 drives only High for 1.5 s, entry 1 only Low for 2.5 s, and entry 2 both at
            // full for 2 s, all at high priority.
            Vibratos[i] = new Vibrato();
            Vibratos[i].Sound = new SoundWrapper(GameInstance, new EntityNameStruct("Silence_Laugh_5", null));
            Vibratos[i].Vibro = new VibroClass();
            Vibratos[i].Vibro.Duration = 1.5f;
            Vibratos[i].Vibro.High = 1f;
            Vibratos[i].Vibro.Low = 0f;
            Vibratos[i].Vibro.Priority = VibroPriority.High;

            i = 1;
            Vibratos[i] = new Vibrato();
            Vibratos[i].Sound = new SoundWrapper(GameInstance, new EntityNameStruct("Silence_Laugh_6", null));
            Vibratos[i].Vibro = new VibroClass();
            Vibratos[i].Vibro.Duration = 2.5f;
            Vibratos[i].Vibro.High = 0;
            Vibratos[i].Vibro.Low = 1f;
            Vibratos[i].Vibro.Priority = VibroPriority.High;

            i = 2;
            Vibratos[i] = new Vibrato();
            Vibratos[i].Sound = new SoundWrapper(GameInstance, new EntityNameStruct("Silence_Laugh_7", null));
            Vibratos[i].Vibro = new VibroClass();
            Vibratos[i].Vibro.Duration = 2f;
            Vibratos[i].Vibro.High = 1f;
            Vibratos[i].Vibro.Low = 1f;
            Vibratos[i].Vibro.Priority = VibroPriority.High;
        }

        public override void Begin()
        {
            // A new shader is built on every Begin because End disposes it.
            SilentMassageShader = new ShaderInfo();
            SilentMassageShader.CullMode = CullMode.CCW;
            SilentMassageShader.Effect = StandardShaders.Standard;
            SilentMassageShader.LightingOn = false;
            SilentMassageShader.MaterialStruct.Ambient.SetAs_White();
            SilentMassageShader.MeshPrimitive = EvteLor.Definitions.MadMesh.MadPrimitives.Quad;
            SilentMassageShader.Pass = 0;
            SilentMassageShader.ZBuffer = ZBuffer.Read;
            SilentMassageShader.AlphaTest = 0;
            SilentMassageShader.Alpha = 1;
            SilentMassageShader.Initialize(GameInstance.RenderController);
            Textures[0] = GameInstance.RenderController.LoadStandardTexture("sp_massage", 0);
            Textures[1] = GameInstance.RenderController.LoadStandardTexture("sp_massage_med", 0);
            Textures[2] = GameInstance.RenderController.LoadStandardTexture("sp_massage_high", 0);
            SilentMassageShader.TextureID = Textures[0];
            finished = false;
            // The music is started with Play(true), while button sounds use Play(false), and End
            // stops it.
            BGMusic.Play(true);
        }

        public override void End()
        {
            // The texture is detached before the shader is disposed. Each texture is then freed
            // and reset, so the next Begin can load them again.
            SilentMassageShader.TextureID = -1;
            SilentMassageShader.Dispose(GameInstance.RenderController);
            for (int i = 0; i <
                Textures.Length; i++)
            {
                GameInstance.RenderController.FreeTexture(Textures[i]); 
                Textures[i] = -1;
            }
            BGMusic.Stop();
        }

        /// <summary>
        /// The shader and textures live only between Begin and End, so nothing is released here.
        /// </summary>
        public override void Dispose()
        {
        }

        public override bool Finished
        {
            get { return finished; }
        }

        public override void AnimateController(int ControllerIndex, float SecondsElapsed, Vector2Class AnalogueStick)
        {
        }

        public override void Animate(float SecondsElapsed)
        {
        }

        public override void Render(float SecondsElapsed)
        {
            // The whole scene is drawn through all four stages, and the overlay quad is drawn last
            // on top.
            GameInstance.RenderController.BeginRender_0_LinearDepth(WhiteColor);
            GameInstance.Scene.Draw_0_Initial_LinearDepth(SecondsElapsed);

            GameInstance.RenderController.BeginRender_1_AlphaTest();
            GameInstance.Scene.Draw_1_AlphaTest();

            GameInstance.RenderController.BeginRender_2_Lighting();
            GameInstance.Scene.Draw_2_Lighting();

            GameInstance.RenderController.BeginRender_3_AlphaBlend();
            GameInstance.Scene.Draw_3_AlphaBlend();

            GameInstance.RenderController.Render(SilentMassageShader, FullScreenTransform);
        }

        public override void ButtonDown(int ControllerIndex, MadButtons Button)
        {
            // A maps to index 0, X to 1 and Y to 2, and any controller may press them.
            switch (Button)
            {
                case MadButtons.A:
                    Vibrate(ControllerIndex,0);
                    break;
                case MadButtons.X:
                    Vibrate(ControllerIndex,1);
                    break;
                case MadButtons.Y:
                    Vibrate(ControllerIndex, 2);
                    break;

                case MadButtons.B:
                    finished = true;
                    break;  
            }
        }

        public override void ButtonUp(int ControllerIndex, MadButtons Button)
        {
        }

        public override void OnCollisionBegin(PhysicsBody Body1, PhysicsBody Body2, List<CollisionInfoClass> Info)
        {
        }

        public override MainLoopStates MainLoopState
        {
            get { return MainLoopStates.Massage; }
        }

        private void Vibrate(int ControllerIndex, int VibrateIndex)
        {
            // The overlay switches to the texture with the same index and keeps it after the
            // rumble ends, until another button changes it.
            SilentMassageShader.TextureID = Textures[VibrateIndex];
            Vibratos[VibrateIndex].Sound.Play(false);
            GameInstance.Scene.Vibrate(ControllerIndex, Vibratos[VibrateIndex].Vibro);
        }
    }
}
