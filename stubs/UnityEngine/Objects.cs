// Stands in for the Unity engine, which these machines lack: its objects and components, only the members
// that the game's scripts call (and AddComponent, which a scene's layout needs). Audio is a device: a sound
// played is written as a line. Nothing is drawn.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        // A prefab is a GameObject kept inactive, out of the scene; its clone comes into the scene active.
        public static T Instantiate<T>(T original) where T : Object => (T)original.Clone();

        internal virtual Object Clone() => (Object)MemberwiseClone();
        public override string ToString() => $"{name} ({GetType().FullName})";
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public string tag = "Untagged";
        public bool activeSelf { get; private set; } = true;
        public Transform transform => (Transform)components[0];

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
            Host.scene.Add(this);
        }

        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        /// <summary>
        /// Looks only on this object in this stub, unlike Unity, which also searches the object's
        /// children.
        /// </summary>
        public T GetComponentInChildren<T>() => GetComponent<T>();

        internal override Object Clone()
        {
            // In this stub the clone is active whatever the original's state, unlike Unity's
            // Instantiate, which keeps the original's active state.
            GameObject clone = new GameObject(name + "(Clone)") { tag = tag };
            clone.components.Clear();
            foreach (Component component in components)
            {
                Component copy = (Component)component.Clone();
                copy.gameObject = clone;
                clone.components.Add(copy);
            }
            return clone;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Quaternion rotation = Quaternion.identity;
        public Vector3 forward => rotation * new Vector3(0, 0, 1);
    }

    public class MonoBehaviour : Component
    {
        public void StartCoroutine(IEnumerator routine) => Host.StartCoroutine(routine);
    }

    public class Rigidbody : Component
    {
        public float mass = 1.0f;
        public Vector3 velocity;
        public bool useGravity = true;
        internal Vector3 force;

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public void AddForce(Vector3 force) => this.force += force;
    }

    public class Collider : Component
    {
        public bool isTrigger;
    }

    public class CapsuleCollider : Collider
    {
        public float radius = 0.5f;
    }

    public class Camera : Component { }

    public class Skybox : Component
    {
        public Material material;
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.GetValueOrDefault(name);
    }

    public class AudioClip : Object { }

    public class AudioSource : Component
    {
        public float pitch = 1.0f;
        public float volume = 1.0f;
        public AudioClip clip;
        public void Play() => PlayOneShot(clip);
        /// <summary>
        /// Does nothing in this stub; in Unity it stops the clip the source is playing.
        /// </summary>
        public void Stop() { }
        public void PlayOneShot(AudioClip clip) => Debug.Log("♪ " + clip.name);
    }

    public class SkinnedMeshRenderer : Component
    {
        Material[] shared = new Material[0];

        public Material[] materials
        {
            // Returns the same Material objects in a new array, unlike Unity, whose materials
            // getter gives this renderer its own instanced copies.
            get => (Material[])shared.Clone();
            set => shared = (Material[])value.Clone();
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }
}
