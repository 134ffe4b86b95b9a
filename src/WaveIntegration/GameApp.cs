using System;
using WaveAssetViewer.Viewport;
using WaveEngine.Adapter;

namespace WaveAssetViewer.WaveIntegration
{
    /// <summary>
    /// WaveEngine's main application, implement partially. For WaveAssetViewer, as only assets are being shown,
    /// the WaveEngine Game class was extended to a Game instance, where only some specific parts (rendering, update, etc.)
    /// are  called and the rest is ignored.
    /// </summary>
    public class GameApp : BaseApplication
    {
        /// <summary>
        /// Null until Initialize runs; every loop callback checks it before use.
        /// </summary>
        public Game Game;

        /// <summary>
        /// Initializes a new instance of the class with a fixed resolution.
        /// </summary>
        /// <param name="width">Requested width</param>
        /// <param name="height">Requested height</param>
        public GameApp(int width, int height)
            : base(width, height)
        {
        }

        /// <summary>
        /// Raised after Game.Initialize, so subscribers receive a game ready for update and draw.
        /// </summary>
        public event EventHandler<Game> Initialized;

        /// <summary>
        /// Creates a new instance of the Game object.
        /// </summary>
        public override void Initialize()
        {
            this.Game = new Game();
            this.Game.Initialize(this);

            if(Initialized != null)
            {
                Initialized(this, this.Game);
            }
        }

        public override void Update(TimeSpan elapsedTime)
        {
            // Once the game has exited, update and draw calls are skipped while the host widget
            // keeps ticking.
            if(this.Game != null && !Game.HasExited)
            {
                this.Game.UpdateFrame(elapsedTime);
            }
        }

        public override void Draw(TimeSpan elapsedTime)
        {
            if(this.Game != null && !Game.HasExited)
            {
                this.Game.DrawFrame(elapsedTime);
            }
        }

        public override void OnActivated()
        {
            // The base class is notified before the game in both activation directions.
            base.OnActivated();

            if(this.Game != null)
            {
                this.Game.OnActivated();
            }
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();

            if(this.Game != null)
            {
                this.Game.OnDeactivated();
            }
        }
    }
}
