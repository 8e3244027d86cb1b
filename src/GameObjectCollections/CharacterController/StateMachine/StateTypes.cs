/*
 * Names each kind of character state. Each state class returns one of these from its StateType
 * property; for example, the melee state returns SilenceMelee, which is 13.
 */
namespace GameObjectCollections.CharacterController.StateMachine
{
    public enum StateTypes
    {
        Base = 0,
        LoopAnimaion = 1,
        Empty = 2,
        DualAnimaion = 3,
        AnalogWalk = 4,
        SilenceSmoothWalk = 5,
        SingleAnimation = 6,
        SilenceJump = 7,
        SilenceReverseFireWalk = 8,
        SilenceSingleFire = 9,
        SilenceThrowGrenade = 10,
        SilenceAutoFire = 11,
        SilenceSmoothStillFire = 12,
        SilenceMelee = 13,
    }
}
