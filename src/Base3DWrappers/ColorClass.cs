/*
 * Wraps an XNA Color in a mutable reference type, so every holder of one instance sees changes
 * made through SetValue or the SetAs_ methods. Constructors and SetValue overloads take alpha
 * first (A, R, G, B) and reorder the values into Color's (R, G, B, A) arguments. Overloads without
 * alpha make the color opaque. Equality compares all four channels, while IsBlack looks only at
 * the colour channels.
 */
using Microsoft.Xna.Framework;

namespace Base3DWrappers
{
    public class ColorClass
    {
        /// <summary>
        /// Public field holding the channel values; every accessor reads it and every mutator
        /// replaces it as a whole struct.
        /// </summary>
        public Color BaseColor;

        #region Constructors

        /// <summary>
        /// Defaults to opaque black: all colour channels 0, alpha 255.
        /// </summary>
        public ColorClass()
        {
            BaseColor = new Color(0, 0, 0, 255);
        }

        /// <summary>
        /// Argument order is A, R, G, B; e.g. (128, 255, 0, 0) gives red with alpha 128.
        /// </summary>
        public ColorClass(byte A, byte R, byte G, byte B)
        {
            BaseColor = new Color(R, G, B, A);
        }

        /// <summary>
        /// Takes the colour channels from Color but replaces its alpha with A.
        /// </summary>
        public ColorClass(byte A, ColorClass Color)
        {
            BaseColor = new Color(Color.R, Color.G, Color.B, A);
        }

        public ColorClass(byte R, byte G, byte B)
        {
            BaseColor = new Color(R, G, B, (byte)255);
        }

        public byte A { get { return BaseColor.A; } }
        public byte R { get { return BaseColor.R; } }
        public byte G { get { return BaseColor.G; } }
        public byte B { get { return BaseColor.B; } }

        /// <summary>
        /// Color is a struct, so this copies the value, and later changes to either instance do not
        /// affect the other.
        /// </summary>
        public ColorClass(ColorClass Color)
        {
            BaseColor = Color.BaseColor;
        }

        #endregion

        #region Equality functions

        public static bool operator !=(ColorClass left, ColorClass right)
        {
            return !(left == right);
        }

        public static bool operator ==(ColorClass left, ColorClass right)
        {
            // Two nulls are equal and a single null is unequal; otherwise all four channels, alpha
            // included, must match.
            if (ReferenceEquals(left, null) || ReferenceEquals(right, null)) return ReferenceEquals(left, right);
            return left.BaseColor == right.BaseColor;
        }

        public override string ToString()
        {
            return string.Format("Color : A-{0}, R-{1}, G-{2}, B-{3}", A, R, G, B);
        }

        #endregion

        #region Mutable functions

        public void SetValue(ColorClass Color)
        {
            BaseColor = Color.BaseColor;
        }

        public void SetValue(byte A, byte R, byte G, byte B)
        {
            BaseColor = new Color(R, G, B, A);
        }

        public void SetValue(byte A, ColorClass Color)
        {
            BaseColor = new Color(Color.R, Color.G, Color.B, A);
        }

        public void SetValue(byte R, byte G, byte B)
        {
            BaseColor = new Color(R, G, B, (byte)255);
        }
        #endregion

        #region Creational functions

        public void SetAs_White()
        {
            SetValue(255, 255, 255, 255);
        }
        public void SetAs_Black()
        {
            SetValue(255, 0, 0, 0);
        }
        public void SetAs_Red()
        {
            SetValue(255, 255, 0, 0);
        }
        public void SetAs_Green()
        {
            SetValue(255, 0, 255, 0);
        }
        public void SetAs_Blue()
        {
            SetValue(255, 0, 0, 255);
        }
        public void SetAs_Gray()
        {
            SetValue(255, 128, 128, 128);
        }
        public void SetAs_Yellow()
        {
            SetValue(255, 255, 255, 0);
        }

        /// <summary>
        /// Returns a new instance on each call, so callers may change it without touching other
        /// results.
        /// </summary>
        public static ColorClass CreateAs_White()
        {
            ColorClass baseColor = new ColorClass(255, 255, 255, 255);
            return baseColor;
        }

        public static ColorClass CreateAs_Black()
        {
            ColorClass baseColor = new ColorClass(255, 0, 0, 0);
            return baseColor;
        }


        #endregion


        /// <summary>
        /// Ignores alpha, so a fully transparent black (A 0) still counts, even though it is not ==
        /// to CreateAs_Black(), whose alpha is 255.
        /// </summary>
        public bool IsBlack()
        {
            return (R == 0 && G == 0 && B == 0);
        }
    }
}
