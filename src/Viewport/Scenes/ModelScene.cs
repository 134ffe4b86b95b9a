/*
 * Builds a 3D preview of an exported model asset: two directional lights, and a model entity that
 * is skinned and animated when the asset exports animations and static otherwise, nested two
 * levels under a pivot that carries RotatingBehavior. CreateScene only builds these entities.
 * Start then reads the model's bounding box, centres the model on its parent, places the camera
 * from the box size, registers the play, stop and frame handlers and announces the animation
 * component. The isAnimated flag is set once in CreateScene and gates every playback method. Play
 * keeps isPlaying with the last range in min and max to choose between resuming and restarting.
 */
using System.Linq;
using WaveAssetViewer.Viewport.Components;
using WaveEngine.Common;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Components.Animation;
using WaveEngine.Components.Cameras;
using WaveEngine.Components.Graphics3D;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Models.Assets;
using WaveEditor.Exporter.Utils;
using WaveEngine.Framework.Physics3D;
using WaveEngine.Framework.Resources;
using WaveEngine.Materials;
using WaveAssetViewer.Viewport.Commands;
using WaveEngine.Framework.Models.Profiles;
using WaveEditor.Core;

namespace WaveAssetViewer.Viewport.Scenes
{
    public class ModelScene : AAssetScene
    {
        /// <summary>
        /// The innermost entity of the pivot hierarchy; PrepareThumbnailRender climbs two parents
        /// from it to reach the pivot.
        /// </summary>
        private Entity modelEntity;
        private FixedCamera3D camera;
        private ModelProfileModel profile;
        private Animation3D animation;
        /// <summary>
        /// Copied from the asset's ExportAnimations flag; it decides which model component was
        /// added and whether playback commands do anything.
        /// </summary>
        private bool isAnimated;
        private int currentFrame;
        private bool isPlaying;
        /// <summary>
        /// Range last passed to Play; together with isPlaying it decides whether the next Play
        /// resumes or restarts.
        /// </summary>
        private int min;
        private int max;
        private Vector3 initPosition;
        /// <summary>
        /// A quarter turn about Y, set in Start and used both as the model's rotation and in its
        /// centring offset.
        /// </summary>
        private Vector3 initRotation;

        public ModelScene()
        {
        }

        protected override bool HasThumbnail
        {
            get { return true; }
        }

        protected override void CreateScene()
        {
            base.CreateScene();

            // The scene expects a ModelAssetModel with at least one profile.
            ModelAssetModel modelAsset = this.ExportInfo.AssetInfo.Asset as ModelAssetModel;
            profile = modelAsset.Profiles[0] as ModelProfileModel;

            // The single material handed to MaterialsMap in both branches below, white with a dim
            // grey ambient term.
            StandardMaterial material = new StandardMaterial(Color.White, DefaultLayers.Opaque)
            {
                AmbientColor = new WaveEngine.Common.Graphics.Color(0.2f, 0.2f, 0.2f)
            };

            // These vectors are assigned to Transform3D.Rotation, so they act as rotation angles
            // rather than directions; the second is the negation of the first, and its light is a
            // quarter as strong (0.5 against 2).
            Vector3 lightDirection = new Vector3(1, 0.2f, 1);
            Vector3 lightDirection2 = new Vector3(-1, -0.2f, -1);

            Entity light1 = new Entity("light1")
                                .AddComponent(new Transform3D() { Rotation = lightDirection })
                                .AddComponent(new DirectionalLightProperties()
                                {
                                    Color = Color.White,
                                    Intensity = 2
                                });

            Entity light2 = new Entity("light2")
                                .AddComponent(new Transform3D() { Rotation = lightDirection2 })
                                .AddComponent(new DirectionalLightProperties()
                                {
                                    Color = Color.White,
                                    Intensity = .5f
                                });


            this.EntityManager.Add(light1);
            this.EntityManager.Add(light2);

            isAnimated = modelAsset.ExportAnimations;
            isPlaying = false;

            if (this.isAnimated)
            {
                // When animated, the first export output is read as the skinned model and the last
                // as its animation, so the export must list them in that order.
                this.animation = new Animation3D(this.ExportInfo.Outputs.Last().Path);

                this.modelEntity = new Entity("model")
                    .AddComponent(new Transform3D())
                    .AddComponent(new BoxCollider3D())
                    .AddComponent(new SkinnedModel(this.ExportInfo.Outputs.First().Path))
                    .AddComponent(this.animation)
                    .AddComponent(new MaterialsMap(material))
                    .AddComponent(new SkinnedModelRenderer());
            }
            else
            {
                this.modelEntity = new Entity("model")
                    .AddComponent(new Transform3D())
                    .AddComponent(new Model(this.ExportInfo.Outputs.First().Path))
                    .AddComponent(new MaterialsMap(material))
                    .AddComponent(new ModelRenderer());
            }

            // The hierarchy is pivot, then a plain Transform3D entity, then the model;
            // PrepareThumbnailRender reaches the pivot through modelEntity.Parent.Parent, so this
            // depth must stay.
            var pivot = new Entity()
                .AddComponent(new Transform3D())
                .AddComponent(new Components.RotatingBehavior())
                .AddChild(new Entity()
                .AddComponent(new Transform3D())
                .AddChild(this.modelEntity));
            this.EntityManager.Add(pivot);
        }

        protected override void Start()
        {
            base.Start();

            BoundingBox bounds;
            // The bounds come from whichever model component CreateScene added, matching
            // isAnimated.
            if (isAnimated)
            {
                bounds = this.modelEntity.FindComponent<SkinnedModel>().BoundingBox;
            }
            else
            {
                bounds = this.modelEntity.FindComponent<Model>().BoundingBox;
            }

            // The camera distance is the box diagonal. For Min (0,0,0) and Max (2,2,2): middle is
            // (1,1,1), distance is sqrt(12) ≈ 3.46, and the camera sits at 1.5 × 3.46 ≈ 5.2 along
            // X plus middle, at (6.2, 1, 1).
            Vector3 middle = (bounds.Max + bounds.Min) * 0.5f;
            float distance = (bounds.Max - bounds.Min).Length();
            Vector3 cameraPos = new Vector3(1.5f, 0f, 0f) * distance + middle;
            this.initRotation = new Vector3(0, MathHelper.PiOver2, 0);
            Transform3D modelTransform = this.modelEntity.FindComponent<Transform3D>();
            // The model is turned before it is moved, so the offset is -middle turned the same way:
            // that centres the model on its parent, so the pivot rotates it about its own centre
            // and the camera can look at the origin.
            modelTransform.LocalPosition = -(Matrix.CreateTranslation(middle.X, middle.Y, middle.Z) * Matrix.CreateRotationY(this.initRotation.Y)).Translation;
            modelTransform.Rotation = initRotation;

            // The camera looks at the world origin, where the centring below puts the model's
            // middle, with a 0.65 radian field of view.
            this.camera = new FixedCamera3D("camera", cameraPos, Vector3.Zero)
            {
                BackgroundColor = Color.Gray,
                FieldOfView = 0.65f
            };

            // Stop maps to Pause, so a later Play with the same range can resume from the stopped
            // frame.
            WaveEditorServices.MessengerService.Register<PlayCommand>(this, this.PlayCommandExecute);
            WaveEditorServices.MessengerService.Register<StopCommand>(this, this.StopCommandExecute);
            WaveEditorServices.MessengerService.Register<FrameCommand>(this, this.FrameCommandExecute);

            EntityManager.Add(this.camera);

            // On a static model the animation field is never assigned, so this command carries
            // null.
            WaveEditorServices.MessengerService.Send(new AnimationCommand(this.animation));

            // Runs after the camera is added and the model is centred.
            CreateThumbnail();
        }

        private void Play(int minimum, int maximum)
        {
            if (isAnimated)
            {
                // Resumes when the range is the one last played, also after a pause, so playback
                // goes on from the paused or sought frame; any other range restarts from minimum.
                if (isPlaying && min == minimum && max == maximum)
                {
                    this.animation.ResumeAnimation();
                }
                else
                {
                    this.animation.PlayAnimation("Viewer", minimum, maximum, true, false);
                }

                this.isPlaying = true;
                min = minimum;
                max = maximum;
            }
        }

        /// <summary>
        /// isPlaying stays true here.
        /// </summary>
        private void Pause()
        {
            if (isAnimated)
            {
                this.animation.StopAnimation();
            }
        }

        private void GoToFrame(int frame)
        {
            if (isAnimated)
            {
                // Seeks directly to the frame, without starting or stopping playback.
                this.animation.Frame = frame;
            }
        }

        private void StopCommandExecute(StopCommand command)
        {
            this.Pause();
        }

        private void PlayCommandExecute(PlayCommand command)
        {
            // The cast converts the command's range to whole frame numbers.
            this.Play((int)command.Minimum, (int)command.Maximum);
        }
        private void FrameCommandExecute(FrameCommand command)
        {
            this.GoToFrame(command.Frame);
        }

        protected override void PrepareThumbnailRender()
        {
            base.PrepareThumbnailRender();

            // Parent.Parent is the pivot built in CreateScene; its RotatingBehavior is given a
            // fixed orbit offset for the thumbnail view.
            var component = this.modelEntity.Parent.Parent.FindComponent<Components.RotatingBehavior>();
            component.Orbit(new Vector2(.5f, -.2f), true);
        }
    }
}
