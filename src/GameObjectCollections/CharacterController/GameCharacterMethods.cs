/*
 * Runs the per-frame update and the movement helpers. Animate filters the stick input, advances
 * the base collection and expires the attack lockout. It then turns this frame's ground contact
 * into state machine events, with a grace period before leaving the ground is reported, and
 * finally steps the state machine with the filtered direction. The goal-velocity methods either
 * write velocity directly or, with MoveModeSetVel false as declared, push toward the goal with a
 * force proportional to the speed difference.
 */
using System;
using GameObjects;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.RigidBody;
using Base3DWrappers;

namespace GameObjectCollections.CharacterController
{
    public partial class GameCharacter
    {
        /// <summary>
        /// Grace period before leaving the ground is reported
        /// </summary>
        private static float offgroundtime = 0.5f;

        /// <summary>
        /// The Node containing the character
        /// </summary>
        public GameAnimatedBody CharacterNode { get { return (GameAnimatedBody)CollectionNodes[0]; } }

        public Vector3Class CharacterPosition { get { return CharacterNode.PhysicsBody.Position; } }

        public override CollectionTypes CollectionType { get { return CollectionTypes.Character; } }

        protected virtual void FilterUserDirection()
        {
            // Dead zone of 0.2 per axis. With SmoothAnalgue set, if either axis exceeds it both
            // are kept, so (0.1, 0.9) stays as it is. Otherwise each small axis is zeroed, so
            // (0.1, 0.9) becomes (0, 0.9).
            const float FILTER_LENGTH = .2f;
            //so that the sensitivity is better weighted
            if (StateMachine.SmoothAnalgue)
            {
                if (Math.Abs(UserDirection.X) > FILTER_LENGTH || Math.Abs(UserDirection.Y) > FILTER_LENGTH)
                    return;
            }

            if (Math.Abs(UserDirection.X) <= FILTER_LENGTH)
                UserDirection.X = 0.0f;

            if (Math.Abs(UserDirection.Y) <= FILTER_LENGTH)
                UserDirection.Y = 0.0f;
        }

        public override void Animate(float SecondsElapsed)
        {
            FilterUserDirection();
            base.Animate(SecondsElapsed);
            
            // While Locked, the lockout timer, ground events and the state machine are not
            // advanced.
            if (Locked)
                return;

            if (LastAttackTimer > 0)
            {
                // LastAttackTimer is started by OnCollisionBegin. When it runs out, the same
                // volume can hit again.
                LastAttackTimer -= SecondsElapsed;
                if (LastAttackTimer <= 0)
                    LastAttack = null;
            }

            if (isOnGround != wasOnGround)
            {
                //checking for a state change in ground contact
                if (isOnGround)
                {
                    if(StateMachine != null)
                        StateMachine.HandleEvent(CharacterController.StateMachine.TransitionEventTypes.ContactGroundBegin);
                }
                else
                {
                    // GroundCheck refills offgroundtimer to offgroundtime (0.5). ContactGroundEnd
                    // is sent only once the timer has gone below zero.
                    if(offgroundtimer < 0) //after the grace period
                    {
                        if (StateMachine != null)
                            StateMachine.HandleEvent(CharacterController.StateMachine.TransitionEventTypes.ContactGroundEnd);
                    }
                    else
                    {
                        // Within the grace period the character is still reported as grounded, and
                        // the timer drops only while falling. Because isOnGround is forced true,
                        // the next PreEvents makes wasOnGround true again, so this branch repeats
                        // each frame. At 60 frames per second, roughly half a second of falling
                        // ends the grace period.
                        isOnGround = true;
                        if (CharacterNode.PhysicsBody.Velocity.Y < 0)
                            offgroundtimer -= SecondsElapsed;
                    }
                }
            }
            else
            { 
                // When contact is unchanged, a continuing ground or air event is sent every frame.
                if(isOnGround)
                {
                    if (StateMachine != null)
                        StateMachine.HandleEvent(CharacterController.StateMachine.TransitionEventTypes.ContactingGround);
                }
                else
                {
                    if (StateMachine != null)
                        StateMachine.HandleEvent(CharacterController.StateMachine.TransitionEventTypes.NotContactingGround);
                }
            }
                       
            if(StateMachine != null)
                StateMachine.Animate(SecondsElapsed, UserDirection);
            
        }

        /// <summary>
        /// Static, so it applies to every character. Left false, the movement helpers use forces.
        /// </summary>
        private static bool MoveModeSetVel = false;

        #region Movement
        internal void SetGoalVelocityY(float GoalSpeed)
        {
            if (MoveModeSetVel)
            {
                CharacterNode.PhysicsBody.Velocity.Y = GoalSpeed;
            }
            else
            {
                float vel = CharacterNode.PhysicsBody.Velocity.Y;
                // Force = mass × 9.8 × (goal − current). For example, mass 2, goal 5 and current 3
                // give an upward force of 39.2, which falls to zero as the speed reaches the goal.
                temp = (CharacterNode.PhysicsBody.Mass * 9.8f) * (GoalSpeed - vel);
                tempV.SetValue(0, 1, 0);
                tempV.SetAs_Multiply(tempV, ref temp);
                CharacterNode.PhysicsBody.AddForce(tempV);
            }
        }

        internal void SetGoalVelocityXZ(float GoalSpeed)
        {
            if (MoveModeSetVel)
            {
                // This scales the XZ constraint by the goal speed, so a goal speed of 4 with
                // constraint (0, 0, 1) sets X to 0 and Z to 4.
                tempV.SetAs_Multiply(CharacterNode.PhysicsBody.XZConstraint, ref GoalSpeed);

                CharacterNode.PhysicsBody.Velocity.Z = tempV.Z;
                CharacterNode.PhysicsBody.Velocity.X = tempV.X;
            }
            else
            {
                //Account for vertical motion in the speed
                tempV.SetValue(CharacterNode.PhysicsBody.Velocity);
                // The horizontal speed is the full length of the XZ velocity, signed by whether it
                // points along the constraint. For example, (3, 0, 4) with constraint (0, 0, 1)
                // gives a length of 5 and a positive dot, so the speed is 5.
                tempV.Y = 0;
                Vector3Class.Length(tempV, out temp);
                float vel = 0;
                Vector3Class.Dot(CharacterNode.PhysicsBody.XZConstraint, tempV, out vel);
                vel = (Math.Sign(vel) * temp);

                //calculate the force to accelerate to a fixed ground speed
                temp = CharacterNode.PhysicsBody.Mass * 9.8f * (GoalSpeed - vel);
                // The force acts only along the XZ constraint, with a size of mass × 9.8 × (goal −
                // speed).
                tempV.SetAs_Multiply(CharacterNode.PhysicsBody.XZConstraint, ref temp);

                CharacterNode.PhysicsBody.AddForce(tempV);         
            }

        }

        internal void SetGoalVelocityXZ(Vector3Class GoalVelocity)
        {
            if (MoveModeSetVel)
            {
                CharacterNode.PhysicsBody.Velocity.Z = GoalVelocity.Z;
                CharacterNode.PhysicsBody.Velocity.X = GoalVelocity.X;
            }
            else
            {
                // tempV is reused as scratch space. Its Y is zeroed so this path applies no
                // vertical force.
                tempV.Y = 0;
                // Each horizontal axis gets its own force proportional to its gap from the goal. Y
                // velocity is left to other code.
                tempV.X = CharacterNode.PhysicsBody.Mass * 9.8f * (GoalVelocity.X - CharacterNode.PhysicsBody.Velocity.X);
                tempV.Z = CharacterNode.PhysicsBody.Mass * 9.8f * (GoalVelocity.Z - CharacterNode.PhysicsBody.Velocity.Z);

                CharacterNode.PhysicsBody.AddForce(tempV);
            }
        }

        internal void SetVelocityZero()
        {
            // Only horizontal motion is stopped, and vertical velocity is kept.
            CharacterNode.PhysicsBody.Velocity.X = 0;
            CharacterNode.PhysicsBody.Velocity.Z = 0;
        }

        internal void SetVelocityImpulse(Vector3Class Vel)
        {
            // Unlike SetVelocityZero, this sets the whole velocity, including Y.
            CharacterNode.PhysicsBody.Velocity = Vel;
        }
        #endregion

        public override void GetPosition(Base3DWrappers.Vector3Class Result)
        {
            // Position reads and writes go straight to the character node.
            CharacterNode.GetPosition(Result);
        }

        public override void SetPosition(Vector3Class Value)
        {
            CharacterNode.SetPosition(Value);
        }

        /// <summary>
        /// Empty hooks for subclasses.
        /// </summary>
        public virtual void Pause()
        { }

        public virtual void UnPause()
        { }
    }
}
