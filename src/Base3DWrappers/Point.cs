/*
 * Holds a mutable pair of integer coordinates, with value equality through its operators and a
 * text form for display.
 */
using Base3DWrappers;
using Microsoft.Xna.Framework;

namespace Base3DWrappers
{
    public class PointClass
    {
        public int X;
        public int Y;

        public PointClass(int X, int Y)
        {
            this.X = X;
            this.Y = Y;
        }

        public PointClass()
        {
        }

        public static bool operator !=(PointClass left, PointClass right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Two null references compare equal, and a null against an object compares unequal;
        /// otherwise X and Y must both match.
        /// </summary>
        public static bool operator ==(PointClass left, PointClass right)
        {
            if (ReferenceEquals(left, null) || ReferenceEquals(right, null)) return ReferenceEquals(left, right);
            return (((left.X == right.X) && (left.Y == right.Y)));
        }


        public override string ToString()
        {
            return string.Format("Point : X-{0}, Y-{1}", X, Y);
        }

        public bool IsEmpty()
        {
            return X == 0 && Y == 0;
        }
    }
}
