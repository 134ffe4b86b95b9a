// Working replacement for the editor's GTK# utility library.
namespace WaveEditor.GTKUtils.Widgets
{
    public class PropertyPanel : Gtk.VBox
    {
    }
}

namespace WaveEditor.GTKUtils.Helpers
{
    public static class PixbufHelper
    {
        public static Gdk.Pixbuf GetPixbuf(string path)
        {
            return new Gdk.Pixbuf(path);
        }
    }
}
