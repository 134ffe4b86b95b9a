/*
 * Builds a 2D scene that shows the first exported output as a texture over a black backdrop.
 * CreateScene adds a fixed 2D camera and loads the texture from the first output path. If that
 * load succeeds, it sizes the virtual screen to the texture and adds two sprites: the texture, and
 * a black rectangle of the same size with a larger draw order.
 */
using System.Linq;
using WaveEngine.Common.Graphics;
using WaveEngine.Components.Cameras;
using WaveEngine.Components.Graphics2D;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Managers;
using WaveEngine.Framework.Resources;
using WaveEditor.Exporter.Utils;

namespace WaveAssetViewer.Viewport.Scenes
{
    /// <summary>
    /// The texture scene
    /// </summary>
    public class TextureScene : AAssetScene
    {
        /// <summary>
        /// The texture entity
        /// </summary>
        private Entity textureEntity;

        /// <summary>
        /// The 2D Texture
        /// </summary>
        private Texture2D texture;

        /// <summary>
        /// The camera
        /// </summary>
        private Camera2D camera;

        /// <summary>
        /// Initializes a new instance of the <see cref="TextureScene" /> class.
        /// </summary>
        public TextureScene()
            : base()
        {
        }

        /// <summary>
        /// Create the Scene.
        /// </summary>
        protected override void CreateScene()
        {
            // Runs the base scene setup before this scene adds its own entities.
            base.CreateScene();

            // Only depth and stencil are cleared; the color buffer is not cleared by this camera.
            var cameraEntity = new FixedCamera2D("camera")
            {
                ClearFlags = ClearFlags.DepthAndStencil
            };
            // Keeps the camera component so it can be centered once the virtual screen is sized.
            this.camera = cameraEntity.Entity.FindComponent<Camera2D>(true);
            this.EntityManager.Add(cameraEntity);

            // Load texture
            this.texture = this.Assets.LoadAsset<Texture2D>(ExportInfo.Outputs.First().Path);

            // If no texture was loaded, the scene holds only the camera.
            if (this.texture != null)
            {
                VirtualScreenManager vsManager = this.VirtualScreenManager;
                vsManager.Enabled = true;
                // The virtual screen matches the texture, so UniformFill scales it to fill the
                // view and keeps its aspect ratio, cropping the overflow; a 512x256 texture in a
                // 1024x768 view is scaled by 3 to 1536x768.
                vsManager.Stretch = StretchMode.UniformFill;
                vsManager.VirtualWidth = this.texture.Width;
                vsManager.VirtualHeight = this.texture.Height;
                vsManager.Expand = false;

                // Centering happens after the virtual size is set, so it uses the texture's
                // dimensions.
                this.camera.CenterScreen();

                this.textureEntity = new Entity()
                                    .AddComponent(new Transform2D()
                                    {
                                        DrawOrder = 0.3f
                                    })
                                    .AddComponent(new Sprite(this.texture))
                                    .AddComponent(new SpriteRenderer(DefaultLayers.Alpha, AddressMode.LinearClamp));

                this.EntityManager.Add(textureEntity);

                // Add black rectangle in the backward direction

                var backEntity = new Entity("backEntity")
                                    .AddComponent(new Transform2D()
                                    {
                                        XScale = this.texture.Width,
                                        YScale = this.texture.Height,
                                        DrawOrder = 0.5f
                                    })
                                    .AddComponent(new Sprite(StaticResources.WhitePixel)
                                    {
                                        TintColor = Color.Black
                                    })
                                    .AddComponent(new SpriteRenderer(DefaultLayers.Alpha, AddressMode.LinearClamp));

                // The white pixel scaled by the texture's width and height covers the texture's
                // area, so transparent texels show black.
                this.EntityManager.Add(backEntity);
            }
        }
    }
}
