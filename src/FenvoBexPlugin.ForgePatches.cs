/*
 * Harmony patches that change several game routines and add the Forge of Potential refinement
 * system. Most patches pair a Prefix that sets static plugin state or swaps a field with a
 * Finalizer that clears or restores it, so the change lasts only for the patched call, even when
 * that call throws. The crossbow patches pass the weapon to keep from UnequipItem to
 * ResetLoadedWeapon through two static fields. The forge patches add refinement bonuses to item
 * stat getters, replace the upgrade list and labels at a forge station, and either send crafting
 * to the refinement routine or carry an existing refinement value onto the item that a vanilla
 * upgrade produces.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using GUIFramework;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace FenvoBex
{
    public partial class FenvoBexPlugin : BaseUnityPlugin
    {
        [HarmonyPatch(typeof(Humanoid), "UnequipItem")]
        private static class Humanoid_UnequipItem_PersistentCrossbowLoad_Patch
        {
            /// <summary>
            /// Both preserve fields are cleared first, so a value left from an earlier unequip can
            /// never match. They are set only when the feature is on, the humanoid is a Player, and
            /// CanPersistLoadedWeapon accepts the currently loaded weapon. The Finalizer clears
            /// them again, so only a ResetLoadedWeapon that runs inside this UnequipItem call can
            /// see them.
            /// </summary>
            private static void Prefix(Humanoid __instance, ItemDrop.ItemData item)
            {
                s_loadedWeaponPreservePlayer = null;
                s_loadedWeaponPreserveItem = null;

                if (!IsFeatureEnabled(EnableCrossbowLoadedPersistence))
                {
                    return;
                }

                var player = __instance as Player;
                if (player == null || item == null)
                {
                    return;
                }

                var loadedWeapon = GetLoadedWeapon(player);
                if (!CanPersistLoadedWeapon(player, loadedWeapon))
                {
                    return;
                }

                s_loadedWeaponPreservePlayer = player;
                s_loadedWeaponPreserveItem = loadedWeapon;
            }

            /// <summary>
            /// Runs even if UnequipItem throws, so the pair never reaches a later ResetLoadedWeapon
            /// call that happens outside an unequip.
            /// </summary>
            private static void Finalizer()
            {
                s_loadedWeaponPreservePlayer = null;
                s_loadedWeaponPreserveItem = null;
            }
        }

        [HarmonyPatch(typeof(Player), "ResetLoadedWeapon")]
        private static class Player_ResetLoadedWeapon_PersistentCrossbowLoad_Patch
        {
            private static bool Prefix(Player __instance)
            {
                if (!IsFeatureEnabled(EnableCrossbowLoadedPersistence))
                {
                    return true;
                }

                // The vanilla reset is skipped only for the exact player recorded by the unequip
                // Prefix, and only if the recorded weapon still passes the persistence check. In
                // every other case the original runs unchanged.
                if (s_loadedWeaponPreservePlayer != __instance || s_loadedWeaponPreserveItem == null || !CanPersistLoadedWeapon(__instance, s_loadedWeaponPreserveItem))
                {
                    return true;
                }

                // Any reload in progress is cancelled instead. Returning false skips the original,
                // so the player's loaded weapon stays set.
                CancelReloadAction(__instance);
                return false;
            }
        }

        [HarmonyPatch(typeof(Attack), "Start", typeof(Humanoid), typeof(Rigidbody), typeof(ZSyncAnimation), typeof(CharacterAnimEvent), typeof(VisEquipment), typeof(ItemDrop.ItemData), typeof(Attack), typeof(float), typeof(float))]
        private static class Attack_Start_PersistentCrossbowLoad_Patch
        {
            /// <summary>
            /// This applies only to the local player using a weapon that needs a reload. A weapon
            /// with the persistent loaded flag is registered again as the loaded weapon when the
            /// player's current one differs, and the attack goes ahead. Without the flag, setting
            /// __result to false and skipping the original makes Attack.Start report that no attack
            /// started.
            /// </summary>
            private static bool Prefix(Humanoid character, ItemDrop.ItemData weapon, ref bool __result)
            {
                if (!IsFeatureEnabled(EnableCrossbowLoadedPersistence))
                {
                    return true;
                }

                var player = character as Player;
                if (player == null || player != Player.m_localPlayer || !RequiresReload(weapon))
                {
                    return true;
                }

                if (HasPersistentLoadedFlag(weapon))
                {
                    if (GetLoadedWeapon(player) != weapon)
                    {
                        SetLoadedWeapon(player, weapon);
                    }

                    return true;
                }

                __result = false;
                return false;
            }
        }

        [HarmonyPatch(typeof(Ragdoll), "Setup")]
        private static class Ragdoll_Setup_FasterLoot_Patch
        {
            /// <summary>
            /// Speeds up corpse removal for non-player victims only.
            /// </summary>
            private static void Postfix(Ragdoll __instance, CharacterDrop characterDrop)
            {
                if (!IsFeatureEnabled(EnableFasterMonsterLoot) || characterDrop == null)
                {
                    return;
                }

                var victim = characterDrop.GetComponent<Character>();
                // The victim is read from the object that holds the CharacterDrop. Players and
                // ragdolls with no positive lifetime keep vanilla timing.
                if (victim == null || victim.IsPlayer() || __instance.m_ttl <= 0f)
                {
                    return;
                }

                // The existing DestroyNow schedule is cancelled first so that it cannot also fire.
                // The new schedule starts at half the lifetime, with a floor of 0.01 s, and then
                // repeats every second: m_ttl 10 gives a first call at 5 s.
                __instance.CancelInvoke("DestroyNow");
                __instance.InvokeRepeating("DestroyNow", Mathf.Max(0.01f, __instance.m_ttl * 0.5f), 1f);
            }
        }

        [HarmonyPatch(typeof(Fireplace), "Interact")]
        public static class Fireplace_Interact_AltFuel_Patch
        {
            /// <summary>
            /// When TryWoodFuel accepts the fireplace's fuel item and the user carries no wood,
            /// m_fuelItem is swapped for the duration of Interact to the ItemDrop of a round log,
            /// or else elder bark. The original fuel item is saved in __state.
            /// </summary>
            private static void Prefix(Fireplace __instance, Humanoid user, bool hold, bool alt, ref ItemDrop __state)
            {
                __state = null;

                try
                {
                    if (!IsFeatureEnabled(EnableAlternateFireFuel) || !TryWoodFuel(__instance.m_fuelItem, out var wood))
                        return;

                    if (user == null)
                        return;

                    var inv = user.GetInventory();
                    if (inv == null)
                        return;

                    // A user who carries ordinary wood keeps vanilla behaviour.
                    if (inv.GetItem("$item_wood") != null)
                        return;

                    // The ?? makes a round log win over elder bark when the user carries both.
                    var source = inv.GetItem("$item_roundlog") ?? inv.GetItem("$item_elderbark");
                    if (source == null || source.m_dropPrefab == null)
                        return;

                    var sourceItemDrop = source.m_dropPrefab.GetComponent<ItemDrop>();
                    if (sourceItemDrop == null)
                        return;

                    // __state is set only once the swap is certain, so the Finalizer restores the
                    // field only when it was actually changed.
                    __state = __instance.m_fuelItem;
                    __instance.m_fuelItem = sourceItemDrop;
                }
                catch (Exception ex)
                {
                    // The exception is logged and swallowed, so the original Interact still runs
                    // with whatever fuel item is set.
                    Log?.LogError($"[FenvoBex] Error in Fireplace.Interact alt-fuel Prefix: {ex}");
                }
            }

            /// <summary>
            /// Restores the saved fuel item even if Interact throws. Without this, the fireplace
            /// would keep asking for the alternate item in every later interaction.
            /// </summary>
            private static void Finalizer(Fireplace __instance, ItemDrop __state)
            {
                try
                {
                    if (__state != null)
                    {
                        __instance.m_fuelItem = __state;
                    }
                }
                catch (Exception ex)
                {
                    Log?.LogError($"[FenvoBex] Error restoring fireplace fuel item: {ex}");
                }
            }
        }

        [HarmonyPatch(typeof(Player), "ActivateGuardianPower")]
        public static class Player_ActivateGuardianPower_ModerDuration_Patch
        {
            /// <summary>
            /// The three-underscore parameter injects Player's private m_guardianSE. Only the
            /// effect named GP_Moder is changed: its m_ttl is set to 600 seconds before the
            /// original activates it. Setting the same value on each activation has no cumulative
            /// effect.
            /// </summary>
            private static void Prefix(StatusEffect ___m_guardianSE)
            {
                try
                {
                    if (___m_guardianSE == null)
                    {
                        return;
                    }

                    if (___m_guardianSE.name != "GP_Moder")
                    {
                        return;
                    }

                    float oldTtl = ___m_guardianSE.m_ttl;
                    ___m_guardianSE.m_ttl = 600f;
                    Log?.LogInfo($"[FenvoBex] Moder buff duration changed from {oldTtl} to {___m_guardianSE.m_ttl} seconds.");
                }
                catch (Exception ex)
                {
                    Log?.LogError($"[FenvoBex] Error while extending Moder power duration: {ex}");
                }
            }
        }

        [HarmonyPatch(typeof(EnvMan), "GetWindDir")]
        public static class EnvMan_GetWindDir_ModerSideWind_Patch
        {
            /// <summary>
            /// The hash is computed once and used as the key for SEMan.HaveStatusEffect on every
            /// wind query.
            /// </summary>
            private static readonly int s_moderStatusEffectHash = "GP_Moder".GetStableHashCode();

            /// <summary>
            /// While the local player has the Moder effect and is on a ship, the wind direction is
            /// replaced with a horizontal unit vector at right angles to the ship's heading. If any
            /// check fails, the vanilla result is kept.
            /// </summary>
            private static void Postfix(ref Vector3 __result)
            {
                try
                {
                    if (Player.m_localPlayer == null)
                    {
                        return;
                    }

                    var seMan = Player.m_localPlayer.GetSEMan();
                    if (seMan == null || !seMan.HaveStatusEffect(s_moderStatusEffectHash))
                    {
                        return;
                    }

                    var ship = Ship.GetLocalShip();
                    if (ship == null)
                    {
                        return;
                    }

                    Vector3 shipForward = ship.transform.forward;
                    // Zeroing y keeps the ship's pitch from tilting the wind. A heading that is
                    // nearly vertical leaves almost no horizontal part, and normalizing that would
                    // be meaningless, so the vanilla result is kept.
                    shipForward.y = 0f;
                    if (shipForward.sqrMagnitude < 0.0001f)
                    {
                        return;
                    }
                    shipForward.Normalize();

                    // With a flat forward of (0,0,1), Cross(up, forward) gives (1,0,0), so a ship
                    // facing +Z gets wind toward +X.
                    Vector3 sideWind = Vector3.Cross(Vector3.up, shipForward);
                    if (sideWind.sqrMagnitude < 0.0001f)
                    {
                        return;
                    }
                    sideWind.Normalize();
                    __result = sideWind;
                }
                catch (Exception ex)
                {
                    Log?.LogError($"[FenvoBex] Error in Moder side-wind GetWindDir patch: {ex}");
                }
            }
        }

        /// <summary>
        /// Shared by the two WindRun patches. A return value of 0 from Suspend means nothing was
        /// changed, and each Postfix and Finalizer treats 0 as "leave alone".
        /// </summary>
        internal static class AsksvinCloakTailwind
        {
            private static readonly int s_windRunHash = "WindRun".GetStableHashCode();

            /// <summary>
            /// Zeroes the modifier only for the WindRun effect, only when the modifier is nonzero,
            /// and only when EnvMan exists. It returns the saved value. Because a nonzero result
            /// requires EnvMan.instance to exist, FullTailwindFactor can read it later.
            /// </summary>
            internal static float Suspend(SE_Stats effect, ref float windModifier)
            {
                float saved = windModifier;
                if (saved == 0f || effect.NameHash() != s_windRunHash || EnvMan.instance == null)
                {
                    return 0f;
                }

                windModifier = 0f;
                return saved;
            }

            internal static float FullTailwindFactor(float windModifier)
            {
                // The factor is 1 + intensity × modifier. Intensity 0.5 with modifier 0.3 gives
                // 1.15. A zero modifier returns 1 without touching EnvMan.
                return windModifier == 0f ? 1f : 1f + EnvMan.instance.GetWindIntensity() * windModifier;
            }
        }

        /// <summary>
        /// Suspends vanilla WindRun's tailwind boost and applies the full tailwind
        /// factor for the current wind intensity instead.
        /// </summary>
        [HarmonyPatch(typeof(SE_Stats), "ModifySpeed")]
        public static class SE_Stats_ModifySpeed_AsksvinTailwind_Patch
        {
            private static void Prefix(SE_Stats __instance, out float __state)
            {
                // The field is passed by ref, so Suspend zeroes it on the instance itself, and the
                // original ModifySpeed runs without any wind contribution.
                __state = AsksvinCloakTailwind.Suspend(__instance, ref __instance.m_windMovementModifier);
            }

            /// <summary>
            /// Postfix does not run when the original throws, but the Finalizer still restores the
            /// field.
            /// </summary>
            private static void Postfix(ref float speed, float __state)
            {
                if (__state == 0f)
                {
                    return;
                }

                // Speed 6 with factor 1.15 becomes 6.9. A negative modifier can push the factor
                // below zero (modifier −3 at intensity 0.5 gives −0.5), so the result is clamped
                // at 0.
                speed *= AsksvinCloakTailwind.FullTailwindFactor(__state);
                if (speed < 0f)
                {
                    speed = 0f;
                }
            }

            /// <summary>
            /// Puts the saved modifier back after the call, including after exceptions, so the
            /// shared effect keeps its configured value.
            /// </summary>
            private static void Finalizer(SE_Stats __instance, float __state)
            {
                if (__state != 0f)
                {
                    __instance.m_windMovementModifier = __state;
                }
            }
        }

        /// <summary>
        /// Same suppression for the run-stamina half of WindRun.
        /// </summary>
        [HarmonyPatch(typeof(SE_Stats), "ModifyRunStaminaDrain")]
        public static class SE_Stats_ModifyRunStaminaDrain_AsksvinTailwind_Patch
        {
            private static void Prefix(SE_Stats __instance, out float __state)
            {
                // Same suspend step as the speed patch, applied to the run-stamina modifier field.
                __state = AsksvinCloakTailwind.Suspend(__instance, ref __instance.m_windRunStaminaModifier);
            }

            /// <summary>
            /// The drain is scaled by the same full tailwind factor, with no clamp.
            /// </summary>
            private static void Postfix(ref float drain, float __state)
            {
                if (__state != 0f)
                {
                    drain *= AsksvinCloakTailwind.FullTailwindFactor(__state);
                }
            }

            /// <summary>
            /// Restores the stamina modifier that Suspend zeroed, whether the original returned or
            /// threw.
            /// </summary>
            private static void Finalizer(SE_Stats __instance, float __state)
            {
                if (__state != 0f)
                {
                    __instance.m_windRunStaminaModifier = __state;
                }
            }
        }

        // ==============================
        // Ordinary idols from critters
        // ==============================

        private sealed class ForgeChannelSpawn
        {
            /// <summary>
            /// Spawned is readonly, so every holder works on the same list instead of replacing it.
            /// </summary>
            public float Factor;

            public readonly List<MonoBehaviour> Spawned = new List<MonoBehaviour>();
        }

        [HarmonyPatch(typeof(Container), "AddDefaultItems")]
        private static class Container_AddDefaultItems_IdolDrops_Patch
        {
            /// <summary>
            /// The roll is started from the default-items table, tied to the object of the
            /// container's net view when it has one, or else to the container's own object.
            /// </summary>
            private static void Prefix(Container __instance, out IdolDropRoll __state)
            {
                var nview = s_containerNviewRef(__instance);
                __state = BeginIdolDropRoll(
                    __instance.m_defaultItems,
                    nview != null ? nview.gameObject : __instance.gameObject
                );
            }

            /// <summary>
            /// Ending the roll in a Finalizer means it is closed even when AddDefaultItems throws.
            /// </summary>
            private static void Finalizer(IdolDropRoll __state)
            {
                EndIdolDropRoll(__state);
            }
        }

        [HarmonyPatch(typeof(DropOnDestroyed), "OnDestroyed")]
        private static class DropOnDestroyed_OnDestroyed_IdolDrops_Patch
        {
            /// <summary>
            /// Same bracket around the drops of a destroyed object, using its drop-when-destroyed
            /// table and its own object.
            /// </summary>
            private static void Prefix(DropOnDestroyed __instance, out IdolDropRoll __state)
            {
                __state = BeginIdolDropRoll(__instance.m_dropWhenDestroyed, __instance.gameObject);
            }

            private static void Finalizer(IdolDropRoll __state)
            {
                EndIdolDropRoll(__state);
            }
        }

        [HarmonyPatch(typeof(DropTable), "GetDropListItems")]
        private static class DropTable_GetDropListItems_IdolDrops_Patch
        {
            /// <summary>
            /// Only the table stored in s_idolDropTable is affected. Each item whose prefab name
            /// IsIdol gets its stack replaced by ScaleStack, which is also given the item's maximum
            /// stack size.
            /// </summary>
            private static void Postfix(DropTable __instance, List<ItemDrop.ItemData> __result)
            {
                if (__result == null || __instance != s_idolDropTable)
                {
                    return;
                }

                foreach (ItemDrop.ItemData item in __result)
                {
                    if (item?.m_dropPrefab != null
                        && ForgeRefinement.IdolDrops.IsIdol(item.m_dropPrefab.name))
                    {
                        item.m_stack = ForgeRefinement.IdolDrops.ScaleStack(
                            item.m_stack,
                            item.m_shared.m_maxStackSize
                        );
                    }
                }
            }
        }

        /// <summary>
        /// new Type[0] selects the parameterless GetDropList overload.
        /// </summary>
        [HarmonyPatch(typeof(DropTable), "GetDropList", new Type[0])]
        private static class DropTable_GetDropList_IdolDrops_Patch
        {
            /// <summary>
            /// High priority runs this Postfix before lower-priority postfixes, so they see the
            /// expanded list.
            /// </summary>
            [HarmonyPriority(Priority.High)]
            private static void Postfix(DropTable __instance, List<GameObject> __result)
            {
                if (__result == null || __instance != s_idolDropTable)
                {
                    return;
                }

                // The loop walks backwards, so inserts after index i never shift entries that are
                // still to be visited. With Multiplier 3, [A, Idol] becomes [A, Idol, Idol, Idol].
                // A Multiplier of 1 or less inserts nothing.
                for (int i = __result.Count - 1; i >= 0; i--)
                {
                    GameObject drop = __result[i];
                    if (drop == null || !ForgeRefinement.IdolDrops.IsIdol(drop.name))
                    {
                        continue;
                    }

                    // Force two extra copies after the index being visited, so they
                    // are not processed as additional matches.
                    for (int copy = 1; copy < ForgeRefinement.IdolDrops.Multiplier; copy++)
                    {
                        __result.Insert(i + 1, drop);
                    }
                }
            }
        }

        // ==============================
        // The Forge of Potential
        // ==============================

        private sealed class ForgeRecipeInfo
        {
            /// <summary>
            /// Links a recipe to the refinement entry and target rank that it stands for. The
            /// UpdateRecipe Postfix reads these to build the rank label and the preview.
            /// </summary>
            public Recipe Source;
            public ForgeRefinement.RefinementItem Entry;
            public ForgeRefinement.RefinementRank Rank;
        }

        [HarmonyPatch(typeof(ItemDrop.ItemData), "GetDamage", typeof(int), typeof(float))]
        [HarmonyBefore("randyknapp.mods.epicloot")]
        private static class ItemData_GetDamage_ForgeRefinement_Patch
        {
            /// <summary>
            /// HarmonyBefore orders this Postfix ahead of the named Harmony ID's patches, so those
            /// patches see refined damage. The bonus applies only when TryGetActiveForgeRefinement
            /// finds an entry and rank for this quality.
            /// </summary>
            private static void Postfix(ItemDrop.ItemData __instance, int quality, ref HitData.DamageTypes __result)
            {
                if (!TryGetActiveForgeRefinement(__instance, quality, out var entry, out var rank))
                {
                    return;
                }

                if (entry.Effect == ForgeRefinement.StaffEffect.SpellLevel)
                {
                    // Damage-per-level is a pure additive layer.
                    __result.Add(__instance.m_shared.m_damagesPerLevel, entry.SpellLevelBonus(rank));
                }

                if (!entry.IsWeapon)
                {
                    return;
                }

                // ValueBonus is split across damage types by Shares. An addend of 10 with Slash
                // 0.6 and Pierce 0.4 adds 6 slash and 4 pierce.
                float addend = entry.ValueBonus(rank);
                var shares = entry.Shares;
                __result.m_blunt += addend * shares.Blunt;
                __result.m_slash += addend * shares.Slash;
                __result.m_pierce += addend * shares.Pierce;
                __result.m_frost += addend * shares.Frost;
                __result.m_lightning += addend * shares.Lightning;
                __result.m_pickaxe += addend * shares.Pickaxe;
            }
        }

        [HarmonyPatch(typeof(ItemDrop.ItemData), "GetBaseBlockPower", typeof(int))]
        [HarmonyBefore("randyknapp.mods.epicloot")]
        private static class ItemData_GetBaseBlockPower_ForgeRefinement_Patch
        {
            /// <summary>
            /// Shields get ValueBonus and weapons get BlockBonus, added to the base block power.
            /// Other kinds are left unchanged.
            /// </summary>
            private static void Postfix(ItemDrop.ItemData __instance, int quality, ref float __result)
            {
                if (!TryGetActiveForgeRefinement(__instance, quality, out var entry, out var rank))
                {
                    return;
                }

                if (entry.Kind == ForgeRefinement.RefinementKind.Shield)
                {
                    __result += entry.ValueBonus(rank);
                }
                else if (entry.IsWeapon)
                {
                    __result += entry.BlockBonus(rank);
                }
            }
        }

        [HarmonyPatch(typeof(ItemDrop.ItemData), "GetArmor", typeof(int), typeof(float))]
        [HarmonyBefore("randyknapp.mods.epicloot")]
        private static class ItemData_GetArmor_ForgeRefinement_Patch
        {
            /// <summary>
            /// Only armor and capes get ValueBonus added to their armor value.
            /// </summary>
            private static void Postfix(ItemDrop.ItemData __instance, int quality, ref float __result)
            {
                if (TryGetActiveForgeRefinement(__instance, quality, out var entry, out var rank)
                    && (entry.Kind == ForgeRefinement.RefinementKind.Armor
                     || entry.Kind == ForgeRefinement.RefinementKind.Cape))
                {
                    __result += entry.ValueBonus(rank);
                }
            }
        }

        [HarmonyPatch(typeof(ItemDrop.ItemData), "GetDrawStaminaDrain")]
        [HarmonyAfter("randyknapp.mods.epicloot")]
        private static class ItemData_GetDrawStaminaDrain_ForgeRefinement_Patch
        {
            /// <summary>
            /// HarmonyAfter runs this after the named patches. Multiplying by refined/base keeps
            /// their changes in proportion: base 10, refined 8 and a current result of 12 give 9.6.
            /// A zero base skips the division, and a result of zero or less is left alone.
            /// </summary>
            private static void Postfix(ItemDrop.ItemData __instance, ref float __result)
            {
                if (__result <= 0f || !TryGetActiveForgeRefinement(__instance, __instance.m_quality, out var entry, out var rank)
                    || entry.Kind != ForgeRefinement.RefinementKind.Bow)
                    return;

                float baseDrain = __instance.m_shared.m_attack.m_drawStaminaDrain;
                if (baseDrain > 0f)
                    __result *= entry.RefinedStamina(rank, baseDrain, false) / baseDrain;
            }
        }

        [HarmonyPatch(typeof(Humanoid), "StartAttack", typeof(Character), typeof(bool))]
        private static class Humanoid_StartAttack_ForgeRefinement_Patch
        {
            /// <summary>
            /// The previous context flag is saved in __state before this call's flag and attack
            /// kind are set. The Finalizer restores it, so a nested StartAttack does not end the
            /// outer context early.
            /// </summary>
            private static void Prefix(bool secondaryAttack, out bool __state)
            {
                __state = s_forgeAttackContextActive;
                s_forgeAttackContextActive = true;
                s_forgeAttackIsSecondary = secondaryAttack;
            }

            private static void Finalizer(bool __state)
            {
                s_forgeAttackContextActive = __state;
            }
        }

        [HarmonyPatch(typeof(Attack), "Start", typeof(Humanoid), typeof(Rigidbody), typeof(ZSyncAnimation), typeof(CharacterAnimEvent), typeof(VisEquipment), typeof(ItemDrop.ItemData), typeof(Attack), typeof(float), typeof(float))]
        private static class Attack_Start_ForgeRefinement_Patch
        {
            /// <summary>
            /// Only attacks with positive stamina are scaled.
            /// </summary>
            private static void Prefix(Attack __instance, ItemDrop.ItemData weapon)
            {
                if (weapon?.m_shared == null || __instance.m_attackStamina <= 0f)
                    return;

                // The shared attack definitions are never modified; only the
                // running copy of the attack is scaled.
                if (__instance == weapon.m_shared.m_attack
                    || __instance == weapon.m_shared.m_secondaryAttack)
                    return;

                // Outside a StartAttack context, the attack is treated as primary.
                bool secondary = s_forgeAttackContextActive && s_forgeAttackIsSecondary;
                __instance.m_attackStamina = GetRefinedAttackStamina(weapon, __instance.m_attackStamina, secondary);
            }
        }

        [HarmonyPatch(typeof(ItemDrop.ItemData), "GetTooltip", typeof(ItemDrop.ItemData), typeof(int), typeof(bool), typeof(float), typeof(int), typeof(bool))]
        private static class ItemData_GetTooltip_ForgeRefinement_Patch
        {
            /// <summary>
            /// Only the main tooltip is changed; crafting previews and appended sections keep the
            /// vanilla text.
            /// </summary>
            private static void Postfix(ItemDrop.ItemData item, int qualityLevel, bool crafting, bool appending, ref string __result)
            {
                if (!appending && !crafting)
                {
                    __result = AddForgeRefinementTooltip(item, qualityLevel, __result);
                }
            }
        }

        [HarmonyPatch(typeof(InventoryGrid), "UpdateGui")]
        private static class InventoryGrid_UpdateGui_ForgeRefinement_Patch
        {
            /// <summary>
            /// Finds the one place where UpdateGui loads the address of m_quality and calls
            /// int.ToString on it, and replaces that pair with a call to GetInventoryQualityLabel.
            /// The ItemData reference that ldflda would have consumed is taken by the call instead,
            /// so a string sits on the stack just as before.
            /// </summary>
            private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
            {
                FieldInfo quality = typeof(ItemDrop.ItemData).GetField("m_quality");
                MethodInfo toText = typeof(int).GetMethod("ToString", Type.EmptyTypes);
                MethodInfo label = ((Func<ItemDrop.ItemData, string>)GetInventoryQualityLabel).Method;
                List<CodeInstruction> result = new List<CodeInstruction>(instructions);
                int replaced = 0;
                for (int i = 0; i + 1 < result.Count; i++)
                {
                    if (result[i].opcode != OpCodes.Ldflda
                        || !Equals(result[i].operand, quality)
                        || !result[i + 1].Calls(toText))
                        continue;

                    CodeInstruction labelCall = new CodeInstruction(OpCodes.Call, label);
                    // The old instruction's labels and exception blocks move to the call, so jumps
                    // that targeted it still land correctly.
                    labelCall.labels.AddRange(result[i].labels);
                    labelCall.blocks.AddRange(result[i].blocks);
                    result[i] = labelCall;
                    result.RemoveAt(i + 1);
                    replaced++;
                }
                // Any count other than one throws, so Harmony fails this patch instead of
                // rewriting the wrong code.
                if (replaced != 1)
                    throw new InvalidOperationException("Expected one inventory quality label; found " + replaced);
                return result;
            }
        }

        [HarmonyPatch(typeof(InventoryGui), "UpdateRecipeList")]
        private static class InventoryGui_UpdateRecipeList_ForgeRefinement_Patch
        {
            /// <summary>
            /// At a forge station with refinement active, outside the craft tab, the recipe list is
            /// built by BuildForgeRefinementList and the vanilla list is skipped.
            /// </summary>
            private static bool Prefix(InventoryGui __instance, List<Recipe> recipes)
            {
                Player player = Player.m_localPlayer;
                if (!IsForgeRefinementActive() || player == null || recipes == null
                    || __instance.InCraftTab() || !IsForgeStation(player))
                {
                    return true;
                }
                BuildForgeRefinementList(__instance, player, recipes);
                return false;
            }
        }

        [HarmonyPatch(typeof(InventoryGui), "UpdateRecipe")]
        private static class InventoryGui_UpdateRecipe_ForgeRefinement_Patch
        {
            /// <summary>
            /// Runs after vanilla fills the recipe panel, and relabels it only when the selection
            /// is a forge recipe.
            /// </summary>
            private static void Postfix(InventoryGui __instance, Player player)
            {
                if (!IsForgeStation(player) || !TryGetSelectedForgeRecipe(__instance, out var info, out var item))
                {
                    return;
                }

                if (__instance.m_itemCraftType != null)
                {
                    __instance.m_itemCraftType.text = "Refine to " + info.Entry.RankLabel(info.Rank);
                }

                if (__instance.m_recipeDecription != null)
                {
                    __instance.m_recipeDecription.text = GetForgePreviewText(info, item);
                }

                TMP_Text buttonText = __instance.m_craftButton != null
                    ? __instance.m_craftButton.GetComponentInChildren<TMP_Text>()
                    : null;
                if (buttonText != null)
                {
                    buttonText.text = "Refine";
                }
            }
        }

        [HarmonyPatch(typeof(InventoryGui), "OnCraftPressed")]
        private static class InventoryGui_OnCraftPressed_ForgeRefinement_Patch
        {
            /// <summary>
            /// The depth rises only while a forge recipe is selected. The Finalizer lowers it with
            /// a floor of zero, even when OnCraftPressed throws.
            /// </summary>
            private static void Prefix(InventoryGui __instance, out bool __state)
            {
                __state = TryGetSelectedForgeRecipe(__instance, out _, out _);
                if (__state)
                {
                    s_forgeCraftPressDepth++;
                }
            }

            private static void Finalizer(bool __state)
            {
                if (__state)
                {
                    s_forgeCraftPressDepth = Math.Max(0, s_forgeCraftPressDepth - 1);
                }
            }
        }

        [HarmonyPatch(typeof(Inventory), "GetEmptySlots")]
        private static class Inventory_GetEmptySlots_ForgeRefinement_Patch
        {
            /// <summary>
            /// While a forge craft press is running, every free-slot query reports a very large
            /// count, so inventory-space checks made during the press pass.
            /// </summary>
            private static void Postfix(ref int __result)
            {
                if (s_forgeCraftPressDepth > 0)
                {
                    __result = 1073741823;
                }
            }
        }

        [HarmonyPatch(typeof(InventoryGui), "DoCrafting")]
        private static class InventoryGui_DoCrafting_ForgeRefinement_Patch
        {
            /// <summary>
            /// Low priority runs this after other prefixes. __runOriginal is false if one of them
            /// already skipped the original, in which case this Prefix does nothing. The carry is
            /// reset first, so a stale one can never reach AddItem.
            /// </summary>
            [HarmonyPriority(Priority.Low)]
            private static bool Prefix(InventoryGui __instance, Player player, bool __runOriginal)
            {
                s_forgeRefinementCarry = default(ForgeRefinementCarry);
                if (!__runOriginal || player == null)
                {
                    return __runOriginal;
                }

                Recipe recipe = s_inventoryCraftRecipeRef(__instance);
                ItemDrop.ItemData upgradeItem = s_inventoryCraftUpgradeItemRef(__instance);

                // A forge recipe is completed by CompleteForgeRefinement and vanilla crafting is
                // skipped.
                if (IsForgeRefinementRecipe(recipe))
                {
                    CompleteForgeRefinement(__instance, player, recipe, upgradeItem);
                    return false;
                }

                // At an active forge, any other upgrade is blocked with a message.
                if (upgradeItem != null && IsForgeRefinementActive() && IsForgeStation(player))
                {
                    player.Message(MessageHud.MessageType.Center, "The Forge of Potential only refines supported items");
                    return false;
                }

                // Carry the refinement value over to the item a vanilla upgrade produces.
                if (upgradeItem != null
                    && upgradeItem.m_customData != null
                    && upgradeItem.m_customData.TryGetValue(ForgeRefinementDataKey, out string value))
                {
                    s_forgeRefinementCarry = new ForgeRefinementCarry
                    {
                        Active = true,
                        Source = upgradeItem,
                        SharedName = upgradeItem.m_shared.m_name,
                        Value = value
                    };
                }

                return true;
            }

            // Also clear after exceptions and early returns.
            private static void Finalizer()
            {
                // Clearing the carry here limits it to AddItem calls made during this DoCrafting.
                s_forgeRefinementCarry = default(ForgeRefinementCarry);
            }
        }

        // Copies the carried refinement value to the item added by name while crafting.
        [HarmonyPatch(typeof(Inventory), "AddItem", typeof(string), typeof(int), typeof(int), typeof(int), typeof(long), typeof(string), typeof(Vector2i), typeof(bool), typeof(bool), typeof(bool))]
        private static class Inventory_AddItemByName_ForgeRefinement_Patch
        {
            /// <summary>
            /// The carried value is copied only to a newly added item with the same shared name
            /// that is not the upgraded source. An existing refinement key is never overwritten.
            /// Clearing the carry means only the first matching item receives it.
            /// </summary>
            private static void Postfix(ItemDrop.ItemData __result)
            {
                ForgeRefinementCarry carry = s_forgeRefinementCarry;
                if (!carry.Active || __result == null || __result == carry.Source
                    || __result.m_shared == null || __result.m_shared.m_name != carry.SharedName)
                {
                    return;
                }
                if (__result.m_customData == null)
                    __result.m_customData = new Dictionary<string, string>();
                if (!__result.m_customData.ContainsKey(ForgeRefinementDataKey))
                    __result.m_customData[ForgeRefinementDataKey] = carry.Value;
                s_forgeRefinementCarry = default(ForgeRefinementCarry);
            }
        }

        [HarmonyPatch(typeof(Aoe), "Setup")]
        private static class Aoe_Setup_ForgeStaff_Patch
        {
            /// <summary>
            /// For a spell-level staff, the Aoe level becomes quality plus the bonus: quality 3
            /// with bonus 2 gives 5.
            /// </summary>
            private static void Postfix(Aoe __instance, ItemDrop.ItemData item)
            {
                if (TryGetStaffRefinement(item, ForgeRefinement.StaffEffect.SpellLevel, out var entry, out var rank))
                {
                    s_aoeLevelRef(__instance) = item.m_quality + entry.SpellLevelBonus(rank);
                }
            }
        }

        [HarmonyPatch(typeof(ItemDrop.ItemData), "GetStatusEffectTooltip")]
        private static class ItemData_GetStatusEffectTooltip_ForgeStaff_Patch
        {
            /// <summary>
            /// Raising the quality argument by ref before the original runs makes the status-effect
            /// tooltip describe the refined spell level.
            /// </summary>
            private static void Prefix(ItemDrop.ItemData __instance, ref int quality)
            {
                if (TryGetActiveForgeRefinement(__instance, quality, out var entry, out var rank)
                    && entry.Effect == ForgeRefinement.StaffEffect.SpellLevel)
                {
                    quality += entry.SpellLevelBonus(rank);
                }
            }
        }
    }
}
