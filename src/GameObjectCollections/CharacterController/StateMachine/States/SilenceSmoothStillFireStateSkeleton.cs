/*
 * A character state of type SilenceSmoothStillFire whose entry, exit and initial values only pass
 * through to the base class. It adds no behaviour of its own.
 */
using GameObjectCollections.CharacterController.Silence;
using GameObjects;
using Base3DWrappers;
using GameObjectCollections.Attacks;

using Utilities;
using System.IO;
using GameObjectCollections.CutScene;
using GameObjects.Managers.ManagedObjects.Sound;
using GameObjectCollections.TurretEntity;


namespace GameObjectCollections.CharacterController.StateMachine.States
{
    public class SilenceSmoothStillFireState : CharacterState
    {
        public SilenceSmoothStillFireState(GameInstance GameInstance, GameCharacter Character) : base(GameInstance, Character) { }
        public SilenceSmoothStillFireState(GameInstance GameInstance, GameCharacter Character, BinaryReader breader) : base(GameInstance, Character, breader) { }

        public override StateTypes StateType { get { return StateTypes.SilenceSmoothStillFire; } }

        protected override void SetInitialValues()
        {
            base.SetInitialValues();
        }
        public override void OnStateEnter(Base3DWrappers.Vector2Class AnalogStick)
        {
            base.OnStateEnter(AnalogStick);
        }
        public override void OnStateExit()
        {
            base.OnStateExit();
        }


        /// <summary>
        /// This state never reports itself finished, so it does not end through StateFinished. It
        /// stays active until some other transition moves the character out.
        /// </summary>
        public override bool StateFinished { get { return false; } }
    }
}
