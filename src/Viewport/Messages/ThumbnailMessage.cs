/*
 * A message carrying thumbnail bytes and a size, both set by the sender; nothing here ties Size to
 * the length of Data.
 */
using WaveEditor.Core.Services.Interfaces;

namespace WaveAssetViewer.Viewport.Messages
{
    public class ThumbnailMessage : IMessage
    {
        public ThumbnailMessage()
        {
        }

        public byte[] Data
        {
            get;
            set;
        }

        public int Size
        {
            get;
            set;
        }
    }
}
