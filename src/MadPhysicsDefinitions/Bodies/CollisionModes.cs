using System;

namespace MadPhysicsDefinitions.Bodies
{
    /// <summary>
    /// How a body takes part in collisions. The engine reads the first flags; the later names are the
    /// game's names for the usual sets of them.
    /// </summary>
    [Flags]
    public enum CollisionModes
    {
        /// <summary>
        /// The names set to none below add no flag: or-ing them into a mode changes nothing, and
        /// HasFlag with any of them is always true.
        /// </summary>
        none = 0,
        /// <summary>
        /// Other bodies that resolve collisions (ForceCollideOnce) are stopped by this one.
        /// </summary>
        Collidable = 0x1,
        /// <summary>
        /// Collisions of this body with Collidable bodies are resolved (the bodies are pushed apart).
        /// </summary>
        ForceCollideOnce = 0x2,
        /// <summary>
        /// Collisions of this body raise no collision events.
        /// </summary>
        Active = 0x4,
        /// <summary>
        /// This body does not collide with bodies of the same top-level owner, nor two user bodies with each other.
        /// </summary>
        IgnoreAllOwned = 0x8,
        /// <summary>
        /// This body is tested for collisions even when it is static or frozen (a moved static body).
        /// </summary>
        ForceCollideContinuous = 0x10,
        /// <summary>
        /// Contacts with this body push both bodies (without it, only the other body is moved).
        /// </summary>
        OneSided = 0x20,
        /// <summary>
        /// Continuous collision (a fast body's swept ray) raises collision events.
        /// </summary>
        CCollide = 0x40,
        /// <summary>
        /// A continuously colliding body stops on ...
        /// </summary>
        CCollideWithContinuousCollideObjectToStop = 0x80,
        /// <summary>
        /// ... bodies with this flag.
        /// </summary>
        CCollideWithContinuousCollideObjectItStoppedOn = 0x100,

        // the game's names; a volume that its owner moves and that only reports (a damage sphere, a laser sight,
        // an exploding object's attack sphere) is tested though it has no mass
        NoCollisions = Active,
        NotCollidable = ForceCollideContinuous,
        FlagDetection = none,
        DispatchOnly = none,
        NotifyAlways = ForceCollideContinuous,
        OnlyNotifyWhenInAllowedCollisionTable = none,
        NoResolve = none,
        CheckOnly = ForceCollideContinuous,
        NoInfo = none,
        RayTest = none,
        OTHER_CONTACT_TEST = none,
        RaiseNotification = none,
        /// <summary>
        /// Names with equal values are the same value, so ToString may print any name that shares
        /// it; compare values, not strings.
        /// </summary>
        AllowCollidable = Collidable,
        AllowedCollision = Collidable,
        WORLD_COLLIDABLE = Collidable,
        BallBlock = Collidable,
        CharacterBlock = Collidable,
        CharacterPassThrough = IgnoreAllOwned,
        Translate = ForceCollideOnce,
        ProvidesCollisionResponse = ForceCollideOnce,
        KILLZ_CONTACT_TEST = ForceCollideOnce,
        /// <summary>
        /// SolidBody is the mode every PhysicsBody starts with.
        /// </summary>
        SolidBody = Collidable | ForceCollideOnce,
        Rigid = Collidable | ForceCollideOnce,
        CollideBoth = Collidable | ForceCollideOnce | OneSided,
        /// <summary>
        /// The added IgnoreAllOwned makes such a body skip bodies of its own top-level owner.
        /// </summary>
        CollidableWithGameObjects = Collidable | ForceCollideOnce | IgnoreAllOwned,
        Spawned = OneSided,
        SpeedLimiting = CCollide,
        /// <summary>
        /// A Kinematic body stops other bodies and is tested even when static or frozen.
        /// </summary>
        Kinematic = Collidable | ForceCollideContinuous,
        STOPPER = Collidable,
    }
}
