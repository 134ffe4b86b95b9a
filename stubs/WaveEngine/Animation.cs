// Stand-in for the engine's animation and gesture components: frames advance with game time,
// and a left press inside an entity's rectangle raises TouchPressed.
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using WaveEngine.Common.Input;
using WaveEngine.Common.Math;
using WaveEngine.Components.Graphics2D;
using WaveEngine.Framework;
using WaveEngine.Framework.Animation;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Services;

namespace WaveEngine.Framework.Animation
{
    public enum AnimationState
    {
        Stopped,
        Running,
    }
}

namespace WaveEngine.Components.Animation
{
    /// <summary>Plays frames [first, last] at a frame rate, looping or holding the last frame.</summary>
    public abstract class FrameAnimation : Behavior
    {
        private int frame;
        private double pending;
        private int first;
        private int last;
        private bool loop;
        private int step = 1;

        protected FrameAnimation(float framesPerSecond)
        {
            this.FramesPerSecond = framesPerSecond;
        }

        public AnimationState State { get; private set; }

        public float FramesPerSecond { get; protected set; }

        public int Frame
        {
            get => this.frame;
            set
            {
                this.frame = value;
                this.pending = 0;
                this.OnFrameChanged();
            }
        }

        public void StopAnimation() => this.State = AnimationState.Stopped;

        public void ResumeAnimation() => this.State = AnimationState.Running;

        protected void Play(string name, int first, int last, bool loop, bool backwards)
        {
            this.first = Math.Min(first, last);
            this.last = Math.Max(first, last);
            this.loop = loop;
            this.step = backwards ? -1 : 1;
            this.Frame = backwards ? this.last : this.first;
            this.State = AnimationState.Running;
        }

        protected virtual void OnFrameChanged()
        {
        }

        protected override void Update(TimeSpan gameTime)
        {
            if (this.State != AnimationState.Running || this.FramesPerSecond <= 0)
            {
                return;
            }

            this.pending += gameTime.TotalSeconds * this.FramesPerSecond;
            while (this.pending >= 1 && this.State == AnimationState.Running)
            {
                this.pending -= 1;
                int next = this.frame + this.step;
                if (next > this.last || next < this.first)
                {
                    if (!this.loop)
                    {
                        this.State = AnimationState.Stopped;
                        break;
                    }

                    next = this.step > 0 ? this.first : this.last;
                }

                this.frame = next;
                this.OnFrameChanged();
            }
        }
    }

    /// <summary>Skeletal animation of a model; the frame rate comes from the exported animation file.</summary>
    public class Animation3D : FrameAnimation
    {
        public Animation3D(string path)
            : base(ReadFramesPerSecond(path))
        {
        }

        public void PlayAnimation(string name, int first, int last, bool loop, bool backwards) =>
            this.Play(name, first, last, loop, backwards);

        private static float ReadFramesPerSecond(string path)
        {
            var fps = File.Exists(path) ? JObject.Parse(File.ReadAllText(path))["FramesPerSecond"] : null;
            return fps != null ? (float)fps : 30;
        }
    }

    /// <summary>Sprite animation: the entity's SpriteAtlas shows the sprite of the current frame.</summary>
    public class Animation2D : FrameAnimation
    {
        private SpriteSheet sheet;

        public Animation2D()
            : base(30)
        {
        }

        public void PlayAnimation(string name, int? first, int? last, bool loop, bool backwards, int? framesPerSecond)
        {
            this.FramesPerSecond = framesPerSecond ?? this.FramesPerSecond;
            this.Play(name, first ?? 0, last ?? 0, loop, backwards);
        }

        protected override void OnFrameChanged()
        {
            var atlas = this.Owner?.FindComponent<SpriteAtlas>();
            if (atlas == null)
            {
                return;
            }

            this.sheet = this.sheet ?? new SpriteSheet(atlas.SheetPath);
            if (this.Frame >= 0 && this.Frame < this.sheet.Sprites.Length)
            {
                atlas.SpriteName = this.sheet.Sprites[this.Frame].Name;
            }
        }
    }
}

namespace WaveEngine.Components.Gestures
{
    public class GestureEventArgs : EventArgs
    {
        public GestureEventArgs(Vector2 position)
        {
            this.Position = position;
        }

        public Vector2 Position { get; private set; }
    }

    /// <summary>Raises TouchPressed (sender = the entity) when the left button goes down inside the entity's rectangle.</summary>
    public class TouchGestures : Behavior
    {
        private bool wasPressed;

        /// <summary>
        /// Only TouchPressed is offered here, while the engine's TouchGestures also raises events
        /// such as TouchReleased and TouchMoved, so a handler for any other gesture has nothing to
        /// attach to in this stub.
        /// </summary>
        public event EventHandler<GestureEventArgs> TouchPressed;

        protected override void Update(TimeSpan gameTime)
        {
            var mouse = WaveServices.Input.MouseState;
            // This stub reads only the mouse's left button and never the touch panel, unlike the
            // engine's class, which works from touch input, so a touch screen without a mouse
            // never raises TouchPressed.
            bool pressed = mouse.IsConnected && mouse.LeftButton == ButtonState.Pressed;
            if (pressed && !this.wasPressed)
            {
                var point = this.Owner.Scene.VirtualScreenManager.ToVirtualPosition(new Vector2(mouse.X, mouse.Y));
                if (this.Contains(point))
                {
                    this.TouchPressed?.Invoke(this.Owner, new GestureEventArgs(point));
                }
            }

            this.wasPressed = pressed;
        }

        private bool Contains(Vector2 point)
        {
            var transform = this.Owner.FindComponent<Transform2D>();
            var texture = this.Owner.FindComponent<Sprite>()?.Texture;
            float width = transform.XScale * (texture?.Width ?? 1), height = transform.YScale * (texture?.Height ?? 1);
            float left = transform.X - (transform.Origin.X * width), top = transform.Y - (transform.Origin.Y * height);
            return point.X >= left && point.X < left + width && point.Y >= top && point.Y < top + height;
        }
    }
}
