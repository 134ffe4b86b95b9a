/*
 * Same shape as the 2D message but over an Animation3D: Frame and IsPlaying are read from the
 * wrapped component at the moment each property is accessed.
 */
using WaveEditor.Core.Services.Interfaces;
using WaveAssetViewer.Viewport.Scenes;
using WaveEngine.Components.Animation;
using WaveEngine.Framework.Animation;

namespace WaveAssetViewer.Viewport.Commands
{
    public class AnimationCommand : IMessage
    {
        private Animation3D animation;

        public AnimationCommand(Animation3D animation)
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
                // True only while the state equals Running.
                return this.animation.State == AnimationState.Running;
            }
        }
    }
}
