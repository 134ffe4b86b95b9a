/*
 * Lets the user view and replace the six face images of a cube map, each kept as a file in the
 * AssetPath folder. Init enables the widget only when that folder exists and then loads a
 * thumbnail for each face found there. Clicking a face button opens a file chooser, copies the
 * chosen image into the folder under that face's base name, updates the button and raises
 * PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Gdk;
using Gtk;
using WaveEditor.Core.Helpers;
using WaveEditor.Core.ViewModels;
using WaveEditor.Exporter.Helpers;
using WaveEditor.GTKUtils.Helpers;
using WaveEngine.Framework.Models.Assets;

namespace WaveAssetViewer
{
    [ToolboxItem(true)]
    public partial class CubeMapWidget : Gtk.Bin
    {
        private Gtk.Image icon;

        public CubeMapWidget()
        {
            // Build creates the face buttons and wires their click handlers, so it must run before
            // any button field is used.
            this.Build();
            this.icon = new Gtk.Image(PixbufHelper.GetPixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Resources/Icons/pause.png")));
        }

        public CubeMapModel Asset { get; set; }

        public event EventHandler<PropertyVM> PropertyChanged;

        public string AssetPath { get; set; }

        #region Thumbnails
        /// <summary>
        /// A face is identified by the file name without its extension, so lookups match "name.*"
        /// and any image format.
        /// </summary>
        private const string LeftPath   = "negx";
        private const string RightPath  = "posx";
        private const string TopPath    = "posy";
        private const string BottomPath = "negy";
        private const string FrontPath  = "posz";
        private const string BackPath   = "negz";        

        private void RefreshThumbnails()
        {
            this.RefreshThumbnail(this.leftButton, LeftPath);
            this.RefreshThumbnail(this.rightButton, RightPath);
            this.RefreshThumbnail(this.topButton, TopPath);
            this.RefreshThumbnail(this.bottomButton, BottomPath);
            this.RefreshThumbnail(this.frontButton, FrontPath);
            this.RefreshThumbnail(this.backButton, BackPath);
        }

        private void RefreshThumbnail(Button button, string path)
        {
            // If several files match, the one shown is whichever GetFiles returns first; if none
            // match, the button keeps the placeholder image set in Build.
            var file = Directory.GetFiles(this.AssetPath, path + ".*").FirstOrDefault();
            if(file != null)
            {
                UpdateButton(button, file);
            }
        }
        #endregion

        /// <summary>
        /// Thumbnails are read from AssetPath, so it must be set before Init is called. Without
        /// that folder the faces can't be shown or replaced; the export reports it.
        /// </summary>
        public void Init(Viewport.Manager.IAssetViewport assetViewport)
        {
            // A false value disables every face button, so the directory calls in RefreshThumbnail
            // and SelectImage only run once the folder is known to exist.
            this.Sensitive = Directory.Exists(this.AssetPath);
            if (this.Sensitive)
            {
                this.RefreshThumbnails();
            }
        }

        protected void OnRightButtonClicked(object sender, EventArgs e)
        {
            SelectImage(sender as Button, RightPath);
        }

        protected void OnLeftButtonClicked(object sender, EventArgs e)
        {
            SelectImage(sender as Button, LeftPath);
        }        

        protected void OnTopButtonClicked(object sender, EventArgs e)
        {
            SelectImage(sender as Button, TopPath);
        }

        protected void OnBottomButtonClicked (object sender, EventArgs e)
        {
            SelectImage(sender as Button, BottomPath);
        }

        protected void OnFrontButtonClicked (object sender, EventArgs e)
        {
            SelectImage(sender as Button, FrontPath);
        }
        
        protected void OnBackButtonClicked (object sender, EventArgs e)
        {
            SelectImage(sender as Button, BackPath);
        }        

        private void SelectImage(Button button, string path)
        {
            var fc = new FileChooserDialog("Choose image", (Gtk.Window)this.Toplevel, FileChooserAction.Open, "Cancel", ResponseType.Cancel, "Open", ResponseType.Ok);
            fc.SelectMultiple = false;
            var filter = new FileFilter();            
            filter.AddMimeType("image/png");
            filter.AddMimeType("image/jpeg");
            filter.AddMimeType("image/bmp");
            filter.AddPattern("*.jpg");
            filter.AddPattern("*.png");
            filter.AddPattern("*.bmp");
            fc.Filter = filter;            
            // On Cancel or an empty file name nothing on disk changes, but the dialog is still
            // destroyed below.
            if (fc.Run() == (int)ResponseType.Ok && !string.IsNullOrEmpty(fc.Filename))
            {
                button.TooltipText = fc.Filename;
                // The stored file keeps the source extension in lower case, e.g. choosing
                // "Sky.PNG" for the right face writes "posx.png".
                string extension = System.IO.Path.GetExtension(fc.Filename).ToLower();
                string destPath = FileUtils.PathCombine(this.AssetPath, path + extension);
                var pattern = string.Format("{0}.*", path);

                // The image is read first: the chosen file may be this face's stored image, which
                // the deletes below remove.
                byte[] image = File.ReadAllBytes(fc.Filename);

                // All files for this face are removed, whatever their extension, so a later
                // refresh finds only the new image.
                var oldFiles = Directory.EnumerateFiles(this.AssetPath, pattern);

                foreach (var oldFile in oldFiles)
                {
                    File.Delete(oldFile);
                }

                File.WriteAllBytes(destPath, image);
                UpdateButton(button, destPath);

                if (this.PropertyChanged != null)
                {
                    // Listeners get null arguments and learn only that a face changed, not which
                    // one.
                    this.PropertyChanged(this, null);
                }
            }
            fc.Destroy();
        }

        private static void UpdateButton(Button fileButton, string destPath)
        {
            // The update is queued onto the GTK main loop; the image is scaled to 100x100 without
            // keeping its aspect ratio, to fit inside the 110x110 button.
            Application.Invoke((a, e) =>
            {
                fileButton.TooltipText = destPath;
                fileButton.Image = new Gtk.Image(PixbufHelper.GetPixbuf(destPath)
                .ScaleSimple(100, 100, InterpType.Bilinear));
            });            
        }
    }
}
