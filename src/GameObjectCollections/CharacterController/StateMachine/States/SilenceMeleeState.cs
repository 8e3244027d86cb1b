/*
 * A character state that starts a melee attack when it is entered and ends that attack when it is
 * left, but only when the character is a SilenceController. For any other character, entry and
 * exit do only the base work, and the state reports that it is finished at once. Each time
 * StateFinished is read, it asks the controller's MeleeAttackFinished again.
 */
using GameObjects;
using GameObjectCollections.CharacterController.Silence;
using System.IO;
using GameObjectCollections.CutScene;

namespace GameObjectCollections.CharacterController.StateMachine.States
{
    public class SilenceMeleeState : CharacterState
    {
        public SilenceMeleeState(GameInstance GameInstance, GameCharacter Character) : base(GameInstance, Character) { }
        /// <summary>
        /// Builds the state from saved stream data through the base constructor.
        /// </summary>
        public SilenceMeleeState(GameInstance GameInstance, GameCharacter Character, BinaryReader breader) : base(GameInstance, Character, breader) { }

        public override StateTypes StateType { get { return StateTypes.SilenceMelee; } }

        protected override void SetInitialValues()
        {
            base.SetInitialValues();
        }
        public override void OnStateEnter(Base3DWrappers.Vector2Class AnalogStick)
        {
            base.OnStateEnter(AnalogStick);

            if (!(this.Character is SilenceController))
                return;

            ((SilenceController)this.Character).BeginMeleeAttack();
        }
        public override void OnStateExit()
        {
            base.OnStateExit();
            if (!(this.Character is SilenceController))
                return;
            ((SilenceController)this.Character).EndMeleeAttack();
        }


        public override bool StateFinished { get { 
            if (!(Character is SilenceController))
                return true;

            return ((SilenceController)Character).MeleeAttackFinished(); } }
    }
}
