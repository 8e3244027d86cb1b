/*
 * Names the events that can move a character between states: a state finishing, a press and a
 * release for each button, ground contact starting, ending or going on, and whether the analogue
 * stick is active and in which direction. Only StateFinished has an explicit value (zero). The
 * rest are numbered in the order they are declared, so inserting a member renumbers every member
 * after it.
 */
namespace GameObjectCollections.CharacterController.StateMachine
{
    public enum TransitionEventTypes
    {
        StateFinished = 0,

        JumpButtonPress,
        JumpButtonRelease,

        AttackButtonPress,
        AttackButtonRelease,

        ContactGroundBegin,
        ContactGroundEnd,

        AnalogueStickActive,
        AnalogueStickNotActive,

        AnalogueStickDownOnly,
        AnalogueStickUpOnly,
        AnalogueStickLeftRight,

        ReverseAttackButtonPress,
        ReverseAttackButtonRelease,

        GrenadeButtonPress,
        GrenadeButtonRelease,

        ContactingGround,
        NotContactingGround,

        HoldButtonPress,
        HoldButtonRelease,
        AttackButtonPress_Urgent,
        LockOnButtonPress,
        LockOnButtonRelease,
    }
}
