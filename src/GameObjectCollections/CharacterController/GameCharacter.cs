/*
 * Each frame this clears the stick direction, ground-contact flag and ground sound surface, then
 * re-sends the hold and lock-on button states to the state machine, so a held button keeps
 * producing press events.
 */
namespace GameObjectCollections.CharacterController
{
    /// <summary>
    /// Generic character class for use in the game, represents character holder and movement code
    /// </summary>
    public partial class GameCharacter : BaseCollection
    {
        private bool Setup;
        private float offgroundtimer;
        protected bool wasOnGround;
        protected bool isOnGround;

        /// <summary>
        /// Per frame event check
        /// </summary>
        public override void PreEvents()
        {
            base.PreEvents();
            GroundSoundSurface = GameObjects.SoundSurfaces.None;
            UserDirection.SetValue(0, 0);

            // The previous frame's contact is kept in wasOnGround. Collision callbacks may set
            // isOnGround again through GroundCheck, and Animate later compares the two flags.
            wasOnGround = isOnGround;
            isOnGround = false;

            if (DownButtonsContains((int)UserInputButtons.Hold) >= 0)
                StateMachine.HandleEvent(CharacterController.StateMachine.TransitionEventTypes.HoldButtonPress);
            else
                StateMachine.HandleEvent(CharacterController.StateMachine.TransitionEventTypes.HoldButtonRelease);


            if (DownButtonsContains((int)UserInputButtons.LockOn) >= 0)
                StateMachine.HandleEvent(CharacterController.StateMachine.TransitionEventTypes.LockOnButtonPress);
            else
                StateMachine.HandleEvent(CharacterController.StateMachine.TransitionEventTypes.LockOnButtonRelease);
        }
    }
}
