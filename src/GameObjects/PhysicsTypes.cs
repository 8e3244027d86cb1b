/*
 * Gives physics categories integer codes; several names alias one value, so Projectile, Sim and
 * CPU all equal Attack (0).
 */
namespace GameObjects
{
    public enum PhysicsTypes
    {
        Default = -1,
        Attack = 0,
        Boundary = 1,
        Position = 2,
        PathNode = 3,
        Controller = 4,
        DamageSphere = 6,
        Trigger = 7,
        SpawnPoint = 9,
        DeathVolume = 10,
        Laser = 11,
        /// <summary>
        /// Aliases share a value, so a switch cannot have both SpawnPoint and Trigger_SpawnPoint as
        /// case labels.
        /// </summary>
        Trigger_SpawnPoint = SpawnPoint,
        DeathZone = DeathVolume,
        DamageRadius = Attack,
        Projectile = Attack,
        Character = Controller,
        // the attack type too: what a bomb's blast (BombAttack) and Silence's invincibility sphere hit with
        NONE = Attack,
        /// <summary>
        /// Members below count up from 12: Background is 13, PlayerWeapon 22.
        /// </summary>
        BOUNCE = 12,
        Background,
        Body,
        Deadly,
        Detatched,
        DynamicObject,
        Effector,
        Entity,
        ForceObject,
        NoForceImmovable,
        PlayerWeapon,
        Sim = Attack,
        CPU = Attack,
    }
}
