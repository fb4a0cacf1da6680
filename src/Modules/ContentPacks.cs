/*
 * Registers the effects, buffs and projectiles with the game's content system. Initialize builds
 * assets, effects and projectiles, then subscribes to provider collection. When static content
 * loads, the lists filled elsewhere are copied into one ContentPack, which is later copied to the
 * game's output pack.
 */
using R2API;
using RoR2;
using RoR2.ContentManagement;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace PrimordialMithrix.Modules
{
    class ContentPacks : IContentPackProvider
    {
        internal ContentPack contentPack = new ContentPack();
        /// <summary>
        /// The identifier is stamped onto the pack in LoadStaticContentAsync.
        /// </summary>
        public string identifier => "com.Meldevel7.PrimordialMithrix";

        public void Initialize()
        {
            //Initialize Assets
            Assets.Init();

            //Initialize Effects
            Effects.RegisterEffects();

            //Initialize Projectiles
            Projectiles.RegisterProjectiles();

            // Content is built before this subscription, so the lists read in
            // LoadStaticContentAsync are already filled.
            ContentManager.collectContentPackProviders += ContentManager_collectContentPackProviders;
        }

        private void ContentManager_collectContentPackProviders(ContentManager.AddContentPackProviderDelegate addContentPackProvider)
        {
            addContentPackProvider(this);
        }

        // This is where the content for this content pack actually gets loaded.
        public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
        {
            this.contentPack.identifier = this.identifier;
            // ToArray takes a snapshot, so anything added to these lists after this point is not
            // in the pack.
            contentPack.effectDefs.Add(Effects.effectDefs.ToArray());
            contentPack.buffDefs.Add(Buffs.buffDefs.ToArray());
            contentPack.projectilePrefabs.Add(Projectiles.projectilePrefabs.ToArray());
            // All of this work is synchronous, so progress goes straight to complete.
            args.ReportProgress(1f);
            yield break;
        }

        // Copies all the content definitions from the loaded content pack to the destination pack.
        public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
        {
            ContentPack.Copy(this.contentPack, args.output);
            args.ReportProgress(1f);
            yield break;
        }

        public IEnumerator FinalizeAsync(FinalizeAsyncArgs args)
        {
            args.ReportProgress(1f);
            yield break;
        }
    }
}
