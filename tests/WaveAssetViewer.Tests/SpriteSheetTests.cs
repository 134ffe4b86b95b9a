/*
 * Exercises the sprite sheet editor. It covers packing a folder of images into rows, rectangles
 * and viewport entities; sorting; deleting a sprite with the Delete key; dropping a sprite whose
 * file is missing; adding an image through the import button; importing a TexturePacker XML atlas;
 * and selecting sprites by clicks in the viewport and in the list. OpenSheet builds the usual
 * six-sprite sheet and opens it. The helpers read the project's current model, the list rows and
 * the scene's rectangle entities, and inject mouse, keyboard and GDK key events. Changes that
 * rebuild the scene are awaited by pumping until gui.Scene is a new object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Gtk;
using WaveAssetViewer.Viewport.Scenes;
using WaveEditor.Core;
using WaveEditor.Core.Messages.AssetViewer;
using WaveEngine.Common.Input;
using WaveEngine.Components.Animation;
using WaveEngine.Components.Graphics2D;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Models.Assets;
using WaveEngine.Framework.Services;
using Xunit;

namespace WaveAssetViewer.Tests
{
    public class SpriteSheetTests
    {
        private static readonly string[] Names = { "s0", "s1", "s2", "s3", "s4", "s5" };

        /// <summary>A sheet of six packed 16x8 sprites, s0..s5 in that order, with animation run = [3..5].</summary>
        internal static MainWindow OpenSheet(Gui gui, string animations = "\"run\": { \"First\": 3, \"End\": 5 }")
        {
            // Images go into a hero folder named after the description, one image per resource.
            foreach (var name in Names)
            {
                Gui.Image(Path.Combine(gui.Folder, "hero", name + ".png"), 16, 8);
            }

            // Each resource is keyed by its name with its position as Index, for instance "s1": {
            // "Name": "s1", "Index": 1 }. The animations text is pasted into the Animations object
            // as given.
            string resources = string.Join(", ", Names.Select((n, i) => $"\"{n}\": {{ \"Name\": \"{n}\", \"Index\": {i} }}"));
            return gui.Open(gui.Describe("hero", "SpriteSheetModel", "SpriteSheetProfileModel",
                ", \"Padding\": 2, \"Resources\": { " + resources + " }, \"Animations\": { " + animations + " }"));
        }

        /// <summary>
        /// This reads the sheet the project service holds now, so it reflects edits made after
        /// opening.
        /// </summary>
        private static SpriteSheetModel Sheet => (SpriteSheetModel)WaveEditorServices.ProjectService.Asset;

        private static List<string> Rows(MainWindow window)
        {
            var rows = new List<string>();
            // Column 2 of the list's model holds the sprite name. Returning false lets Foreach go
            // on to the next row, so names come out in list order.
            Gui.Find<TreeView>(window).Model.Foreach((model, path, iter) =>
            {
                rows.Add((string)model.GetValue(iter, 2));
                return false;
            });
            return rows;
        }

        /// <summary>
        /// Each sprite's rectangle in the sheet scene is an entity named rectangle_ followed by the
        /// sprite name.
        /// </summary>
        private static Entity Rectangle(string name) => Gui.SceneOf<SpriteSheetScene>().EntityManager.Find("rectangle_" + name);

        /// <summary>
        /// The renderer's visibility tells whether the current selection shows that sprite.
        /// </summary>
        private static bool Shown(string name) => Rectangle(name).FindComponent<SpriteRenderer>().IsVisible;

        [Fact]
        public void RefreshPacksTheFolderIntoRowsAndOneRectanglePerSprite()
        {
            using (var gui = new Gui())
            {
                var window = OpenSheet(gui);

                Assert.Equal(Names, Rows(window));
                Assert.Equal(Names, Sheet.Resources.Keys);
                var rectangles = Sheet.Resources.Values.Select(r => r.Rectangle).ToList();
                Assert.All(rectangles, r => Assert.Equal((16, 8), (r.Width, r.Height)));
                // Six different top-left corners show that no two sprites were packed in the same
                // place.
                Assert.Equal(6, rectangles.Select(r => (r.X, r.Y)).Distinct().Count());
                Assert.All(Names, n => Assert.NotNull(Rectangle(n)));
            }
        }

        [Fact]
        public void SortDescendingReordersResourcesIndicesAndRows()
        {
            using (var gui = new Gui())
            {
                var window = OpenSheet(gui);
                var before = gui.Scene;
                // Animation 0, run, is chosen before sorting so that the end can check the choice
                // survives the rebuild.
                Gui.Find<ComboBox>(window).Active = 0;

                Gui.Find<Button>(window, "sortDesc").Click();
                Gui.Pump(() => gui.Scene != before);

                var descending = Names.Reverse().ToArray();
                Assert.Equal(descending, Sheet.Resources.Keys);
                // Indices are renumbered 0 to 5 in the new order rather than staying with their
                // sprites.
                Assert.Equal(Enumerable.Range(0, 6), Sheet.Resources.Values.Select(r => r.Index));
                Assert.Equal(descending, Rows(window));

                // The chosen animation "run" (3..5) still plays from its first frame.
                Gui.Find<Button>(Gui.Find<SpriteSheetBar>(window), "playButton").Click();
                var animation = Gui.SceneOf<SpriteAnimationScene>().EntityManager.AllEntities.Select(e => e.FindComponent<Animation2D>()).First(a => a != null);
                Assert.Equal(3, animation.Frame);
            }
        }

        [Fact]
        public void DeleteKeyRemovesTheSelectedSpriteFileAndShiftsTheAnimations()
        {
            using (var gui = new Gui())
            {
                var window = OpenSheet(gui);
                var before = gui.Scene;
                var list = Gui.Find<SpriteListWidget>(window);
                // Path 1 is the second row, s1.
                Gui.Find<TreeView>(list).Selection.SelectPath(new TreePath("1"));

                ReleaseKey(list, Gdk.Key.Delete);
                Gui.Pump(() => gui.Scene != before);

                Assert.False(File.Exists(Path.Combine(gui.Folder, "hero", "s1.png")));
                Assert.Equal(new[] { "s0", "s2", "s3", "s4", "s5" }, Rows(window));
                var run = Sheet.Animations["run"];
                // Removing index 1 moves each later index down by one, so run goes from 3..5 to
                // 2..4.
                Assert.Equal((2, 4), (run.First, run.End));
            }
        }

        [Fact]
        public void ASpriteRemovedOutsideTheViewerTakesNoOtherSpritesImageWithIt()
        {
            using (var gui = new Gui())
            {
                // Only s0.b.png is on disk. Its name starts with s0, the sprite whose image is
                // missing.
                string image = Gui.Image(Path.Combine(gui.Folder, "hero", "s0.b.png"), 16, 8);
                // Any dialog the missing image brings up is closed.
                using (Gui.Answer(dialog => ResponseType.Close))
                {
                    var window = gui.Open(gui.Describe("hero", "SpriteSheetModel", "SpriteSheetProfileModel",
                        ", \"Resources\": { \"s0\": { \"Name\": \"s0\", \"Index\": 0 }, \"s0.b\": { \"Name\": \"s0.b\", \"Index\": 1 } }"));
                    Assert.True(File.Exists(image));
                    // s0 is dropped from the sheet, while s0.b's image is left in place.
                    Assert.Equal(new[] { "s0.b" }, Rows(window));
                }
            }
        }

        [Fact]
        public void AddSpritesCopiesTheChosenFileInAndTheNewSpriteQuestionAddsIt()
        {
            using (var gui = new Gui())
            {
                var window = OpenSheet(gui);
                var before = gui.Scene;
                // The new image is 10x20, unlike the 16x8 sprites, and lies outside the hero
                // folder, so it has to be copied in.
                string added = Gui.Image(Path.Combine(gui.Folder, "s6.png"), 10, 20);
                // The file chooser is set to the new image. Any other dialog, such as the question
                // about adding new sprites, is answered Yes.
                using (Gui.Answer(dialog => dialog is FileChooserDialog chooser ? (chooser.SetFilename(added) ? ResponseType.Ok : ResponseType.Cancel) : ResponseType.Yes))
                {
                    Gui.Find<Button>(window, "importButton").Click();
                    Gui.Pump(() => gui.Scene != before);
                }

                GC.Collect();
                GC.WaitForPendingFinalizers();
                // s6 is appended after the six sprites, with a rectangle of its own 10x20 size.
                Assert.Equal(Names.Concat(new[] { "s6" }), Rows(window));
                Assert.Equal((10, 20), (Sheet.Resources["s6"].Rectangle.Width, Sheet.Resources["s6"].Rectangle.Height));
            }
        }

        [Fact]
        public void TexturePackerImportCutsTheListedSpritesAndAnInvalidFileChangesNothing()
        {
            using (var gui = new Gui())
            {
                Directory.CreateDirectory(Path.Combine(gui.Folder, "atlas"));
                var window = gui.Open(gui.Describe("atlas", "SpriteSheetModel", "SpriteSheetProfileModel"));
                var list = Gui.Find<SpriteListWidget>(window);
                // ImportTexturePacker is private, so it is called by reflection with the XML path.
                var import = typeof(SpriteListWidget).GetMethod("ImportTexturePacker", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

                string invalid = Path.Combine(gui.Folder, "invalid.xml");
                // A truncated XML document. The dialogs it raises are cancelled, and the sheet
                // must stay empty and non-static.
                File.WriteAllText(invalid, "<TextureAtlas imagePath=");
                using (Gui.Answer(dialog => ResponseType.Cancel))
                {
                    import.Invoke(list, new object[] { invalid });
                }

                Assert.Empty(Sheet.Resources);
                Assert.False(Sheet.Static);

                Gui.Image(Path.Combine(gui.Folder, "packed.png"), 64, 32);
                string xml = Path.Combine(gui.Folder, "packed.xml");
                // An atlas of two sprites in a 64x32 image. The .png endings are dropped from the
                // sprite names.
                File.WriteAllText(xml, "<TextureAtlas imagePath=\"packed.png\" width=\"64\" height=\"32\">"
                    + "<sprite n=\"a.png\" x=\"0\" y=\"0\" w=\"20\" h=\"10\"/><sprite n=\"b.png\" x=\"30\" y=\"5\" w=\"12\" h=\"24\"/></TextureAtlas>");
                import.Invoke(list, new object[] { xml });

                // A successful import marks the sheet static and gives it the atlas's size.
                Assert.True(Sheet.Static);
                Assert.Equal((64, 32), (Sheet.Width, Sheet.Height));
                Assert.Equal(new[] { "a", "b" }, Sheet.Resources.Keys);
                var b = Sheet.Resources["b"].Rectangle;
                Assert.Equal((30, 5, 12, 24), (b.X, b.Y, b.Width, b.Height));
                // b's 12x24 region is cut out into a file of its own in the atlas folder.
                using (var image = System.Drawing.Image.FromFile(Path.Combine(gui.Folder, "atlas", "b.png")))
                {
                    Assert.Equal((12, 24), (image.Width, image.Height));
                }
            }
        }

        [Fact]
        public void ClicksInTheViewportSelectSpritesAndTheListSelectionShowsTheirRectangles()
        {
            using (var gui = new Gui())
            {
                var window = OpenSheet(gui);
                var sent = new List<SpriteSelectedMessage>();
                // Each message is recorded with a copy of its sprite list, taken when it arrives.
                WaveEditorServices.MessengerService.Register<SpriteSelectedMessage>(sent, m => sent.Add(new SpriteSelectedMessage { FromViewport = m.FromViewport, SelectedSprites = m.SelectedSprites.ToList() }));
                try
                {
                    // A plain click on s2 selects it alone, and a Control click on s4 adds it.
                    Click(gui, "s2", ButtonState.Release);
                    Click(gui, "s4", ButtonState.Pressed);

                    Assert.All(sent, m => Assert.True(m.FromViewport));
                    Assert.Equal(new[] { "s2" }, sent[0].SelectedSprites);
                    Assert.Equal(new[] { "s2", "s4" }, sent[1].SelectedSprites);
                    var selection = Gui.Find<TreeView>(window).Selection;
                    // The list follows the viewport asynchronously, so the loop waits for two
                    // selected rows; row 4 is s4.
                    Gui.Pump(() => selection.CountSelectedRows() == 2);
                    Assert.True(selection.PathIsSelected(new TreePath("4")));

                    // Selecting row 0 in the list sends a message that is not from the viewport.
                    // Only the rectangle of the selected sprite is then shown.
                    selection.UnselectAll();
                    selection.SelectPath(new TreePath("0"));
                    Assert.False(sent.Last().FromViewport);
                    Assert.True(Shown("s0"));
                    Assert.False(Shown("s2"));

                    // A Control click adds to the selection made in the list.
                    Click(gui, "s3", ButtonState.Pressed);
                    Assert.Equal(new[] { "s0", "s3" }, sent.Last().SelectedSprites);
                }
                finally
                {
                    WaveEditorServices.MessengerService.Unregister<SpriteSelectedMessage>(sent);
                }
            }
        }

        /// <summary>A left click at the centre of the sprite's rectangle, mapped to the screen, and a game update.</summary>
        private static void Click(Gui gui, string sprite, ButtonState control)
        {
            var screen = gui.Scene.VirtualScreenManager;
            float width = WaveServices.Platform.ScreenWidth, height = WaveServices.Platform.ScreenHeight;
            // The virtual screen is scaled to fit and centred, with the leftover space split
            // evenly. For an 800x600 screen and a 400x400 virtual one, the scale is 1.5 and x
            // starts 100 pixels in, so a rectangle at X 20 that is 16 wide has its centre at 100 +
            // 28 x 1.5 = 142.
            float scale = Math.Min(width / screen.VirtualWidth, height / screen.VirtualHeight);
            var rectangle = Sheet.Resources[sprite].Rectangle;
            int x = (int)(((width - (screen.VirtualWidth * scale)) / 2) + ((rectangle.X + (rectangle.Width / 2f)) * scale));
            int y = (int)(((height - (screen.VirtualHeight * scale)) / 2) + ((rectangle.Y + (rectangle.Height / 2f)) * scale));
            // Control is held or released for the whole click, which decides whether the click
            // adds to the selection.
            WaveServices.Input.KeyboardState = new KeyboardState { LeftControl = control };
            // A press and then a release, each read by one 16 ms game update.
            foreach (var button in new[] { ButtonState.Pressed, ButtonState.Release })
            {
                WaveServices.Input.MouseState = new MouseState { IsConnected = true, X = x, Y = y, LeftButton = button };
                gui.Window.Viewport.Game.UpdateFrame(TimeSpan.FromMilliseconds(16));
            }
        }

        /// <summary>
        /// The event is created by GDK 2's X11 library, so this helper runs only where that library
        /// can be loaded.
        /// </summary>
        [DllImport("libgdk-x11-2.0.so.0")]
        private static extern IntPtr gdk_event_new(int type);

        private static void ReleaseKey(Widget widget, Gdk.Key key)
        {
            IntPtr raw = gdk_event_new((int)Gdk.EventType.KeyRelease);
            Marshal.WriteInt32(raw, 28, (int)key); // GdkEventKey.keyval
            // ProcessEvent hands the synthetic key release to the widget's handlers as if it came
            // from GDK.
            widget.ProcessEvent(new Gdk.EventKey(raw));
        }
    }
}
