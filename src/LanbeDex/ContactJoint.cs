/*
 * Turns one contact into solver constraint rows: a non-penetration row along the contact normal
 * and up to two friction rows along tangents. GetJointInfo1 decides the row count (1 to 3), counts
 * friction rows with infinite coefficients in nub, and caches the count in the_m; GetJointInfo2
 * reads the_m, so it must run after GetJointInfo1. GetJointInfo2 writes each row's Jacobian for
 * the first body and, when a second body exists, the negated terms for it, then the row's target,
 * bounds and optional mixing, at offsets and stride given by info.
 */
using Base3DWrappers;

namespace LanbeDex
{
    /// <summary>
    /// Collidable type of joint
    /// </summary>
    public class ContactJoint : Joint
    {
        /// <summary>
        /// Row count from the last GetJointInfo1, read by GetJointInfo2 to decide whether to fill
        /// friction rows 1 and 2.
        /// </summary>
        private int the_m;

        public ContactJoint()
        {

        }

        /// <summary>
        /// Scratch vectors shared by every contact joint; only meaningful during one GetJointInfo2
        /// call.
        /// </summary>
        private static Base3DWrappers.Vector3Class normal = Base3DWrappers.Vector3Class.Create();
        private static Base3DWrappers.Vector3Class c1 = Base3DWrappers.Vector3Class.Create();
        private static Base3DWrappers.Vector3Class c2 = Base3DWrappers.Vector3Class.Create();
        private static Base3DWrappers.Vector3Class J1l = Base3DWrappers.Vector3Class.Create();
        private static Base3DWrappers.Vector3Class J1a = Base3DWrappers.Vector3Class.Create();
        private static Base3DWrappers.Vector3Class J2l = Base3DWrappers.Vector3Class.Create();
        private static Base3DWrappers.Vector3Class J2a = Base3DWrappers.Vector3Class.Create();
        private static Base3DWrappers.Vector3Class t1 = Base3DWrappers.Vector3Class.Create();
        private static Base3DWrappers.Vector3Class t2 = Base3DWrappers.Vector3Class.Create();
        /// <summary>
        /// Negative mu or mu2 is clamped to zero in the stored surface itself. Without the mu2 mode
        /// a positive mu adds both friction rows, e.g. mu = 0.5 gives m = 3 and mu = 0 gives m = 1;
        /// with it mu and mu2 each add one row, so mu = 0.5, mu2 = 0 gives m = 2. An infinite
        /// coefficient adds one to nub per row it governs.
        /// </summary>
        public override void GetJointInfo1(JointInfo1Class info)
        {
            int minrows = 1;
            int nub = 0;
            if (contact.surface.mu < 0f)
            {
                contact.surface.mu = 0f;
            }
            if (((int)contact.surface.mode & (int)ContactModes.mu2) > 0)
            {
                if (contact.surface.mu > 0f)
                {
                    minrows++;
                }
                if (contact.surface.mu2 < 0f)
                {
                    contact.surface.mu2 = 0f;
                }
                if (contact.surface.mu2 > 0.0f)
                {
                    minrows++;
                }
                if (float.IsInfinity(contact.surface.mu))
                {
                    nub++;
                }
                if (float.IsInfinity(contact.surface.mu2))
                {
                    nub++;
                }
            }
            else
            {
                if (contact.surface.mu > 0f)
                {
                    minrows = minrows + 2;
                }
                if (float.IsInfinity (contact.surface.mu))
                {
                    nub = nub + 2;
                }
            }
            the_m = minrows;
            info.m = minrows;
            info.nub = nub;
        }
        /// <summary>
        /// Writes a vector into three consecutive floats of the Jacobian array starting at offset.
        /// </summary>
        private static void VecCopy(Vector3Class vec, float[] arr, int offset)
        {
            arr[offset + 0] = vec.X;
            arr[offset + 1] = vec.Y;
            arr[offset + 2] = vec.Z;
        }
        public override void GetJointInfo2(JointInfo2Class info)
        {
            int s = info.rowskip;
            int s2 = 2 * s;
            normal.SetValue(contact.geom.Normal);
            c2.SetValue(0f, 0f, 0f);
            // c1 is the lever arm from the first body's position to the contact point; J1a = c1 ×
            // n turns the body's angular velocity into velocity along the normal, pairing with J1l
            // for its linear velocity.
            c1.SetAs_Subtract(contact.geom.Pos, JointNodes[0].OtherBody.Position);
            J2l.SetValue(0f, 0f, 0f);
            J2a.SetValue(0f, 0f, 0f);
            J1l.SetValue(normal);
            J1a.SetAs_Cross (c1,normal);
            // The second body's terms are the negation of its own lever-arm terms, so the row
            // measures the relative normal velocity of the two bodies at the contact.
            if (JointNodes.Count > 1 && info.J2lp >= 0)
            {
                c2.SetAs_Subtract(contact.geom.Pos, JointNodes[1].OtherBody.Position);

                J2l.SetValue(normal);
                J2l.Negate ();
                J2a.SetAs_Cross (c2,normal);
                J2a.Negate ();
                VecCopy(J2l, info.JA.BaseArray, info.J2lp);
                VecCopy(J2a, info.JA.BaseArray, info.J2ap);
            }
            VecCopy(J1a, info.JA.BaseArray, info.J1ap);
            VecCopy(J1l, info.JA.BaseArray, info.J1lp);
            float erp = info.erp;
            if (((int)contact.surface.mode & (int)ContactModes.erp) > 0)
            {
                erp = contact.surface.soft_erp;
            }
            // k turns penetration into a correcting velocity; depth1 leaves 0.0001 of penetration
            // uncorrected. Example: fps 60 and erp 0.2 give k = 12, and a depth of 0.0101 gives a
            // target of 12 × 0.01 = 0.12.
            float k = info.fps * erp;
            float depth1 = contact.geom.Depth - .0001f;
            if (depth1 < 0f)
            {
                depth1 = 0f;
            }
            if (((int)contact.surface.mode & (int)ContactModes.cfm) > 0)
            {
                info.cfmA[info.cfmp] = contact.surface.soft_cfm;
            }

            float motionN = 0.0f;
            //joint is motor when motionN>0
            if (((int)contact.surface.mode & (int)ContactModes.motion_n) > 0)
            {
                motionN = contact.surface.motionN;
            }

            float limit_error = k * depth1;
            float limit_error_and_motor = limit_error + motionN;
            info.cA[info.cp] = limit_error_and_motor;
            float rel_vel = 0, normalVel = 0;
            // With bounce on, normalVel is the current relative velocity along the normal
            // (Jacobian times velocities) less motionN. When the bodies approach faster than
            // bounce_vel, -bounce × normalVel + motionN replaces the target if larger; e.g.
            // normalVel -2 and bounce 0.5 give 1.
            if (((int)contact.surface.mode & (int)ContactModes.bounce) > 0)
            {
                Base3DWrappers.Vector3Class.Dot (J1l,JointNodes[0].OtherBody.Velocity, out normalVel);
                Base3DWrappers.Vector3Class.Dot(J1a, JointNodes[0].OtherBody.AngularVelocity, out rel_vel);
                normalVel += rel_vel;
                if (JointNodes.Count > 1)
                {
                    Base3DWrappers.Vector3Class.Dot (J2l, JointNodes[1].OtherBody.Velocity, out rel_vel);
                    normalVel += rel_vel;
                    Base3DWrappers.Vector3Class.Dot (J2a, JointNodes[1].OtherBody.AngularVelocity, out rel_vel);
                    normalVel += rel_vel;
                }

                normalVel -= motionN;
                
                //when moving slowly, do not bounce
                if (contact.surface.bounce_vel >= 0.0 && -normalVel > contact.surface.bounce_vel)
                {
                    float newc = -contact.surface.bounce * (normalVel) + motionN;
                	if (newc > info.cA[info.cp])
                    {
						info.cA[info.cp] = newc;
                    }
                }
                
            }
            // Caps the target from correction, motion or bounce at 300.
            float max = 300f;
            if (info.cA[info.cp] > max)
            {
                info.cA[info.cp] = max;
            }
            // Bounds 0 to +infinity let the normal row only push the bodies apart.
            info.loA[info.lop] = 0f;
            info.hiA[info.hip] = float.PositiveInfinity;
            t1.SetValue(0f, 0f, 0f);
            t2.SetValue(0f, 0f, 0f);
            // Row 1 sits one rowskip past each base offset and row 2 two. With the fdirn mode t1
            // comes from fdir1 and t2 = n × t1; otherwise CrazyMath.PlaneSpace derives both from
            // the normal.
            if (the_m >= 2)
            {
                if (((int)contact.surface.mode & (int)ContactModes.fdirn) > 0)
                {
                    t1.SetValue(contact.fdir1);
                    t2.SetAs_Cross(normal, t1);
                }
                else 
                {
                    CrazyMath.PlaneSpace(normal, t1, t2);
                }
                J1l.SetValue(t1);
                J1a.SetAs_Cross (c1, t1);
                if (JointNodes.Count > 1 && info.J2lp >= 0)
                {
                    J2l.SetValue(t1);
                    J2l.Negate ();
                    J2a.SetAs_Cross (c2, t1);
                    J2a.Negate ();
                }
                VecCopy(J1a, info.JA.BaseArray, info.J1ap + s);
                VecCopy(J1l, info.JA.BaseArray, info.J1lp + s);
                VecCopy(J2a, info.JA.BaseArray, info.J2ap + s);
                VecCopy(J2l, info.JA.BaseArray, info.J2lp + s);
                if (((int)contact.surface.mode & (int)ContactModes.motion_1) > 0)
                {
                    info.cA[info.cp + 1] = contact.surface.motion1;
                }
                // Friction in this row is bounded by ±mu; approx1_1 sets its findex entry to 0,
                // the index of the normal row.
                info.loA[info.lop + 1] = -contact.surface.mu;
                info.hiA[info.hip + 1] = contact.surface.mu;
                if (((int)contact.surface.mode & (int)ContactModes.approx1_1) > 0)
                {
                    info.findexA[info.findexp + 1] = 0;
                }
                if (((int)contact.surface.mode & (int)ContactModes.slip1) > 0)
                {
                    info.cfmA[info.cfmp + 1] = contact.surface.slip1;
                }
            }
            if (the_m >= 3)
            {
                J1l.SetValue(t2);
                J1a.SetAs_Cross (c1, t2);
                if (JointNodes.Count > 1 && info.J2lp >= 0)
                {
                    J2l.SetValue(t2);
                    J2l.Negate ();
                    J2a.SetAs_Cross (c2, t2);
                    J2a.Negate ();
                }
                VecCopy(J1a, info.JA.BaseArray, info.J1ap + s2);
                VecCopy(J1l, info.JA.BaseArray, info.J1lp + s2);
                VecCopy(J2a, info.JA.BaseArray, info.J2ap + s2);
                VecCopy(J2l, info.JA.BaseArray, info.J2lp + s2);
                if (((int)contact.surface.mode & (int)ContactModes.motion_2) > 0)
                {
                    info.cA[info.cp + 2] = contact.surface.motion2;
                }
                // Row 2 uses mu2 as its bound only in the mu2 mode, otherwise the same mu as row
                // 1.
                if (((int)contact.surface.mode & (int)ContactModes.mu2) > 0)
                {
                    info.loA[info.lop + 2] = -contact.surface.mu2;
                    info.hiA[info.hip + 2] = contact.surface.mu2;
                }
                else
                {
                    info.loA[info.lop + 2] = -contact.surface.mu;
                    info.hiA[info.hip + 2] = contact.surface.mu;
                }
                if (((int)contact.surface.mode & (int)ContactModes.approx1_2) > 0)
                {
                    info.findexA[info.findexp + 2] = 0;
                }
                if (((int)contact.surface.mode & (int)ContactModes.slip2) > 0)
                {
                    info.cfmA[info.cfmp + 2] = contact.surface.slip2;
                }
            }
        }

        /// <summary>
        /// Surface settings, contact geometry and fdir1 for this joint; GetJointInfo1 may rewrite
        /// surface.mu and mu2.
        /// </summary>
        public ContactJointInfo contact = new ContactJointInfo();
    }

}
