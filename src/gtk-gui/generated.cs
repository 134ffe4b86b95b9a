// Designer support that the widgets' Build methods call.
namespace Stetic
{
    internal class Gui
    {
        /// <summary>The widgets use stock and file icons only, so there is nothing to register.</summary>
        internal static void Initialize(Gtk.Widget iconRenderer)
        {
        }
    }

    internal class IconLoader
    {
        /// <summary>
        /// Looks the icon up in the widget's theme; a blank pixbuf of the icon's size stands in
        /// where the theme has none.
        /// </summary>
        public static Gdk.Pixbuf LoadIcon(Gtk.Widget widget, string name, Gtk.IconSize size)
        {
            Gdk.Pixbuf res = widget.RenderIcon(name, size, null);
            if (res != null)
            {
                return res;
            }

            int sz;
            int sy;
            global::Gtk.Icon.SizeLookup(size, out sz, out sy);
            try
            {
                return Gtk.IconTheme.Default.LoadIcon(name, sz, 0);
            }
            catch (System.Exception)
            {
                Gdk.Pixbuf blank = new Gdk.Pixbuf(Gdk.Colorspace.Rgb, true, 8, sz, sz);
                blank.Fill(0);
                return blank;
            }
        }
    }

    internal class BinContainer
    {
        private Gtk.Widget child;

        /// <summary>
        /// Hands the Bin's size request and allocation on to its child, which a plain Gtk.Bin
        /// does not do.
        /// </summary>
        public static BinContainer Attach(Gtk.Bin bin)
        {
            BinContainer bc = new BinContainer();
            bin.SizeRequested += new Gtk.SizeRequestedHandler(bc.OnSizeRequested);
            bin.SizeAllocated += new Gtk.SizeAllocatedHandler(bc.OnSizeAllocated);
            bin.Added += new Gtk.AddedHandler(bc.OnAdded);
            return bc;
        }

        private void OnSizeRequested(object sender, Gtk.SizeRequestedArgs args)
        {
            if (this.child != null)
            {
                args.Requisition = this.child.SizeRequest();
            }
        }

        private void OnSizeAllocated(object sender, Gtk.SizeAllocatedArgs args)
        {
            if (this.child != null)
            {
                this.child.Allocation = args.Allocation;
            }
        }

        private void OnAdded(object sender, Gtk.AddedArgs args)
        {
            this.child = args.Widget;
        }
    }
}
