// A stand-in for the Unity engine's physics, written for this project. Plain: every collider counts
// as its world axis-aligned bounds; queries test against those bounds; a body falls, moves by its
// velocity and is pushed out of other solid colliders; OnTriggerEnter is sent when a body's collider
// starts to overlap a trigger; an interpolated body shows, each frame, a blend of its last two physics
// poses. Only what the game's scripts reach.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }
    public enum PhysicsMaterialCombine { Average, Minimum, Multiply, Maximum }

    /// <summary>Keeps its values; the stand-in has no friction.</summary>
    public class PhysicsMaterial : Object
    {
        public PhysicsMaterial(string name) { this.name = name; }

        public float dynamicFriction { get; set; } = 0.6f;
        public float staticFriction { get; set; } = 0.6f;
        public PhysicsMaterialCombine frictionCombine { get; set; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
    }

    /// <summary>A collider counts as its world bounds. A plain Collider has no shape of its own (an empty box at its transform).</summary>
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public PhysicsMaterial material { get; set; }

        /// <summary>The collider's box in its transform's local space.</summary>
        internal virtual void LocalBox(out Vector3 center, out Vector3 size)
        {
            center = Vector3.zero;
            size = Vector3.zero;
        }

        /// <summary>Enabled, not destroyed, on an active object.</summary>
        internal bool Live => enabled && !destroyed && gameObject != null && gameObject.activeInHierarchy;

        /// <summary>The world axis-aligned box around the 8 corners of the local box, through the transform.</summary>
        public Bounds bounds
        {
            get
            {
                LocalBox(out Vector3 c, out Vector3 size);
                return Bounds.AroundBox(transform.localToWorldMatrix, c, size * 0.5f);
            }
        }

        /// <summary>A ray against this collider alone; a ray that starts inside does not hit it.</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!Live) return false;
            Bounds b = bounds;
            if (!Physics.RayBox(ray.origin, ray.direction, b.min, b.max, out float t, out Vector3 n) || t > maxDistance)
                return false;
            hitInfo = new RaycastHit { point = ray.origin + ray.direction * t, normal = n, distance = t, collider = this };
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        internal override void LocalBox(out Vector3 c, out Vector3 s)
        {
            c = center;
            s = size;
        }
    }

    /// <summary>Along local y; counts as its box: radius*2 wide and deep, height tall (never less than its diameter).</summary>
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;

        internal override void LocalBox(out Vector3 c, out Vector3 s)
        {
            c = center;
            float d = Math.Abs(radius) * 2f;
            s = new Vector3(d, Math.Max(Math.Abs(height), d), d);
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        public Vector3 linearVelocity { get; set; }
        /// <summary>Kept only; the stand-in does not turn bodies.</summary>
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public bool freezeRotation { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }

        /// <summary>From FixedUpdate, as scripts call it: an interpolated body turns smoothly, it is not a teleport.</summary>
        public void MoveRotation(Quaternion target) { rotation = target; placedRot = target; }

        // Interpolate: the poses after the last two physics steps (from, to) and the pose the engine
        // last gave the transform (placed). A transform found elsewhere was moved by a script (or
        // rb.position / rb.rotation set): that teleports the body, both poses become the new one.
        private Vector3 fromPos, toPos, placedPos;
        private Quaternion fromRot, toRot, placedRot;
        private bool posed;

        private void TakeScriptMoves()
        {
            if (!posed || transform.position != placedPos) fromPos = toPos = placedPos = transform.position;
            if (!posed || !transform.rotation.Equals(placedRot)) fromRot = toRot = placedRot = transform.rotation;
            posed = true;
        }

        /// <summary>Before a physics step: the last physics pose becomes the one before.</summary>
        internal void StepStarts()
        {
            TakeScriptMoves();
            fromPos = toPos;
            fromRot = toRot;
        }

        /// <summary>After a physics step: the pose it reached is the last physics pose.</summary>
        internal void StepEnds()
        {
            toPos = placedPos = transform.position;
            toRot = placedRot = transform.rotation;
        }

        /// <summary>Shows the pose t (0..1) of the way from the last physics pose but one to the last.</summary>
        internal void Show(float t)
        {
            TakeScriptMoves();
            placedPos = t >= 1f ? toPos : fromPos + (toPos - fromPos) * t;
            placedRot = t >= 1f ? toRot : Quaternion.Slerp(fromRot, toRot, t);
            transform.SetPositionAndRotation(placedPos, placedRot);
        }
    }

    public static class Physics
    {
        private const int DefaultRaycastLayers = ~(1 << 2);
        // Overlaps thinner than this count as touching, not as penetration.
        private const float ContactSlop = 1e-5f;
        private const int PushIterations = 8;

        // Pairs of colliders (by instance id, smaller first) overlapping at the end of the last step.
        private static HashSet<(int, int)> triggerPairs = new HashSet<(int, int)>();

        public static Vector3 gravity { get; } = new Vector3(0f, -9.81f, 0f);

        internal static void ResetState()
        {
            triggerPairs = new HashSet<(int, int)>();
        }

        /// <summary>Transforms are read directly, so there is nothing to sync.</summary>
        public static void SyncTransforms() { }

        // ------------------------------------------------------------------ queries

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(origin, direction, 0f, results, maxDistance, layerMask, queryTriggerInteraction);

        /// <summary>
        /// A ray against each collider's bounds grown by the radius. A collider the sphere already
        /// overlaps at the start is a hit at distance 0 with point zero and the normal against the
        /// direction of the cast.
        /// </summary>
        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results,
            float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(origin, direction, Math.Max(0f, radius), results, maxDistance, layerMask, queryTriggerInteraction);

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results,
            int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Overlapping(results, layerMask, queryTriggerInteraction, b => SqrDistanceToBox(position, b) <= radius * radius);

        /// <summary>The segment point0-point1 grown by the radius against each collider's bounds.</summary>
        public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results,
            int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Overlapping(results, layerMask, queryTriggerInteraction, b => SegmentBoxSqrDistance(point0, point1, b) <= radius * radius);

        /// <summary>The query box counts as its world bounds (the AABB of the turned box).</summary>
        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation,
            int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Bounds query = Bounds.AroundBox(Matrix4x4.TRS(center, orientation, Vector3.one), Vector3.zero, halfExtents);
            Vector3 lo = query.min, hi = query.max;
            return Overlapping(results, layerMask, queryTriggerInteraction, b =>
            {
                Vector3 bl = b.min, bh = b.max;
                return bl.x <= hi.x && bh.x >= lo.x && bl.y <= hi.y && bh.y >= lo.y && bl.z <= hi.z && bh.z >= lo.z;
            });
        }

        private const int AllLayers = ~0;

        /// <summary>The candidates whose bounds the query shape touches, as many as results holds.</summary>
        private static int Overlapping(Collider[] results, int layerMask, QueryTriggerInteraction q, Func<Bounds, bool> touches)
        {
            int count = 0;
            foreach (Collider c in Candidates(layerMask, q))
            {
                if (count >= results.Length) break;
                if (touches(c.bounds)) results[count++] = c;
            }
            return count;
        }

        /// <summary>Enabled colliders on active objects, in creation order, passing the layer mask and the trigger rule.</summary>
        private static List<Collider> Candidates(int layerMask, QueryTriggerInteraction q)
        {
            var list = new List<Collider>();
            foreach (Collider c in Object.FindObjectsByType<Collider>(FindObjectsSortMode.None))
            {
                if (!c.Live) continue;
                if (c.isTrigger && q == QueryTriggerInteraction.Ignore) continue;
                if (((1 << c.gameObject.layer) & layerMask) == 0) continue;
                list.Add(c);
            }
            return list;
        }

        private static int Cast(Vector3 origin, Vector3 direction, float radius, RaycastHit[] results, float maxDistance,
            int layerMask, QueryTriggerInteraction q)
        {
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero || results == null) return 0;
            Vector3 grow = new Vector3(radius, radius, radius);
            int count = 0;
            foreach (Collider c in Candidates(layerMask, q))
            {
                if (count >= results.Length) break;
                Bounds b = c.bounds;
                Vector3 lo = b.min, hi = b.max;
                if (radius > 0f && Inside(origin, lo - grow, hi + grow))
                {
                    // The sphere already overlaps this collider where the cast starts.
                    results[count++] = new RaycastHit { point = Vector3.zero, normal = -dir, distance = 0f, collider = c };
                    continue;
                }
                if (!RayBox(origin, dir, lo - grow, hi + grow, out float t, out Vector3 n) || t > maxDistance)
                    continue;
                // The contact lies on the collider's own box, one radius behind the sphere's centre.
                Vector3 p = b.ClosestPoint(origin + dir * t - n * radius);
                results[count++] = new RaycastHit { point = p, normal = n, distance = t, collider = c };
            }
            return count;
        }

        private static bool Inside(Vector3 p, Vector3 lo, Vector3 hi) =>
            p.x > lo.x && p.x < hi.x && p.y > lo.y && p.y < hi.y && p.z > lo.z && p.z < hi.z;

        private static float Axis(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;

        private static Vector3 AxisVector(int i, float value) =>
            i == 0 ? new Vector3(value, 0f, 0f) : i == 1 ? new Vector3(0f, value, 0f) : new Vector3(0f, 0f, value);

        /// <summary>
        /// Slab test of a ray (unit direction) against a box. True with the entry distance and the
        /// normal of the entered face when the ray enters the box ahead of its origin; false when it
        /// misses or starts inside.
        /// </summary>
        internal static bool RayBox(Vector3 origin, Vector3 dir, Vector3 lo, Vector3 hi, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            float tNear = float.NegativeInfinity, tFar = float.PositiveInfinity;
            int nearAxis = -1;
            float nearSign = 0f;
            for (int i = 0; i < 3; i++)
            {
                float o = Axis(origin, i), d = Axis(dir, i), l = Axis(lo, i), h = Axis(hi, i);
                if (d == 0f)
                {
                    if (o < l || o > h) return false;
                    continue;
                }
                float t1 = (l - o) / d, t2 = (h - o) / d;
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                if (t1 > tNear)
                {
                    tNear = t1;
                    nearAxis = i;
                    nearSign = d > 0f ? -1f : 1f;
                }
                if (t2 < tFar) tFar = t2;
            }
            if (nearAxis < 0 || tNear > tFar || tNear < 0f) return false;
            distance = tNear;
            normal = AxisVector(nearAxis, nearSign);
            return true;
        }

        private static float SqrDistanceToBox(Vector3 p, Bounds b) => (b.ClosestPoint(p) - p).sqrMagnitude;

        /// <summary>The least squared distance from the segment to the box (convex along the segment, so found by ternary search).</summary>
        private static float SegmentBoxSqrDistance(Vector3 a, Vector3 b, Bounds box)
        {
            Vector3 ab = b - a;
            float lo = 0f, hi = 1f;
            for (int i = 0; i < 60 && hi - lo > 1e-7f; i++)
            {
                float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
                if (SqrDistanceToBox(a + ab * m1, box) <= SqrDistanceToBox(a + ab * m2, box)) hi = m2;
                else lo = m1;
            }
            float best = SqrDistanceToBox(a + ab * ((lo + hi) * 0.5f), box);
            return Math.Min(best, Math.Min(SqrDistanceToBox(a, box), SqrDistanceToBox(b, box)));
        }

        // ------------------------------------------------------------------ the step

        /// <summary>
        /// Interpolated bodies, active: before each fixed step (t 1) they go back to their last
        /// physics pose; after the steps of a frame they show t of the way between their last two.
        /// </summary>
        internal static void ShowInterpolated(float t)
        {
            foreach (Rigidbody body in Object.FindObjectsByType<Rigidbody>(FindObjectsSortMode.None))
                if (body.interpolation == RigidbodyInterpolation.Interpolate) body.Show(Mathf.Clamp01(t));
        }

        /// <summary>One physics step: move the bodies, push them out of solid colliders, then send trigger enters.</summary>
        public static void Simulate(float step)
        {
            // Both found on active objects only; no script runs until the trigger messages.
            Rigidbody[] bodies = Object.FindObjectsByType<Rigidbody>(FindObjectsSortMode.None);
            List<Collider> colliders = Candidates(AllLayers, QueryTriggerInteraction.Collide);

            foreach (Rigidbody body in bodies)
            {
                if (body.isKinematic) continue;
                bool lerp = body.interpolation == RigidbodyInterpolation.Interpolate;
                if (lerp) body.StepStarts();
                Vector3 v = body.linearVelocity;
                if (body.useGravity) v += gravity * step;
                body.linearVelocity = v;
                body.position = body.position + v * step;
                PushOut(body, colliders);
                if (lerp) body.StepEnds();
            }

            UpdateTriggers(bodies, colliders);
        }

        /// <summary>
        /// Pushes the body's solid colliders (their joint bounds) out of the solid colliders of other
        /// objects: each round the deepest contact is resolved along its axis of least overlap, and
        /// the velocity along that axis is zeroed when it points into the collider.
        /// </summary>
        private static void PushOut(Rigidbody body, List<Collider> colliders)
        {
            Transform bt = body.transform;
            bool any = false;
            Vector3 lo = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
            Vector3 hi = -lo;
            var others = new List<Bounds>();
            foreach (Collider c in colliders)
            {
                if (c.isTrigger) continue;
                Bounds b = c.bounds;
                if (c.transform.IsChildOf(bt))
                {
                    lo = Vector3.Min(lo, b.min);
                    hi = Vector3.Max(hi, b.max);
                    any = true;
                }
                else others.Add(b);
            }
            if (!any || others.Count == 0) return;

            Vector3 shift = Vector3.zero;
            Vector3 v = body.linearVelocity;
            for (int iter = 0; iter < PushIterations; iter++)
            {
                float bestDepth = 0f;
                int bestAxis = -1;
                float bestSign = 0f;
                foreach (Bounds ob in others)
                {
                    Vector3 ol = ob.min, oh = ob.max;
                    float depth = float.PositiveInfinity;
                    int axis = -1;
                    float sign = 0f;
                    bool overlapping = true;
                    for (int i = 0; i < 3; i++)
                    {
                        float up = Axis(oh, i) - Axis(lo, i);   // move + to leave
                        float down = Axis(hi, i) - Axis(ol, i); // move - to leave
                        float pen = Math.Min(up, down);
                        if (pen <= ContactSlop) { overlapping = false; break; }
                        if (pen < depth)
                        {
                            depth = pen;
                            axis = i;
                            sign = up < down ? 1f : -1f;
                        }
                    }
                    if (overlapping && depth > bestDepth)
                    {
                        bestDepth = depth;
                        bestAxis = axis;
                        bestSign = sign;
                    }
                }
                if (bestAxis < 0) break;

                Vector3 move = AxisVector(bestAxis, bestSign * bestDepth);
                lo += move;
                hi += move;
                shift += move;
                if (Axis(v, bestAxis) * bestSign < 0f) v -= AxisVector(bestAxis, Axis(v, bestAxis));
            }
            if (shift.x != 0f || shift.y != 0f || shift.z != 0f)
            {
                body.position = body.position + shift;
                body.linearVelocity = v;
            }
        }

        private static bool Overlap(Bounds a, Bounds b)
        {
            Vector3 al = a.min, ah = a.max, bl = b.min, bh = b.max;
            return al.x < bh.x && ah.x > bl.x && al.y < bh.y && ah.y > bl.y && al.z < bh.z && ah.z > bl.z;
        }

        /// <summary>
        /// Finds every pair of a body's collider and another object's collider, one of them a
        /// trigger, whose bounds overlap; a pair not overlapping at the last step sends
        /// OnTriggerEnter to both sides.
        /// </summary>
        private static void UpdateTriggers(Rigidbody[] bodies, List<Collider> colliders)
        {
            var current = new HashSet<(int, int)>();
            var enters = new List<(Collider own, Collider other, Rigidbody body)>();
            var boundsOf = new Dictionary<Collider, Bounds>(ReferenceEqualityComparer.Instance);
            Bounds BoundsOf(Collider c)
            {
                if (!boundsOf.TryGetValue(c, out Bounds b)) { b = c.bounds; boundsOf[c] = b; }
                return b;
            }

            foreach (Rigidbody body in bodies)
            {
                Transform bt = body.transform;
                foreach (Collider own in colliders)
                {
                    if (!own.transform.IsChildOf(bt)) continue;
                    foreach (Collider other in colliders)
                    {
                        if (!own.isTrigger && !other.isTrigger) continue;
                        if (other.transform.IsChildOf(bt)) continue;
                        if (!Overlap(BoundsOf(own), BoundsOf(other))) continue;
                        int a = own.GetInstanceID(), b = other.GetInstanceID();
                        var key = a < b ? (a, b) : (b, a);
                        if (!current.Add(key)) continue;
                        if (!triggerPairs.Contains(key)) enters.Add((own, other, body));
                    }
                }
            }
            triggerPairs = current;

            foreach (var (own, other, body) in enters)
            {
                if (own == null || other == null) continue;
                other.gameObject.Message("OnTriggerEnter", own);
                if (own == null || other == null) continue;
                own.gameObject.Message("OnTriggerEnter", other);
                if (body != null && body.gameObject != own.gameObject)
                    body.gameObject.Message("OnTriggerEnter", other);
            }
        }
    }
}
