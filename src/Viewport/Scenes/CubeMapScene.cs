/*
 * Shows a cube map texture two ways: reflected on an environment-mapped sphere at the origin, and
 * as a skybox attached to an orbiting custom camera. SceneType is a flag set, and assigning it
 * reapplies visibility; both flags are on after creation. For the thumbnail the scene is
 * rearranged by hand and then restored, with the camera's own orbit behavior putting the view back
 * on its next commit.
 */
namespace WaveAssetViewer.Viewport.Scenes
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using WaveAssetViewer.Viewport.Entities;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Math;
    using WaveEngine.Components.Cameras;
    using WaveEngine.Components.Graphics3D;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;
    using WaveEngine.Materials;

    /// <summary>
    /// CubeMap storate scene.
    /// </summary>
    public class CubeMapScene : AAssetScene
    {
        private TextureCube texture;
        private CustomCamera camera;
        private Entity sphere;
        private Skybox skybox;
        private CubeMapVisualization sceneType;
        /// <summary>
        /// Path of the first export output, also handed to the skybox; it stays null when there are
        /// no outputs.
        /// </summary>
        private string texturePath;

        /// <summary>
        /// Initializes a new instance of the <see cref="CubeMapScene"/> class.
        /// </summary>
        public CubeMapScene()
        {
        }

        /// <inheritdoc />
        protected override bool HasThumbnail
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets or sets which elements of the scene are visible.
        /// </summary>
        public CubeMapVisualization SceneType
        {
            get
            {
                return this.sceneType;
            }

            set
            {
                this.sceneType = value;
                this.UpdateVisibility();
            }
        }

        /// <inheritdoc />
        protected override void CreateScene()
        {
            base.CreateScene();

            // Clearing only depth and stencil keeps the color already drawn this frame by earlier
            // scenes in the context.
            this.camera = new CustomCamera("Camera3D", new Vector3(0, 2, 4), Vector3.Zero)
            {
                ClearFlags = ClearFlags.DepthAndStencil,
            };

            // With no outputs, the sphere material gets a null environment and the skybox a null
            // path.
            if (this.ExportInfo.Outputs.Count > 0)
            {
                this.texturePath = this.ExportInfo.Outputs.First().Path;
                this.texture = this.Assets.LoadAsset<TextureCube>(this.texturePath);
            }
            else
            {
                this.texture = null;
            }

            this.EntityManager.Add(this.camera);

            this.CreateSphere();
            this.CreateSkyBox();

            // Assigned through the property so UpdateVisibility runs; this needs the sphere and
            // skybox created just above.
            this.SceneType = CubeMapVisualization.Sphere | CubeMapVisualization.Skybox;
        }

        private void UpdateVisibility()
        {
            // Everything is hidden first and each flag turns its part back on. Sphere alone leaves
            // the skybox hidden and the sphere active and visible. The sphere is also deactivated,
            // while the skybox is only hidden.
            this.sphere.IsActive = false;
            this.sphere.IsVisible = false;

            this.skybox.IsVisible = false;

            if ((this.sceneType & CubeMapVisualization.Sphere) == CubeMapVisualization.Sphere)
            {
                this.sphere.IsActive = true;
                this.sphere.IsVisible = true;
            }

            if ((this.sceneType & CubeMapVisualization.Skybox) == CubeMapVisualization.Skybox)
            {
                this.skybox.IsVisible = true;
            }
        }

        private void CreateSkyBox()
        {
            this.skybox = new Skybox(this.texturePath);
            this.camera.Entity.AddComponent(this.skybox);
        }

        private void CreateSphere()
        {
            var material = new EnvironmentMaterial() { LightingEnabled = false, Environment = this.texture, EnvironmentAmount = 1 };

            this.sphere = new Entity("sphereEntity")
                    .AddComponent(new Transform3D())
                    .AddComponent(Model.CreateSphere(1f, 32))
                    .AddComponent(new MaterialsMap(material))
                    .AddComponent(new ModelRenderer());
            this.EntityManager.Add(this.sphere);
        }

        protected override void Start()
        {
            base.Start();

            // Replaces the behavior's orbit distance with 2 and targets the origin; both take
            // effect on the camera's next commit.
            this.camera.Zoom(2f);
            this.camera.LookAt = Vector3.Zero;
        }

        /// <summary>
        /// The preview takes back what PrepareThumbnailRender changed: the camera's orbit, the
        /// sphere's size and the skybox.
        /// </summary>
        public override async Task<byte[]> CreateThumbnail()
        {
            var thumbnail = await base.CreateThumbnail();
            // A zero delta changes no angle but marks the camera dirty, so the next update puts
            // back the position that PrepareThumbnailRender overwrote.
            this.camera.Orbit(Vector2.Zero);
            this.sphere.FindComponent<Transform3D>().Scale = Vector3.One;
            // Reapplies SceneType, which shows the skybox again if its flag is set.
            this.UpdateVisibility();
            return thumbnail;
        }

        /// <summary>
        /// Moves the camera by hand, enlarges the sphere to scale 2 and hides the skybox, for the
        /// thumbnail only: CreateThumbnail undoes it.
        /// </summary>
        protected override void PrepareThumbnailRender()
        {
            // Edits the camera component directly rather than going through the orbit behavior, so
            // this placement lasts only until the behavior next commits.
            var camera = this.camera.Entity.FindComponent<Camera>(false);
            camera.BackgroundColor = Color.Transparent;
            camera.Transform.Position = new Vector3(0, 2, 2);
            camera.Transform.LookAt(Vector3.Zero);

            this.sphere.FindComponent<Transform3D>().Scale = new Vector3(2);
            this.skybox.IsVisible = false;
        }
    }
}
