/*
 * A message of playback settings: a Minimum to Maximum range, a loop flag and a frame rate, none
 * of them validated here.
 */
using WaveEditor.Core.Services.Interfaces;

namespace WaveAssetViewer.Viewport.Commands
{
    public class PlayCommand : IMessage
    {
        public PlayCommand()
        {

        }

        public float Minimum { get; set; }

        public float Maximum { get; set; }

        public bool Loop { get; set; }

        public int FramesPerSecond { get; set; }
    }
}
