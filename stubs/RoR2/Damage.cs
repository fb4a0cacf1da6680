/*
 * Stand-in for the game's damage records (plain, not the game): damage types, the damage info a hit
 * carries, the report of a death, and blast attacks, which are recorded in BlastAttack.fired rather
 * than simulated.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    /// <summary>
    /// The game defines many more damage type flags, so these bit values need not match the game's.
    /// </summary>
    [Flags]
    public enum DamageType : uint
    {
        Generic = 0,
        NonLethal = 1 << 0,
        BypassArmor = 1 << 1,
        BypassOneShotProtection = 1 << 2,
        IgniteOnHit = 1 << 3,
        LunarRuin = 1 << 4,
        FallDamage = 1 << 5
    }

    public enum DamageTypeExtended : uint { Generic = 0 }
    public enum DamageSource : uint { NoneSpecified = 0, Primary = 1, Secondary = 2, Utility = 4, Special = 8 }
    public enum DamageColorIndex { Default, Nearby }

    public struct DamageTypeCombo
    {
        public DamageType damageType;
        public DamageTypeExtended damageTypeExtended;
        public DamageSource damageSource;

        public DamageTypeCombo(DamageType damageType, DamageTypeExtended damageTypeExtended, DamageSource damageSource)
        {
            this.damageType = damageType;
            this.damageTypeExtended = damageTypeExtended;
            this.damageSource = damageSource;
        }

        public static implicit operator DamageTypeCombo(DamageType damageType)
        {
            return new DamageTypeCombo(damageType, DamageTypeExtended.Generic, DamageSource.NoneSpecified);
        }
    }

    public struct ProcChainMask
    {
        public uint mask;
    }

    public class DamageInfo
    {
        public float damage, procCoefficient = 1f;
        public Vector3 position, force;
        public DamageColorIndex damageColorIndex;
        public bool crit;
        public GameObject attacker, inflictor;
        public DamageTypeCombo damageType;
        public ProcChainMask procChainMask;
    }

    public class DamageReport
    {
        public GameObject attacker;
        public TeamIndex attackerTeamIndex;
        public CharacterBody victimBody;
        public BodyIndex victimBodyIndex;
        public DamageInfo damageInfo;
        public float damageDealt;

        public DamageReport(DamageInfo damageInfo, HealthComponent victim, float damageDealt)
        {
            this.damageInfo = damageInfo;
            this.damageDealt = damageDealt;
            attacker = damageInfo.attacker;
            attackerTeamIndex = TeamComponent.GetObjectTeam(attacker);
            victimBody = victim.body;
            victimBodyIndex = victimBody ? victimBody.bodyIndex : BodyIndex.None;
        }
    }

    public class BlastAttack
    {
        public enum FalloffModel { None, Linear, SweetSpot }

        public static readonly List<BlastAttack> fired = new List<BlastAttack>();

        public GameObject attacker, inflictor;
        public TeamIndex teamIndex;
        public float baseDamage, baseForce, radius;
        public Vector3 position, bonusForce;
        public FalloffModel falloffModel = FalloffModel.Linear;

        public void Fire()
        {
            // Only a copy is recorded and nothing is hit, unlike the game, where Fire finds and
            // damages targets in the radius.
            fired.Add((BlastAttack)MemberwiseClone());
        }
    }
}
