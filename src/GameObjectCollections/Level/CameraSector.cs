/*
 * Holds one level sector's camera and rendering settings, applies them to the renderer, and places
 * the camera around two players each frame. EnableSector sends the fog, depth blur, shadow map and
 * near and far planes. AnimateCamera clamps the follow distance and builds camera offsets in
 * shared static vectors. It passes them to the camera container, then narrows every player's
 * allowed Z range to fit the camera frustum. The reading constructor and Write use the same field
 * order, so a change to one needs the same change in the other.
 */
using System;
using System.IO;
using Base3DWrappers;
using EvteLor.Definitions;
using Microsoft.Xna.Framework;
using EvteLor.Definitions.MadFog;
using GameObjectCollections.CharacterController;
using EvteLor.Definitions.MadDepthBlur;

namespace GameObjectCollections.Level
{
    public class CameraSector
    {
        public float CameraPositionHeightOffset = 5;
        public float CameraPositionSideOffset;
        public float CameraTargetHeightOffset = 1;
        /// <summary>
        /// AnimateCamera clamps the requested camera distance into this range.
        /// </summary>
        public float MinCameraDistance = 11; public float MaxCameraDistance = 21;
        public float CameraTargetSideOffset;
        public FogInfo FogInfo;
        public DepthBlur DepthBlur;

        public Vector3Class ShadowLightPosition = Vector3Class.Create(0, 100, 0);
        public Vector3Class ShadowMapDimensions = Vector3Class.Create(30, 20, 30);

        public float CameraZNearPlane = 1; public float CameraZFarPlane = 1000;

        public int PreviousSector = -1;

        /// <summary>
        /// All sectors share this flag. When it is set, AnimateCamera uses the same close fixed
        /// framing as the Fear bonus mode.
        /// </summary>
        public static bool FinalDeathActive = false;


        /// <summary>
        /// Every sector reuses these static scratch vectors on every AnimateCamera call, so their
        /// contents hold only until the next call.
        /// </summary>
        public static Vector3Class CamPos = Vector3Class.Create();
        public static Vector3Class CamTarget = Vector3Class.Create();

        static Vector3Class tempV = Vector3Class.Create();
        static Vector3Class PlayerPos = Vector3Class.Create();

        public Vector3Class InitialHitVector;

        public CameraSector() { }

        /// <summary>
        /// Reads the fields in exactly the order Write emits them: six floats, fog, depth blur, two
        /// vectors, then the near and far planes.
        /// </summary>
        public CameraSector(System.IO.BinaryReader breader)
        {
            CameraPositionHeightOffset = breader.ReadSingle();
            CameraPositionSideOffset = breader.ReadSingle();
            CameraTargetHeightOffset = breader.ReadSingle();
            MinCameraDistance = breader.ReadSingle();
            MaxCameraDistance = breader.ReadSingle();
            CameraTargetSideOffset = breader.ReadSingle();
            FogInfo = new FogInfo(breader);
            DepthBlur = new DepthBlur(breader);
            ShadowLightPosition = Utilities.SerialUtilities.ReadVector3(breader);
            ShadowMapDimensions = Utilities.SerialUtilities.ReadVector3(breader);
            CameraZNearPlane = breader.ReadSingle();
            CameraZFarPlane = breader.ReadSingle();
        }
        public void Write(BinaryWriter bwriter)
        {
            bwriter.Write(CameraPositionHeightOffset);
            bwriter.Write(CameraPositionSideOffset);
            bwriter.Write(CameraTargetHeightOffset);
            bwriter.Write(MinCameraDistance);
            bwriter.Write(MaxCameraDistance);
            bwriter.Write(CameraTargetSideOffset);
            FogInfo.Write(bwriter);
            DepthBlur.Write(bwriter);
            Utilities.SerialUtilities.Write(bwriter, ShadowLightPosition);
            Utilities.SerialUtilities.Write(bwriter, ShadowMapDimensions);

            bwriter.Write(CameraZNearPlane);
            bwriter.Write(CameraZFarPlane);
        }


        public void EnableSector(GameObjects.GameInstance GameInstance)
        {
            GameInstance.RenderController.SetDepthBlur(DepthBlur);
            GameInstance.RenderController.SetFog(FogInfo);
            GameInstance.RenderController.SetShadowMap(ShadowLightPosition, ShadowMapDimensions );
            GameInstance.Scene.CameraContainer.UpdateZPlanes(CameraZNearPlane, CameraZFarPlane);
        }

        internal float AnimateCamera(GameObjects.GameInstance GameInstance, UserCharacter[] Running_Players, float CameraDistance, float SecondsElapsed, Guid CameraID)
        {
            // With the defaults 11 and 21, a request of 25 becomes 21 and a request of 5 becomes
            // 11. The clamped value is returned so the caller can keep it.
            CameraDistance = Math.Min(Math.Max(CameraDistance, MinCameraDistance), MaxCameraDistance);

            float CamPositionHeight = CameraPositionHeightOffset;
            float CamPositionSide = CameraPositionSideOffset;
            float CamTargetSide = CameraTargetSideOffset;

            float CamTargetHeight = CameraTargetHeightOffset;


            // This override sets the distance to 5 after the clamp, so the close framing ignores
            // the sector's Min and Max.
            if (BonusMode.Current == BonusModes.Fear || FinalDeathActive)
            {
                CameraDistance = 5;
                CamPositionHeight = 2;
                CamPositionSide = 0;
                CamTargetHeight = 1;
                CamTargetSide = 0;
            }

            CamPos.SetValue(CameraDistance, CamPositionHeight, CamPositionSide);
            CamTarget.SetValue(0, CamTargetHeight, CamTargetSide);

            // This call reads indexes 0 and 1, so the array must hold at least two players.
            GameInstance.Scene.CameraContainer.SetInfo_Continuous(Running_Players[0].CharacterNode, Running_Players[1].CharacterNode, CamPos, CamTarget, CameraID);

            // These sentinels mark that no Z has been taken yet. The checks against half the
            // extreme value detect the first player and take that player's Z directly.
            float MaxZPos = float.MaxValue;
            float MaxZNeg = float.MinValue;
            for (int p1 = 0; p1 < Running_Players.Length; p1++)
            {

                // Finds the point on the frustum's first clip plane nearest this player and keeps
                // the largest such Z across all players.
                GameInstance.RenderController.Camera.GetCamera().Frustrum.ClipPlanes[0].ClosestPoint(Running_Players[p1].CharacterNode.Position, tempV);
                if (MaxZPos > float.MaxValue / 2)
                {
                    MaxZPos = tempV.Z;
                }
                else
                {
                    MaxZPos = Math.Max(MaxZPos, tempV.Z);
                }

                // Does the same with the second clip plane, keeping the smallest Z.
                GameInstance.RenderController.Camera.GetCamera().Frustrum.ClipPlanes[1].ClosestPoint(Running_Players[p1].CharacterNode.Position, tempV);
                if (MaxZNeg < float.MinValue / 2)
                {
                    MaxZNeg = tempV.Z;
                }
                else
                {
                    MaxZNeg = Math.Min(MaxZNeg, tempV.Z);
                }
            }
            // Pulls both limits one unit inward. Example: if the nearest points on the first plane
            // have Z values 8 and 6, MaxZPos is 8 and then becomes 7.
            MaxZPos--; MaxZNeg++;

            for (int p1 = 0; p1 < Running_Players.Length; p1++)
            {
                // Every player's body gets the same bounds, so each player can only move within
                // the Z range just computed.
                Running_Players[p1].CharacterNode.PhysicsBody.MinZ = MaxZNeg;
                Running_Players[p1].CharacterNode.PhysicsBody.MaxZ = MaxZPos;
            }

            return CameraDistance;
        }

    }
}
