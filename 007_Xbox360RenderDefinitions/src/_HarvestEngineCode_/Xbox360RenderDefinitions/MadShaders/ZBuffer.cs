namespace EvteLor.Definitions.MadShaders
{
    /// <summary>
    /// Sets the z-buffer option
    /// </summary>
    public enum ZBuffer
    {
        ReadWrite,
        Read,
        None,
        Write
    }
}
