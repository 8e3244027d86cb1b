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
        Up = 11,
        Down,
        Left,
        Right,
        PadUp,
        PadDown,
        PadLeft,
        PadRight,
        R1,
        R2,
        L2,
    }
}
