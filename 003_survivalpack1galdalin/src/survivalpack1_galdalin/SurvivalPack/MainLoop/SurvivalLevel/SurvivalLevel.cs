using EvteLor.Definitions.MadShaders;
using MadPhysicsDefinitions.Bodies;
using GameObjectCollections.CharacterController.Wakefield;
using GameObjects.Entity;
using GameObjects;
using EvteLor.Definitions.MadGraph;
using GameObjectCollections.Lights;
using GameObjectCollections;
using EvteLor.Definitions.MadMaterialStructs;
using GameObjectCollections.LevelControllers;
using GameObjectCollections.GameWideFunctions;
using Base3DWrappers;
using EvteLor.Definitions.MadRenderInterfaces;
using EvteLor.Definitions.MadMixerPreset;
using Xbox360GameObjectCollections.EntityControllers;

namespace GameMainLoop
{
    public class SurvivalLevel : LevelRunningBase
    {
    }
}
