namespace EvteLor.Definitions.MadShaders
{
    /// <summary>
    /// Sets the cull mode for geometry rendering
    /// </summary>
    public enum CullMode
    {
        None,
        CCW,
        CW
    }
}
