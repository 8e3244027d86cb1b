/*
 * Base for cut-scene steps: it reads and writes the shared header, sends loading to the right
 * subclass, and drives each command's run. Load reads a type byte and passes the reader to that
 * subclass's constructor. That constructor first lets the protected base constructor read the
 * YieldForResult flag and then reads its own fields. Write emits the same byte and flag in that
 * order, and subclasses append their fields after calling it. Animate runs the command on its
 * first call and then ticks it until Finished is true, and Reset sets it up to run again.
 */
using GameObjects;
using GameObjects.Entity;
using System;
using System.IO;

namespace GameObjectCollections.CutScene
{
    public abstract class GameCutSceneCommand
    {
        protected GameInstance GameInstance;
        private GameCutScene GameCutScene;
        /// <summary>
        /// Saved with every command and shown as the X or O prefix in ToString.
        /// </summary>
        public bool YieldForResult;

        /// <summary>
        /// Set after the first Animate so RunCommand is not repeated; only Reset clears it.
        /// </summary>
        private bool Running;

        public GameCutSceneCommand(GameInstance GameInstance, GameCutScene GameCutScene)
        {
            this.GameInstance = GameInstance;
            this.GameCutScene = GameCutScene;
        }
        public static GameCutSceneCommand Load(GameInstance GameInstance, GameCutScene GameCutScene, BinaryReader breader)
        {
            // The type byte that Write emits comes first, and any value not listed below throws.
            GameCutSceneCommandTypes CommandType = (GameCutSceneCommandTypes)breader.ReadByte();
            switch (CommandType)
            {
                case GameCutSceneCommandTypes.PlaySound: return new CutSceneCommands.PlaySound(GameInstance, GameCutScene, breader);
                case GameCutSceneCommandTypes.AnimateCharacter: return new CutSceneCommands.AnimateCharacter(GameInstance, GameCutScene, breader);
                case GameCutSceneCommandTypes.CameraMove: return new CutSceneCommands.CameraMove(GameInstance, GameCutScene, breader);
                case GameCutSceneCommandTypes.Sleep: return new CutSceneCommands.Sleep(GameInstance, GameCutScene, breader);
                case GameCutSceneCommandTypes.EnableItem: return new CutSceneCommands.EnableItem(GameInstance, GameCutScene, breader);
                case GameCutSceneCommandTypes.DrawText: return new CutSceneCommands.DisplayText(GameInstance, GameCutScene, breader);
                case GameCutSceneCommandTypes.CameraShake: return new CutSceneCommands.CameraShake(GameInstance, GameCutScene, breader);
                case GameCutSceneCommandTypes.DepthBlur: return new CutSceneCommands.DepthBlur(GameInstance, GameCutScene, breader);
                case GameCutSceneCommandTypes.ItemMove: return new CutSceneCommands.ItemMove(GameInstance, GameCutScene, breader);
                case GameCutSceneCommandTypes.Vibrate: return new CutSceneCommands.Vibrate(GameInstance, GameCutScene, breader);
                default:
                    throw new Exception("Undefined Command : " + CommandType.ToString());
            }
        }

        public abstract GameCutSceneCommandTypes Command { get; }
        public abstract string GetString();

        protected GameObject FindNode(string Name)
        {
            return GameCutScene.FindNode(Name);
        }

        protected GameCutSceneCommand(GameInstance GameInstance, GameCutScene GameCutScene, BinaryReader breader)
        {
            this.GameInstance = GameInstance;
            this.GameCutScene = GameCutScene;
            // Load has already consumed the type byte, so the stream is positioned at this flag.
            YieldForResult = breader.ReadBoolean();
        }
        public virtual void Write(BinaryWriter bwriter)
        {
            bwriter.Write((byte)Command);
            bwriter.Write(YieldForResult);
        }
        /// <summary>
        /// RunCommand happens on the first call only, while SubAnimate gets the elapsed time on
        /// every call including the first; the result tells the caller whether the command is done.
        /// </summary>
        public bool Animate(Guid CameraLock, float SecondsElapsed)
        {
            if(!Running)
            {
                RunCommand(CameraLock);
                Running = true;
            }
            SubAnimate(SecondsElapsed);
            return Finished;
        }
        protected abstract void RunCommand(Guid CameraLock);
        protected virtual void SubAnimate(float SecondsElapsed)
        { }
        protected abstract bool Finished { get; }
        /// <summary>
        /// After Reset the next Animate calls RunCommand again, and subclasses clear their own
        /// completion state in OnReset.
        /// </summary>
        public void Reset()
        {
            Running = false;
            OnReset();
        }
        protected abstract void OnReset();

        public override string ToString()
        {
            if(YieldForResult)
                return "X " + GetString();

            return "O " + GetString();
        }
    }
}
