/*
 * Runs one cut-scene step that plays an animation on a named character found with FindNode, and
 * reads or writes that step as a name string, an AnimationInfo and one type byte. A foreground
 * animation keeps the step unfinished until the animated body calls back when it ends. Both
 * background kinds count as finished as soon as they are loaded. OnReset clears the finished flag
 * so the step can run again.
 */
using System;
using System.IO;
using System.Text;
using GameObjects;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller;

namespace GameObjectCollections.CutScene.CutSceneCommands
{
    public class AnimateCharacter : GameCutSceneCommand
    {
        /// <summary>
        /// Stored as a single byte. A byte outside these three values still casts without error and
        /// only throws later, when RunCommand reaches its default case.
        /// </summary>
        public enum AnimTypes
        {
            Foreground,
            BackgroundImmediate,
            Background
        }

        public String CharacterName;
        public AnimationInfo Animation;
        public AnimTypes AnimType;

        /// <summary>
        /// Reported through Finished. Foreground runs set it from the callback; background runs set
        /// it inside RunCommand.
        /// </summary>
        private bool finished = false;

        /// <summary>
        /// Built once in each constructor, so every foreground run passes the same delegate
        /// instance to LoadAsForeground.
        /// </summary>
        private ForegroundAnimationTimeDelegateF OnForegroundFinishedDel;

        public AnimateCharacter(GameInstance GameInstance, GameCutScene GameCutScene, BinaryReader breader)
            : base(GameInstance, GameCutScene, breader)
        {
            // The read order here (name, animation, type byte) must match the write order in
            // Write, or later commands in the same stream are misread.
            CharacterName = breader.ReadString();
            Animation = new AnimationInfo(breader);
            AnimType = (AnimTypes)breader.ReadByte();

            OnForegroundFinishedDel = new ForegroundAnimationTimeDelegateF(OnForegroundFinished);
        }

        public override void Write(System.IO.BinaryWriter bwriter)
        {
            base.Write(bwriter);
            bwriter.Write(CharacterName);
            Animation.Write(bwriter);
            bwriter.Write((byte)AnimType);
        }

        public AnimateCharacter(GameInstance GameInstance, GameCutScene GameCutScene)
            : base(GameInstance, GameCutScene)
        {
            OnForegroundFinishedDel = new ForegroundAnimationTimeDelegateF(OnForegroundFinished);
        }

        public override GameCutSceneCommandTypes Command
        {
            get { return GameCutSceneCommandTypes.AnimateCharacter; }
        }

        protected override void RunCommand(System.Guid CameraLock)
        {
            // Every branch looks up the node again by CharacterName at run time, so the name must
            // resolve to a node with an animated body at that moment.
            switch (AnimType)
            {
                case AnimTypes.Foreground:
                    // Finishing is left to OnForegroundFinished. If the animation never calls
                    // back, Finished stays false.
                    Animation.LoadAsForeground(FindNode(CharacterName).AsAnimatedBody, 0, 0, OnForegroundFinishedDel, float.MaxValue);
                    break;
                case AnimTypes.BackgroundImmediate:
                    // This differs from the Background case only in passing true rather than false
                    // as the third argument.
                    Animation.LoadAsBackground(FindNode(CharacterName).AsAnimatedBody, 0, true);
                    finished = true;
                    break;
                case AnimTypes.Background:
                    Animation.LoadAsBackground(FindNode(CharacterName).AsAnimatedBody, 0, false);
                    finished = true;
                    break;
                default:
                    throw new Exception("Unknown AnimType " + AnimType);
            }
        }

        private void OnForegroundFinished()
        {
            finished = true;
        }

        protected override bool Finished
        {
            get { return finished; }
        }

        public override string GetString()
        {
            return string.Format("AnimateCharacter {0}, {1}, {2}", CharacterName, AnimType, Animation.Animation.GetString());
        }

        protected override void OnReset()
        {
            finished = false;
        }
    }
}
