/*
 * Harmony patches that hook game methods for several features: counting items removed from
 * inventories, counting resources spent on or returned from placed pieces, a resting delay with a
 * HUD countdown, ship camera zoom, the sailing wind range, sign and chest placement support, rules
 * for picking up thrown spears, station upgrade placement, stone oven door timing, teleport
 * tracking, weapon knockback and the wisplight ball. Data flows from a prefix to its postfix and
 * finalizer through Harmony's per-call __state value. Some features keep static context fields
 * (the build context, the pending thrown spear, the auto-pickup depth) that a prefix sets and a
 * finalizer restores, so calls that nest or throw leave them as they were. Most patch classes only
 * check conditions and pass the work to the plugin's static helpers.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using BepInEx;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace FenvoBex
{
    public partial class FenvoBexPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Counts how many items a name-based RemoveItem takes out, by comparing CountItems for the
        /// same name and quality before and after the call.
        /// </summary>
        [HarmonyPatch(typeof(Inventory), nameof(Inventory.RemoveItem), new[] { typeof(string), typeof(int), typeof(int), typeof(bool) })]
        private static class Inventory_RemoveItemByName_ResourceTracker_Patch
        {
            // The out __state is shared with this class's Postfix and Finalizer for the same call;
            // the default value has Active false, so those skip their work when tracking is not
            // begun.
            private static void Prefix(Inventory __instance, string name, int itemQuality, out ResourceTrackerInventoryRemoveState __state)
            {
                __state = default(ResourceTrackerInventoryRemoveState);
                if (!ShouldBeginInventoryRemoveTracking(__instance))
                {
                    return;
                }

                string prefabName;
                // The name is matched back to a prefab name; a name with no match is not tracked.
                if (!TryGetPrefabNameFromSharedName(name, out prefabName))
                {
                    return;
                }

                __state.Active = true;
                __state.PrefabName = prefabName;
                // The count is taken before the original runs so the Postfix can take a
                // difference; quality and the false flag are passed the same way in both counts,
                // so the two counts cover the same items.
                __state.BeforeCount = __instance.CountItems(name, itemQuality, false);
                // Passed by ref because the Prefix never sets Scope itself, so any Scope the
                // Finalizer disposes must be stored here.
                BeginInventoryRemoveTracking(ref __state);
            }

            private static void Postfix(Inventory __instance, string name, int itemQuality, ResourceTrackerInventoryRemoveState __state)
            {
                if (!__state.Active)
                {
                    return;
                }

                int afterCount = __instance.CountItems(name, itemQuality, false);
                // Removed amount is the drop in count, e.g. 10 before and 7 after gives 3;
                // Mathf.Max clamps a count that grew to 0 so nothing negative is reported.
                EndInventoryRemoveTracking(__state, Mathf.Max(0, __state.BeforeCount - afterCount));
            }

            // Harmony finalizers run even when the original or the Postfix throws, so the scope
            // opened in the Prefix is disposed on every path that created one.
            private static void Finalizer(ResourceTrackerInventoryRemoveState __state)
            {
                if (__state.Scope != null)
                {
                    __state.Scope.Dispose();
                }
            }
        }

        /// <summary>
        /// Handles RemoveItem(item, amount), where the removed amount is read from the stack size
        /// of the given item object.
        /// </summary>
        [HarmonyPatch(typeof(Inventory), nameof(Inventory.RemoveItem), new[] { typeof(ItemDrop.ItemData), typeof(int) })]
        private static class Inventory_RemoveItemAmount_ResourceTracker_Patch
        {
            private static void Prefix(Inventory __instance, ItemDrop.ItemData item, out ResourceTrackerInventoryRemoveState __state)
            {
                __state = default(ResourceTrackerInventoryRemoveState);
                if (!ShouldBeginInventoryRemoveTracking(__instance) || !ShouldTrackUsedItem(item))
                {
                    return;
                }

                __state.Active = true;
                __state.PrefabName = GetItemPrefabName(item);
                // The stack is saved before removal because the same ItemData object is read again
                // afterwards.
                __state.BeforeStack = item != null ? item.m_stack : 0;
                BeginInventoryRemoveTracking(ref __state);
            }

            private static void Postfix(Inventory __instance, ItemDrop.ItemData item, bool __result, ResourceTrackerInventoryRemoveState __state)
            {
                if (!__state.Active)
                {
                    return;
                }

                // If the item is still in the inventory its stack holds what is left; if it is
                // gone, all of it was removed and 0 is used. Example: stack 5, remove 2 leaves 3
                // and gives 2; remove 5 drops the item, giving 5 - 0 = 5.
                int afterStack = item != null && __instance.ContainsItem(item) ? item.m_stack : 0;
                // A false __result reports 0 removed, whatever the stack shows.
                EndInventoryRemoveTracking(__state, __result ? Mathf.Max(0, __state.BeforeStack - afterStack) : 0);
            }

            private static void Finalizer(ResourceTrackerInventoryRemoveState __state)
            {
                if (__state.Scope != null)
                {
                    __state.Scope.Dispose();
                }
            }
        }

        /// <summary>
        /// Handles RemoveItem(item) for a whole item, so a successful call counts the full stack
        /// saved in the Prefix.
        /// </summary>
        [HarmonyPatch(typeof(Inventory), nameof(Inventory.RemoveItem), new[] { typeof(ItemDrop.ItemData) })]
        private static class Inventory_RemoveWholeItem_ResourceTracker_Patch
        {
            private static void Prefix(Inventory __instance, ItemDrop.ItemData item, out ResourceTrackerInventoryRemoveState __state)
            {
                __state = default(ResourceTrackerInventoryRemoveState);
                if (!ShouldBeginInventoryRemoveTracking(__instance) || !ShouldTrackUsedItem(item))
                {
                    return;
                }

                __state.Active = true;
                __state.PrefabName = GetItemPrefabName(item);
                __state.BeforeStack = item != null ? item.m_stack : 0;
                BeginInventoryRemoveTracking(ref __state);
            }

            private static void Postfix(bool __result, ResourceTrackerInventoryRemoveState __state)
            {
                EndInventoryRemoveTracking(__state, __result ? Mathf.Max(0, __state.BeforeStack) : 0);
            }

            private static void Finalizer(ResourceTrackerInventoryRemoveState __state)
            {
                if (__state.Scope != null)
                {
                    __state.Scope.Dispose();
                }
            }
        }

        /// <summary>
        /// Handles RemoveOneItem, which counts exactly one item when the call returns true.
        /// </summary>
        [HarmonyPatch(typeof(Inventory), nameof(Inventory.RemoveOneItem))]
        private static class Inventory_RemoveOneItem_ResourceTracker_Patch
        {
            private static void Prefix(Inventory __instance, ItemDrop.ItemData item, out ResourceTrackerInventoryRemoveState __state)
            {
                __state = default(ResourceTrackerInventoryRemoveState);
                if (!ShouldBeginInventoryRemoveTracking(__instance) || !ShouldTrackUsedItem(item))
                {
                    return;
                }

                __state.Active = true;
                __state.PrefabName = GetItemPrefabName(item);
                __state.BeforeStack = item != null ? item.m_stack : 0;
                BeginInventoryRemoveTracking(ref __state);
            }

            private static void Postfix(bool __result, ResourceTrackerInventoryRemoveState __state)
            {
                EndInventoryRemoveTracking(__state, __result ? 1 : 0);
            }

            private static void Finalizer(ResourceTrackerInventoryRemoveState __state)
            {
                if (__state.Scope != null)
                {
                    __state.Scope.Dispose();
                }
            }
        }

        /// <summary>
        /// Opens a build context only for the local player's placement, so that SetCreator calls
        /// made during TryPlacePiece can tell the piece was just placed by this player.
        /// </summary>
        [HarmonyPatch(typeof(Player), "TryPlacePiece")]
        private static class Player_TryPlacePiece_ResourceTracker_Patch
        {
            private static void Prefix(Player __instance)
            {
                if (!IsResourceTrackerEnabled() || __instance != Player.m_localPlayer)
                {
                    return;
                }

                // Stored in a static field rather than __state because a different method's patch
                // (SetCreator) reads it.
                s_resourceTrackerBuildContext = new ResourceTrackerBuildContext
                {
                    Active = true,
                    PlayerId = __instance.GetPlayerID()
                };
            }

            /// <summary>
            /// Resets the context after TryPlacePiece whether it returns or throws, so SetCreator
            /// calls outside a placement see Active false.
            /// </summary>
            private static void Finalizer()
            {
                s_resourceTrackerBuildContext = default(ResourceTrackerBuildContext);
            }
        }

        /// <summary>
        /// Counts a piece's resources as spent when its creator is set during the local player's
        /// placement.
        /// </summary>
        [HarmonyPatch(typeof(Piece), "SetCreator")]
        private static class Piece_SetCreator_ResourceTracker_Patch
        {
            private static void Postfix(Piece __instance, long uid)
            {
                // Skips the count unless all hold: a placement context is open, the uid is nonzero
                // and matches the placing player, the piece really has that creator, and no
                // free-build key, no-craft-cost key or no-cost cheat is in effect, since under
                // those nothing was paid.
                if (!s_resourceTrackerBuildContext.Active ||
                    uid == 0L ||
                    uid != s_resourceTrackerBuildContext.PlayerId ||
                    __instance == null ||
                    __instance.GetCreator() != uid ||
                    (ZoneSystem.instance != null && (ZoneSystem.instance.GetGlobalKey(__instance.FreeBuildKey()) || ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoCraftCost))) ||
                    (Player.m_localPlayer != null && Player.m_localPlayer.NoCostCheat()))
                {
                    return;
                }

                // The piece is marked first so the destroy patches below can find it through
                // TryGetTrackedPieceCreator; the +1 sign records the piece's resources as spent.
                MarkPieceResourceTracking(__instance);
                SendBuildResourceTotals(__instance, uid, 1);
            }
        }

        /// <summary>
        /// When a tracked piece drops its resources, they are sent with sign -1 to reverse the +1
        /// recorded at build time, and the piece's tracking is cleared afterwards.
        /// </summary>
        [HarmonyPatch(typeof(Piece), "DropResources")]
        private static class Piece_DropResources_ResourceTracker_Patch
        {
            private static void Prefix(Piece __instance)
            {
                long creator;
                if (!TryGetTrackedPieceCreator(__instance, out creator))
                {
                    return;
                }

                SendBuildResourceTotals(__instance, creator, -1);
                ClearPieceResourceTracking(__instance);
            }
        }

        /// <summary>
        /// Handles a WearNTear destroy that blocks drops: only then is the piece's recoverable
        /// resources reported as consumed; calls with blockDrop false return at once.
        /// </summary>
        [HarmonyPatch(typeof(WearNTear), "Destroy", new[] { typeof(HitData), typeof(bool) })]
        private static class WearNTear_Destroy_ResourceTracker_Patch
        {
            private static void Prefix(WearNTear __instance, bool blockDrop)
            {
                if (!blockDrop)
                {
                    return;
                }

                Piece piece = __instance != null ? __instance.GetComponent<Piece>() : null;
                long creator;
                if (!TryGetTrackedPieceCreator(piece, out creator))
                {
                    return;
                }

                SendBuildRecoverablesConsumed(piece, creator);
                ClearPieceResourceTracking(piece);
            }
        }

        /// <summary>
        /// Every Destructible destroy of a tracked piece reports its recoverables as consumed and
        /// clears its tracking, with no blockDrop check.
        /// </summary>
        [HarmonyPatch(typeof(Destructible), "Destroy")]
        private static class Destructible_Destroy_ResourceTracker_Patch
        {
            private static void Prefix(Destructible __instance)
            {
                Piece piece = __instance != null ? __instance.GetComponent<Piece>() : null;
                long creator;
                if (!TryGetTrackedPieceCreator(piece, out creator))
                {
                    return;
                }

                SendBuildRecoverablesConsumed(piece, creator);
                ClearPieceResourceTracking(piece);
            }
        }

        /// <summary>
        /// The resting delay is applied to the status effect templates both when ObjectDB wakes and
        /// after it copies another database, so templates loaded either way get it.
        /// </summary>
        [HarmonyPatch(typeof(ObjectDB), "Awake")]
        public static class ObjectDB_Awake_RestingDelay_Patch
        {
            private static void Postfix(ObjectDB __instance)
            {
                ApplyRestingDelayToTemplates(__instance);
            }
        }

        [HarmonyPatch(typeof(ObjectDB), "CopyOtherDB")]
        public static class ObjectDB_CopyOtherDB_RestingDelay_Patch
        {
            private static void Postfix(ObjectDB __instance)
            {
                ApplyRestingDelayToTemplates(__instance);
            }
        }

        /// <summary>
        /// Applied again on each cozy effect instance at Setup and before every UpdateStatusEffect,
        /// so the instance keeps the delay even if it was created from a template set before the
        /// delay was applied.
        /// </summary>
        [HarmonyPatch(typeof(SE_Cozy), "Setup")]
        public static class SE_Cozy_Setup_RestingDelay_Patch
        {
            private static void Postfix(SE_Cozy __instance)
            {
                ApplyRestingDelay(__instance);
            }
        }

        [HarmonyPatch(typeof(SE_Cozy), "UpdateStatusEffect")]
        public static class SE_Cozy_UpdateStatusEffect_RestingDelay_Patch
        {
            private static void Prefix(SE_Cozy __instance)
            {
                ApplyRestingDelay(__instance);
            }
        }

        /// <summary>
        /// Adds a seconds countdown to the resting icon in the HUD's status effect list.
        /// </summary>
        [HarmonyPatch(typeof(Hud), "UpdateStatusEffects")]
        public static class Hud_UpdateStatusEffects_RestingCountdown_Patch
        {
            private static void Postfix(Hud __instance, List<StatusEffect> statusEffects)
            {
                if (__instance == null || statusEffects == null)
                {
                    return;
                }

                // The HUD's list of status effect entries is read by reflection; a missing field
                // or value of another type gives null and the patch does nothing.
                List<RectTransform> pool = HudStatusEffectsField?.GetValue(__instance) as List<RectTransform>;
                if (pool == null)
                {
                    return;
                }

                // Effects and HUD entries are paired by index; taking the smaller count keeps both
                // lists in range when their lengths differ.
                int count = Mathf.Min(statusEffects.Count, pool.Count);
                for (int i = 0; i < count; i++)
                {
                    // Effects that are not SE_Cozy arrive as null, so their entries have any
                    // countdown hidden.
                    UpdateRestingCountdown(pool[i], statusEffects[i] as SE_Cozy);
                }
            }

            private static void UpdateRestingCountdown(RectTransform statusEffectRoot, SE_Cozy cozyEffect)
            {
                if (statusEffectRoot == null)
                {
                    return;
                }

                if (!IsRestingEffect(cozyEffect))
                {
                    HideRestingCountdown(statusEffectRoot);
                    return;
                }

                // With the tweaks off, the delay is still applied and the label hidden; the true
                // passed is taken as the default for the setting.
                if (!IsFeatureEnabled(EnableRestingTweaks, true))
                {
                    ApplyRestingDelay(cozyEffect);
                    HideRestingCountdown(statusEffectRoot);
                    return;
                }

                ApplyRestingDelay(cozyEffect);

                TextMeshProUGUI label = EnsureRestingCountdownLabel(statusEffectRoot);
                if (label == null)
                {
                    return;
                }

                PositionRestingCountdownLabel(statusEffectRoot, label.rectTransform);
                // Remaining time is the delay minus the effect's GetDuration value, rounded up: a
                // 20 second delay at 12.3 gives 7.7, shown as 8; from 20.0 on the value is 0 or
                // less and the label is hidden.
                int remainingSeconds = Mathf.CeilToInt(RestingDelaySeconds - cozyEffect.GetDuration());
                if (remainingSeconds > 0)
                {
                    label.text = remainingSeconds.ToString();
                    label.gameObject.SetActive(true);
                }
                else
                {
                    label.gameObject.SetActive(false);
                }
            }

            private static void HideRestingCountdown(RectTransform statusEffectRoot)
            {
                Transform existing = statusEffectRoot.Find(RestingCountdownObjectName);
                if (existing != null)
                {
                    existing.gameObject.SetActive(false);
                }
            }

            /// <summary>
            /// Returns the entry's countdown label, creating it on first use; finding it by name
            /// first means each HUD entry gets at most one label across frames.
            /// </summary>
            private static TextMeshProUGUI EnsureRestingCountdownLabel(RectTransform statusEffectRoot)
            {
                Transform existing = statusEffectRoot.Find(RestingCountdownObjectName);
                if (existing != null)
                {
                    return existing.GetComponent<TextMeshProUGUI>();
                }

                RectTransform icon = statusEffectRoot.Find("Icon") as RectTransform;
                TMP_Text sourceText = statusEffectRoot.Find("TimeText")?.GetComponent<TMP_Text>();
                // Both children are needed: Icon to place the label and TimeText to copy its look;
                // without either no label is made.
                if (icon == null || sourceText == null)
                {
                    return null;
                }

                GameObject countdownObject = new GameObject(RestingCountdownObjectName, typeof(RectTransform));
                // Kept inactive while being set up; the caller turns it on only when there is time
                // to show.
                countdownObject.SetActive(false);
                countdownObject.AddComponent<TextMeshProUGUI>();
                countdownObject.layer = statusEffectRoot.gameObject.layer;

                RectTransform rect = countdownObject.GetComponent<RectTransform>();
                rect.SetParent(statusEffectRoot, false);
                // Last sibling means it is drawn over the icon and other children.
                rect.SetAsLastSibling();
                // A bottom-right pivot makes the anchored position set below mark the label's
                // bottom-right corner, matching the right and bottom alignment set further down.
                rect.pivot = new Vector2(1f, 0f);
                rect.anchorMin = new Vector2(0.5f, 0.5f);
                rect.anchorMax = new Vector2(0.5f, 0.5f);
                rect.sizeDelta = new Vector2(26f, 16f);
                PositionRestingCountdownLabel(statusEffectRoot, rect);

                TextMeshProUGUI label = countdownObject.GetComponent<TextMeshProUGUI>();
                // Font, material, sizes, spacing and color are copied from TimeText so the
                // countdown looks like the game's own timer text.
                label.font = sourceText.font;
                label.fontSharedMaterial = sourceText.fontSharedMaterial;
                label.fontStyle = sourceText.fontStyle;
                label.fontSize = sourceText.fontSize;
                label.characterSpacing = sourceText.characterSpacing;
                label.wordSpacing = sourceText.wordSpacing;
                label.lineSpacing = sourceText.lineSpacing;
                label.enableAutoSizing = sourceText.enableAutoSizing;
                label.fontSizeMin = sourceText.fontSizeMin;
                label.fontSizeMax = sourceText.fontSizeMax;
                label.color = sourceText.color;
                label.alignment = TextAlignmentOptions.BottomRight;
                label.textWrappingMode = TextWrappingModes.NoWrap;
                label.overflowMode = TextOverflowModes.Overflow;
                // Raycasts are off so the label does not catch clicks meant for the HUD.
                label.raycastTarget = false;
                label.gameObject.SetActive(false);
                return label;
            }

            /// <summary>
            /// Places the label on the icon's bottom-right corner, recomputed each update so it
            /// follows the icon if it moves.
            /// </summary>
            private static void PositionRestingCountdownLabel(RectTransform statusEffectRoot, RectTransform countdownRect)
            {
                RectTransform icon = statusEffectRoot.Find("Icon") as RectTransform;
                if (icon == null || countdownRect == null)
                {
                    return;
                }

                // The corner is found from the icon's pivot: width times (1 - pivot.x) to the
                // right and height times pivot.y down. A 32 by 32 icon with pivot 0.5, 0.5 at (0,
                // 0) gives (16, -16).
                Vector2 bottomRightCorner = icon.anchoredPosition +
                    new Vector2(icon.rect.width * (1f - icon.pivot.x), -icon.rect.height * icon.pivot.y);
                // The offset moves it 2 left and 4 up, e.g. (16, -16) becomes (14, -12).
                countdownRect.anchoredPosition = bottomRightCorner + new Vector2(-2f, 4f);
            }
        }

        /// <summary>
        /// While the local player is attached to something under a Ship, UpdateCamera runs with the
        /// boat's maximum zoom distance, and the normal value is restored afterwards.
        /// </summary>
        [HarmonyPatch(typeof(GameCamera), "UpdateCamera")]
        private static class GameCamera_UpdateCamera_ShipPassengerZoom_Patch
        {
            private static void Prefix(GameCamera __instance, out float? __state)
            {
                // A null state means nothing was swapped, so the Finalizer leaves the camera
                // alone.
                __state = null;

                Player player = Player.m_localPlayer;
                if (player == null || !player.IsAttached())
                {
                    return;
                }

                Transform attachPoint = player.GetAttachPoint();
                if (attachPoint == null || attachPoint.GetComponentInParent<Ship>() == null)
                {
                    return;
                }

                // The current maximum is saved before being replaced so it can be put back.
                __state = __instance.m_maxDistance;
                __instance.m_maxDistance = __instance.m_maxDistanceBoat;
            }

            /// <summary>
            /// Restores the saved distance even if UpdateCamera threw; returning __exception passes
            /// the original exception on, or null when none occurred.
            /// </summary>
            private static Exception Finalizer(GameCamera __instance, float? __state, Exception __exception)
            {
                if (__state.HasValue)
                {
                    __instance.m_maxDistance = __state.Value;
                }

                return __exception;
            }
        }

        /// <summary>
        /// Rewrites the pair of float constants 0.75 and 0.8 in GetWindAngleFactor, and only when
        /// exactly one such pair is found.
        /// </summary>
        [HarmonyPatch(typeof(Ship), "GetWindAngleFactor")]
        private static class Ship_GetWindAngleFactor_SailingRange_Patch
        {
            private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
            {
                List<CodeInstruction> codes = new List<CodeInstruction>(instructions);
                int wedgeCutoffIndex = -1;

                // The loop stops one short of the end so codes[i + 1] is always in range.
                for (int i = 0; i < codes.Count - 1; i++)
                {
                    if (codes[i].opcode != OpCodes.Ldc_R4)
                    {
                        continue;
                    }

                    object firstOperand = codes[i].operand;
                    if (!(firstOperand is float))
                    {
                        continue;
                    }

                    float firstValue = (float)firstOperand;
                    // Exact float comparison works here because the operands are constants loaded
                    // by ldc.r4, which hold these literal values.
                    if (firstValue != 0.75f || codes[i + 1].opcode != OpCodes.Ldc_R4)
                    {
                        continue;
                    }

                    object secondOperand = codes[i + 1].operand;
                    if (!(secondOperand is float))
                    {
                        continue;
                    }

                    float secondValue = (float)secondOperand;
                    if (secondValue != 0.8f)
                    {
                        continue;
                    }

                    // A second matching pair makes the target unclear, so the method is returned
                    // unchanged rather than editing either pair.
                    if (wedgeCutoffIndex >= 0)
                    {
                        Log?.LogWarning("[FenvoBex] Ambiguous ship wind cutoff; leaving sailing range unchanged.");
                        return codes;
                    }

                    wedgeCutoffIndex = i;
                }

                if (wedgeCutoffIndex < 0)
                {
                    Log?.LogWarning("[FenvoBex] Ship wind cutoff not found; leaving sailing range unchanged.");
                    return codes;
                }

                // cos(30°) is about 0.866, so the upper bound of the pair moves from 0.8 to about
                // 0.866, and the lower bound keeps the pair's 0.05 gap.
                float exactShipCos = Mathf.Cos((float)(Math.PI / 6.0));
                // Operands are replaced in place, so the instruction count and any jump targets
                // stay the same.
                codes[wedgeCutoffIndex].operand = exactShipCos - 0.05f;
                codes[wedgeCutoffIndex + 1].operand = exactShipCos;
                return codes;
            }
        }

        [HarmonyPatch(typeof(Player), "UpdatePlacementGhost")]
        private static class Player_UpdatePlacementGhost_SignChestPlacement_Patch
        {
            /// <summary>
            /// Both sign placement patches send their IL through RewriteSignSupportChecks, each
            /// with its own hook method and integer argument; the hook is taken from a typed
            /// delegate so its signature is checked at compile time.
            /// </summary>
            private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
            {
                MethodInfo hook = new Func<WearNTear, Player, bool>(CanSupportSignPlacement).Method;
                return RewriteSignSupportChecks(instructions, hook, 1);
            }
        }

        [HarmonyPatch(typeof(WearNTear), "UpdateSupport")]
        private static class WearNTear_UpdateSupport_SignChestPlacement_Patch
        {
            private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
            {
                MethodInfo hook = new Func<WearNTear, WearNTear, bool>(CanSupportAttachedSign).Method;
                return RewriteSignSupportChecks(instructions, hook, 2);
            }
        }

        [HarmonyPatch(typeof(Sign), "Awake")]
        private static class Sign_Awake_DefaultTextColor_Patch
        {
            /// <summary>
            /// Runs after Awake and sets the sign's text color to white when the widget exists.
            /// </summary>
            private static void Postfix(Sign __instance)
            {
                if (__instance.m_textWidget != null)
                {
                    __instance.m_textWidget.color = Color.white;
                }
            }
        }

        /// <summary>
        /// Makes the thrown spear behind this hit available, through a static field, to DropItem
        /// calls made while OnHit runs.
        /// </summary>
        [HarmonyPatch(typeof(Projectile), "OnHit")]
        private static class Projectile_OnHit_ThrownSpearPickupRules_Patch
        {
            private static void Prefix(Projectile __instance, out PendingThrownSpearContext __state)
            {
                // The previous value is saved before replacing it; if no context is created the
                // field keeps its old value.
                __state = s_pendingThrownSpearContext;
                PendingThrownSpearContext pendingThrow;
                if (TryCreatePendingThrownSpearContext(__instance, out pendingThrow))
                {
                    s_pendingThrownSpearContext = pendingThrow;
                }
            }

            /// <summary>
            /// Restores the saved value even on an exception, so nested OnHit calls each return the
            /// field to what the outer call had.
            /// </summary>
            private static void Finalizer(PendingThrownSpearContext __state)
            {
                s_pendingThrownSpearContext = __state;
            }
        }

        [HarmonyPatch(typeof(ItemDrop), nameof(ItemDrop.DropItem), new[] { typeof(ItemDrop.ItemData), typeof(int), typeof(Vector3), typeof(Quaternion) })]
        private static class ItemDrop_DropItem_ThrownSpearPickupRules_Patch
        {
            // Runs inside OnHit, where the pending spear context lets the dropped item be tagged
            // with its thrower.
            private static void Prefix(ItemDrop.ItemData item)
            {
                TryTagPendingThrownSpearItem(item);
            }
        }

        [HarmonyPatch(typeof(Player), "AutoPickup")]
        private static class Player_AutoPickup_ThrownSpearPickupRules_Patch
        {
            /// <summary>
            /// Counts nested AutoPickup calls: each call saves the depth, adds one, and the
            /// Finalizer restores the saved value even if the call throws.
            /// </summary>
            private static void Prefix(out int __state)
            {
                __state = s_autoPickupContextDepth;
                s_autoPickupContextDepth = __state + 1;
            }

            private static void Finalizer(int __state)
            {
                s_autoPickupContextDepth = __state;
            }
        }

        /// <summary>
        /// During automatic pickup, blocks picking up a tagged thrown spear by anyone but its
        /// thrower.
        /// </summary>
        [HarmonyPatch(typeof(ItemDrop), nameof(ItemDrop.CanPickup), new[] { typeof(bool) })]
        private static class ItemDrop_CanPickup_ThrownSpearPickupRules_Patch
        {
            private static void Postfix(ItemDrop __instance, ref bool __result)
            {
                if (!IsFeatureEnabled(EnableThrownSpearPickupProtection, true))
                {
                    return;
                }

                // The result is only ever changed from true to false, and only inside AutoPickup,
                // so manual pickup is not affected.
                if (!__result ||
                    !IsInAutoPickupContext() ||
                    (__instance?.m_itemData) == null)
                {
                    return;
                }

                string thrower;
                // Items with no thrower tag and a local player without an identity keep the
                // original result.
                if (!TryGetThrownSpearThrowerIdentity(__instance.m_itemData, out thrower))
                {
                    return;
                }

                string localPlayer;
                if (!TryGetPlayerIdentity(Player.m_localPlayer, out localPlayer))
                {
                    return;
                }

                // Identities are compared ordinally as exact strings.
                if (!string.Equals(localPlayer, thrower, StringComparison.Ordinal))
                {
                    __result = false;
                }
            }
        }

        [HarmonyPatch(typeof(ItemDrop), nameof(ItemDrop.RequestOwn))]
        private static class ItemDrop_RequestOwn_ThrownSpearPickupRules_Patch
        {
            /// <summary>
            /// Returning false skips the original RequestOwn, so during auto pickup the local
            /// player does not ask to own another player's thrown spear; all other cases run the
            /// original.
            /// </summary>
            private static bool Prefix(ItemDrop __instance)
            {
                if (!IsFeatureEnabled(EnableThrownSpearPickupProtection, true))
                {
                    return true;
                }

                if (!IsInAutoPickupContext() ||
                    (__instance?.m_itemData) == null)
                {
                    return true;
                }

                string thrower;
                if (!TryGetThrownSpearThrowerIdentity(__instance.m_itemData, out thrower))
                {
                    return true;
                }

                string localPlayer;
                if (!TryGetPlayerIdentity(Player.m_localPlayer, out localPlayer))
                {
                    return true;
                }

                return string.Equals(localPlayer, thrower, StringComparison.Ordinal);
            }
        }

        [HarmonyPatch(typeof(Humanoid), "Pickup", new[] { typeof(GameObject), typeof(bool), typeof(bool) })]
        private static class Humanoid_Pickup_ThrownSpearPickupRules_Patch
        {
            // After a successful pickup the thrower tag is removed from the item, so later drops
            // of it follow the normal pickup rules.
            private static void Postfix(GameObject go, bool __result)
            {
                if (!__result || go == null)
                {
                    return;
                }

                ItemDrop itemDrop = go.GetComponent<ItemDrop>();
                if ((itemDrop?.m_itemData) == null)
                {
                    return;
                }

                ClearThrownSpearThrowerIdentity(itemDrop.m_itemData);
            }
        }

        [HarmonyPatch(typeof(Player), "UpdatePlacementGhost")]
        private static class Player_UpdatePlacementGhost_StationUpgradePlacement_Patch
        {
            /// <summary>
            /// The triple-underscore parameter is Harmony's access to the player's private
            /// placement ghost field, read before UpdatePlacementGhost runs.
            /// </summary>
            private static void Prefix(GameObject ___m_placementGhost)
            {
                if (___m_placementGhost == null || ___m_placementGhost.GetComponent<StationExtension>() == null)
                {
                    return;
                }

                Piece piece = ___m_placementGhost.GetComponent<Piece>();
                if (piece == null)
                {
                    return;
                }

                // For station extensions, the ghost's water and free-space limits are turned off
                // before each placement check, so those checks pass for them.
                piece.m_noInWater = false;
                piece.m_waterPiece = false;
                piece.m_spaceRequirement = 0f;
            }
        }

        [HarmonyPatch(typeof(ProximityState), "OnTriggerEnter")]
        private static class ProximityState_OnTriggerEnter_StoneOvenDoorDelay_Patch
        {
            /// <summary>
            /// When an accepted collider enters, a close that was scheduled for the stone oven door
            /// is cancelled.
            /// </summary>
            private static void Postfix(ProximityState __instance, Collider other)
            {
                if (!ShouldDelayStoneOvenDoor(__instance) || !IsAcceptedProximityCollider(__instance, other))
                {
                    return;
                }

                CancelStoneOvenDoorClose(__instance);
            }
        }

        [HarmonyPatch(typeof(ProximityState), "Start")]
        private static class ProximityState_Start_StoneOvenDoorRadius_Patch
        {
            private static void Postfix(ProximityState __instance)
            {
                if (!ShouldDelayStoneOvenDoor(__instance))
                {
                    return;
                }

                float acceptedX;
                float acceptedZ;
                // The accepted radii come back through out parameters but are not used here.
                TryApplyStoneOvenDoorTriggerRadius(__instance, out acceptedX, out acceptedZ);
            }
        }

        [HarmonyPatch(typeof(ProximityState), "OnTriggerExit")]
        private static class ProximityState_OnTriggerExit_StoneOvenDoorDelay_Patch
        {
            /// <summary>
            /// For stone oven doors this prefix replaces OnTriggerExit: returning false means the
            /// original never runs, so the door is not closed at once.
            /// </summary>
            private static bool Prefix(ProximityState __instance, Collider other)
            {
                if (!ShouldDelayStoneOvenDoor(__instance))
                {
                    return true;
                }

                // The proximity state's near list is read through a field reference delegate, so
                // removing the collider changes the same list the component uses.
                List<Collider> nearList = s_proximityStateNearRef(__instance);
                if (nearList != null)
                {
                    nearList.Remove(other);
                }

                // Only when nothing is left near and the animator still shows the door near is a
                // delayed close scheduled; a null list counts as empty.
                if (nearList == null || nearList.Count == 0)
                {
                    if (__instance.m_animator != null && __instance.m_animator.GetBool("near"))
                    {
                        ScheduleStoneOvenDoorClose(__instance);
                    }
                }

                return false;
            }
        }

        [HarmonyPatch]
        private static class Player_UpdateTeleport_TransitionFailsafe_Patch
        {
            /// <summary>
            /// The target is resolved by name through AccessTools instead of the attribute.
            /// </summary>
            private static MethodBase TargetMethod()
            {
                return AccessTools.Method(typeof(Player), "UpdateTeleport");
            }

            private static void Postfix(Player __instance)
            {
                // Runs after each UpdateTeleport so the local teleport state is tracked every
                // update.
                TrackLocalTeleportState(__instance);
            }
        }

        /// <summary>
        /// Knockback tweaks are applied at both ObjectDB points, so item templates loaded either
        /// way get them.
        /// </summary>
        [HarmonyPatch(typeof(ObjectDB), "Awake")]
        private static class ObjectDB_Awake_WeaponKnockbackTweaks_Patch
        {
            private static void Postfix(ObjectDB __instance)
            {
                ApplyWeaponKnockbackTweaks(__instance);
            }
        }

        [HarmonyPatch(typeof(ObjectDB), "CopyOtherDB")]
        private static class ObjectDB_CopyOtherDB_WeaponKnockbackTweaks_Patch
        {
            private static void Postfix(ObjectDB __instance)
            {
                ApplyWeaponKnockbackTweaks(__instance);
            }
        }

        [HarmonyPatch(typeof(SE_Demister), nameof(SE_Demister.Setup))]
        private static class SE_Demister_Setup_WisplightAutoRetract_Patch
        {
            /// <summary>
            /// Runs before Setup, so Setup reads the cleared message.
            /// </summary>
            private static void Prefix(SE_Demister __instance)
            {
                // The start message is cleared in every mode except LockedInPlace (the retracted ball).
                if (GetWisplightOutsideMistlandsBehavior() != WisplightOutsideMistlandsMode.LockedInPlace && __instance != null)
                {
                    __instance.m_startMessage = string.Empty;
                }
            }
        }

        [HarmonyPatch(typeof(SE_Demister), nameof(SE_Demister.UpdateStatusEffect))]
        private static class SE_Demister_UpdateStatusEffect_WisplightAutoRetract_Patch
        {
            /// <summary>
            /// When the override applies, returning false skips the game's own update; mode Off
            /// hides the ball and any other mode pins it to the chest.
            /// </summary>
            private static bool Prefix(SE_Demister __instance)
            {
                if (!ShouldOverrideWisplightBall(__instance))
                {
                    return true;
                }

                if (GetWisplightOutsideMistlandsBehavior() == WisplightOutsideMistlandsMode.Off)
                {
                    HideWisplightBall(__instance);
                }
                else
                {
                    PinWisplightBallToChest(__instance);
                }
                return false;
            }
        }
    }
}
