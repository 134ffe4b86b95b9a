using System;
using System.Timers;
using WaveAssetViewer.Viewport.Commands;
using WaveAssetViewer.Viewport.Manager;
using WaveEditor.Core;
using WaveEditor.Core.Messages.AssetViewer;
using WaveEditor.GTKUtils.Messages;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Models.Assets;
using WaveEngine.Framework.Models.Profiles;
using Timer = System.Timers.Timer;

namespace WaveAssetViewer
{
    [System.ComponentModel.ToolboxItem(true)]
    public partial class SpriteSheetBar : Gtk.Bin
    {
        /// <summary>
        /// Period of the playback timer in milliseconds; each tick refreshes the slider and the
        /// frame label from the command's current frame.
        /// </summary>
        private const double Interval = 50;
        private bool isPlaying;
        private IAssetViewport viewport;

        public SpriteSheetModel Asset;
        private SpriteSheetProfileModel profile;

        private Timer timer;
        private DateTime initTime;
        private bool isTicking;

        /// <summary>
        /// Slider position saved on pause or on a manual drag, in slider units for a pause and in
        /// absolute frame numbers for a drag.
        /// </summary>
        private float pauseValue;

        private PlayCommand playCommand;
        private StopCommand pauseCommand;
        private FrameCommand frameCommand;

        private Animation2DCommand animationCommand;

        private SpriteSheetAnimation currentAnimation;

        private TextMessage textMessage;

        /// <summary>
        /// Initializes a new instance of the <see cref="WaveAssetViewer.SpriteSheetBar"/> class.
        /// </summary>
        public SpriteSheetBar()
        {
            this.Build();

            this.playCommand = new PlayCommand();
            this.pauseCommand = new StopCommand();
            this.frameCommand = new FrameCommand();
            this.textMessage = new TextMessage();

            // Selecting a different animation of the asset arrives here and resets the slider
            // range and the play command bounds.
            WaveEditorServices.MessengerService.Register<Animation2DMessage>(this, this.OnAnimationChange, true);
            // The playback timer is only created when an Animation2DCommand arrives, so Play and
            // Pause do nothing before that.
            WaveEditorServices.MessengerService.Register<Animation2DCommand>(this, this.OnAnimationCommandExecute, true);
        }

        private SpriteSheetAnimation CurrentAnimation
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

        /// <summary>
        /// Updates the animation state of the widget.
        /// </summary>
        private void UpdateAnimation()
        {
            // The slider is relative to the animation: 0 maps to First, so an animation from 12 to
            // 20 gives a range of 0 to 8.
            this.animationBar.SetRange(0, this.currentAnimation.End - this.currentAnimation.First);

            this.playCommand.Minimum = this.currentAnimation.First;
            this.playCommand.Maximum = this.currentAnimation.End;
            this.playCommand.FramesPerSecond = this.currentAnimation.FramesPerSecond;

            // Resending the play command while playing makes the viewport pick up the new bounds
            // and rate without a pause.
            if(this.IsPlaying)
            {
                WaveEditorServices.MessengerService.Send<PlayCommand>(this.playCommand);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the widget is playing an animation or not.
        /// </summary>
        /// <value><c>true</c> if the widget is playing; otherwise, <c>false</c>.</value>
        public bool IsPlaying
        {
            get
            {
                return this.isPlaying;
            }

            // Only one of the two buttons is visible at a time, so this setter keeps the bar
            // showing the action that is available.
            set
            {
                this.isPlaying = value;
                this.pauseButton.Visible = value;
                this.playButton.Visible = !value;
            }
        }

        /// <summary>
        /// Initializes this widget for a given 3D WaveEngine viewport.
        /// </summary>
        /// <param name="assetViewport">Asset viewport.</param>
        internal void Init(IAssetViewport assetViewport)
        {
            this.viewport = assetViewport;
            this.IsPlaying = false;

            // Assumes the asset has at least one profile; a first profile of another type leaves
            // the profile null.
            this.profile = this.Asset.Profiles[0] as SpriteSheetProfileModel;

            int frameCount = 0;
            // An asset without resources gets an empty range of 0 to 0 instead of failing.
            if(this.Asset.Resources != null)
            {
                frameCount = this.Asset.Resources.Count;
            }

            this.animationBar.SetRange(0, frameCount);

            this.animationBar.Value = 0;

            this.playCommand.Minimum = 0;
            this.playCommand.Maximum = frameCount;
            // Default rate until an animation message supplies its own FramesPerSecond.
            this.playCommand.FramesPerSecond = 30;

            // Assigned to the field, not the property, so no play command is sent and the slider
            // range set above is kept.
            this.currentAnimation = new SpriteSheetAnimation()
            {
                First = 0,
                End = frameCount
            };
        }

        /// <summary>
        /// Triggered when a message for launching an animation command has been sent. Stores the command and prepares
        /// a new playback clock.
        /// </summary>
        /// <param name="command">Command.</param>
        private void OnAnimationCommandExecute(Animation2DCommand command)
        {
            // The bounds stay those of the current animation, as Init or the chosen animation set
            // them, so the slider keeps its range relative to First.
            this.playCommand.Minimum = this.currentAnimation.First;
            this.playCommand.Maximum = this.currentAnimation.End;

            this.animationCommand = command;

            // One timer serves every command: a sheet shown anew keeps the running timer, which
            // Pause stops, and reads the new command.
            if (this.timer == null)
            {
                this.timer = new Timer(Interval);
                this.timer.Elapsed += this.OnTick;
            }
        }

        /// <summary>
        /// Play this instance.
        /// </summary>
        private void Play()
        {
            // Without a received animation command there is no timer and nothing to drive, so the
            // click is ignored.
            if(this.timer == null)
            {
                return;
            }

            this.IsPlaying = true;

            WaveEditorServices.MessengerService.Send<PlayCommand>(this.playCommand);

            this.timer.Start();
            // Recorded after the timer starts.
            this.initTime = DateTime.Now;
        }

        /// <summary>
        /// Triggered every 50 ms, when the playback timer of the animation expires.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void OnTick(object sender, ElapsedEventArgs e)
        {
            // Elapsed runs on a thread-pool thread, so the widget update is marshalled to the GTK
            // main loop.
            Gtk.Application.Invoke(delegate {
                // Setting the slider value raises ValueChanged; the flag makes OnFrameChanged skip
                // it so ticks do not send FrameCommands back to the viewport.
                this.isTicking = true;
                // Converts the absolute frame into a slider position; with Minimum 10 and frame 14
                // the slider shows 4.
                this.animationBar.Value = this.animationCommand.Frame - this.playCommand.Minimum;
                this.UpdateFrame();
                this.isTicking = false;
            });
        }

        /// <summary>
        /// Updates the current animation frame over the progress bar.
        /// </summary>
        private void UpdateFrame()
        {
            // Frames over frames per second give seconds, with their fraction: frame 45 at 30 fps
            // gives 1.5 seconds.
            long ticksAtFrame = (long)((float)this.animationCommand.Frame / this.currentAnimation.FramesPerSecond * TimeSpan.TicksPerSecond);
            TimeSpan time = TimeSpan.FromTicks(ticksAtFrame);

            // Shows the frame and the time as whole seconds and hundredths, so frame 45 at 30 fps
            // reads "45 (1:50)" and frame 1900 reads "1900 (63:33)".
            this.textMessage.Text = string.Format("{0} ({1}:{2:ff})", this.animationCommand.Frame, (int)time.TotalSeconds, time);
            WaveEditorServices.MessengerService.Send<TextMessage>(this.textMessage);
        }

        /// <summary>
        /// Stops the current playback, but saves the position to be restored when PLAY is clicked again.
        /// </summary>
        public void Pause()
        {
            if(this.timer == null)
            {
                return;
            }

            this.IsPlaying = false;

            WaveEditorServices.MessengerService.Send<StopCommand>(this.pauseCommand);
            this.timer.Stop();
            // Stored after the timer is stopped, so it holds the position the last tick left on
            // the slider.
            this.pauseValue = (float)this.animationBar.Value;
        }

        /// <summary>
        /// Triggered when a PLAY signal has been emitted.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        protected void OnPlayClicked(object sender, EventArgs e)
        {
            this.Play();
        }

        /// <summary>
        /// Triggered when a PAUSE signal has been emitted.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        protected void OnPauseClicked(object sender, EventArgs e)
        {
            this.Pause();
        }

        /// <summary>
        /// Renders the frame with the given frame number. This method DIRECTLY affects the rendering pipeline.
        /// </summary>
        /// <param name="frame">Frame.</param>
        private void GoToFrame(int frame)
        {
            // One FrameCommand instance is reused for every jump, only its Frame is replaced
            // before sending.
            this.frameCommand.Frame = frame;
            WaveEditorServices.MessengerService.Send<FrameCommand>(this.frameCommand);
        }

        /// <summary>
        /// Triggered when the current frame indicator changes.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        protected void OnFrameChanged(object sender, EventArgs e)
        {
            // Only a user drag or keyboard change gets here; changes made by OnTick are filtered
            // by isTicking.
            if(!this.isTicking)
            {
                try
                {
                    // Slider value 3 on an animation starting at 10 selects frame 10 + 3 = 13.
                    int frame = (int)this.animationBar.Value + this.currentAnimation.First;
                    this.pauseValue = frame;
                    this.GoToFrame(frame);
                    // Any exception from the jump or the label update is swallowed, so a failed
                    // jump leaves the bar unchanged.
                    this.UpdateFrame();
                }
                catch(Exception)
                {
                }
            }
        }

        /// <summary>
        /// Called when the currently selected animation of the asset has changed.
        /// </summary>
        /// <param name="message">Message.</param>
        private void OnAnimationChange(Animation2DMessage message)
        {
            this.CurrentAnimation = message.Animation;
        }

        /// <summary>
        /// The timer and the messenger let go of a destroyed bar.
        /// </summary>
        protected override void OnDestroyed()
        {
            WaveEditorServices.MessengerService.Unregister<Animation2DMessage>(this);
            WaveEditorServices.MessengerService.Unregister<Animation2DCommand>(this);
            if (this.timer != null)
            {
                this.timer.Dispose();
            }

            base.OnDestroyed();
        }
    }
}
