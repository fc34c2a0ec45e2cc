// Stand-in for the Unity engine's parts that the plugin drives: Animator, audio, Light,
// ParticleSystem, Material and the renderers and camera, each keeping its state plainly.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        public readonly List<string> triggers = new();
        readonly Dictionary<string, bool> bools = new();

        public void SetTrigger(string name) => triggers.Add(name);
        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out var value) && value;
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public readonly List<AudioClip> oneShots = new();

        public bool isPlaying { get; private set; }

        // As in Unity, a source with no clip plays nothing.
        public void Play() => isPlaying = clip != null;
        public void Stop() => isPlaying = false;
        public void PlayOneShot(AudioClip clip) => oneShots.Add(clip);
    }

    public class Light : Behaviour
    {
        public float intensity = 1f;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new();

        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out var value) ? value : 0f;
    }

    public class SkinnedMeshRenderer : Component
    {
        public Material[] materials = new Material[0];
    }

    public class TrailRenderer : Component
    {
    }

    public class Camera : Behaviour
    {
    }
}

namespace UnityEngine.AI
{
    /// <summary>Moves its transform straight toward the destination at its speed each frame.</summary>
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public float angularSpeed = 120f;
        bool hasDestination;
        Vector3 target;

        public Vector3 destination
        {
            get => target;
            set
            {
                target = value;
                hasDestination = true;
            }
        }

        public bool SetDestination(Vector3 target)
        {
            destination = target;
            return true;
        }

        void Update()
        {
            if (hasDestination) transform.position = Vector3.MoveTowards(transform.position, target, speed * Time.deltaTime);
        }
    }
}

namespace UnityEngine.Audio
{
    // The plugin imports this namespace and uses nothing from it.
    internal static class Namespace
    {
    }
}

namespace Unity.Collections
{
    // The plugin imports this namespace and uses nothing from it.
    internal static class Namespace
    {
    }
}
