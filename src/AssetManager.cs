using WaveEditor.Exporter.Utils;

namespace WaveAssetViewer
{
    /// <summary>
    /// Export profile data.
    /// </summary>
    public struct ProfileInfo
    {
        /// <summary>
        /// The profile CheckButton
        /// </summary>
        public Gtk.CheckButton Checkbox;
        /// <summary>
        /// The profile property panel.
        /// </summary>
        public WaveEditor.GTKUtils.Widgets.PropertyPanel PropertyPanel;
        /// <summary>
        /// The profile Model.
        /// </summary>
        public WaveEngine.Framework.Models.Profiles.ExportProfileModel ExportProfileModel;
    }
}
namespace WaveAssetViewer.Viewport.Manager
{
    using Gdk;
    using Gtk;
    using System.Threading.Tasks;

    /// <summary>
    /// The interface for asset viewport calls.
    /// </summary>
    public interface IAssetViewport
    {
        /// <summary>
        /// Shows the asset.
        /// </summary>
        /// <param name="exportResult">The export result.</param>
        void ShowAsset(ExportResult exportResult);

        /// <summary>
        /// Clears this instance.
        /// </summary>
        void Clear();

        /// <summary>
        /// Gets the asset's thumbnail.
        /// </summary>
        /// <returns>The thumbnail data</returns>
        Task<byte[]> GetThumbnail();
    }
}
