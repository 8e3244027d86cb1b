using Base3DWrappers;
using EvteLor.Definitions.MadShaders;
using EvteLor.Definitions.MadRenderInterfaces;
using EvteLor.Definitions.MadGraph;
using EvteLor.Definitions.MadMaterialStructs;
using MadPhysicsDefinitions.Bodies;
using GameObjects;
using GameObjectCollections.GameWideFunctions;
using GameObjects.Entity;
using EvteLor.Definitions.Collision.TrisBased.Algorithms;
using EvteLor.Definitions.Lighting.Models;
using MadPhysicsDefinitions;
using GameObjectCollections;
using GameObjectCollections.LevelControllers;
using GameObjectCollections.MadStaticModel.Special;
using GameObjectCollections.CharacterController.Wakefield;
using GameObjects.Vars;
using MadEngineGraphWrapper3DClasses;
using Xbox360GameObjectCollections.LevelControllers;
using EvteLor.Definitions.MadXml;

namespace GameMainLoop
{
    public abstract class LevelRunningBase
    {
        public static float SurvivalSplineTime
        {
            get
            {
                return 3f;
            }
        }
    }
}
