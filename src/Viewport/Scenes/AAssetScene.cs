/*
 * Base for scenes that show one exported asset. It keeps the export result and the viewport owner,
 * and looks up the MainScene in slot 0 of the current context when created. When it ends, it
 * unloads every exported output. It can also render itself into a 100 by 100 RGBA byte array as a
 * thumbnail. Subclasses opt in through HasThumbnail and adjust the scene in PrepareThumbnailRender
 * just before the draw.
 */
namespace WaveAssetViewer.Viewport.Scenes
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using WaveAssetViewer.Viewport.Manager;
    using WaveAssetViewer.Viewport.Messages;
    using WaveEditor.Exporter.Utils;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;
    using WaveEngine.Framework.Services;

    /// <summary>
    /// Asset Viewer Ascene class.
    /// </summary>
    public abstract class AAssetScene : Scene
    {
        /// <summary>
        /// A reference to main scene.
        /// </summary>
        protected MainScene mainScene;

        /// <summary>
        /// The thumbnail size.
        /// </summary>
        protected const int ThumbnailSize = 100;

        /// <summary>
        /// The export information.
        /// </summary>
        public ExportResult ExportInfo;

        /// <summary>
        /// The viewport.
        /// </summary>
        public IAssetViewport Game;

        /// <summary>
        /// The current viewport.
        /// </summary>
        public Viewport Viewport;

        protected AAssetScene()
        {
        }

        /// <summary>
        /// Gets the render target.
        /// </summary>
        public RenderTarget RenderTarget { get; protected set; }

        /// <summary>
        /// False by default, so CreateThumbnail returns null without touching the renderer.
        /// </summary>
        protected virtual bool HasThumbnail
        {
            get
            {
                return false;
            }
        }

        /// <inheritdoc />
        protected override void CreateScene()
        {
            // Null when slot 0 holds anything other than a MainScene; Game places one there.
            this.mainScene = WaveServices.ScreenContextManager.CurrentContext[0] as MainScene;
        }

        /// <summary>
        /// Refreshes the scene with a new export result.
        /// </summary>
        public virtual void RefreshScene(ExportResult export)
        {
            // Only replaces the stored result; nothing is reloaded here.
            this.ExportInfo = export;
        }

        /// <inheritdoc />
        protected override void End()
        {
            base.End();

            // Unloads by the paths in ExportInfo at end time, so that must be the result whose
            // outputs were loaded.
            foreach (var output in this.ExportInfo.Outputs)
            {
                this.Assets.UnloadAsset(output.Path);
            }
        }

        /// <summary>
        /// Prepare the scene to render. Normally to resize screen or change some properties.
        /// </summary>
        protected virtual void PrepareThumbnailRender()
        {
        }

        /// <summary>
        /// Generates scene thumbnail.
        /// </summary>
        public virtual async Task<byte[]> CreateThumbnail()
        {
            byte[] result;
            if (!this.HasThumbnail)
            {
                return null;
            }

            RenderTarget renderTarget = null;
            ScreenContext screenContext = null;

            result = null;
            // The work is queued on the engine thread and awaited; result is written inside the
            // lambda and read after the await.
            var task = WaveServices.Dispatcher.RunOnWaveThread(() =>
            {
                // Subclasses change camera and objects here, on the engine thread, before
                // rendering.
                this.PrepareThumbnailRender();
                renderTarget = WaveServices.GraphicsDevice.RenderTargets.GetTemporalRenderTarget(ThumbnailSize, ThumbnailSize, PixelFormat.R8G8B8A8_UNorm);
                screenContext = WaveServices.ScreenContextManager.CurrentContext;

                Camera camera = null;
                if (this.RenderManager.ActiveCamera3D != null)
                {
                    camera = this.RenderManager.ActiveCamera3D;
                }
                else if (this.RenderManager.ActiveCamera2D != null)
                {
                    camera = this.RenderManager.ActiveCamera2D;
                }
                else
                {
                    // With no active camera the lambda returns early and result stays null, so the
                    // caller gets null.
                    return;
                }

                // The draw goes into the temporary target with a transparent clear; afterwards the
                // camera points back at the screen with a gray background, whatever its earlier
                // color.
                camera.RenderTarget = renderTarget;
                camera.BackgroundColor = Color.Transparent;
                screenContext.Draw(TimeSpan.Zero);
                camera.RenderTarget = null;
                camera.BackgroundColor = Color.Gray;

                var colorDataPixelsOriginal = WaveServices.GraphicsDevice.RenderTargets.GetData(renderTarget);
                // Four bytes per pixel: 100 x 100 x 4 = 40,000 bytes, written as R, G, B, A in the
                // order GetData returns the pixels.
                var data = new byte[ThumbnailSize * ThumbnailSize * 4];

                var colorIndex = 0;
                var dataIndex = 0;
                for (; colorIndex < colorDataPixelsOriginal.Length; colorIndex++)
                {
                    data[dataIndex] = colorDataPixelsOriginal[colorIndex].R;
                    data[dataIndex + 1] = colorDataPixelsOriginal[colorIndex].G;
                    data[dataIndex + 2] = colorDataPixelsOriginal[colorIndex].B;
                    data[dataIndex + 3] = colorDataPixelsOriginal[colorIndex].A;
                    dataIndex += 4;
                }

                WaveServices.GraphicsDevice.RenderTargets.ReleaseTemporalRenderTarget(renderTarget);
                result = data;
            });

            await task;
            return result;
        }
    }
}
