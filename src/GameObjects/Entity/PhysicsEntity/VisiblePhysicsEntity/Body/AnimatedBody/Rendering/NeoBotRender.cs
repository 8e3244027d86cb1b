/*
 * Renders an animated body's meshes frame by frame and draws a debug view of its bone hierarchy.
 * Draw copies the world matrix into the shared RenderParent and walks every BotFrame, rendering
 * each of its mesh indices through the matching entry of Shaders with that frame's bone matrices.
 * SwitchMesh and SwitchTexture replace a shader's resource and release the old one. DebugDrawBones
 * creates its own box shader on first use, then recurses from frame 0 through the Sibling and
 * FirstChild indices, drawing a box per bone and a trail of shrinking boxes back to its parent.
 */
using System;

using Base3DWrappers;
using EvteLor.Definitions.MadMaterial;
using EvteLor.Definitions.MadShaders;

namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Rendering
{
    // NeoBotRender
    public class NeoBotRender
    {
        /// <summary>
        /// Indexed by the mesh indices stored in each BotFrame; a MeshID of -1 makes QuickDraw skip
        /// that slot.
        /// </summary>
        public ShaderInfo[] Shaders;
        BotFrame[] boneFrames;

        ShaderInfo DebugBoneShader;
        bool DebugBonesInitialized = false;

        /// <summary>
        /// Both Draw and DebugDrawBones overwrite this matrix, so its value belongs only to the
        /// call in progress.
        /// </summary>
        private Base3DWrappers.MatrixClass RenderParent = Base3DWrappers.MatrixClass.Create();

        public NeoBotRender( BotFrame[] boneFrames, ShaderInfo[] Shaders )
        {
            this.boneFrames = boneFrames;

            this.Shaders = Shaders;
        }
        public void SwitchMesh(EvteLor.Definitions.RenderControllerInterface RenderController,
            int Index, string NewMeshName)
        {
            // The old id is kept so it can be freed after the replacement is loaded; an empty name
            // stores -1 instead of loading.
            int oldmesh = this.Shaders[Index].MeshID;

            if (string.IsNullOrEmpty(NewMeshName) == true)
            {
                this.Shaders[Index].MeshID = -1;
            }
            else
            {
                this.Shaders[Index].MeshID =
                    RenderController.LoadMesh(ref NewMeshName);
            }

            // Called with the old id whatever its value, including -1.
            RenderController.FreeMesh(oldmesh);
        }
        public void SwitchTexture(EvteLor.Definitions.RenderControllerInterface RenderController,
            int Index, string NewTextureName)
        {
            int oldtex = this.Shaders[Index].TextureID;

            if (string.IsNullOrEmpty(NewTextureName) == true)
            {
                this.Shaders[Index].TextureID = -1;
            }
            else
            {
                this.Shaders[Index].TextureID =
                    RenderController.LoadStandardTexture(ref NewTextureName);
            }

            // Only a real texture id is freed; -1 marks no texture.
            if (oldtex >= 0)
            {
                RenderController.FreeTexture(oldtex);
            }
        }
        public BotFrame[] BoneFrames
        {
            get { return boneFrames; }
        }
        public void Draw(
            EvteLor.Definitions.RenderControllerInterface RenderController,
            MatrixClass World, int SelectedMesh, bool RenderWireFrame,
            int CurrentPass, EvteLor.Definitions.MadShaders.DrawOrder Level)
        {
            RenderParent.SetValue(World);

            QuickDraw(RenderController, RenderParent, SelectedMesh, RenderWireFrame, CurrentPass,
                Level);
        }

        private void QuickDraw(
            EvteLor.Definitions.RenderControllerInterface RenderController,
            MatrixClass World, int SelectedMesh, bool RenderWireFrame,
            int CurrentPass, EvteLor.Definitions.MadShaders.DrawOrder Level)
        {
            // A mesh index is drawn when SelectedMesh is -1 or equals it, its MeshID is at least
            // 0, and Level is All or matches its AlphaSort.
            for (int g = 0; g < boneFrames.Length; g++)
            {
                BotFrame frame = boneFrames[g];

                if (frame != null && frame.meshIndices != null && frame.meshIndices.Length > 0)
                {
                    ShaderInfo Shader;

                    foreach (int indice in frame.meshIndices)
                    {
                        if (SelectedMesh == -1 || indice == SelectedMesh)
                        {
                            if (this.Shaders[indice].MeshID >= 0)
                            {
                                if (Level == EvteLor.Definitions.MadShaders.DrawOrder.All ||
                                    this.Shaders[indice].AlphaSort == Level)
                                {
                                    Shader = this.Shaders[indice];
                                    Shader.RenderWireFrame = RenderWireFrame;
                                    // Bones come from the frame that owns this mesh index, set
                                    // just before each render.
                                    Shader.Bones = frame.GetRenderBoneMatrices();

                                    // Pass 0 always renders; a later pass renders only where the
                                    // shader has more passes, e.g. TotalPasses 2 draws for pass 1
                                    // but not for pass 2.
                                    if (CurrentPass == 0)
                                    {
                                        RenderController.Render(
                                            Shader, World);
                                    }
                                    else if (Shader.TotalPasses > CurrentPass)
                                    {
                                        Shader.Pass = CurrentPass;

                                        RenderController.Render(
                                            Shader, World);

                                        // The pass-0 branch never sets Pass, so it depends on Pass
                                        // being put back to 0 here.
                                        Shader.Pass = 0;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        public void DebugDrawBones(EvteLor.Definitions.RenderControllerInterface RenderController,
            MatrixClass World, int selected_bone, float bone_scale)
        {
            RenderParent.SetValue(World);

            // The debug shader is built once, on the first call, from the renderer's motion blur
            // effect, the default material and a box mesh.
            if (DebugBonesInitialized == false)
            {
                DebugBonesInitialized = true;

                DebugBoneShader = new ShaderInfo();
                DebugBoneShader.EffectID = RenderController.LoadEffect(
                    EvteLor.Definitions.MadShaders.StandardShaders.MotionBlur);
                DebugBoneShader.Pass = 0;

                DebugBoneShader.MaterialStruct =
                    MaterialClass.DefaultMaterial;

                DebugBoneShader.LightingOn = true;

                DebugBoneShader.MeshID = RenderController.LoadMesh(
                    EvteLor.Definitions.MadMesh.MadPrimitives.Box);
            }

            // Starts at frame 0 with -1 as parent, so the root gets no trail.
            DrawBones(RenderController, RenderParent, -1, 0, selected_bone, bone_scale);
        }
        /// <summary>
        /// Draws one bone then recurses: the sibling call keeps the same parent_index, the child
        /// call passes this frame as parent, and an index below 0 ends that branch.
        /// </summary>
        private void DrawBones(EvteLor.Definitions.RenderControllerInterface RenderController,
            MatrixClass World, int parent_index, int frame_index, int selected_bone, float bone_scale)
		{
			BotFrame frame = boneFrames[frame_index];
            Vector3Class TransPos = Vector3Class.Create(0, 0, 0);
            // The origin transformed by the bone's combined matrix gives the bone's position
            // before World is applied.
            TransPos.TransformCoordinate(BoneFrames[frame_index].CombinedTransformationMatrix);

			MatrixClass TempMatrix_1;
            MatrixClass TempMatrix_3 = MatrixClass.Create();

            // The selected bone is drawn green at twice bone_scale, every other bone red at
            // bone_scale.
            if (frame_index == selected_bone)
            {
                // The colours are written into the one shared DebugBoneShader, so each Render uses
                // whatever colour was set last.
                DebugBoneShader.MaterialStruct.Ambient.SetAs_Green();
                DebugBoneShader.MaterialStruct.Diffuse.SetAs_Green();            

                TempMatrix_1 = GlobalTempValues.RenderThread.TempMatrix_1;
                TempMatrix_1.SetAs_Scaling(2*bone_scale, 2*bone_scale, 2*bone_scale);
                GlobalTempValues.RenderThread.TempMatrix_2.SetAs_Translation(TransPos);
                // Combines the scaling, the translation to the bone and World, in that argument
                // order.
                TempMatrix_3.SetAs_Multiply(TempMatrix_1,
                    GlobalTempValues.RenderThread.TempMatrix_2,
                    World);
            }
            else
            {
                DebugBoneShader.MaterialStruct.Ambient.SetAs_Red();
                DebugBoneShader.MaterialStruct.Diffuse.SetAs_Red();

                TempMatrix_1 = GlobalTempValues.RenderThread.TempMatrix_1;
                TempMatrix_1.SetAs_Scaling(bone_scale, bone_scale, bone_scale);
                GlobalTempValues.RenderThread.TempMatrix_2.SetAs_Translation(TransPos);
                TempMatrix_3.SetAs_Multiply(TempMatrix_1,
                    GlobalTempValues.RenderThread.TempMatrix_2,
                    World);
            }

            RenderController.Render(DebugBoneShader, TempMatrix_3);

            if (parent_index >= 0)
            {
                Vector3Class ParentTransPos = Vector3Class.Create();
                ParentTransPos.TransformCoordinate(BoneFrames[parent_index].CombinedTransformationMatrix);
                float xdist = -ParentTransPos.X + TransPos.X;
                float ydist = -ParentTransPos.Y + TransPos.Y;
                float zdist = -ParentTransPos.Z + TransPos.Z;
                float dist = (float)Math.Sqrt(xdist * xdist + ydist * ydist + zdist * zdist);

                DebugBoneShader.MaterialStruct.Ambient.SetAs_Blue();
                DebugBoneShader.MaterialStruct.Diffuse.SetAs_Blue();

                // Boxes are placed every bone_scale along the line from parent to bone, shrinking
                // toward the bone: with dist 1 and bone_scale 0.25 they sit at 0.25, 0.5 and 0.75
                // with scales 0.09375, 0.0625 and 0.03125. Nothing is drawn when the bones are
                // closer than bone_scale, and bone_scale must be positive for the loop to end.
                float drawdist = bone_scale;
                while (drawdist < dist)
                {
                    float scale = ((1f - drawdist / dist) * bone_scale)/2f;

                    TempMatrix_1.SetAs_Scaling(
                        scale, scale, scale);
                    GlobalTempValues.RenderThread.TempMatrix_2.SetAs_Translation(
                        ParentTransPos.X + xdist * drawdist / dist,
                        ParentTransPos.Y + ydist * drawdist / dist,
                        ParentTransPos.Z + zdist * drawdist / dist);
                    TempMatrix_3.SetAs_Multiply(TempMatrix_1,
                        GlobalTempValues.RenderThread.TempMatrix_2,
                        World);

                    RenderController.Render(DebugBoneShader, TempMatrix_3);

                    drawdist += bone_scale;
                }
            }

            if (frame.Sibling >= 0)
                this.DrawBones(RenderController, World, parent_index, frame.Sibling,
                    selected_bone, bone_scale);
            if (frame.FirstChild >= 0)
                this.DrawBones(RenderController, World, frame_index, frame.FirstChild,
                    selected_bone, bone_scale);
		}
    }
}
