/*
 * Each test calls the utilities directly with small hand-picked values whose results can be worked
 * out by hand, without the running game, so this class is not in the "Game" collection. Vector
 * results go through WrapperTests.AssertVector, and Quadrant is tested through BoxQuadrant, a
 * subclass that keeps its items as min–max pairs in a list.
 */
using System.Collections.Generic;
using Base3DWrappers;
using Utilities;
using Xunit;

namespace VexxAndSilence.Tests
{
    /// <summary>
    /// 009 utilities: rotation angles, intersection, distance, frustum, matrix blending, ExtendableArray, Quadrant.
    /// </summary>
    public class LibrariesTests
    {
        private static readonly float PI = (float)System.Math.PI;

        [Fact]
        public void RotationTurnsTheShortWayAndFacingRoundTrips()
        {
            // -PI/2 wraps up by a full turn to 3PI/2.
            Assert.Equal(3 * PI / 2, Rotation.NormalizeAngle(-PI / 2), 4);
            // 0.1 and 2PI - 0.1 lie 0.2 apart across zero, not 2PI - 0.2 apart.
            Assert.Equal(0.2f, Rotation.FindMinimumDifference(0.1f, 2 * PI - 0.1f), 4);

            // from 0.1 towards -0.1 the short way is down; within one step it snaps
            Assert.Equal(0.05f, Rotation.UpdateRotation(1, 0.05f, 0.1f, 2 * PI - 0.1f), 4);
            // The target is passed as -0.1 and comes back as 2PI - 0.1, already wrapped.
            Assert.Equal(2 * PI - 0.1f, Rotation.UpdateRotation(1, 0.5f, 0.1f, -0.1f), 4);

            // the game's turn: facing angle of a direction, then back to the direction (every quadrant)
            Vector3Class facing = Vector3Class.Create();
            // One direction in each quadrant of the XZ plane plus the +Z axis at length 2, so the
            // radius is carried back as well as the angle.
            foreach (Vector3Class direction in new[] { Vector3Class.Create(1, 0, 1), Vector3Class.Create(-1, 0, 1), Vector3Class.Create(-1, 0, -1), Vector3Class.Create(1, 0, -1), Vector3Class.Create(0, 0, 2) })
            {
                float radius;
                Vector3Class.Length(direction, out radius);
                Rotation.GetXZFacingVector(Rotation.Horizantal_Rotation(direction), radius, facing);
                WrapperTests.AssertVector(direction.X, 0, direction.Z, facing);
            }

            // (0, 1, 1) rises at 45°; (0, -1, 1) falls at 45° and comes back as 2PI - PI/4 rather
            // than a negative angle.
            Assert.Equal(PI / 4, Rotation.Vertical_Rotation(Vector3Class.Create(0, 1, 1), Vector3Class.Create()), 4);
            Assert.Equal(2 * PI - PI / 4, Rotation.Vertical_Rotation(Vector3Class.Create(0, -1, 1), Vector3Class.Create()), 4);
        }

        [Fact]
        public void YawPitchRollDecomposesBackAndAlignsToXZConstraint()
        {
            Vector3Class angles = Vector3Class.Create(0.3f, 0.5f, -0.2f); // pitch, yaw, roll
            MatrixClass rotation = MatrixClass.Create();
            Rotation.GetYawPitchRollMatrix(angles, rotation);
            Vector3Class result = Vector3Class.Create();
            Rotation.DecomposeYawPitchRoll(rotation, result);
            WrapperTests.AssertVector(0.3f, 0.5f, -0.2f, result);

            // Against a constraint along x the vector keeps x and y and loses z; against one along
            // y it keeps only y.
            Rotation.XZAlignVector(Vector3Class.Create(3, 7, 4), Vector3Class.Create(2, 0, 0), result);
            WrapperTests.AssertVector(3, 7, 0, result);
            Rotation.XZAlignVector(Vector3Class.Create(3, 7, 4), Vector3Class.Create(0, 1, 0), result);
            WrapperTests.AssertVector(0, 7, 0, result);
        }

        [Fact]
        public void SRTMatrixDecomposesAndBlendWeightsTheFirst()
        {
            MatrixClass srt = MatrixClass.Create();
            // Scale (2, 3, 4), rotation (0.2, 0.4, 0.1) and translation (5, 6, 7) are built into
            // one matrix and read back unchanged.
            MatrixUtilities.GetSRTMatrix(Vector3Class.Create(2, 3, 4), Vector3Class.Create(0.2f, 0.4f, 0.1f), Vector3Class.Create(5, 6, 7), srt);
            Vector3Class scale = Vector3Class.Create(), rotation = Vector3Class.Create(), translation = Vector3Class.Create();
            MatrixUtilities.DecomposeSRTMatrix(srt, scale, rotation, translation);
            WrapperTests.AssertVector(2, 3, 4, scale);
            WrapperTests.AssertVector(0.2f, 0.4f, 0.1f, rotation);
            WrapperTests.AssertVector(5, 6, 7, translation);

            MatrixClass first = MatrixClass.Create(), second = MatrixClass.Create(), blended = MatrixClass.Create();
            first.SetAs_Translation(4, 0, 0);
            second.SetAs_Translation(0, 0, 0);
            // The weight goes to the first matrix: 4 × 0.25 + 0 × 0.75 = 1.
            MatrixUtilities.BlendMatrices(first, second, 0.25f, blended);
            Assert.Equal(1, blended.M41, 4);
            // A weight of 1.5 gives 4, the same as a weight of 1.
            MatrixUtilities.BlendMatrices(first, second, 1.5f, blended);
            Assert.Equal(4, blended.M41, 4);
        }

        [Fact]
        public void PointInTriangleChecksAllThreeEdges()
        {
            Vector2Class p0 = new Vector2Class(0, 0), p1 = new Vector2Class(1, 0), p2 = new Vector2Class(0, 1);
            Assert.True(Intersection.IsInTriangle(0.2f, 0.2f, p0, p1, p2));
            Assert.False(Intersection.IsInTriangle(2, 0.2f, p0, p1, p2));   // outside the box
            Assert.False(Intersection.IsInTriangle(0.9f, 0.9f, p0, p1, p2)); // in the box, beyond edge p1-p2
        }

        [Fact]
        public void ScreenPointAtDistanceAndFrustumCulling()
        {
            MatrixClass view = MatrixClass.Create(), projection = MatrixClass.Create(), viewProjection = MatrixClass.Create();
            // Eye at the origin looking down -z, 90° field of view, aspect 1, near plane 1, far
            // plane 100.
            view.SetAs_LookAt(Vector3Class.Create(0, 0, 0), Vector3Class.Create(0, 0, -1), Vector3Class.Create(0, 1, 0));
            projection.SetAs_PerspectiveFov(PI / 2, 1, 1, 100);
            viewProjection.SetAs_Multiply(view, projection);

            MatrixClass inverse = MatrixClass.Create();
            inverse.SetAs_Inverse(viewProjection);
            Vector3Class result = Vector3Class.Create();
            // Get3DPosition takes the screen point, here the centre, and the inverse of the
            // view-projection, and maps it back into the world.
            Distance.Get3DPosition(new Vector2Class(0, 0), 5, inverse, result);
            WrapperTests.AssertVector(0, 0, -6, result); // 5 beyond the near plane, straight ahead

            Frustrum frustrum = new Frustrum();
            frustrum.Update(viewProjection);
            // At z = -10 the 90° view is 10 wide to each side: (20, 0, -10) is outside, a box
            // spanning x from 9 to 12 crosses the edge and counts as inside, a box at x = 30 does
            // not, and a sphere at z = -200 lies beyond the far plane.
            Assert.True(frustrum.PointInside(Vector3Class.Create(0, 0, -10)));
            Assert.False(frustrum.PointInside(Vector3Class.Create(0, 0, 10)));
            Assert.False(frustrum.PointInside(Vector3Class.Create(20, 0, -10)));
            Assert.True(frustrum.BoundingBoxInside(Vector3Class.Create(9, -1, -11), Vector3Class.Create(12, 1, -9)));
            Assert.False(frustrum.BoundingBoxInside(Vector3Class.Create(30, -1, -11), Vector3Class.Create(31, 1, -9)));
            Assert.False(frustrum.SphereInside(Vector3Class.Create(0, 0, -200), 1));
        }

        [Fact]
        public void ExtendableArrayGrowsKeepingItems()
        {
            ExtendableArray<int> array = new ExtendableArray<int>();
            for (int i = 0; i < 5; i++)
            {
                array.Add(i);
            }
            Assert.Equal(5, array.Count);
            Assert.Equal(8, array.BaseArray.Length); // 0 -> 4 -> 8
            // AddRange appends and Insert at 0 moves every item one place up, keeping order.
            array.AddRange(new List<int> { 5, 6, 7, 8 });
            array.Insert(0, 42);
            Assert.Equal(new[] { 42, 0, 1, 2, 3, 4, 5, 6, 7, 8 }, array.ToArray());

            // RemoveObj removes by value: 3 goes, though index 3 holds 2.
            array.RemoveObj(3);
            array.RemoveObj(99); // not held: nothing goes
            Assert.Equal(8, array.RemoveFromTail());
            array.Sort((a, b) => b.CompareTo(a));
            Assert.Equal(new[] { 42, 7, 6, 5, 4, 2, 1, 0 }, array.ToArray());
        }

        [Fact]
        public void ExtendableArrayClearKeepsStorageAndClearAndNullWipesIt()
        {
            ExtendableArray<string> array = new ExtendableArray<string>(2);
            array.Add("a");
            array.Add("b");
            // Clear only resets Count: "a" stays in storage, yet ContainsObj no longer finds it.
            array.Clear();
            Assert.Equal(0, array.Count);
            Assert.Equal("a", array.BaseArray[0]);
            Assert.False(array.ContainsObj("a"));

            array.SetLength(2);
            // ClearAndNull, passed null, writes null into both slots as well as setting Count to
            // 0.
            array.ClearAndNull(null);
            Assert.Equal(0, array.Count);
            Assert.Equal(new string[] { null, null }, array.BaseArray);
        }

        /// <summary>
        /// MaxItemsPerQuad of 2 makes the third item split a quadrant. CreateNewQuadrant makes the
        /// halves BoxQuadrants, which the cast in Add needs; MergeWithSubQuad copies a half's items
        /// up; ReInsertItems swaps in an empty list and adds each old item again through Add, so it
        /// goes to whichever quadrant AddItemCheck picks.
        /// </summary>
        private class BoxQuadrant : Quadrant
        {
            public List<Vector3Class[]> Items = new List<Vector3Class[]>();

            public BoxQuadrant(Vector3Class QuadrantMin, Vector3Class QuadrantMax) : base(QuadrantMin, QuadrantMax)
            {
                MaxItemsPerQuad = 2;
            }

            protected override Quadrant CreateNewQuadrant(Vector3Class QuadrantMin, Vector3Class QuadrantMax)
            {
                return new BoxQuadrant(QuadrantMin, QuadrantMax);
            }

            protected override bool DoTrimQuadrant { get { return ItemCount == 0; } }
            protected override int ItemCount { get { return Items.Count; } }
            public int SubCount { get { return SubQuadrants.Count; } }

            protected override void MergeWithSubQuad(Quadrant SubQuad)
            {
                Items.AddRange(((BoxQuadrant)SubQuad).Items);
            }

            protected override void ReInsertItems()
            {
                List<Vector3Class[]> old = Items;
                Items = new List<Vector3Class[]>();
                foreach (Vector3Class[] item in old)
                {
                    Add(item[0].X, item[1].X);
                }
            }

            public BoxQuadrant Add(float MinX, float MaxX)
            {
                // Items are boxes from MinX to MaxX along x and 0 to 1 along y and z; AddItemCheck
                // returns the quadrant that is to hold the box.
                Vector3Class min = Vector3Class.Create(MinX, 0, 0), max = Vector3Class.Create(MaxX, 1, 1);
                BoxQuadrant target = (BoxQuadrant)AddItemCheck(min, max);
                target.Items.Add(new[] { min, max });
                return target;
            }
        }

        [Fact]
        public void QuadrantSplitsOnTheLongestAxisAndTrimsBack()
        {
            // Root is 10 long in x and 2 in y and z, so x is the longest axis and the split falls
            // at 5.
            BoxQuadrant root = new BoxQuadrant(Vector3Class.Create(0, 0, 0), Vector3Class.Create(10, 2, 2));
            Assert.Same(root, root.Add(1, 2));
            Assert.Same(root, root.Add(4, 6));
            BoxQuadrant right = root.Add(7, 8); // third item: split in two along X and re-insert

            Assert.Equal(2, root.SubCount);
            Assert.NotSame(root, right);
            Assert.Single(root.Items); // the one across the middle stays on top
            // The right half spans x from 5 to 10: it holds a 5-to-10 box whole, and a 4-to-6 box
            // only crosses it.
            Assert.True(right.ItemIsInQuadrant(Vector3Class.Create(5, 0, 0), Vector3Class.Create(10, 2, 2)));
            Assert.False(right.ItemIsInQuadrant(Vector3Class.Create(4, 0, 0), Vector3Class.Create(6, 1, 1)));
            Assert.True(right.ItemIntersectsQuadrant(Vector3Class.Create(4, 0, 0), Vector3Class.Create(6, 1, 1)));

            // an item of the right half that moved left is found through the parent
            Quadrant left = right.ReinsertItemCheck(Vector3Class.Create(1, 0, 0), Vector3Class.Create(2, 1, 1));
            Assert.NotSame(right, left);
            Assert.Same(root, left.ParentQuadrant);

            // empty the right half: trimming drops it and merges the lone left half into the root
            right.Items.Clear();
            Assert.True(root.Trim());
            Assert.Equal(0, root.SubCount);
            // The root keeps the 4-to-6 box and takes the 1-to-2 box merged up from the left half.
            Assert.Equal(2, root.Items.Count);
        }
    }
}
