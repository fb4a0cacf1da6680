/*
 * Stand-in for the game's characters (plain, not the game): bodies with counted and timed buffs and a
 * small stat recalculation, health that damage really lowers (a death is reported), masters with
 * inventories and deployables, and the per-body parts the boss states read. The methods the plug-in
 * detours are marked NoInlining so a detour is never bypassed, and RecalculateStats,
 * UpdateAllTemporaryVisualEffects, TakeDamageProcess and ServerFixedUpdate hold the instruction
 * shapes the plug-in's IL hooks search for.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using EntityStates;
using RoR2.PostProcessing;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public enum TeamIndex { None = -1, Neutral, Player, Monster, Lunar, Void }
    public enum DeployableSlot { BrotherSpire, Count }

    public class TimedBuff
    {
        public BuffIndex buffIndex;
        public float timer;
        public float totalDuration;
    }

    public class CharacterBody : MonoBehaviour
    {
        public BodyIndex bodyIndex = BodyIndex.None;
        public float baseMaxHealth = 100f, levelMaxHealth = 30f, baseDamage = 12f, levelDamage = 2.4f;
        public float baseMoveSpeed = 7f, baseAttackSpeed = 1f, baseCrit = 1f, baseArmor, baseRegen = 1f;
        public int baseJumpCount = 1;
        public float level = 1f;
        public float maxHealth = 100f, damage = 12f, moveSpeed = 7f, attackSpeed = 1f, crit = 1f, armor, regen = 1f;
        public int maxJumpCount = 1;
        public float maxShield { get; set; }
        public bool isPlayerControlled;
        public bool ignoreFallDamage;
        public string subtitleNameToken;
        public float spreadBloom;
        public CharacterMaster master;
        public Transform coreTransform;
        public List<TimedBuff> timedBuffs = new List<TimedBuff>();
        public int[] buffs = new int[0];
        public TemporaryVisualEffect crippleEffect, voidFogStrongEffect, transferDebuffEffect;

        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public Inventory inventory => master ? master.inventory : null;
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public ModelLocator modelLocator => GetComponent<ModelLocator>();
        public HurtBox mainHurtBox => GetComponentInChildren<HurtBox>();
        public Vector3 footPosition => transform.position;
        public Vector3 corePosition => coreTransform ? coreTransform.position : transform.position;

        public int GetBuffCount(BuffIndex buffIndex)
        {
            return (int)buffIndex >= 0 && (int)buffIndex < buffs.Length ? buffs[(int)buffIndex] : 0;
        }

        public bool HasBuff(BuffDef buffDef)
        {
            return buffDef != null && GetBuffCount(buffDef.buffIndex) > 0;
        }

        public void AddBuff(BuffDef buffDef)
        {
            if (!buffDef.canStack && HasBuff(buffDef))
            {
                return;
            }
            SetBuffCount(buffDef.buffIndex, GetBuffCount(buffDef.buffIndex) + 1);
        }

        public void RemoveBuff(BuffDef buffDef)
        {
            if (HasBuff(buffDef))
            {
                SetBuffCount(buffDef.buffIndex, GetBuffCount(buffDef.buffIndex) - 1);
            }
        }

        public void AddTimedBuff(BuffDef buffDef, float duration)
        {
            AddTimedBuff(buffDef.buffIndex, duration);
        }

        /// <summary>
        /// A buff that cannot stack keeps one timer, refreshed to the longer duration.
        /// </summary>
        public void AddTimedBuff(BuffIndex buffIndex, float duration)
        {
            BuffDef buffDef = BuffCatalog.GetBuffDef(buffIndex);
            TimedBuff existing = timedBuffs.Find(t => t.buffIndex == buffIndex);
            if (!buffDef.canStack && existing != null)
            {
                existing.timer = existing.totalDuration = Mathf.Max(existing.timer, duration);
                return;
            }
            timedBuffs.Add(new TimedBuff { buffIndex = buffIndex, timer = duration, totalDuration = duration });
            AddBuff(buffDef);
        }

        private void SetBuffCount(BuffIndex buffIndex, int count)
        {
            if ((int)buffIndex >= buffs.Length)
            {
                Array.Resize(ref buffs, (int)buffIndex + 1);
            }
            buffs[(int)buffIndex] = count;
            UpdateAllTemporaryVisualEffects();
        }

        private void FixedUpdate()
        {
            for (int i = timedBuffs.Count - 1; i >= 0; i--)
            {
                TimedBuff timedBuff = timedBuffs[i];
                timedBuff.timer -= Time.fixedDeltaTime;
                if (timedBuff.timer <= 0f)
                {
                    timedBuffs.RemoveAt(i);
                    RemoveBuff(BuffCatalog.GetBuffDef(timedBuff.buffIndex));
                }
            }
        }

        public bool RollCrit()
        {
            return Util.CheckRoll(crit, master);
        }

        public void AddSpreadBloom(float value)
        {
            spreadBloom += value;
        }

        /// <summary>
        /// Stats from the base values and level. The boss regenerates at half the rate from karma 6
        /// and has two extra jumps.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RecalculateStats()
        {
            // Unlike the game's version, items and buffs play no part here. Only the base values,
            // the level and the boss rules below set the stats, and maxShield is never touched.
            int karma = KarmaManager.instance ? KarmaManager.instance.GetEffectiveKarma() : 0;
            float levelBonus = level - 1f;
            maxHealth = baseMaxHealth + levelMaxHealth * levelBonus;
            damage = baseDamage + levelDamage * levelBonus;
            moveSpeed = baseMoveSpeed;
            attackSpeed = baseAttackSpeed;
            crit = baseCrit;
            armor = baseArmor;
            float regenMultiplier = 1f;
            if (BrotherKarmaUtils.IsBrother(this) && karma >= 6)
            {
                regenMultiplier = 0.5f;
            }
            regen = baseRegen * regenMultiplier * (1f + 0.2f * levelBonus);
            int bonusJumps = 0;
            if (BrotherKarmaUtils.IsBrother(this))
            {
                bonusJumps = 2;
            }
            maxJumpCount = baseJumpCount + bonusJumps;
        }

        /// <summary>
        /// Shows each debuff's temporary effect while the body has that debuff.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateAllTemporaryVisualEffects()
        {
            // Each effect here is a new empty object with the given name, where the game
            // instantiates its effect prefab.
            UpdateSingleTemporaryVisualEffect(ref crippleEffect, "CrippleEffect", HasBuff(RoR2Content.Buffs.Cripple));
            UpdateSingleTemporaryVisualEffect(ref voidFogStrongEffect, "VoidFogStrongEffect", HasBuff(RoR2Content.Buffs.VoidFogStrong));
            UpdateSingleTemporaryVisualEffect(ref transferDebuffEffect, "TransferDebuffEffect", HasBuff(DLC3Content.Buffs.TransferDebuffOnHit));
        }

        private void UpdateSingleTemporaryVisualEffect(ref TemporaryVisualEffect effect, string effectName, bool active)
        {
            if (active && !effect)
            {
                effect = new GameObject(effectName).AddComponent<TemporaryVisualEffect>();
                effect.transform.SetParent(transform, false);
            }
            else if (!active && effect)
            {
                Destroy(effect.gameObject);
                effect = null;
            }
        }

        /// <summary>
        /// Counts how often the game checked the disable-all-skills debuff's screen effect.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleDisableAllSkillsDebuff()
        {
            disableAllSkillsChecks++;
        }

        public int disableAllSkillsChecks;
    }

    public class HealthComponent : MonoBehaviour
    {
        public float health = 100f, shield, adaptiveArmorValue, shieldRechargeRate;
        public float timeSinceLastHit = float.PositiveInfinity;
        public ScreenDamageCalculator screenDamageCalculator;

        public CharacterBody body => GetComponent<CharacterBody>();
        public bool alive => health > 0f;
        public float fullHealth => body ? body.maxHealth : 0f;
        public float fullShield => body ? body.maxShield : 0f;
        public float combinedHealth => health + shield;
        public float fullCombinedHealth => fullHealth + fullShield;

        public void TakeDamage(DamageInfo damageInfo)
        {
            if (alive)
            {
                TakeDamageProcess(damageInfo);
            }
        }

        /// <summary>
        /// Every hit adds adaptive armor worth its share of full health, up to a cap. Armor then
        /// reduces the damage unless it is bypassed, shields absorb first, and a non-lethal hit
        /// leaves 1 health.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TakeDamageProcess(DamageInfo damageInfo)
        {
            float num = damageInfo.damage;
            // Every hit adds adaptive armor here, while the game does that only for bodies holding
            // the adaptive armor item. For example, a 10-damage hit on 300 combined health adds 10
            // / 300 * 3000 = 100, capped at 400.
            float armorGain = num / Mathf.Max(fullCombinedHealth, 1f) * 3000f;
            adaptiveArmorValue = Mathf.Min(adaptiveArmorValue + armorGain, 400f);
            float num2 = num;
            DamageType damageType = damageInfo.damageType.damageType;
            // Negative armor is ignored here, while the game raises the damage for it with 2 - 100
            // / (100 - armor). With armor 50, a 30-damage hit becomes 30 * 100 / 150 = 20.
            if ((damageType & DamageType.BypassArmor) == 0 && body && body.armor > 0f)
            {
                num2 *= 100f / (100f + body.armor);
            }
            if ((damageType & DamageType.NonLethal) != 0)
            {
                num2 = Mathf.Max(Mathf.Min(num2, combinedHealth - 1f), 0f);
            }
            float absorbed = Mathf.Min(shield, num2);
            shield -= absorbed;
            health -= num2 - absorbed;
            timeSinceLastHit = 0f;
            lastHitDamage = num;
            if (!alive)
            {
                GlobalEventManager.onCharacterDeathServer?.Invoke(new DamageReport(damageInfo, this, num2));
            }
        }

        public float lastHitDamage;

        /// <summary>
        /// Kills at once, with no damage reduction; the killer defaults to the body itself.
        /// </summary>
        public void Suicide(GameObject killerOverride = null)
        {
            if (!alive)
            {
                return;
            }
            float damage = combinedHealth;
            health = 0f;
            shield = 0f;
            DamageInfo damageInfo = new DamageInfo { damage = damage, attacker = killerOverride ? killerOverride : gameObject, position = transform.position };
            GlobalEventManager.onCharacterDeathServer?.Invoke(new DamageReport(damageInfo, this, damage));
        }

        private void FixedUpdate()
        {
            timeSinceLastHit += Time.fixedDeltaTime;
            if (NetworkServer.active && body)
            {
                ServerFixedUpdate();
            }
        }

        /// <summary>
        /// Shields refill at half their maximum a second once the body has gone 7 s unhit.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ServerFixedUpdate()
        {
            shieldRechargeRate = body.maxShield * 0.5f;
            if (timeSinceLastHit >= 7f)
            {
                shield = Mathf.Min(shield + shieldRechargeRate * Time.fixedDeltaTime, fullShield);
            }
        }
    }

    public class CharacterMaster : MonoBehaviour
    {
        private static readonly List<CharacterMaster> instancesList = new List<CharacterMaster>();
        public static readonly ReadOnlyCollection<CharacterMaster> readOnlyInstancesList = instancesList.AsReadOnly();

        public GameObject bodyPrefab;
        public GameObject bodyInstanceObject;
        public TeamIndex teamIndex = TeamIndex.Monster;
        public CharacterMaster ownerMaster;
        public int[] deployableCounts = new int[(int)DeployableSlot.Count];
        /// <summary>
        /// The limit is a fixed 5, and the counts only change when set directly, unlike the game,
        /// which works the limit out for each slot.
        /// </summary>
        public int[] deployableLimits = { 5 };

        public Inventory inventory => GetComponent<Inventory>();

        private void Awake()
        {
            instancesList.Add(this);
        }

        private void OnDestroy()
        {
            instancesList.Remove(this);
        }

        public CharacterBody GetBody()
        {
            return bodyInstanceObject ? bodyInstanceObject.GetComponent<CharacterBody>() : null;
        }

        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            CharacterBody body = Instantiate(bodyPrefab, position, rotation).GetComponent<CharacterBody>();
            body.master = this;
            bodyInstanceObject = body.gameObject;
            if (body.teamComponent)
            {
                body.teamComponent.teamIndex = teamIndex;
            }
            body.RecalculateStats();
            body.healthComponent.health = body.maxHealth;
            return body;
        }

        public int GetDeployableCount(DeployableSlot slot)
        {
            return deployableCounts[(int)slot];
        }

        public int GetDeployableSameSlotLimit(DeployableSlot slot)
        {
            return deployableLimits[(int)slot];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TransformBody(string bodyName, bool applyOriginal)
        {
        }
    }

    public class Inventory : MonoBehaviour
    {
        public static Action<Inventory> onInventoryChangedGlobal;

        public int[] itemStacks = new int[(int)ItemIndex.Count];
        public EquipmentIndex currentEquipmentIndex = EquipmentIndex.None;
        public KeyItemIndex keyItemIndex = KeyItemIndex.None;

        public int GetItemCountEffective(ItemDef itemDef)
        {
            return itemStacks[(int)itemDef.itemIndex];
        }

        public void GiveItemPermanent(ItemDef itemDef, int count)
        {
            itemStacks[(int)itemDef.itemIndex] += count;
            onInventoryChangedGlobal?.Invoke(this);
        }

        public void SetEquipmentIndex(EquipmentIndex equipmentIndex)
        {
            currentEquipmentIndex = equipmentIndex;
            onInventoryChangedGlobal?.Invoke(this);
        }
    }

    public class CharacterMotor : MonoBehaviour
    {
        public struct HitGroundInfo
        {
            public Vector3 velocity;
            public Vector3 position;
        }

        public Vector3 rootMotion;
        public Vector3 velocity;
        public float mass = 1f;
        public bool isGrounded;

        public void ApplyForce(Vector3 force, bool alwaysApply = false, bool disableAirControlUntilCollision = false)
        {
            velocity += force / mass;
        }
    }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.Neutral;

        public static TeamIndex GetObjectTeam(GameObject gameObject)
        {
            TeamComponent teamComponent = gameObject ? gameObject.GetComponent<TeamComponent>() : null;
            return teamComponent ? teamComponent.teamIndex : TeamIndex.None;
        }
    }

    public class HurtBox : MonoBehaviour
    {
    }

    public class SkillLocator : MonoBehaviour
    {
        public GenericSkill primary, secondary, special;
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
    }

    public class InputBankTest : MonoBehaviour
    {
        public Vector3 aimOrigin;
        public Vector3 aimDirection = Vector3.forward;
    }

    public class CharacterDirection : MonoBehaviour
    {
        public Vector3 forward = Vector3.forward;
        public Vector3 moveVector;
    }

    public class AimAnimator : MonoBehaviour
    {
    }

    /// <summary>
    /// Finds named children anywhere under its object.
    /// </summary>
    public class ChildLocator : MonoBehaviour
    {
        public Transform FindChild(string childName)
        {
            int index = FindChildIndex(childName);
            return index >= 0 ? Children()[index] : null;
        }

        public int FindChildIndex(string childName)
        {
            // This searches the object names of all descendants on every call, where the game's
            // ChildLocator looks names up in its own list of name and transform pairs. A duplicate
            // name gives the first match in hierarchy order.
            return Children().FindIndex(t => t.name == childName);
        }

        private List<Transform> Children()
        {
            List<Transform> children = new List<Transform>();
            foreach (Transform child in GetComponentsInChildren<Transform>())
            {
                if (child != transform)
                {
                    children.Add(child);
                }
            }
            return children;
        }
    }

    /// <summary>
    /// Runs one entity state. A next state set during a frame takes over at the start of the next
    /// fixed frame; the main state is Idle unless set otherwise.
    /// </summary>
    public class EntityStateMachine : MonoBehaviour
    {
        public EntityState state;
        public EntityState nextState;
        public Type mainStateType = typeof(Idle);

        public void SetState(EntityState newState)
        {
            nextState = null;
            state?.OnExit();
            state = newState;
            newState.outer = this;
            newState.OnEnter();
        }

        public void SetNextState(EntityState newState)
        {
            nextState = newState;
        }

        public void SetNextStateToMain()
        {
            SetNextState((EntityState)Activator.CreateInstance(mainStateType));
        }

        private void FixedUpdate()
        {
            if (nextState != null)
            {
                SetState(nextState);
            }
            state?.FixedUpdate();
        }
    }

    public class GenericSkill : MonoBehaviour
    {
        public enum SkillOverridePriority { Default, Loadout, Upgrade, Replacement, Contextual, Network }

        public SkillDef skillDef;
        public SkillOverridePriority overridePriority;
        public object overrideSource;
        public int stock;
        public float rechargeStopwatch;

        public CharacterBody characterBody => GetComponent<CharacterBody>();

        public void AddOneStock()
        {
            stock++;
        }

        public void SetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            overrideSource = source;
            this.skillDef = skillDef;
            overridePriority = priority;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RunRecharge(float dt, bool continuous)
        {
            rechargeStopwatch += dt;
            if (skillDef && rechargeStopwatch >= skillDef.baseRechargeInterval && stock < skillDef.baseMaxStock)
            {
                rechargeStopwatch -= skillDef.baseRechargeInterval;
                stock = Mathf.Min(stock + skillDef.rechargeStock, skillDef.baseMaxStock);
            }
        }
    }

    public class SetStateOnHurt : MonoBehaviour
    {
        public float frozenDuration;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetFrozen(float duration)
        {
            // This only stores the duration, while the game's SetFrozen also moves the body into
            // its frozen state.
            frozenDuration = duration;
        }
    }

    public class PlayerCharacterMasterController : MonoBehaviour
    {
        private static readonly List<PlayerCharacterMasterController> instancesList = new List<PlayerCharacterMasterController>();
        public static readonly ReadOnlyCollection<PlayerCharacterMasterController> instances = instancesList.AsReadOnly();

        public CharacterMaster master => GetComponent<CharacterMaster>();

        private void Awake()
        {
            instancesList.Add(this);
        }

        private void OnDestroy()
        {
            instancesList.Remove(this);
        }
    }
}
