// Stand-in for Unity's physics queries and camera maths: Physics.RaycastAll against box and sphere colliders
// (in each collider's world transform, with the layer mask), Ray/RaycastHit/LayerMask and Camera projection.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 origin { get; set; }
        /// <summary>
        /// Direction has no setter here, unlike Unity's Ray.
        /// </summary>
        public Vector3 direction { get; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
    }

    public struct LayerMask
    {
        int m_Mask;
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int mask) => new LayerMask { m_Mask = mask };
    }

    public static class Physics
    {
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                Transform t = c.transform;
                Vector3 scale = t.lossyScale;
                if (scale.x == 0f || scale.y == 0f || scale.z == 0f) continue; // a collapsed collider is not hit
                Vector3 o = t.InverseTransformPoint(ray.origin);
                Vector3 d = t.InverseTransformPoint(ray.origin + ray.direction) - o;
                if (!c.IntersectLocal(o, d, out float s) || s <= 0f) continue; // nor one the ray starts inside
                Vector3 point = t.TransformPoint(o + d * s);
                float distance = Vector3.Distance(ray.origin, point);
                if (distance <= maxDistance) hits.Add(new RaycastHit { collider = c, point = point, distance = distance });
            }
            return hits.ToArray();
        }
    }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        internal abstract bool IntersectLocal(Vector3 o, Vector3 d, out float s);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override bool IntersectLocal(Vector3 o, Vector3 d, out float s)
        {
            float near = 0f, far = float.PositiveInfinity;
            s = 0f;
            for (int i = 0; i < 3; i++)
            {
                float min = center[i] - size[i] / 2f, max = center[i] + size[i] / 2f;
                if (Math.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < min || o[i] > max) return false;
                    continue;
                }
                float t1 = (min - o[i]) / d[i], t2 = (max - o[i]) / d[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
                if (near > far) return false;
            }
            s = near;
            return true;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override bool IntersectLocal(Vector3 o, Vector3 d, out float s)
        {
            Vector3 m = o - center;
            float a = Vector3.Dot(d, d), b = Vector3.Dot(m, d), c = Vector3.Dot(m, m) - radius * radius;
            float disc = b * b - a * c;
            s = 0f;
            if (disc < 0f || a == 0f) return false;
            float root = (float)Math.Sqrt(disc);
            s = (-b - root) / a;
            if (s < 0f) s = (-b + root) / a;
            return s >= 0f;
        }
    }

    public class Camera : Behaviour
    {
        Matrix4x4? m_Projection;

        public float fieldOfView { get; set; } = 60f;
        /// <summary>
        /// The clip planes are fixed at Unity's default values rather than being settable
        /// properties.
        /// </summary>
        const float nearClipPlane = 0.3f, farClipPlane = 1000f;
        public float aspect => (float)Screen.width / Screen.height;

        public static Camera main
        {
            get
            {
                foreach (Camera c in Object.FindObjectsOfType<Camera>())
                    if (c.enabled && c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }

        public Matrix4x4 projectionMatrix
        {
            get => m_Projection ?? Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
            set => m_Projection = value;
        }

        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                Matrix4x4 flip = Matrix4x4.identity;
                flip.m22 = -1f;
                Quaternion inv = Quaternion.Inverse(transform.rotation);
                return flip * Matrix4x4.TRS(inv * -transform.position, inv, Vector3.one);
            }
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            // The ray is built from fieldOfView alone, so a projectionMatrix set by code is
            // ignored here, while Unity builds it from the camera's projection.
            float tan = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
            float x = (pos.x / Screen.width * 2f - 1f) * tan * aspect, y = (pos.y / Screen.height * 2f - 1f) * tan;
            Vector3 dir = transform.rotation * new Vector3(x, y, 1f);
            return new Ray(transform.position + dir * nearClipPlane, dir);
        }
    }
}
