/*
 * Builds bodies in the World from creation info. Compound bodies are built from their primitive
 * list, and a sphere first primitive is forced to uniform scale. Collision-tree bodies are built
 * from a named mesh and transform through the render controller. Liquid bodies are rejected with
 * NotSupportedException.
 */
using System;
using System.Linq;

using EvteLor.Definitions;
using MadPhysicsDefinitions.Primitives;
using MadPhysicsDefinitions.Bodies;
using Utilities;
using Base3DWrappers;

namespace LanbeDex
{
    internal class BodyCreator : PhysicsBodyLoading
    {
        World World;
        RenderControllerInterface RenderController;

        public BodyCreator(World World, RenderControllerInterface RenderController)
        {
            this.World = World;
            this.RenderController = RenderController;
        }

        public override PhysicsBody LoadCompoundPhysicsBody(Compound_CreationInfo CreationInfo)
        {
            // Only the first primitive is checked, and indexing it means the info must hold at
            // least one primitive.
            if (CreationInfo.Primitives[0].PrimitiveType == PrimitiveTypes.Sphere)
            {
                if (CreationInfo.Primitives[0].Scaling.X != CreationInfo.Primitives[0].Scaling.Y || CreationInfo.Primitives[0].Scaling.X != CreationInfo.Primitives[0].Scaling.Z)
                {
                    // Non-uniform sphere scaling is replaced by its largest axis on all three,
                    // e.g. (1, 2, 3) becomes (3, 3, 3).
                    float Maximal = Math.Max(CreationInfo.Primitives[0].Scaling.X, Math.Max(CreationInfo.Primitives[0].Scaling.Y, CreationInfo.Primitives[0].Scaling.Z));
                    CreationInfo.Primitives[0].Scaling.SetValue(Maximal, Maximal, Maximal);
                }
            }

            return World.CreateBody(CreationInfo.Primitives, CreationInfo);
        }

        static MatrixClass tempM = MatrixClass.Create();

        public override PhysicsBody LoadCollisionTreePhysicsBody(CollisionTree_CreationInfo CreationInfo)
        {
            return World.CreateBody(CreationInfo.MeshName, CreationInfo.Transform, CreationInfo, RenderController);
        }

        public override PhysicsBody LoadLiquidPhysicsBody(Liquid_CreationInfo CreationInfo)
        {
            throw new NotSupportedException();
        }
    }
}
