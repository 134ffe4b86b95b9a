using System;
using System.IO;
using System.Threading.Tasks;
using System.Timers;
using WaveAssetViewer.Viewport;
using WaveAssetViewer.Viewport.Commands;
using WaveAssetViewer.Viewport.Manager;
using WaveEditor.Core;
using WaveEditor.Core.Services.Interfaces;
using WaveEngine.Framework.Models.Assets;
using WaveEngine.Framework.Models.Profiles;

namespace WaveAssetViewer.GTK.Widgets
{
    /// <summary>
    /// Toolbar that plays, stops and loops a sound preview through messenger commands and shows
    /// progress on a bar driven by a 50 ms timer.
    /// </summary>
    [System.ComponentModel.ToolboxItem(true)]
    public class SoundBar : Gtk.Bin
    {
        /// <summary>
        /// Timer period in milliseconds, so the progress bar refreshes about 20 times a second.
        /// </summary>
        private const double Interval = 50;
        private bool isPlaying;
        private IAssetViewport viewport;
        public SoundModel Asset;
        private SoundProfileModel profile;
        private Timer timer;
        private DateTime initTime;

        private Gtk.HBox soundBar;
        private Gtk.ProgressBar timeBar;
        private Gtk.ToggleButton loopButton;
        private Gtk.Button stopButton;
        private Gtk.Button playButton;

        /// <summary>
        /// Initializes a new instance of the <see cref="SoundBar"/> class.
        /// </summary>
        public SoundBar()
        {
            this.Build();
        }

        /// <summary>
        /// Initializes the sound bar with the specified viewport.
        /// </summary>
        /// <param name="assetViewport">The asset viewport.</param>
        internal async void Init(IAssetViewport assetViewport)
        {
            this.viewport = assetViewport;
            WaveEditorServices.MessengerService.Register<StopCommand>(this, this.OnStop, true);
            // Only the first profile is read; if it is not a SoundProfileModel the field stays
            // null.
            this.profile = this.Asset.Profiles[0] as SoundProfileModel;
            this.timeBar.Fraction = 0;
            // The timer starts here, before playback, but ticks do nothing until isPlaying is set.
            this.timer = new Timer(Interval);
            this.timer.Elapsed += this.OnTick;
            this.timer.Start();

            // Playback begins automatically two seconds after Init returns to the caller; as an
            // async void method, exceptions after this point are not observed by the caller. A
            // play or stop of the user's in those two seconds stands: a play leaves IsPlaying set,
            // and a stop, or the end of the sound, stops the timer.
            await Task.Delay(2000);
            if (this.timer.Enabled && !this.IsPlaying)
            {
                this.Play();
            }
        }

        /// <summary>
        /// Called when [tick].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ElapsedEventArgs"/> instance containing the event data.</param>
        private void OnTick(object sender, ElapsedEventArgs e)
        {
            // Runs on a timer thread, so the bar is updated on the GTK main loop, where a stop
            // that has cleared the flag is seen.
            Gtk.Application.Invoke((o, a) =>
            {
                if (this.isPlaying)
                {
                    var duration = this.Asset.Duration.TotalSeconds;
                    double elapsed = (DateTime.Now - this.initTime).TotalSeconds;

                    // The remainder wraps progress each cycle; for a 4 s sound, 9 s elapsed gives (9 %
                    // 4) / 4 = 0.25. A zero duration makes this NaN.
                    this.timeBar.Fraction = (elapsed % duration) / duration;
                }
            });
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

            // Keeps the play and stop buttons mutually exclusive: exactly one of them is visible.
            set
            {
                this.isPlaying = value;
                this.stopButton.Visible = value;
                this.playButton.Visible = !value;
            }
        }

        /// <summary>
        /// Called when [play clicked].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void OnPlayClicked(object sender, EventArgs e)
        {
            this.Play();
        }

        /// <summary>
        /// Plays the sound.
        /// </summary>
        private void Play()
        {
            this.IsPlaying = true;
            // The loop state is taken once per play; toggling loop later does not resend a
            // command.
            WaveEditorServices.MessengerService.Send(new PlayCommand() { Loop = this.loopButton.Active });
            this.timer.Start();
            // The start time is set after the command is sent, so progress is measured from when
            // playback was requested.
            this.initTime = DateTime.Now;
        }

        /// <summary>
        /// Called when [stop clicked].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void OnStopClicked(object sender, EventArgs e)
        {
            // Clears the flag first so a tick racing with this stop leaves the bar as it is.
            this.IsPlaying = false;
            WaveEditorServices.MessengerService.Send(new StopCommand());
            this.timer.Stop();
        }

        /// <summary>
        /// Called when [loop toggled].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void OnLoopToggled(object sender, EventArgs e)
        {
            // A playing sound keeps the loop state it was started with, so its progress stays;
            // otherwise the bar counts from zero.
            if (!this.IsPlaying)
            {
                this.initTime = DateTime.Now;
                this.timeBar.Fraction = 0;
            }
        }

        /// <summary>
        /// Called when [stop].
        /// </summary>
        /// <param name="obj">The object.</param>
        private void OnStop(IMessage obj)
        {
            this.IsPlaying = false;
            this.timeBar.Fraction = 0;
            this.timer.Stop();
        }

        /// <summary>
        /// The timer and the messenger let go of a destroyed bar.
        /// </summary>
        protected override void OnDestroyed()
        {
            WaveEditorServices.MessengerService.Unregister<StopCommand>(this);
            if (this.timer != null)
            {
                this.timer.Dispose();
            }

            base.OnDestroyed();
        }

        /// <summary>
        /// Builds the layout: the progress bar takes the free width, and the loop, stop and play
        /// buttons keep their natural size.
        /// </summary>
        protected virtual void Build()
        {
            Stetic.Gui.Initialize(this);
            Stetic.BinContainer.Attach(this);
            this.Name = "WaveAssetViewer.GTK.Widgets.SoundBar";

            this.soundBar = new Gtk.HBox();
            this.soundBar.Name = "soundBar";
            this.soundBar.Spacing = 6;

            this.timeBar = new Gtk.ProgressBar();
            // The bar is insensitive because it only displays progress and does not seek.
            this.timeBar.Sensitive = false;
            this.timeBar.Name = "timeBar";
            this.soundBar.Add(this.timeBar);
            Gtk.Box.BoxChild timeBarChild = (Gtk.Box.BoxChild)this.soundBar[this.timeBar];
            timeBarChild.Position = 0;

            this.loopButton = new Gtk.ToggleButton();
            this.loopButton.CanFocus = true;
            this.loopButton.Name = "loopButton";
            this.loopButton.UseUnderline = true;
            this.loopButton.Relief = Gtk.ReliefStyle.None;
            Gtk.Image loopImage = new Gtk.Image();
            // Icons load from the application's base directory; a missing file makes the Pixbuf
            // constructor throw.
            loopImage.Pixbuf = new Gdk.Pixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Resources/Icons/repeat.png"));
            this.loopButton.Image = loopImage;
            this.soundBar.Add(this.loopButton);
            Gtk.Box.BoxChild loopButtonChild = (Gtk.Box.BoxChild)this.soundBar[this.loopButton];
            loopButtonChild.Position = 1;
            loopButtonChild.Expand = false;
            loopButtonChild.Fill = false;

            this.stopButton = new Gtk.Button();
            this.stopButton.CanFocus = true;
            this.stopButton.Name = "stopButton";
            this.stopButton.UseUnderline = true;
            this.stopButton.Relief = Gtk.ReliefStyle.None;
            Gtk.Image stopImage = new Gtk.Image();
            stopImage.Pixbuf = new Gdk.Pixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Resources/Icons/stop.png"));
            this.stopButton.Image = stopImage;
            this.soundBar.Add(this.stopButton);
            Gtk.Box.BoxChild stopButtonChild = (Gtk.Box.BoxChild)this.soundBar[this.stopButton];
            stopButtonChild.Position = 2;
            stopButtonChild.Expand = false;
            stopButtonChild.Fill = false;

            this.playButton = new Gtk.Button();
            this.playButton.CanFocus = true;
            this.playButton.Name = "playButton";
            this.playButton.UseUnderline = true;
            this.playButton.Relief = Gtk.ReliefStyle.None;
            Gtk.Image playImage = new Gtk.Image();
            playImage.Pixbuf = new Gdk.Pixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Resources/Icons/play.png"));
            this.playButton.Image = playImage;
            this.soundBar.Add(this.playButton);
            Gtk.Box.BoxChild playButtonChild = (Gtk.Box.BoxChild)this.soundBar[this.playButton];
            playButtonChild.Position = 3;
            playButtonChild.Expand = false;
            playButtonChild.Fill = false;

            this.Add(this.soundBar);
            if (this.Child != null)
            {
                this.Child.ShowAll();
            }

            // Starts hidden; showing the bar is left to the caller.
            this.Hide();
            this.loopButton.Toggled += this.OnLoopToggled;
            this.stopButton.Clicked += this.OnStopClicked;
            this.playButton.Clicked += this.OnPlayClicked;
        }
    }
}
