/*
 * Stores a mesh's triangle faces in a tree of quadrants on the Quadrant base, which picks each
 * face's node from its bounding box. Queries work in the mesh's local space: FindIntersectingFaces
 * maps another geometry's world box through the inverse of the mesh's rotation and position, then
 * walks the tree collecting faces whose boxes overlap. CalculateAABB and FetchTransformedTriangle
 * go the other way, moving local vertices out by rotation and position. Faces are numbered depth
 * first, this node's faces before each subquadrant's subtree. Instance and static vector fields
 * are scratch space reused across calls.
 */
using System;
using System.Collections.Generic;

using Base3DWrappers;
using Utilities;

namespace LanbeDex
{
    public class TrimeshQuadrant : Quadrant
    {
        List<NeoFaceData> Faces = new List<NeoFaceData>();

        public TrimeshQuadrant(Vector3Class QuadrantMin, Vector3Class QuadrantMax) : base(QuadrantMin, QuadrantMax) { }

        protected override Quadrant CreateNewQuadrant(Vector3Class QuadrantMin, Vector3Class QuadrantMax)
        {
            return new TrimeshQuadrant(QuadrantMin, QuadrantMax);
        }

        /// <summary>
        /// Counts only faces held directly in this node; FaceCount includes subquadrants.
        /// </summary>
        protected override int ItemCount { get { return Faces.Count; } }
        /// <summary>
        /// Signals the base that this node holds no faces of its own, whatever its subquadrants
        /// hold.
        /// </summary>
        protected override bool DoTrimQuadrant { get { return ItemCount == 0; } }

        protected override void MergeWithSubQuad(Quadrant SubQuad)
        {
            Faces.AddRange(((TrimeshQuadrant)SubQuad).Faces);
        }

        /// <summary>
        /// Swaps in an empty list and sends each old face back through AddItemCheck, so a face may
        /// now land in a subquadrant the base chooses instead of here.
        /// </summary>
        protected override void ReInsertItems()
        {
            List<NeoFaceData> TempFaceList = Faces;
            Faces = new List<NeoFaceData>();

            for (int i = 0; i < TempFaceList.Count; i++)
                AddItemCheck(TempFaceList[i]);
        }

        Vector3Class AddMin = Vector3Class.Create();
        Vector3Class AddMax = Vector3Class.Create();

        /// <summary>
        /// Copies the face box into scratch vectors and adds the face to whichever quadrant the
        /// base returns; the cast holds because CreateNewQuadrant makes only TrimeshQuadrant nodes.
        /// </summary>
        public void AddItemCheck(NeoFaceData Face)
        {
            AddMin.SetValue(Face.AABBMin.X, Face.AABBMin.Y, Face.AABBMin.Z);
            AddMax.SetValue(Face.AABBMax.X, Face.AABBMax.Y, Face.AABBMax.Z);

            TrimeshQuadrant Target = this;
            Target = (TrimeshQuadrant)base.AddItemCheck(AddMin, AddMax);


            Target.Faces.Add(Face);

        }

        static Vector3Class[] Corners = new Vector3Class[] { Vector3Class.Create(), Vector3Class.Create(), Vector3Class.Create(), Vector3Class.Create(), Vector3Class.Create(), Vector3Class.Create(), Vector3Class.Create(), Vector3Class.Create() };

        public void FindIntersectingFaces(ExtendableArray<NeoFaceData> Result, Vector3Class Position, MatrixClass Rotation, CollisionGeometry Geom)
        {
            // Combines translation to Position with Rotation and inverts the result to get a
            // world-to-local transform.
            tempM.SetAs_Translation(Position);
            tempM.SetAs_Multiply(Rotation, tempM);
            tempM.Invert();

            Corners[0].SetValue(Geom.World_AABB_Max.X, Geom.World_AABB_Max.Y, Geom.World_AABB_Max.Z);
            Corners[1].SetValue(Geom.World_AABB_Max.X, Geom.World_AABB_Max.Y, Geom.World_AABB_Min.Z);
            Corners[2].SetValue(Geom.World_AABB_Max.X, Geom.World_AABB_Min.Y, Geom.World_AABB_Max.Z);
            Corners[3].SetValue(Geom.World_AABB_Max.X, Geom.World_AABB_Min.Y, Geom.World_AABB_Min.Z);
            Corners[4].SetValue(Geom.World_AABB_Min.X, Geom.World_AABB_Max.Y, Geom.World_AABB_Max.Z);
            Corners[5].SetValue(Geom.World_AABB_Min.X, Geom.World_AABB_Max.Y, Geom.World_AABB_Min.Z);
            Corners[6].SetValue(Geom.World_AABB_Min.X, Geom.World_AABB_Min.Y, Geom.World_AABB_Max.Z);
            Corners[7].SetValue(Geom.World_AABB_Min.X, Geom.World_AABB_Min.Y, Geom.World_AABB_Min.Z);

            // Starts from an inverted box so the first corner sets both bounds.
            AddMax.SetValue(float.MinValue, float.MinValue, float.MinValue);
            AddMin.SetValue(float.MaxValue, float.MaxValue, float.MaxValue);

            // The local box bounds all eight transformed corners, so under rotation it can be
            // larger than the geometry and return extra faces, but none that overlap the
            // geometry's box are missed.
            for (int i = 0; i < 8; i++)
            {
                Corners[i].TransformCoordinate(tempM);

                AddMax.X = Math.Max(AddMax.X, Corners[i].X);
                AddMax.Y = Math.Max(AddMax.Y, Corners[i].Y);
                AddMax.Z = Math.Max(AddMax.Z, Corners[i].Z);

                AddMin.X = Math.Min(AddMin.X, Corners[i].X);
                AddMin.Y = Math.Min(AddMin.Y, Corners[i].Y);
                AddMin.Z = Math.Min(AddMin.Z, Corners[i].Z);
            }

            FindIntersectingFaces(Result, AddMin, AddMax);
        }

        /// <summary>
        /// Checks faces held here against the local box, then descends only into subquadrants whose
        /// bounds meet it; Result is appended to, never cleared.
        /// </summary>
        public void FindIntersectingFaces(ExtendableArray<NeoFaceData> Result, Vector3Class RelAABBMin, Vector3Class RelAABBMax)
        {
            for (int i = 0; i < Faces.Count; i++)
            {
                if (CollisionSpace.collideAABBs(Faces[i].AABBMin, Faces[i].AABBMax, RelAABBMin, RelAABBMax) == true)
                {
                    Result.Add(Faces[i]);
                }
            }

            for (int q = 0; q < SubQuadrants.Count; q++)
                if (SubQuadrants[q].ItemIntersectsQuadrant(RelAABBMin, RelAABBMax))
                    ((TrimeshQuadrant)SubQuadrants[q]).FindIntersectingFaces(Result, RelAABBMin, RelAABBMax);
        }

        static Vector3Class tempPos = Vector3Class.Create();
        static MatrixClass tempM = MatrixClass.Create();

        /// <summary>
        /// Resets the results to an inverted box, then grows it over every vertex of every face in
        /// the tree moved out to world space; with no faces at all, max stays at float.MinValue and
        /// min at float.MaxValue.
        /// </summary>
        public void CalculateAABB(MatrixClass Rotation, Vector3Class Position, Vector3Class ResultMax, Vector3Class ResultMin)
        {
            ResultMax.SetValue(float.MinValue, float.MinValue, float.MinValue);
            ResultMin.SetValue(float.MaxValue, float.MaxValue, float.MaxValue);

            tempM.SetAs_Translation(Position);
            tempM.SetAs_Multiply(Rotation, tempM);

            CalculateAABB(tempM, ResultMax, ResultMin);
        }

        private void CalculateAABB(MatrixClass Transform, Vector3Class ResultMax, Vector3Class ResultMin)
        {
            for (int i = 0; i < Faces.Count; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    tempPos.SetAs_TransformCoordinate(Faces[i][j], Transform);

                    ResultMax.X = Math.Max(ResultMax.X, tempPos.X);
                    ResultMax.Y = Math.Max(ResultMax.Y, tempPos.Y);
                    ResultMax.Z = Math.Max(ResultMax.Z, tempPos.Z);

                    ResultMin.X = Math.Min(ResultMin.X, tempPos.X);
                    ResultMin.Y = Math.Min(ResultMin.Y, tempPos.Y);
                    ResultMin.Z = Math.Min(ResultMin.Z, tempPos.Z);
                }
            }

            for (int q = 0; q < SubQuadrants.Count; q++)
            {
                ((TrimeshQuadrant)SubQuadrants[q]).CalculateAABB(Transform, ResultMax, ResultMin);
            }
        }

        public int FaceCount
        {
            get
            {
                int Result = Faces.Count;

                for (int q = 0; q < SubQuadrants.Count; q++)
                    Result += ((TrimeshQuadrant)SubQuadrants[q]).FaceCount;

                return Result;
            }
        }

        /// <summary>
        /// Writes the transformed vertices and normal of the face with this depth-first number; an
        /// index of FaceCount or more writes nothing. Example: with 2 faces here and a first
        /// subquadrant of 3, index 3 drops to 1 after this node's loop and selects that
        /// subquadrant's second face.
        /// </summary>
        public void FetchTransformedTriangle(int index, MatrixClass Rotation, Vector3Class Position, Vector3Class[] ResultVertices, Vector3Class ResultNormal)
        {
            if (index < 0)
                return;

            for (int i = 0; i < Faces.Count; i++)
            {
                if (index == 0)
                {
                    Faces[i].FetchTransformedTriangle(ResultVertices, ResultNormal, Rotation, Position);
                }
                // Counting down past the hit makes index negative, so later subquadrants return at
                // once.
                index--;
            }

            for (int q = 0; q < SubQuadrants.Count; q++)
            {
                ((TrimeshQuadrant)SubQuadrants[q]).FetchTransformedTriangle(index, Rotation, Position, ResultVertices, ResultNormal);
                // Subtracting the whole subtree count keeps the numbering aligned for the next
                // subquadrant.
                index -= ((TrimeshQuadrant)SubQuadrants[q]).FaceCount;
            }
        }

        /// <summary>
        /// Lists one line per node, depth first, as "q" and the node's own face count, indented one
        /// tab per level and ended with CRLF.
        /// </summary>
        public string DebugFun()
        {
            return RecursiveDebugFun("", this, "");
        }

        private static string RecursiveDebugFun(string currentstr, TrimeshQuadrant CurrentQuadrant, string CurrentTab)
        {
            currentstr += CurrentTab + "q " + CurrentQuadrant.Faces.Count;

            currentstr += "\r\n";

            for (int q = 0; q < CurrentQuadrant.SubQuadrants.Count; q++)
            {
                currentstr = RecursiveDebugFun(currentstr, ((TrimeshQuadrant)CurrentQuadrant.SubQuadrants[q]), CurrentTab + "\t");
            }

            return currentstr;
        }
    }
}
