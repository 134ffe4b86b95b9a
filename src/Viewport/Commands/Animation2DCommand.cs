/*
 * A message that wraps a 2D animation component and reads its frame and running state from that
 * component each time a property is read, so the values track playback instead of being fixed at
 * construction.
 */
using WaveEditor.Core.Services.Interfaces;
using WaveAssetViewer.Viewport.Scenes;
using WaveEngine.Components.Animation;
using WaveEngine.Framework.Animation;

namespace WaveAssetViewer.Viewport.Commands
{
    public class Animation2DCommand : IMessage
    {
        private Animation2D animation;

        public Animation2DCommand(Animation2D animation)
        {
            this.animation = animation;
        }

        public int Frame
        {
            get
            {
                return this.animation.Frame;
            }
        }

        public bool IsPlaying
        {
            get
            {
                // Any state other than Running reports false.
                return this.animation.State == AnimationState.Running;
            }
        }
    }
}
