/*
 * A GTK panel that lists the sprites of a sprite sheet whose sprites are kept as one image file
 * each, in a folder beside the sheet's asset file. RefreshAsync binds the panel to a
 * SpriteSheetModel and runs Pack, which matches the folder's images to saved resources, asks about
 * new or missing files and repacks with ImagePacker unless the sheet is static. It then fills a
 * ListStore with a thumbnail, an index label and the resource for each sprite. Drops, file
 * imports, the Delete key, drag reordering, the sort buttons and a TexturePacker XML import change
 * the folder and the model's Resources and Animations, then send a RefreshAssetViewerMessage to
 * ask for another pass. Selections travel both ways as SpriteSelectedMessage, and isSelecting
 * stops an incoming selection from being sent back out.
 */
using System;
using Gtk;
using System.Collections.Generic;
using Gdk;
using WaveEditor.GTKUtils.Helpers;
using System.Linq;
using WaveEngine.Framework.Models.Assets;
using WaveEngine.Framework.Models.Profiles;
using WaveEditor.Core.Messages.AssetViewer;
using WaveEditor.Core;
using WaveEditor.Core.Helpers;
using WaveEditor.Exporter.Preprocessor;
using System.Text;
using WaveEditor.Core.Messages;
using System.IO;
using System.Threading.Tasks;
using WaveEngine.Framework.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Services.Serialize;
using WaveEditor.Core.Shared.Messages.Global;
using WaveEditor.Exporter.Utils;
using Path = System.IO.Path;

namespace WaveAssetViewer
{
    [System.ComponentModel.ToolboxItem(true)]
    public class SpriteListWidget : Bin
    {
        /// <summary>
        /// Longest side of a list thumbnail in pixels; RefreshAsync scales the other side by the
        /// aspect ratio.
        /// </summary>
        private const int IconSize = 24;
        /// <summary>
        /// Columns: 0 thumbnail, 1 index label, 2 sprite name, 3 the SpriteSheetResource itself;
        /// selection, reorder and lookup code reads column 3.
        /// </summary>
        private Gtk.ListStore store;
        /// <summary>
        /// One instance is reused for every refresh request this panel sends.
        /// </summary>
        private RefreshAssetViewerMessage refreshMessage = new RefreshAssetViewerMessage();
        /// <summary>
        /// Assigned only by RefreshAsync; the handlers below dereference it, so they expect a
        /// refresh to have run first.
        /// </summary>
        private SpriteSheetModel spriteSheet;
        private ImagePacker packer = new ImagePacker();
        /// <summary>
        /// Folder named after the asset file without its extension, in the asset's folder; an asset
        /// path of Assets/Hero.x gives Assets/Hero.
        /// </summary>
        private string spriteSheetDirectory;
        /// <summary>
        /// Static so it is shared by every instance. It is true from a drop until the refresh that
        /// the drop sent has packed, so that new files found by that refresh are added without
        /// asking the user.
        /// </summary>
        private static bool ignoreNewElements = false;
        /// <summary>
        /// True while a selection that came from the viewport is applied, so OnSelectChanged does
        /// not send it back.
        /// </summary>
        private bool isSelecting;
        /// <summary>
        /// True while RefreshAsync clears and fills the store, so OnImageOrderChanged does not
        /// treat those row changes as a user's drag.
        /// </summary>
        private bool refreshing;

        private Gtk.VBox vbox1;
        private Gtk.ScrolledWindow GtkScrolledWindow;
        private Gtk.TreeView treeview1;
        private Gtk.HBox hbox1;
        private Gtk.Button sortAsc;
        private Gtk.Button sortDesc;
        private Gtk.Button texturePackerButton;
        private Gtk.Button importButton;

        /// <summary>
        /// When true, Pack returns the saved resources without repacking. Without a model it reads
        /// false and a write does nothing. The TexturePacker import sets it; adding or deleting
        /// sprites clears it.
        /// </summary>
        public bool Static
        {
            get
            {
                return this.spriteSheet != null ? this.spriteSheet.Static : false;
            }

            set
            {
                if (this.spriteSheet != null)
                {
                    this.spriteSheet.Static = value;
                }
            }
        }

        private bool ascending = true;
        /// <summary>
        /// The visible button is the one that switches to the other order: while ascending, only
        /// sortDesc shows.
        /// </summary>
        public bool Ascending
        {
            get
            {
                return this.ascending;
            }
            set
            {
                this.ascending = value;
                this.sortAsc.Visible = !value;
                this.sortDesc.Visible = value;
            }
        }

        public SpriteListWidget()
        {
            this.Build();

            // Each button sets the order first, because Sort reads the ascending field.
            this.sortAsc.Clicked += delegate
            {
                this.Ascending = true;
                this.Sort();
            };
            this.sortDesc.Clicked += delegate
            {
                this.Ascending = false;
                this.Sort();
            };

            // Registers the widget as a drop target for file lists, which GTK accepts while they
            // move over it; OnDragDrop then requests the data itself.
            Gtk.Drag.DestSet(this, DestDefaults.Motion | DestDefaults.Highlight, new TargetEntry[] { new TargetEntry("text/uri-list", 0, 0) }, Gdk.DragAction.Copy);
            DragDataReceived += this.OnDragDataReceived;
            DragDrop += this.OnDragDrop;

            treeview1.HeadersVisible = true;
            // Multiple selection lets Delete remove several sprites at once and lets a viewport
            // selection of many sprites be shown.
            treeview1.Selection.Mode = SelectionMode.Multiple;
            treeview1.Selection.Changed += delegate
            {
            };
            
            var indexCell = new Gtk.CellRendererText();
            indexCell.Editable = false;
            indexCell.Edited += this.OnNameEdited;

            var nameCell = new Gtk.CellRendererText();
            nameCell.Editable = false;
            nameCell.Edited += this.OnNameEdited;

            var pixbufRenderer = new CellRendererPixbuf();

            // A single column shows the thumbnail, index label and name, bound to store columns 0,
            // 1 and 2.
            var nameColumn = new Gtk.TreeViewColumn();
            nameColumn.Title = "Sprites";
            nameColumn.PackStart(pixbufRenderer, false);
            nameColumn.AddAttribute(pixbufRenderer, "pixbuf", 0);

            nameColumn.PackStart(indexCell, false);
            nameColumn.AddAttribute(indexCell, "text", 1);
            nameColumn.PackStart(nameCell, false);
            nameColumn.AddAttribute(nameCell, "text", 2);

            this.treeview1.AppendColumn(nameColumn);

            // Creación del modelo de la lista.
            this.store = new Gtk.ListStore(typeof(Pixbuf), typeof(string), typeof(string), typeof(SpriteSheetResource));
            // A drag reorder within the list raises RowChanged for the row placed at its target;
            // OnImageOrderChanged turns that into a new resource order.
            this.store.RowChanged += OnImageOrderChanged;

            this.treeview1.Model = this.store;
            this.treeview1.ExpandAll();
            this.treeview1.Selection.Changed += this.OnSelectChanged;
            this.treeview1.Reorderable = true;

            this.sortAsc.Visible = true;
            this.sortDesc.Visible = false;

            // The trailing argument is passed through to the messenger; OnDestroyed removes this
            // registration.
            WaveEditorServices.MessengerService.Register<SpriteSelectedMessage>(this, this.OnSelectSprites, true);
        }

        /// <summary>
        /// Orders resources by name and reverses the list when descending, then refills Resources
        /// and numbers each from 0. Example: names b, a, c give a=0, b=1, c=2 ascending and c=0,
        /// b=1, a=2 descending. The list is not changed here; the refresh it asks for rebuilds it.
        /// </summary>
        private void Sort()
        {
            // First sort and fix indices
            List<SpriteSheetResource> resources = this.spriteSheet.Resources.Values.OrderBy(s => s.Name).ToList();
            if (!this.ascending)
            {
                resources.Reverse();
            }

            // Clearing and re-adding makes the collection follow the new order, which
            // RefreshIndices and later packs enumerate.
            this.spriteSheet.Resources.Clear();

            int index = 0;
            foreach (var resource in resources)
            {
                resource.Index = index++;
                this.spriteSheet.Resources.Add(resource.Name, resource);
            }   

            WaveEditorServices.MessengerService.Send(this.refreshMessage);
        }

        /// <summary>
        /// The handler runs its work through Application.Invoke so the tree is touched on the GTK
        /// thread. Only viewport selections are applied; the message OnSelectChanged sends does not
        /// set FromViewport.
        /// </summary>
        private void OnSelectSprites(SpriteSelectedMessage message)
        {
            Gtk.Application.Invoke(delegate
            {
                if (!message.FromViewport)
                {
                    return;
                }

                this.isSelecting = true;
                this.DeselectAll();
                this.SelectSprites(message.SelectedSprites);
                this.isSelecting = false;
            });
        }

        /// <summary>
        /// Delete removes every selected sprite; a refresh is requested only when at least one
        /// image file was deleted. The event still goes to the base handler.
        /// </summary>
        protected override bool OnKeyReleaseEvent(Gdk.EventKey evnt)
        {
            if (evnt.Key == Gdk.Key.Delete)
            {
                var selectedSprites = this.GetSelectedSprites();
                bool refresh = false;
                foreach (var selectedSprite in selectedSprites)
                {
                    refresh |= this.DeleteSprite(selectedSprite);
                }
                    
                if (refresh)
                {
                    WaveEditorServices.MessengerService.Send(this.refreshMessage);
                }
            }

            return base.OnKeyReleaseEvent(evnt);
        }

        /// <summary>
        /// Clears Static so the next Pack repacks, deletes the sprite's image, shifts animations
        /// while the sprite's Index still names its slot, removes it from Resources and renumbers
        /// the rest. Returns true only when a file was deleted; a sprite whose file is already gone
        /// is still removed from the model.
        /// </summary>
        private bool DeleteSprite(SpriteSheetResource sprite)
        {
            this.Static = false;

            bool refresh = false;
            // The sprite's own image is taken, whatever its image extension; "name.b.png" or
            // "name.txt" is not it.
            string fileName = Directory.GetFiles(this.spriteSheetDirectory, string.Format("{0}.*", sprite.Name)).FirstOrDefault(f => IsSpriteImage(f, sprite.Name));
            if (fileName != null)
            {
                File.Delete(fileName);
                refresh = true;
            }

            // Fixing animations and animation sprites
            this.DeleteSpriteInAnimations(sprite);

            // Remove sprite
            this.spriteSheet.Resources.Remove(sprite.Name);

            // Closes the gap left by the removal: indices 0, 1, 2 with 1 removed become 0, 1.
            this.RefreshIndices();

            return refresh;
        }

        /// <summary>
        /// Whether the file is the sprite's image, as Pack pairs them: its name less the extension
        /// is the sprite's name and the extension is a texture type.
        /// </summary>
        private static bool IsSpriteImage(string file, string spriteName)
        {
            return System.IO.Path.GetFileNameWithoutExtension(file) == spriteName && TexturePreprocessor.TextureExtension.Contains(System.IO.Path.GetExtension(file).ToLower());
        }

        /// <summary>
        /// Numbers resources from 0 in the order Resources enumerates them.
        /// </summary>
        private void RefreshIndices()
        {
            int count = 0;
            foreach (var resource in this.spriteSheet.Resources.Values)
            {
                resource.Index = count++;
            }
        }

        /// <summary>
        /// Shifts animation ranges for removing the sprite at spriteIndex. If First is after it,
        /// First and End drop by one. Otherwise, if End reaches it, End drops by one. Example:
        /// First=2, End=2, removing index 2 gives End=1. Any animation whose Length becomes
        /// negative is then deleted.
        /// </summary>
        private void DeleteSpriteInAnimations(SpriteSheetResource sprite)
        {
            int spriteIndex = sprite.Index;
            List<string> removedAnimations = new List<string>();
            foreach (var keyPair in this.spriteSheet.Animations)
            {
                string key = keyPair.Key;
                SpriteSheetAnimation animation = keyPair.Value;

                if (animation.First > spriteIndex)
                {
                    animation.First--;
                    animation.End--;
                }
                else if (animation.End >= spriteIndex)
                {
                    animation.End--;
                }

                // Keys are collected and removed after the loop, not while Animations is being
                // enumerated.
                if (animation.Length < 0)
                {
                    removedAnimations.Add(key);
                }
            }

            foreach (var animation in removedAnimations)
            {
                this.spriteSheet.Animations.Remove(animation);
            }
        }

        /// <summary>
        /// Mirror of DeleteSpriteInAnimations for a sprite inserted at spriteIndex. Example:
        /// First=1, End=3 with index 2 gives End=4; index 0 gives First=2, End=4. When First equals
        /// spriteIndex, only End grows, so the inserted sprite joins that animation.
        /// </summary>
        private void AddSpriteInAnimations(SpriteSheetResource sprite)
        {
            int spriteIndex = sprite.Index;
            foreach (var keyPair in this.spriteSheet.Animations)
            {
                string key = keyPair.Key;
                SpriteSheetAnimation animation = keyPair.Value;

                if (animation.First > spriteIndex)
                {
                    animation.First++;
                    animation.End++;
                }
                else if (animation.End >= spriteIndex)
                {
                    animation.End++;
                }
            }
        }

        /// <summary>
        /// Maps each selected row to the resource in column 3, skipping rows without one; gives an
        /// empty list when nothing is selected.
        /// </summary>
        private List<SpriteSheetResource> GetSelectedSprites()
        {
            List<SpriteSheetResource> selectedSprites = new List<SpriteSheetResource>();
            TreePath[] paths = this.treeview1.Selection.GetSelectedRows();
            if (paths.Length > 0)
            {
                var pathList = paths.ToList();
                foreach (TreePath selectedPath in pathList)
                {
                    TreeIter iter;
                    this.store.GetIter(out iter, selectedPath);
                    var resource = this.store.GetValue(iter, 3) as SpriteSheetResource;
                    if (resource != null)
                    {
                        selectedSprites.Add(resource);
                    }
                }
            }

            return selectedSprites;
        }

        private void DeselectAll()
        {
            this.treeview1.Selection.UnselectAll();
        }

        /// <summary>
        /// For each name, scans the store from its first row; the first row whose resource has that
        /// name is scrolled into view and selected, and the scan stops. Names with no row select
        /// nothing.
        /// </summary>
        private void SelectSprites(List<string> sprites)
        {
            var spriteNames = new string[sprites.Count];
            sprites.CopyTo(spriteNames);

            foreach (var sprite in spriteNames)
            {
                TreePath resourceTreePath = null;

                TreeIter iter;
                this.store.GetIterFirst(out iter);
                do
                {
                    var resource = this.store.GetValue(iter, 3) as SpriteSheetResource;
                    if (resource != null && resource.Name == sprite)
                    {
                        resourceTreePath = this.store.GetPath(iter);
                    }

                    if (resourceTreePath != null)
                    {
                        // With alignment on and 0,0 the row is scrolled to the top of the view.
                        this.treeview1.ScrollToCell(resourceTreePath, this.treeview1.Columns[0], true, 0f, 0f);
                        this.treeview1.Selection.SelectPath(resourceTreePath);
                        break;
                    }
                }
                while (this.store.IterNext(ref iter));
            }
        }

        /// <summary>
        /// Sends the names of all selected rows, an empty list when the selection is cleared,
        /// except while isSelecting is set.
        /// </summary>
        private void OnSelectChanged(object sender, EventArgs e)
        {
            if (this.isSelecting)
            {
                return;
            }

            var selectedSprites = this.GetSelectedSprites();
            List<string> selectedNames = selectedSprites.Select(r => r.Name).ToList();

            var spriteSelectedMessage = new SpriteSelectedMessage
            {
                SelectedSprites = selectedNames,
            };

            WaveEditorServices.MessengerService.Send(spriteSelectedMessage);
        }

        /// <summary>
        /// Rebuilds the resource order from the store after a drag. The loop allows a resource to
        /// appear twice, as when the dragged row has been inserted at its target and the source row
        /// is still present. Example: rows A, B, C with A dropped after C gives A, B, C, A and
        /// newIndex 3, so A moves to the end: B, C, A. With C dropped first, C, A, B, C and
        /// newIndex 0 keep the first C: C, A, B.
        /// </summary>
        private void OnImageOrderChanged(object o, RowChangedArgs args)
        {
            if (refreshing)
            {
                return;
            }

            if (this.spriteSheet.Resources == null)
            {
                return;
            }

            TreeIter iter;
            this.store.GetIter(out iter, args.Path);
            SpriteSheetResource selectedResource = this.store.GetValue(iter, 3) as SpriteSheetResource;

            // The old index is read before renumbering, so DeleteSpriteInAnimations below works on
            // the slot the sprite left.
            var selectedIndex = selectedResource.Index;
            int newIndex = args.Path.Indices[0];

            DeleteSpriteInAnimations(selectedResource);

            // Resources is refilled through the indexer in the new order once the loop has read
            // the store.
            this.spriteSheet.Resources.Clear();

            // Without an iter, IterNChildren counts the store's top-level rows, duplicates
            // included.
            int length = this.store.IterNChildren();
            List<SpriteSheetResource> orderedResources = new List<SpriteSheetResource>();
            this.store.GetIterFirst(out iter);
            for (int i = 0; i < length; ++i)
            {
                var resource = this.store.GetValue(iter, 3) as SpriteSheetResource;
                if (orderedResources.Contains(resource))
                {
                    if (i == newIndex)
                    {
                        orderedResources.Remove(resource);
                        orderedResources.Add(resource);
                    }
                }
                else
                {
                    orderedResources.Add(resource);
                }

                this.store.IterNext(ref iter);
            }

            int index = 0;
            foreach (var resource in orderedResources)
            {
                resource.Index = index++;
                this.spriteSheet.Resources[resource.Name] = resource;
            }

            var exportProfile = this.spriteSheet.Profiles[0];

            // Runs after renumbering, so the sprite is reinserted into animation ranges at its new
            // index; together with the earlier delete, ranges follow the move.
            AddSpriteInAnimations(selectedResource);

            // The refresh repacks the sheet and rebuilds the list in the new order.
            WaveEditorServices.MessengerService.Send(this.refreshMessage);
        }

        private void OnNameEdited(object o, EditedArgs args)
        {
        }

        /// <summary>
        /// Format 8 means 8-bit data. A text/uri-list holds one URI per line separated by CR LF, so
        /// the text is split on both characters and empty pieces are dropped. A failure on one item
        /// shows a prompt and the loop goes on with the rest.
        /// </summary>
        private void OnDragDataReceived(object o, DragDataReceivedArgs args)
        {
            if (args.SelectionData.Length > 0 && args.SelectionData.Format == 8)
            {
                byte[] data = args.SelectionData.Data;
                // A NUL that some sources put after the list is not a file.
                string names = System.Text.Encoding.UTF8.GetString(data).TrimEnd('\0');
                var split = new List<string>(names.Split(new char[] { '\r', '\n' }));
                split.RemoveAll(string.IsNullOrEmpty);

                bool refresh = false;
                foreach (string item in split)
                {
                    try
                    {
                        // Uri turns a file URI into a local path; a plain path is also accepted.
                        string path = new Uri(item).LocalPath;

                        if (System.IO.File.Exists(path))
                        {
                            refresh |= this.AddFile(path);
                        }
                        else if (System.IO.Directory.Exists(path))
                        {
                            refresh |= this.AddDirectory(path);
                        }
                    }
                    catch (Exception e)
                    {
                        WaveEditorServices.MessengerService.Send(new UserPromptMessage("Import Sprite Error", e.Message, UserPromptMessage.MessageType.OK));
                    }
                }

                if (refresh)
                {
                    // New files found by the refresh that this send asks for are accepted without
                    // a question; RefreshAsync clears the flag once it has packed.
                    ignoreNewElements = true;
                    WaveEditorServices.MessengerService.Send(this.refreshMessage);
                }
            }
        }

        /// <summary>
        /// Only files directly inside the folder are added; subfolders are not searched, and
        /// AddFile refuses non-image files.
        /// </summary>
        private bool AddDirectory(string path)
        {
            bool refresh = false;
            string[] images = System.IO.Directory.GetFiles(path);
            foreach (string image in images)
            {
                refresh |= this.AddFile(image);
            }

            return refresh;
        }

        /// <summary>
        /// Copies an image into the sheet folder when its extension is a texture type and no
        /// resource already has its name without extension; returns true only when a copy was made.
        /// Example: hero.jpg is refused while a sprite named hero exists. Static is cleared even
        /// when the file is refused.
        /// </summary>
        private bool AddFile(string path)
        {
            if (this.Static)
            {
                this.Static = false;
            }

            string name = System.IO.Path.GetFileName(path);
            string extension = System.IO.Path.GetExtension(path).ToLower();
            if (!this.spriteSheet.Resources.ContainsKey(System.IO.Path.GetFileNameWithoutExtension(name)) && TexturePreprocessor.TextureExtension.Contains(extension))
            {
                // The copy keeps the source file name, so the sprite takes that name without its
                // extension.
                string destinationFile = FileUtils.PathCombine(this.spriteSheetDirectory, name);
                System.IO.File.Copy(path, destinationFile);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Asks for the dropped data in the first target the source offers; it arrives in
        /// OnDragDataReceived.
        /// </summary>
        private void OnDragDrop(object sender, DragDropArgs args)
        {
            Gtk.Drag.GetData((Widget)sender, args.Context, args.Context.Targets[0], args.Time);
        }

        /// <summary>
        /// All work runs on the GTK thread through Application.Invoke; the returned task completes
        /// once the list is filled, and faults when Pack throws. The model and folder path are set
        /// before Pack, which reads both.
        /// </summary>
        public Task RefreshAsync(SpriteSheetModel spriteSheet, string assetPath)
        {
            var completionTask = new TaskCompletionSource<bool>();
            Gtk.Application.Invoke(delegate
            {
                this.refreshing = true;

                this.spriteSheet = spriteSheet;
                this.store.Clear();

                string projectDirectory = System.IO.Path.GetDirectoryName(assetPath);
                string spriteSheetName = System.IO.Path.GetFileNameWithoutExtension(assetPath);
                this.spriteSheetDirectory = FileUtils.PathCombine(projectDirectory, spriteSheetName);

                List<SpriteSheetResource> texturePacked;
                try
                {
                    texturePacked = this.Pack();
                }
                catch (Exception e)
                {
                    // A sheet folder that can't be read fails the refresh for its caller.
                    this.refreshing = false;
                    completionTask.SetException(e);
                    return;
                }
                finally
                {
                    // Runs whether Pack succeeds or throws, so one drop can skip the new-sprites
                    // question only once.
                    ignoreNewElements = false;
                }

                int index = 0;

                if (texturePacked == null)
                {
                    completionTask.SetResult(true);
                    return;
                }

                // A resource whose image file is not found gets no row, and index counts only
                // listed rows, so each listed resource's Index equals its row position.
                foreach (var packed in texturePacked)
                {
                    string[] existingSpriteFiles = Directory.GetFiles(this.spriteSheetDirectory, string.Format("{0}.*", packed.Name));
                    string spriteFile = FileUtils.ToForwardSlash(existingSpriteFiles.FirstOrDefault(f => IsSpriteImage(f, packed.Name)));

                    if (File.Exists(spriteFile))
                    {
                        Pixbuf image = PixbufHelper.GetPixbuf(spriteFile);

                        int imageWidth;
                        int imageHeight;
                        // Example: a 100x50 image (aspect 2) gives a 24x12 thumbnail, 30x60
                        // (aspect 0.5) gives 12x24, and a square takes the else branch at 24x24.
                        float aspect = (float)image.Width / image.Height;
                        if (aspect > 1)
                        {
                            imageWidth = SpriteListWidget.IconSize;
                            imageHeight = (int)(SpriteListWidget.IconSize / aspect);
                        }
                        else
                        {
                            imageWidth = (int)(SpriteListWidget.IconSize * aspect);
                            imageHeight = SpriteListWidget.IconSize;
                        }

                        Pixbuf thumbnail = image.ScaleSimple(imageWidth, imageHeight, InterpType.Bilinear);

                        string id = string.Format("  {0}   ", index);

                        packed.Index = index;
                        this.store.AppendValues(thumbnail, id, packed.Name, packed);
                        index++;
                    }
                }

                completionTask.SetResult(true);

                // ImageChanged is sent for a static sheet, None otherwise.
                var submask = this.Static ? TexturePackerMask.ImageChanged : TexturePackerMask.None;

                // Dragging is enabled only when Resources exists, since OnImageOrderChanged
                // returns early without it.
                this.treeview1.Reorderable = this.spriteSheet.Resources != null;
                WaveEditorServices.MessengerService.Send(new PropertyMaskMessage((int)submask));

                this.refreshing = false;
            });

            return completionTask.Task;
        }

        /// <summary>
        /// Lists the texture files in the sheet folder and pairs each name without extension to its
        /// file. Saved resources whose file exists go into allFiles first, in Resources order, and
        /// leave imageFiles and the pairing, so whatever remains there is new. Resources whose file
        /// is gone are deleted and reported. New files are added or deleted from disk depending on
        /// the answer. A static sheet keeps its saved resources; otherwise allFiles is packed and
        /// the results replace Resources.
        /// </summary>
        private List<SpriteSheetResource> Pack()
        {
            List<SpriteSheetResource> packedSprites;

            List<string> allFiles = new List<string>();

            List<string> imageFiles = new List<string>();
            Dictionary<string, string> nameTexturePairing = new Dictionary<string, string>();
            foreach (string file in System.IO.Directory.GetFiles(this.spriteSheetDirectory))
            {
                string extension = System.IO.Path.GetExtension(file).ToLower();
                if (!TexturePreprocessor.TextureExtension.Contains(extension))
                {
                    continue;
                }

                imageFiles.Add(file);
                nameTexturePairing[System.IO.Path.GetFileNameWithoutExtension(file)] = file;
            }

            bool promptUser = true;
            List<SpriteSheetResource> missingResources = new List<SpriteSheetResource>();
            if (this.spriteSheet != null)
            {
                // Resources is null for a sheet that has never been packed; its files are then all
                // added without asking.
                bool isAlreadyProcessed = this.spriteSheet.Resources != null;
                if (isAlreadyProcessed)
                {
                    foreach (var savedResource in this.spriteSheet.Resources.Values)
                    {
                        if (nameTexturePairing.ContainsKey(savedResource.Name))
                        {
                            string file = nameTexturePairing[savedResource.Name];
                            allFiles.Add(file);
                            imageFiles.Remove(file);
                            nameTexturePairing.Remove(savedResource.Name);
                        }
                        else
                        {
                            missingResources.Add(savedResource);
                        }
                    }

                    if (missingResources.Count > 0)
                    {
                        foreach (var resource in missingResources)
                        {
                            // DeleteSprite also clears Static and renumbers; the file it looks for
                            // is already gone, so it only updates the model.
                            this.DeleteSprite(resource);
                        }

                        this.ShowMissingWarning(missingResources);
                    }
                }
                else
                {
                    promptUser = false;
                }
            }

            if (imageFiles.Count > 0)
            {
                // The question is not shown when promptUser is false; the names listed are the new
                // files' names without extensions.
                bool addNewFiles = !promptUser || this.ShowNewSpritesQuestion(nameTexturePairing.Keys.ToList());
                if (addNewFiles)
                {
                    this.Static = false;
                    foreach (var file in imageFiles)
                    {
                        allFiles.Add(file);
                    }
                }
                else
                {
                    // If the user don't want add the new selected files, I remove all new files
                    foreach (var file in imageFiles)
                    {
                        // Refused files are deleted, so the same question does not come back on
                        // the next refresh.
                        File.Delete(file);
                    }
                }
            }

            // A static sheet keeps the rectangles it was given, such as those from a TexturePacker
            // import, instead of repacking.
            if (this.spriteSheet.Static)
            {
                return this.spriteSheet.Resources.Values.ToList();
            }

            // Power-of-two and square settings come from the first export profile.
            var exportProfile = this.spriteSheet.Profiles[0] as SpriteSheetProfileModel;
            Dictionary<string, SpriteSheetResource> resources;
            int width;
            int height;
            // allFiles holds saved sprites first, in their saved order, then new files.
            int status = this.packer.Pack(allFiles, exportProfile.RequiresPowerOfTwo, exportProfile.ForceSquare, this.spriteSheet.MaxWidth, this.spriteSheet.MaxHeight, this.spriteSheet.Padding, this.spriteSheet.KeepOrder, out resources, out width, out height);
            this.spriteSheet.Status = status;
            this.spriteSheet.Resources = resources;

            // Width and height are written only when the sheet has at least one profile.
            if (this.spriteSheet.Profiles.Count > 0)
            {
                this.spriteSheet.Width = width;
                this.spriteSheet.Height = height;
            }

            // When the packer gives no resources, a fallback list named after the files is
            // numbered from 0 in allFiles order; it is not stored in the model.
            if (resources != null)
            {
                packedSprites = this.spriteSheet.Resources.Values.ToList();
            }
            else
            {
                packedSprites = new List<SpriteSheetResource>();

                int index = 0;
                foreach (var file in allFiles)
                {
                    var resource = new SpriteSheetResource
                    {
                        Index = index++,
                        Name = System.IO.Path.GetFileNameWithoutExtension(file)
                    };

                    packedSprites.Add(resource);
                }
            }

            return packedSprites;
        }

        /// <summary>
        /// Returns true without a dialog while ignoreNewElements is set. Run blocks until the
        /// dialog is answered, and only Yes counts; closing it counts as No, and Pack then deletes
        /// the new files.
        /// </summary>
        private bool ShowNewSpritesQuestion(List<string> newSprites)
        {
            if (ignoreNewElements)
            {
                return true;
            }

            string title;
            StringBuilder messageBuilder = new StringBuilder();
            if (newSprites.Count == 1)
            {
                title = "Add new sprite?";

                messageBuilder.Append("The sprite '");
                messageBuilder.Append(newSprites[0]);
                messageBuilder.AppendLine("' has been added.");
                messageBuilder.AppendLine();
                messageBuilder.AppendLine("Do you want to add it to this sprite sheet?");
            }
            else
            {
                title = "Add new sprites?";

                messageBuilder.AppendLine("The sprites");
                messageBuilder.AppendLine();

                for (int i = 0; i < newSprites.Count; i++)
                {
                    messageBuilder.Append("'");
                    messageBuilder.Append(newSprites[i]);
                    messageBuilder.AppendLine("'");
                }

                messageBuilder.AppendLine();
                messageBuilder.AppendLine("have been added.");
                messageBuilder.AppendLine();
                messageBuilder.AppendLine("Do you want to add them to this sprite sheet?");
            }

            MessageDialog message = new MessageDialog(this.Toplevel as Gtk.Window, DialogFlags.DestroyWithParent, MessageType.Info, ButtonsType.YesNo,  messageBuilder.ToString());
            message.Title = title;

            ResponseType response = (ResponseType)message.Run();
            message.Destroy();

            return response == ResponseType.Yes;
        }

        /// <summary>
        /// Tells the user which sprites were dropped because their files left the folder; the model
        /// is already updated when this is shown.
        /// </summary>
        private void ShowMissingWarning(List<SpriteSheetResource> missingResources)
        {
            StringBuilder messageBuilder = new StringBuilder();

            if (missingResources.Count == 1)
            {
                messageBuilder.Append("The sprite '");
                messageBuilder.Append(missingResources[0].Name);
                messageBuilder.Append("' has been removed outside the visual editor.");
            }
            else
            {
                messageBuilder.AppendLine("The sprites");
                messageBuilder.AppendLine();

                for (int i = 0; i < missingResources.Count; i++)
                {
                    messageBuilder.Append("'");
                    messageBuilder.Append(missingResources[i].Name);
                    messageBuilder.AppendLine("'");
                }

                messageBuilder.AppendLine();
                messageBuilder.Append("have been removed outside the visual editor");
            }

            MessageDialog message = new MessageDialog(this.Toplevel as Gtk.Window, DialogFlags.DestroyWithParent, MessageType.Warning, ButtonsType.Close, messageBuilder.ToString());
            message.Title = "Removed sprites";

            message.Run();

            message.Destroy();
        }

        /// <summary>
        /// Lets the user pick image files and copies each accepted one into the sheet folder
        /// through AddFile. The dialog is destroyed before the refresh is sent, and the refresh is
        /// sent only when at least one file was copied.
        /// </summary>
        protected void OnImportButtonClicked(object sender, EventArgs e)
        {
            bool refresh = false;

            var dialog = new Gtk.FileChooserDialog("Select one or more files to add", (Gtk.Window)this.Toplevel, FileChooserAction.Open);
            dialog.AddButton("Cancel", ResponseType.Cancel);
            dialog.AddButton("Open", ResponseType.Ok);
            dialog.SelectMultiple = true;

            var imageFilter = new Gtk.FileFilter();
            imageFilter.AddMimeType("image/png");
            imageFilter.AddMimeType("image/jpeg");
            imageFilter.AddMimeType("image/bmp");
            imageFilter.AddPattern("*.jpg");
            imageFilter.AddPattern("*.png");
            imageFilter.AddPattern("*.bmp");

            dialog.Filter = imageFilter;

            // Cancelling or closing the dialog gives null, so nothing is added.
            string[] filenames = dialog.Run() == (int)ResponseType.Ok ? GetFilenames(dialog) : null;
            if (filenames != null && filenames.Length > 0)
            {
                foreach (string item in filenames)
                {
                    if (!string.IsNullOrEmpty(item))
                    {
                        refresh |= this.AddFile(item);
                    }
                }
            }

            dialog.Destroy();

            if (refresh)
            {
                WaveEditorServices.MessengerService.Send(this.refreshMessage);
            }
        }

        /// <summary>
        /// Native calls used by GetFilenames to read and free the chooser's file list.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("libgtk-x11-2.0.so.0")]
        private static extern IntPtr gtk_file_chooser_get_filenames(IntPtr chooser);

        [System.Runtime.InteropServices.DllImport("libglib-2.0.so.0")]
        private static extern void g_slist_free(IntPtr list);

        [System.Runtime.InteropServices.DllImport("libglib-2.0.so.0")]
        private static extern void g_free(IntPtr memory);

        /// <summary>
        /// Reads the chosen files from the native list once and frees it; the binding's Filenames
        /// frees that list a second time when it is finalized, which aborts the program.
        /// </summary>
        private static string[] GetFilenames(FileChooserDialog dialog)
        {
            List<string> filenames = new List<string>();
            IntPtr list = gtk_file_chooser_get_filenames(dialog.Handle);
            // Each list node holds the string pointer at offset 0 and the next-node pointer one
            // pointer size after it; the loop ends at a null next pointer.
            for (IntPtr node = list; node != IntPtr.Zero; node = System.Runtime.InteropServices.Marshal.ReadIntPtr(node, IntPtr.Size))
            {
                IntPtr name = System.Runtime.InteropServices.Marshal.ReadIntPtr(node);
                filenames.Add(GLib.Marshaller.Utf8PtrToString(name));
                // Each name is copied into a managed string before its native memory is freed, and
                // the list nodes are freed after the loop.
                g_free(name);
            }

            g_slist_free(list);
            return filenames.ToArray();
        }

        /// <summary>
        /// Imports a TexturePacker XML. When the sheet already has sprites, the user must confirm,
        /// and all current sprites and their files are deleted before the import.
        /// </summary>
        protected void OnImportClicked(object sender, EventArgs e)
        {
            string texturePackerFile = this.GetTexturePackerFile();

            if (string.IsNullOrEmpty(texturePackerFile))
            {
                return;
            }

            if (this.spriteSheet.Resources.Count > 0)
            {
                if (!this.ShowImportQuestion(texturePackerFile))
                {
                    return;
                }

                this.ClearSprites();
            }

            this.ImportTexturePacker(texturePackerFile);
        }

        /// <summary>
        /// Returns null when the dialog is cancelled; only .xml files are offered.
        /// </summary>
        private string GetTexturePackerFile()
        {
            string texturePackerFile = null;

            FileChooserDialog dialog = new FileChooserDialog("Select TexturePacker XML file", (Gtk.Window)this.Toplevel, FileChooserAction.Open);
            dialog.AddButton("Cancel", ResponseType.Cancel);
            dialog.AddButton("Open", ResponseType.Ok);
            dialog.SelectMultiple = false;

            FileFilter xmlFilter = new FileFilter();
            xmlFilter.AddPattern("*.xml");
            dialog.Filter = xmlFilter;

            if (dialog.Run() == (int)ResponseType.Ok)
            {
                texturePackerFile = dialog.Filename;
            }

            dialog.Destroy();
            return texturePackerFile;
        }

        /// <summary>
        /// The values are copied first because DeleteSprite removes entries from Resources while
        /// the loop runs.
        /// </summary>
        private void ClearSprites()
        {
            List<SpriteSheetResource> resources = new List<SpriteSheetResource>();
            foreach (var resource in this.spriteSheet.Resources.Values)
            {
                resources.Add(resource);
            }

            foreach (var resource in resources)
            {
                this.DeleteSprite(resource);
            }

            this.spriteSheet.Resources.Clear();
        }

        private bool ShowImportQuestion(string xmlPath)
        {
            string fileName = System.IO.Path.GetFileName(xmlPath);

            MessageDialog question = new MessageDialog(this.Toplevel as Gtk.Window, DialogFlags.DestroyWithParent, MessageType.Info, ButtonsType.YesNo, "Importing " + fileName + " will remove the previous sprites. Do you want to continue?");
            question.Title = "Import " + System.IO.Path.GetFileName(xmlPath) + "?";

            ResponseType result = (ResponseType)question.Run();
            question.Destroy();

            return result == ResponseType.Yes;
        }

        /// <summary>
        /// Reads the XML, then cuts each listed rectangle out of the atlas image, whose path is
        /// taken relative to the XML's folder, and saves it in the sheet folder under the sprite's
        /// name without extension. Each sprite is added with a sequential index and its source
        /// rectangle. A parse failure shows an error and stops; a missing atlas image adds nothing,
        /// but a refresh is still sent.
        /// </summary>
        private void ImportTexturePacker(string xmlPath)
        {
            TexturePackerModel texturePackerModel = null;
            using (System.IO.FileStream fs = System.IO.File.OpenRead(xmlPath))
            {
                try
                {
                    texturePackerModel = WaveEditorServices.SerializationService.Deserialize<TexturePackerModel>(fs, SerializationType.Xml);
                }
                catch (Exception)
                {
                    this.ShowTexturePackerError();
                }
            }

            if (texturePackerModel == null)
            {
                return;
            }

            string spritesheetPath = FileUtils.PathCombine(System.IO.Path.GetDirectoryName(xmlPath), texturePackerModel.ImagePath);
            if (File.Exists(spritesheetPath))
            {
                System.Drawing.Bitmap spritesheetBitmap = new System.Drawing.Bitmap(spritesheetPath);

                int index = 0;
                foreach (var sprite in texturePackerModel.Sprites)
                {
                    WaveEngine.Common.Math.Rectangle rectangle = new WaveEngine.Common.Math.Rectangle(sprite.X, sprite.Y, sprite.Width, sprite.Height);
                    string spriteName = System.IO.Path.GetFileNameWithoutExtension(sprite.Name);

                    SpriteSheetResource resource = new SpriteSheetResource
                    {
                        Index = index++,
                        Name = spriteName,
                        Rectangle = rectangle,
                    };

                    this.spriteSheet.Resources.Add(spriteName, resource);

                    // Save as PNG file in directory
                    var spriteBitmapRect = new System.Drawing.Rectangle(sprite.X, sprite.Y, sprite.Width, sprite.Height);
                    System.Drawing.Bitmap spriteBitmap = spritesheetBitmap.Clone(spriteBitmapRect, spritesheetBitmap.PixelFormat);

                    string destinationFile = FileUtils.PathCombine(this.spriteSheetDirectory, string.Format("{0}.png", spriteName));
                    spriteBitmap.Save(destinationFile);
                    spriteBitmap.Dispose();
                }

                spritesheetBitmap.Dispose();

                // Static makes the next Pack keep these rectangles, and the sheet size comes from
                // the XML instead of a repack.
                this.Static = true;
                this.spriteSheet.Width = texturePackerModel.Width;
                this.spriteSheet.Height = texturePackerModel.Height;
            }

            WaveEditorServices.MessengerService.Send(this.refreshMessage);
        }

        /// <summary>
        /// The messenger lets go of a destroyed list.
        /// </summary>
        protected override void OnDestroyed()
        {
            // Without this the messenger would still deliver selections to a destroyed list.
            WaveEditorServices.MessengerService.Unregister<SpriteSelectedMessage>(this);
            base.OnDestroyed();
        }

        /// <summary>
        /// Modal error shown when the XML cannot be deserialized.
        /// </summary>
        private void ShowTexturePackerError()
        {
            MessageDialog message = new MessageDialog(this.Toplevel as Gtk.Window, DialogFlags.Modal, MessageType.Error, ButtonsType.Cancel, "Error loading Texturepacker File");
            message.Run();
            message.Destroy();
        }

        /// <summary>
        /// A vertical box with the scrolling tree on top and a row of fixed-size buttons below it.
        /// Button icons load from paths under the application's base directory. ShowAll shows every
        /// child, then the hides after it take effect, and the panel itself stays hidden until
        /// something shows it.
        /// </summary>
        protected virtual void Build()
        {
            Stetic.Gui.Initialize(this);
            Stetic.BinContainer.Attach(this);
            this.Name = "WaveAssetViewer.SpriteListWidget";

            this.vbox1 = new Gtk.VBox();
            this.vbox1.Name = "vbox1";
            this.vbox1.Spacing = 6;

            this.GtkScrolledWindow = new Gtk.ScrolledWindow();
            this.GtkScrolledWindow.Name = "GtkScrolledWindow";
            this.GtkScrolledWindow.ShadowType = ShadowType.In;

            this.treeview1 = new Gtk.TreeView();
            this.treeview1.CanFocus = true;
            this.treeview1.Name = "treeview1";
            this.treeview1.Reorderable = true;
            this.GtkScrolledWindow.Add(this.treeview1);
            this.vbox1.Add(this.GtkScrolledWindow);
            Gtk.Box.BoxChild scrolledChild = (Gtk.Box.BoxChild)this.vbox1[this.GtkScrolledWindow];
            scrolledChild.Position = 0;

            this.hbox1 = new Gtk.HBox();
            this.hbox1.Name = "hbox1";
            this.hbox1.Spacing = 6;

            this.sortAsc = new Gtk.Button();
            Gtk.Tooltips tooltips = new Gtk.Tooltips();
            tooltips.SetTip(this.sortAsc, "Order ascending", "Order ascending");
            this.sortAsc.CanFocus = true;
            this.sortAsc.Name = "sortAsc";
            this.sortAsc.UseUnderline = true;
            Gtk.Image sortAscImage = new Gtk.Image();
            sortAscImage.Pixbuf = new Pixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Resources/Icons/sortAscend.png"));
            this.sortAsc.Image = sortAscImage;
            this.hbox1.Add(this.sortAsc);
            Gtk.Box.BoxChild sortAscChild = (Gtk.Box.BoxChild)this.hbox1[this.sortAsc];
            sortAscChild.Position = 0;
            sortAscChild.Expand = false;
            sortAscChild.Fill = false;

            this.sortDesc = new Gtk.Button();
            tooltips.SetTip(this.sortDesc, "Order descending", "Order descending");
            this.sortDesc.CanFocus = true;
            this.sortDesc.Name = "sortDesc";
            this.sortDesc.UseUnderline = true;
            Gtk.Image sortDescImage = new Gtk.Image();
            sortDescImage.Pixbuf = new Pixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Resources/Icons/sortDescend.png"));
            this.sortDesc.Image = sortDescImage;
            this.hbox1.Add(this.sortDesc);
            Gtk.Box.BoxChild sortDescChild = (Gtk.Box.BoxChild)this.hbox1[this.sortDesc];
            sortDescChild.Position = 1;
            sortDescChild.Expand = false;
            sortDescChild.Fill = false;

            this.texturePackerButton = new Gtk.Button();
            tooltips.SetTip(this.texturePackerButton, "Import TexturePacker file", "Import TexturePacker file");
            this.texturePackerButton.CanFocus = true;
            this.texturePackerButton.Name = "sortDesc1";
            this.texturePackerButton.UseUnderline = true;
            Gtk.Image texturePackerImage = new Gtk.Image();
            texturePackerImage.Pixbuf = new Pixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Resources/texturePacker.ico"));
            this.texturePackerButton.Image = texturePackerImage;
            this.hbox1.Add(this.texturePackerButton);
            Gtk.Box.BoxChild texturePackerChild = (Gtk.Box.BoxChild)this.hbox1[this.texturePackerButton];
            texturePackerChild.Position = 2;
            texturePackerChild.Expand = false;
            texturePackerChild.Fill = false;

            this.importButton = new Gtk.Button();
            this.importButton.CanFocus = true;
            this.importButton.Name = "importButton";
            this.importButton.UseUnderline = true;
            this.importButton.Label = Mono.Unix.Catalog.GetString("Add Sprites...");
            Gtk.Image importImage = new Gtk.Image();
            importImage.Pixbuf = Stetic.IconLoader.LoadIcon(this, "gtk-add", Gtk.IconSize.Menu);
            this.importButton.Image = importImage;
            this.hbox1.Add(this.importButton);
            Gtk.Box.BoxChild importChild = (Gtk.Box.BoxChild)this.hbox1[this.importButton];
            importChild.Position = 3;

            this.vbox1.Add(this.hbox1);
            Gtk.Box.BoxChild hboxChild = (Gtk.Box.BoxChild)this.vbox1[this.hbox1];
            hboxChild.Position = 1;
            hboxChild.Expand = false;
            hboxChild.Fill = false;

            this.Add(this.vbox1);
            if (this.Child != null)
            {
                this.Child.ShowAll();
            }

            // sortDesc starts hidden because the list starts ascending.
            this.sortDesc.Hide();
            // Hidden after ShowAll, so this button stays hidden until shown elsewhere.
            this.texturePackerButton.Hide();
            this.Hide();

            // Clicks are wired after the buttons exist; the sort buttons are wired in the
            // constructor.
            this.texturePackerButton.Clicked += this.OnImportClicked;
            this.importButton.Clicked += this.OnImportButtonClicked;
        }
    }
}
