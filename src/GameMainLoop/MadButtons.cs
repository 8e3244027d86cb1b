/*
 * Controller buttons the main loop handles; Invalid, -1, sits outside the 0 to 13 range.
 */
namespace GameMainLoop
{
    public enum MadButtons
    {
        Start = 0,
        Back = 1,
        A = 2,
        B = 3,
        X = 4,
        Y = 5,
        RShoulder = 6,
        LShoulder = 7,
        RTrigger = 8,
        LTrigger = 9,
        DPadUp = 10,
        DPadDown = 11,
        DPadLeft = 12,
        DPadRight = 13,
        Invalid = -1
    }
}
