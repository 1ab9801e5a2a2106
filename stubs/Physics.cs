// A plain stand-in for Unity's camera and physics: a camera looking straight down, and one
// collider, the ground on the Default layer (0): the plane y = 0 where x and z lie between
// -5 and 5. It renders nothing.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        /// <summary>
        /// Screen pixels per world unit: screen point (x, y) lies over world (x / 100, z = y / 100).
        /// </summary>
        public const float pixelsPerUnit = 100;

        public Camera()
        {
            main = this;
        }

        /// <summary>
        /// The camera made last.
        /// </summary>
        public static Camera main { get; private set; }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            Vector3 origin = new Vector3(pos.x / pixelsPerUnit, transform.position.y, pos.y / pixelsPerUnit);
            return new Ray(origin, new Vector3(0, -1, 0));
        }
    }

    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction;
        }

        public Vector3 origin { get; }

        public Vector3 direction { get; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
    }

    public struct LayerMask
    {
        private int mask;

        public static implicit operator int(LayerMask layerMask)
        {
            return layerMask.mask;
        }

        public static implicit operator LayerMask(int mask)
        {
            LayerMask layerMask = new LayerMask();
            layerMask.mask = mask;
            return layerMask;
        }
    }

    public static class Physics
    {
        /// <summary>
        /// Hits the ground when the mask holds the Default layer and the ground lies ahead of the
        /// ray within maxDistance.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            if ((layerMask & 1) == 0 || ray.direction.y == 0)
            {
                return false;
            }
            float distance = -ray.origin.y / ray.direction.y;
            if (distance < 0 || distance > maxDistance)
            {
                return false;
            }
            hitInfo.point = ray.origin + ray.direction * distance;
            return System.Math.Abs(hitInfo.point.x) <= 5 && System.Math.Abs(hitInfo.point.z) <= 5;
        }
    }
}
