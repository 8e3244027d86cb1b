using Base3DWrappers;

namespace LanbeDex
{
    /// <summary>
    /// A body's mass and its inertia tensor about its centre (in Inertia's upper 3*3, indexed i * 4 + j).
    /// The MassSet..Total methods set them for a shape of the given total mass.
    /// </summary>
    public class MassInertia
    {
        public float mass;
        public MatrixClass Inertia = MatrixClass.CreateFromZero();

        private void SetDiagonal(float Ixx, float Iyy, float Izz)
        {
            Inertia.SetAs_Empty();
            Inertia[0] = Ixx;
            Inertia[5] = Iyy;
            Inertia[10] = Izz;
        }

        public static void MassSetSphereTotal(MassInertia m, float total_mass, float radius)
        {
            m.mass = total_mass;
            // Solid sphere, 2/5 m r^2: mass 5 and radius 1 give 2 on each axis.
            float I = 0.4f * total_mass * radius * radius;
            m.SetDiagonal(I, I, I);
        }

        public static void MassSetBoxTotal(MassInertia m, float total_mass, float lx, float ly, float lz)
        {
            m.mass = total_mass;
            // Takes side lengths, not half-lengths: a cube of side 1 and mass 12 gets 2 on each
            // axis.
            m.SetDiagonal(total_mass / 12f * (ly * ly + lz * lz), total_mass / 12f * (lx * lx + lz * lz), total_mass / 12f * (lx * lx + ly * ly));
        }

        /// <summary>
        /// A capsule of the given radius whose cylinder is length long, along axis direction (1 = x, 2 = y, 3 = z).
        /// </summary>
        public static void MassSetCapsuleTotal(MassInertia m, float total_mass, int direction, float radius, float length)
        {
            float M1 = Utilities.FloatMath.PI * radius * radius * length;          // cylinder volume
            float M2 = 4f / 3f * Utilities.FloatMath.PI * radius * radius * radius; // both caps
            float Density = total_mass / (M1 + M2);
            // Caps and cylinder share one density, so each takes mass in proportion to its volume.
            M1 *= Density;
            M2 *= Density;
            // Ia is about a transverse axis. The caps' terms in length carry their offset from the
            // centre.
            float Ia = M1 * (0.25f * radius * radius + length * length / 12f) +
                M2 * (0.4f * radius * radius + 0.375f * radius * length + 0.25f * length * length);
            float Ib = (M1 * 0.5f + M2 * 0.4f) * radius * radius;
            m.mass = total_mass;
            // Any direction other than 1, 2 or 3 gives Ia on all three axes.
            m.SetDiagonal(direction == 1 ? Ib : Ia, direction == 2 ? Ib : Ia, direction == 3 ? Ib : Ia);
        }

        /// <summary>
        /// The closed mesh as a solid of uniform density: its triangles, with the mesh origin, make signed
        /// tetrahedra whose second moments sum to the tensor, moved to the mesh's centre of mass.
        /// </summary>
        public static void MassSetTrimeshTotal(MassInertia m, float total_mass, Collision_Trimesh Trimesh)
        {
            Vector3Class[] V = new Vector3Class[] { Vector3Class.Create(), Vector3Class.Create(), Vector3Class.Create() };
            Vector3Class Normal = Vector3Class.Create();
            Vector3Class Cross = Vector3Class.Create();
            float Volume = 0;
            float[] Centre = new float[3];
            float[] C = new float[9]; // covariance, integral of x_i x_j
            for (int f = 0; f < Trimesh.FaceCount; f++)
            {
                Trimesh.FetchTransformedTriangle(f, V, Normal);
                Cross.SetAs_Cross(V[1], V[2]);
                float Det;
                // Det is six times the signed volume of the tetrahedron spanned by the origin and
                // the triangle.
                Vector3Class.Dot(V[0], Cross, out Det);
                Volume += Det / 6f;
                for (int i = 0; i < 3; i++)
                {
                    // The tetrahedron's centroid is its vertex sum over 4, and weighting it by the
                    // volume Det / 6 gives Det / 24.
                    Centre[i] += Det / 24f * (V[0][i] + V[1][i] + V[2][i]);
                    for (int j = 0; j < 3; j++)
                    {
                        float Sum = 0;
                        for (int a = 0; a < 3; a++)
                            for (int b = 0; b < 3; b++)
                                Sum += V[a][i] * V[b][j] * (a == b ? 2 : 1);
                        C[i * 3 + j] += Det / 120f * Sum;
                    }
                }
            }
            m.mass = total_mass;
            m.Inertia.SetAs_Empty();
            // Zero volume leaves a zero tensor instead of dividing by zero.
            if (Volume == 0)
                return;
            float Density = total_mass / Volume;
            for (int i = 0; i < 3; i++)
                Centre[i] /= Volume;
            float Trace = 0;
            for (int i = 0; i < 3; i++)
            {
                // Moves the diagonal to the centre of mass in place, and the loop below reuses it.
                // Off-diagonal C entries never sit at 0, 4 or 8.
                C[i * 4] = C[i * 4] * Density - total_mass * Centre[i] * Centre[i];
                Trace += C[i * 4];
            }
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                {
                    float Cij = i == j ? C[i * 4] : C[i * 3 + j] * Density - total_mass * Centre[i] * Centre[j];
                    // Inertia is Trace times identity minus the covariance.
                    m.Inertia[i * 4 + j] = (i == j ? Trace : 0) - Cij;
                }
        }
    }
}
