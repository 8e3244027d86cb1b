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
    }
}
