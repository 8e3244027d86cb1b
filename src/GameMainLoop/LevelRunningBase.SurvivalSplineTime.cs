/*
 * Exposes SurvivalSplineTime as a constant 3, shared by every LevelRunningBase without
 * per-instance state.
 */
using Base3DWrappers;
using EvteLor.Definitions.MadShaders;
using GameObjects;
using GameObjects.Entity;
using GameObjectCollections;

namespace GameMainLoop
{
    public abstract partial class LevelRunningBase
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
