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
