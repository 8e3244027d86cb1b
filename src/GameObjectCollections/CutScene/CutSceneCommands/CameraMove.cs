/*
 * Cut-scene command that moves the camera to a position and a look-at target, each given as a
 * named marker's position plus an offset. RunCommand saves the camera's rotation steps and motion
 * type, applies RotateSpeed to both rotation steps, then hands the computed points to the camera
 * either with the instant motion type or with the _Recent one. Finished polls the camera's
 * distance from the goal position and restores the saved rotation steps once the camera arrives.
 * The read constructor and Write use the same field order.
 */
using System;
using Utilities;

namespace GameObjectCollections.CutScene.CutSceneCommands
{
    public class CameraMove : GameCutSceneCommand
    {
        public enum MoveModes
        {
            Instant,
            Physics,
            Timed, 
        }

        public override GameObjectCollections.CutScene.GameCutSceneCommandTypes Command
        {
            get { return GameObjectCollections.CutScene.GameCutSceneCommandTypes.CameraMove; }
        }

        public MoveModes MoveMode;
        public Base3DWrappers.Vector3Class PositionOffset;
        public Base3DWrappers.Vector3Class TargetOffset;

        public float RotateSpeed;

        public string PositionMarker;
        public string TargetMarker;

        /// <summary>
        /// Goal points computed in RunCommand and then read by Finished.
        /// </summary>
        private Base3DWrappers.Vector3Class Position = Base3DWrappers.Vector3Class.Create();
        private Base3DWrappers.Vector3Class Target = Base3DWrappers.Vector3Class.Create();

        private float InitialRotationStep_Horizantal;
        private float InitialRotationStep_Vertical;

        private GameObjects.Camera.CameraContainer.CameraInfoMotionTypes InitialCameraMotion;

        public CameraMove(GameObjects.GameInstance GameInstance, GameCutScene GameCutScene)
            : base(GameInstance, GameCutScene)
        {

        }

        protected override void RunCommand(Guid CameraLock)
        {
            // Saved before being overwritten, so Finished can put the rotation steps back.
            InitialRotationStep_Horizantal = GameInstance.Scene.CameraContainer.RotationStep_Horizantal;
            InitialRotationStep_Vertical = GameInstance.Scene.CameraContainer.RotationStep_Vertical;
            InitialCameraMotion = GameInstance.Scene.CameraContainer.GetMotionType();

            GameInstance.Scene.CameraContainer.RotationStep_Horizantal = RotateSpeed;
            GameInstance.Scene.CameraContainer.RotationStep_Vertical = RotateSpeed;
            
            
            // FindNode resolves the marker names, and the offsets are added to their positions.
            // For example, a marker at (0,2,0) with offset (0,1,-5) gives (0,3,-5).
            Position.SetAs_Add(FindNode(PositionMarker).Position, PositionOffset);
            Target.SetAs_Add(FindNode(TargetMarker).Position, TargetOffset);

            switch (MoveMode)
            {
                // Instant uses the _Instant motion type with SetInstantInfo, and Physics uses
                // _Recent with SetInfo_Single. Both pass CameraLock through.
                case MoveModes.Instant:

                    GameInstance.Scene.CameraContainer.SetMotionType(GameObjects.Camera.CameraContainer.CameraInfoMotionTypes._Instant);
                    GameInstance.Scene.CameraContainer.SetInstantInfo(Position, Target, CameraLock);

                    break;

                case MoveModes.Physics:
                    GameInstance.Scene.CameraContainer.SetMotionType(GameObjects.Camera.CameraContainer.CameraInfoMotionTypes._Recent);

                    GameInstance.Scene.CameraContainer.SetInfo_Single(Position, Target, CameraLock);
                    break;

                case MoveModes.Timed:
                    throw new NotImplementedException();

                default:
                    break;
            }
        }

        float temp;
        protected override bool Finished
        {
            get
            {
                // Compares squared distance, so 0.001 means within about 0.032 units of Position.
                // Only the camera position is checked, not the target.
                Base3DWrappers.Vector3Class.DistanceSq(GameInstance.Scene.CameraContainer.Position, Position, out temp);

                if (temp < 0.001f)
                {
                    // The saved rotation steps are restored on the call that first sees the camera
                    // within range.
                    GameInstance.Scene.CameraContainer.RotationStep_Horizantal = InitialRotationStep_Horizantal;
                    GameInstance.Scene.CameraContainer.RotationStep_Vertical = InitialRotationStep_Vertical;

                    return true;
                }
                
                return false;
            }
        }

        public override string GetString()
        {
            return string.Format("CameraMove Pos:{0} Target:{1} Mode:{2}", PositionMarker,TargetMarker,MoveMode.ToString());
        }

        protected override void OnReset() { }

        public CameraMove(GameObjects.GameInstance GameInstance, GameCutScene GameCutScene, System.IO.BinaryReader breader)
            : base(GameInstance, GameCutScene, breader)
        {
            PositionOffset = Utilities.SerialUtilities.ReadVector3(breader);
            TargetOffset = Utilities.SerialUtilities.ReadVector3(breader);

            PositionMarker = breader.ReadString();
            TargetMarker = breader.ReadString();
            // The mode is stored as one byte, matching the cast in Write.
            MoveMode = (MoveModes)breader.ReadByte();
            RotateSpeed = breader.ReadSingle();

        }
        /// <summary>
        /// The order must match the read constructor: both offsets, both marker names, the mode
        /// byte, then the rotate speed.
        /// </summary>
        public override void Write(System.IO.BinaryWriter bwriter)
        {
            base.Write(bwriter);
            SerialUtilities.Write(bwriter, PositionOffset);
            SerialUtilities.Write(bwriter, TargetOffset);
            bwriter.Write(PositionMarker);
            bwriter.Write(TargetMarker);
            bwriter.Write((byte)MoveMode);
            bwriter.Write(RotateSpeed);
        }
    }
}
