/*
 * Lays out the sprite sheet bar and wires up its events. Build runs first in the constructor. It
 * creates a box holding a play button, a pause button and a frame slider, all packed at the box's
 * end, and loads the two icons from Resources/Icons under the application's base directory. It
 * then connects the slider to OnFrameChanged and the buttons to OnPauseClicked and OnPlayClicked.
 * Init and the IsPlaying setter both use the widgets it creates, so it must run before either.
 */
namespace WaveAssetViewer
{
    public partial class SpriteSheetBar
    {
        private global::Gtk.HBox barBox;
        private global::Gtk.Button playButton;
        private global::Gtk.Button pauseButton;
        private global::Gtk.HScale animationBar;

        protected virtual void Build()
        {
            global::Stetic.Gui.Initialize(this);
            global::Stetic.BinContainer.Attach(this);
            this.Name = "WaveAssetViewer.SpriteSheetBar";

            this.barBox = new global::Gtk.HBox();
            this.barBox.Name = "soundBar";
            this.barBox.Spacing = 6;

            this.playButton = new global::Gtk.Button();
            this.playButton.CanFocus = true;
            this.playButton.Name = "playButton";
            this.playButton.UseUnderline = true;
            this.playButton.Relief = global::Gtk.ReliefStyle.None;
            global::Gtk.Image playImage = new global::Gtk.Image();
            playImage.Pixbuf = new global::Gdk.Pixbuf(global::System.IO.Path.Combine(global::System.AppDomain.CurrentDomain.BaseDirectory, "./Resources/Icons/play.png"));
            this.playButton.Image = playImage;
            this.barBox.Add(this.playButton);
            global::Gtk.Box.BoxChild playChild = ((global::Gtk.Box.BoxChild)(this.barBox[this.playButton]));
            playChild.PackType = global::Gtk.PackType.End;
            playChild.Position = 0;
            playChild.Expand = false;
            playChild.Fill = false;

            this.pauseButton = new global::Gtk.Button();
            this.pauseButton.CanFocus = true;
            this.pauseButton.Name = "pauseButton";
            this.pauseButton.UseUnderline = true;
            this.pauseButton.Relief = global::Gtk.ReliefStyle.None;
            global::Gtk.Image pauseImage = new global::Gtk.Image();
            pauseImage.Pixbuf = new global::Gdk.Pixbuf(global::System.IO.Path.Combine(global::System.AppDomain.CurrentDomain.BaseDirectory, "./Resources/Icons/pause.png"));
            this.pauseButton.Image = pauseImage;
            this.barBox.Add(this.pauseButton);
            global::Gtk.Box.BoxChild pauseChild = ((global::Gtk.Box.BoxChild)(this.barBox[this.pauseButton]));
            pauseChild.PackType = global::Gtk.PackType.End;
            pauseChild.Position = 1;
            pauseChild.Expand = false;
            pauseChild.Fill = false;

            this.animationBar = new global::Gtk.HScale(null);
            this.animationBar.CanFocus = true;
            this.animationBar.Name = "animationBar";
            // The 0 to 100 range and the value 10 only last until Init calls SetRange(0,
            // frameCount) and sets the value to 0.
            this.animationBar.Adjustment.Upper = 100;
            this.animationBar.Adjustment.PageIncrement = 10;
            this.animationBar.Adjustment.StepIncrement = 1;
            this.animationBar.Adjustment.Value = 10;
            // The slider draws no number of its own; UpdateFrame sends the frame and time as a
            // TextMessage instead.
            this.animationBar.DrawValue = false;
            this.animationBar.Digits = 0;
            this.animationBar.ValuePos = global::Gtk.PositionType.Right;
            this.barBox.Add(this.animationBar);
            global::Gtk.Box.BoxChild animationChild = ((global::Gtk.Box.BoxChild)(this.barBox[this.animationBar]));
            animationChild.PackType = global::Gtk.PackType.End;
            animationChild.Position = 2;

            this.Add(this.barBox);
            if(this.Child != null)
            {
                // ShowAll makes both buttons visible; the IsPlaying setter, first run from Init,
                // then hides whichever button does not match the playback state.
                this.Child.ShowAll();
            }
            // The bar itself stays hidden until its owner shows it, since ShowAll above only
            // reached its children.
            this.Hide();

            // The handlers are attached after the adjustment values are set, so those settings
            // raise no ValueChanged into OnFrameChanged before any animation exists.
            this.animationBar.ValueChanged += new global::System.EventHandler(this.OnFrameChanged);
            this.pauseButton.Clicked += new global::System.EventHandler(this.OnPauseClicked);
            this.playButton.Clicked += new global::System.EventHandler(this.OnPlayClicked);
        }
    }
}
