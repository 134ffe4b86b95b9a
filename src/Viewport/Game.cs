/*
 * Entry point of the viewer. ShowAsset picks scenes by the type of the exported asset's model and
 * switches to a screen context that stacks a MainScene beneath them. GetThumbnail asks the asset
 * scene in the current context for its thumbnail. A sprite sheet gets two scenes, the sheet itself
 * and an animation scene; each other recognised type gets one.
 */
namespace WaveAssetViewer.Viewport
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using WaveAssetViewer.Viewport.Manager;
    using WaveAssetViewer.Viewport.Scenes;
    using WaveEditor.Exporter.Utils;
    using WaveEngine.Common;
    using WaveEngine.Framework.Models.Assets;
    using WaveEngine.Framework.Services;

    /// <summary>
    /// Asset Viewer Game class.
    /// </summary>
    public class Game : WaveEngine.Framework.Game, IAssetViewport
    {
        /// <inheritdoc />
        public override void Initialize(IApplication application)
        {
            base.Initialize(application);
        }

        /// <inheritdoc />
        public void ShowAsset(ExportResult exportResult)
        {
            // Null, unsuccessful or asset-less results are ignored without any message.
            if (exportResult != null && exportResult.Success && exportResult.AssetInfo != null)
            {
                AAssetScene scene = null;
                AAssetScene extraScene = null;

                var asset = exportResult.AssetInfo.Asset;
                // The checks run in order and the first match wins, so an asset matching more than
                // one check gets the earlier scene.
                if (asset is SpriteSheetModel)
                {
                    scene = new SpriteSheetScene();
                    extraScene = new SpriteAnimationScene();
                }
                else if (asset is TextureModel)
                {
                    scene = new TextureScene();
                }
                else if (asset is ModelAssetModel)
                {
                    scene = new ModelScene();
                }
                else if (asset is SoundModel)
                {
                    scene = new SoundScene();
                }
                else if (asset is FontModel)
                {
                    scene = new FontScene();
                }
                else if (asset is CubeMapModel)
                {
                    scene = new CubeMapScene();
                }

                // An asset of none of these types has no scene, and the current screen stays.
                if (scene == null)
                {
                    return;
                }

                scene.ExportInfo = exportResult;
                scene.Game = this;

                ScreenContext screenContext;

                if (extraScene != null)
                {
                    extraScene.ExportInfo = exportResult;
                    extraScene.Game = this;
                    // MainScene goes at index 0, where AAssetScene.CreateScene looks it up; it
                    // also counts the scenes after it to know how many render targets to wait for.
                    screenContext = new ScreenContext(new MainScene() { ExportResult = exportResult }, scene, extraScene);
                }
                else
                {
                    screenContext = new ScreenContext(new MainScene() { ExportResult = exportResult }, scene);
                }

                WaveServices.ScreenContextManager.To(screenContext, true);
            }
        }

        /// <inheritdoc />
        public void Clear()
        {
        }

        /// <inheritdoc />
        public async Task<byte[]> GetThumbnail()
        {
            // The thumbnail comes from an AAssetScene in the current context, so it reflects
            // whatever ShowAsset last displayed.
            var scene = WaveServices.ScreenContextManager.CurrentContext.FindScene<AAssetScene>();
            return await scene.CreateThumbnail();
        }
    }
}
