/*
 * Numbers the input actions from zero, with None as -1. The pad-position members reuse those
 * numbers, so each alias is equal to its action; for example, Up equals Attack, which is 1.
 */
namespace GameObjectCollections.CharacterController
{
    public enum UserInputButtons
    {
        Jump = 0,
        Attack,
        ReverseAttack,
        Grenade,
        Hold,
        Weapon_0,
        Weapon_1,
        Weapon_2,
        Weapon_3,
        Rage,
        LockOn,
        None = -1,
        // the pad positions that LevelRunningBase's button maps name, on the actions above
        Up = Attack,
        Down = Jump,
        Left = Grenade,
        Right = ReverseAttack,
        PadUp = Weapon_0,
        PadDown = Weapon_2,
        PadLeft = Weapon_3,
        PadRight = Weapon_1,
        R1 = LockOn,
        R2 = Hold,
        L2 = Rage,
    }
}
