/*
 * Attack helpers: one builds a detached physics volume from a single box, sphere or capsule
 * primitive, and the other walks up a parent chain to the nearest object that implements
 * AttackInterface.
 */
using System;
using Base3DWrappers;
using GameObjects;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity.PhysicsEntity.EmptyPhysicsVolume;
using GameObjects.Entity;
using MadPhysicsDefinitions.Bodies;
using MadPhysicsDefinitions.Primitives;

namespace GameObjectCollections.Attacks
{
    public static class AttackUtilities
    {
        public static GameEmptyPhysicsVolume CreateAttackSphere(GameInstance GameInstance, Vector3Class Scaling, PrimitiveTypes Type)
        {
            // Uses an identity transform, so the primitive sits at the volume's origin.
            return CreateAttackSphere(GameInstance, Scaling, MatrixClass.CreateFromIdentity(), Type);
        }

        public static GameEmptyPhysicsVolume CreateAttackSphere(GameInstance GameInstance, Vector3Class Scaling, MatrixClass Transform, PrimitiveTypes Type)
        {
            Primitive P;
            // Any PrimitiveTypes value other than Box, Sphere or Capsule throws.
            switch (Type)
            {
                case PrimitiveTypes.Box:
                    P = new Box(Vector3Class.Create(Scaling));
                    break;

                case PrimitiveTypes.Sphere:
                    P = new Sphere(Vector3Class.Create(Scaling));
                    break;

                case PrimitiveTypes.Capsule:
                    P = new Capsule(Vector3Class.Create(Scaling));
                    break;

                default:
                    throw new Exception("unknown primitive type : " + Type);
            }

            P.Transform.SetValue(Transform);
            // The single primitive is wrapped in a one-element compound body, and the volume is
            // created with the Detatched physics type.
            return new GameEmptyPhysicsVolume(GameInstance, PhysicsTypes.Detatched, GameInstance.PhysicsWorld.PhysicsBodyStorage.LoadCompoundPhysicsBody(new Compound_CreationInfo(new Primitive[] { P })));
        }

        public static AttackInterface FindAttackParent(GameObject GameObject)
        {
            if (GameObject is AttackInterface)
                return (AttackInterface)GameObject;

            // Recurses up the ParentObject links. If no ancestor implements AttackInterface, the
            // walk reaches a null parent, and reading its ParentObject throws
            // NullReferenceException.
            return FindAttackParent(GameObject.ParentObject);
        }
    }
}
