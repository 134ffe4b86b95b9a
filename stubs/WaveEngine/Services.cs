// Stand-in for the engine's services and managers: screen contexts, assets, input, virtual
// screen, render bookkeeping and the application adapter. No device is used.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using WaveEngine.Common;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Input;
using WaveEngine.Common.Math;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Managers;
using WaveEngine.Framework.Sound;

namespace WaveEngine.Common.Input
{
    public enum ButtonState
    {
        Release,
        Pressed,
    }

    public struct MouseState
    {
        public bool IsConnected { get; set; }

        public int X { get; set; }

        public int Y { get; set; }

        public ButtonState LeftButton { get; set; }
    }

    public struct KeyboardState
    {
        public ButtonState LeftControl { get; set; }

        public ButtonState RightControl { get; set; }
    }
}

namespace WaveEngine.Framework.Services
{
    public static class WaveServices
    {
        static WaveServices()
        {
            Initialize(null);
        }

        public static ScreenContextManager ScreenContextManager { get; private set; }

        public static Dispatcher Dispatcher { get; private set; }

        public static GraphicsDevice GraphicsDevice { get; private set; }

        public static Input Input { get; private set; }

        public static SoundPlayer SoundPlayer { get; private set; }

        public static Platform Platform { get; private set; }

        internal static void Initialize(IApplication application)
        {
            ScreenContextManager = new ScreenContextManager();
            Dispatcher = new Dispatcher();
            GraphicsDevice = new GraphicsDevice();
            Input = new Input();
            SoundPlayer = new SoundPlayer();
            Platform = new Platform(application);
        }
    }

    public class Platform
    {
        private readonly IApplication application;

        internal Platform(IApplication application)
        {
            this.application = application;
        }

        /// <summary>
        /// This stays 0 until Initialize is called with an application, because the static
        /// constructor passes null. The engine's Platform reports the size of the actual screen.
        /// </summary>
        public int ScreenWidth => this.application?.Width ?? 0;

        public int ScreenHeight => this.application?.Height ?? 0;
    }

    /// <summary>The state the host writes its mouse and keyboard events into.</summary>
    public class Input
    {
        public MouseState MouseState { get; set; }

        public KeyboardState KeyboardState { get; set; }
    }

    public class Dispatcher
    {
        /// <summary>The host's thread is the engine's thread, so the action runs at once.</summary>
        public Task RunOnWaveThread(Action action)
        {
            try
            {
                action();
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                return Task.FromException(e);
            }
        }
    }

    public class GraphicsDevice
    {
        public RenderTargets RenderTargets { get; } = new RenderTargets();
    }

    public class RenderTargets
    {
        public RenderTarget GetTemporalRenderTarget(int width, int height, PixelFormat format) => new RenderTarget(width, height);

        public Color[] GetData(RenderTarget renderTarget) => (Color[])renderTarget.Data.Clone();

        public void ReleaseTemporalRenderTarget(RenderTarget renderTarget)
        {
        }
    }

    public class ScreenContextManager
    {
        public ScreenContext CurrentContext { get; private set; }

        /// <summary>
        /// Makes the context current, creates and starts its scenes, then ends the scenes of the
        /// context it replaces.
        /// </summary>
        public void To(ScreenContext context, bool destroyPrevious = true)
        {
            var previous = this.CurrentContext;
            this.CurrentContext = context;
            foreach (var scene in context.Scenes)
            {
                scene.RunCreateScene();
            }

            foreach (var scene in context.Scenes)
            {
                scene.RunStart();
            }

            if (previous != null && destroyPrevious)
            {
                foreach (var scene in previous.Scenes)
                {
                    scene.RunEnd();
                }
            }
        }

        internal void Update(TimeSpan elapsedTime)
        {
            foreach (var scene in this.CurrentContext?.Scenes.ToList() ?? new List<Scene>())
            {
                scene.Update(elapsedTime);
            }
        }
    }

    /// <summary>Loads assets by path, once: a loaded path gives the same object until unloaded.</summary>
    public class AssetsContainer
    {
        private readonly Dictionary<string, object> loaded = new Dictionary<string, object>();

        public T LoadAsset<T>(string path)
            where T : class
        {
            if (!this.loaded.TryGetValue(path, out object asset))
            {
                try
                {
                    asset = Activator.CreateInstance(typeof(T), path);
                }
                catch (TargetInvocationException e)
                {
                    throw e.InnerException;
                }

                this.loaded[path] = asset;
            }

            return (T)asset;
        }

        public void UnloadAsset(string path) => this.loaded.Remove(path);
    }
}

namespace WaveEngine.Framework.Managers
{
    using WaveEngine.Framework.Services;

    public enum StretchMode
    {
        None,
        Fill,
        Uniform,
        UniformFill,
    }

    public class VirtualScreenManager
    {
        public bool Enabled { get; set; }

        public StretchMode Stretch { get; set; }

        public float VirtualWidth { get; set; }

        public float VirtualHeight { get; set; }

        public bool Expand { get; set; }

        public void Activate(float width, float height, StretchMode stretch, bool expand = false)
        {
            this.VirtualWidth = width;
            this.VirtualHeight = height;
            this.Stretch = stretch;
            this.Expand = expand;
            this.Enabled = true;
        }

        /// <summary>Maps a point of the screen into the virtual screen, which is centred on it.</summary>
        public Vector2 ToVirtualPosition(Vector2 position)
        {
            float width = WaveServices.Platform.ScreenWidth, height = WaveServices.Platform.ScreenHeight;
            if (!this.Enabled || this.VirtualWidth <= 0 || this.VirtualHeight <= 0 || width <= 0 || height <= 0)
            {
                return position;
            }

            float scaleX = width / this.VirtualWidth, scaleY = height / this.VirtualHeight;
            switch (this.Stretch)
            {
                case StretchMode.None:
                    scaleX = scaleY = 1;
                    break;
                case StretchMode.Uniform:
                    scaleX = scaleY = System.Math.Min(scaleX, scaleY);
                    break;
                case StretchMode.UniformFill:
                    scaleX = scaleY = System.Math.Max(scaleX, scaleY);
                    break;
            }

            float offsetX = (width - (this.VirtualWidth * scaleX)) / 2, offsetY = (height - (this.VirtualHeight * scaleY)) / 2;
            return new Vector2((position.X - offsetX) / scaleX, (position.Y - offsetY) / scaleY);
        }
    }

    /// <summary>Keeps the scene's layers and cameras; the last camera added of each kind is active.</summary>
    public class RenderManager
    {
        private readonly List<Camera> cameras = new List<Camera>();

        public List<Layer> Layers { get; } = new List<Layer> { new OpaqueLayer(null), new AlphaLayer(null), new GUILayer(null) };

        public Camera2D ActiveCamera2D { get; private set; }

        public Camera3D ActiveCamera3D { get; private set; }

        internal IEnumerable<Camera> Cameras => this.cameras;

        public void RegisterLayerAfter(Layer layer, Type afterLayer)
        {
            int index = this.Layers.FindIndex(l => l.GetType() == afterLayer);
            this.Layers.Insert(index + 1, layer);
            // Apply runs SetDevice once here, at registration, rather than each time the layer is
            // drawn as in the engine. If afterLayer is not in the list, FindIndex gives -1 and the
            // layer is inserted first.
            layer.Apply();
        }

        internal void AddCamera(Camera camera)
        {
            this.cameras.Add(camera);
            if (camera is Camera3D camera3D)
            {
                this.ActiveCamera3D = camera3D;
            }
            else if (camera is Camera2D camera2D)
            {
                this.ActiveCamera2D = camera2D;
            }
        }
    }
}

namespace WaveEngine.Adapter
{
    /// <summary>The host application: keeps the screen size and activation state.</summary>
    public abstract class BaseApplication : IApplication, IDisposable
    {
        protected BaseApplication(int width, int height)
        {
            this.Width = width;
            this.Height = height;
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public bool IsActive { get; private set; }

        public bool IsDisposed { get; private set; }

        public abstract void Initialize();

        public virtual void Update(TimeSpan elapsedTime)
        {
        }

        public virtual void Draw(TimeSpan elapsedTime)
        {
        }

        public virtual void OnActivated() => this.IsActive = true;

        public virtual void OnDeactivate() => this.IsActive = false;

        public void ResizeScreen(int width, int height)
        {
            this.Width = width;
            this.Height = height;
        }

        public virtual void Dispose() => this.IsDisposed = true;
    }
}
