/*
 * Tests the cube map widget and its preview. A face is found by its name whatever its image
 * extension. Replacing a face through the file chooser copies the chosen image into the asset
 * folder under the face's .png name and rebuilds the scene. A left drag in the viewport orbits the
 * camera at a fixed distance. Faces are written as small PNGs in a sky folder beside the
 * description, and Gui.Answer handles the dialogs while a button click runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gtk;
using WaveAssetViewer.Viewport.Messages;
using WaveAssetViewer.Viewport.Scenes;
using WaveEditor.Core;
using WaveEngine.Components.Graphics3D;
using WaveEngine.Framework.Graphics;
using WaveEngine.Common.Input;
using WaveEngine.Framework.Services;
using Xunit;

namespace WaveAssetViewer.Tests
{
    public class CubeMapTests
    {
        /// <summary>
        /// Face names in the order the tests write them. As the assertions show, posx backs the
        /// right button and posy the top one.
        /// </summary>
        private static readonly string[] Faces = { "posx", "negx", "posy", "negy", "posz", "negz" };

        [Fact]
        public void FacesShowReplacingOneCopiesItInAndTheViewportShowsTheMapAgain()
        {
            using (var gui = new Gui())
            {
                string folder = Path.Combine(gui.Folder, "sky");
                foreach (var face in Faces)
                {
                    Gui.Image(Path.Combine(folder, face + ".png"), 8, 8);
                }

                // posy is renamed to .bmp so the top face has to be found by its base name; the
                // file still holds PNG data.
                File.Move(Path.Combine(folder, "posy.png"), Path.Combine(folder, "posy.bmp"));
                var window = gui.Open(gui.Describe("sky", "CubeMapModel"));
                var widget = Gui.Find<CubeMapWidget>(window);
                var top = Gui.Find<Button>(widget, "topButton");
                // Tooltips are filled in asynchronously, so the loop waits until the right button
                // shows posx.png and the top button has any tooltip.
                Gui.Pump(() => Gui.Find<Button>(widget, "rightButton").TooltipText == Path.Combine(folder, "posx.png") && top.TooltipText != null);
                Assert.EndsWith("posy.bmp", top.TooltipText);

                var before = gui.Scene;
                bool changed = false;
                widget.PropertyChanged += (s, e) => changed = true;
                string replacement = Gui.Image(Path.Combine(gui.Folder, "Clouds.PNG"), 16, 16);
                // The answer points the chooser at the replacement and returns Ok only if GTK
                // accepted that filename, otherwise Cancel.
                using (Gui.Answer(dialog => ((FileChooser)dialog).SetFilename(replacement) ? ResponseType.Ok : ResponseType.Cancel))
                {
                    top.Click();
                }

                Assert.True(changed);
                // Only posy.png is left: the 16x16 Clouds.PNG took the face's place under a
                // lower-case .png name, and the old .bmp is gone.
                Assert.Equal(new[] { "posy.png" }, Directory.GetFiles(folder, "posy.*").Select(Path.GetFileName));
                Assert.IsType<CubeMapScene>(gui.Scene);
                Assert.NotSame(before, gui.Scene);

                // Choosing the face's own stored image keeps it.
                string right = Path.Combine(folder, "posx.png");
                using (Gui.Answer(dialog => ((FileChooser)dialog).SetFilename(right) ? ResponseType.Ok : ResponseType.Cancel))
                {
                    Gui.Find<Button>(widget, "rightButton").Click();
                }

                // Choosing the same path as source and target leaves exactly one posx file.
                Assert.Equal(new[] { right }, Directory.GetFiles(folder, "posx.*"));
            }
        }

        [Fact]
        public void ALeftDragOrbitsTheCameraAroundTheLookAtPointAtTheSameDistance()
        {
            using (var gui = new Gui())
            {
                foreach (var face in Faces)
                {
                    Gui.Image(Path.Combine(gui.Folder, "sky", face + ".png"), 8, 8);
                }

                var thumbnails = new List<ThumbnailMessage>();
                // The list itself is the recipient token, so Unregister removes only this handler
                // once a thumbnail has arrived.
                WaveEditorServices.MessengerService.Register<ThumbnailMessage>(thumbnails, thumbnails.Add);
                var window = gui.Open(gui.Describe("sky", "CubeMapModel"));
                Gui.Pump(() => thumbnails.Count > 0);
                WaveEditorServices.MessengerService.Unregister<ThumbnailMessage>(thumbnails);

                // The preview takes back what the thumbnail changed: sphere, skybox and camera.
                Assert.Equal(1, gui.Scene.EntityManager.Find("sphereEntity").FindComponent<Transform3D>().Scale.X);
                Assert.True(gui.Scene.RenderManager.ActiveCamera3D.Entity.FindComponent<Skybox>().IsVisible);
                var camera = gui.Scene.RenderManager.ActiveCamera3D.Transform;
                // Release and then press at x 100 give the starting position. Staying pressed at
                // 160 makes a 60-pixel drag to the right.
                var steps = new[] { (100, ButtonState.Release), (100, ButtonState.Pressed), (160, ButtonState.Pressed) };
                var positions = steps.Select(step =>
                {
                    WaveServices.Input.MouseState = new MouseState { IsConnected = true, X = step.Item1, Y = 80, LeftButton = step.Item2 };
                    window.Viewport.Game.UpdateFrame(TimeSpan.FromMilliseconds(16));
                    return camera.Position;
                }).ToList();

                // The camera is 2 units from the origin before and after the drag, yet its
                // position has moved by more than 0.1.
                Assert.Equal(2, positions[0].Length(), 4);
                Assert.Equal(2, positions[2].Length(), 4);
                Assert.True((positions[2] - positions[0]).Length() > 0.1f);
                // The input service is shared by all tests, so the mouse is reset to an empty
                // state before the next one.
                WaveServices.Input.MouseState = new MouseState();
            }
        }
    }
}
