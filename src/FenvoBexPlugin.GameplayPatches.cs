/*
 * Applies several gameplay changes by hooking game methods with Harmony: staff refinement effects
 * on summons and spawned damage, food tweaks and item repair, "new" markers for build pieces and
 * recipes, a biome label when no map is equipped, pickaxe effect suppression, stamina cost and
 * refund tracking, potion drink timing, and a resource tracker. Most patches are thin hooks that
 * forward to helpers on the partial plugin class. Several pair a prefix with a finalizer through
 * Harmony's __state. The prefix sets static context (the channel spawn frame, the active pickaxe
 * attack or swing, resource drop and usage contexts) that other hooks read while the original
 * method runs. The finalizer undoes it even when that method throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace FenvoBex
{
    // =========================
    // Plugin Main
    // =========================
    public partial class FenvoBexPlugin : BaseUnityPlugin
    {
        [HarmonyPatch(typeof(SpawnAbility), "SetupAoe")]
        private static class SpawnAbility_SetupAoe_ForgeStaff_Patch
        {
            /// <summary>
            /// Does nothing unless the caster's network view is valid and owned here, so only one
            /// peer writes the refinement values into the caster's ZDO.
            /// </summary>
            private static void Prefix(SpawnAbility __instance, Character owner)
            {
                var weapon = s_spawnAbilityWeaponRef(__instance);
                var ownerNview = owner != null ? owner.GetComponent<ZNetView>() : null;
                ForgeRefinement.RefinementItem refinement;
                ForgeRefinement.RefinementRank rank;
                if (weapon == null ||
                    ownerNview == null ||
                    !ownerNview.IsValid() ||
                    !ownerNview.IsOwner() ||
                    !TryGetActiveForgeRefinement(weapon, weapon.m_quality, out refinement, out rank))
                    return;

                var zdo = ownerNview.GetZDO();
                // Summon health stores the factor on the ZDO and then applies it right away, so
                // the value survives for the Character Awake patch to reapply later.
                if (refinement.Effect == ForgeRefinement.StaffEffect.SummonHealth)
                {
                    zdo.Set(ForgeSummonHealthKey, refinement.EffectFactor(rank));
                    ApplyForgeSummonHealth(owner, zdo);
                }
                else if (refinement.Effect == ForgeRefinement.StaffEffect.RootDamage &&
                    zdo.GetFloat(ForgeRootDamageKey, 0f) <= 0f)
                {
                    var factor = refinement.EffectFactor(rank);
                    zdo.Set(ZDOVars.s_randomSkillFactor, zdo.GetFloat(ZDOVars.s_randomSkillFactor, 1f) * factor);
                    zdo.Set(ForgeRootDamageKey, factor);
                }
            }
        }

        [HarmonyPatch(typeof(Character), "Awake")]
        private static class Character_Awake_ForgeStaff_Patch
        {
            /// <summary>
            /// Reapplies the summon health stored on a non-player character's ZDO whenever one
            /// awakes on its owning peer, but only while some forge refinement is active.
            /// </summary>
            private static void Postfix(Character __instance)
            {
                var nview = s_characterNviewRef(__instance);
                if (__instance.IsPlayer() ||
                    nview == null ||
                    !nview.IsValid() ||
                    !nview.IsOwner() ||
                    !IsForgeRefinementActive())
                    return;

                ApplyForgeSummonHealth(__instance, nview.GetZDO());
            }
        }

        [HarmonyPatch(typeof(Projectile), "SpawnOnHit")]
        private static class Projectile_SpawnOnHit_ForgeStaff_Patch
        {
            /// <summary>
            /// Saves the outer frame's spawn collector in Previous so that nested SpawnOnHit calls
            /// restore it correctly.
            /// </summary>
            private static void Prefix(Projectile __instance, out ForgeChannelFrame __state)
            {
                __state = new ForgeChannelFrame { Previous = s_forgeChannelSpawn };
                ForgeRefinement.RefinementItem refinement;
                ForgeRefinement.RefinementRank rank;
                if (TryGetStaffRefinement(
                    s_projectileWeaponRef(__instance),
                    ForgeRefinement.StaffEffect.ChannelDamage,
                    out refinement,
                    out rank))
                    __state.Current = new ForgeChannelSpawn { Factor = refinement.EffectFactor(rank) };
                // Setting the static even when Current is null stops objects spawned by this call
                // from being collected into an enclosing call's frame.
                s_forgeChannelSpawn = __state.Current;
            }

            /// <summary>
            /// Restores the outer collector before scaling, so any objects created below are not
            /// added to this frame's list. A finalizer runs even when SpawnOnHit throws, so
            /// whatever spawned before the throw is still scaled.
            /// </summary>
            private static void Finalizer(ForgeChannelFrame __state)
            {
                s_forgeChannelSpawn = __state.Previous;
                if (__state.Current == null)
                    return;

                // Each Aoe or Projectile that woke during the original call has its damage
                // modified by the refinement factor. For example, a factor of 1.2 scales its
                // damage by 1.2 through Modify. Other object types in the list are ignored.
                foreach (var spawned in __state.Current.Spawned)
                {
                    var aoe = spawned as Aoe;
                    if (aoe != null)
                        aoe.m_damage.Modify(__state.Current.Factor);
                    else
                    {
                        var projectile = spawned as Projectile;
                        if (projectile != null)
                            projectile.m_damage.Modify(__state.Current.Factor);
                    }
                }
            }
        }

        [HarmonyPatch(typeof(Aoe), "Awake")]
        private static class Aoe_Awake_ForgeStaff_Patch
        {
            /// <summary>
            /// The null-conditional makes this a no-op outside a refined SpawnOnHit call, because
            /// the collector is only non-null between that prefix and its finalizer.
            /// </summary>
            private static void Postfix(Aoe __instance)
            {
                s_forgeChannelSpawn?.Spawned.Add(__instance);
            }
        }

        [HarmonyPatch(typeof(Projectile), "Awake")]
        private static class Projectile_Awake_ForgeStaff_Patch
        {
            /// <summary>
            /// Same collection as the Aoe hook, for projectiles created during a refined
            /// SpawnOnHit.
            /// </summary>
            private static void Postfix(Projectile __instance)
            {
                s_forgeChannelSpawn?.Spawned.Add(__instance);
            }
        }

        [HarmonyPatch(typeof(ObjectDB), "Awake")]
        private static class ObjectDB_Awake_MuckshakeFoodTweaks_Patch
        {
            /// <summary>
            /// The tweaks are applied after both Awake and CopyOtherDB, so they are present
            /// whichever way the database gets filled.
            /// </summary>
            private static void Postfix(ObjectDB __instance)
            {
                ApplyMuckshakeFoodTweaks(__instance);
            }
        }

        [HarmonyPatch(typeof(ObjectDB), "CopyOtherDB")]
        private static class ObjectDB_CopyOtherDB_MuckshakeFoodTweaks_Patch
        {
            private static void Postfix(ObjectDB __instance)
            {
                ApplyMuckshakeFoodTweaks(__instance);
            }
        }

        [HarmonyPatch(typeof(Player), "OnSpawned")]
        private static class Player_OnSpawned_MuckshakeFoodRepair_Patch
        {
            /// <summary>
            /// Only the local player's inventory is repaired. A failure is logged rather than
            /// allowed to escape the spawn handler.
            /// </summary>
            private static void Postfix(Player __instance)
            {
                if (__instance != Player.m_localPlayer) return;

                try
                {
                    RepairMuckshakeInventory(__instance.GetInventory());
                }
                catch (Exception e)
                {
                    Log?.LogError($"[FenvoBex] Error while repairing Muckshake items on player spawn: {e}");
                }
            }
        }

        [HarmonyPatch(typeof(Inventory), "AddItem", new[] { typeof(ItemDrop.ItemData) })]
        private static class Inventory_AddItem_MuckshakeFoodRepair_Patch
        {
            // Each AddItem overload normalizes the item before the game stores it, whichever
            // overload is called.
            private static void Prefix(ItemDrop.ItemData item)
            {
                NormalizeMuckshakeItem(item);
            }
        }

        [HarmonyPatch(typeof(Inventory), "AddItem", new[] { typeof(ItemDrop.ItemData), typeof(Vector2i) })]
        private static class Inventory_AddItemAtPos_MuckshakeFoodRepair_Patch
        {
            private static void Prefix(ItemDrop.ItemData item)
            {
                NormalizeMuckshakeItem(item);
            }
        }

        [HarmonyPatch]
        private static class Inventory_AddItemToGrid_MuckshakeFoodRepair_Patch
        {
            /// <summary>
            /// Resolves the five-parameter AddItem overload by its exact parameter types, since the
            /// attribute form is not used for this one.
            /// </summary>
            private static MethodBase TargetMethod()
            {
                return AccessTools.Method(
                    typeof(Inventory),
                    "AddItem",
                    new[] { typeof(ItemDrop.ItemData), typeof(int), typeof(int), typeof(int), typeof(bool) });
            }

            private static void Prefix(ItemDrop.ItemData item)
            {
                NormalizeMuckshakeItem(item);
            }
        }

        /// <summary>
        /// Component that marks a crafting recipe as seen when its element is clicked. InventoryGui
        /// and Element must be assigned before HandleClick runs, because they are passed straight
        /// to MarkCraftRecipeSeenByElement.
        /// </summary>
        private sealed class CraftRecipeSeenClickHandler : MonoBehaviour
        {
            public InventoryGui InventoryGui;
            public GameObject Element;

            public void HandleClick()
            {
                if (!IsFeatureEnabled(EnableBuildAndRecipeUnlockMarkers, true))
                    return;

                MarkCraftRecipeSeenByElement(InventoryGui, Element);
            }
        }

        [HarmonyPatch(typeof(Hud), "UpdatePieceList")]
        private static class Hud_UpdatePieceList_NewBuildPieceMarkers_Patch
        {
            /// <summary>
            /// Runs after every piece list rebuild and passes true. The hover patches pass false
            /// after marking a piece seen.
            /// </summary>
            private static void Postfix(Hud __instance, Player player)
            {
                RefreshNewBuildPieceMarkers(__instance, player, true);
            }
        }

        [HarmonyPatch(typeof(Hud), "OnHoverPiece", new[] { typeof(UIInputHandler) })]
        private static class Hud_OnHoverPiece_NewBuildPieceMarkers_Patch
        {
            private static void Postfix(Hud __instance, UIInputHandler ih)
            {
                if (!IsFeatureEnabled(EnableBuildAndRecipeUnlockMarkers, true))
                    return;

                var player = Player.m_localPlayer;
                if (player == null || ih == null) return;

                var piece = GetBuildPieceForIcon(__instance, player, ih.gameObject);
                // Refreshes only when MarkBuildPieceSeen returns true, so hovering over an
                // already-seen piece does not redo the refresh.
                if (piece == null || !MarkBuildPieceSeen(player, piece)) return;

                RefreshNewBuildPieceMarkers(__instance, player, false);
            }
        }

        [HarmonyPatch(typeof(Hud), "OnHoverPiece", new[] { typeof(Piece) })]
        private static class Hud_OnHoverQuickPiece_NewBuildPieceMarkers_Patch
        {
            // Same flow as the icon-hover patch, for the overload that receives the Piece
            // directly.
            private static void Postfix(Hud __instance, Piece piece)
            {
                var player = Player.m_localPlayer;
                if (IsFeatureEnabled(EnableBuildAndRecipeUnlockMarkers, true) &&
                    player != null &&
                    piece != null &&
                    MarkBuildPieceSeen(player, piece))
                    RefreshNewBuildPieceMarkers(__instance, player, false);
            }
        }

        [HarmonyPatch(typeof(InventoryGui), "UpdateRecipeList")]
        private static class InventoryGui_UpdateRecipeList_NewRecipeMarkers_Patch
        {
            private static void Postfix(InventoryGui __instance)
            {
                var player = Player.m_localPlayer;
                // Nothing happens outside the craft tab or without a local player.
                if (player == null || !__instance.InCraftTab()) return;

                // Hover handlers are wired only while the markers feature is on, but
                // RefreshCraftRecipeMarkers runs either way.
                if (IsFeatureEnabled(EnableBuildAndRecipeUnlockMarkers, true))
                    WireCraftRecipeHoverHandlers(__instance);
                RefreshCraftRecipeMarkers(__instance, player);
            }
        }

        // =========================
        // Biome label when No Map is equipped
        // =========================        
        [HarmonyPatch(typeof(Minimap), "Update")]
        private static class Minimap_Update_NoMapBiomeLabel_Patch
        {
            /// <summary>
            /// Runs on every minimap Update, so UpdateNoMapBiomeLabel is called once per frame
            /// while the minimap exists.
            /// </summary>
            private static void Postfix(Minimap __instance)
            {
                UpdateNoMapBiomeLabel(__instance);
            }
        }

        [HarmonyPatch(typeof(Minimap), "OnDestroy")]
        private static class Minimap_OnDestroy_NoMapBiomeLabel_Patch
        {
            private static void Prefix()
            {
                // Drops the cached label reference as the minimap is destroyed, so
                // UpdateNoMapBiomeLabel does not keep pointing at an object from the destroyed
                // minimap.
                s_noMapBiomeLabel = null;
            }
        }

        [HarmonyPatch(typeof(Attack), "DoMeleeAttack")]
        private static class Attack_DoMeleeAttack_BedrockEffectContext
        {
            /// <summary>
            /// A depth counter handles nested DoMeleeAttack calls, and only the outermost pickaxe
            /// attack is stored. Example: an outer call takes depth from 0 to 1 and stores the
            /// attack. A nested call takes it to 2 and leaves the reference. The finalizers bring
            /// it back to 1 and then 0, and only then is the reference cleared.
            /// </summary>
            private static void Prefix(Attack __instance, ref bool __state)
            {
                __state = false;
                if (!IsPickaxeAttack(__instance)) return;

                if (s_activePickaxeAttackDepth == 0) s_activePickaxeAttack = __instance;
                s_activePickaxeAttackDepth++;
                __state = true;
            }

            /// <summary>
            /// Decrements only when this call's prefix incremented. Returning __exception unchanged
            /// lets any error propagate as usual.
            /// </summary>
            private static Exception Finalizer(bool __state, Exception __exception)
            {
                if (__state && s_activePickaxeAttackDepth > 0)
                {
                    s_activePickaxeAttackDepth--;
                    if (s_activePickaxeAttackDepth == 0) s_activePickaxeAttack = null;
                }

                return __exception;
            }
        }

        [HarmonyPatch(typeof(TerrainModifier), "OnPlaced")]
        private static class TerrainModifier_OnPlaced_BedrockEffectContext
        {
            private static void Prefix(TerrainModifier __instance, ref bool __state)
            {
                __state = false;
                if (__instance == null) return;

                // The effect point is the modifier's position raised by its level offset. That
                // point and the OnPlaced effect list are handed to
                // TryBeginSuppressedPlacementEffect.
                var effectPoint = __instance.transform.position + Vector3.up * s_terrainModifierLevelOffsetRef(__instance);
                // __state records whether suppression actually began, so the finalizer ends only
                // what this call started, even if OnPlaced throws.
                __state = TryBeginSuppressedPlacementEffect(s_terrainModifierOnPlacedEffectRef(__instance), effectPoint);
            }

            private static Exception Finalizer(bool __state, Exception __exception)
            {
                EndSuppressedPlacementEffect(__state);
                return __exception;
            }
        }

        [HarmonyPatch(typeof(TerrainOp), "OnPlaced")]
        private static class TerrainOp_OnPlaced_BedrockEffectContext
        {
            private static void Prefix(TerrainOp __instance, ref bool __state)
            {
                __state = false;
                if (__instance == null) return;

                var settings = s_terrainOpSettingsRef(__instance);
                // Same as the TerrainModifier hook, except the level offset comes from the op's
                // settings.
                var effectPoint = __instance.transform.position + Vector3.up * settings.m_levelOffset;
                __state = TryBeginSuppressedPlacementEffect(s_terrainOpOnPlacedEffectRef(__instance), effectPoint);
            }

            private static Exception Finalizer(bool __state, Exception __exception)
            {
                EndSuppressedPlacementEffect(__state);
                return __exception;
            }
        }

        [HarmonyPatch(
            typeof(EffectList),
            "Create",
            new[] { typeof(Vector3), typeof(Quaternion), typeof(Transform), typeof(float), typeof(int), typeof(ZDOID) })]
        private static class EffectList_Create_BedrockParticleSuppress
        {
            // __0 is the spawn position, which the pickaxe check uses. Returning false skips the
            // original Create, and __result becomes an empty array so callers that iterate over
            // the created objects get nothing back.
            private static bool Prefix(EffectList __instance, Vector3 __0, ref GameObject[] __result)
            {
                if (!IsSuppressedPlacementEffect(__instance) &&
                    !ShouldSuppressPickaxeTerrainEffect(__instance, __0))
                    return true;

                __result = Array.Empty<GameObject>();
                return false; // only the spawn is blocked; the game logic keeps running
            }
        }

        [HarmonyPatch(typeof(Attack), "GetAttackStamina")]
        public static class Attack_GetAttackStamina_PickaxeCost_Patch
        {
            [HarmonyPostfix]
            private static void Postfix(Attack __instance, ref float __result)
            {
                // Exceptions are logged and swallowed, so a failure here leaves the game's own
                // stamina value in __result.
                try
                {
                    if (!IsFeatureEnabled(EnablePickaxeStaminaTweaks, true)) return;

                    Player player;
                    // Only swings that TryGetLocalPickaxeSwingPlayer accepts are changed. When no
                    // override cost is available, the original result stands.
                    if (!TryGetLocalPickaxeSwingPlayer(__instance, out player)) return;

                    float overrideCost;
                    if (TryGetOverridePickaxeStaminaCost(__instance, out overrideCost))
                        __result = overrideCost;
                }
                catch (Exception e)
                {
                    Log?.LogError($"[FenvoBex] Error overriding pickaxe stamina: {e}");
                }
            }
        }

        [HarmonyPatch(typeof(Attack), "DoMeleeAttack")]
        public static class Attack_DoMeleeAttack_PickaxeRefund_Patch
        {
            [HarmonyPrefix]
            private static void Prefix(Attack __instance, out bool __state)
            {
                __state = false;
                try
                {
                    if (!IsFeatureEnabled(EnablePickaxeDirtOnlyRefund, true)) return;

                    Player player;
                    if (!TryGetLocalPickaxeSwingPlayer(__instance, out player)) return;

                    // Records the stamina cost before the swing runs, clamped at zero, as the base
                    // for the refund tracking.
                    var originalCost = Mathf.Max(0f, GetCurrentAttackStaminaCost(__instance));
                    BeginLocalPickaxeSwing(player, originalCost);
                    // __state becomes true only when tracking actually started, so the postfix and
                    // finalizer leave other attacks alone.
                    __state = true;
                }
                catch (Exception e)
                {
                    // On failure the swing state is reset so that a half-started swing does not
                    // carry into later hits.
                    s_activePickaxeSwing = default(ActivePickaxeSwingState);
                    Log?.LogError($"[FenvoBex] Error starting pickaxe refund tracking: {e}");
                }
            }

            [HarmonyPostfix]
            private static void Postfix(bool __state)
            {
                if (!__state) return;
                try { FinishLocalPickaxeSwing(); }
                catch (Exception e)
                {
                    s_activePickaxeSwing = default(ActivePickaxeSwingState);
                    Log?.LogError($"[FenvoBex] Error finishing pickaxe refund tracking: {e}");
                }
            }

            [HarmonyFinalizer]
            private static Exception Finalizer(bool __state, Exception __exception)
            {
                // Harmony runs this after the postfix as well, so the swing state is always
                // cleared once a tracked attack ends, whether FinishLocalPickaxeSwing ran or not.
                if (__state) s_activePickaxeSwing = default(ActivePickaxeSwingState);
                return __exception;
            }
        }

        [HarmonyPatch(typeof(Attack), "SpawnOnHit")]
        public static class Attack_SpawnOnHit_PickaxeRefund_Patch
        {
            [HarmonyPrefix]
            private static void Prefix(GameObject target)
            {
                try
                {
                    if (!IsFeatureEnabled(EnablePickaxeDirtOnlyRefund, true)) return;
                    if (target != null) RegisterLocalPickaxeNonDirtHit();
                }
                catch (Exception e)
                {
                    Log?.LogError($"[FenvoBex] Error registering pickaxe non-dirt hit: {e}");
                }
            }
        }

        [HarmonyPatch(typeof(Attack), "SpawnOnHitTerrain")]
        public static class Attack_SpawnOnHitTerrain_PickaxeRefund_Patch
        {
            [HarmonyPrefix]
            private static void Prefix(Vector3 hitPoint)
            {
                try
                {
                    if (!IsFeatureEnabled(EnablePickaxeDirtOnlyRefund, true)) return;
                    // A terrain hit that is already at the maximum dig depth counts as non-dirt.
                    // Any other terrain hit counts as dirt.
                    if (Heightmap.AtMaxLevelDepth(hitPoint)) RegisterLocalPickaxeNonDirtHit();
                    else RegisterLocalPickaxeDirtHit();
                }
                catch (Exception e)
                {
                    Log?.LogError($"[FenvoBex] Error registering pickaxe terrain hit: {e}");
                }
            }
        }

        [HarmonyPatch(typeof(Humanoid), "SetUseHandVisual")]
        private static class Humanoid_SetUseHandVisual_PotionTiming_Patch
        {
            /// <summary>
            /// For the local player, a potion drink's use-visual duration is replaced by
            /// PotionDrinkDuration. Every other item keeps the seconds passed in.
            /// </summary>
            private static void Prefix(Humanoid __instance, GameObject obj, ref float seconds)
            {
                if (__instance != Player.m_localPlayer || obj == null)
                {
                    return;
                }

                var itemDrop = obj.GetComponent<ItemDrop>();
                if (IsPotionDrink(itemDrop?.m_itemData?.m_shared))
                {
                    seconds = PotionDrinkDuration;
                }
            }
        }

        [HarmonyPatch(typeof(Humanoid), "UpdateUseVisual")]
        private static class Humanoid_UpdateUseVisual_PotionTiming_Patch
        {
            /// <summary>
            /// Records, before the original runs, whether the local player was in the middle of
            /// drinking a potion.
            /// </summary>
            private static void Prefix(Humanoid __instance, out bool __state)
            {
                __state = __instance == Player.m_localPlayer &&
                    s_potionUseItemTimeRef(__instance) > 0f &&
                    IsPotionDrink(s_potionUseItemVisualRef(__instance));
            }

            /// <summary>
            /// Acts only on the update where the use timer, which was positive before the call, has
            /// reached zero or below, meaning the drink just ended. The character must not be dead.
            /// </summary>
            private static void Postfix(Humanoid __instance, bool __state)
            {
                if (!__state ||
                    s_potionUseItemTimeRef(__instance) > 0f ||
                    __instance.IsDead())
                {
                    return;
                }

                var animator = __instance.GetComponentInChildren<Animator>();
                if (animator == null)
                {
                    return;
                }

                // Moves the base layer (0) and the upper-body layer (1) out of their eat states.
                // The |= operator is not short-circuiting, so both layers are always processed.
                var changed = FinishPotionAnimationLayer(
                    animator,
                    0,
                    "Base Layer.eat",
                    "Base Layer.Movement");
                changed |= FinishPotionAnimationLayer(
                    animator,
                    1,
                    "upperbody.eat",
                    "upperbody.None");

                // Animator.Update(0f) applies the state change immediately. The cached frame
                // markers are set to -1 so they no longer match the current frame. The cast to
                // Player holds because __state required the local player.
                if (changed)
                {
                    animator.Update(0f);
                    s_potionAnimCacheFrameRef(__instance) = -1;
                    s_potionPlayerCacheFrameRef((Player)__instance) = -1;
                }
            }
        }

        [HarmonyPatch(typeof(ObjectDB), "Awake")]
        private static class ObjectDB_Awake_PulledBearFoodTweaks_Patch
        {
            /// <summary>
            /// Mirrors the Muckshake hooks: the tweaks are applied after both Awake and
            /// CopyOtherDB.
            /// </summary>
            private static void Postfix(ObjectDB __instance)
            {
                ApplyPulledBearFoodTweaks(__instance);
            }
        }

        [HarmonyPatch(typeof(ObjectDB), "CopyOtherDB")]
        private static class ObjectDB_CopyOtherDB_PulledBearFoodTweaks_Patch
        {
            private static void Postfix(ObjectDB __instance)
            {
                ApplyPulledBearFoodTweaks(__instance);
            }
        }

        /// <summary>
        /// One row of the resource tracker: counters for collected, used, in-build and net amounts
        /// per prefab, plus a current inventory count.
        /// </summary>
        private sealed class ResourceTrackerRow
        {
            public string PrefabName;
            public string DisplayName;
            public long Collected;
            public long Used;
            public long InBuilds;
            public long Net;
            public int Inventory;
        }

        /// <summary>
        /// Links the drop table being rolled with the id of the player who caused the hit, so the
        /// GetDropList postfix can attribute the drops.
        /// </summary>
        private sealed class ResourceDropContext
        {
            public DropTable DropTable;
            public long PlayerId;
        }

        [HarmonyPatch(typeof(InventoryGui), "Show")]
        private static class InventoryGui_Show_ResourceTracker_Patch
        {
            /// <summary>
            /// Ensures the tracker button exists each time the inventory opens. Hiding the
            /// inventory closes the tracker panel.
            /// </summary>
            private static void Postfix(InventoryGui __instance)
            {
                EnsureResourceTrackerButton(__instance);
            }
        }

        [HarmonyPatch(typeof(InventoryGui), "Hide")]
        private static class InventoryGui_Hide_ResourceTracker_Patch
        {
            private static void Postfix()
            {
                CloseResourceTrackerPanel();
            }
        }

        /// <summary>
        /// Targets the parameterless GetDropList overload. Drops are recorded only when a context
        /// matching this table is found, which happens inside one of the hit hooks below.
        /// </summary>
        [HarmonyPatch(typeof(DropTable), "GetDropList", new Type[] { })]
        private static class DropTable_GetDropList_ResourceTracker_Patch
        {
            private static void Postfix(DropTable __instance, List<GameObject> __result)
            {
                var context = FindResourceDropContext(__instance);
                if (context != null) RecordDropListForContext(context, __result);
            }
        }

        [HarmonyPatch(typeof(TreeBase), "RPC_Damage")]
        private static class TreeBase_RPCDamage_ResourceTracker_Patch
        {
            private static void Prefix(TreeBase __instance, HitData hit, out ResourceDropContext __state)
            {
                // When __instance is null, the null-conditional passes a null table. The finalizer
                // pops with the same state even if RPC_Damage throws, so a context never outlives
                // its call.
                PushResourceDropContext(__instance?.m_dropWhenDestroyed, hit, out __state);
            }

            private static void Finalizer(ResourceDropContext __state)
            {
                PopResourceDropContext(__state);
            }
        }

        [HarmonyPatch(typeof(TreeLog), "Destroy")]
        private static class TreeLog_Destroy_ResourceTracker_Patch
        {
            /// <summary>
            /// Same push and pop pattern, for a log's drop table when it is destroyed.
            /// </summary>
            private static void Prefix(TreeLog __instance, HitData hitData, out ResourceDropContext __state)
            {
                PushResourceDropContext(__instance?.m_dropWhenDestroyed, hitData, out __state);
            }

            private static void Finalizer(ResourceDropContext __state)
            {
                PopResourceDropContext(__state);
            }
        }

        [HarmonyPatch(typeof(MineRock), "RPC_Hit")]
        private static class MineRock_RPCHit_ResourceTracker_Patch
        {
            /// <summary>
            /// Same pattern, using the rock's m_dropItems table during a hit.
            /// </summary>
            private static void Prefix(MineRock __instance, HitData hit, out ResourceDropContext __state)
            {
                PushResourceDropContext(__instance?.m_dropItems, hit, out __state);
            }

            private static void Finalizer(ResourceDropContext __state)
            {
                PopResourceDropContext(__state);
            }
        }

        [HarmonyPatch(typeof(MineRock5), "DamageArea")]
        private static class MineRock5_DamageArea_ResourceTracker_Patch
        {
            /// <summary>
            /// Same pattern, for area damage on MineRock5.
            /// </summary>
            private static void Prefix(MineRock5 __instance, HitData hit, out ResourceDropContext __state)
            {
                PushResourceDropContext(__instance?.m_dropItems, hit, out __state);
            }

            private static void Finalizer(ResourceDropContext __state)
            {
                PopResourceDropContext(__state);
            }
        }

        [HarmonyPatch(typeof(InventoryGui), "DoCrafting")]
        private static class InventoryGui_DoCrafting_ResourceTracker_Patch
        {
            /// <summary>
            /// Usage contexts wrap the crafting, fireplace, smelter and cooking-station calls. The
            /// bool returned by the push is handed back to the pop.
            /// </summary>
            private static void Prefix(Player player, out bool __state)
            {
                PushResourceTrackerUsageContext(player, out __state);
            }

            private static void Finalizer(bool __state)
            {
                PopResourceTrackerUsageContext(__state);
            }
        }

        [HarmonyPatch(typeof(Fireplace), "Interact")]
        private static class Fireplace_Interact_ResourceTracker_Patch
        {
            private static void Prefix(Humanoid user, out bool __state)
            {
                PushResourceTrackerUsageContext(user, out __state);
            }

            private static void Finalizer(bool __state)
            {
                PopResourceTrackerUsageContext(__state);
            }
        }

        [HarmonyPatch(typeof(Fireplace), "UseItem")]
        private static class Fireplace_UseItem_ResourceTracker_Patch
        {
            private static void Prefix(Humanoid user, out bool __state)
            {
                PushResourceTrackerUsageContext(user, out __state);
            }

            private static void Finalizer(bool __state)
            {
                PopResourceTrackerUsageContext(__state);
            }
        }

        [HarmonyPatch(typeof(Smelter), "OnAddOre")]
        private static class Smelter_OnAddOre_ResourceTracker_Patch
        {
            private static void Prefix(Humanoid user, out bool __state)
            {
                PushResourceTrackerUsageContext(user, out __state);
            }

            private static void Finalizer(bool __state)
            {
                PopResourceTrackerUsageContext(__state);
            }
        }

        [HarmonyPatch(typeof(Smelter), "OnAddFuel")]
        private static class Smelter_OnAddFuel_ResourceTracker_Patch
        {
            private static void Prefix(Humanoid user, out bool __state)
            {
                PushResourceTrackerUsageContext(user, out __state);
            }

            private static void Finalizer(bool __state)
            {
                PopResourceTrackerUsageContext(__state);
            }
        }

        [HarmonyPatch(typeof(CookingStation), "OnUseItem")]
        private static class CookingStation_OnUseItem_ResourceTracker_Patch
        {
            private static void Prefix(Humanoid user, out bool __state)
            {
                PushResourceTrackerUsageContext(user, out __state);
            }

            private static void Finalizer(bool __state)
            {
                PopResourceTrackerUsageContext(__state);
            }
        }

        [HarmonyPatch(typeof(CookingStation), "OnAddFuelSwitch")]
        private static class CookingStation_OnAddFuelSwitch_ResourceTracker_Patch
        {
            private static void Prefix(Humanoid user, out bool __state)
            {
                PushResourceTrackerUsageContext(user, out __state);
            }

            private static void Finalizer(bool __state)
            {
                PopResourceTrackerUsageContext(__state);
            }
        }

        [HarmonyPatch(typeof(Player), "ConsumeItem", new[] { typeof(Inventory), typeof(ItemDrop.ItemData), typeof(bool) })]
        private static class Player_ConsumeItem_ResourceTracker_Patch
        {
            private static void Postfix(Player __instance, ItemDrop.ItemData item, bool __result)
            {
                // Counts one used item per successful consume, and only for the local player.
                if (__result && __instance == Player.m_localPlayer) RecordUsedItem(item, 1);
            }
        }

        [HarmonyPatch(typeof(Attack), "UseAmmo")]
        private static class Attack_UseAmmo_ResourceTracker_Patch
        {
            private static void Postfix(Attack __instance, ref ItemDrop.ItemData ammoItem, bool __result)
            {
                // Failed ammo use, missing ammo and consumable ammo are not counted. Only attacks
                // by the local player add one use per call.
                if (!__result || ammoItem == null || ammoItem.m_shared?.m_itemType == ItemDrop.ItemData.ItemType.Consumable)
                {
                    return;
                }

                if (s_resourceTrackerAttackCharacterRef(__instance) == Player.m_localPlayer)
                {
                    RecordUsedItem(ammoItem, 1);
                }
            }
        }
    }
}
