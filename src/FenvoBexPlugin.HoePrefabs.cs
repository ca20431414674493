/*
 * Harmony patches that change hoe building, hover text and scene upkeep, plus a ZNetScene.Awake
 * postfix that builds or reverts the mod's prefab changes. The Awake postfix runs a series of
 * independent steps: torch and brazier fuel, oven door, torch crafting station, hoe-built torch,
 * custom hoes or vanilla hoe restore, and kiln conversions. Several steps save the first vanilla
 * value they see in static state (captured flags, base fuel dictionaries, removed kiln entries).
 * Later Awake runs then scale from or restore those saved values instead of compounding changes.
 * That saved state is what lets a feature toggle switch between tweaked and vanilla content on
 * later scene loads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace FenvoBex
{
    public partial class FenvoBexPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Takes over the build menu key while the hoe's build tool is open, so the press cycles
        /// the hoe's own menu tab instead of running the vanilla navigation for that frame.
        /// </summary>
        [HarmonyPatch(typeof(BuildUi), "NavigationUpdate")]
        private static class BuildUi_NavigationUpdate_HoemmerCycle_Patch
        {
            /// <summary>
            /// Harmony prefix: returning true lets BuildUi.NavigationUpdate run as usual, and
            /// returning false skips it. The triple-underscore parameters are the private build UI
            /// fields injected by name.
            /// </summary>
            private static bool Prefix(
                BuildUi __instance,
                List<IPieceList> ___m_pieceLists,
                int ___m_currentPieceList,
                PieceTable ___m_currentBuildTool)
            {
                // Any one of these failed checks hands control back to vanilla. The hoe tool must
                // be active and the UI shown, and it must belong to the local player's current
                // tool. No popup or console may be open, and gamepad input is left alone. Escape
                // or the back button also pass through. Only a fresh BuildMenu press on keyboard
                // is taken over.
                if (!IsHoemmerBuildTool() || !__instance.gameObject.activeInHierarchy || ___m_currentBuildTool != Player.m_localPlayer.GetBuildTool() || UnifiedPopup.IsVisible() || Console.IsVisible() || ZInput.IsGamepadActive() || ZInput.GetKeyDown(KeyCode.Escape) || ZInput.GetButtonDown("JoyButtonB") || !ZInput.GetButtonDown("BuildMenu"))
                {
                    return true;
                }

                // The tab component is optional on the BuildUi object. Without it there is nothing
                // to cycle, so vanilla handling is kept.
                HoemmerMenuTab hoemmerMenuTab = __instance.GetComponent<HoemmerMenuTab>();
                if (hoemmerMenuTab == null)
                {
                    return true;
                }

                // Clears the BuildMenu press before cycling, so the same press is not seen again
                // by later input checks in this frame.
                ZInput.ResetButtonStatus("BuildMenu");
                hoemmerMenuTab.Cycle(__instance, ___m_pieceLists, ___m_currentPieceList);
                // Skipping the original stops vanilla from also reacting to the BuildMenu key in
                // this frame.
                return false;
            }
        }

        [HarmonyPatch(typeof(Plant), "GetHoverText")]
        public static class FenvoBex_PlantHoverTimerPatch
        {
            /// <summary>
            /// Runs after Plant.GetHoverText and may only add to the text the game already built.
            /// </summary>
            [HarmonyPostfix]
            private static void AddGrowthTimer(Plant __instance, ref string __result)
            {
                // The growth timer toggle controls both this patch and the berry bush patch below.
                if (!IsFeatureEnabled(EnablePlantGrowthTimer, true))
                {
                    return;
                }

                try
                {
                    if (__instance == null)
                    {
                        return;
                    }

                    // An empty label means there is no time to show, and the hover text is left as
                    // the game produced it.
                    string growthLabel = GetPlantGrowthLabel(__instance);
                    if (string.IsNullOrEmpty(growthLabel))
                    {
                        return;
                    }

                    string suffix = $"<color=orange>({growthLabel})</color>";
                    // A non-empty result gets the orange suffix on a new line. For example,
                    // "Carrot" becomes "Carrot\n<color=orange>(label)</color>". An empty result
                    // becomes just the suffix.
                    __result = string.IsNullOrEmpty(__result) ? suffix : __result + "\n" + suffix;
                }
                catch (Exception e)
                {
                    // Errors are logged and swallowed. __result is only assigned as the last step,
                    // so a failure leaves the game's text unchanged.
                    Log?.LogError($"[FenvoBex] Error adding plant growth timer: {e}");
                }
            }
        }

        [HarmonyPatch(typeof(Pickable), "GetHoverText")]
        public static class FenvoBex_PickableBerryBushHoverPatch
        {
            /// <summary>
            /// Runs after Pickable.GetHoverText to give picked, regrowing pickables a hover line
            /// with their regrowth state.
            /// </summary>
            [HarmonyPostfix]
            private static void ShowBerryBushRegrowthState(Pickable __instance, ref string __result)
            {
                if (!IsFeatureEnabled(EnablePlantGrowthTimer, true))
                {
                    return;
                }

                // Only fills in text when the original returned nothing. Any text the game already
                // produced is kept untouched.
                if (!string.IsNullOrEmpty(__result))
                {
                    return;
                }

                try
                {
                    // Stops when the pickable is not a regrowing kind, or when the reflected
                    // picked field could not be resolved. Without that field the picked state
                    // cannot be read.
                    if (__instance == null || !IsRegrowingPickable(__instance) || s_pickablePickedField == null)
                    {
                        return;
                    }

                    // The reflected field is read as a bool. An unpicked pickable keeps its empty
                    // hover text.
                    bool picked = (bool)s_pickablePickedField.GetValue(__instance);
                    if (!picked)
                    {
                        return;
                    }

                    string hoverName = __instance.GetHoverName();
                    if (string.IsNullOrEmpty(hoverName))
                    {
                        return;
                    }

                    string label = GetPickableRegrowthLabel(__instance);
                    string text = $"{hoverName} <color=orange>({label})</color>";
                    // The whole string, including the hover name token, goes through localization,
                    // so "$token (label)" comes out translated.
                    __result = LocalizeHoverText(text);
                }
                catch (Exception e)
                {
                    Log?.LogError($"[FenvoBex] Error adding berry bush hover text: {e}");
                }
            }
        }

        [HarmonyPatch(typeof(ZNetScene), "RemoveObjects")]
        private static class ZNetScene_RemoveObjects_InvalidInstanceGuard_Patch
        {
            /// <summary>
            /// Scans at most once per scheduled time: the scan is skipped until unscaled time
            /// reaches s_nextTrackedSceneInstanceScanTime. Unscaled time keeps the schedule
            /// independent of the game's time scale.
            /// </summary>
            private static void Prefix(ZNetScene __instance)
            {
                if (Time.unscaledTime >= s_nextTrackedSceneInstanceScanTime)
                {
                    SanitizeTrackedSceneInstances(__instance);
                }
            }

            /// <summary>
            /// Harmony finalizer: returning null swallows the exception thrown by RemoveObjects,
            /// and returning __exception rethrows it.
            /// </summary>
            private static Exception Finalizer(ZNetScene __instance, Exception __exception)
            {
                if (__exception == null)
                {
                    return null;
                }

                // After a failure, a forced scan ignores the time schedule and reports how many
                // tracked entries it removed.
                int cleaned = SanitizeTrackedSceneInstances(__instance, force: true);
                // If the forced scan removed nothing, the original exception is passed on. It is
                // swallowed only when at least one entry was cleaned.
                if (cleaned <= 0)
                {
                    return __exception;
                }

                return null;
            }
        }

        // =========================================================
        //  HOES: brush and terrain piece variants + Flint and Bronze Hoe costs
        // =========================================================

        [HarmonyPatch(typeof(ZNetScene), "Awake")]
        public static partial class ZNetScene_Awake_Patch
        {
            /// <summary>
            /// Terrain pieces exist under an older name and a _v2 name. Lookups try the _v2 names
            /// first and fall back to the legacy ones.
            /// </summary>
            private const string LegacyPathPrefabName = "path";
            private const string LegacyLevelGroundPrefabName = "mud_road";
            private const string PathPrefabName = "path_v2";
            private const string LevelGroundPrefabName = "mud_road_v2";
            /// <summary>
            /// The "_clear" names are the brush-clearing variants created from the matching base
            /// piece.
            /// </summary>
            private const string LegacyPathClearPrefabName = "path_clear";
            private const string LegacyLevelGroundClearPrefabName = "mud_road_clear";
            private const string PathClearPrefabName = "path_v2_clear";
            private const string LevelGroundClearPrefabName = "mud_road_v2_clear";
            private const string HoeTorchPrefabName = "piece_groundtorch_wood_hoe";
            private const string HiddenPrefabContainerName = "_FenvoBex_HiddenPrefabs";

            /// <summary>
            /// A separate flag is needed because a null crafting station is a valid vanilla value.
            /// The flag records that s_vanillaStandingTorchStation holds the real original, even
            /// when it is null.
            /// </summary>
            private static bool s_capturedStandingTorchStation;
            private static CraftingStation s_vanillaStandingTorchStation;
            private static GameObject s_hiddenPrefabContainer;

            /// <summary>
            /// Each step has its own try block, so a failure is logged and the remaining steps
            /// still run. Fuel settings run first, and they skip prefabs already tracked in
            /// s_hoeTablePiecePrefabs.
            /// </summary>
            private static void Postfix(ZNetScene __instance)
            {
                try
                {
                    ConfigureTorchFuelSettings(__instance);
                }
                catch (Exception e)
                {
                    Log?.LogError($"[FenvoBex] Error while tweaking torch fuel settings: {e}");
                }

                try
                {
                    ConfigureStoneOvenDoorPrefab(__instance);
                }
                catch (Exception e)
                {
                    Log?.LogError($"[FenvoBex] Error while tweaking stone oven door behavior: {e}");
                }

                try
                {
                    ConfigureStandingTorchStation(__instance);
                }
                catch (Exception e)
                {
                    Log?.LogError($"[FenvoBex] Error while tweaking torch build requirements: {e}");
                }

                try
                {
                    EnsureHoeTorchPrefab(__instance);
                }
                catch (Exception e)
                {
                    Log?.LogError($"[FenvoBex] Error while registering hoe-built torches: {e}");
                }

                // With custom hoes off, the vanilla hoe and path radius are restored instead of
                // creating the Flint and Bronze hoes.
                if (!IsFeatureEnabled(EnableCustomHoes, true))
                {
                    try
                    {
                        RestoreVanillaHoeContent(__instance);
                    }
                    catch (Exception e)
                    {
                        Log?.LogError($"[FenvoBex] Error while restoring the vanilla hoe and path radius: {e}");
                    }
                }
                else
                {
                    try
                    {
                        // The _v2 piece names are tried first. The legacy names are used only when
                        // that match fails.
                        if (!TryMatchTerrainRadius(__instance, LevelGroundPrefabName, PathPrefabName))
                        {
                            TryMatchTerrainRadius(__instance, LegacyLevelGroundPrefabName, LegacyPathPrefabName);
                        }
                    }
                    catch (Exception e)
                    {
                        Log?.LogError($"[FenvoBex] Error while widening path radius: {e}");
                    }

                    try
                    {
                        // Both hoe prefabs are created before the preview effect is resolved and
                        // the hoes are registered with ObjectDB.
                        EnsureFlintHoePrefab(__instance);
                        EnsureBronzeHoePrefab(__instance);
                        ConfigureFlintHoePreviewEffect(__instance);
                        ObjectDB_Awake_Patch.EnsureCustomHoeRegistrations(ObjectDB.instance);
                    }
                    catch (Exception e)
                    {
                        Log?.LogError($"[FenvoBex] Error while creating custom hoe prefabs: {e}");
                    }
                }

                try
                {
                    ConfigureKilnFineWood(__instance);
                }
                catch (Exception e)
                {
                    Log?.LogError($"[FenvoBex] Error while tweaking charcoal_kiln conversions: {e}");
                }
            }

            private static void ConfigureStandingTorchStation(ZNetScene scene)
            {
                // The captured vanilla station is what allows switching back and forth across
                // Awake runs: tweaks on clear the station, tweaks off restore the saved one.
                bool enableTweaks = IsFeatureEnabled(EnableStandingTorchAndKilnTweaks, true);
                // With tweaks off and nothing captured yet, the prefab has never been changed.
                // There is nothing to restore, so it is left alone.
                if (!enableTweaks && !s_capturedStandingTorchStation)
                {
                    return;
                }

                GameObject standingTorchPrefab = scene.GetPrefab(StandingWoodTorchPrefabName);
                Piece standingTorchPiece = standingTorchPrefab != null ? standingTorchPrefab.GetComponent<Piece>() : null;
                if (standingTorchPiece == null)
                {
                    Log?.LogWarning("[FenvoBex] Could not find the 'piece_groundtorch_wood' build piece in ZNetScene.");
                    return;
                }

                // The station is saved only on the first run that reaches the prefab, before any
                // change. Later runs never overwrite it with the tweaked null.
                if (!s_capturedStandingTorchStation)
                {
                    s_vanillaStandingTorchStation = standingTorchPiece.m_craftingStation;
                    s_capturedStandingTorchStation = true;
                }

                CraftingStation desiredStation = enableTweaks ? null : s_vanillaStandingTorchStation;
                // When the station already matches, nothing is written or logged, so repeated
                // Awake runs stay quiet.
                if (standingTorchPiece.m_craftingStation == desiredStation)
                {
                    return;
                }

                standingTorchPiece.m_craftingStation = desiredStation;
                Log?.LogInfo(enableTweaks
                    ? "[FenvoBex] Standing Wood Torch no longer requires a crafting station."
                    : "[FenvoBex] Restored the Standing Wood Torch crafting station.");
            }

            private static void ConfigureKilnFineWood(ZNetScene scene)
            {
                bool enableTweaks = IsFeatureEnabled(EnableStandingTorchAndKilnTweaks, true);
                // With tweaks off and no saved removals, the kiln list is still vanilla and needs
                // no work.
                if (!enableTweaks && s_removedKilnFineWoodConversions.Count == 0)
                {
                    return;
                }

                GameObject kilnPrefab = scene.GetPrefab("charcoal_kiln");
                Smelter kiln = kilnPrefab != null ? kilnPrefab.GetComponent<Smelter>() : null;
                if (kiln == null || kiln.m_conversion == null)
                {
                    Log?.LogWarning("[FenvoBex] Could not find the charcoal_kiln conversion list.");
                    return;
                }

                List<Smelter.ItemConversion> conversions = kiln.m_conversion;
                int before = conversions.Count;
                // Restore puts each removed entry back at its recorded index, clamped to the
                // current length. Indices are recorded in ascending order, so the original order
                // comes back. For example, [a,b,F1,c,F2,d] with F1 at 2 and F2 at 4 becomes
                // [a,b,c,d], then [a,b,F1,c,d], then [a,b,F1,c,F2,d].
                if (!enableTweaks)
                {
                    foreach (KeyValuePair<int, Smelter.ItemConversion> removed in s_removedKilnFineWoodConversions)
                    {
                        // Entries already in the list are skipped, so a restore cannot duplicate a
                        // conversion.
                        if (!conversions.Contains(removed.Value))
                        {
                            int insertIndex = Mathf.Min(removed.Key, conversions.Count);
                            conversions.Insert(insertIndex, removed.Value);
                        }
                    }
                    // Clearing the saved list makes the next disabled run return early at the top.
                    s_removedKilnFineWoodConversions.Clear();
                    Log?.LogInfo($"[FenvoBex] Restored charcoal_kiln Fine Wood conversions: {before} -> {conversions.Count} entries.");
                    return;
                }

                // Each Fine Wood entry's original index is recorded before removal so restore can
                // reinsert it in place. On a list that was already stripped nothing matches, so
                // nothing is recorded twice.
                for (int i = 0; i < conversions.Count; i++)
                {
                    if (IsFineWoodConversion(conversions[i]))
                    {
                        s_removedKilnFineWoodConversions.Add(new KeyValuePair<int, Smelter.ItemConversion>(i, conversions[i]));
                    }
                }
                conversions.RemoveAll(IsFineWoodConversion);
                Log?.LogInfo($"[FenvoBex] charcoal_kiln conversion entries: {before} -> {conversions.Count} (removed {before - conversions.Count} FineWood entries).");
            }

            /// <summary>
            /// An entry counts as Fine Wood when its source prefab is named "FineWood" or its item
            /// uses the "$item_finewood" token, both compared case-insensitively. Null entries or
            /// entries without a source never match.
            /// </summary>
            private static bool IsFineWoodConversion(Smelter.ItemConversion conversion)
            {
                if (conversion == null || conversion.m_from == null)
                {
                    return false;
                }

                string fromName = conversion.m_from.m_itemData?.m_shared?.m_name ?? string.Empty;
                return conversion.m_from.gameObject.name.Equals("FineWood", StringComparison.OrdinalIgnoreCase) ||
                       fromName.Equals("$item_finewood", StringComparison.OrdinalIgnoreCase);
            }

            private static void ConfigureTorchFuelSettings(ZNetScene scene)
            {
                if (scene == null)
                {
                    return;
                }

                // The scene's prefab list is read by reflection. A missing field or an empty list
                // aborts the whole pass with a warning.
                List<GameObject> prefabs = s_prefabsField?.GetValue(scene) as List<GameObject>;
                if (prefabs == null || prefabs.Count == 0)
                {
                    Log?.LogWarning("[FenvoBex] Could not read ZNetScene prefab list while syncing torch and brazier fuel settings.");
                    return;
                }

                bool enableTweaks = IsFeatureEnabled(EnableStandingTorchAndKilnTweaks, true);
                int updated = 0;

                foreach (GameObject prefab in prefabs)
                {
                    // Hoe piece clones are skipped, so they never enter the base-value
                    // dictionaries or get rescaled here.
                    if (s_hoeTablePiecePrefabs.ContainsValue(prefab))
                    {
                        continue;
                    }

                    if (!TryGetTorchOrBrazierFireplace(prefab, out Fireplace fireplace))
                    {
                        continue;
                    }

                    string cleanName = CleanPrefabName(prefab.name);
                    // Base values are saved the first time each clean name is seen. Later runs
                    // scale from that base instead of the current value. For example, a base of 10
                    // sec/fuel becomes 20 on every enabled run rather than 40 and then 80, and a
                    // disabled run puts it back to 10.
                    if (!s_baseTorchSecPerFuel.TryGetValue(cleanName, out float baseSecPerFuel))
                    {
                        baseSecPerFuel = fireplace.m_secPerFuel;
                        s_baseTorchSecPerFuel[cleanName] = baseSecPerFuel;
                    }

                    if (!s_baseTorchMaxFuel.TryGetValue(cleanName, out float baseMaxFuel))
                    {
                        baseMaxFuel = fireplace.m_maxFuel;
                        s_baseTorchMaxFuel[cleanName] = baseMaxFuel;
                    }

                    float oldSecPerFuel = fireplace.m_secPerFuel;
                    float oldMaxFuel = fireplace.m_maxFuel;
                    fireplace.m_secPerFuel = enableTweaks ? baseSecPerFuel * 2.0f : baseSecPerFuel;
                    // Max fuel changes only for the standing wood torch with tweaks on, where it
                    // is set to TorchTargetMaxFuel. Every other prefab gets its saved base.
                    fireplace.m_maxFuel = enableTweaks && string.Equals(cleanName, StandingWoodTorchPrefabName, StringComparison.OrdinalIgnoreCase) ? TorchTargetMaxFuel : baseMaxFuel;

                    // Approximate float comparison, so only prefabs whose values actually changed
                    // are counted and logged.
                    if (!Mathf.Approximately(oldSecPerFuel, fireplace.m_secPerFuel) || !Mathf.Approximately(oldMaxFuel, fireplace.m_maxFuel))
                    {
                        updated++;
                        Log?.LogInfo($"[FenvoBex] Fuel updated for '{cleanName}': max fuel {oldMaxFuel:0.#} -> {fireplace.m_maxFuel:0.#}, sec/fuel {oldSecPerFuel:0.#} -> {fireplace.m_secPerFuel:0.#}.");
                    }
                }

                Log?.LogInfo($"[FenvoBex] Updated burn time for {updated} torch/brazier prefabs.");
            }

            /// <summary>
            /// A prefab qualifies only with both a Fireplace and a Piece. Its cleaned name must
            /// also contain "torch", "brazier" or "sconce", in any case. A null prefab leaves
            /// fireplace null and returns false before prefab is touched.
            /// </summary>
            private static bool TryGetTorchOrBrazierFireplace(GameObject prefab, out Fireplace fireplace)
            {
                fireplace = prefab?.GetComponent<Fireplace>();
                if (fireplace == null || prefab.GetComponent<Piece>() == null)
                {
                    return false;
                }

                string cleanName = CleanPrefabName(prefab.name);
                if (string.IsNullOrWhiteSpace(cleanName))
                {
                    return false;
                }

                return cleanName.IndexOf("torch", StringComparison.OrdinalIgnoreCase) >= 0 ||
                       cleanName.IndexOf("brazier", StringComparison.OrdinalIgnoreCase) >= 0 ||
                       cleanName.IndexOf("sconce", StringComparison.OrdinalIgnoreCase) >= 0;
            }

            internal static void EnsureFlintHoePrefab(ZNetScene scene)
            {
                GameObject vanillaHoePrefab = scene.GetPrefab(VanillaHoePrefabName);
                if (vanillaHoePrefab == null)
                {
                    Log?.LogWarning("[FenvoBex] Hoe prefab not found.");
                    return;
                }

                ItemDrop vanillaHoeItem = vanillaHoePrefab.GetComponent<ItemDrop>();
                if (vanillaHoeItem == null)
                {
                    Log?.LogWarning("[FenvoBex] ItemDrop missing on Hoe prefab.");
                    return;
                }

                // Runs on every call, before the clone exists, so it applies even on the first
                // run.
                RenameVanillaHoe(vanillaHoeItem);

                // The clone is built only once. Later Awake runs reuse the same object, then park
                // it, register it and reconfigure it.
                if (FlintHoePrefab == null)
                {
                    FlintHoePrefab = CreateCustomHoePrefab(vanillaHoePrefab, FlintHoePrefabName);
                }
                ParkCloneAsHiddenPrefab(FlintHoePrefab);
                RegisterPrefabWithScene(scene, FlintHoePrefab);

                ConfigureFlintHoePrefab(vanillaHoeItem, FlintHoePrefab, scene);
            }

            internal static void EnsureBronzeHoePrefab(ZNetScene scene)
            {
                GameObject vanillaHoePrefab = scene.GetPrefab(VanillaHoePrefabName);
                if (vanillaHoePrefab == null)
                {
                    Log?.LogWarning("[FenvoBex] Hoe prefab not found.");
                    return;
                }

                ItemDrop vanillaHoeItem = vanillaHoePrefab.GetComponent<ItemDrop>();
                if (vanillaHoeItem == null)
                {
                    Log?.LogWarning("[FenvoBex] ItemDrop missing on Hoe prefab.");
                    return;
                }

                RenameVanillaHoe(vanillaHoeItem);

                // Same steps as the Flint Hoe, using the Bronze Hoe's prefab field, name and
                // configuration.
                if (BronzeHoePrefab == null)
                {
                    BronzeHoePrefab = CreateCustomHoePrefab(vanillaHoePrefab, BronzeHoePrefabName);
                }
                ParkCloneAsHiddenPrefab(BronzeHoePrefab);
                RegisterPrefabWithScene(scene, BronzeHoePrefab);

                ConfigureBronzeHoePrefab(vanillaHoeItem, BronzeHoePrefab, scene);
            }

            private static GameObject CreateCustomHoePrefab(GameObject originalHoePrefab, string prefabName)
            {
                bool wasActive = originalHoePrefab.activeSelf;
                // Deactivating the source first makes Instantiate produce an inactive clone. The
                // clone's components then do not wake up as a live object while it is being set
                // up. The source's own active state is put back right after.
                originalHoePrefab.SetActive(false);

                GameObject customHoePrefab = UnityEngine.Object.Instantiate(originalHoePrefab);
                originalHoePrefab.SetActive(wasActive);
                // Setting the name explicitly replaces Unity's "(Clone)" suffix, so scene lookups
                // by prefab name find it.
                customHoePrefab.name = prefabName;
                customHoePrefab.SetActive(false);
                // The clone is kept inactive and survives scene loads, so it can serve as a prefab
                // for later Awake runs.
                UnityEngine.Object.DontDestroyOnLoad(customHoePrefab);

                return customHoePrefab;
            }

            private static void ConfigureFlintHoePreviewEffect(ZNetScene scene)
            {
                if (scene == null)
                {
                    return;
                }

                // Candidates are tried in this order, and the first prefab with a usable hit
                // effect wins.
                if (TrySetFlintHoePreviewEffect(scene, "Beech1") ||
                    TrySetFlintHoePreviewEffect(scene, "FirTree_oldLog") ||
                    TrySetFlintHoePreviewEffect(scene, "Beech_small1") ||
                    TrySetFlintHoePreviewEffect(scene, "Beech_small2"))
                {
                    return;
                }

                // When no candidate works, both fields are cleared so a stale effect from an
                // earlier run is not kept.
                FlintHoePreviewEffect = null;
                FlintHoePreviewEffectSource = null;
                Log?.LogWarning("[FenvoBex] Could not resolve a fixed Flint Hoe preview effect.");
            }

            private static bool TrySetFlintHoePreviewEffect(ZNetScene scene, string prefabName)
            {
                GameObject sourcePrefab = scene.GetPrefab(prefabName);
                if (sourcePrefab == null)
                {
                    return false;
                }

                // The hit effect is looked up on TreeBase, then TreeLog, then Destructible, then
                // WearNTear. The first list that HasEffects accepts is used.
                EffectList effect = null;
                TreeBase treeBase = sourcePrefab.GetComponent<TreeBase>();
                if (treeBase != null && HasEffects(treeBase.m_hitEffect))
                {
                    effect = treeBase.m_hitEffect;
                }

                if (!HasEffects(effect))
                {
                    TreeLog treeLog = sourcePrefab.GetComponent<TreeLog>();
                    if (treeLog != null && HasEffects(treeLog.m_hitEffect))
                    {
                        effect = treeLog.m_hitEffect;
                    }
                }

                if (!HasEffects(effect))
                {
                    Destructible destructible = sourcePrefab.GetComponent<Destructible>();
                    if (destructible != null && HasEffects(destructible.m_hitEffect))
                    {
                        effect = destructible.m_hitEffect;
                    }
                }

                if (!HasEffects(effect))
                {
                    WearNTear wearNTear = sourcePrefab.GetComponent<WearNTear>();
                    if (wearNTear != null && HasEffects(wearNTear.m_hitEffect))
                    {
                        effect = wearNTear.m_hitEffect;
                    }
                }

                // Returning false lets the caller move on to the next candidate prefab.
                if (!HasEffects(effect))
                {
                    return false;
                }

                FlintHoePreviewEffect = effect;
                FlintHoePreviewEffectSource = prefabName;
                Log?.LogInfo($"[FenvoBex] Flint Hoe preview effect source: {prefabName}");
                return true;
            }

            private static void ConfigureFlintHoePrefab(ItemDrop originalHoeItem, GameObject flintHoePrefab, ZNetScene scene)
            {
                ConfigureCustomHoePrefab(
                    originalHoeItem,
                    flintHoePrefab,
                    scene,
                    FlintHoeDisplayName,
                    "A flint-edged hoe for wider roadwork and brush clearing.",
                    "HoeFlint_PieceTable",
                    ref FlintHoeBaseStaminaCost,
                    ref FlintHoeExtraClearStaminaCost);

                Log?.LogInfo($"[FenvoBex] Flint Hoe ready. Terrain cost={FlintHoeBaseStaminaCost:F1}, clear surcharge={FlintHoeExtraClearStaminaCost:F1}.");
            }

            private static void ConfigureBronzeHoePrefab(ItemDrop originalHoeItem, GameObject bronzeHoePrefab, ZNetScene scene)
            {
                ConfigureCustomHoePrefab(
                    originalHoeItem,
                    bronzeHoePrefab,
                    scene,
                    BronzeHoeDisplayName,
                    "A bronze hoe that clears more brush with each swing. Can also clear dead tree logs and stumps.",
                    "HoeBronze_PieceTable",
                    ref BronzeHoeBaseStaminaCost,
                    ref BronzeHoeExtraClearStaminaCost);

                Log?.LogInfo($"[FenvoBex] Bronze Hoe ready. Terrain cost={BronzeHoeBaseStaminaCost:F1}, clear surcharge={BronzeHoeExtraClearStaminaCost:F1}.");
            }

            private static void ConfigureCustomHoePrefab(
                ItemDrop originalHoeItem,
                GameObject customHoePrefab,
                ZNetScene scene,
                string displayName,
                string description,
                string pieceTableName,
                ref float baseStaminaCost,
                ref float extraClearStaminaCost)
            {
                ItemDrop customHoeItem = customHoePrefab.GetComponent<ItemDrop>();
                if (customHoeItem == null)
                {
                    Log?.LogWarning($"[FenvoBex] ItemDrop missing on {displayName} prefab.");
                    return;
                }

                // The drop prefab points at the clone, so the item spawns this custom hoe rather
                // than the vanilla one.
                customHoeItem.m_itemData.m_dropPrefab = customHoePrefab;
                customHoeItem.m_itemData.m_shared.m_name = displayName;
                customHoeItem.m_itemData.m_shared.m_description = description;

                // Stamina is derived from the vanilla hoe's attack cost, or 5 if it has no attack.
                // Base = original × FlintHoeTerrainCostMultiplier. Surcharge = original ×
                // FlintHoeClearTotalCostMultiplier − base, floored at 0. With multipliers of 1.5
                // and 2, a cost of 5 gives base 7.5 and surcharge 2.5. The Flint multipliers are
                // used for whichever hoe is passed in.
                float originalCost = originalHoeItem.m_itemData.m_shared.m_attack?.m_attackStamina ?? 5f;
                baseStaminaCost = originalCost * FlintHoeTerrainCostMultiplier;
                extraClearStaminaCost = Mathf.Max(0f, (originalCost * FlintHoeClearTotalCostMultiplier) - baseStaminaCost);

                if (customHoeItem.m_itemData.m_shared.m_attack != null)
                {
                    customHoeItem.m_itemData.m_shared.m_attack.m_attackStamina = baseStaminaCost;
                }

                // Without a build table the hoe is left with its item settings only, and no pieces
                // are added.
                PieceTable pieceTable = EnsureClonedPieceTable(originalHoeItem, customHoeItem, pieceTableName);
                if (pieceTable == null)
                {
                    Log?.LogWarning($"[FenvoBex] {displayName} has no build piece table.");
                    return;
                }

                // Radius matching runs for both naming generations, since the scene may only have
                // one set of terrain pieces.
                MatchTerrainRadius(pieceTable, scene, LevelGroundPrefabName, PathPrefabName);
                MatchTerrainRadius(pieceTable, scene, LegacyLevelGroundPrefabName, LegacyPathPrefabName);
                // Legacy-named clear variants are created in the scene only. The hoe table gets
                // just the _v2 clear variants.
                EnsureLegacyClearPieceCompatibility(scene);
                // Clear pieces are removed by name before being re-added. ClonePieceVariant
                // returns early for names already listed, so this removal lets the variants be
                // added fresh.
                RemovePiecesFromTable(pieceTable, new[] { LegacyLevelGroundClearPrefabName, LegacyPathClearPrefabName, LevelGroundClearPrefabName, PathClearPrefabName });
                ClonePieceVariant(scene, pieceTable, LevelGroundClearPrefabName, "Level Ground (Clear Brush)", LevelGroundPrefabName, LegacyLevelGroundPrefabName);
                ClonePieceVariant(scene, pieceTable, PathClearPrefabName, "Pathen (Clear Brush)", PathPrefabName, LegacyPathPrefabName);

                // With tweaks on, the standing torch is added to the hoe's table. With them off,
                // the hoe torch entry is removed, so toggling the feature is reflected on the next
                // Awake.
                if (IsFeatureEnabled(EnableStandingTorchAndKilnTweaks, true))
                {
                    AddExistingPieceToTable(scene, pieceTable, StandingWoodTorchPrefabName);
                }
                else
                {
                    RemovePiecesFromTable(pieceTable, new[] { HoeTorchPrefabName });
                }
            }

            private static PieceTable EnsureClonedPieceTable(ItemDrop originalHoeItem, ItemDrop customHoeItem, string pieceTableName)
            {
                // A table already named pieceTableName was cloned on an earlier run and is reused.
                // Any other table is treated as the vanilla one.
                PieceTable existingTable = customHoeItem.m_itemData?.m_shared?.m_buildPieces;
                if (existingTable != null && existingTable.gameObject != null && existingTable.gameObject.name == pieceTableName)
                {
                    return existingTable;
                }

                PieceTable sourceTable = originalHoeItem.m_itemData?.m_shared?.m_buildPieces;
                if (sourceTable == null || sourceTable.gameObject == null)
                {
                    return null;
                }

                // The vanilla hoe's table object is cloned, so pieces added to or removed from the
                // custom table do not change the vanilla hoe's list.
                GameObject clonedTableObject = UnityEngine.Object.Instantiate(sourceTable.gameObject);
                clonedTableObject.name = pieceTableName;
                UnityEngine.Object.DontDestroyOnLoad(clonedTableObject);

                PieceTable clonedTable = clonedTableObject.GetComponent<PieceTable>();
                customHoeItem.m_itemData.m_shared.m_buildPieces = clonedTable;
                return clonedTable;
            }

            private static Sprite LoadHoeIconOverride(string originalName)
            {
                if (string.IsNullOrEmpty(originalName))
                {
                    return null;
                }

                // Only successful loads are cached. A missing file or a failed load returns null
                // and is tried again on the next call.
                if (s_hoeIconCache.TryGetValue(originalName, out Sprite cached))
                {
                    return cached;
                }

                // Only names with an entry in s_hoeIconFiles have an override. Any other name
                // returns null, and the caller keeps its existing icon.
                if (!s_hoeIconFiles.TryGetValue(originalName, out string iconFileName))
                {
                    return null;
                }

                string pluginFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (string.IsNullOrEmpty(pluginFolder))
                {
                    return null;
                }

                // Icons are read from an Icons/hoe folder next to the plugin assembly.
                string iconPath = Path.Combine(pluginFolder, "Icons", "hoe", iconFileName);
                if (!File.Exists(iconPath))
                {
                    Log?.LogWarning($"[FenvoBex] Hoe icon override not found: {iconPath}");
                    return null;
                }

                try
                {
                    Texture2D texture = LoadTextureFromPng(iconPath);
                    if (texture == null)
                    {
                        return null;
                    }

                    texture.wrapMode = TextureWrapMode.Clamp;
                    texture.filterMode = FilterMode.Bilinear;

                    // The sprite covers the whole texture, is pivoted at its center and uses 100
                    // pixels per unit.
                    Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f);
                    sprite.name = texture.name;
                    s_hoeIconCache[originalName] = sprite;
                    Log?.LogInfo($"[FenvoBex] Loaded hoe icon override '{iconFileName}'.");
                    return sprite;
                }
                catch (Exception e)
                {
                    Log?.LogError($"[FenvoBex] Error loading hoe icon override '{iconPath}': {e}");
                    return null;
                }
            }

            /// <summary>
            /// Decodes the image with System.Drawing and copies it pixel by pixel into an RGBA32
            /// texture without mipmaps. The Bitmap is disposed when decoding ends.
            /// </summary>
            internal static Texture2D LoadTextureFromPng(string iconPath)
            {
                using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(iconPath))
                {
                    Texture2D texture = new Texture2D(bitmap.Width, bitmap.Height, TextureFormat.RGBA32, false);
                    Color32[] pixels = new Color32[bitmap.Width * bitmap.Height];

                    for (int y = 0; y < bitmap.Height; y++)
                    {
                        for (int x = 0; x < bitmap.Width; x++)
                        {
                            // Bitmap row 0 is the top of the image, while Unity texture row 0 is
                            // the bottom, so rows are flipped. With a height of 64, texture row 0
                            // reads bitmap row 63.
                            System.Drawing.Color color = bitmap.GetPixel(x, bitmap.Height - 1 - y);
                            pixels[y * bitmap.Width + x] = new Color32(color.R, color.G, color.B, color.A);
                        }
                    }

                    // Apply uploads the pixel array. Without it the texture would keep its
                    // uninitialized contents.
                    texture.SetPixels32(pixels);
                    texture.Apply();
                    texture.name = Path.GetFileNameWithoutExtension(iconPath);
                    return texture;
                }
            }

            private static void ClonePieceVariant(ZNetScene scene, PieceTable table, string newName, string displayToken, params string[] sourcePrefabNames)
            {
                // The variant is added only once per table, matched by prefab name.
                foreach (GameObject piece in table.m_pieces)
                {
                    if (piece != null && piece.name == newName)
                    {
                        return;
                    }
                }

                // The source is the first terrain piece found among the given names.
                // GetOrCreateClearPieceVariant returns null when it cannot produce a variant, and
                // then nothing is added.
                GameObject sourcePrefab = ResolveTerrainPiecePrefab(table, scene, sourcePrefabNames);
                GameObject clonedObject = GetOrCreateClearPieceVariant(scene, sourcePrefab, newName, displayToken);
                if (clonedObject == null)
                {
                    return;
                }

                table.m_pieces.Add(clonedObject);
            }

            private static void EnsureLegacyClearPieceCompatibility(ZNetScene scene)
            {
                // A null table makes the lookup use the scene only. The legacy clear prefabs are
                // created in the scene without being added to any hoe table.
                GameObject legacyLevelSource = ResolveTerrainPiecePrefab(null, scene, LegacyLevelGroundPrefabName);
                GameObject legacyPathSource = ResolveTerrainPiecePrefab(null, scene, LegacyPathPrefabName);

                GetOrCreateClearPieceVariant(scene, legacyLevelSource, LegacyLevelGroundClearPrefabName, "Level Ground (Clear Brush)");
                GetOrCreateClearPieceVariant(scene, legacyPathSource, LegacyPathClearPrefabName, "Pathen (Clear Brush)");
            }
        }
    }
}
