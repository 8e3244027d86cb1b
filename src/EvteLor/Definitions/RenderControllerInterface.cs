using System;
using System.Collections.Generic;
using EvteLor.Definitions.MadShaders;
using EvteLor.Definitions.MadLights;
using Base3DWrappers;
using EvteLor.Definitions.MadMesh;
using EvteLor.Definitions.MadCamera;
using EvteLor.Definitions.MadSplatter;

namespace EvteLor.Definitions
{
    /// <summary>
    /// Contract for the renderer. Load methods hand back int handles, and the matching Free methods
    /// take those same ints back.
    /// </summary>
    public interface RenderControllerInterface
    {
        void Resize(SizeClass Resolution);
        SizeClass Resolution { get; }
        bool DeviceIsLost { get; }

	    void PreRender();
        void BeginRender_0_LinearDepth(ColorClass ClearColor);
        void BeginRender_1_AlphaTest();
        void BeginRender_2_Lighting();
        void BeginRender_3_AlphaBlend();
        void EndRender();
        void Present();

        int LoadedItemCount { get; }
        void Update(float SecondsElapsed);
        void SetViewableWorld(Vector3Class ViewableWorldMin, Vector3Class ViewableWorldMax);
        void BeginRTSRender(int RTSID, int TextureID, ColorClass ClearColor);
        void EndRTSRender();

        void SetFog(EvteLor.Definitions.MadFog.FogInfo FogInfo);
        void SetDepthBlur(EvteLor.Definitions.MadDepthBlur.DepthBlur DepthBlur);

        void CommitChanges();
        void SetViewPort(PointClass Location, SizeClass Size);

        void ClearTarget(ColorClass ClearColor);
        void ClearZBuffer();
        int EnableClipPlane(PlaneClass ClipPlane);
        void UpdateClipPlane(int Index, PlaneClass ClipPlane);
        void DisableClipPlane(int Index);
        List<PlaneClass> ClipPlanes { get; }
        void Reflect(PlaneClass ReflectPlane);
        void DisableReflect();

        MeshData GetMeshData(string MeshName);

        CameraInterface Camera { get; }
        void SetGlobalLight(LightClass GlobalLight);
        LightClass GetGlobalLight();

        int LoadMesh(MadPrimitives MeshPrimitive);
        /// <summary>
        /// The name is passed by ref, so the argument must be an assignable variable and the
        /// implementation may reassign it. A caller that still needs the original string should
        /// pass a separate local.
        /// </summary>
        int LoadMesh(ref string MeshName);
        void FreeMesh(int MeshID);

        /// <summary>
        /// The name is taken by ref here as well, so a literal cannot be passed to this overload.
        /// </summary>
        int LoadStandardTexture(ref string TextureName);
        int LoadStandardTexture(ref string TextureName, int MipLevels);
        /// <summary>
        /// This overload takes the name by value, so a literal or expression can be passed where
        /// the ref overloads would need a variable.
        /// </summary>
        int LoadStandardTexture(string TextureName, int MipLevels);
        int LoadCubeMapTexture(ref string MapName);
        int LoadFurTexture(ref string FurName, int Layers);
        int LoadFurTexture(ref string FurName, int Layers, int MIPLevels);
        /// <summary>
        /// UniqueName is also taken by ref, so the caller's variable may be reassigned.
        /// </summary>
        int LoadRenderTargetTexture(ref string UniqueName, int width, int height);
        void FreeTexture(int TextureID);
        /// <summary>
        /// Array form of FreeTexture for releasing several texture handles in one call.
        /// </summary>
        void FreeTexture(int[] TextureIDs);

        int LoadEffect(StandardShaders Shader);
        int LoadEffect(StandardShaders Shader, bool Custom, string ItemName);
        void FreeEffect(int EffectID);

        int LoadRTS(int width, int height);
        void FreeRTS(int RTSID);

        void Render(ShaderInfo Info, MatrixClass World);
        void Render(ShaderInfo Info, MatrixClass World, bool SkyBox);
        void RenderGroup(List<ShaderInfo> Shaders, List<MatrixClass> Worlds, int count);
        void InstancedRender(ShaderInfo Info, List<MatrixClass> Worlds, List<Vector4Class> MaterialSet, int count);
        void RenderLight(int MeshID, LightClass Light, MatrixClass MeshTransform);
        void RenderSplatter(Splatter Splatter);
        void BeginShadowMap(Vector3Class Center);
        void SetShadowMap(Vector3Class ShadowLightPosition, Vector3Class ShadowMapDimensions);
        
        void Flush();
        void PreLoadCustomEffect(StandardShaders Shader, int Count);

        /// <summary>
        /// Gets the number of frames in the fur texture indicated by the fur texture index.
        /// Fur texture indecies are assigned in the order of the Add calls between all
        /// Fur Textures (not including Standard Textures). This is different from the primary indecies
        /// in the knowledge that every call that would typically do Add + 1 would do 
        /// Add + 10 when it involves a fur texture, or Add + 100 when it involves a fur
        /// texture with more than 10 frames. The fur textures have their primary indecies
        /// assigned adding up their layers, ignoring non-fur textures. 
        /// 
        /// Example:
        /// 
        /// AddTexture1 = 1st primary index
        /// AddTexture2 = 2nd primary index
        /// AddFurTexture1Layer = 3rd primary index
        /// AddFurTexture2Layer = 13th primary index
        /// AddFurTexture10Layer = 23rd primary index
        /// AddFurTexture50Layer = 123rd primary index
        /// AddTexture3 = 193rd primary index
        /// AddTexture4 = 194th primary index
        /// 
        /// The following example would yield the frame count of the AddFurTexture2Layer
        /// 
        /// FurTextureIndex = 1
        /// FrameCount = GetFrameCount(FurTextureIndex)
        /// 
        /// The following example would yield the frame count of the AddFurTexture10Layer
        /// 
        /// FurTextureIndex = 2
        /// FrameCount = GetFrameCount(FurTextureIndex)
        /// 
        /// The following example would yield the frame count of the AddFurTexture50Layer
        /// 
        /// FurTextureIndex = 3
        /// FrameCount = GetFrameCount(FurTextureIndex)
        /// 
        /// The following example would yield an error:
        /// 
        /// FurTextureIndex = 0
        /// FrameCount = GetFrameCount(FurTextureIndex)
        /// 
        /// Second Example
        /// 
        /// AddMesh1
        /// AddFurMesh1Layer
        /// AddMesh2
        /// AddTexture1
        /// AddFurTexture5Layer
        /// AddFurTexture2Layer
        /// AddMesh3
        /// 
        /// FurTextureIndex:
        /// AddFurTexture5Layer = 0
        /// AddFurTexture2Layer = 1
        /// </summary>
        /// <remarks>The very first call to AddStandardTexture is 1 </remarks>
        int GetFrameCount(int FurTextureIndex);
        EvteLor.Definitions.MadDepthBlur.DepthBlur GetDepthBlur();

        void Flush(string[] Keep_Meshes, string[] Keep_StandardTextures, string[] Keep_FurTextures, string[] Keep_CubeTextures);
    }
}
