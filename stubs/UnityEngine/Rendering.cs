/*
 * Stand-in for the Unity engine (plain, not a rebuilt engine): components that only hold values:
 * CharacterController, Animator, Light, ParticleSystem (modules write through to their system)
 * and the renderers.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class CharacterController : Component
    {
    }

    public class Animator : Behaviour
    {
        public readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public readonly List<string> layerNames = new List<string>();
        public readonly List<(int layer, int stateNameHash)> played = new List<(int layer, int stateNameHash)>();

        public float GetFloat(string name) => floats.TryGetValue(name, out float value) ? value : 0f;

        public void SetFloat(string name, float value) => floats[name] = value;

        // Layer names get 0, 1, 2, ... in the order they are first asked for.
        public int GetLayerIndex(string layerName)
        {
            // Adds any name it has not seen, so every name gets a non-negative index. Unity
            // returns -1 for a layer name the controller does not have.
            if (!layerNames.Contains(layerName)) layerNames.Add(layerName);
            return layerNames.IndexOf(layerName);
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            // This only records the layer and the hash. normalizedTime is ignored and no state
            // changes, unlike Unity, where Play switches the animator to that state.
            played.Add((layer, stateNameHash));
        }
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float colorTemperature = 6500f;
        public bool useColorTemperature;
        public float range = 10f;
        public float intensity = 1f;
    }

    public enum ParticleSystemCurveMode
    {
        Constant,
        Curve,
        TwoCurves,
        TwoConstants
    }

    // The module values live in the system's own fields, so Instantiate copies them.
    public class ParticleSystem : Component
    {
        public float simulationSpeed = 1f;
        public MinMaxCurve startLifetime = new MinMaxCurve(5f);
        public MinMaxGradient startColor = new MinMaxGradient(Color.white);
        public MinMaxCurve startSize = new MinMaxCurve(1f);
        public float duration = 5f;
        public int maxParticles = 1000;
        public bool trailsEnabled;
        public MinMaxGradient trailColorOverLifetime = new MinMaxGradient(Color.white);

        public MainModule main => new MainModule(this);

        public TrailModule trails => new TrailModule(this);

        public struct MainModule
        {
            public ParticleSystem system;

            public MainModule(ParticleSystem system) => this.system = system;

            public float simulationSpeed { get => system.simulationSpeed; set => system.simulationSpeed = value; }
            public MinMaxCurve startLifetime { get => system.startLifetime; set => system.startLifetime = value; }
            public MinMaxGradient startColor { get => system.startColor; set => system.startColor = value; }
            public MinMaxCurve startSize { get => system.startSize; set => system.startSize = value; }
            public float duration { get => system.duration; set => system.duration = value; }
            public int maxParticles { get => system.maxParticles; set => system.maxParticles = value; }
        }

        public struct TrailModule
        {
            public ParticleSystem system;

            public TrailModule(ParticleSystem system) => this.system = system;

            public bool enabled { get => system.trailsEnabled; set => system.trailsEnabled = value; }
            public MinMaxGradient colorOverLifetime { get => system.trailColorOverLifetime; set => system.trailColorOverLifetime = value; }
        }

        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode;
            public float constant;

            public MinMaxCurve(float constant)
            {
                mode = ParticleSystemCurveMode.Constant;
                this.constant = constant;
            }
        }

        public struct MinMaxGradient
        {
            public Color color;
            public Gradient gradient;

            public MinMaxGradient(Color color)
            {
                this.color = color;
                gradient = null;
            }

            public MinMaxGradient(Gradient gradient)
            {
                color = Color.white;
                this.gradient = gradient;
            }
        }
    }

    public class Renderer : Component
    {
        public Material[] materials = new Material[0];

        // The first material; setting it replaces the first, creating the array when empty.
        public Material material
        {
            // Returns the shared first entry. Unity's material getter instead gives this renderer
            // its own copy of the material and returns that copy.
            get { return materials.Length > 0 ? materials[0] : null; }
            set
            {
                if (materials.Length == 0) materials = new Material[1];
                materials[0] = value;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class ParticleSystemRenderer : Renderer
    {
        public float minParticleSize;
        public float maxParticleSize = 0.5f;
    }

    public class LineRenderer : Renderer
    {
        public Gradient colorGradient = new Gradient();
        public Color startColor = Color.white;
        public Color endColor = Color.white;
        public float widthMultiplier = 1f;
        public float startWidth = 1f;
        public float endWidth = 1f;
        public Vector3[] positions = new Vector3[2];

        public void SetPosition(int index, Vector3 position) => positions[index] = position;

        public Vector3 GetPosition(int index) => positions[index];
    }

    public class TrailRenderer : Renderer
    {
        public Gradient colorGradient = new Gradient();
        public Color startColor = Color.white;
        public Color endColor = Color.white;
        public float startWidth = 1f;
        public float endWidth = 1f;
    }
}
