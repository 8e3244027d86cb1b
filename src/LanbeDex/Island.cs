/*
 * Groups bodies that are linked by joints into islands and advances each island by one time step.
 * GenerateIslands resets every body's tag, then flood-fills from suitable seed bodies, so that tag
 * ends up as the body's index inside its island. IslandStepB sorts the island's joints by node
 * count and OneSided collision flag, adds friction and push forces, turns force into velocity,
 * removes closing velocity and penetration pass by pass, then steps each body. FancyIslandStep
 * instead builds a Jacobian and a block-diagonal inverse mass matrix and solves one LCP for all
 * constraint forces before writing new linear and angular velocities. The solver arrays and matrix
 * scratch objects are static, so every island shares them.
 */
using System;
using MadPhysicsDefinitions.Bodies;
using Base3DWrappers;
using Utilities;

namespace LanbeDex
{
    public class Island
    {
        /// <summary>
        /// Release is called on it at the start of each FancyIslandStep; it is static with no
        /// initializer here, so it must be assigned before that method runs.
        /// </summary>
        internal static ClassRecycler<JointInfo1Class> RecycledJoint1Info;

        /// <summary>
        /// Bodies of this island in flood-fill order; each body's tag equals its index here, set by
        /// ExpandToIslandRecursion and again by FancyIslandStep.
        /// </summary>
        public Utilities.ExtendableArray<Body> Bodies = new Utilities.ExtendableArray<Body>(10);
        /// <summary>
        /// Every joint met during the flood fill, each at most once. IslandStepB and IslandStepTest
        /// replace it, by swapping with Keepers, with only the joints whose two bodies both carry
        /// the OneSided flag.
        /// </summary>
        public Utilities.ExtendableArray<Joint> Joints = new Utilities.ExtendableArray<Joint>(20);
        /// <summary>
        /// Joints with a single node; their passes look at node 0's body only.
        /// </summary>
        public Utilities.ExtendableArray<Joint> RigidJoints = new Utilities.ExtendableArray<Joint>(20);
        /// <summary>
        /// Two-node joints whose node 1 body lacks the OneSided flag, after any node swap; their
        /// impulses, friction and push forces act on node 0's body only.
        /// </summary>
        public Utilities.ExtendableArray<Joint> OneSidedJoints = new Utilities.ExtendableArray<Joint>(20);
        /// <summary>
        /// First collects the joints whose two bodies both carry OneSided; after the swap it holds
        /// the island's previous full joint list until the next sort clears it.
        /// </summary>
        public Utilities.ExtendableArray<Joint> Keepers = new Utilities.ExtendableArray<Joint>(20);

        /// <summary>
        /// Shared result list: every GenerateIslands call clears and refills this same instance, so
        /// callers must finish with the returned list before the next call.
        /// </summary>
        private static Utilities.ExtendableArray<Island> Islands = new Utilities.ExtendableArray<Island>(20);

        /// <summary>
        /// Static matrix scratch for FancyIslandStep's inertia step; tmp3 ends holding the inverse
        /// inertia block that is copied into invI for the current body.
        /// </summary>
        private static MatrixClass tmp = MatrixClass.Create();
        private static MatrixClass tmp2 = MatrixClass.Create();
        private static MatrixClass tmp3 = MatrixClass.Create();
        private static Vector3Class tmpV = Vector3Class.Create();
        /// <summary>
        /// Per-instance scratch vectors reused by the step, friction, force and restriction
        /// helpers; NormalForce also holds the constraint direction in RestrictBodyForce and
        /// RestrictBodyVel.
        /// </summary>
        private Vector3Class tempV = Vector3Class.Create();
        private Vector3Class NormalForce = Vector3Class.Create();
        private Vector3Class NormalVel = Vector3Class.Create();
        private Vector3Class TangentVel = Vector3Class.Create();
        // FANCY PHYSICS
        private static Utilities.ExtendableArray<float> invI = new Utilities.ExtendableArray<float>(36);
        /// <summary>
        /// Per-joint row count (m) and unbounded row count (nub) from GetJointInfo1; ofs gives each
        /// joint's first row in the stacked constraint system.
        /// </summary>
        private static Utilities.ExtendableArray<JointInfo1Class> info = new Utilities.ExtendableArray<JointInfo1Class>(5);
        private static Utilities.ExtendableArray<int> ofs = new Utilities.ExtendableArray<int>(5);
        /// <summary>
        /// invM is n6 by PAD(n6) floats; J and JinvM are m rows with stride PAD(n6); A is m rows
        /// with stride PAD(m).
        /// </summary>
        private static Utilities.ExtendableArray<float> invM = new Utilities.ExtendableArray<float>(360);
        /// <summary>
        /// fe, v and vnew hold 6 floats per body: the linear part, then the angular part.
        /// </summary>
        private static Utilities.ExtendableArray<float> fe = new Utilities.ExtendableArray<float>(18);
        private static Utilities.ExtendableArray<float> v = new Utilities.ExtendableArray<float>(18);
        private static Utilities.ExtendableArray<float> vnew = new Utilities.ExtendableArray<float>(18);
        /// <summary>
        /// One entry per constraint row: right hand side, constraint force mixing, lower and upper
        /// bounds, and findex, which stays -1 unless a joint writes a row index relative to its own
        /// first row.
        /// </summary>
        private static Utilities.ExtendableArray<float> c = new Utilities.ExtendableArray<float>(15);
        private static Utilities.ExtendableArray<float> cfm = new Utilities.ExtendableArray<float>(15);
        private static Utilities.ExtendableArray<float> lo = new Utilities.ExtendableArray<float>(15);
        private static Utilities.ExtendableArray<float> hi = new Utilities.ExtendableArray<float>(15);
        private static Utilities.ExtendableArray<int> findex = new Utilities.ExtendableArray<int>(15);
        private static Utilities.ExtendableArray<float> J = new Utilities.ExtendableArray<float>(300);
        private static Utilities.ExtendableArray<float> JinvM = new Utilities.ExtendableArray<float>(300);
        private static Utilities.ExtendableArray<float> A = new Utilities.ExtendableArray<float>(240);
        private static Utilities.ExtendableArray<float> tmp1 = new Utilities.ExtendableArray<float>(18);
        private static Utilities.ExtendableArray<float> rhs = new Utilities.ExtendableArray<float>(15);
        private static Utilities.ExtendableArray<float> lambda = new Utilities.ExtendableArray<float>(15);
        private static Utilities.ExtendableArray<float> residual = new Utilities.ExtendableArray<float>(15);

        /// <summary>
        /// Reused descriptor handed to each joint's GetJointInfo2: fields ending in A point at the
        /// shared arrays and fields ending in p are this joint's offsets into them.
        /// </summary>
        private static JointInfo2Class Jinfo = new JointInfo2Class();
        private static Vector3Class PositionVector = Base3DWrappers.Vector3Class.Create();
        /// <summary>
        /// EvaluateJoints scratch: the contact normal after any XZ alignment, the normal impulse
        /// and the position correction.
        /// </summary>
        private static Vector3Class ContactNormal = Base3DWrappers.Vector3Class.Create();
        private static Vector3Class ClosingVelocity = Base3DWrappers.Vector3Class.Create();
        private static Vector3Class Penetration = Base3DWrappers.Vector3Class.Create();
        private static Vector3Class Friction = Base3DWrappers.Vector3Class.Create();
        

      

        public Island()
        {
        }


        /// <summary>
        /// Empties only Bodies and Joints; the other joint lists are cleared at the start of each
        /// island step.
        /// </summary>
        internal void Recycle()
        {
            Bodies.Clear();
            Joints.Clear();

        }



        /// <summary>
        /// Copies count consecutive elements of the matrix indexer into arr from offset on;
        /// FancyIslandStep passes 12 so each body fills a 3 by 4 block.
        /// </summary>
        private static void MatrixCopy(MatrixClass m, float[] arr, int offset, int count)
        {

            for (int i = 0; i < count; i++)
            {
                arr[i + offset] = m[i];
            }
        }



        
        /// <summary>
        /// Tags are reset to -1 first, so a non-negative tag means the body was already placed
        /// during this call. Bodies without positive mass are never added, so they bound islands
        /// rather than merging them. An empty body list yields an empty result.
        /// </summary>
        public static Utilities.ExtendableArray<Island> GenerateIslands(World PhysicsWorld, Utilities.ExtendableArray<Body> Bodies)
        {

            Islands.Clear();
            for (int i = 0; i < Bodies.Count; i++)
            {
                Bodies[i].tag = -1;
            }
            for (int i = 0; i < Bodies.Count; i++)
            {
                // Frozen bodies never seed an island, but a joint from a seeded body can still
                // pull one in.
                if (Bodies[i].tag < 0 && Bodies[i].Enabled && !Bodies[i].Frozen && Bodies[i].Mass > 0)
                {

                    Islands.Add( ExpandToIsland(PhysicsWorld, Bodies[i]));
                }

            }
            return Islands;
        }

        /// <summary>
        /// Takes an Island from the World and fills it from Base; the island's lists are not
        /// cleared here.
        /// </summary>
        private static Island ExpandToIsland(World PhysicsWorld, Body Base)
        {
            Island I = PhysicsWorld.GetIsland();
            ExpandToIslandRecursion(Base, I);
            return I;

        }
        /// <summary>
        /// Depth-first fill: each newly reached body recurses before the current joint loop goes
        /// on, so recursion depth grows with the longest chain of jointed bodies.
        /// </summary>
        private static void ExpandToIslandRecursion(Body Body, Island Island)
        {
            // Already placed, which also stops cycles of joints from recursing forever.
            if (Body.tag >= 0)
            {
                return;
            }
            // A body without positive mass joins no island and is not expanded through, though the
            // joint that reached it stays in the island.
            if (Body.Mass <= 0)
            {
                return;
            }
            // Reaching a disabled body with positive mass through a joint aborts the whole island
            // generation.
            if (!Body.Enabled)
            {
                throw new Exception("disabled body is jointed to enabled body");
            }
            // The tag is set before recursing into neighbours so a joint leading back to this body
            // stops at the check above.
            Body.tag = Island.Bodies.Count;
            // Any body reached is unfrozen, so a frozen body jointed to an active one wakes up.
            Body.Frozen = false;

            Island.Bodies.Add(Body);

            for (int j = 0; j < Body.Joints.Count; j++)
            {
                Joint jt = Body.Joints[j];
                // A joint can appear in the Joints list of each body it links, so this check keeps
                // it from being added twice.
                if (Island.Joints.ContainsObj(jt))
                {
                    continue;
                }
                Island.Joints.Add(jt);

                // now iterate through target joint noodes, to expand if they are dynamic or remove if not

                for (int joint_node_index = 0; joint_node_index < jt.JointNodes.Count; joint_node_index++)
                {
                    JointNodeClass joint_node = jt.JointNodes[joint_node_index];
                    // exclude self reference - a single rigid joint will connect the body to itself
                    if (joint_node.OtherBody != Body)
                    {
                      
                        ExpandToIslandRecursion(joint_node.OtherBody, Island);

                    }
                }


            }

        }

      


        /// <summary>
        /// Forwards to IslandStepB; FancyIslandStep and IslandStepTest are not reached from here.
        /// </summary>
        public void IslandStep(World PhysicsWorld, float stepsize)
        {
           IslandStepB(PhysicsWorld, stepsize);
        }


        /// <summary>
        /// Order matters: friction and push forces are added before force becomes velocity, and the
        /// joint passes run on the new velocities before each body's Step. Every joint is cast to
        /// ContactJoint in some pass, so a joint of another type throws InvalidCastException.
        /// </summary>
        public void IslandStepB(World PhysicsWorld, float stepsize)
        {
            // sorts the joints by degree of freedom that they remove
            // 1 - rigid joints
            // 2 - alligned one sided joints
            // 3 - unalligned one sided joints (switch round and make into alligned)
            // 4 - 2 sided joints
            RigidJoints.Clear();
            Keepers.Clear();
            OneSidedJoints.Clear();
            for (int i = 0; i < Joints.Count; i++)
            {
                // A joint with one node has no second body, so it goes to RigidJoints.
                if (Joints[i].JointNodes.Count == 1)
                {
                    RigidJoints.Add(Joints[i]);
                   
                }
                else if ( (Joints[i].JointNodes[1].OtherBody.CollisionMode & CollisionModes.OneSided) == 0 )
                    {
                    // Node 1's body lacks the OneSided flag, so node 0's body is the one moved by
                    // the later passes.
                    OneSidedJoints.Add(Joints[i]);
                  }
                 else if ((Joints[i].JointNodes[0].OtherBody.CollisionMode & CollisionModes.OneSided) == 0)
                    {
                        // Only node 0's body lacks the flag: the nodes and the contact geometry
                        // are both swapped so the body lacking the flag becomes node 1, as in the
                        // case above.
                        JointNodeClass t = Joints[i].JointNodes[0];
                        Joints[i].JointNodes[0] = Joints[i].JointNodes[1];
                        Joints[i].JointNodes[1] = t;
                        ((ContactJoint)Joints[i]).contact.geom.SwitchBodies();
                    OneSidedJoints.Add(Joints[i]);
                    }
                else Keepers.Add(Joints[i]);

            }
            // Joints now keeps only the joints whose bodies both carry the flag; the full list
            // moves into Keepers and lasts until the next Keepers.Clear.
            Utilities.ExtendableArray<Joint> temp = Joints;
            Joints = Keepers;
            Keepers = temp;



            for (int i = 0; i < RigidJoints.Count; i++)
            {
                // Friction for a single-node contact is computed from that body's own velocity
                // alone.
                this.AddFriction(RigidJoints[i].JointNodes[0].OtherBody,    //ReactingBody
                     ((ContactJoint)RigidJoints[i]).contact,    //JointInfo
                      stepsize, //Seconds elapsed
                      null);   //Other body
            }
            for (int i = 0; i < OneSidedJoints.Count; i++)
            {
                // For one-sided contacts friction uses velocity relative to node 1's body, then
                // AddForce pushes node 0's body, scaled by the contact depth.
                this.AddFriction(OneSidedJoints[i].JointNodes[0].OtherBody,    //ReactingBody
                    ((ContactJoint)OneSidedJoints[i]).contact,  //JointInfo
                    stepsize,  //SecondsElapsed
                      OneSidedJoints[i].JointNodes[1].OtherBody);  //OtherBody

                
                this.AddForce(OneSidedJoints[i].JointNodes[0].OtherBody,    //ReactingBody
                    OneSidedJoints[i].JointNodes[1].OtherBody,    //AffectingBody
                     ((ContactJoint)OneSidedJoints[i]).contact.geom.Depth); //depth

            }

            // Explicit integration, v += Force * stepsize / Mass. With stepsize 0.02, Mass 2 and
            // Force (0, -20, 0), tempF is 0.01 and Velocity drops by 0.2 in Y. Massless bodies are
            // skipped so there is no division by zero.
            for (int i = 0; i < Bodies.Count; i++)
            {
                if (Bodies[i].Mass <= 0) continue;
                float tempF = stepsize / Bodies[i].Mass;
                tempV.SetAs_Multiply(Bodies[i].Force, ref tempF);
                tempV.SetAs_Add(tempV, Bodies[i].Velocity);
                Bodies[i].Velocity = tempV;

            }
            // First pass on joints only breaks msot contradicting constraints
            EvaluateJoints(Joints, false, false);
            // 2 pass on joints evaluates the joints that leave one more dof

            EvaluateJoints(OneSidedJoints, true, true);
            // Single-node joints run last and with depenetration, so their corrections land on top
            // of the earlier passes.
            EvaluateJoints(RigidJoints, true, true);
                

            // Body.Step runs only after every joint pass, so positions advance with the corrected
            // velocities.
            for (int i = 0; i < Bodies.Count; i++)
            {
                Bodies[i].Step(stepsize);
            }

        }

        /// <summary>
        /// Needs a positive stepsize: fps is 1 / stepsize and v is divided by it, so 0 makes those
        /// infinite. Only velocities are written here, not positions; Torque is changed in place by
        /// the gyroscopic term, and Joints is compacted in place.
        /// </summary>
        public void FancyIslandStep(World PhysicsWorld, float stepsize)
        {
            RecycledJoint1Info.Release();
            int nj = this.Joints.Count;
            int nb = this.Bodies.Count;


            int n6 = 6 * nb;

            // Tags are reset to island-local indices because each body's column block in J and
            // invM starts at 6 * tag.
            for (int i = 0; i < nb; i++)
            {
                Bodies[i].tag = i;
            }

            // jacobian data from constraints is stored in a matrix with this format:
            //
            //   l1 l2 l3 a1 a2 a3 l1 l2 l3 a1 a2 a3 \    .
            //   l1 l2 l3 a1 a2 a3 l1 l2 l3 a1 a2 a3  }-- jacobian for joint 0, body 1 and body 2 (3 rows)
            //   l1 l2 l3 a1 a2 a3 l1 l2 l3 a1 a2 a3 /
            //
            //   l1 l2 l3 a1 a2 a3 l1 l2 l3 a1 a2 a3 \    .
            //   l1 l2 l3 a1 a2 a3 l1 l2 l3 a1 a2 a3  }-- jacobian for joint 1, body 1 and body 2 (3 rows)
            //   etc...
            //
            //   (lll) = linear jacobian data
            //   (aaa) = angular jacobian data

    // form inv inertia
            {
                
            // invI holds 12 floats per body, a row-padded 3 by 4 block that the mass matrix loop
            // below reads with stride 4.
            invI.SetLength(3 * nb * 4);
                for (int i = 0; i < nb; i++)
                {
                    
                    // w = w - invI*(w x I*w)*SECONDSELAPSED

                    CrazyMath.MULTIPLYOP2_333(Bodies[i].NewInertia, Bodies[i].Rotation, tmp);
                    // tmp2 comes from NewInertia and tmp3 from invI, each combined with Rotation
                    // on both sides; only tmp3 is stored, while tmp2 * w feeds the gyroscopic term
                    // w x (tmp2 * w) that is subtracted from Torque.
                    CrazyMath.MULTIPLYOP0_333(Bodies[i].Rotation, tmp, tmp2);
                    CrazyMath.MULTIPLYOP2_333(Bodies[i].invI, Bodies[i].Rotation, tmp);
                    CrazyMath.MULTIPLYOP0_333(Bodies[i].Rotation, tmp, tmp3);
                    MatrixCopy(tmp3, invI.BaseArray, i * 12, 12);
                    CrazyMath.dMULTIPLYOP0_331(tmp2, Bodies[i].AngularVelocity, tmpV);
                    tmpV.SetAs_Cross(Bodies[i].AngularVelocity, tmpV);
                    Bodies[i].Torque.SetAs_Subtract(Bodies[i].Torque, tmpV);
                    
                }

            }

            int m = 0;
             info.SetLength(nj);
             ofs.SetLength(nj);
             int realj = 0;

             for (int i = 0; i < nj; i++)
             {
                 // info[realj] is refilled on each pass, so a joint with zero rows leaves its slot
                 // to be overwritten by the next joint.
                 info[realj] = PhysicsWorld.GetJointInfo1();
                 Joints[i].GetJointInfo1(info[realj]);
                 // Each joint may give 0 to 6 rows with 0 <= nub <= m; anything else aborts the
                 // step.
                 if (info[realj].m < 0 || info[realj].m > 6 || info[realj].nub < 0 || info[realj].nub > info[realj].m)
                 {
                     throw new Exception("Joint Logic Error aswer99a9");
                 }
                 if (info[realj].m > 0)
                {
                    // Stable in-place compaction: joints with rows shift down so the first nj
                    // entries line up with info; Joints.Count is not reduced, so the entries after
                    // nj are left as they were.
                    Joints[realj] = Joints[i];
                    realj++;
                }
            }
             nj = realj;

                // m = total number of constraint rows
            m = 0;
            // Rows come in three groups: joints whose rows are all unbounded, then partly bounded
            // joints, then fully bounded ones. Joints A (m 3, nub 3), B (m 3, nub 0) and C (m 2,
            // nub 1) get offsets 0, 5 and 3, giving m = 8 and nub = 3.
            for (int i = 0; i < nj;i++)
            {
                if (info[i].nub == info[i].m)
                  {
                      ofs[i] = m;
                      m += info[i].m;
                  }
              }
              
               // deal with nonzero bounds
              int nub = m;
              // nub counts only the rows of fully unbounded joints, which are exactly the leading
              // rows the LCP is told are unbounded.
              for (int i = 0; i < nj;i++)
              {
                if(info[i].nub > 0 && info[i].nub < info[i].m)
                   {
                       ofs[i] = m;
                       m += info[i].m;
                   }
            }
            
            for (int i =0;i < nj;i++)
            {
              if(info[i].nub == 0)
              {
                  ofs[i] = m;
                  m += info[i].m;
              }
          }

         
            // create the mass matrix for this island

             invM.SetLength(n6*MatrixMath.PAD(n6));
             // invM uses row stride PAD(n6) and is zeroed, because only the diagonal blocks are
             // written below.
             for (int i=0;i<invM.Count;i++)
             {
                 invM[i] = 0;
             }
             
             for (int i =0 ;i<nb;i++)
             {
                 // o is the top-left of body i's 6 by 6 diagonal block; for i = 1 with stride p it
                 // is 6p + 6. The three invMass entries go down the diagonal, then o moves 3 rows
                 // and 3 columns to the inverse inertia block.
                 int o = i*6*MatrixMath.PAD(n6)+i*6;    //INDEX
                 
                 invM[o]= Bodies[i].invMass;
                invM[o+MatrixMath.PAD(n6)+1]= Bodies[i].invMass;
                invM[o+2*MatrixMath.PAD(n6)+2]= Bodies[i].invMass;
                o+=3*MatrixMath.PAD(n6)+3;
                
                for (int j = 0; j < 3; j++)
                {
                    for (int k = 0; k < 3; k++)
                    {
                        invM[o+j*MatrixMath.PAD(n6)+k] = invI[i*12+j*4+k];
                    }
                }
                        
            }

             fe.SetLength(n6);
             v.SetLength(n6);
            // fe stacks each body's Force then Torque, the Torque already holding the gyroscopic
            // term, and v stacks Velocity then AngularVelocity, in tag order.
            for (int i =0;i<nb;i++)
            {
                  for (int k = 0; k < 3; k++)
            {
                    fe[i*6+k] = Bodies[i].Force[k];
                }
                for (int k = 0; k < 3; k++)
                {
                     fe[i*6+3+k] = Bodies[i].Torque[k];
                }
            }
            for(int i =0;i<nb;i++)
            {
                for (int k =0;k<3;k++)
                {
                    v[i*6+k] = Bodies[i].Velocity[k];
                }
                for(int k = 0;k<3;k++)
                {
                    v[i*6+3+k] = Bodies[i].AngularVelocity[k];
                }
                
            }
            vnew.SetLength(n6);
            for (int i =0; i< vnew.Count;i++)
            {
                vnew[i] = 0;
            }
            if (m > 0)
            {
                // create a constraint equation right hand side vector `c', a constraint
                // force mixing vector `cfm', and LCP low and high bound vectors, and an
                // 'findex' vector.
                c.SetLength(m);
                cfm.SetLength(m);
                lo.SetLength(m);
                hi.SetLength(m);
                findex.SetLength(m);

                // Every row defaults to a zero right hand side, no friction link, the global CFM
                // and unbounded force; each joint's GetJointInfo2 overwrites its own rows.
                for (int i = 0; i < m; i++)
                {
                    c[i] = 0;
                    findex[i] = -1;
                    cfm[i] = Constants.GlobalCFM;
                    lo[i] = float.NegativeInfinity;
                    hi[i] = float.PositiveInfinity;
                }
                J.SetLength(m * MatrixMath.PAD(n6));
                for (int i =0;i<J.Count;i++)
                {
                    J[i] = 0;
                }

                // Row stride, inverse step and error reduction shared by every joint.
                Jinfo.rowskip = MatrixMath.PAD(n6);
                Jinfo.fps = 1f/stepsize;
                Jinfo.erp = Constants.GlobalERP;
                
                // Jacobian Info is a reference to stop repeated value copying
                
                Jinfo.JA = J;

                // Jacobian - Rows are Constraint Index and Column index is component index of 6-dof vector relevant to joints
                // Jacobian is constructed here
                for (int i = 0; i < nj;i++)
                {
                    // J1lp is the start of this joint's first row plus body 0's six-column block;
                    // the angular columns follow 3 later.
                    Jinfo.J1lp = MatrixMath.PAD(n6) * ofs[i] + 6 * Joints[i].JointNodes[0].OtherBody.tag;
                    Jinfo.J1ap = Jinfo.J1lp + 3;

                    // A missing second node or a negative tag, as on a body placed in no island,
                    // gives -1 pointers, so the joint writes Jacobian entries for body 0 only.
                    if (Joints[i].JointNodes.Count>1 && Joints[i].JointNodes[1].OtherBody.tag >= 0)
                    {
                        Jinfo.J2lp = MatrixMath.PAD(n6) * ofs[i] + 6 * Joints[i].JointNodes[1].OtherBody.tag;
                        Jinfo.J2ap = Jinfo.J2lp + 3;
                    }
                    else
                    {
                         Jinfo.J2lp = -1;
                        Jinfo.J2ap = -1;
                    }
                    Jinfo.cA = c;
                    Jinfo.cp = ofs[i];
                    
                    Jinfo.cfmA = cfm;
                    Jinfo.cfmp = ofs[i];
                    Jinfo.loA = lo;
                    Jinfo.lop = ofs[i];
                    Jinfo.hiA = hi;
                    Jinfo.hip = ofs[i];
                    
                    
                    Jinfo.findexA = findex;
                    Jinfo.findexp = ofs[i];
                    Joints[i].GetJointInfo2(Jinfo); 

                    // Scans the whole J after each joint, so the exception fires right after the
                    // joint that produced a NaN.
                    for (int j = 0; j < J.Count; j++)
                    {
                        if (float.IsNaN(J[j])) throw new Exception("phys logic error zsdo8se98");
                    }


                // Joints give friction indices relative to their own first row; adding ofs[i]
                // makes them absolute. A joint at offset 5 whose second row refers to its row 0
                // ends with findex 5.
                for (int j =0;j<info[i].m;j++)
                    {
                        if (findex[ofs[i] + j] >= 0)
                        {
                            findex[ofs[i] + j] += ofs[i];
                        }
                    }
                }
              

                // compute A = J*invM*J'. First compute JinvM = J*invM.
                JinvM.SetLength(m * MatrixMath.PAD(n6));
                // JinvM = J * invM, m by n6 with the same padded stride as J.
                MatrixMath.Multiply0(JinvM.BaseArray, J.BaseArray, invM.BaseArray, m, n6, n6);

                int padm = MatrixMath.PAD(m);

                A.SetLength(m * padm);
                // A = JinvM * J transposed, m by m with stride PAD(m).
                MatrixMath.Multiply2(A.BaseArray, JinvM.BaseArray, J.BaseArray, m, n6, m);

                
                for (int i = 0; i < m; i++)
                {
                    // Adding cfm / stepsize to the diagonal softens each row; with cfm 1e-5 and
                    // stepsize 0.01 that adds 0.001.
                    A[i * padm + i] = A[i * padm + i] + cfm[i] * Jinfo.fps;
                }

                // compute the right hand side `rhs'
                // tmp1 = invM * fe

                tmp1.SetLength(n6);
                // tmp1 becomes invM * fe plus v / stepsize, which is the unconstrained new
                // velocity divided by stepsize.
                MatrixMath.Multiply0(tmp1.BaseArray, invM.BaseArray, fe.BaseArray, n6, n6, 1);

                    for (int i = 0; i < n6; i++)
                    {
                        tmp1[i] += v[i] / stepsize;
                    }

                   // rhs = J * tmp1
                    rhs.SetLength(m);
                    MatrixMath.Multiply0(rhs.BaseArray, J.BaseArray, tmp1.BaseArray, m, n6, 1);

                    for (int i = 0; i < m; i++)
                    {
                        // rhs = c / stepsize - J * tmp1, so lambda comes out as a constraint force
                        // rather than an impulse, matching how it is added to fe below.
                        rhs[i] = c[i] / stepsize - rhs[i];
                    }

                    // solve the LCP problem and get lambda

                    lambda.SetLength(m);
                    residual.SetLength(m);
                
                    // The solver gets the row count, A, the unknowns, rhs, the count of leading
                    // unbounded rows, the bounds and the absolute friction indices.
                    LCP.dSolveLCP(m, A, lambda, rhs, residual, nub, lo, hi, findex);
                

                    // tmp1 = J' * lambda

                    MatrixMath.Multiply1(tmp1.BaseArray, J.BaseArray, lambda.BaseArray, n6, m, 1);

                    // add fe
                    for (int i = 0; i < n6; i++)
                    {
                        // tmp1 is reused: it now holds J transposed times lambda, the constraint
                        // force on each body coordinate, to which the external force is added.
                        tmp1[i] += fe[i];
                    }

                    // vnew = v + stepsize * invM * tmp1
                    MatrixMath.Multiply0(vnew.BaseArray, invM.BaseArray, tmp1.BaseArray, n6, n6, 1);
                   

                    // vnew = v + stepsize * invM * (fe + J'lambda); a lone body with invMass 0.5,
                    // total x force 4 and stepsize 0.01 gains 0.02 in x velocity.
                    for (int i = 0; i < n6; i++)
                    {
                        vnew[i] = v[i] + stepsize * vnew[i];
                    }
                    for (int i = 0; i < vnew.Count; i++)
                    {
                        // A NaN in any new velocity aborts before any body is written.
                        if (float.IsNaN(vnew[i])) throw new Exception("physics logic error 9-id090");
                       
                   }

                    
            }
            else
            {
                // With no constraint rows the same update uses the external force only.
                MatrixMath.Multiply0(vnew.BaseArray, invM.BaseArray, fe.BaseArray, n6, n6, 1);

                for (int i = 0; i < n6; i++)
                {
                    vnew[i] = v[i] + stepsize * vnew[i];
                }
            }

            
            // Writes vnew back in tag order, entries 0 to 2 as Velocity and 3 to 5 as
            // AngularVelocity; the same tmpV object is passed to both setters.
            for (int i =0;i < nb; i++)
            {
                tmpV.X = vnew[i * 6];
                tmpV.Y = vnew[i * 6 + 1];
                tmpV.Z = vnew[i * 6 + 2];
                Bodies[i].Velocity = tmpV;
                tmpV.X = vnew[i * 6+3];
                tmpV.Y = vnew[i * 6 + 3 +1];
                tmpV.Z = vnew[i * 6 + 3 + 2];
                Bodies[i].AngularVelocity = tmpV;

            }

        }


        /// <summary>
        /// Same sort and passes as IslandStepB, but force becomes velocity before the sort, there
        /// is no friction or AddForce, and the first pass also depenetrates.
        /// </summary>
        public void IslandStepTest(World PhysicsWorld, float stepsize)
        {

                for (int i = 0; i < Bodies.Count; i++)
                {
                    if (Bodies[i].Mass <= 0) continue;
                    float tempF = stepsize / Bodies[i].Mass;
                    tempV.SetAs_Multiply(Bodies[i].Force, ref tempF);
                    tempV.SetAs_Add(tempV, Bodies[i].Velocity);
                    Bodies[i].Velocity = tempV;

                }
                RigidJoints.Clear();
                Keepers.Clear();
                OneSidedJoints.Clear();
                for (int i = 0; i < Joints.Count; i++)
                {
                    if (Joints[i].JointNodes.Count == 1)
                    {
                        RigidJoints.Add(Joints[i]);

                    }
                    else if ((Joints[i].JointNodes[1].OtherBody.CollisionMode & CollisionModes.OneSided) == 0)
                    {
                        OneSidedJoints.Add(Joints[i]);
                    }
                    else if ((Joints[i].JointNodes[0].OtherBody.CollisionMode & CollisionModes.OneSided) == 0)
                    {
                        JointNodeClass t = Joints[i].JointNodes[0];
                        Joints[i].JointNodes[0] = Joints[i].JointNodes[1];
                        Joints[i].JointNodes[1] = t;
                        ((ContactJoint)Joints[i]).contact.geom.SwitchBodies();
                        OneSidedJoints.Add(Joints[i]);
                    }
                    else Keepers.Add(Joints[i]);

                }
                Utilities.ExtendableArray<Joint> temp = Joints;
                Joints = Keepers;
                Keepers = temp;

                // First pass on joints only breaks msot contradicting constraints
                EvaluateJoints(Joints, false,true);
                // 2 pass on joints evaluates the joints that leave one more dof

                EvaluateJoints(OneSidedJoints, true,true);
                EvaluateJoints(RigidJoints, true,true);


                for (int i = 0; i < Bodies.Count; i++)
                {
                    Bodies[i].Step(stepsize);
                }
        }


        /// <summary>
        /// Cancels closing speed along each contact normal with a mass-weighted impulse, then may
        /// lift node 0's body out of penetration. With OneSided set, node 1's body counts in the
        /// relative velocity but gets no impulse and adds nothing to massSumInv, so it acts as
        /// immovable.
        /// </summary>
        private void EvaluateJoints(Utilities.ExtendableArray<Joint> Joints, bool OneSided, bool Depenetrate)
        {
            // LOCAL VARIABLE
            float tempF = 0;
            float tempF1 = 0;
            for (int i = 0; i < Joints.Count; i++)
            {
                float massSum = Joints[i].JointNodes[0].OtherBody.Mass;
                float massSumInv = 1 / Joints[i].JointNodes[0].OtherBody.Mass;
                // If node 0's body has an XZConstraint, the normal is realigned with it and
                // renormalized; a squared length under 0.001 falls back to straight up.
                if (Joints[i].JointNodes[0].OtherBody.XZConstraint.IsEmpty())
                {
                    ContactNormal.SetValue(((ContactJoint)Joints[i]).contact.geom.Normal);
                }
                else
                {
                    Rotation.XZAlignVector(((ContactJoint)Joints[i]).contact.geom.Normal, Joints[i].JointNodes[0].OtherBody.XZConstraint, ContactNormal);
                    Vector3Class.LengthSq(ContactNormal, out tempF);
                    if (tempF < .001f)
                    {
                        ContactNormal.SetValue(0,1,0);
                    }
                    else ContactNormal.Normalize();

                }
                // Velocity Resolving
                Vector3Class.Dot(Joints[i].JointNodes[0].OtherBody.Velocity, ContactNormal, out tempF);

                if (!OneSided)
                {
                    massSum += Joints[i].JointNodes[1].OtherBody.Mass;

                    massSumInv += 1f / Joints[i].JointNodes[1].OtherBody.Mass;
                    Vector3Class.Dot(Joints[i].JointNodes[1].OtherBody.Velocity, ContactNormal, out tempF1);
                    tempF -= tempF1;
                }
                else if (Joints[i].JointNodes.Count > 1)
                {
                    Vector3Class.Dot(Joints[i].JointNodes[1].OtherBody.Velocity, ContactNormal, out tempF1);
                    tempF -= tempF1;
                }
                // Linear Impulses
                if (tempF < 0)
                {
                    // tempF < 0 means the bodies close along the normal. The impulse is closing
                    // speed over summed inverse mass: one-sided with mass 2 and closing speed 3
                    // gives 3 / 0.5 = 6.
                    float Relativevelocity = -tempF;
                    tempF = Relativevelocity / massSumInv;

                    ClosingVelocity.SetAs_Multiply(ContactNormal, ref tempF);

                    Joints[i].JointNodes[0].OtherBody.AddImpulse(ClosingVelocity, ((ContactJoint)Joints[i]).contact.geom.Pos);
                    if (!OneSided)
                    {
                        // The opposite impulse goes to node 1's body only when both sides move.
                        ClosingVelocity.Negate();
                        Joints[i].JointNodes[1].OtherBody.AddImpulse(ClosingVelocity, ((ContactJoint)Joints[i]).contact.geom.Pos);
                    }
                }
                
                if (Depenetrate)
                {
                    float depth = ((ContactJoint)Joints[i]).contact.geom.Depth;

                    // For one-sided contacts Mass * massSumInv is 1, so the shift equals depth;
                    // with two equal masses it is 2, so node 0's body takes half the depth.
                    tempF = depth / (Joints[i].JointNodes[0].OtherBody.Mass * massSumInv);
                    Penetration.SetAs_Multiply(ContactNormal, ref tempF);
                    // Only an upward correction is applied, and only its Y part: a normal of (0.6,
                    // 0.8, 0) with one-sided depth 0.1 lifts the body 0.08 and ignores X.
                    if (Penetration.Y > 0)
                    {


                        tempV.SetValue(0, Penetration.Y, 0);
                        tempV.SetAs_Add(Joints[i].JointNodes[0].OtherBody.Position, tempV);
                        Joints[i].JointNodes[0].OtherBody.Position = tempV;

                    }
                }
            }
        }

        /// <summary>
        /// Adds a friction force to body.Force against its horizontal sliding velocity, bounded by
        /// mu times the force's component along the contact normal. Nothing happens when the body's
        /// Force or Velocity IsEmpty.
        /// </summary>
        private void AddFriction(Body body, ContactJointInfo JointInfo, float SecondsElapsed, Body OtherBody)
        {
            if (body.Force.IsEmpty() || body.Velocity.IsEmpty()) return;
            float tempf;
            float len = 0;

            // NormalForce and NormalVel are Force and Velocity projected on geom.Normal by dot
            // product; TangentVel is the rest of the velocity.
            Vector3Class.Dot(body.Force, JointInfo.geom.Normal, out tempf);

            // Compute normal constraint force
            NormalForce.SetAs_Multiply(JointInfo.geom.Normal, ref tempf);

            Vector3Class.Dot(body.Velocity, JointInfo.geom.Normal, out tempf);

            // Compute normal velocity
            NormalVel.SetAs_Multiply(JointInfo.geom.Normal, ref tempf);

            TangentVel.SetAs_Subtract(body.Velocity, NormalVel);

            // With a second body, its normal and tangential components are also taken off, so
            // NormalVel and TangentVel become relative to that body.
            if (OtherBody != null)
            {
                Vector3Class.Dot(OtherBody.Velocity, JointInfo.geom.Normal, out tempf);
                tempV.SetAs_Multiply(JointInfo.geom.Normal, ref tempf);
                NormalVel.SetAs_Subtract(NormalVel, tempV);
                tempV.SetAs_Subtract(OtherBody.Velocity, tempV);
                TangentVel.SetAs_Subtract(TangentVel, tempV);
            }
            // Compute Coulomb force (J = mu * |Fn|)
            Vector3Class.Length(NormalForce, out len);
            float coulombForce = JointInfo.surface.mu * len;

           

            // Zeroing Y keeps friction in the horizontal plane whatever the contact normal is.
            TangentVel.Y = 0;

          

            // Compute tangential velocity (after applying normal constraint)
            Vector3Class.Length(TangentVel, out tempf);

            // If tangential velocity is significantly different from zero, apply dynamic friction
            if (tempf > float.Epsilon)
            {
                // Apply dynamic friction
                // Notes: 
                // * TangentVel is the direction in which this contact acts for dynamic friction
                // * Friction force is limited to maximum coulomb force.
                // * a = F/m

                tempf = tempf * body.Mass / SecondsElapsed;
                // The force is capped at what would stop the slide in one step, speed * mass /
                // SecondsElapsed, then negated to oppose motion. mu 0.5 and normal force 20 give
                // 10; speed 0.05, mass 2 and step 0.02 give a cap of 5, so 5 acts against
                // TangentVel.
                coulombForce = -Math.Min(coulombForce, tempf);

                tempV.SetValue(TangentVel);//push= dir*-f
                tempV.Normalize();
                tempV.SetAs_Multiply(tempV, ref coulombForce);
                tempV.SetAs_Add(tempV, body.Force);
                body.Force = tempV;


            }

        }

        /// <summary>
        /// Pushes ReactingBody toward AffectingBody's velocity with gain (1 + depth) * Mass *
        /// Gravity / 2; depth 0.1 and mass 2 give 1.1 times Gravity. No push when the velocities
        /// point the same way and the vector GetVectorPortion returns is at least as long as
        /// AffectingBody's velocity.
        /// </summary>
        private void AddForce(Body ReactingBody, Body AffectingBody, float depth)
        {
            float tempF;
            Vector3Class.Dot(AffectingBody.Velocity, ReactingBody.Velocity, out tempF);
            if (tempF >0)
            {
                Vector3Class.LengthSq(AffectingBody.Velocity, out tempF);

                Rotation.GetVectorPortion(ReactingBody.Velocity, AffectingBody.Velocity, tempV);
                float len;
                Vector3Class.LengthSq(tempV, out len);

                if (len >= tempF) return;
                

            }

            tempF = ((1f + depth) * ReactingBody.Mass * MadPhysicsDefinitions.Constants.Gravity) / 2f;
           

            // The force is the velocity difference times the gain, so it grows with both the
            // mismatch and the depth.
            tempV.SetAs_Subtract(AffectingBody.Velocity, ReactingBody.Velocity);
            tempV.SetAs_Multiply(tempV, ref tempF);
            ReactingBody.AddForce(tempV);
        }

       /// <summary>
       /// Removes the part of Body.Force pointing against the constraint direction, overshooting by
       /// ERP. With ERP 0.2 and a component of -10 along the direction, 12 times the direction is
       /// subtracted, leaving +2.
       /// </summary>
       private void RestrictBodyForce(Body Body, Vector3Class Constraint, float depth, float ERP)
       {
           if (Body.XZConstraint.IsEmpty())
           {
               NormalForce.SetValue(Constraint);
           }
           else
           {
               // An XZConstraint on the body realigns the direction and renormalizes it.
               Rotation.XZAlignVector(Constraint, Body.XZConstraint, NormalForce);
               NormalForce.Normalize();

           }

           float tempF;
           Vector3Class.Dot(Body.Force, NormalForce, out tempF);
           if (tempF < 0)
           {
               tempF = tempF * (1 + ERP);

               tempV.SetAs_Multiply(NormalForce, ref tempF);
               tempV.SetAs_Subtract(Body.Force, tempV);
               Body.Force = tempV;
           }
       }

       /// <summary>
       /// Like RestrictBodyForce but on Velocity; a ConstraintVelocity makes the test relative and
       /// returns early unless the body closes on it. Normal speed -3 against a constraint speed of
       /// -1 gives -2, and with ERP 0.2 the velocity gains 2.4 along the direction.
       /// </summary>
       private void RestrictBodyVel(Body Body, Vector3Class Constraint, float depth, float ERP,
           Vector3Class ConstraintVelocity)
       {


           if (Body.XZConstraint.IsEmpty())
           {
               NormalForce.SetValue(Constraint);
           }
           else
           {
               Rotation.XZAlignVector(Constraint, Body.XZConstraint, NormalForce);
               NormalForce.Normalize();
           }
           float tempF;
           float tempF1;
           Vector3Class.Dot(Body.Velocity, NormalForce, out tempF);
           if (tempF < 0)
           {
               if (ConstraintVelocity != null)
               {
                   Vector3Class.Dot(ConstraintVelocity, NormalForce, out tempF1);
                   tempF -= tempF1;
                   if (tempF >= 0) return;
               }
               tempF = tempF * (1 + ERP);

               tempV.SetAs_Multiply(NormalForce, ref tempF);
               tempV.SetAs_Subtract(Body.Velocity, tempV);
               Body.Velocity = tempV;
           }
       }

    }
}
