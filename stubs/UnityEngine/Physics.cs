/*
 * Stand-in for the Unity engine (plain, not a rebuilt engine): rays and Physics.Raycast against
 * a plain world of horizontal ground planes (Physics.ground, filled by the host).
 */
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Ray
    {
        public Vector3 origin;
        public Vector3 dir;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            dir = direction.normalized;
        }

        public Vector3 direction
        {
            get { return dir; }
            set { dir = value.normalized; }
        }

        public Vector3 GetPoint(float distance) => origin + dir * distance;
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Vector3 normal;
    }

    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    // A horizontal plane at the given height, limited to the x/z bounds, on one layer.
    public class GroundPlane
    {
        public float height;
        public float minX = float.NegativeInfinity;
        public float maxX = float.PositiveInfinity;
        public float minZ = float.NegativeInfinity;
        public float maxZ = float.PositiveInfinity;
        public int layer;
    }

    public static class Physics
    {
        public static readonly List<GroundPlane> ground = new List<GroundPlane>();

        // The nearest plane in the mask that the ray meets within maxDistance; the normal is up.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction query = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            bool hit = false;
            Vector3 d = ray.direction;
            if (Mathf.Abs(d.y) < 1e-6f) return false;
            foreach (GroundPlane plane in ground)
            {
                if ((layerMask & (1 << plane.layer)) == 0) continue;
                float t = (plane.height - ray.origin.y) / d.y;
                if (t < 0f || t > maxDistance || (hit && t >= hitInfo.distance)) continue;
                Vector3 p = ray.GetPoint(t);
                if (p.x < plane.minX || p.x > plane.maxX || p.z < plane.minZ || p.z > plane.maxZ) continue;
                p.y = plane.height;
                hitInfo = new RaycastHit { point = p, distance = t, normal = Vector3.up };
                hit = true;
            }
            return hit;
        }
    }
}
