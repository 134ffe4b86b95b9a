/*
 * Previews the animations of an exported sprite sheet in a 2D scene that stays hidden until a
 * playback command arrives. When the sheet has a texture, CreateScene adds one sprite atlas entity
 * showing the first named sprite, an Animation2D if the sheet has animations, and a camera.
 * UpdateSize then fits the virtual screen to the largest sprite. Messenger handlers are registered
 * in CreateScene and removed in End. Start hands the Animation2D to listeners. Play, stop and
 * frame commands drive the animation and show the scene, while a sprite selection message or
 * thumbnail preparation hides it. Play keeps the last range and fps to decide whether to resume or
 * restart.
 */
using WaveEngine.Common;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Components.Animation;
using WaveEngine.Components.Cameras;
using WaveEngine.Components.Graphics2D;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using System.Linq;
using WaveEngine.Framework.Models.Assets;
using WaveEditor.Exporter.Utils;
using WaveEngine.Framework.Resources;
using WaveAssetViewer.Viewport.Commands;
using WaveEngine.Framework.Services;
using WaveEngine.Framework.Managers;
using WaveEngine.Framework.Models.Profiles;
using WaveEngine.Framework.UI;
using WaveAssetViewer.Viewport.Layers;
using WaveEditor.Core;

namespace WaveAssetViewer.Viewport.Scenes
{
    public class SpriteAnimationScene : AAssetScene
    {
        private SpriteSheet spriteSheet;
        private Entity spriteEntity;
        private bool isAnimated;
        private Camera2D camera;
        private Animation2D animation2D;
        private bool isPlaying;
        /// <summary>
        /// Range of the last PlayAnimation call; together with fps and isPlaying it lets an
        /// identical Play resume instead of restart.
        /// </summary>
        private int min;
        private int max;
        private int fps;
        /// <summary>
        /// Largest sprite width and height found by UpdateSize, never below 1 on either axis.
        /// </summary>
        private Vector2 size;

        public SpriteAnimationScene()
        {
        }

        /// <summary>
        /// No thumbnail is taken for this scene.
        /// </summary>
        protected override bool HasThumbnail
        {
            get { return false; }
        }

        /// <summary>
        /// The camera is only assigned when the sheet has a texture, so this needs a sheet with a
        /// texture.
        /// </summary>
        public RenderTarget Target
        {
            get
            {
                return this.camera.RenderTarget;
            }
        }

        protected override void CreateScene()
        {
            base.CreateScene();

            // The scene starts hidden, and only a playback command on an animated sheet shows it.
            this.IsVisible = false;
            this.RenderManager.RegisterLayerAfter(new TextureLayer(this.RenderManager), typeof(WaveEngine.Framework.Graphics.GUILayer));           

            // The first export output is the sprite sheet. The same path is passed to SpriteAtlas
            // below.
            this.spriteSheet = this.Assets.LoadAsset<SpriteSheet>(this.ExportInfo.Outputs.First().Path);

            // Without any animation, or without a texture to show it on, Animation2D is never
            // added and every playback command is ignored.
            this.isAnimated = this.spriteSheet.SpriteAnimations.Count > 0 && this.spriteSheet.Texture != null;
            var texture = this.spriteSheet.Texture;
            this.isPlaying = false;
            if (texture != null) 
            {
                this.spriteEntity = new Entity()
                    .AddComponent(
                        new Transform2D
                        {
                            DrawOrder = 0.3f,
                            Origin = Vector2.Center
                        })
                    .AddComponent(new SpriteAtlas(this.ExportInfo.Outputs.First().Path, spriteSheet.SpriteDictionary.Keys.FirstOrDefault()))
                    .AddComponent(new SpriteAtlasRenderer(typeof(AlphaLayer), AddressMode.LinearClamp));

                if (this.isAnimated)
                {
                    this.animation2D = new Animation2D();
                    this.spriteEntity.AddComponent(this.animation2D);
                }

                this.EntityManager.Add(this.spriteEntity);             

                Camera2D camera2D = new FixedCamera2D("camera")
                {
                    BackgroundColor = Color.Gray,
                };
                // The Camera2D component is kept for Target and for CenterScreen in UpdateSize.
                this.camera = camera2D.Entity.FindComponent<Camera2D>();
                
                this.EntityManager.Add(camera2D);
                
                // UpdateSize uses both camera and spriteEntity, so it must run after both are set.
                this.UpdateSize();
            }

            // Handlers are registered even without a texture; each playback method checks
            // isAnimated first.
            this.RegisterMessages();
        }

        protected override void End()
        {
            base.End();

            // Removes all four registrations made in RegisterMessages.
            this.UnRegisterMessages();
        }

        private void RegisterMessages()
        {             
            WaveEditorServices.MessengerService.Register<PlayCommand>(this, this.PlayCommandExecute);
            WaveEditorServices.MessengerService.Register<StopCommand>(this, this.StopCommandExecute);
            WaveEditorServices.MessengerService.Register<FrameCommand>(this, this.FrameCommandExecute);
            WaveEditorServices.MessengerService.Register<WaveEditor.Core.Messages.AssetViewer.SpriteSelectedMessage>(this, this.SpriteSelectedExecute);
        }

        private void SpriteSelectedExecute(WaveEditor.Core.Messages.AssetViewer.SpriteSelectedMessage message)
        {
            // A sprite selection made elsewhere hides this animation view, and the next playback
            // command shows it again.
            this.HideScene();
        }

        private void UnRegisterMessages()
        {
            WaveEditorServices.MessengerService.Unregister<PlayCommand>(this);
            WaveEditorServices.MessengerService.Unregister<StopCommand>(this);
            WaveEditorServices.MessengerService.Unregister<FrameCommand>(this);
            WaveEditorServices.MessengerService.Unregister<WaveEditor.Core.Messages.AssetViewer.SpriteSelectedMessage>(this);
        }

        protected override void Start()
        {
            base.Start();

            if (this.isAnimated)
            {
                // Only an animated sheet has an Animation2D to send.
                WaveEditorServices.MessengerService.Send(new Animation2DCommand(this.animation2D));
            }
        }

        private void StopCommandExecute(StopCommand command)
        {
            this.Pause();
        }

        private void PlayCommandExecute(PlayCommand command)
        {
            // The cast turns the range into whole frame numbers; the frame rate is passed on
            // unchanged.
            this.Play((int)command.Minimum, (int)command.Maximum, command.FramesPerSecond);
        }

        private void FrameCommandExecute(FrameCommand command)
        {
            this.GoToFrame(command.Frame);
        }

        private void ShowScene() 
        {
            this.IsVisible = true;
        }

        internal void HideScene()
        {
            this.IsVisible = false;
        }

        private void Play(int minimum, int maximum, int fps)
        {
            if (isAnimated)
            {
                // Resumes when range and speed both match the last playback, also after a pause, so
                // it goes on from the paused or sought frame; any change restarts from minimum at
                // the new fps.
                if (isPlaying && min == minimum && max == maximum && this.fps == fps)
                {
                    this.animation2D.ResumeAnimation();
                }
                else
                {
                    // The nullable arguments are all given values, so the range and speed always
                    // come from the command.
                    this.animation2D.PlayAnimation("Viewer", (int?)minimum, (int?)maximum, true, false, (int?)fps);
                }

                this.isPlaying = true;
                min = minimum;
                max = maximum;
                this.fps = fps;
                this.ShowScene();
            }
        }

        private void Pause()
        {
            if (isAnimated)
            {
                // isPlaying stays true, so a Play with the same range and fps resumes from here.
                // The scene is also shown, so the paused frame is visible.
                this.animation2D.StopAnimation();
                this.ShowScene();
            }
        }

        private void GoToFrame(int frame)
        {
            if (isAnimated)
            {
                // Seeks directly to the frame and shows the scene, so the chosen frame is visible.
                this.animation2D.Frame = frame;
                this.ShowScene();
            }
        }

        private void UpdateSize() 
        {
            // The search starts at (1,1), so the virtual screen is never zero-sized, even for a
            // sheet with no sprites.
            var max = Vector2.One;
            foreach (var sprite in this.spriteSheet.Sprites)
            {
                if (sprite.Rectangle.Width > max.X)
                {
                    max.X = sprite.Rectangle.Width;
                }
                if (sprite.Rectangle.Height > max.Y)
                {
                    max.Y = sprite.Rectangle.Height;
                }
            }

            // With sprites of 32×64 and 48×16, size becomes (48,64). The virtual screen is 48×64
            // with uniform stretch.
            this.size = max;
            var vsm = this.VirtualScreenManager;
            vsm.Enabled = true;
            vsm.VirtualWidth = max.X;
            vsm.VirtualHeight = max.Y;
            vsm.Expand = false;
            vsm.Stretch = WaveEngine.Framework.Managers.StretchMode.Uniform;

            this.camera.CenterScreen();
            // The sprite's origin is its centre, so placing it at half the size, (24,32) in the
            // example above, centres it in the virtual screen.
            spriteEntity.FindComponent<Transform2D>().LocalPosition = this.size * 0.5f;
        }

        protected override void PrepareThumbnailRender()
        {
            base.PrepareThumbnailRender();

            // Hides the animation view during thumbnail preparation.
            this.HideScene();
        }
    }
}
