/*
 * Cut-scene command that moves the renderer's depth-of-field settings toward a target over Time
 * seconds. RunCommand picks a start state and precomputes per-second steps. The start is the
 * current render settings if depth blur was already on and Time is positive, otherwise the target
 * range and focus with zero max blur. SubAnimate then adds step times elapsed time each frame and
 * pushes the result to RenderController until Timer reaches zero. The command is serialized as
 * focus point, blur settings, then time.
 */
using System;
using System.Linq;
using System.IO;
using Base3DWrappers;
using GameObjects;

using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;

namespace GameObjectCollections.CutScene.CutSceneCommands
{
    public class DepthBlur : GameCutSceneCommand
    {
        /// <summary>
        /// Target focus point; the focus point inside DepthBlurInfo is not used as the target.
        /// </summary>
        public Base3DWrappers.Vector3Class FocusPoint = Vector3Class.Create();
        public EvteLor.Definitions.MadDepthBlur.DepthBlur DepthBlurInfo;
        public float Time;

        /// <summary>
        /// Seconds left in the transition; Finished is true once it reaches zero or below.
        /// </summary>
        private float Timer;

        //prestep
        private float StartStep;
        private float EndStep;
        private float MaxStep;

        /// <summary>
        /// Working copy that is changed every frame and passed to SetDepthBlur.
        /// </summary>
        private EvteLor.Definitions.MadDepthBlur.DepthBlur TransitionDepthBlurInfo = new EvteLor.Definitions.MadDepthBlur.DepthBlur();
        private Vector3Class FocusStep = Vector3Class.Create();

        public DepthBlur(GameInstance GameInstance, GameCutScene GameCutScene, BinaryReader breader)
            : base(GameInstance, GameCutScene, breader) 
        {
            // The read order must match Write below.
            Utilities.SerialUtilities.ReadVector3(breader, this.FocusPoint);
            this.DepthBlurInfo = new EvteLor.Definitions.MadDepthBlur.DepthBlur(breader);
            this.Time = breader.ReadSingle();
        }

        public override void Write(BinaryWriter bwriter)
        {
            base.Write(bwriter);
            Utilities.SerialUtilities.Write(bwriter, this.FocusPoint);
            this.DepthBlurInfo.Write(bwriter);
            bwriter.Write(this.Time);
        }

        public DepthBlur(GameInstance GameInstance, GameCutScene GameCutScene)
            : base(GameInstance, GameCutScene) 
        {
            DepthBlurInfo = new EvteLor.Definitions.MadDepthBlur.DepthBlur();
        }

        public override GameCutSceneCommandTypes Command
        {
            get { return GameCutSceneCommandTypes.DepthBlur; }
        }

        protected override void RunCommand(Guid CameraLock)
        {
            this.Timer = this.Time;

            EvteLor.Definitions.MadDepthBlur.DepthBlur prevDof = this.GameInstance.RenderController.GetDepthBlur();
            this.TransitionDepthBlurInfo.Exponential = this.DepthBlurInfo.Exponential;
            this.TransitionDepthBlurInfo.Enable = true;

            // When blur was off, or there is no time to fade, the range and focus start at the
            // target, so only MaxBlur fades in from zero.
            if (!prevDof.Enable || this.Time <= 0)
            {
                this.TransitionDepthBlurInfo.Start = this.DepthBlurInfo.Start;
                this.TransitionDepthBlurInfo.End = this.DepthBlurInfo.End;
                
                this.TransitionDepthBlurInfo.FocusPoint.SetValue(this.FocusPoint);
                TransitionDepthBlurInfo.MaxBlur = 0;
            }
            else
            {
                this.TransitionDepthBlurInfo.Start = prevDof.Start;
                this.TransitionDepthBlurInfo.End = prevDof.End;
                this.TransitionDepthBlurInfo.MaxBlur = prevDof.MaxBlur;
                this.TransitionDepthBlurInfo.FocusPoint.SetValue(prevDof.FocusPoint);
            }

            // Zero steps make SubAnimate change nothing, and Finished is true at once because
            // Timer was set to Time, which is at or below zero.
            if (this.Time <= 0)
            {
                this.StartStep = 0;
                this.EndStep = 0;
                this.MaxStep = 0;
                this.FocusStep.SetValue(0, 0, 0);
                this.TransitionDepthBlurInfo.MaxBlur = DepthBlurInfo.MaxBlur;
            }
            else
            {
                // Each step is (target minus start) / Time per second; for example, start 10,
                // target 4 and Time 2 give -3 per second, reaching 4 after 2 seconds.
                this.StartStep = -(this.TransitionDepthBlurInfo.Start - this.DepthBlurInfo.Start) / this.Time;
                this.EndStep = -(this.TransitionDepthBlurInfo.End - this.DepthBlurInfo.End) / this.Time;
                this.MaxStep = -(this.TransitionDepthBlurInfo.MaxBlur - this.DepthBlurInfo.MaxBlur) / this.Time;

                this.FocusStep.X = (this.FocusPoint.X - TransitionDepthBlurInfo.FocusPoint.X) / this.Time;
                this.FocusStep.Y = (this.FocusPoint.Y - TransitionDepthBlurInfo.FocusPoint.Y) / this.Time;
                this.FocusStep.Z = (this.FocusPoint.Z - TransitionDepthBlurInfo.FocusPoint.Z) / this.Time;
            }
            this.GameInstance.RenderController.SetDepthBlur(this.TransitionDepthBlurInfo);
        }

        protected override void SubAnimate(float SecondsElapsed)
        {
            base.SubAnimate(SecondsElapsed);

            // Clamping to the time left stops the last frame overshooting: with 0.1 s left and a
            // 0.25 s frame, only 0.1 s of step is added.
            float Amount = Math.Min(SecondsElapsed, this.Timer);
            this.Timer -= SecondsElapsed;

            this.TransitionDepthBlurInfo.Start += this.StartStep * Amount;
            this.TransitionDepthBlurInfo.End += this.EndStep * Amount;
            this.TransitionDepthBlurInfo.MaxBlur += this.MaxStep * Amount;
            this.TransitionDepthBlurInfo.FocusPoint.X += this.FocusStep.X * Amount;
            this.TransitionDepthBlurInfo.FocusPoint.Y += this.FocusStep.Y * Amount;
            this.TransitionDepthBlurInfo.FocusPoint.Z += this.FocusStep.Z * Amount;

            this.GameInstance.RenderController.SetDepthBlur(this.TransitionDepthBlurInfo);
        }

        protected override bool Finished
        {
            get 
            {
                return this.Timer <= 0;
            }
        }

        public override string GetString()
        {
            return string.Format("DepthBlur");
        }

        protected override void OnReset()
        {
        }
    }
}
