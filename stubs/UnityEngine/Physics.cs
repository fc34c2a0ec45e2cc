// Stand-in for the Unity engine's physics: a collider is an axis-aligned box centred on its
// transform (half extents lossyScale / 2); box overlaps and line casts on layer masks.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore
    }

    public class Collider : Component
    {
        public bool isTrigger;

        internal Vector3 Center => transform.position;
        internal Vector3 HalfExtents
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)) * 0.5f;
            }
        }

        internal bool Overlaps(Vector3 center, Vector3 halfExtents)
        {
            Vector3 c = Center, h = HalfExtents;
            return Math.Abs(c.x - center.x) <= h.x + halfExtents.x && Math.Abs(c.y - center.y) <= h.y + halfExtents.y && Math.Abs(c.z - center.z) <= h.z + halfExtents.z;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public Transform transform => collider.transform;
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new() { value = value };

        /// <summary>
        /// Only MapHazards gives a layer here, 21; Unity looks the name up among the project's
        /// layers.
        /// </summary>
        public static int NameToLayer(string layerName) => layerName == "MapHazards" ? 21 : -1;
    }

    public static class Physics
    {
        static IEnumerable<Collider> Colliders(int layerMask, QueryTriggerInteraction query) =>
            Scene.Live().SelectMany(g => g.components.OfType<Collider>())
                .Where(c => (layerMask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && query == QueryTriggerInteraction.Ignore));

        /// <summary>
        /// The box is taken as axis-aligned and orientation is ignored; Unity turns the query box
        /// by it.
        /// </summary>
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Colliders(layerMask, queryTriggerInteraction).Where(c => c.Overlaps(center, halfExtents)).ToArray();

        /// <summary>The nearest box that the segment from start to end meets, with the point where it meets it.</summary>
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            float nearest = float.MaxValue;
            foreach (var c in Colliders(layerMask, queryTriggerInteraction))
            {
                float enter = 0, exit = 1;
                for (int i = 0; i < 3 && enter <= exit; i++)
                {
                    float s = start[i], d = end[i] - s, low = c.Center[i] - c.HalfExtents[i], high = c.Center[i] + c.HalfExtents[i];
                    if (Math.Abs(d) < 1e-8f)
                    {
                        if (s < low || s > high) exit = -1;
                        continue;
                    }
                    float a = (low - s) / d, b = (high - s) / d;
                    enter = Math.Max(enter, Math.Min(a, b));
                    exit = Math.Min(exit, Math.Max(a, b));
                }
                // A segment that starts inside a box hits it at the start here; Unity's line casts
                // do not detect a collider that contains their start.
                if (enter <= exit && enter < nearest)
                {
                    nearest = enter;
                    hitInfo = new RaycastHit { collider = c, point = start + (end - start) * enter };
                }
            }
            return hitInfo.collider != null;
        }
    }
}
