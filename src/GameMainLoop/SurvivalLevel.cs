/*
 * Survival level type that adds nothing to LevelRunningBase.
 */
using EvteLor.Definitions.MadShaders;
using GameObjects.Entity;
using GameObjects;
using GameObjectCollections;
using Base3DWrappers;

namespace GameMainLoop
{
    public class SurvivalLevel : LevelRunningBase
    {
    }
}
