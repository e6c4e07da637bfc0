// Stand-in for the Unity engine, written for this project: Unity is not on this machine.
// Logging, settings, rendering and UI parts with nothing drawn, and an open-floor navmesh.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }
    }

    public static class PlayerPrefs
    {
        // Kept for the process: there is no disk store.
        private static readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public static float GetFloat(string key, float defaultValue) => floats.TryGetValue(key, out float value) ? value : defaultValue;

        public static void SetFloat(string key, float value)
        {
            floats[key] = value;
        }
    }

    public enum CursorLockMode
    {
        None,
        Locked,
    }

    public static class Cursor
    {
        public static CursorLockMode lockState;
    }

    // No animation is played: parameters are accepted and have no effect.
    public class Animator : Behaviour
    {
        public void SetBool(string name, bool value) { }

        public void SetFloat(string name, float value) { }
    }

    // No particles are drawn: the system only knows that it was played.
    public class ParticleSystem : Component
    {
        /// <summary>
        /// Once played it stays playing for good, whereas Unity stops a non-looping system when its
        /// duration and particles are over.
        /// </summary>
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Returns the first enabled camera of any tag, whereas Unity's Camera.main only returns an
        /// enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => PlayerLoop.Live<Camera>().FirstOrDefault(camera => camera.enabled);
    }

    public class Canvas : Behaviour { }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            listeners.Add(call);
        }

        public void Invoke(T0 arg0)
        {
            listeners.ForEach(listener => listener(arg0));
        }
    }
}

namespace UnityEngine.UI
{
    public class Slider : Behaviour
    {
        public Events.UnityEvent<float> onValueChanged = new Events.UnityEvent<float>();
        private float min;
        private float max = 1f;
        private float current;

        public float minValue
        {
            get => min;
            set { min = value; this.value = current; }
        }

        public float maxValue
        {
            get => max;
            set { max = value; this.value = current; }
        }

        public float value
        {
            get => current;
            set
            {
                float clamped = Mathf.Clamp(value, min, max);
                if (clamped != current)
                {
                    current = clamped;
                    onValueChanged.Invoke(clamped);
                }
            }
        }
    }

    public class Image : Behaviour
    {
        public float fillAmount = 1f;
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Behaviour
    {
        public string text;
    }
}

namespace UnityEngine.AI
{
    public class NavMeshPath { }

    public static class NavMesh
    {
        public const int AllAreas = -1;
        internal static bool built;

        // The built navmesh is one open floor: every path on it is found.
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path) => built;
    }

    // Walks in a straight line on the floor toward its destination at its speed.
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        private Vector3? destination;

        public Vector3 velocity { get; private set; }

        public bool SetDestination(Vector3 target)
        {
            destination = NavMesh.built ? target : destination;
            return NavMesh.built;
        }

        /// <summary>
        /// The agent reaches full speed at once and stops dead on arrival, whereas Unity's agent
        /// speeds up by its acceleration and brakes near the destination. It also never changes the
        /// transform's height.
        /// </summary>
        private void Update()
        {
            velocity = Vector3.zero;
            if (destination == null)
            {
                return;
            }

            Vector3 way = destination.Value - transform.position;
            way.y = 0;
            if (way.magnitude <= speed * Time.deltaTime)
            {
                transform.position += way;
                destination = null;
                return;
            }
            velocity = way.normalized * speed;
            transform.position += velocity * Time.deltaTime;
        }
    }
}

namespace Unity.AI.Navigation
{
    public class NavMeshSurface : UnityEngine.Behaviour
    {
        /// <summary>
        /// Bakes nothing from the scene's geometry: it only marks the navmesh as built, after which
        /// every path is found.
        /// </summary>
        public void BuildNavMesh()
        {
            UnityEngine.AI.NavMesh.built = true;
        }
    }
}
