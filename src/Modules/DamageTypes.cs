/*
 * Reserves one custom damage type the first time DamageTypes is touched.
 */
using R2API;
using RoR2;
using UnityEngine;

namespace PrimordialMithrix.Modules
{
    public static class DamageTypes
    {
        public static DamageAPI.ModdedDamageType damagePrimordialMithrix = DamageAPI.ReserveDamageType();
    }
}
