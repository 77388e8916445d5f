// Stand-in for UnityEngine (engine runtime): 2D colliders and point ray casts against box colliders (no physics simulation).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public Vector2 offset;
        public virtual bool OverlapPoint(Vector2 point) => false;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);

        // The box at the object's world position, scaled by the scales up the tree (rotation is not taken into account).
        public override bool OverlapPoint(Vector2 point)
        {
            float sx = 1, sy = 1;
            for (var t = transform; t != null; t = t.parent) { sx *= t.localScale.x; sy *= t.localScale.y; }
            var p = transform.position;
            float cx = p.x + offset.x * sx, cy = p.y + offset.y * sy, hw = System.Math.Abs(size.x * sx) / 2, hh = System.Math.Abs(size.y * sy) / 2;
            return point.x >= cx - hw && point.x <= cx + hw && point.y >= cy - hh && point.y <= cy + hh;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        // Every enabled collider on the mask's layers that the ray touches; only the ray's origin is tested
        // (the callers cast with a zero direction to pick what lies under a point).
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit2D>();
            foreach (var c in Object.FindObjectsOfType<Collider2D>())
                if (c != null && c.isActiveAndEnabled && (layerMask & (1 << c.gameObject.layer)) != 0 && c.OverlapPoint(origin))
                    hits.Add(new RaycastHit2D { collider = c, point = origin });
            return hits.ToArray();
        }
    }
}
