using System.IO;
using System.Linq;
using WaveAssetViewer.Viewport.Scenes;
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
                Gui.Image(Path.Combine(gui.Folder, "logo.png"), 64, 32);
                var window = gui.Open(gui.Describe("logo", "TextureModel"));

                var scene = Assert.IsType<TextureScene>(gui.Scene);
                Assert.Equal("logo.json - Asset Viewer", window.Title);
                Assert.Equal(64, scene.VirtualScreenManager.VirtualWidth);
                Assert.Equal(32, scene.VirtualScreenManager.VirtualHeight);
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
    }
}
