/*
 * Turns physics collision callbacks into character reactions. Damage volumes from another team
 * call IveBeenHit, and death zones call InstantDeath. Contacts on the character's own controller
 * body run GroundCheck, which sets isOnGround, the ground sound surface, the last grounded
 * position and the current moving platform. PreEvents clears the ground flag each frame and
 * Animate reads it afterwards. LastAttack and its timer stop one attack volume from hitting again
 * within AttackRefreshTime.
 */
using System;
using System.Collections.Generic;
using GameObjectCollections.Attacks;
using GameObjectCollections.DeathVolume;
using GameObjects;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.RigidBody;
using MadPhysicsDefinitions;
using MadPhysicsDefinitions.Bodies;
using Base3DWrappers;

namespace GameObjectCollections.CharacterController
{
    public partial class GameCharacter
    {
        /// <summary>
        /// The controller body is compared by reference with HitNode, to tell contacts on the
        /// character's main body from contacts on its other bodies.
        /// </summary>
        protected MadPhysicsDefinitions.Bodies.PhysicsBody ControllerPhysics { get { return ((GameObjects.Entity.PhysicsEntity.GamePhysicsEntity)CharacterNode).PhysicsBody; } }

        /// <summary>
        /// A body counts as a damage sphere when DamageSphereSearch returns a non-null name for it.
        /// That name is later passed to IveBeenHit.
        /// </summary>
        protected bool IsDamageSphere(PhysicsBody PhysicsBody)
        {
            return CharacterNode.DamageSphereSearch(PhysicsBody) != null;
        }

        protected void GroundCheck(GameObject GameObject, CollisionInfoClass CI)
        {
            // Once any contact this frame has counted as ground, later contacts are skipped.
            if (isOnGround)
                return;
            
            // Only body objects with the STOPPER collision mode bit can count as ground.
            if (GameObject is GameBody && (GameObject.AsPhysicsEntity.PhysicsBody.CollisionMode & CollisionModes.STOPPER) > 0)
            { 
                if(GameObject.ItemType == GameItemTypes.RigidBody && (GameObject as GameRigidBody).SoundSurface != SoundSurfaces.None)
                    GroundSoundSurface = (GameObject as GameRigidBody).SoundSurface;

                // The contact normal is aligned with the XZ constraint and normalized. A Y above
                // 0.5 then means the surface faces within 60 degrees of straight up, so steeper
                // walls are not ground.
                Utilities.Rotation.XZAlignVector(CI.Normal ,((GamePhysicsEntity)CharacterNode).PhysicsBody.XZConstraint, tempV);
                tempV.Normalize();
                if (tempV.Y > .5f)
                {
                    // The contact must lie below the character's Y plus half its bounding radius.
                    // For example, at Y 10 with radius 2, only contacts below 11 count, so touches
                    // high on the body are ignored.
                    float MaxHeight = CharacterNode.Position.Y + ((GamePhysicsEntity)CharacterNode).PhysicsBody.BoundingRadius / 2;
                    if (CI.Position.Y < MaxHeight)
                    {
                        isOnGround = true;
                        // This refills the grace timer that Animate counts down before it reports
                        // leaving the ground.
                        offgroundtimer = offgroundtime;

                        // A body with mass zero or less is treated as static. Standing on it
                        // records a respawn-style grounded position and clears any platform.
                        if (GameObject.AsPhysicsEntity.PhysicsBody.Mass <= 0) //is static
                        {
                            LastGroundedPosition.SetValue(CharacterNode.Position); 
                            OnMovingPlatform = null;
                            }
                        else
                            if (((BaseCollection)GameObject.TopLevelParent).CollectionType == CollectionTypes.MovingPlatform)
                                OnMovingPlatform = GameObject.TopLevelParent as GameObjectCollections.MovingPlatform.GameMovingPlatform;
                    }
                }
            }

        }

        /// <summary>
        /// Empty hook for subclasses. It receives the damage sphere name, the attack power, the
        /// first contact and the attack volume.
        /// </summary>
        protected virtual void IveBeenHit(string DamageName, int Power, CollisionInfoClass CI, GameObject AttackSphere)
        { }

        protected virtual void InstantDeath(CollisionInfoClass CI, GameDeathVolume DeathVolume)
        { }

        /// <summary>
        /// Seconds during which the same attack volume cannot hit again. Animate counts this down
        /// through LastAttackTimer.
        /// </summary>
        const float AttackRefreshTime = 0.5f;

        public override void OnCollisionBegin(PhysicsBody HitNode, GameObject GameObject, List<CollisionInfoClass> Info)
        {
            if (GameObject.ItemType == GameItemTypes.PhysicsVolume)
            {
                switch ((PhysicsTypes)GameObject.AsPhysicsEntity.PhysicsBody.PhysicsType)
                {
                    case PhysicsTypes.DamageRadius:
                        // The volume that last hit is ignored until Animate clears LastAttack.
                        if (GameObject != LastAttack)
                        {
                            if (IsDamageSphere(HitNode))
                            {
                                // Attacks from the character's own team do nothing, which compares
                                // against the AttackTeam property.
                                if (AttackUtilities.FindAttackParent(GameObject).AttackTeam != AttackTeam)
                                {

                                    LastAttack = GameObject;
                                    LastAttackTimer = AttackRefreshTime;
                                    // Only the first contact in Info is passed on, so Info must
                                    // hold at least one entry.
                                    IveBeenHit(CharacterNode.DamageSphereSearch(HitNode), AttackUtilities.FindAttackParent(GameObject).AttackPower, Info[0], GameObject);
                                }
                            }
                        }
                        break;
                    case PhysicsTypes.Character:
                        // A character-type volume touching the controller body raises an
                        // exception.
                        if (HitNode == ControllerPhysics)
                            throw new Exception("character is out of bounds");
                        break;
                    case PhysicsTypes.DeathZone:
                        // If the volume's parent is not a GameDeathVolume, the as cast passes
                        // null.
                        InstantDeath(Info[0], GameObject.ParentObject as GameDeathVolume);
                        break;
                }
            }
            else if(HitNode == ControllerPhysics)
            {
                // Objects other than volumes are ground-tested only on the controller body, and
                // every contact point is tried until one counts.
                foreach (CollisionInfoClass CI in Info)
                {
                    GroundCheck(GameObject, CI);
                }
            }
           
        }

        public override void OnCollisionActive(PhysicsBody HitNode, GameObject GameObject, List<CollisionInfoClass> Info)
        {
            // Ground is re-tested on every active contact. This is what keeps isOnGround true on
            // frames after the first touch, since PreEvents clears it.
            if (HitNode == ControllerPhysics)
            {
                foreach (CollisionInfoClass CI in Info)
                    GroundCheck(GameObject, CI);
            }
        }

        /// <summary>
        /// No ground handling is needed here. Losing the ground shows up as no callback setting
        /// isOnGround after PreEvents cleared it.
        /// </summary>
        public override void OnCollisionEnd(PhysicsBody HitNode, GameObject GameObject)
        {
         
        }
    }
}
