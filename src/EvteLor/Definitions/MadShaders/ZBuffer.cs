/*
 * Four base modes plus Unknown; every later name aliases one of them.
 */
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
        Write,
        Unknown,
        /// <summary>
        /// Aliases share values, so a switch cannot have cases for both an alias and its base.
        /// </summary>
        ReadOnly = Read,
        WriteOnly = Write,
        DISABLED = None,
        ZOff = None,
        DepthEnable = ReadWrite,
        ZBufferOn = ReadWrite,
        LessEqual = ReadWrite,
        NORMAL = ReadWrite,
        NORMAL_ALWAYS_WRITE = Write,
        LinearDepth_ZTestZWriteAlwaysPass = Write
    }
}
