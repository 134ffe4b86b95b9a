/*
 * A fixed 3D camera entity that adds a CustomCameraBehavior and forwards LookAt, Zoom, Orbit and
 * Pan to it. Callers steer the camera through the entity, and the behavior applies the changes on
 * its next update.
 */
using WaveAssetViewer.Viewport.Components;
using WaveEngine.Common.Math;
using WaveEngine.Components.Cameras;
using WaveEngine.Framework;

namespace WaveAssetViewer.Viewport.Entities
{
    public class CustomCamera : FixedCamera3D
    {
        private CustomCameraBehavior behavior;

        public CustomCamera(string name, Vector3 position, Vector3 lookAt)
            : base(name, position, lookAt)
        {
            // The behavior's LookAt is seeded with the same target given to the base camera, so
            // the first commit keeps aiming there.
            this.behavior = new CustomCameraBehavior() { LookAt = lookAt };
            this.entity.AddComponent(this.behavior);
        }

        public Vector3 LookAt
        {
            get
            {
                return this.behavior.LookAt;
            }

            set
            {
                this.behavior.LookAt = value;
            }
        }

        public void Zoom(float zoom)
        {
            this.behavior.Zoom(zoom);
        }

        public void Orbit(Vector2 rotation)
        {
            this.behavior.Orbit(rotation);
        }

        public void Pan(Vector2 pan)
        {
            this.behavior.Pan(pan);
        }
    }
}
