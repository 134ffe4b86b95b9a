/*
 * Drives a model's animation playback from a scrubber bar with play and pause buttons, reaching
 * the viewport only through messenger commands. Init sets the whole-model frame range and
 * registers for AnimationCommand, and the first such command creates the timer. Until that
 * happens, Play and Pause return at once. While playing, each tick moves the bar to the Frame of
 * the last AnimationCommand received and posts the frame and time as a TextMessage. Dragging the
 * bar instead sends a FrameCommand, and an AnimationMessage narrows the bar and the play range to
 * one animation.
 */
using System;
using System.IO;
using System.Timers;
using WaveAssetViewer.Viewport;
using WaveAssetViewer.Viewport.Commands;
using WaveAssetViewer.Viewport.Manager;
using WaveEditor.Core;
using WaveEditor.Core.Messages.AssetViewer;
using WaveEditor.GTKUtils.Messages;
using WaveEngine.Framework.Models.Assets;
using WaveEngine.Framework.Models.Profiles;

namespace WaveAssetViewer
{
    [System.ComponentModel.ToolboxItem(true)]
    public class ModelBar : Gtk.Bin
    {
        /// <summary>
        /// Timer period in milliseconds, so ticks fire about twenty times a second.
        /// </summary>
        private const double Interval = 50;
        private bool isPlaying;
        private IAssetViewport viewport;
        public ModelAssetModel Asset;
        private ModelProfileModel profile;
        private Timer timer;
        private DateTime initTime;

        /// <summary>
        /// Set while OnTick moves the bar, so that OnFrameChanged ignores the ValueChanged the move
        /// raises instead of sending it back as a FrameCommand.
        /// </summary>
        private bool isTicking;
        private float pauseValue;

        /// <summary>
        /// The command objects are made once per bar and resent each time, and UpdateAnimation
        /// changes playCommand's range in place before sending it.
        /// </summary>
        private PlayCommand playCommand;
        private StopCommand pauseCommand;
        private FrameCommand frameCommand;
        private AnimationCommand animationCommand;
        private AnimationModel currentAnimation;

        private TextMessage textMessage;

        private Gtk.HBox barBox;
        private Gtk.Button playButton;
        private Gtk.Button pauseButton;
        private Gtk.HScale animationBar;

        public ModelBar()
        {
            this.Build();

            this.playCommand = new PlayCommand();
            this.pauseCommand = new StopCommand();
            this.frameCommand = new FrameCommand();
            this.textMessage = new TextMessage();
            WaveEditorServices.MessengerService.Register<AnimationMessage>(this, this.OnAnimationChange, true);
        }

        /// <summary>
        /// Setting this resizes the bar and the play range. Init writes the field directly, so the
        /// first whole-model range sends no play command.
        /// </summary>
        private AnimationModel CurrentAnimation
        {
            get
            {
                return this.currentAnimation;
            }

            set
            {
                this.currentAnimation = value;
                this.UpdateAnimation();
            }
        }

        private void UpdateAnimation()
        {
            // The bar counts frames from the animation's start. StartFrame 10 and EndFrame 40 give
            // a range of 0 to 30, and OnFrameChanged adds the 10 back.
            this.animationBar.SetRange(0, this.currentAnimation.EndFrame - this.currentAnimation.StartFrame);
            this.playCommand.Minimum = this.currentAnimation.StartFrame;
            this.playCommand.Maximum = this.currentAnimation.EndFrame;

            // A running playback gets the command again, so the new Minimum and Maximum apply at
            // once. A paused one receives them on the next Play.
            if (this.IsPlaying)
            {
                WaveEditorServices.MessengerService.Send(this.playCommand);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is playing.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is playing; otherwise, <c>false</c>.
        /// </value>
        public bool IsPlaying
        {
            get
            {
                return this.isPlaying;
            }

            set
            {
                this.isPlaying = value;
                this.pauseButton.Visible = value;
                this.playButton.Visible = !value;
            }
        }

        internal void Init(IAssetViewport assetViewport)
        {
            this.viewport = assetViewport;

            this.IsPlaying = false;
            this.profile = this.Asset.Profiles[0] as ModelProfileModel;

            // The whole model is the first range, matching the empty-named animation built below
            // with StartFrame 0. Until an AnimationMessage arrives, the bar value and the frame
            // number are the same.
            this.animationBar.SetRange(0, this.Asset.NumFrames);
            this.animationBar.Value = 0;

            this.playCommand.Minimum = 0;
            this.playCommand.Maximum = this.Asset.NumFrames;

            this.currentAnimation = new AnimationModel() { Name = string.Empty, StartFrame = 0, EndFrame = this.Asset.NumFrames };

            // Only after this registration can a command arrive and create the timer.
            WaveEditorServices.MessengerService.Register<AnimationCommand>(this, this.OnAnimationCommandExecute, true);
        }

        private void OnAnimationCommandExecute(AnimationCommand command)
        {
            this.animationCommand = command;

            // One timer serves every command: a model shown anew keeps the running timer, which
            // Pause stops, and reads the new command.
            if (this.timer == null)
            {
                this.timer = new Timer(Interval);
                this.timer.Elapsed += this.OnTick;
            }
        }

        private void Play()
        {
            if (this.timer == null)
            {
                return;
            }

            this.IsPlaying = true;
            WaveEditorServices.MessengerService.Send(this.playCommand);
            this.timer.Start();
            this.initTime = DateTime.Now;
        }

        private void OnTick(object sender, ElapsedEventArgs e)
        {
            // Timer ticks arrive on a pool thread, so the widget change and the text message are
            // passed to the GTK main loop.
            Gtk.Application.Invoke((a, o) =>
            {
                this.isTicking = true;
                // With Minimum 10 and the command at frame 25, the bar moves to 15. This is the
                // same offset that OnFrameChanged undoes.
                this.animationBar.Value = this.animationCommand.Frame - this.playCommand.Minimum;
                this.UpdateFrame();
                this.isTicking = false;
            });
        }

        private void UpdateFrame()
        {
            // Frames over frames per second give seconds, and seconds give a TimeSpan's ticks.
            // Frame 48 at 24 fps gives 2 s, shown as "48 (2:00)"; past a minute the seconds go on,
            // as in "1500 (62:50)".
            long ticks = (long)((this.animationCommand.Frame / this.Asset.FramesPerSecond) * TimeSpan.TicksPerSecond);
            TimeSpan ts = TimeSpan.FromTicks(ticks);

            // The {2:ff} format prints the TimeSpan's hundredths of a second after the whole
            // seconds.
            this.textMessage.Text = string.Format("{0} ({1}:{2:ff})", this.animationCommand.Frame, (int)ts.TotalSeconds, ts);
            WaveEditorServices.MessengerService.Send(this.textMessage);
        }

        public void Pause()
        {
            if (this.timer == null)
            {
                return;
            }

            this.IsPlaying = false;
            WaveEditorServices.MessengerService.Send(this.pauseCommand);
            this.timer.Stop();
            this.pauseValue = (float)this.animationBar.Value;
        }

        protected void OnPlayClicked(object sender, EventArgs e)
        {
            this.Play();
        }

        protected void OnPauseClicked(object sender, EventArgs e)
        {
            this.Pause();
        }

        private void GoToFrame(int frame)
        {
            this.frameCommand.Frame = frame;
            WaveEditorServices.MessengerService.Send(this.frameCommand);
        }

        protected void OnFrameChanged(object sender, EventArgs e)
        {
            // Only moves made by the user pass here. Moves made by OnTick are skipped through
            // isTicking.
            if (!this.isTicking)
            {
                // Init's reset of the bar comes here too, possibly before currentAnimation is set.
                // UpdateFrame also reads animationCommand, which is null until the first
                // AnimationCommand. The empty catch drops any such exception, so the move is lost
                // or only its FrameCommand goes out.
                try
                {
                    // The frame is the bar value plus the animation start, so bar 5 with
                    // StartFrame 10 goes to frame 15.
                    int frame = (int)this.animationBar.Value + (int)this.currentAnimation.StartFrame;
                    this.pauseValue = frame;

                    this.GoToFrame(frame);
                    this.UpdateFrame();
                }
                catch (Exception)
                {
                }
            }
        }

        private void OnAnimationChange(AnimationMessage message)
        {
            this.CurrentAnimation = message.Animation;
        }

        /// <summary>
        /// The timer and the messenger let go of a destroyed bar.
        /// </summary>
        protected override void OnDestroyed()
        {
            WaveEditorServices.MessengerService.Unregister<AnimationMessage>(this);
            WaveEditorServices.MessengerService.Unregister<AnimationCommand>(this);
            if (this.timer != null)
            {
                this.timer.Dispose();
            }

            base.OnDestroyed();
        }

        protected virtual void Build()
        {
            Stetic.Gui.Initialize(this);
            Stetic.BinContainer.Attach(this);
            this.Name = "WaveAssetViewer.ModelBar";

            this.barBox = new Gtk.HBox();
            this.barBox.Name = "soundBar";
            this.barBox.Spacing = 6;

            this.playButton = new Gtk.Button();
            this.playButton.CanFocus = true;
            this.playButton.Name = "playButton";
            this.playButton.UseUnderline = true;
            this.playButton.Relief = Gtk.ReliefStyle.None;
            Gtk.Image playImage = new Gtk.Image();
            playImage.Pixbuf = new Gdk.Pixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Resources/Icons/play.png"));
            this.playButton.Image = playImage;
            this.barBox.Add(this.playButton);
            Gtk.Box.BoxChild playButtonChild = (Gtk.Box.BoxChild)this.barBox[this.playButton];
            // With PackType End, position 0 sits at the right edge. From the right, the order is
            // play, pause, then the scale, which alone expands to fill the rest. Play and pause
            // share one slot, because IsPlaying shows one and hides the other.
            playButtonChild.PackType = Gtk.PackType.End;
            playButtonChild.Position = 0;
            playButtonChild.Expand = false;
            playButtonChild.Fill = false;

            this.pauseButton = new Gtk.Button();
            this.pauseButton.CanFocus = true;
            this.pauseButton.Name = "pauseButton";
            this.pauseButton.UseUnderline = true;
            this.pauseButton.Relief = Gtk.ReliefStyle.None;
            Gtk.Image pauseImage = new Gtk.Image();
            pauseImage.Pixbuf = new Gdk.Pixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Resources/Icons/pause.png"));
            this.pauseButton.Image = pauseImage;
            this.barBox.Add(this.pauseButton);
            Gtk.Box.BoxChild pauseButtonChild = (Gtk.Box.BoxChild)this.barBox[this.pauseButton];
            pauseButtonChild.PackType = Gtk.PackType.End;
            pauseButtonChild.Position = 1;
            pauseButtonChild.Expand = false;
            pauseButtonChild.Fill = false;

            this.animationBar = new Gtk.HScale(null);
            this.animationBar.CanFocus = true;
            this.animationBar.Name = "animationBar";
            this.animationBar.Adjustment.Upper = 100;
            this.animationBar.Adjustment.PageIncrement = 10;
            this.animationBar.Adjustment.StepIncrement = 1;
            this.animationBar.Adjustment.Value = 10;
            this.animationBar.DrawValue = false;
            this.animationBar.Digits = 0;
            this.animationBar.ValuePos = Gtk.PositionType.Right;
            this.barBox.Add(this.animationBar);
            Gtk.Box.BoxChild animationBarChild = (Gtk.Box.BoxChild)this.barBox[this.animationBar];
            animationBarChild.PackType = Gtk.PackType.End;
            animationBarChild.Position = 2;

            this.Add(this.barBox);
            if (this.Child != null)
            {
                this.Child.ShowAll();
            }

            // The bar starts hidden. The handlers are attached last, so the scale's starting value
            // of 10 set above raises no OnFrameChanged.
            this.Hide();
            this.animationBar.ValueChanged += this.OnFrameChanged;
            this.pauseButton.Clicked += this.OnPauseClicked;
            this.playButton.Clicked += this.OnPlayClicked;
        }
    }
}
