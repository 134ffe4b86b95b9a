/*
 * A message carrying a frame number that the sender sets freely, with no range check.
 */
using WaveEditor.Core.Services.Interfaces;

namespace WaveAssetViewer.Viewport.Commands
{
    public class FrameCommand : IMessage
    {
        public FrameCommand()
        {
        }

        public int Frame
        {
            get;
            set;
        }
    }
}
