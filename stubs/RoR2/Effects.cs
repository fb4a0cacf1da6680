/*
 * Stand-in for the game's visual effects (plain, not a renderer): effect components that hold values,
 * a timer that destroys its object, and an EffectManager that records each effect it is asked to
 * show in EffectManager.spawned instead of drawing it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public enum EffectIndex { Invalid = -1 }
    public enum NetworkSoundEventIndex { Invalid = -1 }

    public class EffectDef
    {
        public GameObject prefab;

        public EffectDef(GameObject prefab)
        {
            this.prefab = prefab;
        }
    }

    public class EffectComponent : MonoBehaviour
    {
        public bool applyScale, parentToReferencedTransform, positionAtReferencedTransform;
        public EffectIndex effectIndex = EffectIndex.Invalid;
        public string soundName;
    }

    public class VFXAttributes : MonoBehaviour
    {
        public enum VFXPriority { Low, Medium, Always }

        public VFXPriority vfxPriority;
        public bool DoNotPool;
    }

    public class DestroyOnTimer : MonoBehaviour
    {
        public float duration;
        public float age;

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age >= duration)
            {
                Destroy(gameObject);
            }
        }
    }

    public class PulseController : MonoBehaviour
    {
        public float finalRadius, duration;
    }

    public class Tracer : MonoBehaviour
    {
        public float speed, length;
    }

    public class TemporaryVisualEffect : MonoBehaviour
    {
    }

    public class ScaleParticleSystemDuration : MonoBehaviour
    {
        public float newDuration;
    }

    public struct Wave
    {
        public float amplitude, frequency, cycleOffset;
    }

    public class ShakeEmitter : MonoBehaviour
    {
        public Wave wave;
    }

    public class NetworkSoundEventDef : ScriptableObject
    {
        public NetworkSoundEventIndex index;
    }

    public class EffectData
    {
        public Vector3 origin, start;
        public float scale = 1f, genericFloat;
        public NetworkSoundEventIndex networkSoundEventIndex = NetworkSoundEventIndex.Invalid;
        public GameObject rootObject;
        public int modelChildIndex = -1;
        public HurtBox hurtBox;

        public void SetChildLocatorTransformReference(GameObject rootObject, int childIndex)
        {
            this.rootObject = rootObject;
            modelChildIndex = childIndex;
        }

        public void SetNetworkedObjectReference(GameObject networkedObject)
        {
            rootObject = networkedObject;
        }

        public void SetHurtBoxReference(HurtBox hurtBox)
        {
            this.hurtBox = hurtBox;
        }
    }

    public static class EffectManager
    {
        public class SpawnedEffect
        {
            public GameObject prefab;
            public EffectData data;
            public string muzzleName;
        }

        public static readonly List<SpawnedEffect> spawned = new List<SpawnedEffect>();

        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            // Records the request and shows nothing, unlike the game, which instantiates the
            // effect and, when transmit is set, sends it to clients.
            spawned.Add(new SpawnedEffect { prefab = effectPrefab, data = effectData });
        }

        /// <summary>
        /// Shows the effect at the named child of the object's model, or at the object.
        /// </summary>
        public static void SimpleMuzzleFlash(GameObject effectPrefab, GameObject obj, string muzzleName, bool transmit)
        {
            ModelLocator modelLocator = obj.GetComponent<ModelLocator>();
            ChildLocator childLocator = modelLocator && modelLocator.modelTransform ? modelLocator.modelTransform.GetComponent<ChildLocator>() : null;
            Transform muzzle = childLocator ? childLocator.FindChild(muzzleName) : null;
            EffectData effectData = new EffectData { origin = muzzle ? muzzle.position : obj.transform.position };
            spawned.Add(new SpawnedEffect { prefab = effectPrefab, data = effectData, muzzleName = muzzleName });
        }

        public static void SimpleEffect(GameObject effectPrefab, Vector3 position, Quaternion rotation, bool transmit)
        {
            // The rotation is dropped in this stub; the game passes it on in the effect data.
            SpawnEffect(effectPrefab, new EffectData { origin = position }, transmit);
        }
    }
}
