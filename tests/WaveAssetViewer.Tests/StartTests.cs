/*
 * Tests how the asset viewer starts from an asset description. Each test creates a disposable Gui
 * fixture, puts source files and descriptions in its folder, opens a MainWindow on them, and
 * checks the resulting scene or the status line text. Failures to open are checked right after
 * construction, while export errors, the font atlas and thumbnails are awaited through Gui.Pump.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WaveAssetViewer.Viewport.Messages;
using WaveAssetViewer.Viewport.Scenes;
using WaveEditor.Core;
using WaveEngine.Common.Graphics;
using WaveEngine.Components.Graphics2D;
using Xunit;

namespace WaveAssetViewer.Tests
{
    public class StartTests
    {
        [Fact]
        public void OpensATextureDescriptionInTheViewportWithTheImageSizeAsVirtualScreen()
        {
            using (var gui = new Gui())
            {
                // A 64x32 source image has different width and height, so swapped virtual screen
                // axes would fail the checks below.
                Gui.Image(Path.Combine(gui.Folder, "logo.png"), 64, 32);
                var window = gui.Open(gui.Describe("logo", "TextureModel"));

                var scene = Assert.IsType<TextureScene>(gui.Scene);
                // The title carries the description's file name, logo.json, not the source image's
                // name.
                Assert.Equal("logo.json - Asset Viewer", window.Title);
                Assert.Equal(64, scene.VirtualScreenManager.VirtualWidth);
                Assert.Equal(32, scene.VirtualScreenManager.VirtualHeight);
                // First throws if no entity has a Sprite, so this line also asserts that the scene
                // shows one.
                var sprite = scene.EntityManager.AllEntities.Select(e => e.FindComponent<Sprite>()).First(s => s != null);
                Assert.Equal(64, sprite.Texture.Width);
                Assert.Equal(32, sprite.Texture.Height);
            }
        }

        [Fact]
        public void AMissingOrUnreadableDescriptionIsReportedInTheStatusLine()
        {
            using (var gui = new Gui())
            {
                // Three failure cases each use a fresh window that is destroyed before the next: a
                // path with no file, a file that is not JSON, and no arguments at all.
                var missing = new MainWindow(new[] { Path.Combine(gui.Folder, "missing.json") });
                Assert.StartsWith("Cannot open", missing.StatusText);
                missing.Destroy();

                File.WriteAllText(Path.Combine(gui.Folder, "broken.json"), "{ not json");
                var broken = new MainWindow(new[] { Path.Combine(gui.Folder, "broken.json") });
                Assert.StartsWith("Cannot open", broken.StatusText);
                broken.Destroy();

                var none = new MainWindow(new string[0]);
                Assert.StartsWith("No asset description", none.StatusText);
                none.Destroy();
            }
        }
    
        [Fact]
        public void AFailedExportIsReportedInTheStatusLineAndTheWindowStays()
        {
            using (var gui = new Gui())
            {
                File.WriteAllText(Path.Combine(gui.Folder, "corrupt.png"), "no image");
                // Each pair holds a description whose export should fail and a fragment the status
                // text must contain; the sprite sheet case expects the quoted source folder path.
                var failures = new[]
                {
                    (gui.Describe("missing", "TextureModel"), "No source file 'missing.*'"),
                    (gui.Describe("corrupt", "TextureModel"), "GDI+"),
                    (gui.Describe("sky", "CubeMapModel"), "Cube map folder"),
                    (gui.Describe("hero", "SpriteSheetModel", "SpriteSheetProfileModel"), "'" + Path.Combine(gui.Folder, "hero") + "'"),
                };
                foreach (var (description, error) in failures)
                {
                    var window = new MainWindow(new[] { description });
                    // The error check is the condition given to Gui.Pump rather than an immediate
                    // assertion, and the window must still be visible afterward.
                    Gui.Pump(() => window.StatusText.Contains(error));
                    Assert.True(window.Visible);
                    window.Destroy();
                }
            }
        }

        [Fact]
        public void AFontIsShownOnTheGlyphAtlasRenderedFromItsFile()
        {
            using (var gui = new Gui())
            {
                File.Copy("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf", Path.Combine(gui.Folder, "title.ttf"));
                gui.Open(gui.Describe("title", "FontModel"));

                var scene = Assert.IsType<FontScene>(gui.Scene);
                var texture = scene.EntityManager.AllEntities.Select(e => e.FindComponent<Sprite>()).First(s => s != null).Texture;
                // The atlas image at the scene's first export output is opened to compare its size
                // with the displayed texture.
                using (var atlas = System.Drawing.Image.FromFile(scene.ExportInfo.Outputs[0].Path))
                {
                    Assert.Equal((atlas.Width, atlas.Height), (texture.Width, texture.Height));
                    Assert.Equal(atlas.Height, scene.VirtualScreenManager.VirtualHeight);
                }
            }
        }

        [Fact]
        public void AShownSpriteSheetSendsItsThumbnailAndATextureSendsNone()
        {
            var thumbnails = new List<ThumbnailMessage>();
            // The list serves as the recipient token, and unregistering it in finally removes the
            // handler from the shared messenger even when an assertion fails.
            WaveEditorServices.MessengerService.Register<ThumbnailMessage>(thumbnails, thumbnails.Add);
            try
            {
                using (var gui = new Gui())
                {
                    SpriteSheetTests.OpenSheet(gui);
                    Gui.Pump(() => thumbnails.Count > 0);
                    // The first thumbnail's Data length and its Size field must both equal 40000.
                    Assert.Equal(40000, thumbnails[0].Data.Length);
                    Assert.Equal(40000, thumbnails[0].Size);
                    Assert.Equal(Color.Gray, gui.Scene.RenderManager.ActiveCamera2D.BackgroundColor);
                }

                // Clearing the list leaves only messages sent while the texture is shown.
                thumbnails.Clear();
                using (var gui = new Gui())
                {
                    Gui.Image(Path.Combine(gui.Folder, "logo.png"), 64, 32);
                    gui.Open(gui.Describe("logo", "TextureModel"));
                    // A fixed pump period gives any thumbnail time to appear before the test
                    // asserts that none was sent.
                    Gui.PumpFor(300);
                    Assert.Empty(thumbnails);
                }
            }
            finally
            {
                WaveEditorServices.MessengerService.Unregister<ThumbnailMessage>(thumbnails);
            }
        }
    }
}
