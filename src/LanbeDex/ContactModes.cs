namespace LanbeDex
{
    /// <summary>
    /// The flags of SurfaceParameters.mode as ContactJoint reads them (the bits of SurfaceProperties).
    /// </summary>
    public enum ContactModes
    {
        /// <summary>
        /// Every member is a single bit, so modes combine with bitwise OR and are tested with AND.
        /// </summary>
        mu2 = 0x001,
        fdirn = 0x002,
        bounce = 0x004,
        erp = 0x008,
        cfm = 0x010,
        motion_1 = 0x020,
        motion_2 = 0x040,
        motion_n = 0x080,
        slip1 = 0x100,
        slip2 = 0x200,
        approx1_1 = 0x1000,
        approx1_2 = 0x2000,
    }
}
