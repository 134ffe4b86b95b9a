using WaveEditor.Exporter.Utils;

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
