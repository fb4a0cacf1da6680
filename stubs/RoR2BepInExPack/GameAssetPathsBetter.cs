/*
 * Stand-in for the asset path constants of the mod library RoR2BepInExPack. Each constant is the
 * address of a game asset; the game stand-in's asset catalog (stubs/RoR2/StandInCatalog.cs) is keyed
 * by these same strings.
 */
namespace RoR2BepInExPack.GameAssetPathsBetter
{
    public static class RoR2_Base_Bandit2
    {
        public const string Bandit2ResetEffect_prefab = "RoR2/Base/Bandit2/Bandit2ResetEffect.prefab";
    }
    public static class RoR2_Base_Brother
    {
        public const string BrotherBody_prefab = "RoR2/Base/Brother/BrotherBody.prefab";
        public const string BrotherFirePillarGhost_prefab = "RoR2/Base/Brother/BrotherFirePillarGhost.prefab";
        public const string BrotherFirePillar_prefab = "RoR2/Base/Brother/BrotherFirePillar.prefab";
        public const string BrotherHurtBody_prefab = "RoR2/Base/Brother/BrotherHurtBody.prefab";
        public const string BrotherHurtMaster_prefab = "RoR2/Base/Brother/BrotherHurtMaster.prefab";
        public const string BrotherMaster_prefab = "RoR2/Base/Brother/BrotherMaster.prefab";
        public const string BrotherRing_prefab = "RoR2/Base/Brother/BrotherRing.prefab";
        public const string BrotherSunderWaveGhost_prefab = "RoR2/Base/Brother/BrotherSunderWaveGhost.prefab";
        public const string BrotherSunderWave__Energized_Ghost_prefab = "RoR2/Base/Brother/BrotherSunderWave__Energized_Ghost.prefab";
        public const string BrotherSunderWave__Energized_prefab = "RoR2/Base/Brother/BrotherSunderWave__Energized.prefab";
        public const string BrotherSunderWave_prefab = "RoR2/Base/Brother/BrotherSunderWave.prefab";
        public const string BrotherThroneMaster_prefab = "RoR2/Base/Brother/BrotherThroneMaster.prefab";
        public const string BrotherUltLineGhost_prefab = "RoR2/Base/Brother/BrotherUltLineGhost.prefab";
        public const string BrotherUltTubeGhost_prefab = "RoR2/Base/Brother/BrotherUltTubeGhost.prefab";
        public const string BrotherUltTubeProjectile_prefab = "RoR2/Base/Brother/BrotherUltTubeProjectile.prefab";
        public const string FireLunarShardsHurt_asset = "RoR2/Base/Brother/FireLunarShardsHurt.asset";
        public const string FistSlam_asset = "RoR2/Base/Brother/FistSlam.asset";
        public const string ItemGift_asset = "RoR2/Base/Brother/ItemGift.asset";
        public const string LunarShardProjectile_prefab = "RoR2/Base/Brother/LunarShardProjectile.prefab";
        public const string SprintBash_asset = "RoR2/Base/Brother/SprintBash.asset";
        public const string Ult_default_asset = "RoR2/Base/Brother/Ult_default.asset";
    }
    public static class RoR2_Base_Brother_Karma
    {
        public const string KarmaSpikeBreakEffect_prefab = "RoR2/Base/Brother/Karma/KarmaSpikeBreakEffect.prefab";
        public const string KarmaSpikeCrawler__XXSmall__Spiraling_prefab = "RoR2/Base/Brother/Karma/KarmaSpikeCrawler__XXSmall__Spiraling.prefab";
        public const string KarmaSpikeXSmall_prefab = "RoR2/Base/Brother/Karma/KarmaSpikeXSmall.prefab";
        public const string LunarCrawlerGhost_prefab = "RoR2/Base/Brother/Karma/LunarCrawlerGhost.prefab";
        public const string LunarCrawlerLeft_prefab = "RoR2/Base/Brother/Karma/LunarCrawlerLeft.prefab";
        public const string LunarCrawlerRight_prefab = "RoR2/Base/Brother/Karma/LunarCrawlerRight.prefab";
        public const string LunarCrawlerWeaponSlam_prefab = "RoR2/Base/Brother/Karma/LunarCrawlerWeaponSlam.prefab";
        public const string LunarExploderMortarStorm_asset = "RoR2/Base/Brother/Karma/LunarExploderMortarStorm.asset";
        public const string LunarGolemDisappearFX_prefab = "RoR2/Base/Brother/Karma/LunarGolemDisappearFX.prefab";
        public const string LunarShardProjectileKarma_prefab = "RoR2/Base/Brother/Karma/LunarShardProjectileKarma.prefab";
        public const string LunarWispAttack_asset = "RoR2/Base/Brother/Karma/LunarWispAttack.asset";
        public const string matLunarTornado_mat = "RoR2/Base/Brother/Karma/matLunarTornado.mat";
    }
    public static class RoR2_Base_Common
    {
        public const string texBuffCrippleIcon_tif = "RoR2/Base/Common/texBuffCrippleIcon.tif";
    }
    public static class RoR2_Base_Common_VFX
    {
        public const string LightningFlash_prefab = "RoR2/Base/Common/VFX/LightningFlash.prefab";
        public const string OmniExplosionVFXSoft_prefab = "RoR2/Base/Common/VFX/OmniExplosionVFXSoft.prefab";
        public const string OmniImpactVFXLightning_prefab = "RoR2/Base/Common/VFX/OmniImpactVFXLightning.prefab";
    }
    public static class RoR2_Base_LunarExploder
    {
        public const string LunarExploderProjectileDotZone_prefab = "RoR2/Base/LunarExploder/LunarExploderProjectileDotZone.prefab";
        public const string cscLunarExploder_asset = "RoR2/Base/LunarExploder/cscLunarExploder.asset";
    }
    public static class RoR2_Base_LunarGolem
    {
        public const string LunarGolemBarrage_asset = "RoR2/Base/LunarGolem/LunarGolemBarrage.asset";
        public const string cscLunarGolem_asset = "RoR2/Base/LunarGolem/cscLunarGolem.asset";
    }
    public static class RoR2_Base_LunarSkillReplacements
    {
        public const string LunarDetonatorOrbEffect_prefab = "RoR2/Base/LunarSkillReplacements/LunarDetonatorOrbEffect.prefab";
    }
    public static class RoR2_Base_LunarWisp
    {
        public const string cscLunarWisp_asset = "RoR2/Base/LunarWisp/cscLunarWisp.asset";
    }
    public static class RoR2_Base_Medkit
    {
        public const string MedkitHealEffect_prefab = "RoR2/Base/Medkit/MedkitHealEffect.prefab";
    }
    public static class RoR2_Base_SceneGroups
    {
        public const string loopSgStage1_asset = "RoR2/Base/SceneGroups/loopSgStage1.asset";
    }
    public static class RoR2_Base_Treebot
    {
        public const string texBuffWeakIcon_tif = "RoR2/Base/Treebot/texBuffWeakIcon.tif";
    }
    public static class RoR2_Base_arena
    {
        public const string ArenaFogDamager_prefab = "RoR2/Base/arena/ArenaFogDamager.prefab";
    }
    public static class RoR2_Base_moon
    {
        public const string matMoonArenaWall_mat = "RoR2/Base/moon/matMoonArenaWall.mat";
    }
    public static class RoR2_Base_moon2
    {
        public const string MoonBatteryDesignPulse_prefab = "RoR2/Base/moon2/MoonBatteryDesignPulse.prefab";
    }
    public static class RoR2_DLC2_Items_ExtraStatsOnLevelUp
    {
        public const string ExtraStatsOnLevelUpEffect_prefab = "RoR2/DLC2/Items/ExtraStatsOnLevelUp/ExtraStatsOnLevelUpEffect.prefab";
    }
    public static class RoR2_DLC2_Seeker
    {
        public const string Meditate7thGateVFX_prefab = "RoR2/DLC2/Seeker/Meditate7thGateVFX.prefab";
    }
    public static class RoR2_DLC3_Items_TransferDebuffOnHit
    {
        public const string TransferDebuffPassiveEffect_prefab = "RoR2/DLC3/Items/TransferDebuffOnHit/TransferDebuffPassiveEffect.prefab";
    }
    public static class RoR2_DLC3_VultureHunter
    {
        public const string VultureHunterAimLaser_prefab = "RoR2/DLC3/VultureHunter/VultureHunterAimLaser.prefab";
    }
    public static class RoR2_DLC4
    {
        public const string DreadFogSafeZone_prefab = "RoR2/DLC4/DreadFogSafeZone.prefab";
    }
}
