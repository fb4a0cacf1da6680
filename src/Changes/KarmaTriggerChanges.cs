/*
 * Replaces the game's karma triggers with its own set and fires them from game events. Initialize
 * reads each nested trigger type's RegisterKarmaTrigger attribute and binds a config entry for its
 * reward. It keeps only triggers whose reward is above zero, then subscribes event handlers and
 * installs hooks. When the game finishes loading, OnLoadKarma swaps the kept definitions into
 * KarmaManager and renumbers them. Each handler checks its own condition and calls
 * Util.KarmaEventTrigger with a trigger identifier that must match one registered here.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;
using EntityStates;
using EntityStates.NewtMonster;
using HarmonyLib;
using MonoMod;
using MonoMod.Cil;
using MonoMod.RuntimeDetour;
using R2API;
using Mono.Cecil;
using Mono.Cecil.Cil;
using RoR2;
using RoR2.Artifacts;
using RoR2.Stats;
using RoR2.Karma;
using RoR2.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.Networking;
using RoR2BepInExPack.GameAssetPathsBetter;
using static On.RoR2.Stage;

namespace PrimordialMithrix.Changes
{
	public partial class KarmaTriggerChanges
	{
		/// <summary>
		/// Trigger types scanned by Initialize. Their order here sets the order of karmaDefs and so
		/// the KarmaTriggerIndex each enabled trigger receives.
		/// </summary>
		public List<Type> baseKarmaTriggers = new List<Type> {
			typeof(BraleriaAnimaHarvesterTrigger),
			typeof(BraleriaAurelioniteTrigger),
			typeof(BraleriaKickFromBazaarTrigger),
			typeof(BraleriaBeadsRepeatableTrigger),
			typeof(BraleriaBeadsTrigger),
			typeof(BraleriaBulwarksAmbryTrigger),
			typeof(BraleriaCursedBookTrigger),
			typeof(BraleriaFalseSonTrigger),
			typeof(BraleriaHereticTrigger),
			typeof(BraleriaLoopingTrigger),
			typeof(BraleriaLunarCleanseTrigger),
			typeof(BraleriaLunarSeerTrigger),
			typeof(BraleriaCelestialPortalTrigger),
			typeof(BraleriaPillarSkipTrigger),
			typeof(BraleriaProvidenceTrigger),
			typeof(BraleriaShrineOrderTrigger),
			typeof(BraleriaShrineShapingTrigger),
			typeof(BraleriaSolusHeartTrigger),
			typeof(BraleriaSolusWingTrigger),
			typeof(BraleriaVoidFieldsTrigger),
			typeof(BraleriaVoidLocusTrigger),
			typeof(BraleriaWormFoodTrigger),
			typeof(BraleriaWormKillTrigger)
		};

		/// <summary>
		/// Filled by Initialize and read by OnLoadKarma, so Initialize must run before
		/// RoR2Application.onLoad fires for the swap to see any definitions.
		/// </summary>
		public List<KarmaTriggerDef> karmaDefs = new List<KarmaTriggerDef>();

		/// <summary>
		/// Wires every handler and hook first, then builds a definition for each enabled trigger
		/// type. Definitions are only queued in karmaDefs; the game's trigger list is not touched
		/// until OnLoadKarma.
		/// </summary>
		public void Initialize()
		{
			RoR2Application.onLoad += OnLoadKarma;

			// Each Hook passes the original method in as the first delegate argument. Every
			// handler below calls it, so the game's own behaviour still runs after the karma
			// check.
			Main.hooks.Add(new Hook(AccessTools.Method(typeof(RuleCatalog), nameof(RuleCatalog.AddRule)), new Action<Action<RuleDef>, RuleDef>(OnAddRule)));

			Main.hooks.Add(new Hook(AccessTools.Method(typeof(GlobalEventManager), nameof(GlobalEventManager.OnCharacterHitGroundServer)), new Action<Action<GlobalEventManager, CharacterBody, CharacterMotor.HitGroundInfo>, GlobalEventManager, CharacterBody, CharacterMotor.HitGroundInfo>(OnHitGround)));

			Main.hooks.Add(new Hook(AccessTools.Method(typeof(CharacterMaster), nameof(CharacterMaster.TransformBody), new Type[] { typeof(string), typeof(bool) }), new Action<Action<CharacterMaster, string, bool>, CharacterMaster, string, bool>(OnHereticTransform)));

			Main.hooks.Add(new Hook(AccessTools.Method(typeof(KickFromShop), nameof(KickFromShop.OnExit)), new Action<Action<KickFromShop>, KickFromShop>(OnKickFromShop)));

			GenericPickupController.onPickupConsumed += CheckForBeads;

			GlobalEventManager.OnInteractionsGlobal += OnInteract;

			Stage.onStageStartGlobal += OnStageStart;

			GlobalEventManager.onCharacterDeathServer += DetermineDeath;

			Inventory.onInventoryChangedGlobal += OnInventoryChanged;

			// KarmaManager's Start is looked up by its name string rather than through nameof.
			Main.hooks.Add(new Hook(AccessTools.Method(typeof(KarmaManager), "Start"), new Action<Action<KarmaManager>, KarmaManager>(OnKarmaStart)));

			foreach (Type type in baseKarmaTriggers)
			{
				// FirstOrDefault yields null for a type without the attribute, and the null check
				// skips that type entirely.
				RegisterKarmaTriggerAttribute attribute = (RegisterKarmaTriggerAttribute)type.GetCustomAttributes(false).FirstOrDefault((object v) => v is RegisterKarmaTriggerAttribute);
				if (attribute != null)
				{
					ConfigEntry<int> entry = KarmaTriggerConfig(attribute.identifier, attribute.karmaReward);
					Log.Message(entry.Definition.Key + "   " + entry.Value);


					// A configured reward of zero or less leaves the trigger out of karmaDefs. No
					// definition is ever registered for it.
					if (entry.Value > 0)
					{
						// With no expansion name the requirement stays null. Otherwise it is
						// looked up by name, for example "DLC4" for BraleriaProvidenceTrigger.
						RoR2.ExpansionManagement.ExpansionDef require = !string.IsNullOrEmpty(attribute.requiredExpansionName) ? RoR2.ExpansionManagement.ExpansionCatalog.FindByName(attribute.requiredExpansionName) : null;
						KarmaTriggerDef def = new KarmaTriggerDef
						{
							identifier = attribute.identifier,
							baseKarmaReward = entry.Value,
							requiredExpansion = require,
							type = type
						};
						karmaDefs.Add(def);
					}
				}

			}
		}

		/// <summary>
		/// Binds an int setting under the "Karma Triggers" section, using the attribute's reward as
		/// the default value.
		/// </summary>
		public ConfigEntry<int> KarmaTriggerConfig(string identifier, int value)
        {
			// Drops the eight-character "Braleria" prefix to form the config key, so
			// "BraleriaPillarSkipTrigger" is stored as "PillarSkipTrigger". Every identifier declared
			// in this class is longer than eight characters.
			string correctedIdentifier = identifier.Remove(0, 8);
			return Config.cfg.Bind<int>("Karma Triggers", correctedIdentifier, value, "Sets the amount of Karma to recieve from this trigger. Set to 0 to disable the trigger.");
        }

		/// <summary>
		/// Runs once loading completes, so the stage-1 scene group asset can be loaded
		/// synchronously here.
		/// </summary>
		public void OnLoadKarma()
		{

			stage1Collection = Addressables.LoadAssetAsync<SceneCollection>(RoR2_Base_SceneGroups.loopSgStage1_asset).WaitForCompletion();

			// Clearing first means only this class's enabled triggers remain in KarmaManager.
			KarmaManager.karmaTriggers.Clear();
			foreach (KarmaTriggerDef def in karmaDefs)
			{
				KarmaManager.karmaTriggers.Add(def);
			}

			KarmaManager.triggerNamesToDefs.Clear();
			// Indices are reassigned by list position. If BraleriaAnimaHarvesterTrigger is disabled,
			// BraleriaAurelioniteTrigger becomes index 0. The name lookup is rebuilt from the same
			// list, so names and indices stay in step.
			for (int i = 0; i < KarmaManager.karmaTriggers.Count; i++)
			{
				KarmaManager.karmaTriggers[i].karmaTriggerIndex = new KarmaTriggerIndex
				{
					intValue = i
				};
				KarmaManager.triggerNamesToDefs.Add(KarmaManager.karmaTriggers[i].identifier, KarmaManager.karmaTriggers[i]);
			}


		}


		private void OnAddRule(Action<RuleDef> orig, RuleDef ruleDef)
		{
			// Changes the default before calling orig, so the rule is registered with choice index
			// 1 already set.
			if (ruleDef.globalName == "Karma.InitialLevel")
			{
				Log.Message("Wahoooooo!!!");
				ruleDef.defaultChoiceIndex = 1;
			}
			orig(ruleDef);
		}

		private void OnKarmaStart(Action<KarmaManager> orig, KarmaManager self)
		{
			orig(self);
		}
		/// <summary>
		/// Returns true at the first network user whose unlockables contain the def. With no users
		/// connected it returns false.
		/// </summary>
		private static bool AnyUserHasUnlockable(RoR2.UnlockableDef unlockableDef)
		{
			ReadOnlyCollection<NetworkUser> readOnlyInstancesList = RoR2.NetworkUser.readOnlyInstancesList;
			for (int i = 0; i < readOnlyInstancesList.Count; i++)
			{
				if (readOnlyInstancesList[i].unlockables.Contains(unlockableDef))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Starts as an empty SceneCollection and is replaced by the loaded asset in OnLoadKarma.
		/// </summary>
		public static RoR2.SceneCollection stage1Collection = new RoR2.SceneCollection();

		private void OnHitGround(Action<GlobalEventManager, CharacterBody, CharacterMotor.HitGroundInfo> orig, GlobalEventManager self, CharacterBody characterBody, CharacterMotor.HitGroundInfo hitGroundInfo)
		{
			// The pillar-skip trigger fires only on the "moon2" scene while no battery has been
			// charged yet. The landing body must also be player-controlled with its foot position
			// above a y of 450.
			if (Stage.instance)
            {
				if(Stage.instance.sceneDef && Stage.instance.sceneDef.cachedName == "moon2")
                {
					if(MoonBatteryMissionController.instance && MoonBatteryMissionController.instance._numChargedBatteries <= 0)
						if(characterBody != null)
							if(characterBody.isPlayerControlled)
								if(characterBody.footPosition.y > 450)
									Util.KarmaEventTrigger("BraleriaPillarSkipTrigger");
                }
			}
			orig(self, characterBody, hitGroundInfo);
		}

		private void OnHereticTransform(Action<CharacterMaster, string, bool> orig, CharacterMaster self, string bodyName, bool applyOriginal)
		{
			// Only an exact "HereticBody" name counts, and the trigger fires before the
			// transformation itself runs.
			if (bodyName == "HereticBody")
				Util.KarmaEventTrigger("BraleriaHereticTrigger");

			orig(self, bodyName, applyOriginal);
		}

		private void OnKickFromShop(Action<KickFromShop> orig, KickFromShop self)
		{
			// Fires on every exit of the KickFromShop state, before the state's own exit logic
			// runs.
			Util.KarmaEventTrigger("BraleriaKickFromBazaarTrigger");
			orig(self);
		}

		private void CheckForBeads(CharacterBody body, UniquePickup pickup)
		{
			// Only player-team bodies count. A LunarTrinket pickup flagged as a rental is ignored.
			if (body.teamComponent && body.teamComponent.teamIndex == TeamIndex.Player)
			{
				PickupDef pickupDef = PickupCatalog.GetPickupDef(pickup.pickupIndex);
				if (pickupDef != null && pickupDef.itemIndex == RoR2Content.Items.LunarTrinket.itemIndex && !pickup.isRental)
					Util.KarmaEventTrigger("BraleriaBeadsRepeatableTrigger");
			}
		}

		private void OnInteract(Interactor interactor, IInteractable interactable, GameObject interactableObject)
		{
			// The checks are independent ifs, so an object carrying several of these components
			// would fire each matching trigger.
			if (interactableObject.GetComponent<ShrineCleanseBehavior>())
				Util.KarmaEventTrigger("BraleriaLunarCleanseTrigger");
			if (interactableObject.GetComponent<SeerStationController>())
				Util.KarmaEventTrigger("BraleriaLunarSeerTrigger");
			if (interactableObject.GetComponent<ShrineColossusAccessBehavior>())
				Util.KarmaEventTrigger("BraleriaShrineShapingTrigger");
			if (interactableObject.GetComponent<ShrineRestackBehavior>())
				Util.KarmaEventTrigger("BraleriaShrineOrderTrigger");
		}

		private void OnStageStart(Stage stage)
		{
			// A stage clear count above zero skips the run's opening stage. Any later arrival at a
			// scene in the stage-1 collection fires the repeatable looping trigger once, because
			// the loop breaks on the first match.
			if (stage1Collection != null && Run.instance.stageClearCount > 0)
            {
				foreach (var scene in stage1Collection.sceneEntries)
                {
					if (scene.sceneDef == stage.sceneDef)
                    {
						Util.KarmaEventTrigger("BraleriaLoopingTrigger");
						break;
                    }
                }

            }

			string cachedSceneName = stage.sceneDef.cachedName;
			// Contains matches any scene name that includes "artifactworld". The other three
			// checks need an exact name.
			if (cachedSceneName.Contains("artifactworld"))
				Util.KarmaEventTrigger("BraleriaBulwarksAmbryTrigger");
			if (cachedSceneName == "mysteryspace")
				Util.KarmaEventTrigger("BraleriaCelestialPortalTrigger");
			if (cachedSceneName == "voidstage")
				Util.KarmaEventTrigger("BraleriaVoidLocusTrigger");
			if (cachedSceneName == "arena")
				Util.KarmaEventTrigger("BraleriaVoidFieldsTrigger");
		}

		private void DetermineDeath(DamageReport damageReport)
		{

			// Only kills credited to the player team count, and a null victim body skips every
			// check.
			if(damageReport.attackerTeamIndex == TeamIndex.Player && damageReport.victimBody != null)
            {
				// Matched by substring of the victim object's name. The other bosses are matched
				// by comparing body indices.
				if (damageReport.victimBody.name.Contains("ElectricWorm"))
					RoR2.Util.KarmaEventTrigger("BraleriaWormKillTrigger");

				if(damageReport.victimBodyIndex == RoR2.DLC4Content.BodyPrefabs.ReaperBossBody.bodyIndex)
					RoR2.Util.KarmaEventTrigger("BraleriaAnimaHarvesterTrigger");

				if (damageReport.victimBodyIndex == RoR2.DLC4Content.BodyPrefabs.ProvFinalBody.bodyIndex)
					RoR2.Util.KarmaEventTrigger("BraleriaProvidenceTrigger");

				if (damageReport.victimBodyIndex == RoR2.DLC3Content.BodyPrefabs.SolusWingBody.bodyIndex)
					RoR2.Util.KarmaEventTrigger("BraleriaSolusWingTrigger");

				if (damageReport.victimBodyIndex == RoR2.DLC3Content.BodyPrefabs.SolusHeartBody_Offering.bodyIndex)
					RoR2.Util.KarmaEventTrigger("BraleriaSolusHeartTrigger");

				if (damageReport.victimBodyIndex == RoR2.DLC2Content.BodyPrefabs.FalseSonBossBodyBrokenLunarShard.bodyIndex)
					RoR2.Util.KarmaEventTrigger("BraleriaFalseSonTrigger");

				if (damageReport.victimBodyIndex == RoR2.RoR2Content.BodyPrefabs.TitanGoldBody.bodyIndex)
					RoR2.Util.KarmaEventTrigger("BraleriaAurelioniteTrigger");
			}
		}

		private void OnInventoryChanged(Inventory inventory)
        {
			if(inventory != null)
            {
				CharacterMaster master = inventory.gameObject.GetComponent<CharacterMaster>();
				// The inventory must sit on a CharacterMaster whose current body is
				// player-controlled. Monster inventories and masters without a body are skipped.
				if (master && master.GetBody() && master.GetBody().isPlayerControlled)
				{
					// Fires on every inventory change while the item is held, not only when it is
					// first gained.
					if (inventory.GetItemCountEffective(RoR2.RoR2Content.Items.LunarTrinket) > 0)
						Util.KarmaEventTrigger("BraleriaBeadsTrigger");

					if (inventory.GetItemCountEffective(RoR2.DLC3Content.Items.WyrmOnHit) > 0)
						Util.KarmaEventTrigger("BraleriaWormFoodTrigger");

					// Compares the inventory's single key item index against the cursed book's
					// index.
					if (inventory.keyItemIndex == RoR2.DLC4Content.KeyItems.CursedBook.keyItemIndex)
						Util.KarmaEventTrigger("BraleriaCursedBookTrigger");
				}
			}
        }

		//triggers
		#region KarmaTriggers
		[RegisterKarmaTrigger("BraleriaPillarSkipTrigger", 2, null)]
		public class BraleriaPillarSkipTrigger : BaseKarmaTrigger
		{
		}
		/// <summary>
		/// Attribute arguments are the identifier, the default karma reward, and the required
		/// expansion name (null for none). Initialize reads all three.
		/// </summary>
		[RegisterKarmaTrigger("BraleriaHereticTrigger",3, null)]
		public class BraleriaHereticTrigger : BaseKarmaTrigger
		{
		}
		[RegisterKarmaTrigger("BraleriaKickFromBazaarTrigger",2, null)]
		public class BraleriaKickFromBazaarTrigger : BaseKarmaTrigger
		{
		}
		[RegisterKarmaTrigger("BraleriaWormKillTrigger",1, null)]
		public class BraleriaWormKillTrigger : BaseKarmaTrigger
		{
		}
		[RegisterKarmaTrigger("BraleriaProvidenceTrigger", 2, "DLC4")]
		public class BraleriaProvidenceTrigger : BaseKarmaTrigger
		{
		}
		[RegisterKarmaTrigger("BraleriaFalseSonTrigger", 2, "DLC2")]
		public class BraleriaFalseSonTrigger : BaseKarmaTrigger
		{
		}
		[RegisterKarmaTrigger("BraleriaAnimaHarvesterTrigger",1, "DLC4")]
		public class BraleriaAnimaHarvesterTrigger : BaseKarmaTrigger
		{
		}
		[RegisterKarmaTrigger("BraleriaAurelioniteTrigger", 1, null)]
		public class BraleriaAurelioniteTrigger : BaseKarmaTrigger
		{
		}
		[RegisterKarmaTrigger("BraleriaSolusHeartTrigger", 1, "DLC3")]
		public class BraleriaSolusHeartTrigger : BaseKarmaTrigger
		{
		}
		[RegisterKarmaTrigger("BraleriaSolusWingTrigger", 1, "DLC3")]
		public class BraleriaSolusWingTrigger : BaseKarmaTrigger
		{
		}
		[RegisterKarmaTrigger("BraleriaBeadsRepeatableTrigger",1, null)]
		public class BraleriaBeadsRepeatableTrigger : BaseKarmaTrigger
		{
			/// <summary>
			/// Returns true, unlike the triggers here that leave IsRepeatable alone. The same
			/// applies to the other three overrides below.
			/// </summary>
			public override bool IsRepeatable()
			{
				return true;
			}
		}
		[RegisterKarmaTrigger("BraleriaBeadsTrigger", 1, null)]
		public class BraleriaBeadsTrigger : BaseKarmaTrigger
		{
		}
		[RegisterKarmaTrigger("BraleriaWormFoodTrigger",2, "DLC3")]
		public class BraleriaWormFoodTrigger : BaseKarmaTrigger
		{
		}
		[RegisterKarmaTrigger("BraleriaCursedBookTrigger",1, "DLC4")]
		public class BraleriaCursedBookTrigger : BaseKarmaTrigger
		{
		}
		[RegisterKarmaTrigger("BraleriaLunarCleanseTrigger",1, null)]
		public class BraleriaLunarCleanseTrigger : BaseKarmaTrigger
		{
		}
		[RegisterKarmaTrigger("BraleriaLunarSeerTrigger",1, null)]
		public class BraleriaLunarSeerTrigger : BaseKarmaTrigger
		{
		}
		[RegisterKarmaTrigger("BraleriaShrineOrderTrigger",1, null)]
		public class BraleriaShrineOrderTrigger : BaseKarmaTrigger
		{
			public override bool IsRepeatable()
			{
				return true;
			}
		}
		[RegisterKarmaTrigger("BraleriaShrineShapingTrigger", 1, "DLC2")]
		public class BraleriaShrineShapingTrigger : BaseKarmaTrigger
		{
			public override bool IsRepeatable()
			{
				return true;
			}
		}
		[RegisterKarmaTrigger("BraleriaLoopingTrigger",2, null)]
		public class BraleriaLoopingTrigger : BaseKarmaTrigger
		{
			public override bool IsRepeatable()
			{
				return true;
			}
		}
		[RegisterKarmaTrigger("BraleriaBulwarksAmbryTrigger",1, null)]
		public class BraleriaBulwarksAmbryTrigger : BaseKarmaTrigger
		{
		}
		[RegisterKarmaTrigger("BraleriaCelestialPortalTrigger",1, null)]
		public class BraleriaCelestialPortalTrigger : BaseKarmaTrigger
		{
		}
		[RegisterKarmaTrigger("BraleriaVoidLocusTrigger", 1, "DLC1")]
		public class BraleriaVoidLocusTrigger : BaseKarmaTrigger
		{
		}
		[RegisterKarmaTrigger("BraleriaVoidFieldsTrigger",1, null)]
		public class BraleriaVoidFieldsTrigger : BaseKarmaTrigger
		{
		}
		#endregion
	}
}

namespace System.Runtime.CompilerServices
{
	/// <summary>
	/// Declared locally so the runtime can honour it. When applied to the assembly, it lets code
	/// here reach non-public members of the named assembly.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	internal sealed class IgnoresAccessChecksToAttribute : Attribute
	{
		/// <summary>
		/// The argument is not stored. The runtime reads it from the attribute's metadata.
		/// </summary>
		public IgnoresAccessChecksToAttribute(string assemblyName)
		{
		}
	}
}
