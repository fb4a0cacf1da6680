/*
 * Stand-in for the Unity engine (plain, not a rebuilt engine): assets that only hold values:
 * Sprite, Material (properties keyed by name), AssetBundle, AnimationCurve and Gradient.
 */
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class Sprite : Object
    {
    }

    public class Material : Object
    {
        public readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            foreach (KeyValuePair<string, object> p in source.properties) properties[p.Key] = p.Value;
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public void SetColor(string propertyName, Color value) => properties[propertyName] = value;

        public Color GetColor(string propertyName) => properties.TryGetValue(propertyName, out object value) && value is Color c ? c : default;
    }

    public class AssetBundle : Object
    {
        // null when the file is missing; nothing inside the file is read.
        public static AssetBundle LoadFromFile(string path) => File.Exists(path) ? new AssetBundle { name = Path.GetFileName(path) } : null;
    }

    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    public class AnimationCurve
    {
        /// <summary>
        /// The array is stored as given and never sorted, whereas Unity copies keys in and out and
        /// sorts them by time; Evaluate assumes the times ascend.
        /// </summary>
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys) => this.keys = keys;

        // Linear between keys (sorted by time), clamped to the end values; 0 without keys.
        public float Evaluate(float time)
        {
            if (keys == null || keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                Keyframe a = keys[i - 1], b = keys[i];
                if (time > b.time) continue;
                float span = b.time - a.time;
                // A straight line, unlike Unity's curve, which follows each key's tangents: keys
                // (0,0) and (2,10) at time 0.5 give 10 * 0.5 / 2 = 2.5.
                return span <= 0f ? b.value : a.value + (b.value - a.value) * (time - a.time) / span;
            }
            return keys[keys.Length - 1].value;
        }
    }

    public enum GradientMode
    {
        Blend,
        Fixed
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color color, float time)
        {
            this.color = color;
            this.time = time;
        }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    public class Gradient
    {
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
        public GradientMode mode;

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }
    }
}
