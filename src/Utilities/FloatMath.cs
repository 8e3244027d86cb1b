/*
 * Float versions of System.Math trigonometry, roots, powers, rounding and clamping, each casting
 * the double result down to float. The class also has a linear interpolation helper and a few
 * constants.
 */
using System;

namespace Utilities
{
    public static class FloatMath
    {
        /// <summary>
        /// Applies Max first and Min second, so when min is larger than max the result is max. For
        /// example, Clamp(5, 10, 2) returns 2.
        /// </summary>
        public static float Clamp(float val, float min, float max)
        {
            return Math.Min(Math.Max(val, min), max);
        }

        public static float Sin(float val)
        {
            return (float)Math.Sin(val);
        }
        public static float Cos(float val)
        {
            return (float)Math.Cos(val);
        }
        public static float Tan(float val)
        {
            return (float)Math.Tan(val);
        }
        /// <summary>
        /// Math.Asin and Math.Acos return NaN for inputs outside [-1, 1], and that NaN passes
        /// through the cast unchanged.
        /// </summary>
        public static float Asin(float val)
        {
            return (float)Math.Asin(val);
        }
        public static float Acos(float val)
        {
            return (float)Math.Acos(val);
        }
        public static float Abs(float val)
        {
            return Math.Abs(val);
        }
        public static float Atan(float val)
        {
            return (float)Math.Atan(val);
        }
        public static float Atan2(float val_y, float val_x)
        {
            return (float)Math.Atan2(val_y, val_x);
        }
        public static float Sqrt(float val)
        {
            return (float)Math.Sqrt(val);
        }
        
        public static float Square(float val)
        {
            return val * val;
        }
        
        public static float Cube(float val)
        {
            return val * val * val;
        }

        public static float PI
        {
            get
            {
                return (float)Math.PI;
            }
        }

        public static float ROOT1_2
        {
            get
            {
                return 0.70710677f;
            }
        }

        public static float ROOT2
        {
            get
            {
                return 1.4142135f;
            }
        }

        /// <summary>
        /// Floor rounds toward negative infinity before the cast, so -1.5 gives -2, while
        /// IntCeiling gives -1 for the same input.
        /// </summary>
        public static int IntFloor(float p)
        {
            return (int)Math.Floor(p);
        }

        public static int IntCeiling(float p)
        {
            return (int)Math.Ceiling(p);
        }

        /// <summary>
        /// A Val of 0 returns Zero and a Val of 1 returns One. For example, Val 0.25 between 10 and
        /// 20 gives 12.5, and values outside 0..1 extrapolate past the ends.
        /// </summary>
        public static float Lerp(float Zero, float One, float Val)
        {
            return Zero * (1f - Val) + One * Val;
        }

        public static float POW(float Base, float Power)
        {
            return (float)Math.Pow(Base, Power);
        }
    }
}
