/*
 * Checks the math wrappers against hand-worked values. The matrix cases cover multiply order,
 * coordinate versus normal transforms, axis rows, inversion and the perspective divide. The other
 * cases cover a quaternion built from a matrix, cross product, distances and equality operators
 * with null. The last case covers plane distance, closest point, reflection and box tests. Each
 * case builds its inputs with Create or the SetAs calls and compares floats at four decimal
 * places.
 */
using Base3DWrappers;
using Xunit;

namespace VexxAndSilence.Tests
{
    /// <summary>
    /// 010 math wrappers against known values.
    /// </summary>
    public class WrapperTests
    {
        /// <summary>
        /// Assert.Equal with precision 4 rounds both values to four decimals, so float error below
        /// that passes.
        /// </summary>
        internal static void AssertVector(float X, float Y, float Z, Vector3Class Actual)
        {
            Assert.Equal(X, Actual.X, 4);
            Assert.Equal(Y, Actual.Y, 4);
            Assert.Equal(Z, Actual.Z, 4);
        }

        [Fact]
        public void MatrixRotatesThenTranslatesInMultiplyOrderAndInverts()
        {
            MatrixClass rotation = MatrixClass.Create();
            // A +90 degree turn about Y takes (1,0,0) to (0,0,-1): x' = x cos + z sin = 0 and z' =
            // -x sin + z cos = -1.
            rotation.SetAs_RotationY((float)System.Math.PI / 2);
            MatrixClass translation = MatrixClass.Create();
            translation.SetAs_Translation(5, 0, 0);

            Vector3Class v = Vector3Class.Create(1, 0, 0);
            v.TransformCoordinate(rotation);
            AssertVector(0, 0, -1, v);

            // row vectors: A * B applies A first
            MatrixClass world = MatrixClass.Create();
            // Rotate first, then translate: (0,0,-1) plus (5,0,0) gives (5,0,-1).
            world.SetAs_Multiply(rotation, translation);
            v.SetValue(1, 0, 0);
            v.TransformCoordinate(world);
            AssertVector(5, 0, -1, v);
            MatrixClass other = MatrixClass.Create();
            // Translate first, then rotate: (6,0,0) turned about Y gives (0,0,-6), so swapping the
            // operands changes the result.
            other.SetAs_Multiply(translation, rotation);
            v.SetValue(1, 0, 0);
            v.TransformCoordinate(other);
            AssertVector(0, 0, -6, v);

            // normals ignore the translation; axis 0..2 are the rows, axis 3 the translation
            v.SetValue(1, 0, 0);
            v.TransformNormal(world);
            AssertVector(0, 0, -1, v);
            world.getAxisVector(0, v);
            AssertVector(0, 0, -1, v);
            world.getAxisVector(3, v);
            AssertVector(5, 0, 0, v);

            // inverse, also in place
            MatrixClass inverse = MatrixClass.Create();
            // The inverse removes the translation to give (0,0,-1), then turns that back to
            // (1,0,0).
            inverse.SetAs_Inverse(world);
            v.SetValue(5, 0, -1);
            v.TransformCoordinate(inverse);
            AssertVector(1, 0, 0, v);
            world.Invert();
            Assert.True(MatrixClass.Diff(world, inverse) < 1e-5f);
        }

        [Fact]
        public void TransformCoordinateDividesByW()
        {
            MatrixClass projection = MatrixClass.Create();
            // A 90-degree field of view with aspect 1 gives an x scale of cot 45° = 1. Near is 1
            // and far is 100.
            projection.SetAs_PerspectiveFov((float)System.Math.PI / 2, 1, 1, 100);

            Vector3Class v = Vector3Class.Create(0, 0, -1);
            v.TransformCoordinate(projection);
            // A point on the near plane has w = 1 and maps to depth 0.
            AssertVector(0, 0, 0, v);
            v.SetValue(10, 0, -10);
            v.TransformCoordinate(projection);
            // Here w is -z = 10, so x = 10 / 10 = 1, the right edge of the view.
            Assert.Equal(1, v.X, 4);
        }

        [Fact]
        public void QuaternionFromRotationMatrix()
        {
            MatrixClass rotation = MatrixClass.Create();
            rotation.SetAs_RotationY((float)System.Math.PI / 2);
            QuaternionClass q = new QuaternionClass();
            q.SetAs_RotationMatrix(rotation);

            // A 90-degree turn about Y is (0, sin 45°, 0, cos 45°), and both sine and cosine equal
            // √0.5.
            float half = (float)System.Math.Sqrt(0.5);
            Assert.Equal(0, q.X, 4);
            Assert.Equal(half, q.Y, 4);
            Assert.Equal(0, q.Z, 4);
            Assert.Equal(half, q.W, 4);
        }

        [Fact]
        public void VectorCrossOrderXZDistanceAndEquality()
        {
            Vector3Class result = Vector3Class.Create();
            result.SetAs_Cross(Vector3Class.Create(1, 0, 0), Vector3Class.Create(0, 1, 0));
            AssertVector(0, 0, 1, result);

            float distance;
            Vector3Class a = Vector3Class.Create(0, 0, 0);
            Vector3Class b = Vector3Class.Create(3, 10, 4);
            // XZDistance drops Y: sqrt(3² + 4²) = 5. Distance keeps it: sqrt(9 + 100 + 16).
            Vector3Class.XZDistance(a, b, out distance);
            Assert.Equal(5, distance, 4);
            Vector3Class.Distance(a, b, out distance);
            Assert.Equal((float)System.Math.Sqrt(125), distance, 4);

            // value equality, and null checks as the game writes them (`tangent != null`)
            Assert.True(a == Vector3Class.Create(0, 0, 0));
            // Comparing an instance with null must give inequality without throwing. Two null
            // operands compare equal.
            Assert.True(new Vector4Class() != null);
            Assert.False(MatrixClass.CreateFromIdentity() == null);
            Assert.True((ColorClass)null == null);
        }

        [Fact]
        public void PlaneDistanceClosestPointMirrorAndBoxSide()
        {
            PlaneClass plane = new PlaneClass();
            plane.SetFromPointNormal(Vector3Class.Create(0, 2, 0), Vector3Class.Create(0, 1, 0));

            Vector3Class point = Vector3Class.Create(3, 5, 1);
            // The plane is y - 2 = 0, so Dot is the signed distance 5 - 2 = 3. The closest point
            // keeps X and Z and sets y = 2.
            Assert.Equal(3, plane.Dot(point), 4);
            Vector3Class closest = Vector3Class.Create();
            plane.ClosestPoint(point, closest);
            AssertVector(3, 2, 1, closest);

            // the mirror of a reflection plane, as the camera's Reflect takes it
            MatrixClass mirror = MatrixClass.Create();
            // Reflecting across y = 2 maps y to 4 - y, so 5 becomes -1.
            mirror.SetAs_Reflection(plane);
            Vector3Class reflected = Vector3Class.Create(3, 5, 1);
            reflected.TransformCoordinate(mirror);
            AssertVector(3, -1, 1, reflected);

            // a box is "inside" unless it lies wholly on the normal's side
            Assert.False(plane.BoundingBoxInside(Vector3Class.Create(0, 3, 0), Vector3Class.Create(1, 4, 1)));
            // The box before spans y 3..4, wholly above the plane. This one spans 1..3 and
            // straddles it.
            Assert.True(plane.BoundingBoxInside(Vector3Class.Create(0, 1, 0), Vector3Class.Create(1, 3, 1)));
            // Invert flips the normal, so the same point's distance becomes -3.
            plane.Invert();
            Assert.Equal(-3, plane.Dot(point), 4);
        }
    }
}
