using System;
using System.Linq;
using System.Threading;
using Gtk;
using WaveAssetViewer.GTK.Widgets;
using WaveAssetViewer.Viewport;
using WaveAssetViewer.Viewport.Messages;
using WaveAssetViewer.WaveIntegration;
using WaveEditor.Core;
using WaveEditor.Core.Messages;
using WaveEditor.Core.Messages.AssetViewer;
using WaveEditor.Core.Services.Interfaces;
using WaveEditor.Core.Shared.Messages.Global;
using WaveEditor.Exporter.Utils;
using WaveEditor.GTKUtils.Messages;
using WaveEngine.Framework.Models.Assets;

namespace WaveAssetViewer
{
    /// <summary>
    /// The viewer's window: the viewport with the tool for the asset's type, and a status line.
    /// </summary>
    public class MainWindow : Gtk.Window
    {
        private ViewportWidget viewport;
        private Label statusLabel;
        private AssetModel asset;
        private string assetPath;
        private SoundBar soundBar;
        private ModelBar modelBar;
        private SpriteSheetBar spriteSheetBar;
        private SpriteListWidget spriteList;
        private CubeMapWidget cubeMapWidget;
        private ComboBox clipChooser;
        private Func<int, IMessage> clipMessage;

        /// <summary>
        /// Opens the asset description given as the first argument.
        /// </summary>
        public MainWindow(string[] args)
            : base(WindowType.Toplevel)
        {
            // The widgets' awaits go on where GTK may be used: on its main loop.
            SynchronizationContext.SetSynchronizationContext(new GtkSynchronizationContext());
            this.Title = "Asset Viewer";
            this.SetDefaultSize(1024, 700);
            this.statusLabel = new Label() { Xalign = 0 };
            this.viewport = new ViewportWidget();
            this.viewport.Initialized += this.OnViewportInitialized;
            this.viewport.AssetShown += this.OnAssetShown;

            WaveEditorServices.MessengerService.Register<TextMessage>(this, m => Application.Invoke((s, e) => this.statusLabel.Text = m.Text));
            WaveEditorServices.MessengerService.Register<UserPromptMessage>(this, this.OnUserPrompt);
            WaveEditorServices.MessengerService.Register<RefreshAssetViewerMessage>(this, m => this.RefreshSpriteSheet());

            this.LoadAsset(args);
            this.BuildLayout();
            this.ShowAll();
            this.RefreshSpriteSheet();
        }

        public ViewportWidget Viewport
        {
            get
            {
                return this.viewport;
            }
        }

        public string StatusText
        {
            get
            {
                return this.statusLabel.Text;
            }
        }

        private void LoadAsset(string[] args)
        {
            if (args.Length == 0)
            {
                this.statusLabel.Text = "No asset description given: WaveAssetViewer.exe <asset>.json";
                return;
            }

            try
            {
                WaveEditorServices.ProjectService.Load(System.IO.Path.GetFullPath(args[0]));
                this.asset = WaveEditorServices.ProjectService.Asset;
                this.assetPath = WaveEditorServices.ProjectService.AssetPath;
                this.Title = System.IO.Path.GetFileName(this.assetPath) + " - Asset Viewer";
                this.statusLabel.Text = this.assetPath;
            }
            catch (Exception e)
            {
                this.statusLabel.Text = string.Format("Cannot open '{0}': {1}", args[0], e.Message);
            }
        }

        /// <summary>
        /// The viewport expands, the type's bar and clip chooser go under it, its panel beside it.
        /// </summary>
        private void BuildLayout()
        {
            var viewportBox = new VBox(false, 2);
            viewportBox.PackStart(this.viewport, true, true, 0);
            var content = new HBox(false, 6);
            content.PackStart(viewportBox, true, true, 0);

            Bin bar = null;
            Bin panel = null;
            if (this.asset is SoundModel sound)
            {
                bar = this.soundBar = new SoundBar() { Asset = sound };
            }
            else if (this.asset is ModelAssetModel model)
            {
                // ModelBar hides itself; it is shown only for a model with animations.
                bar = this.modelBar = new ModelBar() { Asset = model, NoShowAll = !model.ExportAnimations };
                this.CreateClipChooser(model.Animations.Select(a => a.Name).ToArray(), i => new AnimationMessage() { Animation = model.Animations[i] });
            }
            else if (this.asset is SpriteSheetModel sheet)
            {
                bar = this.spriteSheetBar = new SpriteSheetBar() { Asset = sheet };
                panel = this.spriteList = new SpriteListWidget();
                panel.SetSizeRequest(280, -1);
                var names = sheet.Animations.Keys.ToArray();
                this.CreateClipChooser(names, i => sheet.Animations.TryGetValue(names[i], out var animation) ? new Animation2DMessage() { Animation = animation } : null);
            }
            else if (this.asset is CubeMapModel cubeMap)
            {
                panel = this.cubeMapWidget = new CubeMapWidget() { Asset = cubeMap };
                this.cubeMapWidget.AssetPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(this.assetPath), System.IO.Path.GetFileNameWithoutExtension(this.assetPath));
                this.cubeMapWidget.PropertyChanged += (s, e) => this.viewport.ShowLoadedAsset();
            }

            if (bar != null)
            {
                viewportBox.PackStart(bar, false, false, 0);
            }

            if (this.clipChooser != null)
            {
                viewportBox.PackStart(this.clipChooser, false, false, 0);
            }

            if (panel != null)
            {
                content.PackStart(panel, false, true, 0);
            }

            var layout = new VBox(false, 4);
            layout.PackStart(content, true, true, 0);
            layout.PackStart(this.statusLabel, false, false, 2);
            this.Add(layout);
        }

        /// <summary>
        /// A chooser of the asset's clips that sends the chosen one; none where there are no clips.
        /// </summary>
        private void CreateClipChooser(string[] names, Func<int, IMessage> message)
        {
            if (names.Length > 0)
            {
                this.clipChooser = new ComboBox(names);
                this.clipMessage = message;
                this.clipChooser.Changed += (s, e) => this.SendChosenClip();
            }
        }

        /// <summary>
        /// Sends the chosen clip as the asset holds it now (a sprite sheet's edits may have moved or
        /// removed it).
        /// </summary>
        private void SendChosenClip()
        {
            var chosen = this.clipChooser != null && this.clipChooser.Active >= 0 ? this.clipMessage(this.clipChooser.Active) : null;
            if (chosen != null)
            {
                WaveEditorServices.MessengerService.Send(chosen);
            }
        }

        /// <summary>
        /// The bars are initialised with the game before the viewport shows the asset.
        /// </summary>
        private void OnViewportInitialized(object sender, GameApp gameApp)
        {
            var game = gameApp.Game;
            if (this.soundBar != null)
            {
                this.soundBar.Init(game);
            }
            else if (this.modelBar != null)
            {
                this.modelBar.Init(game);
            }
            else if (this.spriteSheetBar != null)
            {
                this.spriteSheetBar.Init(game);
            }
            else if (this.cubeMapWidget != null)
            {
                this.cubeMapWidget.Init(game);
            }
        }

        /// <summary>
        /// Sends the shown asset's thumbnail, for the scenes that make one.
        /// </summary>
        private async void OnAssetShown(object sender, ExportResult result)
        {
            var data = await this.viewport.Game.GetThumbnail();
            if (data != null)
            {
                WaveEditorServices.MessengerService.Send(new ThumbnailMessage() { Data = data, Size = data.Length });
            }
        }

        /// <summary>
        /// Packs the sprite sheet again from its folder, keeping the model in memory, and shows it.
        /// </summary>
        private async void RefreshSpriteSheet()
        {
            if (this.spriteList != null)
            {
                try
                {
                    await this.spriteList.RefreshAsync((SpriteSheetModel)this.asset, this.assetPath);
                }
                catch (Exception e)
                {
                    // The sprite folder can't be read: the status line says why.
                    this.statusLabel.Text = e.Message;
                    return;
                }

                this.viewport.ShowLoadedAsset();

                // The chosen animation is sent again as the sheet holds it now; an edit may have
                // moved its range.
                this.SendChosenClip();
            }
        }

        private void OnUserPrompt(UserPromptMessage message)
        {
            Application.Invoke((s, e) =>
            {
                var dialog = new MessageDialog(this, DialogFlags.Modal, MessageType.Info, ButtonsType.Ok, message.Message) { Title = message.Title };
                dialog.Run();
                dialog.Destroy();
            });
        }

        protected override bool OnDeleteEvent(Gdk.Event evnt)
        {
            Application.Quit();
            return base.OnDeleteEvent(evnt);
        }

        protected override void OnDestroyed()
        {
            WaveEditorServices.MessengerService.Unregister<TextMessage>(this);
            WaveEditorServices.MessengerService.Unregister<UserPromptMessage>(this);
            WaveEditorServices.MessengerService.Unregister<RefreshAssetViewerMessage>(this);
            base.OnDestroyed();
        }

        /// <summary>
        /// Posts continuations to the GTK main loop.
        /// </summary>
        private sealed class GtkSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                Application.Invoke((s, e) => d(state));
            }
        }
    }
}
