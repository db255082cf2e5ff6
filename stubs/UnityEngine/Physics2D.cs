// Stand-in for Unity's 2D physics (UnityEngine): box colliders, trigger messages, ray casts.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public Vector2 offset;

        /// <summary>ワールド座標の矩形(中心と半分の大きさ)</summary>
        internal virtual (Vector2 center, Vector2 extents) Box()
        {
            var s = transform.lossyScale;
            return ((Vector2)transform.position + new Vector2(offset.x * s.x, offset.y * s.y), Vector2.zero);
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override (Vector2 center, Vector2 extents) Box()
        {
            var b = base.Box();
            var s = transform.lossyScale;
            return (b.center, new Vector2(Math.Abs(size.x * s.x) / 2, Math.Abs(size.y * s.y) / 2));
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point;
        public float distance;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D
    {
        internal static readonly HashSet<(Collider2D, Collider2D)> contacts = new HashSet<(Collider2D, Collider2D)>();

        static bool Overlap(Collider2D a, Collider2D b)
        {
            var (ca, ea) = a.Box();
            var (cb, eb) = b.Box();
            return Math.Abs(ca.x - cb.x) <= ea.x + eb.x && Math.Abs(ca.y - cb.y) <= ea.y + eb.y;
        }

        /// <summary>重なり始めた有効なコライダーの両方に OnTriggerEnter2D を送る</summary>
        internal static void Simulate()
        {
            var all = Engine.All().OfType<Collider2D>().ToList();
            var now = new HashSet<(Collider2D, Collider2D)>();
            var entered = new List<(Collider2D, Collider2D)>();
            for (var i = 0; i < all.Count; i++)
                for (var j = i + 1; j < all.Count; j++)
                {
                    // Every overlapping pair on different objects counts here. Unity reports
                    // trigger enters only when at least one collider is a trigger and a
                    // Rigidbody2D is involved.
                    if (all[i].gameObject == all[j].gameObject || !Overlap(all[i], all[j])) continue;
                    now.Add((all[i], all[j]));
                    if (!contacts.Contains((all[i], all[j]))) entered.Add((all[i], all[j]));
                }
            contacts.Clear();
            contacts.UnionWith(now);
            foreach (var (a, b) in entered)
            {
                if (!a.isActiveAndEnabled || !b.isActiveAndEnabled) continue;
                a.gameObject.SendMessage("OnTriggerEnter2D", b);
                if (a.isActiveAndEnabled && b.isActiveAndEnabled) b.gameObject.SendMessage("OnTriggerEnter2D", a);
            }
        }

        /// <summary>レイヤーマスクに合うコライダーで最も近いものに当たる</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            var dir = ((Vector3)direction).normalized;
            var best = new RaycastHit2D { distance = float.MaxValue };
            foreach (var c in Engine.All().OfType<Collider2D>())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                var (center, ext) = c.Box();
                float tMin = 0, tMax = distance;
                var hit = true;
                for (var k = 0; k < 2 && hit; k++)
                {
                    float o = k == 0 ? origin.x : origin.y, d = k == 0 ? dir.x : dir.y;
                    float lo = (k == 0 ? center.x - ext.x : center.y - ext.y), hi = (k == 0 ? center.x + ext.x : center.y + ext.y);
                    if (Math.Abs(d) < 1e-6f) { hit = o >= lo && o <= hi; continue; }
                    float t1 = (lo - o) / d, t2 = (hi - o) / d;
                    tMin = Math.Max(tMin, Math.Min(t1, t2));
                    tMax = Math.Min(tMax, Math.Max(t1, t2));
                    hit = tMin <= tMax;
                }
                if (hit && tMin < best.distance)
                    best = new RaycastHit2D { collider = c, distance = tMin, point = origin + (Vector2)(dir * tMin) };
            }
            return best.collider == null ? new RaycastHit2D() : best;
        }
    }
}
