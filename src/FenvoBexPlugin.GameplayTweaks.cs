/*
 * Several gameplay adjustments that share the plugin's static state. The resource tracker panel
 * rebuilds its rows from the stored totals, filters them by the search box, sorts them by the
 * chosen column and clears the session only on a confirmed second click. A transpiler swaps reads
 * of WearNTear.m_supports for helper calls, so a container piece can hold a sign. Thrown spears
 * carry their thrower's identity in item custom data, through a pending context built from the
 * projectile. The stone oven hatch gets a new trigger radius and closes its door after a delay,
 * and a stuck non-distant teleport of the local player is logged and then force-ended.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Reflection.Emit;
using BepInEx;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using FenvoBex.ResourceTracking;

namespace FenvoBex
{
    public partial class FenvoBexPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Two-click reset. The first click arms a five-second window and shows "Confirm", and a
        /// click inside that window clears the session. For example, a click at t=100 arms until
        /// 105, so a click at 103 clears, but a click at 106 only re-arms until 111. Nothing
        /// happens if the tracker context can't be set up for the local player.
        /// </summary>
        private static void HandleResourceTrackerReset(Button resetButton)
        {
            if (!EnsureResourceTrackerContext(Player.m_localPlayer))
            {
                return;
            }

            // Inactive children are searched too. With no button the text is null and the label
            // updates are skipped.
            var resetText = resetButton != null ? resetButton.GetComponentInChildren<TMP_Text>(true) : null;
            if (Time.realtimeSinceStartup < s_resourceTrackerResetConfirmUntil)
            {
                s_resourceTrackerSession.Clear();
                MarkResourceTrackerDirty();
                SaveResourceTrackerData(false);
                // Zeroing the window makes the next click start a new confirm cycle instead of
                // clearing again.
                s_resourceTrackerResetConfirmUntil = 0f;
                if (resetText != null)
                {
                    resetText.text = "Reset";
                }

                // The label is restored before the rebuild, so the panel shows the cleared state
                // and the plain "Reset" caption together.
                RefreshResourceTrackerPanel();
                return;
            }

            s_resourceTrackerResetConfirmUntil = Time.realtimeSinceStartup + 5f;
            if (resetText != null)
            {
                resetText.text = "Confirm";
            }
        }

        /// <summary>
        /// Does nothing while the panel is closed, because CloseResourceTrackerPanel nulls the rows
        /// root. Otherwise every row is thrown away and the table is rebuilt from scratch, so it
        /// always reflects the current totals, filter and sort.
        /// </summary>
        private static void RefreshResourceTrackerPanel()
        {
            if (s_resourceTrackerRowsRoot == null)
            {
                return;
            }

            // Unity's Destroy is deferred to the end of the frame, so the child count doesn't
            // change inside this loop and every index stays valid.
            for (var i = s_resourceTrackerRowsRoot.childCount - 1; i >= 0; i--)
            {
                UnityEngine.Object.Destroy(s_resourceTrackerRowsRoot.GetChild(i).gameObject);
            }

            var rows = BuildResourceTrackerRows();
            if (rows.Count == 0)
            {
                // When no row passes the filter, a single placeholder text replaces the table, and
                // the method returns before the forced layout rebuild.
                AddLayout(CreateText(s_resourceTrackerRowsRoot, "Empty", "No tracked resources yet.", s_resourceTrackerTemplateText, 19f, TextAlignmentOptions.MidlineLeft).gameObject, -1f, 34f, 1f, -1f);
                return;
            }

            foreach (var row in rows)
            {
                CreateResourceTrackerRow(s_resourceTrackerRowsRoot, row, s_resourceTrackerTemplateText);
            }

            // Forces the layout now, so the new rows are sized and placed in this frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(s_resourceTrackerRowsRoot);
        }

        /// <summary>
        /// Builds one row per tracked prefab. Entries that are null or have zero collected, used
        /// and in-builds are skipped. Net is Collected - Used - InBuilds, so 120 collected, 30 used
        /// and 50 in builds give a net of 40. Inventory is read live from the local player, not
        /// from the totals.
        /// </summary>
        private static List<ResourceTrackerRow> BuildResourceTrackerRows()
        {
            var filter = s_resourceTrackerSearchInput != null ? s_resourceTrackerSearchInput.text : string.Empty;
            var rows = new List<ResourceTrackerRow>();
            foreach (var entry in s_resourceTrackerTotals.Entries)
            {
                var totals = entry.Value;
                if (totals == null || (totals.Collected == 0 && totals.Used == 0 && totals.InBuilds == 0))
                {
                    continue;
                }

                var displayName = GetResourceTrackerDisplayName(entry.Key);
                // A blank or whitespace-only filter keeps every row. Otherwise a case-insensitive
                // substring match in either the localized name or the prefab key keeps it.
                if (!string.IsNullOrWhiteSpace(filter)
                    && displayName.IndexOf(filter, StringComparison.OrdinalIgnoreCase) < 0
                    && entry.Key.IndexOf(filter, StringComparison.OrdinalIgnoreCase) < 0)
                {
                    continue;
                }

                var inventory = GetCurrentInventoryCount(entry.Key);
                var row = new ResourceTrackerRow
                {
                    PrefabName = entry.Key,
                    DisplayName = displayName,
                    Collected = totals.Collected,
                    Used = totals.Used,
                    InBuilds = totals.InBuilds,
                    Net = totals.Collected - totals.Used - totals.InBuilds,
                    Inventory = inventory
                };
                rows.Add(row);
            }

            // Sorts in place using the column and direction set in the shared sort fields.
            rows.Sort(CompareResourceTrackerRows);
            return rows;
        }

        /// <summary>
        /// Compares on the selected numeric column, or by display name (ignoring case) for any
        /// other column value. Descending order negates the result.
        /// </summary>
        private static int CompareResourceTrackerRows(ResourceTrackerRow left, ResourceTrackerRow right)
        {
            int result;
            switch (s_resourceTrackerSortColumn)
            {
                case ResourceTrackerSortColumn.Collected:
                    result = left.Collected.CompareTo(right.Collected);
                    break;
                case ResourceTrackerSortColumn.Used:
                    result = left.Used.CompareTo(right.Used);
                    break;
                case ResourceTrackerSortColumn.InBuilds:
                    result = left.InBuilds.CompareTo(right.InBuilds);
                    break;
                case ResourceTrackerSortColumn.Net:
                    result = left.Net.CompareTo(right.Net);
                    break;
                case ResourceTrackerSortColumn.Inventory:
                    result = left.Inventory.CompareTo(right.Inventory);
                    break;
                default:
                    result = string.Compare(left.DisplayName, right.DisplayName, StringComparison.OrdinalIgnoreCase);
                    break;
            }

            if (!s_resourceTrackerSortAscending)
            {
                result = -result;
            }

            // The tie-break runs after the negation, so equal values stay in ascending name order
            // in both directions. Two rows that both have Used=5, sorted descending by Used, still
            // list "Axe" before "Bow".
            if (result == 0)
            {
                result = string.Compare(left.DisplayName, right.DisplayName, StringComparison.OrdinalIgnoreCase);
            }

            return result;
        }

        /// <summary>
        /// One row with six cells. The name cell is the only one with flexible width 1, so it takes
        /// the spare space. The five number columns have fixed preferred widths and are
        /// right-aligned.
        /// </summary>
        private static void CreateResourceTrackerRow(Transform parent, ResourceTrackerRow row, TMP_Text templateText)
        {
            var rowObject = CreateLayoutRow(parent, "ResourceRow", 32f);
            // A nearly transparent white tint (alpha 0.045) as the row background.
            rowObject.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.045f);
            AddResourceTrackerCell(rowObject.transform, row.DisplayName, templateText, 250f, 1f, TextAlignmentOptions.MidlineLeft);
            AddResourceTrackerCell(rowObject.transform, FormatResourceTrackerNumber(row.Collected), templateText, 105f, -1f, TextAlignmentOptions.MidlineRight);
            AddResourceTrackerCell(rowObject.transform, FormatResourceTrackerNumber(row.Used), templateText, 90f, -1f, TextAlignmentOptions.MidlineRight);
            AddResourceTrackerCell(rowObject.transform, FormatResourceTrackerNumber(row.InBuilds), templateText, 105f, -1f, TextAlignmentOptions.MidlineRight);
            AddResourceTrackerCell(rowObject.transform, FormatResourceTrackerNumber(row.Net), templateText, 90f, -1f, TextAlignmentOptions.MidlineRight);
            // Inventory is formatted without group separators, unlike the four tracked columns
            // that go through FormatResourceTrackerNumber.
            AddResourceTrackerCell(rowObject.transform, row.Inventory.ToString(CultureInfo.InvariantCulture), templateText, 105f, -1f, TextAlignmentOptions.MidlineRight);
        }

        /// <summary>
        /// Each cell is a text at size 17 with a preferred height of 28. The flexible width passed
        /// in decides whether it stretches.
        /// </summary>
        private static void AddResourceTrackerCell(Transform parent, string text, TMP_Text templateText, float preferredWidth, float flexibleWidth, TextAlignmentOptions alignment)
        {
            var cell = CreateText(parent, "Cell", text, templateText, 17f, alignment);
            AddLayout(cell.gameObject, preferredWidth, 28f, flexibleWidth, -1f);
        }

        /// <summary>
        /// Resolves the prefab through ObjectDB, takes its ItemDrop shared name token and localizes
        /// it. Falls back to the raw prefab name if ObjectDB, the prefab, the ItemDrop, the name
        /// token or Localization is missing.
        /// </summary>
        private static string GetResourceTrackerDisplayName(string prefabName)
        {
            var prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(prefabName) : null;
            var itemDrop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            var itemName = itemDrop?.m_itemData?.m_shared?.m_name;
            if (string.IsNullOrWhiteSpace(itemName) || Localization.instance == null)
            {
                return prefabName;
            }

            return Localization.instance.Localize(itemName);
        }

        /// <summary>
        /// Returns 0 with no local player or when the name token can't be resolved. The count is
        /// matched by the shared item name token, not by the prefab name.
        /// </summary>
        private static int GetCurrentInventoryCount(string prefabName)
        {
            var player = Player.m_localPlayer;
            var prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(prefabName) : null;
            var itemDrop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            var itemName = itemDrop?.m_itemData?.m_shared?.m_name;
            if (player == null || string.IsNullOrWhiteSpace(itemName))
            {
                return 0;
            }

            return player.GetInventory().CountItems(itemName, -1, false);
        }

        /// <summary>
        /// Invariant N0 formatting: 1234567 becomes "1,234,567" and a net of -40 becomes "-40",
        /// with no decimals.
        /// </summary>
        private static string FormatResourceTrackerNumber(long value)
        {
            return value.ToString("N0", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Destroys the panel and nulls every reference, which makes later refreshes no-ops. It
        /// also clears the header label list and disarms any pending reset confirmation.
        /// </summary>
        private static void CloseResourceTrackerPanel()
        {
            if (s_resourceTrackerPanel != null)
            {
                Destroy(s_resourceTrackerPanel);
            }

            s_resourceTrackerPanel = null;
            s_resourceTrackerRowsRoot = null;
            s_resourceTrackerSearchInput = null;
            s_resourceTrackerTemplateText = null;
            s_resourceTrackerHeaderLabels.Clear();
            s_resourceTrackerResetConfirmUntil = 0f;
        }

        /// <summary>
        /// Visits every status effect template in ObjectDB. Effects that aren't SE_Cozy cast to
        /// null, and ApplyRestingDelay ignores them.
        /// </summary>
        private static void ApplyRestingDelayToTemplates(ObjectDB objectDb)
        {
            if (objectDb == null || objectDb.m_StatusEffects == null)
            {
                return;
            }

            foreach (var statusEffect in objectDb.m_StatusEffects)
            {
                ApplyRestingDelay(statusEffect as SE_Cozy);
            }
        }

        /// <summary>
        /// Only effects whose m_statusEffect is "Rested" are touched. The delay is set in both
        /// branches, so turning the feature off writes the vanilla delay back instead of leaving
        /// the changed value.
        /// </summary>
        private static void ApplyRestingDelay(SE_Cozy cozyEffect)
        {
            if (!IsRestingEffect(cozyEffect))
            {
                return;
            }

            cozyEffect.m_delay = IsFeatureEnabled(EnableRestingTweaks, true) ? RestingDelaySeconds : VanillaRestingDelaySeconds;
        }

        private static bool IsRestingEffect(SE_Cozy cozyEffect)
        {
            if (cozyEffect == null)
            {
                return false;
            }

            return cozyEffect.m_statusEffect == "Rested";
        }

        /// <summary>
        /// Replaces a read of m_supports during placement. A surface that already supports keeps
        /// doing so. Otherwise it counts as support only when the player's placement ghost has a
        /// Sign and the surface has both a Container and a Piece.
        /// </summary>
        private static bool CanSupportSignPlacement(WearNTear surface, Player player)
        {
            if (surface.m_supports)
            {
                return true;
            }

            var ghost = s_signPlacementGhost.Invoke(player);
            return ghost != null
                   && ghost.GetComponent<Sign>() != null
                   && surface.GetComponent<Container>() != null
                   && surface.GetComponent<Piece>() != null;
        }

        /// <summary>
        /// The same rule for a piece that already exists: supportedPiece is the piece being held
        /// up, checked for a Sign instead of the ghost.
        /// </summary>
        private static bool CanSupportAttachedSign(WearNTear surface, WearNTear supportedPiece)
        {
            return surface.m_supports
                   || (supportedPiece.GetComponent<Sign>() != null
                       && surface.GetComponent<Container>() != null
                       && surface.GetComponent<Piece>() != null);
        }

        /// <summary>
        /// Transpiler core. Each non-address load of m_supports becomes ldarg.0 followed by a call
        /// to the replacement. The WearNTear already on the stack stays as the first argument, and
        /// argument 0 of the patched method becomes the second. The bool the call returns takes the
        /// place of the field value.
        /// </summary>
        private static IEnumerable<CodeInstruction> RewriteSignSupportChecks(
            IEnumerable<CodeInstruction> instructions,
            MethodInfo replacement,
            int expectedMatches)
        {
            var supportsField = AccessTools.Field(typeof(WearNTear), nameof(WearNTear.m_supports));
            var rewritten = new List<CodeInstruction>();
            var matches = 0;

            foreach (var instruction in instructions)
            {
                if (!instruction.LoadsField(supportsField, false))
                {
                    rewritten.Add(instruction);
                    continue;
                }

                // The copy constructor keeps the original instruction's labels and exception
                // blocks, so branches that pointed at the field load now land on ldarg.0.
                rewritten.Add(new CodeInstruction(instruction)
                {
                    opcode = OpCodes.Ldarg_0,
                    operand = null
                });
                rewritten.Add(new CodeInstruction(OpCodes.Call, replacement));
                matches++;
            }

            // A different number of matches throws, which makes the patch fail instead of applying
            // a partial rewrite.
            if (matches != expectedMatches)
            {
                throw new InvalidOperationException($"Expected {expectedMatches} sign support checks; found {matches}");
            }

            return rewritten;
        }

        /// <summary>
        /// A depth counter rather than a flag, so nested entries and exits stay balanced. The
        /// context is active while the counter is above zero.
        /// </summary>
        private static bool IsInAutoPickupContext()
        {
            return s_autoPickupContextDepth > 0;
        }

        /// <summary>
        /// Prefers the cleaned drop-prefab name and falls back to the shared name token. A null
        /// item gives an empty string.
        /// </summary>
        private static string GetNormalizedItemName(ItemDrop.ItemData item)
        {
            if (item == null)
            {
                return string.Empty;
            }

            var prefabName = CleanPrefabName(item.m_dropPrefab != null ? item.m_dropPrefab.name : null);
            if (!string.IsNullOrWhiteSpace(prefabName))
            {
                return prefabName;
            }

            return item.m_shared?.m_name ?? string.Empty;
        }

        /// <summary>
        /// Spear detection is a case-insensitive search for "spear" in the normalized name.
        /// </summary>
        private static bool IsSpearItem(ItemDrop.ItemData item)
        {
            var itemName = GetNormalizedItemName(item);
            return item != null && itemName.IndexOf("spear", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Stores the identity only when the feature is on, the item is a spear and the identity
        /// isn't blank. The custom-data dictionary is created lazily, and an earlier thrower is
        /// overwritten.
        /// </summary>
        private static void SetThrownSpearThrowerIdentity(ItemDrop.ItemData item, string throwerIdentity)
        {
            if (!IsFeatureEnabled(EnableThrownSpearPickupProtection, true))
            {
                return;
            }

            if (!IsSpearItem(item) || string.IsNullOrWhiteSpace(throwerIdentity))
            {
                return;
            }

            if (item.m_customData == null)
            {
                item.m_customData = new Dictionary<string, string>();
            }

            item.m_customData[ThrownSpearThrowerIdentityDataKey] = throwerIdentity;
        }

        private static void ClearThrownSpearThrowerIdentity(ItemDrop.ItemData item)
        {
            if (item?.m_customData == null)
            {
                return;
            }

            item.m_customData.Remove(ThrownSpearThrowerIdentityDataKey);
        }

        /// <summary>
        /// True only when the key exists with a non-blank value. A stored blank value is still
        /// written to the out parameter, but the result is false.
        /// </summary>
        private static bool TryGetThrownSpearThrowerIdentity(ItemDrop.ItemData item, out string throwerIdentity)
        {
            throwerIdentity = null;
            return item?.m_customData != null
                   && item.m_customData.TryGetValue(ThrownSpearThrowerIdentityDataKey, out throwerIdentity)
                   && !string.IsNullOrWhiteSpace(throwerIdentity);
        }

        /// <summary>
        /// Accepts a Player, a Component on the player's object, or its GameObject, and returns
        /// null for anything else. Player is tested first because it is also a Component.
        /// </summary>
        private static Player TryResolvePlayerOwner(object owner)
        {
            if (owner == null)
            {
                return null;
            }

            if (owner is Player player)
            {
                return player;
            }

            if (owner is Component component)
            {
                return component.GetComponent<Player>();
            }

            if (owner is GameObject gameObject)
            {
                return gameObject.GetComponent<Player>();
            }

            return null;
        }

        /// <summary>
        /// Prefers "id:" plus the player ID from the reflected method, so ID 12345 gives
        /// "id:12345". Otherwise it uses "name:" plus the player name, then the hover name. The
        /// prefixes stop an ID and a name with the same text from matching. Reflected methods that
        /// weren't found are skipped through the null-conditional calls.
        /// </summary>
        private static bool TryGetPlayerIdentity(Player player, out string playerIdentity)
        {
            playerIdentity = null;
            if (player == null)
            {
                return false;
            }

            var playerIdValue = s_playerGetPlayerIdMethod?.Invoke(player, null);
            if (playerIdValue != null)
            {
                var playerId = Convert.ToString(playerIdValue, CultureInfo.InvariantCulture);
                if (!string.IsNullOrWhiteSpace(playerId))
                {
                    playerIdentity = "id:" + playerId;
                    return true;
                }
            }

            var playerName = s_playerGetPlayerNameMethod?.Invoke(player, null) as string;
            if (string.IsNullOrWhiteSpace(playerName))
            {
                playerName = s_characterGetHoverNameMethod?.Invoke(player, null) as string;
            }

            if (string.IsNullOrWhiteSpace(playerName))
            {
                return false;
            }

            playerIdentity = "name:" + playerName;
            return true;
        }

        /// <summary>
        /// Builds a context only for projectiles that respawn their item on hit and carry a spear,
        /// taken from m_spawnItem or else the reflected weapon field, with an owner that resolves
        /// to a player identity. The expected name lets TryTagPendingThrownSpearItem tag only the
        /// matching respawned item.
        /// </summary>
        private static bool TryCreatePendingThrownSpearContext(Projectile projectile, out PendingThrownSpearContext context)
        {
            context = default;

            if (!IsFeatureEnabled(EnableThrownSpearPickupProtection, true))
            {
                return false;
            }

            if (projectile == null || !projectile.m_respawnItemOnHit)
            {
                return false;
            }

            var item = projectile.m_spawnItem;
            if (item == null)
            {
                item = s_projectileWeaponField?.GetValue(projectile) as ItemDrop.ItemData;
            }

            if (!IsSpearItem(item))
            {
                return false;
            }

            if (!TryGetPlayerIdentity(TryResolvePlayerOwner(s_projectileOwnerField?.GetValue(projectile)), out var throwerIdentity))
            {
                return false;
            }

            context = new PendingThrownSpearContext
            {
                Active = true,
                ThrowerIdentity = throwerIdentity,
                ExpectedItemName = GetNormalizedItemName(item)
            };
            return true;
        }

        /// <summary>
        /// Tags an item while a pending context is active. An item whose normalized name differs
        /// from the expected name is left alone, but a blank expected name accepts any item.
        /// </summary>
        private static void TryTagPendingThrownSpearItem(ItemDrop.ItemData item)
        {
            if (!IsFeatureEnabled(EnableThrownSpearPickupProtection, true))
            {
                return;
            }

            if (!s_pendingThrownSpearContext.Active || item == null)
            {
                return;
            }

            var itemName = GetNormalizedItemName(item);
            if (!string.IsNullOrWhiteSpace(s_pendingThrownSpearContext.ExpectedItemName)
                && !string.Equals(itemName, s_pendingThrownSpearContext.ExpectedItemName, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            SetThrownSpearThrowerIdentity(item, s_pendingThrownSpearContext.ThrowerIdentity);
        }

        /// <summary>
        /// Changes the oven prefab's hatch trigger. Each missing piece (oven prefab, hatch state)
        /// is logged and stops the work, and the radius change is logged only when the value
        /// actually changes.
        /// </summary>
        private static void ConfigureStoneOvenDoorPrefab(ZNetScene scene)
        {
            if (!IsFeatureEnabled(EnableStoneOvenDoorTweaks, true))
            {
                return;
            }

            var ovenPrefab = scene?.GetPrefab(StoneOvenPrefabName);
            if (ovenPrefab == null)
            {
                Log?.LogWarning("[FenvoBex] Could not find 'piece_oven' in ZNetScene for oven door tweaks.");
                return;
            }

            var hatchState = FindStoneOvenHatchProximityState(ovenPrefab);
            if (hatchState == null)
            {
                Log?.LogWarning("[FenvoBex] Could not find 'HatchProxy' ProximityState on 'piece_oven'.");
                return;
            }

            if (!TryApplyStoneOvenDoorTriggerRadius(hatchState, out var oldRadius, out var targetRadius))
            {
                return;
            }

            if (!Mathf.Approximately(oldRadius, targetRadius))
            {
                Log?.LogInfo($"[FenvoBex] Stone oven door trigger radius {oldRadius:0.##} -> {targetRadius:0.##}.");
            }
        }

        /// <summary>
        /// The target radius is computed even when this fails, and oldRadius stays 0 when the hatch
        /// object has no SphereCollider.
        /// </summary>
        private static bool TryApplyStoneOvenDoorTriggerRadius(ProximityState state, out float oldRadius, out float targetRadius)
        {
            oldRadius = 0f;
            targetRadius = GetStoneOvenDoorTriggerRadius();
            var collider = state != null ? state.GetComponent<SphereCollider>() : null;
            if (collider == null)
            {
                return false;
            }

            oldRadius = collider.radius;
            collider.radius = targetRadius;
            return true;
        }

        /// <summary>
        /// Returns the first matching ProximityState, including ones on inactive children, or null.
        /// </summary>
        private static ProximityState FindStoneOvenHatchProximityState(GameObject ovenPrefab)
        {
            if (ovenPrefab == null)
            {
                return null;
            }

            foreach (var state in ovenPrefab.GetComponentsInChildren<ProximityState>(true))
            {
                if (IsStoneOvenHatchProximityState(state))
                {
                    return state;
                }
            }

            return null;
        }

        /// <summary>
        /// Needs three things: the object's cleaned name matches the hatch proxy name; if an
        /// animator is set, its object matches the doors name; and the object or one of its
        /// ancestors is named as the oven prefab. A state with no animator passes the second check.
        /// </summary>
        private static bool IsStoneOvenHatchProximityState(ProximityState state)
        {
            if (state == null || state.gameObject == null)
            {
                return false;
            }

            if (!string.Equals(CleanPrefabName(state.gameObject.name), StoneOvenHatchProxyName, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            var animatedObject = state.m_animator != null ? state.m_animator.gameObject : null;
            if (animatedObject != null && !string.Equals(CleanPrefabName(animatedObject.name), StoneOvenDoorsName, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            for (var current = state.transform; current != null; current = current.parent)
            {
                if (string.Equals(CleanPrefabName(current.gameObject.name), StoneOvenPrefabName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        private static bool ShouldDelayStoneOvenDoor(ProximityState state)
        {
            return IsFeatureEnabled(EnableStoneOvenDoorTweaks, true) && IsStoneOvenHatchProximityState(state);
        }

        /// <summary>
        /// With m_playerOnly off, any collider counts. Otherwise the collider's object needs a
        /// Character that is a player.
        /// </summary>
        private static bool IsAcceptedProximityCollider(ProximityState state, Collider collider)
        {
            if (state == null || collider == null)
            {
                return false;
            }

            if (!state.m_playerOnly)
            {
                return true;
            }

            var character = collider.GetComponent<Character>();
            return character != null && character.IsPlayer();
        }

        /// <summary>
        /// The key is the state's instance ID. The entry is removed before stopping, and the
        /// coroutine is stopped on the plugin instance that started it.
        /// </summary>
        private static void CancelStoneOvenDoorClose(ProximityState state)
        {
            if (state == null)
            {
                return;
            }

            var key = state.GetInstanceID();
            if (!s_stoneOvenDoorCloseCoroutines.TryGetValue(key, out var coroutine))
            {
                return;
            }

            s_stoneOvenDoorCloseCoroutines.Remove(key);
            if (Instance != null && coroutine != null)
            {
                Instance.StopCoroutine(coroutine);
            }
        }

        /// <summary>
        /// Keeps at most one pending close per state, so a second call while one is pending doesn't
        /// restart the timer. With a delay of zero or less, or no plugin instance, the door-close
        /// check runs at once.
        /// </summary>
        private static void ScheduleStoneOvenDoorClose(ProximityState state)
        {
            if (state == null)
            {
                return;
            }

            var key = state.GetInstanceID();
            if (s_stoneOvenDoorCloseCoroutines.ContainsKey(key))
            {
                return;
            }

            var delay = GetStoneOvenDoorCloseDelaySeconds();
            if (delay <= 0f || Instance == null)
            {
                CloseStoneOvenDoorIfStillEmpty(state);
                return;
            }

            s_stoneOvenDoorCloseCoroutines[key] = Instance.StartCoroutine(CloseStoneOvenDoorAfterDelay(state, key, delay));
        }

        /// <summary>
        /// WaitForSeconds runs on scaled game time. The key is removed before closing, so a later
        /// exit can schedule a new close.
        /// </summary>
        private static IEnumerator CloseStoneOvenDoorAfterDelay(ProximityState state, int key, float delay)
        {
            yield return new WaitForSeconds(delay);
            s_stoneOvenDoorCloseCoroutines.Remove(key);
            CloseStoneOvenDoorIfStillEmpty(state);
        }

        /// <summary>
        /// Closes only when the state's tracked collider list is empty and the animator's "near" is
        /// still true. It then clears "near" and plays the moving-away effect at the state's
        /// position.
        /// </summary>
        private static void CloseStoneOvenDoorIfStillEmpty(ProximityState state)
        {
            if (state == null || state.m_animator == null)
            {
                return;
            }

            var colliders = s_proximityStateNearRef.Invoke(state);
            if (colliders != null && colliders.Count > 0)
            {
                return;
            }

            if (!state.m_animator.GetBool("near"))
            {
                return;
            }

            state.m_animator.SetBool("near", false);
            state.m_movingAway.Create(state.transform.position, state.transform.rotation, null, 1f);
        }

        /// <summary>
        /// Resets all tracking unless the player is the local player and is teleporting. A new
        /// teleport starts when tracking is off, when the distant flag changes, when the timer goes
        /// backwards (8.0 dropping to 0.1), or when the target moves beyond the epsilon. Only
        /// non-distant teleports go on to the timed cleanup, log and recovery steps, and each step
        /// succeeds at most once per tracked teleport.
        /// </summary>
        private static void TrackLocalTeleportState(Player player)
        {
            if (player == null || player != Player.m_localPlayer || s_playerTeleportingRef.Invoke(player) == false)
            {
                ResetTrackedTeleportState();
                return;
            }

            // Reads the player's private teleport fields through ref accessors.
            var isDistantTeleport = s_playerDistantTeleportRef.Invoke(player);
            var teleportTimer = s_playerTeleportTimerRef.Invoke(player);
            var teleportTarget = s_playerTeleportTargetPosRef.Invoke(player);

            if (!s_trackingTeleportState
                || s_lastTrackedDistantTeleport != isDistantTeleport
                || teleportTimer < s_lastTrackedTeleportTimer
                || Vector3.Distance(teleportTarget, s_lastTrackedTeleportTarget) > TeleportTrackingPositionEpsilon)
            {
                BeginTrackedTeleportState(isDistantTeleport, teleportTimer, teleportTarget);
            }
            else
            {
                s_lastTrackedTeleportTimer = teleportTimer;
                s_lastTrackedTeleportTarget = teleportTarget;
            }

            if (isDistantTeleport)
            {
                return;
            }

            // The flag is set only on success, so a failed cleanup is tried again on later calls
            // past the threshold.
            if (!s_attemptedTrackedTeleportTransientSfxCleanup
                && teleportTimer >= NonDistantTeleportTransientSfxCleanupSeconds
                && TryCleanupTrackedTeleportTransientSfx(teleportTarget))
            {
                s_attemptedTrackedTeleportTransientSfxCleanup = true;
            }

            if (!s_loggedStuckTeleport && teleportTimer >= NonDistantTeleportStuckLogSeconds)
            {
                s_loggedStuckTeleport = true;
                LogStuckTeleport(player, teleportTimer, teleportTarget);
            }

            // Stores the result, so a recovery skipped or failed because the zone isn't loaded is
            // retried on a later call.
            if (!s_recoveredStuckTeleport && teleportTimer >= NonDistantTeleportRecoverySeconds)
            {
                s_recoveredStuckTeleport = TryRecoverStuckTeleport(player, teleportTimer, teleportTarget);
            }
        }

        /// <summary>
        /// Starting a teleport clears all three one-shot flags and records the values later calls
        /// compare against.
        /// </summary>
        private static void BeginTrackedTeleportState(bool isDistantTeleport, float teleportTimer, Vector3 teleportTarget)
        {
            s_trackingTeleportState = true;
            s_attemptedTrackedTeleportTransientSfxCleanup = false;
            s_loggedStuckTeleport = false;
            s_recoveredStuckTeleport = false;
            s_lastTrackedDistantTeleport = isDistantTeleport;
            s_lastTrackedTeleportTimer = teleportTimer;
            s_lastTrackedTeleportTarget = teleportTarget;
        }

        private static void ResetTrackedTeleportState()
        {
            s_trackingTeleportState = false;
            s_attemptedTrackedTeleportTransientSfxCleanup = false;
            s_loggedStuckTeleport = false;
            s_recoveredStuckTeleport = false;
            s_lastTrackedDistantTeleport = false;
            s_lastTrackedTeleportTimer = 0f;
            s_lastTrackedTeleportTarget = Vector3.zero;
        }

        /// <summary>
        /// Logs the target zone, whether it is loaded, whether the scene area is ready, and up to
        /// the capped number of missing objects, joined by " | ".
        /// </summary>
        private static void LogStuckTeleport(Player player, float teleportTimer, Vector3 teleportTarget)
        {
            var zone = ZoneSystem.GetZone(teleportTarget);
            var zoneLoaded = ZoneSystem.instance != null && ZoneSystem.instance.IsZoneLoaded(zone);
            var areaReady = ZNetScene.instance != null && ZNetScene.instance.IsAreaReady(teleportTarget);
            var missingEntries = CollectMissingTeleportObjects(zone);
            var missingSummary = missingEntries.Count > 0
                ? string.Join(" | ", missingEntries.ToArray())
                : "none logged";

            Log?.LogWarning(
                $"[FenvoBex] Non-distant teleport appears stuck after {teleportTimer:F1}s. " +
                $"target={teleportTarget} zone={zone} zoneLoaded={zoneLoaded} areaReady={areaReady} missing={missingEntries.Count}. " +
                $"Missing objects: {missingSummary}");
        }

        /// <summary>
        /// Checks again that the local player is still teleporting, and refuses while the target
        /// zone isn't loaded. Otherwise it ends the teleport by clearing the flag and the timer
        /// through the field refs, then calls the reflected cloth reset when that method was found.
        /// </summary>
        private static bool TryRecoverStuckTeleport(Player player, float teleportTimer, Vector3 teleportTarget)
        {
            if (player == null || player != Player.m_localPlayer || s_playerTeleportingRef.Invoke(player) == false)
            {
                return false;
            }

            var zone = ZoneSystem.GetZone(teleportTarget);
            var zoneLoaded = ZoneSystem.instance != null && ZoneSystem.instance.IsZoneLoaded(zone);
            if (!zoneLoaded)
            {
                Log?.LogWarning(
                    $"[FenvoBex] Non-distant teleport is still stuck after {teleportTimer:F1}s, " +
                    $"but target zone {zone} is not loaded yet. Skipping recovery.");
                return false;
            }

            s_playerTeleportingRef.Invoke(player) = false;
            s_playerTeleportTimerRef.Invoke(player) = 0f;
            s_playerResetClothMethod?.Invoke(player, null);

            Log?.LogWarning(
                $"[FenvoBex] Recovered stuck non-distant teleport after {teleportTimer:F1}s. " +
                $"target={teleportTarget} zone={zone}. This is a failsafe; see earlier missing-object log for root-cause clues.");
            return true;
        }

        /// <summary>
        /// Empty unless the zone is loaded and ZDOMan and ZNetScene exist. Lists sector ZDOs with a
        /// valid prefab but no scene instance, as "name@position [zdo]", using "hash:" plus the
        /// hash when the prefab is unknown. Stops once MaxLoggedMissingTeleportObjects entries are
        /// collected.
        /// </summary>
        private static List<string> CollectMissingTeleportObjects(Vector2s zone)
        {
            var entries = new List<string>();
            if (ZoneSystem.instance == null || !ZoneSystem.instance.IsZoneLoaded(zone))
            {
                return entries;
            }

            if (ZDOMan.instance == null || ZNetScene.instance == null)
            {
                return entries;
            }

            var sectorObjects = new List<ZDO>();
            ZDOMan.instance.FindSectorObjects(zone, new SimulationDistance(1, 0, true), sectorObjects, null);
            foreach (var zdo in sectorObjects)
            {
                if (zdo == null || !IsPrefabZdoValid(ZNetScene.instance, zdo))
                {
                    continue;
                }

                if (FindSceneInstance(ZNetScene.instance, zdo) != null)
                {
                    continue;
                }

                var prefabHash = zdo.GetPrefab();
                var prefab = ZNetScene.instance.GetPrefab(prefabHash);
                var prefabName = prefab != null ? CleanPrefabName(prefab.name) : $"hash:{prefabHash}";
                entries.Add($"{prefabName}@{zdo.GetPosition()} [{zdo}]");
                if (entries.Count >= MaxLoggedMissingTeleportObjects)
                {
                    break;
                }
            }

            return entries;
        }
    }
}
