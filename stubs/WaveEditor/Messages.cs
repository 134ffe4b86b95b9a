// Working replacement for the editor's message types.
using System.Collections.Generic;
using WaveEditor.Core.Services.Interfaces;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Models.Assets;

namespace WaveEditor.Core.Messages.AssetViewer
{
    public class SpriteSelectedMessage : IMessage
    {
        /// <summary>
        /// True when the selection was made in the viewport.
        /// </summary>
        public bool FromViewport { get; set; }

        public List<string> SelectedSprites { get; set; }
    }

    public class AnimationMessage : IMessage
    {
        public AnimationModel Animation { get; set; }
    }

    public class Animation2DMessage : IMessage
    {
        public SpriteSheetAnimation Animation { get; set; }
    }
}

namespace WaveEditor.Core.Messages
{
    public enum TexturePackerMask
    {
        None,
        ImageChanged,
    }

    public class RefreshAssetViewerMessage : IMessage
    {
    }

    public class PropertyMaskMessage : IMessage
    {
        public PropertyMaskMessage(int mask)
        {
            this.Mask = mask;
        }

        public int Mask { get; private set; }
    }
}

namespace WaveEditor.Core.Shared.Messages.Global
{
    public class UserPromptMessage : IMessage
    {
        public UserPromptMessage(string title, string message, MessageType type)
        {
            this.Title = title;
            this.Message = message;
            this.Type = type;
        }

        public enum MessageType
        {
            OK,
            YesNo,
        }

        public string Title { get; private set; }

        public string Message { get; private set; }

        public MessageType Type { get; private set; }
    }
}

namespace WaveEditor.GTKUtils.Messages
{
    public class TextMessage : IMessage
    {
        public string Text { get; set; }
    }
}
