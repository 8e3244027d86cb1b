/*
 * Bit flags for contact surface options, combined with bitwise OR; approximation modes use bits
 * 0x1000 and 0x2000, dContactApprox1 setting both and dContactApprox0 neither.
 */
namespace LanbeDex
{
    public enum SurfaceProperties
    {
        dContactMu2 = 0x001,
        dContactFDir1 = 0x002,
        dContactBounce = 0x004,
        dContactSoftERP = 0x008,
        dContactSoftCFM = 0x010,
        dContactMotion1 = 0x020,
        dContactMotion2 = 0x040,
        dContactMotionN = 0x080,
        dContactSlip1 = 0x100,
        dContactSlip2 = 0x200,
        dContactApprox0 = 0x0000,
        dContactApprox1_1 = 0x1000,
        dContactApprox1_2 = 0x2000,
        dContactApprox1 = 0x3000,
    }
}
