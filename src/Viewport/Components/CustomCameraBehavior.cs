/*
 * Orbits a 3D camera around a LookAt point using two angles and a distance, driven by left-button
 * mouse drags, and applies the result to the required Camera3D only when something changed. Each
 * Update polls the mouse and turns drag movement into angle changes through Orbit. If the dirty
 * flag is then set, CommitChanges rebuilds the position and up vector from theta, phi and zoom.
 * Zoom, Pan, Orbit and OrbitFixed only update state and mark it dirty, so several calls made
 * between frames are applied together on the next Update.
 */
using System;
using WaveEngine.Common.Math;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Common.Input;
using WaveEngine.Framework.Services;

namespace WaveAssetViewer.Viewport.Components
{
    public class CustomCameraBehavior : Behavior
    {
        [RequiredComponent]
        public Camera3D Camera;

        private bool isDragging;
        private const float PanScale = 10f;
        private const float OrbitScale = 0.005f;
        private const float ZoomScale = -5f;
        private Vector2 pressedPoint;

        private Input input;
        private bool isMouseConnected;
        private MouseState currentMouseState;

        private Vector2 lastMousePosition;

        /// <summary>
        /// Horizontal angle about the Y axis, in radians; it is never wrapped, so it keeps growing
        /// while dragging in one direction.
        /// </summary>
        private float theta;
        /// <summary>
        /// Elevation angle in radians, kept within plus or minus pi/2 by Orbit but not by
        /// OrbitFixed.
        /// </summary>
        private float phi;
        /// <summary>
        /// Offset along the local X axis before rotation; negative values put the eye on the
        /// opposite side of LookAt.
        /// </summary>
        private float zoom;

        private Vector3 mPosition;
        private Vector3 mUp;
        private bool isDirty;

        public Vector3 LookAt;

        public CustomCameraBehavior()
        {
        }

        protected override void Update(TimeSpan gameTime)
        {
            this.HandleInput(0f);

            if (this.isDirty)
            {
                this.CommitChanges();
                this.isDirty = false;
            }
        }

        protected override void Initialize()
        {
            base.Initialize();

            // With isDirty true, the first Update places the camera from these starting values
            // even without any input.
            this.zoom = -9800f;
            this.phi = -0.4f;
            this.theta = -2.1f;
            this.pressedPoint = Vector2.Zero;
            this.isDragging = false;
            this.isDirty = true;
        }

        private void HandleInput(float amount)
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
                        // Moving the mouse 100 pixels right gives delta.X = -100, which OrbitScale
                        // turns into -0.5 radians of theta.
                        delta.X = -this.currentMouseState.X + this.lastMousePosition.X;
                        // Y is not negated: moving 20 pixels down gives +20, or +0.1 radians of
                        // phi before clamping.
                        delta.Y = this.currentMouseState.Y - this.lastMousePosition.Y;

                        this.Orbit(delta * OrbitScale);
                    }

                    // Recorded on every pressed frame, including the first, so the next delta is
                    // measured from here.
                    this.lastMousePosition.X = this.currentMouseState.X;
                    this.lastMousePosition.Y = this.currentMouseState.Y;
                }
                else
                {
                    // Releasing ends the drag; the next press starts a new one without jumping.
                    this.isDragging = false;
                }
            }                                      
        }

        private static readonly float halfPi = MathHelper.PiOver2;

        internal void Zoom(float zoom)
        {
            // Replaces the distance rather than adding to it.
            this.zoom = zoom;
            this.isDirty = true;
        }

        /// <summary>
        /// Moves LookAt along a side vector and along world Y; the camera follows because
        /// CommitChanges places it relative to LookAt.
        /// </summary>
        public void Pan(Vector2 deltaTransform)
        {
            Vector3 normalizedUp = Vector3.UnitY;
            normalizedUp.Normalize();
            Vector3 deltaUp = normalizedUp * deltaTransform.Y;

            Vector3 normalizedForward = this.Camera.Transform.WorldTransform.Forward;
            normalizedForward.Normalize();
            // The cross product of forward and world up gives a horizontal side vector. Forward is
            // not flattened first, so the side vector shortens as forward tilts toward vertical.
            Vector3 deltaForward = Vector3.Cross(normalizedForward, normalizedUp);
            deltaForward *= deltaTransform.X * -1;

            this.LookAt += deltaForward + deltaUp;

            isDirty = true;
        }

        public void Orbit(Vector2 delta)
        {
            this.theta += delta.X;
            this.phi += delta.Y;

            // Stops the camera passing over the poles: phi 1.5 plus 0.2 gives 1.7, which is
            // clamped to about 1.5708.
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

        public void OrbitFixed(Vector2 delta)
        {
            // Sets both angles directly, with no clamp on phi.
            this.theta = delta.X;
            this.phi = delta.Y;
            this.isDirty = true;
        }

        public void CommitChanges()
        {
            Vector3 lookAt = this.LookAt;

            // The eye starts at (zoom, 0, 0) and the up vector at (0, 1, 0). Both are rotated
            // about Z by phi and then about Y by theta, so the eye sits at distance |zoom| from
            // LookAt. With both angles at zero and zoom -9800, the eye is at LookAt plus (-9800,
            // 0, 0).
            Matrix eyeMatrix = Matrix.CreateTranslation(this.zoom, 0f, 0f);
            Matrix upMatrix = Matrix.CreateTranslation(0f, 1f, 0f);
            Matrix rotation = Matrix.CreateRotationZ(this.phi) * Matrix.CreateRotationY(this.theta);

            this.mPosition = (eyeMatrix * rotation).Translation;
            this.mUp = (upMatrix * rotation).Translation;
            this.Camera.Transform.Position = this.mPosition + lookAt;
            // The position is set before LookAt so the orientation is computed from the new spot,
            // and then the rotated up vector is assigned.
            this.Camera.Transform.LookAt(lookAt);
            this.Camera.UpVector = this.mUp;
        }
    }
}
