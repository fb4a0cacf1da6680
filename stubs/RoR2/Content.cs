/*
 * Stand-in for the game's content definitions (plain, not the game): item, equipment, key item and
 * buff definitions with their indices, the static content tables the plug-in reads, the layer masks,
 * and the static Util helpers. Indices are handed out in creation order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public enum ItemIndex { None = -1, LunarTrinket, BoostHp, BoostDamage, BoostAttackSpeed, AdaptiveArmor, BoostCharacterScale, OutOfCombatArmor, WyrmOnHit, Count }
    public enum EquipmentIndex { None = -1, AffixLunar, EliteBeadEquipment }
    public enum KeyItemIndex { None = -1, CursedBook }
    public enum BuffIndex { None = -1 }
    public enum BodyIndex { None = -1 }

    public class ItemDef : ScriptableObject
    {
        public ItemIndex itemIndex;
        public ItemDef(ItemIndex index) { itemIndex = index; name = index.ToString(); }
    }

    public class EquipmentDef : ScriptableObject
    {
        public EquipmentIndex equipmentIndex;
        public EquipmentDef(EquipmentIndex index) { equipmentIndex = index; name = index.ToString(); }
    }

    public class KeyItemDef : ScriptableObject
    {
        public KeyItemIndex keyItemIndex;
        public KeyItemDef(KeyItemIndex index) { keyItemIndex = index; name = index.ToString(); }
    }

    public class EliteDef : ScriptableObject
    {
    }

    public class BuffDef : ScriptableObject
    {
        public enum Flags { None = 0 }
        public enum StackingDisplayMethod { Default, Percentage }

        public BuffIndex buffIndex;
        public Color buffColor;
        public bool canStack, isDebuff, isCooldown, isHidden, ignoreGrowthNectar, isDOT;
        public Sprite iconSprite;
        public EliteDef eliteDef;
        public Flags flags;
        public StackingDisplayMethod stackingDisplayMethod;

        /// <summary>
        /// Each new buff takes the next catalog index at construction in this stub; in the game
        /// BuffCatalog assigns buff indices when the catalog is initialized.
        /// </summary>
        public BuffDef()
        {
            buffIndex = (BuffIndex)BuffCatalog.buffDefs.Count;
            BuffCatalog.buffDefs.Add(this);
        }
    }

    public static class BuffCatalog
    {
        public static readonly List<BuffDef> buffDefs = new List<BuffDef>();

        public static BuffDef GetBuffDef(BuffIndex buffIndex)
        {
            return (int)buffIndex >= 0 && (int)buffIndex < buffDefs.Count ? buffDefs[(int)buffIndex] : null;
        }
    }

    public class RoR2Content
    {
        public static class Items
        {
            public static ItemDef LunarTrinket = new ItemDef(ItemIndex.LunarTrinket);
            public static ItemDef BoostHp = new ItemDef(ItemIndex.BoostHp);
            public static ItemDef BoostDamage = new ItemDef(ItemIndex.BoostDamage);
            public static ItemDef BoostAttackSpeed = new ItemDef(ItemIndex.BoostAttackSpeed);
            public static ItemDef AdaptiveArmor = new ItemDef(ItemIndex.AdaptiveArmor);
        }

        public static class Equipment
        {
            public static EquipmentDef AffixLunar = new EquipmentDef(EquipmentIndex.AffixLunar);
        }

        public static class Buffs
        {
            public static BuffDef Cripple = new BuffDef { name = "Cripple", isDebuff = true };
            public static BuffDef ArmorBoost = new BuffDef { name = "ArmorBoost" };
            public static BuffDef VoidFogStrong = new BuffDef { name = "VoidFogStrong", isDebuff = true };
        }

        public static class BodyPrefabs
        {
            public static CharacterBody TitanGoldBody = StandInCatalog.Body("TitanGoldBody").GetComponent<CharacterBody>();
        }
    }

    public class DLC1Content
    {
        public static class Items
        {
            public static ItemDef OutOfCombatArmor = new ItemDef(ItemIndex.OutOfCombatArmor);
        }
    }

    public class DLC2Content
    {
        public static class Equipment
        {
            public static EquipmentDef EliteBeadEquipment = new EquipmentDef(EquipmentIndex.EliteBeadEquipment);
        }

        public static class BodyPrefabs
        {
            public static CharacterBody FalseSonBossBodyBrokenLunarShard = StandInCatalog.Body("FalseSonBossBodyBrokenLunarShard").GetComponent<CharacterBody>();
        }
    }

    public class DLC3Content
    {
        public static class Items
        {
            public static ItemDef WyrmOnHit = new ItemDef(ItemIndex.WyrmOnHit);
        }

        public static class Buffs
        {
            public static BuffDef TransferDebuffOnHit = new BuffDef { name = "TransferDebuffOnHit", isDebuff = true };
        }

        public static class BodyPrefabs
        {
            public static CharacterBody SolusWingBody = StandInCatalog.Body("SolusWingBody").GetComponent<CharacterBody>();
            public static CharacterBody SolusHeartBody_Offering = StandInCatalog.Body("SolusHeartBody_Offering").GetComponent<CharacterBody>();
        }
    }

    public class DLC4Content
    {
        public static class Items
        {
            public static ItemDef BoostCharacterScale = new ItemDef(ItemIndex.BoostCharacterScale);
        }

        public static class KeyItems
        {
            public static KeyItemDef CursedBook = new KeyItemDef(KeyItemIndex.CursedBook);
        }

        public static class BodyPrefabs
        {
            public static CharacterBody ReaperBossBody = StandInCatalog.Body("ReaperBossBody").GetComponent<CharacterBody>();
            public static CharacterBody ProvFinalBody = StandInCatalog.Body("ProvFinalBody").GetComponent<CharacterBody>();
        }
    }

    /// <summary>
    /// Layer 0 is the world (the stand-in ground planes sit there), layer 1 the precise hit boxes of
    /// characters.
    /// </summary>
    public class LayerIndex
    {
        public LayerMask mask;

        public static LayerIndex world = new LayerIndex { mask = 1 << 0 };
        public static LayerIndex entityPrecise = new LayerIndex { mask = 1 << 1 };

        public static class CommonMasks
        {
            public static LayerMask laser = world.mask | entityPrecise.mask;
        }
    }

    public static class Util
    {
        public static void ShuffleArray<T>(T[] array)
        {
            for (int i = array.Length - 1; i > 0; i--)
            {
                int j = Mathf.Min((int)(Random.value * (i + 1)), i);
                T swap = array[i];
                array[i] = array[j];
                array[j] = swap;
            }
        }

        public static bool KarmaEventTrigger(string identifier)
        {
            return KarmaManager.instance && KarmaManager.instance.TriggerKarmaEvent(identifier);
        }

        /// <summary>
        /// Turns the direction by a random spread between the two limits plus the bonus yaw
        /// (around up) and bonus pitch (positive raises the aim).
        /// </summary>
        public static Vector3 ApplySpread(Vector3 aimDirection, float minSpread, float maxSpread, float spreadYawScale, float spreadPitchScale, float bonusYaw = 0f, float bonusPitch = 0f)
        {
            float spread = Random.Range(minSpread, maxSpread);
            float roll = Random.Range(0f, 360f) * Mathf.Deg2Rad;
            float yaw = spread * Mathf.Cos(roll) * spreadYawScale + bonusYaw;
            float pitch = spread * Mathf.Sin(roll) * spreadPitchScale + bonusPitch;
            Vector3 right = Vector3.Cross(Vector3.up, aimDirection);
            if (right.sqrMagnitude < 1e-6f)
            {
                right = Vector3.right;
            }
            return Quaternion.AngleAxis(yaw, Vector3.up) * (Quaternion.AngleAxis(-pitch, right.normalized) * aimDirection);
        }

        public static Quaternion QuaternionSafeLookRotation(Vector3 forward)
        {
            return forward.sqrMagnitude > 1e-8f ? Quaternion.LookRotation(forward) : Quaternion.identity;
        }

        public static bool CheckRoll(float percentChance, CharacterMaster master = null)
        {
            // The master argument is ignored here, so luck never rerolls the chance, unlike the
            // game, which applies the master's luck to the roll.
            return percentChance >= 100f || (percentChance > 0f && Random.value * 100f < percentChance);
        }

        /// <summary>
        /// Plays nothing and always gives 0 in this stub, unlike the game, which posts the named
        /// sound event on the object and returns its playing id.
        /// </summary>
        public static uint PlaySound(string soundString, GameObject gameObject)
        {
            return 0;
        }

        public static float Remap(float value, float inMin, float inMax, float outMin, float outMax)
        {
            return outMin + (value - inMin) / (inMax - inMin) * (outMax - outMin);
        }
    }
}
