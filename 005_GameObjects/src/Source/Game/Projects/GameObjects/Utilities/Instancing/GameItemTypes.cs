namespace GameObjects
{
    public enum GameItemTypes
    {
        RigidBody = 0,
        AnimatedBody = 1,
        ParticleMachine = 2,
        Animation = 3,
        PhysicsVolume = 5,
        Font = 6,
        SkyBox = 10,
        Sound = 14,
        ReflectionPlane = 15,
        Collection = 25,
        Camera = 26,
        Light = 27,
        SplatterEntity = 28,
        Void = 29
    }
}
