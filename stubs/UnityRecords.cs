// Stand-in for the Unity engine's rendering, animation and audio components. Nothing is drawn or
// heard: each keeps a plain record of what the scripts set, for the start's `show` and the tests.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Component
    {
        public float fieldOfView = 60f;
        public static Camera main => Engine.objects.Where(g => g.activeInHierarchy && g.CompareTag("MainCamera"))
            .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null);
    }

    public class Material
    {
        public readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public Material() { }
        public Material(Material source) { if (source != null) colors = new Dictionary<string, Color>(source.colors); }
        public Color GetColor(string property) => colors.GetValueOrDefault(property);
        public void SetColor(string property, Color color) => colors[property] = color;
    }

    public class Renderer : Component
    {
        public Material sharedMaterial;
        bool instanced;
        // The first access gives the renderer its own copy, which sharedMaterial then names.
        public Material material
        {
            get
            {
                if (!instanced) { sharedMaterial = new Material(sharedMaterial); instanced = true; }
                return sharedMaterial;
            }
        }
    }

    public class Animator : Component
    {
        public readonly List<string> triggers = new List<string>();
        readonly Dictionary<int, float> weights = new Dictionary<int, float>();
        public string state;
        public float normalizedTime;
        public void SetTrigger(string name) => triggers.Add(name);
        public float GetLayerWeight(int layer) => weights.GetValueOrDefault(layer);
        public void SetLayerWeight(int layer, float weight) => weights[layer] = weight;
        public void Play(string stateName, int layer, float time) { state = stateName; normalizedTime = time; }
    }

    public class Animation : Component
    {
        public bool isPlaying;
        public void Play() => isPlaying = true;
    }

    public class AudioSource : Component
    {
        public float volume = 1f;
        public bool isPlaying;
        public void Play() => isPlaying = true;
    }

    public class ParticleSystem : Component
    {
        public bool loop = true;
    }
}
