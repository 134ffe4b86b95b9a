// Stand-in for the engine's graphics types: textures, transforms, cameras, layers, sprites,
// models, materials and UI images. Nothing is drawn; assets read only the sizes they report.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Managers;
using WaveEngine.Framework.UI;

namespace WaveEngine.Common.Graphics
{
    [Flags]
    public enum ClearFlags
    {
        Target = 1,
        Depth = 2,
        Stencil = 4,
        DepthAndStencil = Depth | Stencil,
        All = Target | Depth | Stencil,
    }

    public enum AddressMode
    {
        LinearClamp,
        LinearWrap,
    }

    public enum PixelFormat
    {
        R8G8B8A8_UNorm,
    }

    public enum CullMode
    {
        None,
        CullClockwiseFace,
        CullCounterClockwiseFace,
    }

    public class Viewport
    {
    }

    /// <summary>An off-screen target: width x height colours, cleared by the camera drawing into it.</summary>
    public class RenderTarget
    {
        public RenderTarget(int width, int height)
        {
            this.Width = width;
            this.Height = height;
            this.Data = new Color[width * height];
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        internal Color[] Data { get; private set; }

        internal void Clear(Color color)
        {
            for (int i = 0; i < this.Data.Length; i++)
            {
                this.Data[i] = color;
            }
        }
    }
}

namespace WaveEngine.Framework.Graphics
{
    public class Texture2D
    {
        /// <summary>Reads the pixel size of an image file.</summary>
        public Texture2D(string path)
        {
            // Only the width and height are read here, and no pixel data is kept, unlike an engine
            // texture, which holds its pixels so they can be drawn.
            using (var stream = File.OpenRead(path))
            using (var image = System.Drawing.Image.FromStream(stream, false, false))
            {
                this.Width = image.Width;
                this.Height = image.Height;
            }
        }

        internal Texture2D(int width, int height)
        {
            this.Width = width;
            this.Height = height;
        }

        public int Width { get; private set; }

        public int Height { get; private set; }
    }

    /// <summary>A cube map read from a folder of face images (posx, negx, posy, negy, posz, negz).</summary>
    public class TextureCube
    {
        public TextureCube(string path)
        {
            var face = Directory.GetFiles(path, "posx.*").FirstOrDefault();
            this.Size = face != null ? new Texture2D(face).Width : 0;
        }

        public int Size { get; private set; }
    }

    /// <summary>A font whose glyph atlas is the exported image.</summary>
    public class SpriteFont
    {
        public SpriteFont(string path)
        {
            this.FontTexture = new Texture2D(path);
        }

        public Texture2D FontTexture { get; private set; }
    }

    public class RenderState
    {
        public CullMode CullMode { get; set; } = CullMode.CullCounterClockwiseFace;
    }

    public abstract class Layer
    {
        protected RenderState renderState = new RenderState();

        protected Layer(RenderManager renderManager)
        {
        }

        /// <summary>
        /// The body is empty here, so a layer sets nothing up. In the engine, SetDevice applies the
        /// layer's render state to the graphics device before that layer's drawables are drawn.
        /// </summary>
        protected virtual void SetDevice()
        {
        }

        internal void Apply() => this.SetDevice();
    }

    public class OpaqueLayer : Layer
    {
        public OpaqueLayer(RenderManager renderManager)
            : base(renderManager)
        {
        }
    }

    public class AlphaLayer : Layer
    {
        public AlphaLayer(RenderManager renderManager)
            : base(renderManager)
        {
        }
    }

    public class GUILayer : Layer
    {
        public GUILayer(RenderManager renderManager)
            : base(renderManager)
        {
        }
    }

    public static class DefaultLayers
    {
        public static readonly Type Opaque = typeof(OpaqueLayer);
        public static readonly Type Alpha = typeof(AlphaLayer);
    }

    public class Transform2D : Component
    {
        public float LocalX { get; set; }

        public float LocalY { get; set; }

        /// <summary>
        /// X and Y always equal LocalX and LocalY here because no parent transform is applied. In
        /// the engine they are world coordinates, which differ from the local ones when the entity
        /// has a parent.
        /// </summary>
        public float X
        {
            get => this.LocalX;
            set => this.LocalX = value;
        }

        public float Y
        {
            get => this.LocalY;
            set => this.LocalY = value;
        }

        public float LocalXScale { get; set; } = 1;

        public float LocalYScale { get; set; } = 1;

        /// <summary>
        /// XScale and YScale mirror the local scales for the same reason as X and Y: no parent
        /// scale is combined in.
        /// </summary>
        public float XScale
        {
            get => this.LocalXScale;
            set => this.LocalXScale = value;
        }

        public float YScale
        {
            get => this.LocalYScale;
            set => this.LocalYScale = value;
        }

        public Vector2 LocalPosition
        {
            get => new Vector2(this.LocalX, this.LocalY);
            set
            {
                this.LocalX = value.X;
                this.LocalY = value.Y;
            }
        }

        public Vector2 Origin { get; set; }

        public float DrawOrder { get; set; }
    }

    /// <summary>Position and Euler rotation; a LookAt keeps the forward direction it was given.</summary>
    public class Transform3D : Component
    {
        private Vector3 forward = new Vector3(0, 0, -1);

        public Vector3 LocalPosition { get; set; }

        public Vector3 LocalRotation { get; set; }

        public Vector3 Scale { get; set; } = Vector3.One;

        public Vector3 Position
        {
            get => this.LocalPosition;
            set => this.LocalPosition = value;
        }

        public Vector3 Rotation
        {
            get => this.LocalRotation;
            set => this.LocalRotation = value;
        }

        /// <summary>
        /// Only the position and the LookAt direction go into this matrix. LocalRotation and Scale
        /// are ignored, unlike the engine, whose world transform combines scale, rotation and
        /// translation. For example, position (1, 2, 3) looking toward (1, 2, 0) gives forward (0,
        /// 0, -1), so M31..M33 become (0, 0, 1), and Matrix.Forward reads (0, 0, -1) back.
        /// </summary>
        public Matrix WorldTransform
        {
            get
            {
                var matrix = Matrix.CreateTranslation(this.Position.X, this.Position.Y, this.Position.Z);
                matrix.M31 = -this.forward.X;
                matrix.M32 = -this.forward.Y;
                matrix.M33 = -this.forward.Z;
                return matrix;
            }
        }

        /// <summary>
        /// Only the private forward vector changes here, and LocalRotation stays as it was, whereas
        /// the engine's LookAt turns the transform's rotation toward the target. When the target
        /// equals the position, the length is zero and the previous forward is kept.
        /// </summary>
        public void LookAt(Vector3 target)
        {
            var direction = target - this.Position;
            if (direction.Length() > 0)
            {
                direction.Normalize();
                this.forward = direction;
            }
        }
    }

    public abstract class Camera : Component
    {
        public Color BackgroundColor { get; set; } = Color.Gray;

        public ClearFlags ClearFlags { get; set; } = ClearFlags.All;

        public RenderTarget RenderTarget { get; set; }

        public Entity Entity => this.Owner;

        public Transform3D Transform => this.Owner?.FindComponent<Transform3D>();
    }

    public class Camera2D : Camera
    {
        /// <summary>Places the camera at the centre of its scene's virtual screen.</summary>
        public void CenterScreen()
        {
            var transform = this.Owner?.FindComponent<Transform2D>();
            var screen = this.Owner?.Scene?.VirtualScreenManager;
            if (transform != null && screen != null)
            {
                transform.LocalPosition = new Vector2(screen.VirtualWidth / 2, screen.VirtualHeight / 2);
            }
        }
    }

    public class Camera3D : Camera
    {
        public float FieldOfView { get; set; } = MathHelper.PiOver2 / 2;

        public Vector3 UpVector { get; set; } = Vector3.UnitY;
    }

    public abstract class Material
    {
    }

    public class MaterialsMap : Component
    {
        public MaterialsMap(Material material)
        {
            this.DefaultMaterial = material;
        }

        public Material DefaultMaterial { get; private set; }
    }

    public class DirectionalLightProperties : Component
    {
        public Color Color { get; set; } = Color.White;

        public float Intensity { get; set; } = 1;
    }
}

namespace WaveEngine.Framework.Resources
{
    public static class StaticResources
    {
        public static Texture2D WhitePixel { get; } = new Texture2D(1, 1);
    }
}

namespace WaveEngine.Framework.UI
{
    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right,
    }

    public enum VerticalAlignment
    {
        Top,
        Center,
        Bottom,
    }
}

namespace WaveEngine.Framework.Physics2D
{
    public class RectangleCollider2D : Component
    {
    }
}

namespace WaveEngine.Framework.Physics3D
{
    public class BoxCollider3D : Component
    {
    }
}

namespace WaveEngine.Components.Cameras
{
    public class FixedCamera2D : Camera2D
    {
        protected Entity entity;

        public FixedCamera2D(string name)
            : this(name, Vector2.Zero)
        {
        }

        public FixedCamera2D(string name, Vector2 position)
        {
            this.entity = new Entity(name).AddComponent(new Transform2D { LocalPosition = position }).AddComponent(this);
        }
    }

    public class FixedCamera3D : Camera3D
    {
        protected Entity entity;

        public FixedCamera3D(string name, Vector3 position, Vector3 lookAt)
        {
            var transform = new Transform3D { Position = position };
            transform.LookAt(lookAt);
            this.entity = new Entity(name).AddComponent(transform).AddComponent(this);
        }
    }
}

namespace WaveEngine.Components.Graphics2D
{
    public class Sprite : Component
    {
        public Sprite(Texture2D texture)
        {
            this.Texture = texture;
        }

        /// <summary>A sprite of an image file, relative to the program's folder.</summary>
        public Sprite(string path)
        {
            string fullPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
            this.Texture = File.Exists(fullPath) ? new Texture2D(fullPath) : null;
        }

        public Texture2D Texture { get; private set; }

        public Color TintColor { get; set; } = Color.White;
    }

    public class SpriteRenderer : Drawable
    {
        public SpriteRenderer()
            : this(DefaultLayers.Alpha, AddressMode.LinearClamp)
        {
        }

        /// <summary>
        /// addressMode is ignored here, while the engine uses it as the sampler mode that the
        /// sprite's texture is drawn with.
        /// </summary>
        public SpriteRenderer(Type layerType, AddressMode addressMode)
        {
            this.LayerType = layerType;
        }

        public Type LayerType { get; private set; }
    }

    /// <summary>One sprite of an exported sheet; an Animation2D on the entity moves it along the sheet.</summary>
    public class SpriteAtlas : Component
    {
        public SpriteAtlas(string sheetPath, string spriteName)
        {
            this.SheetPath = sheetPath;
            this.SpriteName = spriteName;
        }

        public string SheetPath { get; private set; }

        public string SpriteName { get; set; }
    }

    public class SpriteAtlasRenderer : SpriteRenderer
    {
        public SpriteAtlasRenderer(Type layerType, AddressMode addressMode)
            : base(layerType, addressMode)
        {
        }
    }

    public class BorderRenderer : Drawable
    {
        public BorderRenderer(Color color)
        {
            this.Color = color;
        }

        public Color Color { get; private set; }
    }
}

namespace WaveEngine.Components.Graphics3D
{
    /// <summary>A mesh; its bounding box spans the vertices of an OBJ file, a unit box for other formats.</summary>
    public class Model : Component
    {
        public Model(string path)
        {
            this.BoundingBox = ReadBounds(path);
        }

        private Model(BoundingBox bounds)
        {
            this.BoundingBox = bounds;
        }

        public BoundingBox BoundingBox { get; private set; }

        /// <summary>
        /// The tessellation argument is ignored, and no mesh is built. The result is only a
        /// bounding box of side 2 × radius centred on the origin, unlike the engine, which
        /// generates sphere geometry.
        /// </summary>
        public static Model CreateSphere(float radius, int tessellation) =>
            new Model(new BoundingBox(new Vector3(-radius), new Vector3(radius)));

        private static BoundingBox ReadBounds(string path)
        {
            var unit = new BoundingBox(new Vector3(-0.5f), new Vector3(0.5f));
            if (!string.Equals(Path.GetExtension(path), ".obj", StringComparison.OrdinalIgnoreCase))
            {
                return unit;
            }

            var vertices = File.ReadLines(path)
                .Select(l => l.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                .Where(p => p.Length >= 4 && p[0] == "v")
                .Select(p => new Vector3(Parse(p[1]), Parse(p[2]), Parse(p[3])))
                .ToList();
            if (vertices.Count == 0)
            {
                return unit;
            }

            return new BoundingBox(
                new Vector3(vertices.Min(v => v.X), vertices.Min(v => v.Y), vertices.Min(v => v.Z)),
                new Vector3(vertices.Max(v => v.X), vertices.Max(v => v.Y), vertices.Max(v => v.Z)));
        }

        private static float Parse(string value) => float.Parse(value, CultureInfo.InvariantCulture);
    }

    public class SkinnedModel : Model
    {
        public SkinnedModel(string path)
            : base(path)
        {
        }
    }

    public class ModelRenderer : Drawable
    {
    }

    public class SkinnedModelRenderer : Drawable
    {
    }

    public class Skybox : Drawable
    {
        public Skybox(string cubeMapPath)
        {
            this.CubeMapPath = cubeMapPath;
        }

        public string CubeMapPath { get; private set; }
    }
}

namespace WaveEngine.Materials
{
    public class StandardMaterial : Material
    {
        public StandardMaterial(Color diffuseColor, Type layerType)
        {
            this.DiffuseColor = diffuseColor;
            this.LayerType = layerType;
        }

        public Color DiffuseColor { get; set; }

        public Color AmbientColor { get; set; }

        public Type LayerType { get; private set; }
    }

    public class EnvironmentMaterial : Material
    {
        public bool LightingEnabled { get; set; }

        public TextureCube Environment { get; set; }

        public float EnvironmentAmount { get; set; }
    }
}

namespace WaveEngine.Components.UI
{
    /// <summary>A UI image showing a render target.</summary>
    public class Image : BaseDecorator
    {
        public Image(string name, RenderTarget renderTarget)
        {
            this.RenderTarget = renderTarget;
            this.Entity = new Entity(name).AddComponent(new Transform2D());
        }

        public RenderTarget RenderTarget { get; private set; }

        public HorizontalAlignment HorizontalAlignment { get; set; }

        public VerticalAlignment VerticalAlignment { get; set; }
    }
}
