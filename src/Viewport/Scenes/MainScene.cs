/*
 * Bottom scene of each viewer screen: it draws a gray background with a 2D camera and collects
 * render targets from the asset scenes stacked above it. Once every other scene in the context has
 * handed one in, it shows the first target as a centered image.
 */
using System.Collections.Generic;
using WaveEditor.Exporter.Utils;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Components.Cameras;
using WaveEngine.Components.Graphics2D;
using WaveEngine.Components.UI;
using WaveEngine.Framework;
using WaveEngine.Framework.Services;
using WaveEngine.Framework.UI;

namespace WaveAssetViewer.Viewport.Scenes
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Main scene of app.
    /// </summary>
    public class MainScene : Scene
    {
        /// <summary>
        /// Export result information.
        /// </summary>
        public ExportResult ExportResult;
        private List<RenderTarget> renderTargets;
        private int remainScenes;

        /// <summary>
        /// Initializes a new instance of the <see cref="MainScene"/> class.
        /// </summary>
        public MainScene()
        {
        }

        /// <inheritdoc />
        protected override void CreateScene()
        {
            var camera2D = new FixedCamera2D("camera", Vector2.Center)
            {
                BackgroundColor = Color.Gray,
            };
            this.EntityManager.Add(camera2D);

            var scenes = WaveServices.ScreenContextManager.CurrentContext;
            // Counted at creation as every scene in the context except this one, so a sprite sheet
            // context of three scenes waits for two targets.
            this.remainScenes = scenes.Count - 1;

            this.renderTargets = new List<RenderTarget>();
        }

        internal void AddRenderTarget(RenderTarget renderTarget)
        {
            this.renderTargets.Add(renderTarget);
            this.remainScenes--;

            // The image is built once, when the count reaches exactly zero; further calls push it
            // below zero and never rebuild it.
            if (this.remainScenes == 0)
            {
                this.CreateGrid();
            }
        }

        private void CreateGrid()
        {
            // Only the first collected target is shown.
            Image image = new Image("thumb", this.renderTargets[0])
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            };

            this.EntityManager.Add(image);
        }
    }
}
