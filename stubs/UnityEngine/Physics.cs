// Stand-in for the Unity engine, written for this project: Unity is not on this machine.
// Physics: sphere colliders, rigidbodies with gravity over a floor at y = 0, overlaps and trigger messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezeAll = 126,
    }

    public class Collider : Component
    {
        public bool isTrigger;
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
    }

    public class Rigidbody : Component
    {
        public RigidbodyConstraints constraints;
        public Vector3 velocity;

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        /// <summary>
        /// Moves the body at once, whereas Unity applies the move during the next physics step.
        /// </summary>
        public void MovePosition(Vector3 position)
        {
            this.position = position;
        }

        // A force over one physics step on a body of mass 1.
        public void AddForce(Vector3 force)
        {
            velocity += force * Time.fixedDeltaTime;
        }
    }

    public struct LayerMask
    {
        // The project's layers, which Unity keeps in its project settings.
        private static readonly string[] layers = { "Default", "Interactable", "ItemBase" };

        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;

        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        public static int NameToLayer(string layerName) => Array.IndexOf(layers, layerName);

        /// <summary>
        /// An unknown name gives layer -1, and 1 &lt;&lt; -1 sets bit 31, whereas Unity leaves
        /// unknown names out. A name listed twice is added twice here, whereas Unity combines
        /// layers with a bitwise OR.
        /// </summary>
        public static int GetMask(params string[] layerNames) => layerNames.Sum(name => 1 << NameToLayer(name));
    }

    public static class Physics
    {
        private static HashSet<(SphereCollider, SphereCollider)> touching = new HashSet<(SphereCollider, SphereCollider)>();

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) =>
            PlayerLoop.Live<SphereCollider>().Where(c => (layerMask & 1 << c.gameObject.layer) != 0 && Overlap(c.transform.position, position, c.radius + radius)).ToArray();

        private static bool Overlap(Vector3 a, Vector3 b, float distance) => Vector3.Distance(a, b) <= distance;

        internal static void Step()
        {
            foreach (Rigidbody body in PlayerLoop.Live<Rigidbody>().Where(b => b.constraints != RigidbodyConstraints.FreezeAll))
            {
                body.velocity.y -= 9.81f * Time.fixedDeltaTime;
                Vector3 position = body.position + body.velocity * Time.fixedDeltaTime;
                if (position.y <= 0)
                {
                    position.y = 0;
                    body.velocity = new Vector3(body.velocity.x, 0, body.velocity.z) * 0.9f;
                }
                body.position = position;
            }

            // Trigger messages: an overlap with a trigger begins or ends, and one of the two has a Rigidbody.
            List<SphereCollider> colliders = PlayerLoop.Live<SphereCollider>();
            var now = new HashSet<(SphereCollider, SphereCollider)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    SphereCollider a = colliders[i], b = colliders[j];
                    if ((a.isTrigger || b.isTrigger) && (a.GetComponent<Rigidbody>() || b.GetComponent<Rigidbody>())
                        && Overlap(a.transform.position, b.transform.position, a.radius + b.radius))
                    {
                        now.Add((a, b));
                    }
                }
            }
            Send(now.Except(touching), "OnTriggerEnter");
            Send(touching.Except(now), "OnTriggerExit");
            touching = now;
        }

        private static void Send(IEnumerable<(SphereCollider, SphereCollider)> pairs, string message)
        {
            foreach ((SphereCollider a, SphereCollider b) in pairs.ToList())
            {
                a.gameObject.components.OfType<MonoBehaviour>().ToList().ForEach(receiver => PlayerLoop.Send(receiver, message, b));
                b.gameObject.components.OfType<MonoBehaviour>().ToList().ForEach(receiver => PlayerLoop.Send(receiver, message, a));
            }
        }
    }
}
