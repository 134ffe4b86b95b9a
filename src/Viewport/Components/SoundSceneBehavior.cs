/*
 * Checks the scene's current sound instance each frame and, once it has stopped, notifies the
 * SoundScene and drops the instance, so the notice fires once per instance.
 */
using System;
using WaveEngine.Common.Media;
using WaveEngine.Framework;
using WaveAssetViewer.Viewport.Scenes;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;

namespace WaveAssetViewer.Viewport.Components
{
    public class SoundSceneBehavior : SceneBehavior
    {
        private SoundScene soundScene;
        public SoundInstance SoundInstance;

        protected override void ResolveDependencies()
        {
            // The as cast leaves soundScene null when the owning scene is not a SoundScene.
            this.soundScene = this.Scene as SoundScene;
        }

        protected override void Update(TimeSpan gameTime)
        {
            if (this.SoundInstance != null && this.SoundInstance.State == SoundState.Stopped)
            {
                this.soundScene.OnStopped();
                this.SoundInstance = null;
            }
        }
    }
}
