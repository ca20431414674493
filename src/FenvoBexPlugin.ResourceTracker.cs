/*
 * Tracks per-player resource totals from three sources and shows them in a panel opened from the
 * inventory screen: items dropped by drop tables a player hits count as Collected, local inventory
 * removals made during a usage context count as Used, and build-piece costs count as In Builds or
 * Used. Drop handling uses a list of pushed contexts searched newest-first, so nested drops find
 * the right player; usage relies on a depth counter plus a removal gate so each removal counts
 * once. Totals live in a session bound to a world/player file; a failed switch or save arms a 5
 * second retry delay that both paths respect. The panel is built lazily by the toggle, and its
 * search field and sortable header buttons call RefreshResourceTrackerPanel whenever they change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace FenvoBex
{
    public partial class FenvoBexPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Stackable items qualify on stack size alone; single-stack items qualify only when they
        /// are consumables or one of the two ammo kinds. A null item or missing shared data yields
        /// false. For example, arrows with a max stack of 100 return true at the size check without
        /// looking at the type, while a sword with max stack 1 falls through to the type test and
        /// returns false.
        /// </summary>
        private static bool ShouldTrackUsedItem(ItemDrop.ItemData item)
        {
            if (item?.m_shared == null)
            {
                return false;
            }

            if (item.m_shared.m_maxStackSize > 1)
            {
                return true;
            }

            return item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable ||
                   item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Ammo ||
                   item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.AmmoNonEquipable;
        }

        /// <summary>
        /// Resolution order is the drop prefab's name, then an ObjectDB lookup by shared name, then
        /// the cleaned shared name itself; a null item gives an empty string.
        /// </summary>
        private static string GetItemPrefabName(ItemDrop.ItemData item)
        {
            if (item == null)
            {
                return string.Empty;
            }

            if (item.m_dropPrefab != null)
            {
                return CleanPrefabName(item.m_dropPrefab.name);
            }

            // When the lookup fails, the shared name is cleaned and used directly instead of a
            // prefab name.
            return TryGetPrefabNameFromSharedName(item.m_shared?.m_name, out var mappedPrefabName)
                ? mappedPrefabName
                : CleanPrefabName(item.m_shared?.m_name);
        }

        /// <summary>
        /// Linear scan over every ObjectDB item, so the cost grows with the item count on each
        /// call. The first case-insensitive match wins, and prefabName stays empty whenever false
        /// is returned, including when ObjectDB is not yet available.
        /// </summary>
        private static bool TryGetPrefabNameFromSharedName(string sharedName, out string prefabName)
        {
            prefabName = string.Empty;
            if (string.IsNullOrWhiteSpace(sharedName) || ObjectDB.instance == null || ObjectDB.instance.m_items == null)
            {
                return false;
            }

            foreach (var itemPrefab in ObjectDB.instance.m_items)
            {
                var itemDrop = itemPrefab != null ? itemPrefab.GetComponent<ItemDrop>() : null;
                if (itemDrop?.m_itemData?.m_shared == null)
                {
                    continue;
                }

                if (string.Equals(itemDrop.m_itemData.m_shared.m_name, sharedName, StringComparison.OrdinalIgnoreCase))
                {
                    prefabName = CleanPrefabName(itemPrefab.name);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true only when the session is bound to the file for this world and player. A
        /// missing player or network instance gives a zero ID and therefore false, so callers skip
        /// tracking.
        /// </summary>
        private static bool EnsureResourceTrackerContext(Player player)
        {
            long playerId = player != null ? player.GetPlayerID() : 0L;
            long worldId = ZNet.instance != null ? ZNet.instance.GetWorldUID() : 0L;
            if (playerId == 0L || worldId == 0L)
            {
                return false;
            }

            string contextFileName = ResourceTracking.ResourceLedger.FileName(worldId, playerId);
            // Fast path: comparing the file name avoids switching the session again on every call
            // for the same world and player.
            if (string.Equals(s_resourceTrackerSession.ContextFileName, contextFileName, StringComparison.Ordinal))
            {
                return true;
            }

            // After a failure, no further switch is attempted until the retry time set by
            // ReportResourceTrackerStorageFailure passes; false is returned meanwhile.
            if (Time.realtimeSinceStartup < s_resourceTrackerNextStorageRetryTime)
            {
                return false;
            }

            if (!s_resourceTrackerSession.TrySwitch(worldId, playerId, out var error))
            {
                ReportResourceTrackerStorageFailure(error);
                return false;
            }

            // A successful switch clears the retry delay, then the panel is refreshed so it shows
            // the newly bound context.
            s_resourceTrackerNextStorageRetryTime = 0f;
            RefreshResourceTrackerPanel();
            return true;
        }

        /// <summary>
        /// force skips the retry-delay check but not the save itself. On failure the in-memory
        /// totals are kept and the delay is armed; on success it is cleared.
        /// </summary>
        private static void SaveResourceTrackerData(bool force = false)
        {
            if (!force && Time.realtimeSinceStartup < s_resourceTrackerNextStorageRetryTime)
            {
                return;
            }

            if (!s_resourceTrackerSession.TrySave(out var error))
            {
                ReportResourceTrackerStorageFailure(error);
                return;
            }

            s_resourceTrackerNextStorageRetryTime = 0f;
        }

        /// <summary>
        /// Arms a 5 second delay measured on realtimeSinceStartup; a failure at 100.0 s allows the
        /// next attempt at 105.0 s. A null error still arms the delay but logs nothing.
        /// </summary>
        private static void ReportResourceTrackerStorageFailure(Exception error)
        {
            s_resourceTrackerNextStorageRetryTime = Time.realtimeSinceStartup + 5f;
            if (error != null)
            {
                Log?.LogWarning("[FenvoBex] Resource tracker storage failed; current totals retained, retrying in 5s: " + error.Message);
            }
        }

        /// <summary>
        /// Saves only when the session reports unsaved changes; force is passed through to bypass
        /// the retry delay.
        /// </summary>
        private static void FlushResourceTrackerSave(bool force = false)
        {
            if (s_resourceTrackerSession.IsDirty)
            {
                SaveResourceTrackerData(force);
            }
        }

        /// <summary>
        /// Each call moves the save deadline to now plus the debounce interval, so a burst of
        /// changes keeps pushing it later instead of saving on every change.
        /// </summary>
        private static void MarkResourceTrackerDirty()
        {
            s_resourceTrackerNextSaveTime = Time.realtimeSinceStartup + ResourceTrackerSaveDebounceSeconds;
        }

        /// <summary>
        /// context is null when tracking is off, the table is null, the attacker is not a Player,
        /// or the player ID is zero. Callers hand the returned context to PopResourceDropContext,
        /// which ignores null.
        /// </summary>
        private static void PushResourceDropContext(DropTable dropTable, HitData hit, out ResourceDropContext context)
        {
            context = null;
            if (!IsResourceTrackerEnabled() || dropTable == null)
            {
                return;
            }

            var attacker = hit?.GetAttacker() as Player;
            var playerId = attacker != null ? attacker.GetPlayerID() : 0L;
            if (playerId == 0L)
            {
                return;
            }

            context = new ResourceDropContext
            {
                DropTable = dropTable,
                PlayerId = playerId
            };
            s_resourceDropContexts.Add(context);
        }

        /// <summary>
        /// Searches from the end and removes only the first reference-equal entry, so popping a
        /// nested context leaves the outer ones in place.
        /// </summary>
        private static void PopResourceDropContext(ResourceDropContext context)
        {
            if (context == null)
            {
                return;
            }

            for (var index = s_resourceDropContexts.Count - 1; index >= 0; index--)
            {
                if (s_resourceDropContexts[index] == context)
                {
                    s_resourceDropContexts.RemoveAt(index);
                    return;
                }
            }
        }

        /// <summary>
        /// Newest-first search: if the same DropTable was pushed more than once, the innermost
        /// context is returned. Returns null when none matches.
        /// </summary>
        private static ResourceDropContext FindResourceDropContext(DropTable dropTable)
        {
            for (var index = s_resourceDropContexts.Count - 1; index >= 0; index--)
            {
                var context = s_resourceDropContexts[index];
                if (context != null && context.DropTable == dropTable)
                {
                    return context;
                }
            }

            return null;
        }

        /// <summary>
        /// Sums stack sizes per cleaned prefab name so each item type yields a single Collected
        /// event. For example, drops of Wood x1, Wood x1 and a Resin stack of 3 produce Wood 2 and
        /// Resin 3. A stack of 0 or less still counts as 1, and names differing only by case merge
        /// into one key.
        /// </summary>
        private static void RecordDropListForContext(ResourceDropContext context, List<GameObject> drops)
        {
            if (context == null || drops == null || context.PlayerId == 0L)
            {
                return;
            }

            var aggregateDrops = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (var drop in drops)
            {
                var item = drop != null ? drop.GetComponent<ItemDrop>() : null;
                if (item?.m_itemData == null)
                {
                    continue;
                }

                var prefabName = CleanPrefabName(drop.name);
                var amount = Mathf.Max(1, item.m_itemData.m_stack);
                if (!aggregateDrops.ContainsKey(prefabName))
                {
                    aggregateDrops[prefabName] = 0;
                }

                aggregateDrops[prefabName] += amount;
            }

            foreach (var pair in aggregateDrops)
            {
                BroadcastResourceTrackerEvent(context.PlayerId, pair.Key, pair.Value, ResourceTracking.ResourceTrackerEventKind.Collected);
            }
        }

        /// <summary>
        /// Only the local player opens a usage context. The depth counter allows nesting, and state
        /// records whether this call incremented it so the matching pop decrements only in that
        /// case.
        /// </summary>
        private static void PushResourceTrackerUsageContext(Humanoid user, out bool state)
        {
            state = false;
            if (!IsResourceTrackerEnabled() || user == null || user != Player.m_localPlayer)
            {
                return;
            }

            s_resourceTrackerUsageContextDepth++;
            state = true;
        }

        private static void PopResourceTrackerUsageContext(bool state)
        {
            if (state)
            {
                // Clamped at zero so an unmatched pop cannot drive the depth negative.
                s_resourceTrackerUsageContextDepth = Math.Max(0, s_resourceTrackerUsageContextDepth - 1);
            }
        }

        private static bool IsResourceTrackerUsageContextActive()
        {
            return IsResourceTrackerEnabled() && s_resourceTrackerUsageContextDepth > 0;
        }

        private static bool IsLocalPlayerInventory(Inventory inventory)
        {
            var player = Player.m_localPlayer;
            return player != null && ReferenceEquals(inventory, player.GetInventory());
        }

        /// <summary>
        /// Requires an open usage context, no removal already held by the gate, and the local
        /// player's inventory. The gate check keeps a removal nested inside another tracked removal
        /// from counting twice.
        /// </summary>
        private static bool ShouldBeginInventoryRemoveTracking(Inventory inventory)
        {
            return IsResourceTrackerUsageContextActive() &&
                   !s_resourceTrackerRemovalGate.IsActive &&
                   IsLocalPlayerInventory(inventory);
        }

        /// <summary>
        /// Callers set state.Active beforehand; when it is false nothing happens. If the gate
        /// refuses entry, Scope is null and Active becomes false, so the later End call does
        /// nothing.
        /// </summary>
        private static void BeginInventoryRemoveTracking(ref ResourceTrackerInventoryRemoveState state)
        {
            if (!state.Active)
            {
                return;
            }

            state.Scope = s_resourceTrackerRemovalGate.TryEnter();
            state.Active = state.Scope != null;
        }

        /// <summary>
        /// Counts Used only when the scope completes and something was actually removed; the item
        /// name comes from state.PrefabName, which the caller fills in.
        /// </summary>
        private static void EndInventoryRemoveTracking(ResourceTrackerInventoryRemoveState state, int amountRemoved)
        {
            if (!state.Active || state.Scope == null || !state.Scope.TryComplete())
            {
                return;
            }

            if (amountRemoved > 0)
            {
                AddLocalResourceTrackerAmount(state.PrefabName, amountRemoved, ResourceTracking.ResourceTrackerEventKind.Used);
            }
        }

        /// <summary>
        /// sign scales only the In Builds figure for recoverable requirements; non-recoverable
        /// costs are reported as Used only when sign is positive, so a negative sign never reduces
        /// Used. Amounts use GetAmount(0). For example, 4 recoverable Wood plus 2 non-recoverable
        /// units give In Builds +4 and Used +2 with sign 1, but only In Builds −4 with sign −1.
        /// </summary>
        private static void SendBuildResourceTotals(Piece piece, long creatorId, int sign)
        {
            if (piece?.m_resources == null || creatorId == 0L)
            {
                return;
            }

            foreach (var requirement in piece.m_resources)
            {
                var resItem = requirement?.m_resItem;
                if (resItem == null)
                {
                    continue;
                }

                var amount = requirement.GetAmount(0);
                if (amount <= 0)
                {
                    continue;
                }

                var prefabName = CleanPrefabName(resItem.name);
                if (requirement.m_recover)
                {
                    BroadcastResourceTrackerEvent(creatorId, prefabName, amount * sign, ResourceTracking.ResourceTrackerEventKind.InBuilds);
                }
                else if (sign > 0)
                {
                    BroadcastResourceTrackerEvent(creatorId, prefabName, amount, ResourceTracking.ResourceTrackerEventKind.Used);
                }
            }
        }

        /// <summary>
        /// Moves each recoverable cost from In Builds to Used by sending −amount and +amount as a
        /// pair. Non-recoverable requirements are skipped; SendBuildResourceTotals already reports
        /// them as Used when its sign is positive.
        /// </summary>
        private static void SendBuildRecoverablesConsumed(Piece piece, long creatorId)
        {
            if (piece?.m_resources == null || creatorId == 0L)
            {
                return;
            }

            foreach (var requirement in piece.m_resources)
            {
                var resItem = requirement?.m_resItem;
                if (resItem == null || !requirement.m_recover)
                {
                    continue;
                }

                var amount = requirement.GetAmount(0);
                if (amount <= 0)
                {
                    continue;
                }

                var prefabName = CleanPrefabName(resItem.name);
                BroadcastResourceTrackerEvent(creatorId, prefabName, -amount, ResourceTracking.ResourceTrackerEventKind.InBuilds);
                BroadcastResourceTrackerEvent(creatorId, prefabName, amount, ResourceTracking.ResourceTrackerEventKind.Used);
            }
        }

        /// <summary>
        /// A piece counts only when tracking is enabled, its ZDO carries the flag set by
        /// MarkPieceResourceTracking, and its creator ID is non-zero; creatorId stays 0 on every
        /// false result.
        /// </summary>
        private static bool TryGetTrackedPieceCreator(Piece piece, out long creatorId)
        {
            creatorId = 0L;
            if (!IsResourceTrackerEnabled() || piece == null)
            {
                return false;
            }

            var zdo = piece.GetComponent<ZNetView>()?.GetZDO();
            if (zdo == null || !zdo.GetBool(ResourceTrackedPieceZdoKey, false))
            {
                return false;
            }

            creatorId = piece.GetCreator();
            return creatorId != 0L;
        }

        /// <summary>
        /// Stores the flag on the piece's ZDO rather than in a local collection; this does nothing
        /// when the piece has no ZNetView or ZDO.
        /// </summary>
        private static void MarkPieceResourceTracking(Piece piece)
        {
            var zdo = piece != null ? piece.GetComponent<ZNetView>()?.GetZDO() : null;
            if (zdo != null)
            {
                zdo.Set(ResourceTrackedPieceZdoKey, true);
            }
        }

        /// <summary>
        /// Sets the flag to false rather than removing it; TryGetTrackedPieceCreator treats false
        /// the same as an absent key.
        /// </summary>
        private static void ClearPieceResourceTracking(Piece piece)
        {
            var zdo = piece != null ? piece.GetComponent<ZNetView>()?.GetZDO() : null;
            if (zdo != null)
            {
                zdo.Set(ResourceTrackedPieceZdoKey, false);
            }
        }

        /// <summary>
        /// Safe to call repeatedly: it destroys an existing button when tracking is disabled,
        /// returns early when one already exists, and otherwise creates a single button. The button
        /// is anchored to the top-left of the inventory root, inset 18 units on each axis.
        /// </summary>
        private static void EnsureResourceTrackerButton(InventoryGui inventoryGui)
        {
            if (inventoryGui?.m_inventoryRoot == null)
            {
                return;
            }

            var inventoryRoot = inventoryGui.m_inventoryRoot;
            var existingButton = inventoryRoot.Find(ResourceTrackerButtonName);
            if (!IsResourceTrackerEnabled())
            {
                if (existingButton != null)
                {
                    Object.Destroy(existingButton.gameObject);
                }

                return;
            }

            if (existingButton != null)
            {
                return;
            }

            // Prefers the craft tab's text as the style template and falls back to GetTemplateText
            // when that tab is missing.
            var templateText = inventoryGui.m_tabCraft != null ? inventoryGui.m_tabCraft.GetComponentInChildren<TMP_Text>(true) : GetTemplateText(inventoryRoot);
            var button = CreateTextButton(inventoryRoot, ResourceTrackerButtonName, "Resource Tracker (Broken)", templateText, new Vector2(250f, 32f));
            var rect = button.GetComponent<RectTransform>();
            rect.anchorMin = new Vector2(0f, 1f);
            rect.anchorMax = new Vector2(0f, 1f);
            rect.pivot = new Vector2(0f, 1f);
            rect.anchoredPosition = new Vector2(18f, -18f);
            rect.sizeDelta = new Vector2(250f, 32f);
            // The listener captures this inventoryGui and templateText, so later clicks open the
            // panel with the same template.
            button.onClick.AddListener(() => ToggleResourceTrackerPanel(inventoryGui, templateText));
            SetLayerRecursive(button.gameObject, inventoryRoot.gameObject.layer);
        }

        /// <summary>
        /// A second click closes an open panel. Opening requires EnsureResourceTrackerContext to
        /// succeed, so during the storage retry delay the click does nothing.
        /// </summary>
        private static void ToggleResourceTrackerPanel(InventoryGui inventoryGui, TMP_Text templateText)
        {
            if (s_resourceTrackerPanel != null)
            {
                CloseResourceTrackerPanel();
                return;
            }

            if (!EnsureResourceTrackerContext(Player.m_localPlayer))
            {
                return;
            }

            var inventoryRoot = inventoryGui != null ? inventoryGui.m_inventoryRoot : null;
            if (inventoryRoot == null)
            {
                return;
            }

            var canvas = inventoryRoot.GetComponentInParent<Canvas>();
            // Parents the panel to the enclosing Canvas when there is one, otherwise to the root
            // transform, so it can cover the whole screen.
            var canvasTransform = canvas != null ? canvas.transform : inventoryRoot.root;
            s_resourceTrackerTemplateText = templateText ?? GetTemplateText(inventoryRoot);
            s_resourceTrackerPanel = CreateResourceTrackerPanel(canvasTransform, s_resourceTrackerTemplateText);
            SetLayerRecursive(s_resourceTrackerPanel, inventoryRoot.gameObject.layer);
            RefreshResourceTrackerPanel();
        }

        /// <summary>
        /// Builds a full-screen dimming overlay with a centered fixed-size window. SetAsLastSibling
        /// draws it above its siblings, and the window's VerticalLayoutGroup stacks header,
        /// toolbar, table and footer in the order they are created.
        /// </summary>
        private static GameObject CreateResourceTrackerPanel(Transform parent, TMP_Text templateText)
        {
            var panel = new GameObject(ResourceTrackerPanelName, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            panel.transform.SetParent(parent, false);
            panel.transform.SetAsLastSibling();
            var panelRect = panel.GetComponent<RectTransform>();
            panelRect.anchorMin = Vector2.zero;
            panelRect.anchorMax = Vector2.one;
            panelRect.offsetMin = Vector2.zero;
            panelRect.offsetMax = Vector2.zero;
            panel.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.45f);

            var window = new GameObject("Window", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(VerticalLayoutGroup));
            window.transform.SetParent(panel.transform, false);
            var windowRect = window.GetComponent<RectTransform>();
            windowRect.anchorMin = new Vector2(0.5f, 0.5f);
            windowRect.anchorMax = new Vector2(0.5f, 0.5f);
            windowRect.pivot = new Vector2(0.5f, 0.5f);
            windowRect.sizeDelta = new Vector2(ResourceTrackerPanelWidth, ResourceTrackerPanelHeight);
            windowRect.anchoredPosition = Vector2.zero;
            window.GetComponent<Image>().color = new Color(0.08f, 0.075f, 0.065f, 1f);

            var layout = window.GetComponent<VerticalLayoutGroup>();
            layout.padding = new RectOffset(18, 18, 16, 16);
            layout.spacing = 10f;
            layout.childControlWidth = true;
            layout.childControlHeight = true;
            layout.childForceExpandWidth = true;
            layout.childForceExpandHeight = false;

            CreateResourceTrackerHeader(window.transform, templateText, panel);
            CreateResourceTrackerToolbar(window.transform, templateText);
            CreateResourceTrackerTable(window.transform, templateText);
            CreateResourceTrackerFooter(window.transform, templateText);
            return panel;
        }

        /// <summary>
        /// Only the title takes flexible width, so the close button keeps its fixed size at the
        /// right edge of the row.
        /// </summary>
        private static void CreateResourceTrackerHeader(Transform parent, TMP_Text templateText, GameObject overlay)
        {
            var row = CreateLayoutRow(parent, "Header", 44f);
            AddLayout(CreateText(row.transform, "Title", ResourceTrackerTitle, templateText, 28f, TextAlignmentOptions.MidlineLeft).gameObject, -1f, 38f, 1f, -1f);
            var close = CreateTextButton(row.transform, "Close", "X", templateText, new Vector2(44f, 36f));
            close.onClick.AddListener(CloseResourceTrackerPanel);
        }

        /// <summary>
        /// The search field is stored in a static field so it outlives this method; its label keeps
        /// a fixed 70 width while the field takes the remaining space.
        /// </summary>
        private static void CreateResourceTrackerToolbar(Transform parent, TMP_Text templateText)
        {
            var row = CreateLayoutRow(parent, "Toolbar", 42f);
            row.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.05f);
            AddLayout(CreateText(row.transform, "SearchLabel", "Search", templateText, 18f, TextAlignmentOptions.MidlineLeft).gameObject, 70f, 34f, -1f, -1f);
            s_resourceTrackerSearchInput = CreateResourceTrackerSearchInput(row.transform, templateText);
            AddLayout(s_resourceTrackerSearchInput.gameObject, -1f, 34f, 1f, -1f);
        }

        /// <summary>
        /// A RectMask2D on the text area clips long input, and both text and placeholder stretch to
        /// fill it. Input is limited to a single line of 64 characters, and every change triggers a
        /// refresh.
        /// </summary>
        private static TMP_InputField CreateResourceTrackerSearchInput(Transform parent, TMP_Text templateText)
        {
            var inputRoot = new GameObject("SearchInput", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(TMP_InputField));
            inputRoot.transform.SetParent(parent, false);
            inputRoot.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.34f);

            var textArea = new GameObject("Text Area", typeof(RectTransform), typeof(RectMask2D));
            textArea.transform.SetParent(inputRoot.transform, false);
            var textAreaRect = textArea.GetComponent<RectTransform>();
            textAreaRect.anchorMin = Vector2.zero;
            textAreaRect.anchorMax = Vector2.one;
            textAreaRect.offsetMin = new Vector2(10f, 3f);
            textAreaRect.offsetMax = new Vector2(-10f, -3f);

            var text = CreateText(textArea.transform, "Text", string.Empty, templateText, 18f, TextAlignmentOptions.MidlineLeft);
            text.raycastTarget = true;
            text.overflowMode = TextOverflowModes.Overflow;
            text.textWrappingMode = TextWrappingModes.NoWrap;
            var textRect = text.rectTransform;
            textRect.anchorMin = Vector2.zero;
            textRect.anchorMax = Vector2.one;
            textRect.offsetMin = Vector2.zero;
            textRect.offsetMax = Vector2.zero;

            var placeholder = CreateText(textArea.transform, "Placeholder", "item name", templateText, 18f, TextAlignmentOptions.MidlineLeft);
            placeholder.color = new Color(0.75f, 0.75f, 0.75f, 0.55f);
            var placeholderRect = placeholder.rectTransform;
            placeholderRect.anchorMin = Vector2.zero;
            placeholderRect.anchorMax = Vector2.one;
            placeholderRect.offsetMin = Vector2.zero;
            placeholderRect.offsetMax = Vector2.zero;

            var input = inputRoot.GetComponent<TMP_InputField>();
            input.textViewport = textAreaRect;
            input.textComponent = text;
            input.placeholder = placeholder;
            input.lineType = TMP_InputField.LineType.SingleLine;
            input.characterLimit = 64;
            input.onValueChanged.AddListener(_ => RefreshResourceTrackerPanel());
            return input;
        }

        /// <summary>
        /// The header label list is cleared first so it only holds this panel's six labels. Only
        /// the Item column flexes; the numeric columns use fixed preferred widths.
        /// </summary>
        private static void CreateResourceTrackerTable(Transform parent, TMP_Text templateText)
        {
            var tableHeader = CreateLayoutRow(parent, "TableHeader", 34f);
            tableHeader.GetComponent<Image>().color = new Color(0.62f, 0.49f, 0.25f, 0.34f);
            s_resourceTrackerHeaderLabels.Clear();
            CreateResourceTrackerHeaderButton(tableHeader.transform, "Item", ResourceTrackerSortColumn.Item, templateText, 250f, 1f);
            CreateResourceTrackerHeaderButton(tableHeader.transform, "Collected", ResourceTrackerSortColumn.Collected, templateText, 105f, -1f);
            CreateResourceTrackerHeaderButton(tableHeader.transform, "Used", ResourceTrackerSortColumn.Used, templateText, 90f, -1f);
            CreateResourceTrackerHeaderButton(tableHeader.transform, "In Builds", ResourceTrackerSortColumn.InBuilds, templateText, 105f, -1f);
            CreateResourceTrackerHeaderButton(tableHeader.transform, "Net", ResourceTrackerSortColumn.Net, templateText, 90f, -1f);
            CreateResourceTrackerHeaderButton(tableHeader.transform, "Inventory", ResourceTrackerSortColumn.Inventory, templateText, 105f, -1f);

            var scrollRoot = new GameObject("Scroll", typeof(RectTransform), typeof(ScrollRect), typeof(LayoutElement));
            scrollRoot.transform.SetParent(parent, false);
            AddLayout(scrollRoot, -1f, -1f, -1f, 1f);

            var viewport = new GameObject("Viewport", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(Mask));
            viewport.transform.SetParent(scrollRoot.transform, false);
            var viewportRect = viewport.GetComponent<RectTransform>();
            viewportRect.anchorMin = Vector2.zero;
            viewportRect.anchorMax = Vector2.one;
            viewportRect.offsetMin = Vector2.zero;
            // The viewport stops 24 units short of the right edge so the content does not sit
            // under the scrollbar.
            viewportRect.offsetMax = new Vector2(-24f, 0f);
            viewport.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.14f);
            viewport.GetComponent<Mask>().showMaskGraphic = false;

            var rows = new GameObject("Rows", typeof(RectTransform), typeof(VerticalLayoutGroup), typeof(ContentSizeFitter));
            rows.transform.SetParent(viewport.transform, false);
            s_resourceTrackerRowsRoot = rows.GetComponent<RectTransform>();
            s_resourceTrackerRowsRoot.anchorMin = new Vector2(0f, 1f);
            s_resourceTrackerRowsRoot.anchorMax = new Vector2(1f, 1f);
            s_resourceTrackerRowsRoot.pivot = new Vector2(0.5f, 1f);
            s_resourceTrackerRowsRoot.offsetMin = new Vector2(6f, 0f);
            s_resourceTrackerRowsRoot.offsetMax = new Vector2(-6f, 0f);
            var rowsLayout = rows.GetComponent<VerticalLayoutGroup>();
            rowsLayout.spacing = 3f;
            rowsLayout.padding = new RectOffset(0, 4, 4, 4);
            rowsLayout.childControlWidth = true;
            rowsLayout.childControlHeight = true;
            rowsLayout.childForceExpandWidth = true;
            rowsLayout.childForceExpandHeight = false;
            // The rows container sizes itself to its preferred height, which gives the ScrollRect
            // a content height to scroll through.
            rows.GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            var scrollRect = scrollRoot.GetComponent<ScrollRect>();
            scrollRect.viewport = viewportRect;
            scrollRect.content = s_resourceTrackerRowsRoot;
            scrollRect.horizontal = false;
            scrollRect.vertical = true;
            scrollRect.movementType = ScrollRect.MovementType.Clamped;
            scrollRect.scrollSensitivity = ModOptionsScrollSensitivity;
            scrollRect.verticalScrollbar = CreateScrollbar(scrollRoot.transform);
            scrollRect.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.Permanent;
        }

        /// <summary>
        /// Spaces are removed from the object name, so "In Builds" becomes "InBuildsHeader".
        /// Clicking the active column reverses its direction; switching columns starts ascending
        /// only for Item and descending for the numeric columns. Labels are updated before the
        /// refresh so the arrow matches the new order.
        /// </summary>
        private static void CreateResourceTrackerHeaderButton(Transform parent, string text, ResourceTrackerSortColumn sortColumn, TMP_Text templateText, float preferredWidth, float flexibleWidth)
        {
            var button = CreateTextButton(parent, text.Replace(" ", "") + "Header", GetResourceTrackerHeaderText(text, sortColumn), templateText, new Vector2(preferredWidth, 28f));
            AddLayout(button.gameObject, preferredWidth, 28f, flexibleWidth, -1f);
            s_resourceTrackerHeaderLabels.Add(new ResourceTrackerHeaderLabel
            {
                Label = button.GetComponentInChildren<TMP_Text>(true),
                Text = text,
                Column = sortColumn
            });
            button.onClick.AddListener(() =>
            {
                if (s_resourceTrackerSortColumn == sortColumn)
                {
                    s_resourceTrackerSortAscending = !s_resourceTrackerSortAscending;
                }
                else
                {
                    s_resourceTrackerSortColumn = sortColumn;
                    s_resourceTrackerSortAscending = sortColumn == ResourceTrackerSortColumn.Item;
                }

                UpdateResourceTrackerHeaderLabels();
                RefreshResourceTrackerPanel();
            });
        }

        /// <summary>
        /// Only the active sort column gets a suffix: " ^" for ascending, " v" for descending. For
        /// example, Net sorted descending reads "Net v".
        /// </summary>
        private static string GetResourceTrackerHeaderText(string text, ResourceTrackerSortColumn sortColumn)
        {
            if (s_resourceTrackerSortColumn != sortColumn)
            {
                return text;
            }

            return text + (s_resourceTrackerSortAscending ? " ^" : " v");
        }

        /// <summary>
        /// Rewrites every stored header label after a sort change, skipping labels whose text
        /// component is missing.
        /// </summary>
        private static void UpdateResourceTrackerHeaderLabels()
        {
            foreach (var headerLabel in s_resourceTrackerHeaderLabels)
            {
                if (headerLabel.Label != null)
                {
                    headerLabel.Label.text = GetResourceTrackerHeaderText(headerLabel.Text, headerLabel.Column);
                }
            }
        }

        /// <summary>
        /// The reset button is passed to HandleResourceTrackerReset, and Done closes the panel the
        /// same way the header's X button does.
        /// </summary>
        private static void CreateResourceTrackerFooter(Transform parent, TMP_Text templateText)
        {
            var row = CreateLayoutRow(parent, "Footer", 42f);
            AddLayout(CreateText(row.transform, "Hint", "Collection starts when tree/log/mine drops are created. Build costs are tracked separately while recoverable pieces remain placed.", templateText, 16f, TextAlignmentOptions.MidlineLeft).gameObject, -1f, 34f, 1f, -1f);
            var reset = CreateTextButton(row.transform, "Reset", "Reset", templateText, new Vector2(120f, 34f));
            reset.onClick.AddListener(() => HandleResourceTrackerReset(reset));
            var done = CreateTextButton(row.transform, "Done", "Done", templateText, new Vector2(110f, 34f));
            done.onClick.AddListener(CloseResourceTrackerPanel);
        }
    }
}
