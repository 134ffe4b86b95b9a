// Working replacement for the editor's core library: the service locator and small shared helpers.
using System.IO;
using WaveEditor.Core.Services;

namespace WaveEditor.Core
{
    /// <summary>
    /// The editor's services, each created once.
    /// </summary>
    public static class WaveEditorServices
    {
        public static MessengerService MessengerService { get; } = new MessengerService();

        public static SerializationService SerializationService { get; } = new SerializationService();

        public static ProjectService ProjectService { get; } = new ProjectService();
    }
}

namespace WaveEditor.Core.Services.Interfaces
{
    /// <summary>
    /// Marks a type sent through the messenger.
    /// </summary>
    public interface IMessage
    {
    }
}

namespace WaveEditor.Core.Helpers
{
    public static class FileUtils
    {
        /// <summary>
        /// Path.Combine with forward slashes.
        /// </summary>
        public static string PathCombine(string a, string b)
        {
            return ToForwardSlash(Path.Combine(a, b));
        }

        /// <summary>
        /// Turns backslashes into forward slashes; null stays null.
        /// </summary>
        public static string ToForwardSlash(string path)
        {
            return path?.Replace('\\', '/');
        }
    }
}

namespace WaveEditor.Core.ViewModels
{
    public class PropertyVM
    {
    }
}
