/*
 * Drives one timed image on a loading screen. Activate resets the clock and clamps the effect
 * durations, Animate advances the clock up to TotalDuration, and Render turns elapsed time into
 * size, position, fade, spin and shake for a single textured draw. One shader is shared by all
 * commands through a static field, while each command loads its own texture by name in Init.
 * IsDone, IsBlocking and IsActive let the caller decide when to move on, and Write and the reader
 * constructor share one field order.
 */
using System;
using GameObjects;
using Utilities;
using Base3DWrappers;
using EvteLor.Definitions.MadShaders;
using EvteLor.Definitions.MadMesh;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity;
using MadPhysicsDefinitions;
using MadPhysicsDefinitions.Bodies;
using MadPhysicsDefinitions.Primitives;

namespace GameObjectCollections.Level.LoadingScreens
{
    public class LoadingScreenCommand
    {
        protected GameInstance GameInstance;

        /// <summary>
        /// Shared by every command; the first Init to run creates it.
        /// </summary>
        protected static ShaderInfo RenderShader;

        public float TotalDuration = 2.0f;

        public float MoveDuration = 0.0f;
        public float SizeDuration = 0.0f;
        public float FadeInDuration = 0.5f;
        public float SpinDuration = 0;
        public float SpinSpeed = 1.0f;

        public float ShakeDuration = 0;
        public float Shake_Cycle_Vertical = 60.0f;
        public float Shake_Amplitude_Vertical = 0.01f;
        public float Shake_Cycle_Horizantal = 50.0f;
        public float Shake_Amplitude_Horizantal = 0.00f;

        public bool MainSoundOn = true;
        public Vector2Class InitialLocation = new Vector2Class(0, 0);
        public Vector2Class InitialSize = new Vector2Class(1, 1);
        public Vector2Class FinalLocation = new Vector2Class(0, 0);
        public Vector2Class FinalSize = new Vector2Class(1, 1);

        public SoundWrapper Sound;

        /// <summary>
        /// While true and the command is not done, IsBlocking reports it as holding the sequence.
        /// </summary>
        public bool Blocking = true;
        public bool GlobalLoadLock = false;

        public bool ClearOtherLayers = true;

        /// <summary>
        /// Seconds since Activate, capped at TotalDuration.
        /// </summary>
        float Timer = 0;

        private int TextureID = -1;
        public string TextureName;

        /// <summary>
        /// Clamps durations so no fade, move or size phase runs past TotalDuration; for example,
        /// total 2 with fade 3 becomes fade 2. Spin and shake are not clamped.
        /// </summary>
        public void Activate()
        {
            Timer = 0;
            FadeInDuration = Math.Min(TotalDuration, FadeInDuration);
            MoveDuration = Math.Min(TotalDuration, MoveDuration);
            SizeDuration = Math.Min(TotalDuration, SizeDuration);
            Sound.Play(false);
        }

        public void Animate(float SecondsElapsed)
        {
            if (IsDone)
                return;

            // With TotalDuration 2 and 0.5s frames, Timer goes 0.5, 1, 1.5, 2, and then IsDone
            // stops further updates.
            Timer = Math.Min(TotalDuration, Timer + SecondsElapsed);
        }

        /// <summary>
        /// Static scratch values reused by every Render call.
        /// </summary>
        public static Vector2Class RenderLocation = new Vector2Class();
        public static Vector2Class RenderSize = new Vector2Class();
        protected static MatrixClass RenderMatrix = MatrixClass.Create();

        public void Render()
        {
            RenderShader.TextureID = TextureID;
            RenderShader.AlphaTest = 0;

            // Each phase gets its own 0..1 fraction of elapsed time, and a zero duration jumps
            // straight to the final value. For example, SizeDuration 2 at Timer 0.5 gives 0.25, so
            // a size growing from 1 to 3 renders at 1.5.
            float Lerper = 1.0f;

            if (SizeDuration > 0)
            {
                Lerper = FloatMath.Clamp(Timer / SizeDuration, 0, 1);
            }
            else
            {
                Lerper = 1;
            }

            RenderSize.X = FloatMath.Lerp(InitialSize.X, FinalSize.X, Lerper);
            RenderSize.Y = FloatMath.Lerp(InitialSize.Y, FinalSize.Y, Lerper);

            if (MoveDuration > 0)
            {
                Lerper = FloatMath.Clamp(Timer / MoveDuration, 0, 1);
            }
            else
            {
                Lerper = 1;
            }

            RenderLocation.X = FloatMath.Lerp(InitialLocation.X, FinalLocation.X, Lerper);
            RenderLocation.Y = FloatMath.Lerp(InitialLocation.Y, FinalLocation.Y, Lerper);

            if (FadeInDuration > 0)
            {
                Lerper = FloatMath.Clamp(Timer / FadeInDuration, 0, 1);
            }
            else
            {
                Lerper = 1;
            }

            RenderShader.Alpha = Lerper;

            float Spin = 0;
            
            if (SpinDuration > 0)
            {
                // The angle grows with time until SpinDuration and then holds at SpinSpeed *
                // SpinDuration; for example, speed 1 and duration 2 ends at 2.
                Spin = SpinSpeed * SpinDuration * FloatMath.Clamp(Timer / SpinDuration, 0, 1);
            }
            else
            {
                Spin = 0;
            }

            //Shake.
            if (ShakeDuration > Timer)
            {
                // Sine offsets are added on top of the interpolated location only while Timer is
                // under ShakeDuration; with the default horizontal amplitude of 0, only vertical
                // shake shows.
                RenderLocation.X += Shake_Amplitude_Horizantal * FloatMath.Sin(Shake_Cycle_Horizantal * Timer);
                RenderLocation.Y += Shake_Amplitude_Vertical * FloatMath.Sin(Shake_Cycle_Vertical * Timer);
            }

            GlobalTempValues.RenderThread.TempMatrix_1.SetAs_Scaling(RenderSize.X, RenderSize.Y, 1.0f);
            GlobalTempValues.RenderThread.TempMatrix_2.SetAs_RotationZ(Spin);
            GlobalTempValues.RenderThread.TempMatrix_3.SetAs_Translation(RenderLocation.X, RenderLocation.Y, 0.0f);

            // Scale, then rotation about Z, then translation, so the image spins in place before
            // it is moved to its location.
            RenderMatrix.SetAs_Multiply(
                GlobalTempValues.RenderThread.TempMatrix_1,
                GlobalTempValues.RenderThread.TempMatrix_2,
                GlobalTempValues.RenderThread.TempMatrix_3);

            GameInstance.RenderController.Render(
                RenderShader,
                RenderMatrix);
        }

        public bool IsBlocking { get { return Blocking && !IsDone; } }
        public bool IsDone { get { return Timer >= TotalDuration; } }
        /// <summary>
        /// True while any timed effect is still running; it can turn false before IsDone when
        /// TotalDuration is longer than every effect.
        /// </summary>
        public bool IsActive { get { return (Timer < SizeDuration) || (Timer < MoveDuration) || (Timer < SizeDuration) || (Timer < FadeInDuration) || (Timer < SpinDuration) || (Timer < ShakeDuration); } }

        /// <summary>
        /// Creates the shared shader only if none exists, then loads this command's texture;
        /// TextureName is passed by ref, so the call may change it.
        /// </summary>
        private void Init()
        {
            if (RenderShader == null)
            {
                RenderShader = new ShaderInfo();
                RenderShader.CullMode = CullMode.NONE;
                RenderShader.Effect = StandardShaders.Vcolor_Alpha_PointTex0_Tfactor;
                RenderShader.LightingOn = false;
                RenderShader.MaterialStruct.Ambient = ColorClass.CreateAs_White();
                RenderShader.MeshPrimitive = MadPrimitives.TRIANGLE_STRIP;
                RenderShader.ZBuffer = ZBuffer.DISABLED;
                RenderShader.Initialize(GameInstance.RenderController);
            }

            TextureID = GameInstance.RenderController.LoadStandardTexture(ref TextureName);
        }

        /// <summary>
        /// Frees this command's texture, then disposes the shared shader and clears the static so
        /// the next Init builds a new one.
        /// </summary>
        public void Dispose()
        {
            GameInstance.RenderController.FreeTexture(TextureID);

            if (RenderShader != null)
            {
                RenderShader.TextureID = -1;
                RenderShader.Dispose(GameInstance.RenderController);
                RenderShader = null;
            }
            Sound.Dispose();
        }

        /// <summary>
        /// The field order here must match the reader constructor exactly.
        /// </summary>
        public void Write(System.IO.BinaryWriter bwriter)
        {
            bwriter.Write(this.TotalDuration);
            bwriter.Write(this.MoveDuration);
            bwriter.Write(this.SizeDuration);
            bwriter.Write(this.FadeInDuration);
            SerialUtilities.Write(bwriter, this.InitialLocation);
            SerialUtilities.Write(bwriter, this.InitialSize);
            SerialUtilities.Write(bwriter, this.FinalLocation);
            SerialUtilities.Write(bwriter, this.FinalSize);
            bwriter.Write(this.TextureName);
            bwriter.Write(Blocking);
            bwriter.Write(ClearOtherLayers);
            bwriter.Write(SpinDuration);
            bwriter.Write(SpinSpeed);
            Sound.Write(bwriter);
            bwriter.Write(ShakeDuration);
            bwriter.Write(Shake_Cycle_Vertical);
            bwriter.Write(Shake_Amplitude_Vertical);
            bwriter.Write(Shake_Cycle_Horizantal);
            bwriter.Write(Shake_Amplitude_Horizantal);
            bwriter.Write(MainSoundOn);
            bwriter.Write(GlobalLoadLock);
        }

        /// <summary>
        /// Reads fields in the order Write stores them, then loads the shader and texture through
        /// Init.
        /// </summary>
        public LoadingScreenCommand(GameInstance GameInstance, System.IO.BinaryReader breader)
        {
            this.GameInstance = GameInstance;
            this.TotalDuration = breader.ReadSingle();
            this.MoveDuration = breader.ReadSingle();
            this.SizeDuration = breader.ReadSingle();
            this.FadeInDuration = breader.ReadSingle();
            this.InitialLocation = SerialUtilities.ReadVector2(breader);
            this.InitialSize = SerialUtilities.ReadVector2(breader);
            this.FinalLocation = SerialUtilities.ReadVector2(breader);
            this.FinalSize = SerialUtilities.ReadVector2(breader);
            this.TextureName = breader.ReadString();
            Blocking = breader.ReadBoolean();
            ClearOtherLayers = breader.ReadBoolean();
            SpinDuration = breader.ReadSingle();
            SpinSpeed = breader.ReadSingle();
            Sound = new SoundWrapper(breader, GameInstance);
            ShakeDuration = breader.ReadSingle();
            Shake_Cycle_Vertical = breader.ReadSingle();
            Shake_Amplitude_Vertical = breader.ReadSingle();
            Shake_Cycle_Horizantal = breader.ReadSingle();
            Shake_Amplitude_Horizantal = breader.ReadSingle();
            MainSoundOn = breader.ReadBoolean();
            GlobalLoadLock = breader.ReadBoolean();

            Init();
        }

        /// <summary>
        /// Builds a command with default timings for the named texture and an empty-named sound, so
        /// Activate, Write and Dispose have a sound to call on.
        /// </summary>
        public LoadingScreenCommand(GameInstance GameInstance, string TextureName)
        {
            this.GameInstance = GameInstance;
            this.TextureName = TextureName;
            Sound = new SoundWrapper(GameInstance, new EntityNameStruct());
            Init();
        }
    }
}
