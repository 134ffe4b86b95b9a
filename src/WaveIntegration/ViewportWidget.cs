using System;
using Gdk;
using WaveAssetViewer.Viewport;
using WaveEditor.Core;
using WaveEditor.Exporter;
using WaveEditor.Exporter.Utils;
using WaveEditor.GTKUtils.Messages;
using WaveEngine.Common.Input;
using WaveEngine.Framework.Services;

namespace WaveAssetViewer.WaveIntegration
{
    /// <summary>
    /// The viewport: shows the loaded asset in the game, and forwards the mouse and the Control
    /// keys into the engine's input.
    /// </summary>
    public class ViewportWidget : OpenTKWidget
    {
        private bool isShutDown;

        static ViewportWidget()
        {
            // OpenTK's SDL2 backend cannot use a GTK window: the platform's own backend is asked for.
            OpenTK.Toolkit.Init(new OpenTK.ToolkitOptions() { Backend = OpenTK.PlatformBackend.PreferNative });
        }

        public ViewportWidget()
        {
            this.CanFocus = true;
            this.Events |= EventMask.ButtonPressMask | EventMask.ButtonReleaseMask | EventMask.PointerMotionMask
                | EventMask.KeyPressMask | EventMask.KeyReleaseMask;
            WaveEditorServices.ProjectService.OnProjectLoaded += this.OnProjectLoaded;
        }

        /// <summary>
        /// Raised after an asset has been shown.
        /// </summary>
        public event EventHandler<ExportResult> AssetShown;

        /// <summary>
        /// Null until the graphics context and the game exist.
        /// </summary>
        public Game Game
        {
            get
            {
                return this.gameApp != null ? this.gameApp.Game : null;
            }
        }

        /// <summary>
        /// Exports the loaded asset and shows it, once the game exists.
        /// </summary>
        public void ShowLoadedAsset()
        {
            var project = WaveEditorServices.ProjectService;
            if (this.Game == null || project.Asset == null)
            {
                return;
            }

            var result = AssetExporter.Export(project.Asset, project.AssetPath);
            this.Game.ShowAsset(result);
            if (!result.Success)
            {
                // The game keeps its screen on a failed export; the status line says why.
                WaveEditorServices.MessengerService.Send(new TextMessage() { Text = result.Error });
            }
            else if (this.AssetShown != null)
            {
                this.AssetShown(this, result);
            }
        }

        protected override void OnProjectLoaded(object sender, EventArgs e)
        {
            this.ShowLoadedAsset();
        }

        protected override void OnInitialized(object sender, Game e)
        {
            // Subscribers of Initialized prepare their tools before the asset is shown.
            base.OnInitialized(sender, e);
            this.ShowLoadedAsset();
        }

        public override void Dispose(bool disposing)
        {
            if (disposing && !this.isShutDown)
            {
                this.isShutDown = true;
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// The graphics context is released while its window still exists.
        /// </summary>
        protected override void OnUnrealized()
        {
            this.Dispose(true);
            base.OnUnrealized();
        }

        protected override bool OnButtonPressEvent(EventButton evnt)
        {
            this.GrabFocus();
            this.SetControl((evnt.State & ModifierType.ControlMask) != 0 ? ButtonState.Pressed : ButtonState.Release);
            this.SetMouse(evnt.X, evnt.Y, evnt.Button == 1 ? ButtonState.Pressed : WaveServices.Input.MouseState.LeftButton);
            return base.OnButtonPressEvent(evnt);
        }

        protected override bool OnButtonReleaseEvent(EventButton evnt)
        {
            this.SetMouse(evnt.X, evnt.Y, evnt.Button == 1 ? ButtonState.Release : WaveServices.Input.MouseState.LeftButton);
            return base.OnButtonReleaseEvent(evnt);
        }

        protected override bool OnMotionNotifyEvent(EventMotion evnt)
        {
            this.SetMouse(evnt.X, evnt.Y, (evnt.State & ModifierType.Button1Mask) != 0 ? ButtonState.Pressed : ButtonState.Release);
            return base.OnMotionNotifyEvent(evnt);
        }

        protected override bool OnKeyPressEvent(EventKey evnt)
        {
            this.SetControlKey(evnt.Key, ButtonState.Pressed);
            return base.OnKeyPressEvent(evnt);
        }

        protected override bool OnKeyReleaseEvent(EventKey evnt)
        {
            this.SetControlKey(evnt.Key, ButtonState.Release);
            return base.OnKeyReleaseEvent(evnt);
        }

        private void SetMouse(double x, double y, ButtonState leftButton)
        {
            var mouse = WaveServices.Input.MouseState;
            mouse.IsConnected = true;
            mouse.X = (int)(x * this.scaleFactor);
            mouse.Y = (int)(y * this.scaleFactor);
            mouse.LeftButton = leftButton;
            WaveServices.Input.MouseState = mouse;
        }

        private void SetControl(ButtonState state)
        {
            var keyboard = WaveServices.Input.KeyboardState;
            keyboard.LeftControl = state;
            keyboard.RightControl = state;
            WaveServices.Input.KeyboardState = keyboard;
        }

        private void SetControlKey(Key key, ButtonState state)
        {
            var keyboard = WaveServices.Input.KeyboardState;
            if (key == Key.Control_L)
            {
                keyboard.LeftControl = state;
            }
            else if (key == Key.Control_R)
            {
                keyboard.RightControl = state;
            }

            WaveServices.Input.KeyboardState = keyboard;
        }
    }
}
