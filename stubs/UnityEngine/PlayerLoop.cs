// Stand-in for the Unity engine, written for this project: Unity is not on this machine.
// The player loop, time, input and scene loading. PlayerLoop.Frame, Input.SetKeys, Input.SetAxis and
// SceneManager.RegisterScene are the host's calls: Unity has none of them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.AI;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        private class Coroutine
        {
            public MonoBehaviour owner;
            public IEnumerator routine;
            public float wait;
            public int startFrame;
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static float fixedTime;
        private static int frame;

        internal static List<T> Live<T>() => objects.Where(o => !o.destroyed && o.activeInHierarchy).SelectMany(o => o.components).OfType<T>().ToList();

        // One frame of 1/50 s: Awake and Start what is new, FixedUpdate with the physics step, Update, coroutines.
        public static void Frame()
        {
            frame++;
            Time.deltaTime = Time.fixedDeltaTime * Time.timeScale;
            Time.time += Time.deltaTime;
            AudioSettings.dspTime += Time.fixedDeltaTime;

            AwakeNew();
            foreach (Behaviour behaviour in Live<Behaviour>().Where(b => !b.started && b.enabled))
            {
                behaviour.started = true;
                Send(behaviour, "Start");
            }

            for (fixedTime += Time.deltaTime; fixedTime >= Time.fixedDeltaTime; fixedTime -= Time.fixedDeltaTime)
            {
                Live<Behaviour>().ForEach(b => Send(b, "FixedUpdate"));
                Physics.Step();
            }
            Live<Behaviour>().ForEach(b => Send(b, "Update"));

            foreach (Coroutine coroutine in coroutines.ToList())
            {
                if (!coroutine.owner || !coroutine.owner.gameObject.activeInHierarchy)
                {
                    coroutines.Remove(coroutine);
                }
                else if (coroutine.startFrame != frame && (coroutine.wait -= Time.deltaTime) <= 0 && !Step(coroutine))
                {
                    coroutines.Remove(coroutine);
                }
            }
            Input.EndFrame();
        }

        // Awakes the live behaviours that have not been awoken: a loaded scene's, or a clone's at once.
        internal static void AwakeNew()
        {
            foreach (Behaviour behaviour in Live<Behaviour>().Where(b => !b.awoken))
            {
                behaviour.awoken = true;
                Send(behaviour, "Awake");
            }
        }

        internal static void Send(Component receiver, string message, params object[] args)
        {
            MethodInfo method = receiver.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method == null || !receiver || !receiver.gameObject.activeInHierarchy || receiver is Behaviour { enabled: false })
            {
                return;
            }

            try
            {
                method.Invoke(receiver, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = owner, routine = routine, startFrame = frame };
            if (Step(coroutine))
            {
                coroutines.Add(coroutine);
            }
        }

        private static bool Step(Coroutine coroutine)
        {
            try
            {
                if (!coroutine.routine.MoveNext())
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return false;
            }
            coroutine.wait = coroutine.routine.Current is WaitForSeconds wait ? wait.seconds : 0;
            return true;
        }

        internal static void Unload()
        {
            foreach (GameObject gameObject in objects)
            {
                gameObject.destroyed = true;
                gameObject.components.ForEach(c => c.destroyed = true);
            }
            objects.Clear();
            coroutines.Clear();
            NavMesh.built = false;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float fixedDeltaTime = 0.02f;
        public static float timeScale = 1f;
    }

    public enum KeyCode
    {
        None, A, D, E, F, Q, S, W, UpArrow, DownArrow, RightArrow, LeftArrow, LeftShift, Escape,
    }

    public static class Input
    {
        private static HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static HashSet<KeyCode> heldLastFrame = new HashSet<KeyCode>();
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static bool GetKey(KeyCode key) => held.Contains(key);

        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !heldLastFrame.Contains(key);

        public static bool GetKeyUp(KeyCode key) => !held.Contains(key) && heldLastFrame.Contains(key);

        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float value) ? value : 0;

        // The host's: the keys held from the next frame on, all others released.
        public static void SetKeys(params KeyCode[] keys)
        {
            held = new HashSet<KeyCode>(keys);
        }

        // The host's: the value an axis gives from the next frame on.
        public static void SetAxis(string axisName, float value)
        {
            axes[axisName] = value;
        }

        internal static void EndFrame()
        {
            heldLastFrame = new HashSet<KeyCode>(held);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        private static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();

        // The host's: the code that builds the scene under a build index, as Unity's build settings list scenes.
        public static void RegisterScene(int sceneBuildIndex, Action build)
        {
            scenes[sceneBuildIndex] = build;
        }

        // Ends every object of the scene and builds the new one; its objects Awake in the next frame.
        public static void LoadScene(int sceneBuildIndex)
        {
            PlayerLoop.Unload();
            scenes[sceneBuildIndex]();
        }
    }
}
