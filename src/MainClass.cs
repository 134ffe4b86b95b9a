namespace WaveAssetViewer
{
    public class MainClass
    {
        public MainClass()
        {
        }

        /// <summary>
        /// The entry point of the program, where the program control starts and ends.
        /// </summary>
        /// <param name="args">The command-line arguments.</param>
        public static void Main(string[] args)
        {
            // GTK must be initialised before any widget, including the main window, is created.
            Gtk.Application.Init();
            MainWindow win = new MainWindow(args);
            win.Show();
            // Blocks on the GTK main loop until the application quits.
            Gtk.Application.Run();
        }
    }
}
