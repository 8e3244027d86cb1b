/*
 * Drives the renderer against a real MonoGame graphics device, with a content loader that fakes
 * effects and textures. One game is created lazily and run for a single frame, and its device is
 * shared by every test in the class. Each test gets a new renderer that uses its own temporary
 * content directory. The tests check texture reference counting, the device states set through the
 * renderer's private members (reached by reflection), and the switching of render targets.
 */
using System;
using System.IO;
using System.Reflection;
using Base3DWrappers;
using EvteLor.Definitions;
using EvteLor.Definitions.MadShaders;
using EvteLor.Rendering;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;
using CullMode = EvteLor.Definitions.MadShaders.CullMode;

namespace VexxAndSilence.Tests
{
    [Collection("Game")]
    public class RenderingTests
    {
        #region Device and content

        private class OneFrameGame : Game
        {
            public GraphicsDeviceManager Graphics;
            public OneFrameGame() { Graphics = new GraphicsDeviceManager(this); }
        }

        /// <summary>
        /// RunOneFrame is called so that the device exists before any renderer is built on the
        /// game's GraphicsDeviceManager.
        /// </summary>
        private static readonly Lazy<OneFrameGame> SharedGame = new Lazy<OneFrameGame>(() =>
        {
            OneFrameGame game = new OneFrameGame();
            game.RunOneFrame();
            return game;
        });

        /// <summary>Serves every effect as MonoGame's BasicEffect, and 1x1 textures, counting the loads.</summary>
        private class FakeContent : BinaryContentLoaderInterface
        {
            public GraphicsDevice Device;
            public Texture2D LastTexture;
            public int TextureLoads;
            public string RootDirectory { get; set; }

            /// <summary>
            /// Whatever file is asked for, this returns MonoGame's embedded OpenGL BasicEffect
            /// bytecode. A false flag and the bytecode length are written ahead of it, and the
            /// stream is rewound so that reading begins at the flag.
            /// </summary>
            public BinaryReader LoadContent(string filename)
            {
                Stream code = typeof(Game).Assembly.GetManifestResourceStream("Microsoft.Xna.Framework.Platform.Graphics.Effect.Resources.BasicEffect.ogl.mgfxo");
                MemoryStream file = new MemoryStream();
                BinaryWriter writer = new BinaryWriter(file);
                writer.Write(false);
                writer.Write((int)code.Length);
                code.CopyTo(file);
                file.Position = 0;
                return new BinaryReader(file);
            }

            /// <summary>
            /// Every call counts as a load and creates a new 1x1 texture, which replaces
            /// LastTexture. The cast goes through object, so the call fails at runtime for any T
            /// that a Texture2D cannot be cast to.
            /// </summary>
            public T Load<T>(string filename)
            {
                TextureLoads++;
                LastTexture = new Texture2D(Device, 1, 1);
                return (T)(object)LastTexture;
            }
        }

        private static MadRenderer NewRenderer(out FakeContent Content)
        {
            OneFrameGame game = SharedGame.Value;
            string dir = Path.Combine(Path.GetTempPath(), "madcontent-" + Guid.NewGuid());
            // The directory and its Textures/Fur subfolder are created empty before Initialize
            // runs.
            Directory.CreateDirectory(Path.Combine(dir, "Textures", "Fur"));
            Content = new FakeContent { Device = game.GraphicsDevice, RootDirectory = dir };
            Settings settings = new Settings { ContentDirectory = dir };
            MadRenderer renderer = new MadRenderer();
            renderer.Initialize(game.Graphics, settings, Content);
            return renderer;
        }

        private static object Get(object o, string name)
        {
            BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            FieldInfo field = o.GetType().GetField(name, all);
            // A field is looked up first and a property second; if neither exists, the property
            // lookup returns null and the call throws.
            return field != null ? field.GetValue(o) : o.GetType().GetProperty(name, all).GetValue(o);
        }

        private static object Call(object o, string name, params object[] args)
        {
            // The overload is picked by the runtime types of the arguments, so a null argument
            // throws before any method is found.
            return o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Array.ConvertAll(args, a => a.GetType()), null).Invoke(o, args);
        }

        private static void Set(object o, string name, object value)
        {
            o.GetType().GetProperty(name).SetValue(o, value);
        }

        #endregion

        [Fact]
        public void TextureLoadedTwiceIsOneObjectFreedAtZeroReferences()
        {
            FakeContent content;
            MadRenderer renderer = NewRenderer(out content);
            int before = renderer.LoadedItemCount;
            string name = "rock";

            // Loading the same name twice returns the same handle and calls the content loader
            // only once, so the renderer holds two references to one texture.
            int first = renderer.LoadStandardTexture(ref name);
            int second = renderer.LoadStandardTexture(ref name);
            Assert.Equal(first, second);
            Assert.Equal(1, content.TextureLoads);
            Assert.Equal(before + 1, renderer.LoadedItemCount);

            // Freeing one of the two references and flushing leaves the texture alive. The second
            // free brings the count to zero, so the next Flush disposes it and the loaded item
            // count drops back to where it started.
            renderer.FreeTexture(first);
            renderer.Flush();
            Assert.False(content.LastTexture.IsDisposed);

            renderer.FreeTexture(second);
            renderer.Flush();
            Assert.True(content.LastTexture.IsDisposed);
            Assert.Equal(before, renderer.LoadedItemCount);
        }

        [Fact]
        public void ShaderStateIsAppliedToTheDevice()
        {
            FakeContent content;
            MadRenderer renderer = NewRenderer(out content);
            GraphicsDevice device = content.Device;
            object deviceManager = Get(renderer, "DeviceManager");

            ShaderInfo info = new ShaderInfo();
            info.CullMode = CullMode.CullClockwiseFace;
            Call(renderer, "SetCullMode", info);
            Assert.Equal(Microsoft.Xna.Framework.Graphics.CullMode.CullClockwiseFace, device.RasterizerState.CullMode);

            // With depth reads off and depth writes on, the depth test must always pass while
            // depth is still written; the renderer reports this as WriteOnly.
            Set(deviceManager, "ZBufferReadEnable", false);
            Set(deviceManager, "ZBufferWriteEnable", true);
            Assert.Equal(CompareFunction.Always, device.DepthStencilState.DepthBufferFunction);
            Assert.True(device.DepthStencilState.DepthBufferWriteEnable);
            Assert.Equal(ZBuffer.WriteOnly, Call(renderer, "GetZBuffer"));

            Call(deviceManager, "AlphaBlendEnable");
            Assert.Equal(Blend.SourceAlpha, device.BlendState.ColorSourceBlend);
            Assert.Equal(Blend.InverseSourceAlpha, device.BlendState.ColorDestinationBlend);
            Call(deviceManager, "AlphaBlendDisable");
            Assert.Same(BlendState.Opaque, device.BlendState);
        }

        [Fact]
        public void DeferredTargetsTakeTheBackBufferSizeAndRenderToSurfaceSwitchesTargets()
        {
            FakeContent content;
            MadRenderer renderer = NewRenderer(out content);
            GraphicsDevice device = content.Device;

            RenderTarget2D initial = (RenderTarget2D)Get(renderer, "InitialTarget");
            Assert.Equal(device.PresentationParameters.BackBufferWidth, initial.Width);
            Assert.Equal(device.PresentationParameters.BackBufferHeight, initial.Height);

            string name = "mirror";
            int texture = renderer.LoadRenderTargetTexture(ref name, 32, 16);
            // While the surface render is running, the device's first target is the 32x16 texture.
            // After EndRTSRender no target is bound, so drawing goes back to the back buffer.
            renderer.BeginRTSRender(renderer.LoadRTS(32, 16), texture, ColorClass.CreateAs_Black());
            Assert.Equal(32, ((RenderTarget2D)device.GetRenderTargets()[0].RenderTarget).Width);
            renderer.EndRTSRender();
            Assert.Empty(device.GetRenderTargets());
        }
    }
}
