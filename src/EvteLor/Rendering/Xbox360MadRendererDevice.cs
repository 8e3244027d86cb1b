using Microsoft.Xna.Framework.Graphics;
using Base3DWrappers;
using EvteLor.Rendering.DeviceManager.MadTextureManager;

namespace EvteLor.Rendering
{
public partial class MadRenderer
{
    /// <summary>
    /// The pass of the screen quad effects that draws the quad without alpha
    /// </summary>
    public const int QuadRenderPass_NoAlpha0 = 0;

    #region Resolution and Present

    /// <summary>
    /// The viewport is set first, then the deferred and luminance buffers are resized to the same
    /// resolution.
    /// </summary>
    public void Resize(SizeClass Resolution)
    {
        this.SetViewPort(new PointClass(0, 0), Resolution);
        this.DeferredResize(Resolution);
        this.LuminanceResize(Resolution);
    }

    public void Present()
    {
        this.DeviceManager.Device.Present();
    }

    #endregion

    #region Clip Planes

    /// <summary>
    /// Takes a free device clip slot and records the plane under it. The returned index is the
    /// handle that UpdateClipPlane and DisableClipPlane expect.
    /// </summary>
    public int EnableClipPlane(PlaneClass ClipPlane)
    {
        int Index = this.DeviceManager.GetFreeClipIndex();
        this.DeviceManager.EnableClipPlane(Index, ClipPlane);
        this.clipPlanes[Index] = ClipPlane;
        this.currentClipPlanes.Add(ClipPlane);
        return Index;
    }

    public void UpdateClipPlane(int Index, PlaneClass ClipPlane)
    {
        // The old plane leaves currentClipPlanes first, so the list keeps one entry per enabled
        // index.
        this.currentClipPlanes.Remove(this.clipPlanes[Index]);
        this.DeviceManager.EnableClipPlane(Index, ClipPlane);
        this.clipPlanes[Index] = ClipPlane;
        this.currentClipPlanes.Add(ClipPlane);
    }

    public void DisableClipPlane(int Index)
    {
        this.DeviceManager.DisableClipPlane(Index);
        // This must run before the index entry is removed, because it looks the plane up by that
        // index.
        this.currentClipPlanes.Remove(this.clipPlanes[Index]);
        this.clipPlanes.Remove(Index);
    }

    #endregion

    #region Reflection

    public void Reflect(PlaneClass ReflectPlane)
    {
        this.camera.Reflect(ReflectPlane);
        this.SubSetEffectPool_Camera(this.DeviceManager.EffectManager[SharedEffect], true);
    }

    public void DisableReflect()
    {
        this.camera.ReflectEnd();
        this.SubSetEffectPool_Camera(this.DeviceManager.EffectManager[SharedEffect], true);
    }

    #endregion

    #region Render To Surface

    private RenderTarget2D RTSPreviousTarget = null;

    public int LoadRTS(int width, int height)
    {
        lock (this.DeviceManager.RTSManager)
        {
            // Surfaces are keyed by size, so every request for 512 by 256 shares the one "512x256"
            // entry.
            string Name = string.Format("{0}x{1}", width, height);
            int Here = this.DeviceManager.RTSManager.GetIndex(ref Name);
            if (Here < 0)
            {
                Here = this.DeviceManager.RTSManager.CreateRTS(ref Name, width, height);
            }

            // Every call adds a reference, whether the entry was found or just created.
            this.DeviceManager.RTSManager.IncrRef(Here);

            return Here;
        }
    }

    public void BeginRTSRender(int RTSID, int TextureID, ColorClass ClearColor)
    {
        RenderTarget2D Target = ((MadRenderTarget)this.DeviceManager.TextureManager[TextureID]).RenderTarget;
        // Only one previous target is kept, so Begin/End pairs cannot be nested.
        this.RTSPreviousTarget = this.DeviceManager.SwapRenderTarget(Target);
        this.DeviceManager.SetViewPort(new PointClass(0, 0), new SizeClass(this.DeviceManager.RTSManager[RTSID].Width, this.DeviceManager.RTSManager[RTSID].Height));
        this.DeviceManager.ClearTargetAndZBuffer(ClearColor, 1);
    }

    public void EndRTSRender()
    {
        this.DeviceManager.SwapRenderTarget(this.RTSPreviousTarget);
        this.RTSPreviousTarget = null;
    }

    #endregion
}
}
