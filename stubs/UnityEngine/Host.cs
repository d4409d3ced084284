// Stands in for the Unity player, which these machines lack: the scene, the frame loop, coroutines, simple
// physics and triggers, and scene loading. The host drives it with Frame, Press and SceneLoader, nothing else.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        const float Step = 0.02f;

        class Routine
        {
            public IEnumerator body;
            public double at;
            public int frame;
        }

        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal static string sceneToLoad;
        static readonly List<Routine> routines = new List<Routine>();
        static readonly HashSet<Component> started = new HashSet<Component>();
        static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
        static HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        static double now, fixedTime;
        static int frame;

        // Gets the name of each scene that SceneManager.LoadScene asks for, once the old scene is dropped.
        public static Action<string> SceneLoader;

        // The key is down and held in the next frame.
        public static void Press(KeyCode key) => pressed.Add(key);

        // Runs one frame that took the given real time.
        public static void Frame(float seconds)
        {
            frame++;
            Input.heldBefore = Input.held;
            Input.held = pressed;
            pressed = new HashSet<KeyCode>();
            // deltaTime is never capped here, unlike Unity, which limits it to
            // Time.maximumDeltaTime (a third of a second by default). So one long frame runs many
            // fixed steps.
            Time.deltaTime = seconds * Time.timeScale;
            foreach (MonoBehaviour behaviour in Active<MonoBehaviour>().Where(started.Add))
            {
                Send(behaviour, "Start");
            }
            for (fixedTime += Time.deltaTime; fixedTime >= Step; fixedTime -= Step)
            {
                FixedStep();
            }
            Send(Active<MonoBehaviour>(), "Update");
            now += Time.deltaTime;
            foreach (Routine routine in routines.ToList())
            {
                if (routine.frame < frame && now >= routine.at && !Advance(routine))
                {
                    routines.Remove(routine);
                }
            }
            if (sceneToLoad != null)
            {
                string name = sceneToLoad;
                sceneToLoad = null;
                scene.Clear();
                routines.Clear();
                started.Clear();
                touching.Clear();
                SceneLoader?.Invoke(name);
            }
        }

        internal static void StartCoroutine(IEnumerator body)
        {
            Routine routine = new Routine { body = body };
            if (Advance(routine))
            {
                routines.Add(routine);
            }
        }

        static bool Advance(Routine routine)
        {
            if (!routine.body.MoveNext())
            {
                return false;
            }
            routine.frame = frame;
            routine.at = now + ((routine.body.Current as WaitForSeconds)?.seconds ?? 0);
            return true;
        }

        static void FixedStep()
        {
            Send(Active<MonoBehaviour>(), "FixedUpdate");
            foreach (Rigidbody body in Active<Rigidbody>())
            {
                body.velocity += ((body.useGravity ? Physics.gravity : default) + body.force * (1.0f / body.mass)) * Step;
                body.force = default;
                body.position += body.velocity * Step;
            }
            // Each collider is a sphere of its radius about its position; a trigger meeting is told once.
            List<Collider> colliders = Active<Collider>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    // No Rigidbody is needed for a meeting here, unlike Unity, which sends
                    // OnTriggerEnter only when one of the two has one.
                    bool meet = (a.isTrigger || b.isTrigger)
                        && (a.transform.position - b.transform.position).magnitude < Radius(a) + Radius(b);
                    if (!meet)
                    {
                        touching.Remove((a, b));
                    }
                    else if (touching.Add((a, b)))
                    {
                        Send(a.gameObject.components.OfType<MonoBehaviour>().ToList(), "OnTriggerEnter", b);
                        Send(b.gameObject.components.OfType<MonoBehaviour>().ToList(), "OnTriggerEnter", a);
                    }
                }
            }
        }

        static float Radius(Collider collider) => (collider as CapsuleCollider)?.radius ?? 0;

        static List<T> Active<T>() => scene.Where(o => o.activeSelf).SelectMany(o => o.components.OfType<T>()).ToList();

        static void Send(List<MonoBehaviour> behaviours, string message, params object[] args)
        {
            foreach (MonoBehaviour behaviour in behaviours)
            {
                Send(behaviour, message, args);
            }
        }

        // As Unity, a message is a method found by its name, sent only while the object is active.
        static void Send(MonoBehaviour behaviour, string message, params object[] args)
        {
            MethodInfo method = behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method != null && behaviour.gameObject.activeSelf)
            {
                method.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
        }
    }
}
