namespace GameObjects
{
    // These are types of surfaces we may be sitting on
    public enum SoundSurfaces
    {
        Undefined,
        Pavement,
        Dirt,
        Wet,
        Wood,
        Metal,
        /// <summary>
        /// None is an alias of Undefined, so both share the value 0 and compare equal.
        /// </summary>
        None = Undefined
    }
}
