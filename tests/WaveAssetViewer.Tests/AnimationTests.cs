/*
 * Drives the viewer's window through its animation bars. A model with two clips is played, paused,
 * sought and turned by a mouse drag, and a static model must get no model bar. A sprite sheet's
 * animations are played at their own rates, with the time shown with its fraction of a second, and
 * a sheet without sprites must ignore Play. Each test builds its assets in a fresh Gui folder and
 * works the bars' widgets, found by type and name. It moves the game on by calling UpdateFrame
 * directly, so frame counts are exact.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Gtk;
using WaveAssetViewer.Viewport.Scenes;
using WaveEditor.Core;
using WaveEditor.GTKUtils.Messages;
using WaveEngine.Common.Input;
using WaveEngine.Components.Animation;
using WaveEngine.Framework.Animation;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Services;
using Xunit;

namespace WaveAssetViewer.Tests
{
    public class AnimationTests
    {
        [Fact]
        public void ModelBarPlaysTheChosenClipPausesSeeksAndADragTurnsTheModel()
        {
            using (var gui = new Gui())
            {
                // The model file sits next to its description and shares its name; three vertices
                // give it a non-empty extent.
                File.WriteAllText(Path.Combine(gui.Folder, "robot.obj"), "v 0 0 0\nv 2 2 2\nv 1 0 2\n");
                // The members text begins with a comma because Describe pastes it after the
                // Profiles array. Here it describes a 60-frame, 30 fps model with two clips: idle
                // over frames 0 to 20 and run over 10 to 40.
                var window = gui.Open(gui.Describe("robot", "ModelAssetModel", "ModelProfileModel",
                    ", \"ExportAnimations\": true, \"NumFrames\": 60, \"FramesPerSecond\": 30, \"Animations\": [ { \"Name\": \"idle\", \"StartFrame\": 0, \"EndFrame\": 20 }, { \"Name\": \"run\", \"StartFrame\": 10, \"EndFrame\": 40 } ]"));
                var bar = Gui.Find<ModelBar>(window);
                var model = gui.Scene.EntityManager.Find("model");
                var animation = model.FindComponent<Animation3D>();

                // Entry 1 of the clip list is chosen before Play. The frame it starts on is only
                // bounded, from 10 to 20, not fixed.
                Gui.Find<ComboBox>(window).Active = 1;
                Gui.Find<Button>(bar, "playButton").Click();
                Assert.Equal(AnimationState.Running, animation.State);
                int frame = animation.Frame;
                Assert.InRange(frame, 10, 20);
                // At 30 frames per second a quarter second is 7.5 frames, so the clip must have
                // moved on by exactly 7 whole frames from where it started.
                window.Viewport.Game.UpdateFrame(TimeSpan.FromSeconds(0.25));
                Assert.Equal(frame + 7, animation.Frame);
                // The status line is set asynchronously, so the loop runs until it reads as a
                // frame number followed by a time in parentheses.
                Gui.Pump(() => Regex.IsMatch(window.StatusText, @"^\d+ \(\d+:\d\d\)$"));

                Gui.Find<Button>(bar, "pauseButton").Click();
                Assert.Equal(AnimationState.Stopped, animation.State);
                // The slider counts from the chosen clip's start, so 5 on a clip beginning at
                // frame 10 lands on frame 15.
                Gui.Find<HScale>(bar).Value = 5;
                Assert.Equal(15, animation.Frame);
                Gui.Find<Button>(bar, "playButton").Click();
                // Play after a seek resumes at the sought frame rather than at the clip's start.
                Assert.Equal((AnimationState.Running, 15), (animation.State, animation.Frame));

                // The drag turns the model's parent entity, not the model entity itself.
                var turned = model.Parent.FindComponent<Transform3D>();
                Drag(window, 100, 60);
                // The rotation is read only after a first drag, so only the second drag is
                // measured. Its 40 pixels to the left must lower Y by 0.2, that is 0.005 per
                // pixel, checked to four decimal places.
                float before = turned.LocalRotation.Y;
                Drag(window, 60, 20);
                Assert.Equal(before - 0.2f, turned.LocalRotation.Y, 4);
            }
        }

        [Fact]
        public void AStaticModelHasNoModelBar()
        {
            using (var gui = new Gui())
            {
                // Two vertices and ExportAnimations set to false give a model with nothing to
                // play. It still opens in a ModelScene, but its bar stays hidden.
                File.WriteAllText(Path.Combine(gui.Folder, "rock.obj"), "v 0 0 0\nv 1 1 1\n");
                var window = gui.Open(gui.Describe("rock", "ModelAssetModel", "ModelProfileModel", ", \"ExportAnimations\": false"));

                Assert.IsType<ModelScene>(gui.Scene);
                Assert.False(Gui.Find<ModelBar>(window).Visible);
            }
        }

        [Fact]
        public void SpriteSheetBarPlaysTheChosenAnimationAtItsRateAndShowsTheTimeWithItsFraction()
        {
            using (var gui = new Gui())
            {
                // walk runs three frames at 8 per second. long gives no rate, so it must take 30,
                // as checked below.
                var window = SpriteSheetTests.OpenSheet(gui, "\"walk\": { \"First\": 0, \"End\": 3, \"FramesPerSecond\": 8 }, \"long\": { \"First\": 0, \"End\": 50 }");
                var bar = Gui.Find<SpriteSheetBar>(window);
                var scene = Gui.SceneOf<SpriteAnimationScene>();
                var animation = scene.EntityManager.AllEntities.Select(e => e.FindComponent<Animation2D>()).First(a => a != null);
                // The animation scene stays hidden until Play is pressed.
                Assert.False(scene.IsVisible);

                Gui.Find<ComboBox>(window).Active = 0;
                Gui.Find<Button>(bar, "playButton").Click();
                Assert.True(scene.IsVisible);
                Assert.Equal(AnimationState.Running, animation.State);
                Assert.Equal(8, animation.FramesPerSecond);

                Gui.Find<ComboBox>(window).Active = 1;
                Assert.Equal(30, animation.FramesPerSecond);
                Gui.Find<Button>(bar, "pauseButton").Click();
                // At long's 30 frames per second, frame 45 is 1.5 seconds, which the status line
                // shows as 1:50.
                Gui.Find<HScale>(bar).Value = 45;
                Assert.Equal(45, animation.Frame);
                Gui.Pump(() => window.StatusText == "45 (1:50)");
                Gui.Find<Button>(bar, "playButton").Click();
                Assert.Equal((AnimationState.Running, 45), (animation.State, animation.Frame));

                // The sheet shown anew while it plays: Pause still stops the bar's ticks.
                var before = gui.Scene;
                // Sorting rebuilds the scene while the animation plays, and the loop waits for the
                // new scene before Pause is pressed.
                Gui.Find<Button>(window, "sortDesc").Click();
                Gui.Pump(() => gui.Scene != before);
                Gui.Find<Button>(bar, "pauseButton").Click();
                // The first 100 ms let messages already queued go by. Any TextMessage in the next
                // 300 ms counts as a tick, and the test demands none.
                Gui.PumpFor(100);
                int ticks = 0;
                WaveEditorServices.MessengerService.Register<TextMessage>(this, m => ticks++);
                Gui.PumpFor(300);
                WaveEditorServices.MessengerService.Unregister<TextMessage>(this);
                Assert.Equal(0, ticks);
            }
        }

        [Fact]
        public void ASheetWithAnimationsButNoSpritesIgnoresPlay()
        {
            using (var gui = new Gui())
            {
                // The hero folder exists but holds no images, so the sheet has an animation and no
                // sprites to show it with.
                Directory.CreateDirectory(Path.Combine(gui.Folder, "hero"));
                var window = gui.Open(gui.Describe("hero", "SpriteSheetModel", "SpriteSheetProfileModel", ", \"Animations\": { \"walk\": { \"First\": 0, \"End\": 3 } }"));

                Gui.Find<ComboBox>(window).Active = 0;
                Gui.Find<Button>(Gui.Find<SpriteSheetBar>(window), "playButton").Click();
                Assert.False(Gui.SceneOf<SpriteAnimationScene>().IsVisible);
            }
        }

        /// <summary>A left-button drag along x through the engine's input, one game update a step.</summary>
        private static void Drag(MainWindow window, int fromX, int toX)
        {
            // The button is pressed at the start, held while the pointer moves to the end, then
            // released there. Each state is read by one 16 ms game update.
            foreach (var (x, button) in new[] { (fromX, ButtonState.Pressed), (toX, ButtonState.Pressed), (toX, ButtonState.Release) })
            {
                WaveServices.Input.MouseState = new MouseState { IsConnected = true, X = x, Y = 50, LeftButton = button };
                window.Viewport.Game.UpdateFrame(TimeSpan.FromMilliseconds(16));
            }
        }
    }
}
