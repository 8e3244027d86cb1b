/*
 * Reads and writes a binary layout with BinaryWriter and BinaryReader. An array is stored as an
 * Int32 count followed by its elements, and a count of -1 stands for a null array. Jagged arrays
 * nest that same layout for each inner array. Vectors are stored as consecutive floats and colours
 * as four components. Matrices use a compact form: two 16-bit masks mark the elements that are
 * exactly 0 or exactly 1, and only the other elements follow as floats. Nothing in the stream
 * records a type, so reads must come in the same order and with the same types as the writes.
 */
using System;
using System.Collections.Generic;

using Base3DWrappers;

namespace Utilities
{
    public static class SerialUtilities
    {
        #region float[]

        /// <summary>
        /// Layout is the count followed by 4 bytes per float. Null writes -1 and an empty array
        /// writes 0, so a reader can tell null and empty apart.
        /// </summary>
        public static void Write(System.IO.BinaryWriter bwriter, float[] array)
        {
            if (array == null) {
                bwriter.Write(-1);
                return;
            }

            bwriter.Write(array.Length);
            for (int i = 0; i < array.Length; i++) {
                bwriter.Write(array[i]);
            }
        }

        public static void Write(System.IO.BinaryWriter bwriter, int[] array)
        {
            if (array == null) {
                bwriter.Write(-1);
                return;
            }

            bwriter.Write(array.Length);
            for (int i = 0; i < array.Length; i++) {
                bwriter.Write(array[i]);
            }
        }

        /// <summary>
        /// Same layout as the float version, with 2 bytes per element.
        /// </summary>
        public static void Write(System.IO.BinaryWriter bwriter, short[] array)
        {
            if (array == null) {
                bwriter.Write(-1);
                return;
            }

            bwriter.Write(array.Length);
            for (int i = 0; i < array.Length; i++) {
                bwriter.Write(array[i]);
            }
        }

        /// <summary>
        /// Same layout again, with 1 byte per element after the 4-byte count.
        /// </summary>
        public static void Write(System.IO.BinaryWriter bwriter, byte[] array)
        {
            if (array == null) {
                bwriter.Write(-1);
                return;
            }

            bwriter.Write(array.Length);
            for (int i = 0; i < array.Length; i++) {
                bwriter.Write(array[i]);
            }
        }

        /// <summary>
        /// Each element is preceded by a bool that says whether it is present. A present string is
        /// then written with BinaryWriter's length-prefixed encoding, so null entries survive a
        /// round trip.
        /// </summary>
        public static void Write(System.IO.BinaryWriter bwriter, string[] array)
        {
            if (array == null) {
                bwriter.Write(-1);
                return;
            }

            bwriter.Write(array.Length);
            for (int i = 0; i < array.Length; i++) {
                if (array[i] == null) {
                    bwriter.Write(false);
                } else {
                    bwriter.Write(true);
                    bwriter.Write(array[i]);
                }
            }
        }

        /// <summary>
        /// Each matrix uses the compact mask form. Elements must be non-null, because, unlike
        /// strings, there is no presence flag.
        /// </summary>
        public static void Write(System.IO.BinaryWriter bwriter, MatrixClass[] array)
        {
            if (array == null) {
                bwriter.Write(-1);
                return;
            }

            bwriter.Write(array.Length);
            for (int i = 0; i < array.Length; i++) {
                Write(bwriter, array[i]);
            }
        }

        public static void Write(System.IO.BinaryWriter bwriter, Vector2Class[] array)
        {
            if (array == null) {
                bwriter.Write(-1);
                return;
            }

            bwriter.Write(array.Length);
            for (int i = 0; i < array.Length; i++) {
                Write(bwriter, array[i]);
            }
        }

        public static void Write(System.IO.BinaryWriter bwriter, Vector3Class[] array)
        {
            if (array == null) {
                bwriter.Write(-1);
                return;
            }

            bwriter.Write(array.Length);
            for (int i = 0; i < array.Length; i++) {
                Write(bwriter, array[i]);
            }
        }

        /// <summary>
        /// The outer count is followed by each inner array in its own count-prefixed layout, so a
        /// null inner array is written as -1.
        /// </summary>
        public static void Write(System.IO.BinaryWriter bwriter, int[][] array)
        {
            if (array == null) {
                bwriter.Write(-1);
                return;
            }

            bwriter.Write(array.Length);
            for (int i = 0; i < array.Length; i++) {
                Write(bwriter, array[i]);
            }
        }

        public static void Write(System.IO.BinaryWriter bwriter, float[][] array)
        {
            if (array == null) {
                bwriter.Write(-1);
                return;
            }

            bwriter.Write(array.Length);
            for (int i = 0; i < array.Length; i++) {
                Write(bwriter, array[i]);
            }
        }

        public static void Write(System.IO.BinaryWriter bwriter, short[][] array)
        {
            if (array == null) {
                bwriter.Write(-1);
                return;
            }

            bwriter.Write(array.Length);
            for (int i = 0; i < array.Length; i++) {
                Write(bwriter, array[i]);
            }
        }

        public static void Write(System.IO.BinaryWriter bwriter, byte[][] array)
        {
            if (array == null) {
                bwriter.Write(-1);
                return;
            }

            bwriter.Write(array.Length);
            for (int i = 0; i < array.Length; i++) {
                Write(bwriter, array[i]);
            }
        }

        /// <summary>
        /// Writes the components in the order A, R, G, B. ReadColor consumes four bytes in that
        /// same order.
        /// </summary>
        public static void Write(System.IO.BinaryWriter bwriter, ColorClass Color)
        {
            bwriter.Write(Color.A);
            bwriter.Write(Color.R);
            bwriter.Write(Color.G);
            bwriter.Write(Color.B);
        }

        /// <summary>
        /// Any negative count, not just -1, gives null. A count of 0 gives an empty array.
        /// </summary>
        public static float[] ReadFloatArray(System.IO.BinaryReader breader)
        {
            int Count = breader.ReadInt32();
            if (Count < 0) {
                return null;
            }

            float[] array = new float[Count];
            for (int i = 0; i < Count; i++) {
                array[i] = breader.ReadSingle();
            }

            return array;
        }

        /// <summary>
        /// Fills an existing array in place. The stored count must equal Result.Length, otherwise
        /// it throws. A null marker (-1) therefore always throws here.
        /// </summary>
        public static void ReadFloatArray(System.IO.BinaryReader breader, float[] Result)
        {
            int Count = breader.ReadInt32();
            if (Count != Result.Length) {
                throw new Exception("serial Logic Error d8y9");
            }
            for (int i = 0; i < Count; i++) {
                Result[i] = breader.ReadSingle();
            }
        }

        public static int[] ReadIntArray(System.IO.BinaryReader breader)
        {
            int Count = breader.ReadInt32();
            if (Count < 0) {
                return null;
            }

            int[] array = new int[Count];
            for (int i = 0; i < Count; i++) {
                array[i] = breader.ReadInt32();
            }

            return array;
        }

        public static short[] ReadShortArray(System.IO.BinaryReader breader)
        {
            int Count = breader.ReadInt32();
            if (Count < 0) {
                return null;
            }

            short[] array = new short[Count];
            for (int i = 0; i < Count; i++) {
                array[i] = breader.ReadInt16();
            }

            return array;
        }

        /// <summary>
        /// Fills an existing short array in place and throws when the stored count differs from
        /// Result.Length.
        /// </summary>
        public static void ReadShortArray(System.IO.BinaryReader breader, short[] Result)
        {
            int Count = breader.ReadInt32();
            if (Count != Result.Length) {
                throw new Exception("serial Logic Error d8y9");
            }
            for (int i = 0; i < Count; i++) {
                Result[i] = breader.ReadInt16();
            }
        }

        public static byte[] ReadByteArray(System.IO.BinaryReader breader)
        {
            int Count = breader.ReadInt32();
            if (Count < 0) {
                return null;
            }

            byte[] array = new byte[Count];
            for (int i = 0; i < Count; i++) {
                array[i] = breader.ReadByte();
            }

            return array;
        }

        /// <summary>
        /// Elements whose presence flag is false are left null, which mirrors Write(string[]).
        /// </summary>
        public static string[] ReadStringArray(System.IO.BinaryReader breader)
        {
            int Count = breader.ReadInt32();
            if (Count < 0) {
                return null;
            }

            string[] array = new string[Count];
            for (int i = 0; i < Count; i++) {
                if (breader.ReadBoolean()) {
                    array[i] = breader.ReadString();
                }
            }

            return array;
        }

        /// <summary>
        /// Each element is read with the mask-compacted matrix format.
        /// </summary>
        public static MatrixClass[] ReadMatrixArray(System.IO.BinaryReader breader)
        {
            int Count = breader.ReadInt32();
            if (Count < 0) {
                return null;
            }

            MatrixClass[] array = new MatrixClass[Count];
            for (int i = 0; i < Count; i++) {
                array[i] = ReadMatrix(breader);
            }

            return array;
        }

        /// <summary>
        /// Each element takes two floats, matching Write(Vector2Class[]).
        /// </summary>
        public static Vector2Class[] ReadVector2Array(System.IO.BinaryReader breader)
        {
            int Count = breader.ReadInt32();
            if (Count < 0) {
                return null;
            }

            Vector2Class[] array = new Vector2Class[Count];
            for (int i = 0; i < Count; i++) {
                array[i] = ReadVector2(breader);
            }

            return array;
        }

        public static Vector3Class[] ReadVector3Array(System.IO.BinaryReader breader)
        {
            int Count = breader.ReadInt32();
            if (Count < 0) {
                return null;
            }

            Vector3Class[] array = new Vector3Class[Count];
            for (int i = 0; i < Count; i++) {
                array[i] = ReadVector3(breader);
            }

            return array;
        }

        /// <summary>
        /// Each inner array goes through ReadFloatArray, so an inner -1 comes back as a null row.
        /// </summary>
        public static float[][] ReadFloatDoubleArray(System.IO.BinaryReader breader)
        {
            int Count = breader.ReadInt32();
            if (Count < 0) {
                return null;
            }

            float[][] array = new float[Count][];
            for (int i = 0; i < Count; i++) {
                array[i] = ReadFloatArray(breader);
            }

            return array;
        }

        public static int[][] ReadIntDoubleArray(System.IO.BinaryReader breader)
        {
            int Count = breader.ReadInt32();
            if (Count < 0) {
                return null;
            }

            int[][] array = new int[Count][];
            for (int i = 0; i < Count; i++) {
                array[i] = ReadIntArray(breader);
            }

            return array;
        }

        public static short[][] ReadShortDoubleArray(System.IO.BinaryReader breader)
        {
            int Count = breader.ReadInt32();
            if (Count < 0) {
                return null;
            }

            short[][] array = new short[Count][];
            for (int i = 0; i < Count; i++) {
                array[i] = ReadShortArray(breader);
            }

            return array;
        }

        #endregion

        #region Vector3

        /// <summary>
        /// Three floats in X, Y, Z order (12 bytes), with no null marker.
        /// </summary>
        public static void Write(System.IO.BinaryWriter bwriter, Vector3Class vector)
        {
            bwriter.Write(vector.X);
            bwriter.Write(vector.Y);
            bwriter.Write(vector.Z);
        }

        #endregion

        #region Vector4

        /// <summary>
        /// Four floats in X, Y, Z, W order.
        /// </summary>
        public static void Write(System.IO.BinaryWriter bwriter, Vector4Class vector)
        {
            bwriter.Write(vector.X);
            bwriter.Write(vector.Y);
            bwriter.Write(vector.Z);
            bwriter.Write(vector.W);
        }

        #endregion

        #region Vector2

        /// <summary>
        /// Two floats in X, Y order.
        /// </summary>
        public static void Write(System.IO.BinaryWriter bwriter, Vector2Class vector)
        {
            bwriter.Write(vector.X);
            bwriter.Write(vector.Y);
        }

        #endregion

        #region Vector3

        public static Vector3Class ReadVector3(System.IO.BinaryReader breader)
        {
            // C# evaluates arguments left to right, so the three reads fill X, Y and Z in stream
            // order.
            return Vector3Class.Create(breader.ReadSingle(), breader.ReadSingle(), breader.ReadSingle());
        }
        
        public static void ReadVector3(System.IO.BinaryReader breader, Vector3Class Result)
        {
            // Fills an existing vector instead of creating a new one.
            Result.SetValue(breader.ReadSingle(), breader.ReadSingle(), breader.ReadSingle());
        }

        #endregion

        #region Vector4

        public static Vector4Class ReadVector4(System.IO.BinaryReader breader)
        {
            return new Vector4Class(breader.ReadSingle(), breader.ReadSingle(), breader.ReadSingle(), breader.ReadSingle());
        }

        public static void ReadVector4(System.IO.BinaryReader breader, Vector4Class Result)
        {
            // Also relies on left-to-right argument evaluation to keep the X, Y, Z, W order.
            Result.SetValue(breader.ReadSingle(), breader.ReadSingle(), breader.ReadSingle(), breader.ReadSingle());
        }

        #endregion

        #region Vector2

        public static Vector2Class ReadVector2(System.IO.BinaryReader breader)
        {
            return new Vector2Class(breader.ReadSingle(), breader.ReadSingle());
        }

        public static void ReadVector2(System.IO.BinaryReader breader, Vector2Class Result)
        {
            Result.SetValue(breader.ReadSingle(), breader.ReadSingle());
        }

        #endregion

        #region Colour

        public static ColorClass ReadColor(System.IO.BinaryReader breader)
        {
            ColorClass Result = new ColorClass();
            ReadColor(breader, Result);

            return Result;
        }

        public static void ReadColor(System.IO.BinaryReader breader, ColorClass Result)
        {
            // Passes the four bytes to SetValue in the order they were written: A, R, G, B.
            Result.SetValue(breader.ReadByte(), breader.ReadByte(), breader.ReadByte(), breader.ReadByte());
        }

        #endregion

        #region MatrixClass

        /// <summary>
        /// Elements M11 to M44, in row order, map to bits 0 to 15. Example: an identity matrix
        /// gives ones = 0x8421 (bits 0, 5, 10, 15), zeros = 0x7BDE and no floats, which is 4 bytes
        /// instead of 64. A pure translation adds only one float for each non-0/1 component of the
        /// translation.
        /// </summary>
        public static void Write(System.IO.BinaryWriter bwriter, MatrixClass matrix)
        {
            ushort ones = 0;
            ushort zeros = 0;
            // The other values are buffered because both masks must be written before them, and
            // the masks are complete only after all 16 elements have been checked.
            List<float> Vals = new List<float>(16);

            int count = 0;
            float val = matrix.M11;
            if (SubWriteMatrix(ref ones, ref zeros, val, count)) {
                Vals.Add(val);
            }
            count++;
            val = matrix.M12;
            if (SubWriteMatrix(ref ones, ref zeros, val, count)) {
                Vals.Add(val);
            }
            count++;
            val = matrix.M13;
            if (SubWriteMatrix(ref ones, ref zeros, val, count)) {
                Vals.Add(val);
            }
            count++;
            val = matrix.M14;
            if (SubWriteMatrix(ref ones, ref zeros, val, count)) {
                Vals.Add(val);
            }
            count++;
            val = matrix.M21;
            if (SubWriteMatrix(ref ones, ref zeros, val, count)) {
                Vals.Add(val);
            }
            count++;
            val = matrix.M22;
            if (SubWriteMatrix(ref ones, ref zeros, val, count)) {
                Vals.Add(val);
            }
            count++;
            val = matrix.M23;
            if (SubWriteMatrix(ref ones, ref zeros, val, count)) {
                Vals.Add(val);
            }
            count++;
            val = matrix.M24;
            if (SubWriteMatrix(ref ones, ref zeros, val, count)) {
                Vals.Add(val);
            }
            count++;
            val = matrix.M31;
            if (SubWriteMatrix(ref ones, ref zeros, val, count)) {
                Vals.Add(val);
            }
            count++;
            val = matrix.M32;
            if (SubWriteMatrix(ref ones, ref zeros, val, count)) {
                Vals.Add(val);
            }
            count++;
            val = matrix.M33;
            if (SubWriteMatrix(ref ones, ref zeros, val, count)) {
                Vals.Add(val);
            }
            count++;
            val = matrix.M34;
            if (SubWriteMatrix(ref ones, ref zeros, val, count)) {
                Vals.Add(val);
            }
            count++;
            val = matrix.M41;
            if (SubWriteMatrix(ref ones, ref zeros, val, count)) {
                Vals.Add(val);
            }
            count++;
            val = matrix.M42;
            if (SubWriteMatrix(ref ones, ref zeros, val, count)) {
                Vals.Add(val);
            }
            count++;
            val = matrix.M43;
            if (SubWriteMatrix(ref ones, ref zeros, val, count)) {
                Vals.Add(val);
            }
            count++;
            val = matrix.M44;
            if (SubWriteMatrix(ref ones, ref zeros, val, count)) {
                Vals.Add(val);
            }
            count++;

            // Zeros first, then ones: ReadMatrix reads the masks in this order.
            bwriter.Write(zeros);
            bwriter.Write(ones);
            foreach (float currentVal in Vals)
            {
                bwriter.Write(currentVal);
            }
        }

        /// <summary>
        /// Sets bit offset in zeros or in ones, and returns true only when the value must be stored
        /// as a float. The comparison is exact, so 0.9999f is stored in full. Because -0.0f ==
        /// 0.0f, negative zero is stored as a mask bit and reads back as 0. NaN fails both tests
        /// and is written as a float.
        /// </summary>
        private static bool SubWriteMatrix(ref ushort ones, ref ushort zeros, float val, int offset)
        {
            // offset runs from 0 to 15, so the bit always fits in a ushort.
            ushort mask = (ushort)(1 << offset);
            if (val == 0.0f) {
                zeros |= mask;
            }
            else if (val == 1.0f) {
                ones |= mask;
            }
            else {
                return true;
            }

            return false;
        }

        public static MatrixClass ReadMatrix(System.IO.BinaryReader breader)
        {
            MatrixClass matrix = MatrixClass.CreateFromZero();
            ReadMatrix(breader, matrix);

            return matrix;
        }

        /// <summary>
        /// Elements must be read in the same M11 to M44 order the writer used. Each one is either a
        /// mask constant or the next float in the stream, so a wrong order would shift every float
        /// that follows.
        /// </summary>
        public static void ReadMatrix(System.IO.BinaryReader breader, MatrixClass matrix)
        {
            ushort zeros = breader.ReadUInt16();
            ushort ones = breader.ReadUInt16();

            int MaskValue = 0;
            matrix.M11 = SubReadMatrix(MaskValue, zeros, ones, breader); MaskValue++;
            matrix.M12 = SubReadMatrix(MaskValue, zeros, ones, breader); MaskValue++;
            matrix.M13 = SubReadMatrix(MaskValue, zeros, ones, breader); MaskValue++;
            matrix.M14 = SubReadMatrix(MaskValue, zeros, ones, breader); MaskValue++;
            matrix.M21 = SubReadMatrix(MaskValue, zeros, ones, breader); MaskValue++;
            matrix.M22 = SubReadMatrix(MaskValue, zeros, ones, breader); MaskValue++;
            matrix.M23 = SubReadMatrix(MaskValue, zeros, ones, breader); MaskValue++;
            matrix.M24 = SubReadMatrix(MaskValue, zeros, ones, breader); MaskValue++;
            matrix.M31 = SubReadMatrix(MaskValue, zeros, ones, breader); MaskValue++;
            matrix.M32 = SubReadMatrix(MaskValue, zeros, ones, breader); MaskValue++;
            matrix.M33 = SubReadMatrix(MaskValue, zeros, ones, breader); MaskValue++;
            matrix.M34 = SubReadMatrix(MaskValue, zeros, ones, breader); MaskValue++;
            matrix.M41 = SubReadMatrix(MaskValue, zeros, ones, breader); MaskValue++;
            matrix.M42 = SubReadMatrix(MaskValue, zeros, ones, breader); MaskValue++;
            matrix.M43 = SubReadMatrix(MaskValue, zeros, ones, breader); MaskValue++;
            matrix.M44 = SubReadMatrix(MaskValue, zeros, ones, breader); MaskValue++;
        }

        /// <summary>
        /// The zeros bit is checked first. The writer never sets both bits for one element, because
        /// it uses an if/else-if.
        /// </summary>
        private static float SubReadMatrix(int offset, ushort zeros, ushort ones, System.IO.BinaryReader breader)
        {
            ushort mask = (ushort)(1 << offset);
            if ((zeros & mask) != 0) {
                return 0;
            }

            if ((ones & mask) != 0) {
                return 1;
            }

            return breader.ReadSingle();
        }

        #endregion
    }
}
