/*
 * Displays a sprite font's glyph texture on a black backdrop of the same size, using a 2D camera
 * and a virtual screen sized to the texture so the whole sheet fits. The font is loaded from the
 * first export output. When the font has no texture, only the camera is added.
 */
namespace WaveAssetViewer.Viewport.Scenes
{
    using System.Linq;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Math;
    using WaveEngine.Components.Cameras;
    using WaveEngine.Components.Graphics2D;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;
    using WaveEngine.Framework.Managers;
    using WaveEngine.Framework.Resources;

    /// <summary>
    /// Font storage scene.
    /// </summary>
    public class FontScene : AAssetScene
    {
        private Entity textureEntity;
        private Texture2D texture;
        private Camera2D camera;

        public FontScene()
        {
        }

        /// <inheritdoc />
        protected override void CreateScene()
        {
            base.CreateScene();

            // The camera clears only depth and stencil, leaving color drawn by earlier scenes in
            // the context.
            var camera = new FixedCamera2D("camera") { ClearFlags = ClearFlags.DepthAndStencil };
            this.camera = camera.Entity.FindComponent<Camera2D>();

            this.EntityManager.Add(camera);

            // First throws when the export has no outputs.
            var fontModel = this.Assets.LoadAsset<SpriteFont>(this.ExportInfo.Outputs.First().Path);

            this.texture = fontModel.FontTexture;

            if (this.texture != null)
            {
                var vsm = this.VirtualScreenManager;
                vsm.Enabled = true;
                vsm.Stretch = StretchMode.Uniform;
                // The virtual size equals the texture's pixel size with uniform stretch and no
                // expand, so a 512 by 256 texture keeps its 2:1 shape when scaled to the window.
                vsm.VirtualWidth = this.texture.Width;
                vsm.VirtualHeight = this.texture.Height;
                vsm.Expand = false;

                // The DrawOrder values, 0.3 here and 0.5 on the backdrop, decide which of the two
                // sprites is drawn over the other.
                this.textureEntity = new Entity()
                    .AddComponent(new Transform2D { DrawOrder = 0.3f })
                    .AddComponent(new Sprite(this.texture))
                    .AddComponent(new SpriteRenderer(typeof(AlphaLayer), AddressMode.LinearClamp));

                this.EntityManager.Add(this.textureEntity);

                // A white pixel scaled to the texture's width and height and tinted black forms a
                // backdrop that covers exactly the texture area.
                var back = new Entity("backEntity")
                    .AddComponent(new Transform2D
                    {
                        XScale = this.texture.Width,
                        YScale = this.texture.Height,
                        DrawOrder = 0.5F,
                    })
                    .AddComponent(new Sprite(StaticResources.WhitePixel)
                    {
                        TintColor = Color.Black,
                    })
                    .AddComponent(new SpriteRenderer(typeof(AlphaLayer), AddressMode.LinearClamp));

                this.EntityManager.Add(back);
            }
        }
    }
}
