/*
 * Shows the whole texture of an exported sprite sheet with a clickable highlight rectangle over
 * each sprite, and keeps a selection of sprite names in step with the rest of the editor through
 * SpriteSelectedMessage. When the sheet has a texture, CreateScene draws it over a dark grey
 * backing and builds one rectangle entity per sprite, keyed by name in spriteDictionary. It then
 * hides every rectangle and fits the virtual screen to the texture's pixel size. Clicking a
 * rectangle updates selectedSprites and sends a message flagged FromViewport, while messages from
 * elsewhere replace the selection. A rectangle is highlighted when its SpriteRenderer and
 * BorderRenderer are visible. Without a texture nothing is drawn and HasThumbnail is false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WaveAssetViewer.Viewport.Commands;
using WaveAssetViewer.Viewport.Layers;
using WaveEditor.Core;
using WaveEditor.Exporter.Utils;
using WaveEngine.Common;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Components.Cameras;
using WaveEngine.Components.Gestures;
using WaveEngine.Components.Graphics2D;
using WaveEngine.Components.UI;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Managers;
using WaveEngine.Framework.Physics2D;
using WaveEngine.Framework.Services;
using WaveEngine.Framework.UI;

namespace WaveAssetViewer.Viewport.Scenes
{
    public class SpriteSheetScene : AAssetScene
    {
        private Entity textureEntity;
        private Texture2D texture;
        private SpriteSheet spriteSheet;
        private Camera2D camera;
        /// <summary>
        /// Names of the highlighted sprites, in the order they were selected; this list is what
        /// OnSpritePressed puts in its message.
        /// </summary>
        private List<string> selectedSprites = new List<string>();
        /// <summary>
        /// Sprite name to its rectangle entity. Names must be unique, because Dictionary.Add
        /// rejects a key that is already present.
        /// </summary>
        private Dictionary<string, Entity> spriteDictionary = new Dictionary<string, Entity>();

        public SpriteSheetScene()
        {
        }

        protected override bool HasThumbnail
        {
            get { return this.texture != null; }
        }

        protected override void CreateScene()
        {
            base.CreateScene();

            // Emptied before rectangles are added, since Add in CreateSpriteRectangle fails on a
            // name that is already stored.
            this.spriteDictionary.Clear();
            this.RenderManager.RegisterLayerAfter(new TextureLayer(this.RenderManager), typeof(WaveEngine.Framework.Graphics.GUILayer));

            this.spriteSheet = this.Assets.LoadAsset<SpriteSheet>(this.ExportInfo.Outputs.First().Path);
            this.texture = this.spriteSheet.Texture;

            if (this.texture != null)
            {
                this.textureEntity = new Entity()
                    .AddComponent(
                        new Transform2D
                        {
                            DrawOrder = 0.3f
                        })
                    .AddComponent(new Sprite(this.texture))
                    .AddComponent(new SpriteRenderer(typeof(AlphaLayer), AddressMode.LinearClamp));

                this.EntityManager.Add(this.textureEntity);

                // A white pixel scaled to the texture's width and height forms a dark grey
                // backing. The draw orders are 0.3 for the texture, 0.4 for the rectangles and 0.5
                // for this backing. Its name lets PrepareThumbnailRender find and hide it.
                Entity backEntity = new Entity("backEntity")
                    .AddComponent(
                        new Transform2D
                        {
                            XScale = this.texture.Width,
                            YScale = this.texture.Height,
                            DrawOrder = 0.5f
                        })
                    .AddComponent(new Sprite(WaveEngine.Framework.Resources.StaticResources.WhitePixel) { TintColor = Color.DarkGray})
                    .AddComponent(new SpriteRenderer(typeof(AlphaLayer), AddressMode.LinearClamp));

                this.EntityManager.Add(backEntity);

                foreach (var sprite in this.spriteSheet.Sprites)
                {
                    this.CreateSpriteRectangle(sprite);
                }

                // Every rectangle starts hidden and the selection starts empty.
                this.DeselectAll();

                // Create Camera2D
                Camera2D camera2D = new FixedCamera2D("spriteSheetCamera")
                {
                    BackgroundColor = Color.Gray,
                };
                this.camera = camera2D.Entity.FindComponent<Camera2D>();

                // A virtual screen equal to the texture's pixel size makes sprite rectangles,
                // given in texture pixels, line up with the texture; a 512×256 texture gives a
                // 512×256 virtual screen.
                var vsm = this.VirtualScreenManager;
                vsm.Enabled = true;
                vsm.Stretch = StretchMode.Uniform;
                vsm.VirtualWidth = this.texture.Width;
                vsm.VirtualHeight = this.texture.Height;
                vsm.Expand = false;
                this.camera.CenterScreen();

                this.EntityManager.Add(camera2D);
            }

            WaveEditorServices.MessengerService.Register<WaveEditor.Core.Messages.AssetViewer.SpriteSelectedMessage>(this, this.SpriteSelectedExecute);
        }

        protected override void End()
        {
            base.End();

            WaveEditorServices.MessengerService.Unregister<WaveEditor.Core.Messages.AssetViewer.SpriteSelectedMessage>(this);
        }

        private void SpriteSelectedExecute(WaveEditor.Core.Messages.AssetViewer.SpriteSelectedMessage message)
        {
            // Messages this scene sent itself from OnSpritePressed are skipped, so a click is not
            // applied twice.
            if (message.FromViewport)
            {
                return;
            }

            var sprites = message.SelectedSprites;
            // An outside selection replaces the current selection and highlight. Names not
            // present in the sheet are skipped, as SetSpriteVisibility skips them.
            this.DeselectAll();
            // For incoming names ["a","x"] where only "a" is in the sheet, selectedSprites becomes
            // ["a"].
            this.selectedSprites.AddRange(sprites.Where(this.spriteDictionary.ContainsKey));

            foreach (var sprite in sprites)
            {
                this.SetSpriteVisibility(sprite, true);
            }
        }

        private void DeselectAll()
        {
            foreach (var sprite in this.spriteDictionary.Keys)
            {
                this.SetSpriteVisibility(sprite, false);
            }

            this.selectedSprites.Clear();
        }

        private void SetSpriteVisibility(string spriteName, bool visible)
        {
            // Unknown names are ignored rather than failing the lookup.
            if(!this.spriteDictionary.ContainsKey(spriteName))
            {
                return;
            }

            var entity = this.spriteDictionary[spriteName];
            entity.FindComponent<SpriteRenderer>().IsVisible = visible;
            entity.FindComponent<BorderRenderer>().IsVisible = visible;
        }

        private void CreateSpriteRectangle(SpriteSheetResource resource)
        {
            var name = resource.Name;
            var rectangle = resource.Rectangle;
            var gestures = new TouchGestures();

            // Each rectangle extends one pixel past the sprite on every side. A sprite at (10,20)
            // sized 30×40 gets a rectangle at (9,19) sized 32×42. Tag holds the name, which
            // OnSpritePressed reads back.
            var entity = new Entity()
            {
                Name = $"rectangle_{name}",
                Tag = name,
            }.AddComponent(
                        new Transform2D
                        {
                            LocalXScale = rectangle.Width + 2,
                            LocalYScale = rectangle.Height + 2,
                            LocalX = rectangle.X - 1,
                            LocalY = rectangle.Y - 1,
                            DrawOrder = 0.4f
                        })
                    .AddComponent(
                        new Sprite(WaveEngine.Framework.Resources.StaticResources.WhitePixel)
                        {
                            TintColor = new Color("#80ff80"),
                        })
                    .AddComponent(new RectangleCollider2D())
                    .AddComponent(new SpriteRenderer())
                    .AddComponent(
                        new BorderRenderer(Color.Black))
                    .AddComponent(gestures);

            this.EntityManager.Add(entity);

            // The handler is attached per rectangle. The dictionary entry is what DeselectAll and
            // SetSpriteVisibility use to find it.
            gestures.TouchPressed += this.OnSpritePressed;
            this.spriteDictionary.Add(name, entity);
        }

        private void OnSpritePressed(object sender, GestureEventArgs e)
        {
            var entity = sender as Entity;
            // Tag holds the sprite name set in CreateSpriteRectangle.
            var sprite = entity.Tag;

            // Clicking an already selected sprite changes nothing and sends no message.
            if (this.selectedSprites.Contains(sprite))
            {
                return;
            }

            // With neither Control key held, a click replaces the selection; holding either key
            // adds to it.
            if (WaveServices.Input.KeyboardState.LeftControl == WaveEngine.Common.Input.ButtonState.Release &&
                WaveServices.Input.KeyboardState.RightControl == WaveEngine.Common.Input.ButtonState.Release)
            {
                this.DeselectAll();
            }

            this.selectedSprites.Add(sprite);

            this.SetSpriteVisibility(sprite, true);

            WaveEditorServices.MessengerService.Send(new WaveEditor.Core.Messages.AssetViewer.SpriteSelectedMessage()
            {
                FromViewport = true,
                SelectedSprites = this.selectedSprites
            });
        }

        protected override void PrepareThumbnailRender()
        {
            base.PrepareThumbnailRender();

            // For the thumbnail the grey backing is hidden and only depth and stencil are cleared,
            // so the colour buffer is not cleared.
            this.EntityManager.Find("backEntity").IsVisible = false;

            this.camera.ClearFlags = ClearFlags.DepthAndStencil;


            (WaveServices.ScreenContextManager.CurrentContext[2] as SpriteAnimationScene).HideScene();
        }
    }
}
