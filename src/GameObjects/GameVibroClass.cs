/*
 * Holds one vibration setting: high and low strengths, a duration and a priority. It offers binary
 * read and write in matching field order and a field-by-field copy.
 */
using System.IO;

namespace GameObjects
{
    public class VibroClass
    {
        public VibroPriority Priority;
        public float High = 1;
        public float Low = 1;
        /// <summary>
        /// Defaults are 1 for both strengths and −1 for duration.
        /// </summary>
        public float Duration = -1;

        public VibroClass()
        {
        }

        /// <summary>
        /// The order is High, Low, Duration, then Priority as one byte; the reading constructor
        /// must match it.
        /// </summary>
        public void Write( BinaryWriter bwriter )
        {
            bwriter.Write( High );
            bwriter.Write( Low );
            bwriter.Write( Duration );
            bwriter.Write( (byte) Priority );
        }

        public VibroClass( BinaryReader breader )
        {
            High = breader.ReadSingle();
            Low = breader.ReadSingle();
            Duration = breader.ReadSingle();
            Priority = (VibroPriority) breader.ReadByte();
        }

        public void CopyFrom( VibroClass Vibro )
        {
            High = Vibro.High;
            Low = Vibro.Low;
            Duration = Vibro.Duration;
            Priority = Vibro.Priority;
        }
    }
}
