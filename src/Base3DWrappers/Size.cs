/*
 * Holds an integer width and height, with value equality through its operators and a text form for
 * display.
 */
using Base3DWrappers;
using Microsoft.Xna.Framework;

namespace Base3DWrappers
{
    public class SizeClass
    {
        public int Width;
        public int Height;

        public SizeClass(int Width, int Height)
        {
            this.Width = Width;
            this.Height = Height;
        }

        public static bool operator !=(SizeClass left, SizeClass right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Two nulls compare equal and a single null compares unequal; otherwise Width and Height
        /// must both match, so a 4x3 size differs from a 3x4 one.
        /// </summary>
        public static bool operator ==(SizeClass left, SizeClass right)
        {
            if (ReferenceEquals(left, null) || ReferenceEquals(right, null)) return ReferenceEquals(left, right);
            return (((left.Width == right.Width) && (left.Height == right.Height)));
        }


        public override string ToString()
        {
            return string.Format("Size : W-{0}, H-{1}", Width, Height);
        }
    }
}
