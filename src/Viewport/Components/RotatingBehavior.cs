/*
 * Rotates a model by mouse drag through two transforms. The owner's Transform3D takes phi as its Z
 * rotation, and the transform found under its first child takes theta as its Y rotation, so the
 * two angles act on nested axes. Update polls the mouse, Orbit turns drag movement into angle
 * changes, and CommitChanges writes them out only when the dirty flag is set. ResolveDependencies
 * has to find the child transform before the first commit.
 */
using System;
using System.Linq;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Processors;
using WaveEngine.Components.Graphics2D;
using WaveEngine.Common.Input;
using WaveEngine.Framework.Services;

namespace WaveAssetViewer.Viewport.Components
{
    public class RotatingBehavior : Behavior
    {
        [RequiredComponent]
        public Transform3D Transform;

        private bool isDragging;
        private const float OrbitScale = 0.005f;
        private Vector2 pressedPoint;

        private Input input;
        private bool isMouseConnected;
        private MouseState currentMouseState;

        private Vector2 lastMousePosition;

        private float theta;
        private float phi;
        private bool isDirty;
        private Transform3D childTransform;

        public RotatingBehavior()
        {
        }

        protected override void ResolveDependencies()
        {
            base.ResolveDependencies();
            // Takes the Transform3D found under the first child entity, searching its descendants
            // too; First throws when the owner has no child entities.
            this.childTransform = (from child in Owner.ChildEntities
                                  select child.FindComponent<Transform3D>(recursive: true)).First();
        }

        protected override void Update(TimeSpan gameTime)
        {
            this.HandleInput();

            if (this.isDirty)
            {
                this.CommitChanges();
                this.isDirty = false;
            }
        }

        protected override void Initialize()
        {
            base.Initialize();
            // Zero angles with isDirty set make the first Update write zero Z and Y rotations,
            // replacing whatever those components held.
            this.phi = 0;
            this.theta = 0;
            this.pressedPoint = Vector2.Zero;
            this.isDragging = false;
            this.isDirty = true;
        }

        private void HandleInput()
        {
            // Input
            this.input = WaveServices.Input;
            this.isMouseConnected = this.input.MouseState.IsConnected;

            if (this.isMouseConnected)
            {
                this.currentMouseState = this.input.MouseState;
                if (this.currentMouseState.LeftButton == ButtonState.Pressed)
                {
                    // The first pressed frame only starts the drag, so no delta is taken against a
                    // stale last position.
                    if (!this.isDragging)
                    {
                        this.isDragging = true;
                    }
                    else
                    {
                        Vector2 delta = Vector2.Zero;
                        // Dragging 100 pixels right gives delta.X = -100, times 0.005 is -0.5;
                        // Orbit subtracts it, so theta rises by 0.5.
                        delta.X = -this.currentMouseState.X + this.lastMousePosition.X;
                        // Dragging down gives a positive delta.Y, which Orbit subtracts from phi.
                        delta.Y = this.currentMouseState.Y - this.lastMousePosition.Y;

                        this.Orbit(delta * OrbitScale);
                    }

                    // Recorded on every pressed frame so the next delta is measured from here.
                    this.lastMousePosition.X = this.currentMouseState.X;
                    this.lastMousePosition.Y = this.currentMouseState.Y;
                }
                else
                {
                    this.isDragging = false;
                }
            }

        }

        private static readonly float halfPi = MathHelper.PiOver2;

        /// <summary>
        /// With absolute set, delta replaces the angles; otherwise it is subtracted from them. Phi
        /// is clamped to plus or minus pi/2 in both cases.
        /// </summary>
        public void Orbit(Vector2 delta, bool absolute = false)
        {
            if (absolute)
            {
                this.theta = delta.X;
                this.phi = delta.Y;
            }
            else
            {
                this.theta -= delta.X;
                this.phi -= delta.Y;
            }
            // Keeps the Z tilt within a quarter turn either way: phi 1.4 with delta.Y -0.3 becomes
            // 1.7, which is clamped to about 1.5708.
            if (this.phi > halfPi)
            {
                this.phi = halfPi;
            }
            else if (this.phi < -halfPi)
            {
                this.phi = -halfPi;
            }
            this.isDirty = true;
        }

        public void CommitChanges()
        {
            // Only the owner's Z component and the child's Y component are replaced; the other
            // components keep their values, so changes made elsewhere to them survive a commit.
            Vector3 rotation = this.Transform.LocalRotation;
            rotation.Z = this.phi;
            this.Transform.LocalRotation = rotation;
            Vector3 childRotation = this.childTransform.LocalRotation;
            childRotation.Y = this.theta;
            this.childTransform.LocalRotation = childRotation;
        }
    }
}
