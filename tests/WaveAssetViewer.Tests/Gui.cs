/*
 * Runs the viewer's MainWindow inside the GTK loop of the test thread. Each Gui gets its own
 * temporary folder, where tests write JSON asset descriptions and images. Open builds the window
 * on one description and pumps GTK iterations until the engine's game and an asset scene exist.
 * Pump and PumpFor advance the loop by polling, Find walks the widget tree, and Answer responds to
 * dialogs from a GLib timer. Dispose pauses any playing bar and drains the loop before destroying
 * the window. Parallel test runs are switched off for the assembly, since GTK and the WaveServices
 * state used here are process-wide.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Gtk;
using Action = System.Action;
using WaveAssetViewer.Viewport.Scenes;
using WaveEngine.Framework.Services;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WaveAssetViewer.Tests
{
    /// <summary>
    /// Runs the viewer's window under the GTK loop of the test thread, on asset descriptions
    /// written to a fresh temporary folder.
    /// </summary>
    public sealed class Gui : IDisposable
    {
        static Gui()
        {
            // GTK is initialised once per process, before any Gui instance creates widgets.
            Application.Init();
        }

        public Gui()
        {
            // A new GUID for each instance keeps one test's files apart from another's.
            this.Folder = Path.Combine(Path.GetTempPath(), "WaveAssetViewer.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(this.Folder);
        }

        public string Folder { get; }

        public MainWindow Window { get; private set; }

        public AAssetScene Scene => SceneOf<AAssetScene>();

        /// <summary>
        /// This gives null until the current screen context holds a scene of that type, which is
        /// what Open polls for.
        /// </summary>
        public static T SceneOf<T>()
            where T : AAssetScene => WaveServices.ScreenContextManager.CurrentContext?.FindScene<T>();

        /// <summary>Writes an asset description of the given model class, with its profile.</summary>
        public string Describe(string name, string model, string profile = "ExportProfileModel", string members = "")
        {
            string path = Path.Combine(this.Folder, name + ".json");
            // The $type entries name model and profile classes in the WaveEngine assembly. members
            // is pasted just before the closing brace, so it must begin with a comma, as in ,
            // "ExportAnimations": false.
            File.WriteAllText(path, "{ \"$type\": \"WaveEngine.Framework.Models.Assets." + model + ", WaveEngine\", \"Profiles\": [ { \"$type\": \"WaveEngine.Framework.Models.Profiles."
                + profile + ", WaveEngine\" } ]" + members + " }");
            return path;
        }

        public static string Image(string path, int width, int height)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var bitmap = new System.Drawing.Bitmap(width, height))
            {
                // The data is PNG whatever extension the path has.
                bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Png);
            }

            return path;
        }

        /// <summary>Opens the window on a description and runs the loop until the game shows a scene.</summary>
        public MainWindow Open(string description)
        {
            this.Window = new MainWindow(new[] { description });
            // Both the game and a scene must exist, since tests read them as soon as Open returns.
            Pump(() => this.Window.Viewport.Game != null && this.Scene != null);
            return this.Window;
        }

        public static void Pump(Func<bool> done, int timeoutMilliseconds = 10000)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                // The time limit is checked before each iteration, so a condition that never holds
                // fails the test with "timed out" instead of hanging it.
                Assert.True(watch.ElapsedMilliseconds < timeoutMilliseconds, "timed out");
                Iterate();
            }
        }

        public static void PumpFor(int milliseconds)
        {
            var watch = Stopwatch.StartNew();
            // The limit is set 1 s past the wait, so the timeout assertion cannot fire during a
            // plain wait.
            Pump(() => watch.ElapsedMilliseconds >= milliseconds, milliseconds + 1000);
        }

        public static T Find<T>(Widget root, string name = null)
            where T : Widget
        {
            // The search is depth-first: the root is tested before its children, and the first
            // match in child order wins. A null name matches any widget of the type, and no match
            // gives null.
            if (root is T found && (name == null || root.Name == name))
            {
                return found;
            }

            var container = root as Container;
            return container?.Children.Select(c => Find<T>(c, name)).FirstOrDefault(c => c != null);
        }

        /// <summary>Answers every dialog that the block opens, as the function says.</summary>
        public static IDisposable Answer(Func<Dialog, ResponseType> response)
        {
            // While the block runs, every 100 ms each visible dialog gets the answer the function
            // gives. Returning true keeps the timer alive until the returned object removes it.
            uint id = GLib.Timeout.Add(100, () =>
            {
                foreach (var dialog in Gtk.Window.ListToplevels().OfType<Dialog>().Where(d => d.Visible))
                {
                    dialog.Respond(response(dialog));
                }

                return true;
            });
            return new Disposer(() => GLib.Source.Remove(id));
        }

        public void Dispose()
        {
            if (this.Window != null)
            {
                // A playing bar's timer stops, and what the window's timers queued runs while its
                // widgets still exist.
                Find<ModelBar>(this.Window)?.Pause();
                Find<SpriteSheetBar>(this.Window)?.Pause();
                PumpFor(100);

                this.Window.Destroy();
            }
        }

        private static void Iterate()
        {
            // When no event is waiting, a short sleep keeps polling loops from spinning, and
            // RunIteration(false) then returns without blocking.
            if (!Application.EventsPending())
            {
                Thread.Sleep(2);
            }

            Application.RunIteration(false);
        }

        private sealed class Disposer : IDisposable
        {
            private readonly Action action;

            public Disposer(Action action)
            {
                this.action = action;
            }

            public void Dispose() => this.action();
        }
    }
}
