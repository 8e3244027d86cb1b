/*
 * Keeps the one bonus mode that is active in a public static field, and lists every mode it can
 * hold with a fixed number. Because the field is static, every reader shares the same value. It is
 * None, which is zero, until code assigns it.
 */
namespace GameObjectCollections
{
    public static class BonusMode
    {
        public static BonusModes Current;
    }

    public enum BonusModes
    {
        None = 0,
        SniperLock = 1,
        PistolLock = 2,
        ChaingunLock = 3,
        ShotgunLock = 4,
        Passifist = 5,
        Jaws = 6,
        TurretFriends = 7,
        Suicidal = 8,
        Fear = 9,
        MarioBros = 10,
        ReverseShot = 11,
        TurretsInvincible = 12,
        NoSpeedRage = 13,
        FliessOnly = 14,
        InfectionOnly = 15,
        TelekinesisOverload = 16,
        NoTelekinesis = 17,
        BoostOnly = 18,
        NoPower = 19,
        NoBoost = 20,
        DestructionOverload = 21,
        AttrackAndRun = 22,
        DoubbleShootingOverload = 23
    }
}
