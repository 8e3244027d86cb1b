/*
 * Holds one camera shake's settings (duration, vertical and horizontal cycle and amplitude,
 * priority), copying them field by field from another instance or writing and reading them as
 * binary. Write and the reading constructor must keep the same order: five floats, then the
 * priority as one byte.
 */
using System.IO;

namespace GameObjects
{
    public enum CameraShakePriority
    {
        Low, Mid, High
    }
    public class CameraShakeClass
    {
        public float Duration = -1;

        public float Cycle_Vertical = 60;
	    public float Amplitude_Vertical = 0.01f;

        public float Cycle_Horizantal = 60;
	    /// <summary>
	    /// Left at 0 by default, so a new instance shakes only vertically.
	    /// </summary>
	    public float Amplitude_Horizantal;

        public CameraShakePriority Priority;

        public CameraShakeClass() {}

        public void Write(BinaryWriter bwriter)
        {
            bwriter.Write(Duration);

            bwriter.Write(Cycle_Vertical);
            bwriter.Write(Amplitude_Vertical);

            bwriter.Write(Cycle_Horizantal);
            bwriter.Write(Amplitude_Horizantal);

            // Narrowed to a byte; the three priorities are 0 to 2.
            bwriter.Write((byte)Priority);
        }
        public CameraShakeClass(BinaryReader breader)
        {
            Duration = breader.ReadSingle();

            Cycle_Vertical = breader.ReadSingle();
            Amplitude_Vertical = breader.ReadSingle();

            Cycle_Horizantal = breader.ReadSingle();
            Amplitude_Horizantal = breader.ReadSingle();

            Priority = (CameraShakePriority)breader.ReadByte();
        }
        public void Copy(CameraShakeClass CamShake)
        {
            Duration = CamShake.Duration;

            Cycle_Vertical = CamShake.Cycle_Vertical;
            Amplitude_Vertical = CamShake.Amplitude_Vertical;
    
            Cycle_Horizantal = CamShake.Cycle_Horizantal;
            Amplitude_Horizantal = CamShake.Amplitude_Horizantal;

            Priority = CamShake.Priority;
        }
    }
}
