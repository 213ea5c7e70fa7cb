// Stands in for the Unity engine: box colliders (a centre and a size, not rotated), the
// CharacterController, trigger and collision messages, and Physics.Raycast.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool isTrigger;
        public Vector3 center;
        public Vector3 size = new Vector3(1, 1, 1);

        internal Vector3 Min => transform.position + center - size * 0.5f;
        internal Vector3 Max => transform.position + center + size * 0.5f;

        internal bool Overlaps(Collider other)
        {
            Vector3 a0 = Min, a1 = Max, b0 = other.Min, b1 = other.Max;
            return a0.x < b1.x && b0.x < a1.x && a0.y < b1.y && b0.y < a1.y && a0.z < b1.z && b0.z < a1.z;
        }

        internal bool Holds(Vector3 p)
        {
            Vector3 a0 = Min, a1 = Max;
            return a0.x <= p.x && p.x <= a1.x && a0.y <= p.y && p.y <= a1.y && a0.z <= p.z && p.z <= a1.z;
        }
    }

    public class CharacterController : Collider
    {
        /// <summary>
        /// Only adds the motion to the position. Unity's CharacterController.Move stops at
        /// colliders and slides along them, but this stub checks nothing on the way.
        /// </summary>
        public void Move(Vector3 motion)
        {
            transform.position = transform.position + motion;
        }
    }

    public class Collision
    {
        internal Collision(Collider collider)
        {
            this.collider = collider;
        }

        public Collider collider { get; }
    }

    public struct Ray
    {
        internal Vector3 origin;
        internal Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }

    public struct RaycastHit
    {
        public Transform transform { get; internal set; }
    }

    public static class Physics
    {
        private static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        /// <summary>The nearest solid collider along the ray within the distance; one that holds the
        /// ray's origin is not hit.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            float nearest = maxDistance;
            // Triggers are always skipped here, whereas Unity's Raycast hits triggers by default.
            foreach (Collider collider in ActiveColliders().Where(c => !c.isTrigger && !c.Holds(ray.origin)))
            {
                float? distance = Entry(ray, collider.Min, collider.Max);
                if (distance <= nearest)
                {
                    nearest = distance.Value;
                    hitInfo.transform = collider.transform;
                }
            }
            return hitInfo.transform != null;
        }

        /// <summary>Sends OnTriggerEnter/Exit and OnCollisionEnter for the pairs of active colliders that
        /// started or stopped overlapping since the last step.</summary>
        internal static void Step()
        {
            List<Collider> colliders = ActiveColliders().ToList();
            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                    if (colliders[i].Overlaps(colliders[j])) now.Add((colliders[i], colliders[j]));

            foreach ((Collider a, Collider b) in now.Where(pair => !touching.Contains(pair)).ToList())
            {
                if (a.isTrigger || b.isTrigger)
                {
                    Send(a, "OnTriggerEnter", b);
                    Send(b, "OnTriggerEnter", a);
                }
                else
                {
                    Send(a, "OnCollisionEnter", new Collision(b));
                    Send(b, "OnCollisionEnter", new Collision(a));
                }
            }
            // A pair whose collider went inactive or left the scene ends without a message.
            foreach ((Collider a, Collider b) in touching.Where(pair => !now.Contains(pair)).ToList())
            {
                // Only trigger pairs get an exit message: this stub sends no OnCollisionExit and
                // no Stay messages, all of which Unity sends.
                if ((a.isTrigger || b.isTrigger) && colliders.Contains(a) && colliders.Contains(b))
                {
                    Send(a, "OnTriggerExit", b);
                    Send(b, "OnTriggerExit", a);
                }
            }
            touching = now;
        }

        internal static void Clear()
        {
            touching.Clear();
        }

        private static IEnumerable<Collider> ActiveColliders()
        {
            return Engine.objects.Where(go => go.activeInHierarchy).SelectMany(go => go.components.OfType<Collider>());
        }

        private static void Send(Collider to, string message, object argument)
        {
            foreach (MonoBehaviour script in to.gameObject.components.OfType<MonoBehaviour>().ToList()) script.Send(message, argument);
        }

        /// <summary>The distance along the ray to where it enters the box, if it does.</summary>
        private static float? Entry(Ray ray, Vector3 min, Vector3 max)
        {
            float near = 0, far = float.MaxValue;
            float[] o = { ray.origin.x, ray.origin.y, ray.origin.z };
            float[] d = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] lo = { min.x, min.y, min.z };
            float[] hi = { max.x, max.y, max.z };
            for (int axis = 0; axis < 3; axis++)
            {
                if (d[axis] == 0)
                {
                    if (o[axis] < lo[axis] || o[axis] > hi[axis]) return null;
                    continue;
                }
                float t0 = (lo[axis] - o[axis]) / d[axis], t1 = (hi[axis] - o[axis]) / d[axis];
                near = System.Math.Max(near, System.Math.Min(t0, t1));
                far = System.Math.Min(far, System.Math.Max(t0, t1));
                if (near > far) return null;
            }
            return near;
        }
    }
}
