using System.Linq;
using WaveAssetViewer.Viewport.Components;
using WaveEngine.Common.Math;
using WaveEngine.Components.Cameras;
using WaveEngine.Components.Graphics2D;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Managers;
using WaveEngine.Framework.Sound;
using WaveEngine.Framework.Services;
using WaveEditor.Core;
using WaveEditor.Exporter.Utils;
using WaveEngine.Common.Media;
using WaveAssetViewer.Viewport.Commands;

namespace WaveAssetViewer.Viewport.Scenes
{
    /// <summary>
    /// Previews a sound as a static icon and plays it on request. When playback ends, a StopCommand
    /// is sent back to the host.
    /// </summary>
    public class SoundScene : AAssetScene
    {
        private Entity textureEntity;
        private SoundInfo sound;
        private SoundInstance soundInstance;
        private SoundBank soundBank;
        public bool Loop;
        private SoundSceneBehavior sceneBehavior;
        public SoundScene()
        {
        }

        protected override void CreateScene()
        {
            base.CreateScene();

            // We use a SceneBehavior for manage the state of the Sound. 
            this.sceneBehavior = new SoundSceneBehavior();
            this.AddSceneBehavior(this.sceneBehavior, SceneBehavior.Order.PostUpdate);

            // We use SoundBank for manage the assets of audio.
            this.soundBank = new SoundBank();
            // The bank must be registered with the sound player before it can play the SoundInfo
            // added to it.
            WaveServices.SoundPlayer.RegisterSoundBank(this.soundBank);

            // SoundInfo is a descriptor of audio (name and parameters).
            this.sound = new SoundInfo(this.ExportInfo.Outputs.First().Path);
            
            // Add a Sound Info to SoundBank.
            this.soundBank.Add(this.sound);

            // Create Camera2D
            Camera2D camera2D = new FixedCamera2D("camera", Vector2.Zero)
            {
                ClearFlags = WaveEngine.Common.Graphics.ClearFlags.DepthAndStencil
            };
            this.EntityManager.Add(camera2D);

            // Create Texture to represent the Audio
            this.textureEntity = new Entity()
                .AddComponent(
                    new Transform2D
                    {
                        Origin = Vector2.One * 0.5f
                    })
                .AddComponent(new Sprite("Content/Sound.png"))
                .AddComponent(new SpriteRenderer());
            this.EntityManager.Add(this.textureEntity);

            // Activate the virtual screen manager
            this.VirtualScreenManager.Activate(300, 300, StretchMode.Uniform, false);

            // Register to Messenger
            WaveEditorServices.MessengerService.Register<PlayCommand>(this, this.PlayCommandExecute);
            WaveEditorServices.MessengerService.Register<StopCommand>(this, this.StopCommandExecute);
        }

        private void PlayCommandExecute(PlayCommand command)
        {
            // Playback always starts at time zero; only the loop flag comes from the command.
            this.Play(0, command.Loop);
        }

        private void StopCommandExecute(StopCommand command)
        {
            this.Stop();
        }

        public void Play(float time = 0, bool loop = false)
        {
            // First, stop the current instance of audio.
            this.Stop();

            // Play the sound.
            this.soundInstance = WaveServices.SoundPlayer.Play(
               this.sound, //  SoundInfo
               1,          // Volume.
               loop        // Loop.
               );

            // Notify to the SceneBehavior this instance to guarantee the process of Stopped event.
            this.sceneBehavior.SoundInstance = this.soundInstance;
        }

        public void Stop()
        {
            // soundInstance stays null until the first Play, so Stop before any playback does
            // nothing.
            if (this.soundInstance != null)
            {
                this.soundInstance.Stop();
            }
        }

        /// <summary>
        /// Sending StopCommand lets the host reset its play controls when the sound finishes on its
        /// own.
        /// </summary>
        internal void OnStopped()
        {
            WaveEditorServices.MessengerService.Send(new StopCommand());
        }
    }
}
