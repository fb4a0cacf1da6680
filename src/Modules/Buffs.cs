/*
 * Creates the mod's four BuffDefs through AddNewBuff and records each one in buffDefs. The two
 * icons are loaded by blocking Addressables calls when Buffs is first touched. CreateBuffs must
 * run before the public fields are read, since they stay null until then.
 */
using BepInEx.Configuration;
using R2API;
using RoR2;
using System;
using System.Collections.Generic;
using static RoR2.BuffDef;
using UnityEngine;
using Addressables = UnityEngine.AddressableAssets.Addressables;
using GameAssetTreebot = RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Treebot;
using GameAssetCommon = RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Common;

namespace PrimordialMithrix.Modules
{
    public static class Buffs
    {
        internal static List<BuffDef> buffDefs = new List<BuffDef>();

        private static Sprite gravityIcon = Addressables.LoadAssetAsync<Sprite>(GameAssetTreebot.texBuffWeakIcon_tif).WaitForCompletion();
        private static Sprite crippleIcon = Addressables.LoadAssetAsync<Sprite>(GameAssetCommon.texBuffCrippleIcon_tif).WaitForCompletion();

        public static BuffDef GravityDebuff;
        public static BuffDef GravityIntenseDebuff;
        public static BuffDef CrippleFogDebuff;
        public static BuffDef FireWaveBuff;

        public static void CreateBuffs()
        {
            // Positional arguments: not stackable, a debuff, every other flag false, and flags 0.
            // The two gravity debuffs differ only in name.
            GravityDebuff = AddNewBuff("BraleriaMithrixGravityDebuff", gravityIcon, new Color(0.3f, 0.2f, 1f, 1f), false, true, false, false, false, false, false, 0);
            GravityIntenseDebuff = AddNewBuff("BraleriaMithrixGravityIntenseDebuff", gravityIcon, new Color(0.3f, 0.2f, 1f, 1f), false, true, false, false, false, false, false, 0);
            CrippleFogDebuff = AddNewBuff("BraleriaCrippleFogDebuff", crippleIcon, new Color(0.3f, 0.3f, 1f, 1f), false, true, false, false, false, false, false, 0);
            // Not a debuff and hidden, since the fourth bool is isHidden. It reuses the cripple
            // icon.
            FireWaveBuff = AddNewBuff("BraleriaFireWaveBuff", crippleIcon, new Color(0.3f, 0.3f, 1f, 1f), false, false, false, true, false, false, false, 0);
        }

        /// <summary>
        /// Each call creates a new ScriptableObject, so repeating a name gives a second, separate
        /// BuffDef.
        /// </summary>
        internal static BuffDef AddNewBuff(string buffName, Sprite buffIcon, Color buffColor, bool canStack = false, bool isDebuff = false, bool isCooldown = false, bool isHidden = false, bool ignoreNectar = false, bool isPercent = false, bool isDOT = false, BuffDef.Flags buffFlag = default(BuffDef.Flags))
        {
            BuffDef buffDef = ScriptableObject.CreateInstance<BuffDef>();

            buffDef.name = buffName;
            buffDef.buffColor = buffColor;
            buffDef.canStack = canStack;
            buffDef.isDebuff = isDebuff;
            buffDef.eliteDef = null; // if your buff is an elite debuff, make a reference to an elitedef somewhere and input it here, otherwise null        
            buffDef.iconSprite = buffIcon;
            buffDef.isCooldown = isCooldown;
            buffDef.isHidden = isHidden;
            buffDef.ignoreGrowthNectar = ignoreNectar;
            buffDef.flags = buffFlag;

            // When isPercent is false, the enum's default display method is used.
            buffDef.stackingDisplayMethod = isPercent ? BuffDef.StackingDisplayMethod.Percentage : default(BuffDef.StackingDisplayMethod);

            buffDef.isDOT = isDOT;

            // Every created buff is recorded here, so callers need not register it themselves.
            buffDefs.Add(buffDef);

            return buffDef;
        }
    }
}
