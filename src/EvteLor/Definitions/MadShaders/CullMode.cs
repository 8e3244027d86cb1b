namespace EvteLor.Definitions.MadShaders
{
    /// <summary>
    /// Sets the cull mode for geometry rendering
    /// </summary>
    public enum CullMode
    {
        /// <summary>
        /// The aliases below share these values and serialize as the same byte.
        /// </summary>
        None,
        CCW,
        CW,
        Unknown,
        CullNone = None,
        CullCounterClockwiseFace = CCW,
        CullClockwiseFace = CW,
        NONE = None
    }
}
