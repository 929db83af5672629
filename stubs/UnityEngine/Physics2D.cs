// Stand-in for the Unity engine: plain 2D physics (bodies, colliders, overlap tests, contact messages).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum RigidbodyType2D
    {
        Dynamic = 0,
        Kinematic = 1,
        Static = 2,
    }

    public enum CollisionDetectionMode2D
    {
        Discrete = 0,
    }

    public enum RigidbodyInterpolation2D
    {
        None = 0,
    }

    public class PhysicsMaterial2D : Object
    {
        [SerializeField] private float m_Friction = 0.4f;
        [SerializeField] private float m_Bounciness;

        public PhysicsMaterial2D(string name)
        {
            this.name = name;
        }

        public float friction { get => m_Friction; set => m_Friction = value; }
        public float bounciness { get => m_Bounciness; set => m_Bounciness = value; }
    }

    /// <summary>A body that Physics2D.Simulate moves by its velocity; its position is the transform's.</summary>
    public class Rigidbody2D : Component
    {
        [SerializeField] private RigidbodyType2D m_BodyType = RigidbodyType2D.Dynamic;
        [SerializeField] private bool m_Simulated = true;
        [SerializeField] private float m_GravityScale = 1f;
        [SerializeField] private bool m_FreezeRotation;
        [SerializeField] private CollisionDetectionMode2D m_CollisionDetection = CollisionDetectionMode2D.Discrete;
        [SerializeField] private RigidbodyInterpolation2D m_Interpolate = RigidbodyInterpolation2D.None;
        [SerializeField] private float m_LinearDamping;
        [SerializeField] private float m_AngularDamping = 0.05f;

        // Run-time state: a fresh copy starts at rest.
        private Vector2 velocity;
        private float angularSpeed;

        public RigidbodyType2D bodyType { get => m_BodyType; set => m_BodyType = value; }
        public bool simulated { get => m_Simulated; set => m_Simulated = value; }
        public float gravityScale { get => m_GravityScale; set => m_GravityScale = value; }
        public bool freezeRotation { get => m_FreezeRotation; set => m_FreezeRotation = value; }
        public CollisionDetectionMode2D collisionDetectionMode { get => m_CollisionDetection; set => m_CollisionDetection = value; }
        public RigidbodyInterpolation2D interpolation { get => m_Interpolate; set => m_Interpolate = value; }
        public float linearDamping { get => m_LinearDamping; set => m_LinearDamping = value; }
        public float angularDamping { get => m_AngularDamping; set => m_AngularDamping = value; }

        public Vector2 linearVelocity
        {
            get => velocity;
            set => velocity = m_BodyType == RigidbodyType2D.Static ? Vector2.zero : value;
        }

        public float angularVelocity
        {
            get => angularSpeed;
            set => angularSpeed = m_BodyType == RigidbodyType2D.Static ? 0f : value;
        }

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        /// <summary>
        /// Unlike Unity, this stub never applies gravity: gravityScale is only stored, so a dynamic
        /// body moves only by the velocity a script gives it. Overlapping bodies are also never
        /// pushed apart.
        /// </summary>
        internal void Integrate(float step)
        {
            if (!m_Simulated || m_BodyType == RigidbodyType2D.Static) return;
            if (m_LinearDamping > 0f) velocity *= 1f / (1f + step * m_LinearDamping);
            if (velocity.x != 0f || velocity.y != 0f) position += velocity * step;
            if (m_FreezeRotation || angularSpeed == 0f) return;
            if (m_AngularDamping > 0f) angularSpeed *= 1f / (1f + step * m_AngularDamping);
            transform.rotation = Quaternion.Euler(0f, 0f, transform.eulerAngles.z + angularSpeed * step);
        }
    }

    /// <summary>A shape in world space: axis-aligned, rotation ignored.</summary>
    public abstract class Collider2D : Behaviour
    {
        [SerializeField] private bool m_IsTrigger;
        [SerializeField] private PhysicsMaterial2D m_Material;

        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        public PhysicsMaterial2D sharedMaterial { get => m_Material; set => m_Material = value; }
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();

        public abstract Bounds bounds { get; }

        /// <summary>World centre: the transform's position (no caller sets an offset).</summary>
        internal Vector2 WorldCenter => transform.position;

        public abstract Vector2 ClosestPoint(Vector2 position);

        /// <summary>The world-space shape the overlap tests use.</summary>
        internal abstract Shape2D WorldShape { get; }
    }

    /// <summary>A world-space circle or axis-aligned box.</summary>
    internal readonly struct Shape2D
    {
        public readonly bool IsCircle;
        public readonly Vector2 Center;
        public readonly float Radius;
        public readonly Vector2 HalfSize;

        private Shape2D(bool isCircle, Vector2 center, float radius, Vector2 halfSize)
        {
            IsCircle = isCircle;
            Center = center;
            Radius = radius;
            HalfSize = halfSize;
        }

        public static Shape2D Circle(Vector2 center, float radius) => new Shape2D(true, center, radius, new Vector2(radius, radius));
        public static Shape2D Box(Vector2 center, Vector2 halfSize) => new Shape2D(false, center, 0f, halfSize);

        /// <summary>Shared area; touching edges do not count, except that a point (radius 0) inside or on a shape does.</summary>
        public static bool Overlap(Shape2D a, Shape2D b)
        {
            if (a.IsCircle && b.IsCircle)
            {
                float reach = a.Radius + b.Radius;
                float sqr = (a.Center - b.Center).sqrMagnitude;
                bool isPointQuery = a.Radius <= 0f || b.Radius <= 0f;
                return isPointQuery ? sqr <= reach * reach : sqr < reach * reach;
            }
            if (!a.IsCircle && !b.IsCircle)
            {
                return Math.Abs(a.Center.x - b.Center.x) < a.HalfSize.x + b.HalfSize.x &&
                       Math.Abs(a.Center.y - b.Center.y) < a.HalfSize.y + b.HalfSize.y;
            }
            Shape2D circle = a.IsCircle ? a : b;
            Shape2D box = a.IsCircle ? b : a;
            Vector2 closest = box.ClosestPoint(circle.Center);
            if (closest.x == circle.Center.x && closest.y == circle.Center.y) return true;
            return (closest - circle.Center).sqrMagnitude < circle.Radius * circle.Radius;
        }

        public Vector2 ClosestPoint(Vector2 point)
        {
            if (IsCircle)
            {
                Vector2 toPoint = point - Center;
                return toPoint.sqrMagnitude <= Radius * Radius ? point : Center + toPoint.normalized * Radius;
            }
            return new Vector2(
                Mathf.Clamp(point.x, Center.x - HalfSize.x, Center.x + HalfSize.x),
                Mathf.Clamp(point.y, Center.y - HalfSize.y, Center.y + HalfSize.y));
        }
    }

    public class CircleCollider2D : Collider2D
    {
        [SerializeField] private float m_Radius = 0.5f;

        public float radius { get => m_Radius; set => m_Radius = value; }

        internal float WorldRadius
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                return m_Radius * Math.Max(Math.Abs(scale.x), Math.Abs(scale.y));
            }
        }

        public override Bounds bounds
        {
            get
            {
                float r = WorldRadius;
                return new Bounds(WorldCenter, new Vector3(r * 2f, r * 2f, 0f));
            }
        }

        public override Vector2 ClosestPoint(Vector2 position) => WorldShape.ClosestPoint(position);

        internal override Shape2D WorldShape => Shape2D.Circle(WorldCenter, WorldRadius);
    }

    public class BoxCollider2D : Collider2D
    {
        [SerializeField] private Vector2 m_Size = new Vector2(1f, 1f);

        public Vector2 size { get => m_Size; set => m_Size = value; }

        public override Bounds bounds
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                return new Bounds(WorldCenter, new Vector3(m_Size.x * Math.Abs(scale.x), m_Size.y * Math.Abs(scale.y), 0f));
            }
        }

        public override Vector2 ClosestPoint(Vector2 position) => WorldShape.ClosestPoint(position);

        internal override Shape2D WorldShape
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                return Shape2D.Box(WorldCenter, new Vector2(m_Size.x * Math.Abs(scale.x) * 0.5f, m_Size.y * Math.Abs(scale.y) * 0.5f));
            }
        }
    }

    /// <summary>What OnCollisionEnter2D / OnCollisionStay2D receive, seen from one of the two colliders.</summary>
    public class Collision2D
    {
        /// <summary>
        /// The self argument is not used. Unlike Unity's Collision2D, this one offers only the
        /// other collider, with no contact points, relative velocity, rigidbody or game object.
        /// </summary>
        internal Collision2D(Collider2D self, Collider2D other)
        {
            collider = other;
        }

        /// <summary>The other object's collider.</summary>
        public Collider2D collider { get; }
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        private static readonly HashSet<ColliderPair> ignoredPairs = new HashSet<ColliderPair>();
        private static HashSet<ColliderPair> contacts = new HashSet<ColliderPair>();

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
        {
            if (collider1 == null || collider2 == null) return;
            ColliderPair pair = new ColliderPair(collider1, collider2);
            if (ignore) ignoredPairs.Add(pair);
            else ignoredPairs.Remove(pair);
        }

        /// <summary>First enabled collider (triggers included) on an active object in the mask that overlaps the circle.</summary>
        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            Shape2D query = Shape2D.Circle(point, radius);
            foreach (Collider2D collider in LiveColliders())
            {
                if ((layerMask & (1 << collider.gameObject.layer)) == 0) continue;
                if (Shape2D.Overlap(collider.WorldShape, query)) return collider;
            }
            return null;
        }

        /// <summary>Moves the bodies by their velocity, then sends the contact messages of the new overlaps.</summary>
        public static void Simulate(float step)
        {
            foreach (Rigidbody2D body in Object.FindObjectsOfType<Rigidbody2D>())
            {
                body.Integrate(step);
            }

            // Shapes and bodies are read once per step, not once per pair.
            List<Collider2D> colliders = LiveColliders();
            int count = colliders.Count;
            Shape2D[] shapes = new Shape2D[count];
            Rigidbody2D[] bodies = new Rigidbody2D[count];
            for (int i = 0; i < count; i++)
            {
                shapes[i] = colliders[i].WorldShape;
                bodies[i] = colliders[i].attachedRigidbody;
            }

            HashSet<ColliderPair> current = new HashSet<ColliderPair>();
            List<ColliderPair> ordered = new List<ColliderPair>();
            for (int i = 0; i < count; i++)
            {
                for (int j = i + 1; j < count; j++)
                {
                    // Body types are not checked here, so two kinematic or static bodies that
                    // overlap still get messages. Unity by default reports no contacts between
                    // such bodies.
                    if ((object)bodies[i] == null && (object)bodies[j] == null) continue;
                    if ((object)bodies[i] == bodies[j]) continue;
                    if (!Shape2D.Overlap(shapes[i], shapes[j])) continue;
                    ColliderPair pair = new ColliderPair(colliders[i], colliders[j]);
                    if (ignoredPairs.Contains(pair)) continue;
                    current.Add(pair);
                    ordered.Add(pair);
                }
            }

            // A pair that has stopped overlapping is dropped without any message. Unlike Unity,
            // this stub never sends OnCollisionExit2D or OnTriggerExit2D.
            HashSet<ColliderPair> previous = contacts;
            contacts = current;
            foreach (ColliderPair pair in ordered)
            {
                bool isNew = !previous.Contains(pair);
                if (pair.A.isTrigger || pair.B.isTrigger)
                {
                    // A trigger overlap that goes on sends nothing here, whereas Unity sends
                    // OnTriggerStay2D while it lasts.
                    if (!isNew) continue;
                    SendIfLive(pair.A, "OnTriggerEnter2D", pair.B, pair.B);
                    SendIfLive(pair.B, "OnTriggerEnter2D", pair.A, pair.A);
                    continue;
                }

                string message = isNew ? "OnCollisionEnter2D" : "OnCollisionStay2D";
                SendIfLive(pair.A, message, pair.B, new Collision2D(pair.A, pair.B));
                SendIfLive(pair.B, message, pair.A, new Collision2D(pair.B, pair.A));
            }
        }

        /// <summary>Forgets ignored pairs and current contacts (Host.Reset).</summary>
        internal static void Reset()
        {
            ignoredPairs.Clear();
            contacts = new HashSet<ColliderPair>();
        }

        /// <summary>Enabled colliders on active objects whose body (if any) is simulated.</summary>
        private static List<Collider2D> LiveColliders()
        {
            List<Collider2D> result = new List<Collider2D>();
            foreach (Collider2D collider in Object.FindObjectsOfType<Collider2D>())
            {
                if (!collider.enabled) continue;
                Rigidbody2D body = collider.attachedRigidbody;
                if (body != null && !body.simulated) continue;
                result.Add(collider);
            }
            return result;
        }

        // A message computed this step is skipped if either side was destroyed or switched off meanwhile.
        private static void SendIfLive(Collider2D receiver, string message, Collider2D other, object argument)
        {
            if (!IsLive(receiver) || !IsLive(other)) return;
            receiver.gameObject.SendContactMessage(message, argument);
        }

        private static bool IsLive(Collider2D collider) =>
            collider != null && collider.enabled && collider.gameObject.activeInHierarchy;

        /// <summary>An unordered pair of colliders compared by reference.</summary>
        private readonly struct ColliderPair : IEquatable<ColliderPair>
        {
            public readonly Collider2D A;
            public readonly Collider2D B;

            public ColliderPair(Collider2D a, Collider2D b)
            {
                A = a;
                B = b;
            }

            public bool Equals(ColliderPair other) =>
                (ReferenceEquals(A, other.A) && ReferenceEquals(B, other.B)) ||
                (ReferenceEquals(A, other.B) && ReferenceEquals(B, other.A));

            public override bool Equals(object obj) => obj is ColliderPair other && Equals(other);

            public override int GetHashCode() => RuntimeHelpers.GetHashCode(A) ^ RuntimeHelpers.GetHashCode(B);
        }
    }
}
