using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Gdk;
using GLib;
using Gtk;
using OpenTK.Graphics;
using OpenTK.Platform;

namespace WaveAssetViewer.WaveIntegration
{
    /// <summary>
    /// An OpenGL-compatible widget, internal to the viewer.
    /// </summary>
    public abstract class OpenTKWidget : DrawingArea, IDisposable
    {
        protected GameApp gameApp;
        protected Stopwatch stopwatch;
        public bool IsInitialized;
        public bool isResized;
        /// <summary>
        /// Guards OnRenderFrame against re-entry if a render is requested while one is still
        /// running.
        /// </summary>
        public bool rendering;
        protected uint timerId;
        private IGraphicsContext graphicsContext;
        private IntPtr nsView;
        private Rectangle lastRectangle;
        private IWindowInfo windowInfo;
        /// <summary>
        /// Starts true so the first NSView update is skipped only when the view is visible and its
        /// rectangle is unchanged.
        /// </summary>
        private bool lastVisible = true;
        /// <summary>
        /// Multiplies the widget allocation into the engine's back-buffer size; 1.0 maps one widget
        /// pixel to one pixel.
        /// </summary>
        protected float scaleFactor;
        /// <summary>
        /// Declared but not read anywhere in this class.
        /// </summary>
        uint uniqueId = 1;
        /// <summary>
        /// Counts live contexts when OpenTK shares contexts, so global GL state is torn down only
        /// by the last one.
        /// </summary>
        private static int graphicsContextCount = 0;
        private static bool sharedContextInitialized = false;

        /// <summary>
        /// Event triggered when the widget has finished initializing.
        /// </summary>
        public event EventHandler<GameApp> Initialized;

        /// <summary>
        /// Called when a project has been loaded.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        protected abstract void OnProjectLoaded(object sender, EventArgs e);

        #region MAC

        private const string mac_libgdk_name = "libgdk-quartz-2.0.0.dylib";
        /// <summary>
        /// These Quartz and Objective-C imports are used only by UpdateNSView, which does nothing
        /// while nsView stays zero.
        /// </summary>
        [DllImport(mac_libgdk_name), System.Security.SuppressUnmanagedCodeSecurity]
        static extern IntPtr gdk_quartz_window_get_nswindow(IntPtr gdkDisplay);

        [DllImport(mac_libgdk_name), System.Security.SuppressUnmanagedCodeSecurity]
        static extern IntPtr gdk_quartz_window_get_nsview(IntPtr gdkDisplay);

        [DllImport(mac_libgdk_name), System.Security.SuppressUnmanagedCodeSecurity]
        static extern bool gdk_window_ensure_native(IntPtr handle);

        private const string mac_objc_name = "/usr/lib/libobjc.dylib";
        [DllImport(mac_objc_name, EntryPoint = "objc_msgSend"), System.Security.SuppressUnmanagedCodeSecurity]
        static extern IntPtr SendIntPtr(IntPtr receiver, IntPtr selector);

        [DllImport(mac_objc_name, EntryPoint = "objc_msgSend"), System.Security.SuppressUnmanagedCodeSecurity]
        static extern IntPtr SendIntPtr(IntPtr receiver, IntPtr selector, RectangleF rectangle1);

        [DllImport(mac_objc_name, EntryPoint = "sel_registerName"), System.Security.SuppressUnmanagedCodeSecurity]
        static extern IntPtr sel_registerName(string name);

        [DllImport(mac_objc_name, EntryPoint = "objc_msgSend"), System.Security.SuppressUnmanagedCodeSecurity]
        static extern void SendVoid(IntPtr receiver, IntPtr selector, IntPtr intPtr1);

        [DllImport(mac_objc_name, EntryPoint = "objc_msgSend"), System.Security.SuppressUnmanagedCodeSecurity]
        static extern void SendVoid(IntPtr receiver, IntPtr selector, bool bool1);

        [DllImport(mac_objc_name, EntryPoint = "objc_msgSend"), System.Security.SuppressUnmanagedCodeSecurity]
        static extern void SendVoid(IntPtr receiver, IntPtr selector, RectangleF rectangle1);

        /// <summary>
        /// Layout must match the native four-float rectangle passed through objc_msgSend, so field
        /// order matters.
        /// </summary>
        [Serializable]
        private struct RectangleF
        {
            public float X;
            public float Y;
            public float Width;
            public float Height;

            public RectangleF(float x, float y, float width, float height)
            {
                this.X = x;
                this.Y = y;
                this.Width = width;
                this.Height = height;
            }
        }

        #endregion

        #region Linux
        const string linux_libx11_name = "libX11.so.6";
        /// <summary>
        /// Imported by short name, unlike the other X11 imports, so it relies on the loader
        /// resolving libX11.
        /// </summary>
        [DllImport("libX11", EntryPoint = "XGetVisualInfo")]
        static extern IntPtr XGetVisualInfoInternal(IntPtr display, IntPtr vinfo_mask, ref XVisualInfo template, out int nitems);

        static IntPtr XGetVisualInfo(IntPtr display, OpenTKWidget.XVisualInfoMask vinfo_mask, ref XVisualInfo template, out int nitems)
        {
            // The native mask is pointer-sized, so the enum is widened through int to IntPtr.
            return XGetVisualInfoInternal(display, (IntPtr)(int)vinfo_mask, ref template, out nitems);
        }

        public enum XVisualClass
        {
            StaticGray,
            GrayScale,
            StaticColor,
            PseudoColor,
            TrueColor,
            DirectColor,
        }

        /// <summary>
        /// Field order and types mirror the native X visual info record, which XGetVisualInfo
        /// fills.
        /// </summary>
        private struct XVisualInfo
        {
            public IntPtr Visual;
            public IntPtr VisualID;
            public int Screen;
            public int Depth;
            public XVisualClass Class;
            public long RedMask;
            public long GreenMask;
            public long BlueMask;
            public int ColormapSize;
            public int BitsPerRgb;

            public override string ToString()
            {
                return String.Format("id ({0}), screen ({1}), depth ({2}), class ({3})",
                    VisualID, Screen, Depth, Class);
            }
        }

        [DllImport(linux_libx11_name), System.Security.SuppressUnmanagedCodeSecurity]
        static extern void XFree(IntPtr handle);

        const string linux_libgdk_x11_name = "libgdk-x11-2.0.so.0";
        [DllImport(linux_libgdk_x11_name), System.Security.SuppressUnmanagedCodeSecurity]
        static extern IntPtr gdk_x11_drawable_get_xid(IntPtr gdkDisplay);

        [DllImport(linux_libgdk_x11_name), System.Security.SuppressUnmanagedCodeSecurity]
        static extern IntPtr gdk_x11_display_get_xdisplay(IntPtr gdkDisplay);

        const int GLX_NONE = 0x0;
        const int GLX_USE_GL = 1;
        const int GLX_BUFFER_SIZE = 2;
        const int GLX_LEVEL = 3;
        const int GLX_RGBA = 4;
        const int GLX_DOUBLEBUFFER = 5;
        const int GLX_STEREO = 6;
        const int GLX_AUX_BUFFERS = 7;
        const int GLX_RED_SIZE = 8;
        const int GLX_GREEN_SIZE = 9;
        const int GLX_BLUE_SIZE = 10;
        const int GLX_ALPHA_SIZE = 11;
        const int GLX_DEPTH_SIZE = 12;
        const int GLX_STENCIL_SIZE = 13;
        const int GLX_ACCUM_RED_SIZE = 14;
        const int GLX_ACCUM_GREEN_SIZE = 15;
        const int GLX_ACCUM_BLUE_SIZE = 16;
        const int GLX_ACCUM_ALPHA_SIZE = 17;

        const string linux_libgl_name = "libGL.so.1";
        [DllImport(linux_libgl_name), System.Security.SuppressUnmanagedCodeSecurity]
        static extern IntPtr glXChooseVisual(IntPtr display, int screen, int[] attr);

        [System.Flags]
        internal enum XVisualInfoMask
        {
            No = 0x0,
            ID = 0x1,
            Screen = 0x2,
            Depth = 0x4,
            Class = 0x8,
            Red = 0x10,
            Green = 0x20,
            Blue = 0x40,
            ColormapSize = 0x80,
            BitsPerRGB = 0x100,
            All = 0x1FF,
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        public OpenTKWidget()
            : base()
        {
            IsInitialized = false;
            // GTK's own double buffering is turned off because the GL context swaps its own
            // buffers in Render.
            DoubleBuffered = false;
            this.scaleFactor = 1.0f;
        }

        /// <summary>
        /// Called when the widget is being destroyed from memory. Free up memory used by the graphics context.
        /// </summary>
        ~OpenTKWidget()
        {
            // From the finalizer only managed flags are touched; the context is released only by
            // an explicit Dispose.
            Dispose(false);
        }

        /// <summary>
        /// Gets the windows handler.
        /// </summary>
        /// <value>The windows handler.</value>
        public IntPtr WindowsHandler
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is minimized.
        /// </summary>
        /// <value><c>true</c> if this instance is minimized; otherwise, <c>false</c>.</value>
        public bool IsMinimized
        {
            get;
            set;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is disposed.
        /// </summary>
        /// <value><c>true</c> if this instance is disposed; otherwise, <c>false</c>.</value>
        public bool IsDisposed
        {
            get;
            private set;
        }

        #region Public Properties

        [System.ComponentModel.Browsable(true)]
        /// <summary>
        /// Gets or sets a value indicating whether this
        /// <see cref="OpenTKWidget">OpenTKWidget</see> has a single color buffer (true) or
        /// double color buffers (false).
        /// </summary>
        public bool SingleBuffer { get; set; }

        /// <summary>
        /// Gets or sets the minimum depth of the color buffers in bits per pixel.
        /// </summary>
        public int ColorBPP { get; set; }

        /// <summary>
        /// Gets or sets the minimum depth of the accumulation buffer in bits per pixel.
        /// </summary>
        public int AccumulatorBPP { get; set; }

        /// <summary>
        /// Gets or sets the minimum depth of the depth buffer in bits per pixel.
        /// </summary>
        public int DepthBPP { get; set; }

        /// <summary>
        /// Gets or sets the minimum depth of the stencil buffer in bits per pixel.
        /// </summary>
        public int StencilBPP { get; set; }

        /// <summary>
        /// Gets or sets the amount of samples in fullscreen antialiasing. Defaults to zero.
        /// </summary>
        public int Samples { get; set; }

        /// <summary>
        /// Gets or sets whether to use stereoscopic rendering.
        /// </summary>
        public bool Stereo { get; set; }
        #endregion

        /// <summary>
        /// Disposes the allocated resources of the widget.
        /// </summary>
        public override void Dispose()
        {
            // Finalization is suppressed first, so the context is not handled a second time after
            // explicit disposal.
            System.GC.SuppressFinalize(this);
            this.Dispose(true);
            base.Dispose();
        }

        /// <summary>
        /// Dispose the graphics context.
        /// </summary>
        /// <param name="disposing">If set to <c>true</c>, disposes the graphics context.</param>
        public virtual void Dispose(bool disposing)
        {
            if(disposing && this.graphicsContext != null)
            {
                // The context is made current so the shutdown code and the engine release their GL
                // objects on the right context.
                this.graphicsContext.MakeCurrent(windowInfo);
                this.OnShuttingDown();

                // With shared contexts, only the last widget to go raises the shutdown event and
                // allows a new widget to reload entry points.
                if(GraphicsContext.ShareContexts && Interlocked.Decrement(ref graphicsContextCount) == 0)
                {
                    OnGraphicsContextShuttingDown();
                    sharedContextInitialized = false;
                }

                this.graphicsContext.Dispose();
                // A second Dispose finds no context and repeats none of this.
                this.graphicsContext = null;
                this.IsDisposed = true;
            }
        }

        /// <summary>
        /// Event is raised when a new OpenGL context is created that requires loading with OpenTK.
        /// </summary>
        public static event EventHandler GraphicsContextInitialized;

        private static void OnGraphicsContextInitialized()
        {
            if(GraphicsContextInitialized != null)
            {
                GraphicsContextInitialized(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Event is raised when the OpenGL context is about to be shutdown. At this point, all non-shared OpenGL objects have been destroyed.
        /// </summary>
        public static event EventHandler GraphicsContextShuttingDown;

        private static void OnGraphicsContextShuttingDown()
        {
            if(GraphicsContextShuttingDown != null)
            {
                GraphicsContextShuttingDown(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Triggered when the widget has finished being initialized. This method is meant to be overriden, but always remember to
        /// try to invoke original methods inside derived methods.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        protected virtual void OnInitialized(object sender, global::WaveAssetViewer.Viewport.Game e)
        {
            // Back-buffer size comes from the widget allocation times scaleFactor; 400x300 at 2.0
            // gives 800x600.
            this.gameApp = new GameApp((int)(this.Allocation.Width * scaleFactor), (int)(this.Allocation.Height * scaleFactor));
            this.gameApp.Initialize();

            this.stopwatch = new Stopwatch();

            if(this.Initialized != null)
            {
                Initialized(this, this.gameApp);
            }
        }

        /// <summary>
        /// Called when the widget needs to be rendered. Can be used to render OpenGL.
        /// </summary>
        protected virtual void OnRenderFrame()
        {
            if(!this.rendering)
            {
                this.rendering = true;
                // Elapsed time is measured between frames: stop, read, then restart, so the first
                // frame gets zero.
                this.stopwatch.Stop();

                TimeSpan elapsedTime = this.stopwatch.Elapsed;
                this.stopwatch.Reset();
                this.stopwatch.Start();

                // Update always runs before Draw within one frame, with the same elapsed time.
                this.gameApp.Update(elapsedTime);
                this.gameApp.Draw(elapsedTime);

                this.rendering = false;
            }
        }

        /// <summary>
        /// Called when the Widget is destroying and its resources must be deleted.
        /// </summary>
        protected virtual void OnShuttingDown()
        {
            // The render timeout is removed before the game is disposed so Render is not called on
            // a disposed game.
            GLib.Source.Remove(this.timerId);
            WaveEditor.Core.WaveEditorServices.ProjectService.OnProjectLoaded -= this.OnProjectLoaded;
            this.gameApp.OnDeactivate();
            this.gameApp.Dispose();

        }

        /// <summary>
        /// Triggered when the widget is rendered.
        /// </summary>
        /// <returns><c>true</c>, if expose event was called, <c>false</c> otherwise.</returns>
        /// <param name="eventExpose">Event expose.</param>
        protected override bool OnExposeEvent(Gdk.EventExpose eventExpose)
        {
            // The context cannot be built inside the first expose, so it is created a short moment
            // later from the main loop.
            if(!this.IsInitialized)
            {
                GLib.Timeout.Add(10, this.CreateGraphicsContext);
                // Set right away so later exposes do not queue a second context creation.
                this.IsInitialized = true;
            }
            else if(this.graphicsContext != null)
            {
                this.graphicsContext.MakeCurrent(windowInfo);
            }

            bool result = base.OnExposeEvent(eventExpose);

            // Waits for the X server to finish pending requests before GL draws into the same
            // window.
            eventExpose.Window.Display.Sync();

            return result;
        }

        /// <summary>
        /// Creates a new graphics context for this widget.
        /// </summary>
        /// <returns><c>true</c>, if graphics context was created, <c>false</c> otherwise.</returns>
        public bool CreateGraphicsContext()
        {
            var gmode = GraphicsMode.Default;

            // Start from OpenTK's default mode, then fill in fallbacks below.
            SingleBuffer = gmode.Buffers == 1;
            ColorBPP = gmode.ColorFormat.BitsPerPixel;
            AccumulatorBPP = gmode.AccumulatorFormat.BitsPerPixel;
            DepthBPP = gmode.Depth;
            StencilBPP = gmode.Stencil;
            Samples = gmode.Samples;
            Stereo = gmode.Stereo;

            // A default mode with no colour depth falls back to 24-bit colour and, if also unset,
            // a 16-bit depth buffer.
            if(this.ColorBPP == 0)
            {
                ColorBPP = 24;

                if(DepthBPP == 0)
                {
                    DepthBPP = 16;
                }
            }

            var color_format = new ColorFormat(ColorBPP);
            var accum_format = new ColorFormat(AccumulatorBPP);

            int buffers = 2;

            if(SingleBuffer)
            {
                buffers--;
            }

            gmode = new GraphicsMode(color_format, DepthBPP, StencilBPP, Samples,
                accum_format, buffers, Stereo);

            // These calls reach X11 directly, so this path works only on GDK's X11 backend.
            IntPtr display = gdk_x11_display_get_xdisplay(this.Display.Handle);
            int screen = Screen.Number;
            IntPtr window = gdk_x11_drawable_get_xid(this.GdkWindow.Handle);
            IntPtr rootWindow = gdk_x11_drawable_get_xid(this.RootWindow.Handle);
            IntPtr visualInfoHandle;

            if(gmode.Index.HasValue)
            {
                // gmode was selected by GraphicsMode.ToolkitGraphicsModeSelector (this is the most common scenario)
                // Create a XVisualInfoHandle from the supplied XVisualID.
                XVisualInfo info = new XVisualInfo();
                info.VisualID = gmode.Index.Value;
                int dummy;
                // Passes only the ID bit, so X matches the visual by ID and ignores the other
                // template fields.
                visualInfoHandle = XGetVisualInfo(display, XVisualInfoMask.ID, ref info, out dummy);
            }
            else
            {
                visualInfoHandle = GetVisualInfo(display);
            }

            this.windowInfo = Utilities.CreateX11WindowInfo(display, screen, window, rootWindow, visualInfoHandle);
            // X allocates the visual info; it is freed once the window info has been built from
            // it.
            XFree(visualInfoHandle);

            this.graphicsContext = new GraphicsContext(gmode, windowInfo);
            this.graphicsContext.MakeCurrent(windowInfo);

            if(GraphicsContext.ShareContexts)
            {
                Interlocked.Increment(ref graphicsContextCount);

                // With shared contexts, GL entry points are loaded and the initialised event
                // raised only for the first context.
                if(!sharedContextInitialized)
                {
                    sharedContextInitialized = true;

                    ((IGraphicsContextInternal)graphicsContext).LoadAll();
                    OnGraphicsContextInitialized();
                }
            }
            else
            {
                ((IGraphicsContextInternal)graphicsContext).LoadAll();
                OnGraphicsContextInitialized();
            }

            // The engine is created only after the context is current, because the engine issues
            // GL calls when it starts.
            OnInitialized(this, null);

            //Run this timeout once every 16 milliseconds, it represents the fixed update problem step
            this.timerId = GLib.Timeout.Add(16, this.Render);
            // Returning false makes this one-shot timeout stop after it runs once.
            return false;
        }

        private IntPtr GetVisualInfo(IntPtr display)
        {
            try
            {
                // Zero-terminated list of GLX attribute and value pairs, given to glXChooseVisual
                // when OpenTK gave no visual ID.
                int[] attributes = AttributeList.ToArray();
                return glXChooseVisual(display, Screen.Number, attributes);
            }
            catch(DllNotFoundException e)
            {
                throw new DllNotFoundException("OpenGL dll not found!", e);
            }
            catch(EntryPointNotFoundException e)
            {
                throw new EntryPointNotFoundException("Glx entry point not found!", e);
            }
        }

        private List<int> AttributeList
        {
            get
            {
                List<int> attributes = new List<int>(24);
                attributes.Add(GLX_RGBA);
                if(!this.SingleBuffer)
                {
                    attributes.Add(GLX_DOUBLEBUFFER);
                }
                if(this.Stereo)
                {
                    attributes.Add(GLX_STEREO);
                }
                attributes.Add(GLX_RED_SIZE);
                // Colour bits are split evenly over four channels: 24 bits asks for at least 6 per
                // channel.
                attributes.Add(this.ColorBPP / 4);
                attributes.Add(GLX_GREEN_SIZE);
                attributes.Add(this.ColorBPP / 4);
                attributes.Add(GLX_BLUE_SIZE);
                attributes.Add(this.ColorBPP / 4);
                attributes.Add(GLX_ALPHA_SIZE);
                attributes.Add(this.ColorBPP / 4);
                attributes.Add(GLX_DEPTH_SIZE);
                attributes.Add(this.DepthBPP);
                attributes.Add(GLX_STENCIL_SIZE);
                attributes.Add(this.StencilBPP);
                attributes.Add(GLX_ACCUM_RED_SIZE);
                attributes.Add(this.AccumulatorBPP / 4);
                attributes.Add(GLX_ACCUM_GREEN_SIZE);
                attributes.Add(this.AccumulatorBPP / 4);
                attributes.Add(GLX_ACCUM_BLUE_SIZE);
                attributes.Add(this.AccumulatorBPP / 4);
                attributes.Add(GLX_ACCUM_ALPHA_SIZE);
                attributes.Add(this.AccumulatorBPP / 4);
                // glXChooseVisual requires this terminator.
                attributes.Add(GLX_NONE);
                return attributes;
            }
        }

        /// <summary>
        /// Renders the scene, by invoking the OpenGL buffer swapping and the game rendering itself. Triggers
        /// <see cref="OnRenderFrame"/> as appropriate.
        /// </summary>
        /// <returns><c>true</c> to continue listening for render events, <c>false</c> otherwise.</returns>
        public virtual bool Render()
        {
            this.OnRenderFrame();
            this.graphicsContext.SwapBuffers();

            // Returning true keeps the 16 ms GLib timeout repeating.
            return true;
        }

        /// <summary>
        /// Triggered when the widget is configured.
        /// </summary>
        /// <returns><c>true</c>, if configure event was used, <c>false</c> otherwise.</returns>
        /// <param name="evnt">Evnt.</param>
        protected override bool OnConfigureEvent(Gdk.EventConfigure evnt)
        {
            bool result = base.OnConfigureEvent(evnt);

            if(this.graphicsContext != null)
            {
                // The context is refreshed on every configure so its drawable follows the new
                // size.
                this.graphicsContext.Update(windowInfo);
            }

            // Sizes of one pixel or less, seen while the widget is still being laid out, are not
            // sent to the engine.
            if(this.gameApp != null && evnt.Width > 1 && evnt.Height > 1)
            {
                this.gameApp.ResizeScreen((int)(evnt.Width * this.scaleFactor), (int)(evnt.Height * this.scaleFactor));
            }

            return result;
        }

        private bool UpdateNSView()
        {
            if(this.nsView == IntPtr.Zero)
            {
                return false;
            }

            bool visible = this.IsDrawable;
            Rectangle rect = this.Allocation;

            // The native view is only touched when visibility or the allocation actually changed.
            if(lastVisible == visible && rect == lastRectangle)
            {
                return false;
            }

            lastRectangle = rect;
            lastVisible = visible;

            // Objective-C messages: the view is hidden when the widget is not drawable and moved
            // to the GTK allocation.
            SendVoid(this.nsView, sel_registerName("setHidden:"), !visible);
            SendVoid(this.nsView, sel_registerName("setFrame:"), new RectangleF(rect.X, rect.Y, rect.Width, rect.Height));

            if(this.graphicsContext != null)
            {
                this.graphicsContext.Update(windowInfo);
            }

            return true;
        }
    }
}
