/*
 * Gives custom hoes extra behaviour, makes the custom items resolvable and persistent, and adds a
 * hoe tab to the build menu. Placing a "_clear" path or mud road piece with a suitable hoe
 * equipped destroys nearby brush candidates, up to a per-hoe cap and at a stamina cost. Terrain
 * settings for the clear variants are written as their base script's hash. Prefab lookups, drops
 * and item loads are routed through the custom item helpers. The Dverger headlight is set up
 * whenever ObjectDB is filled and is attached to the helmet. HoemmerMenuTab shares its tab and its
 * remembered selections across the BuildUi patches.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace FenvoBex
{
    public partial class FenvoBexPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Runs after the original PlacePiece, so clearing only adds to a placement and never stops
        /// one.
        /// </summary>
        [HarmonyPatch(typeof(Player), "PlacePiece")]
        internal static class PathenShrubClearPatch
        {
            /// <summary>
            /// The field is read by reflection because it is private. The ghost's position at the
            /// time of the postfix becomes the clearing origin.
            /// </summary>
            private static readonly System.Reflection.FieldInfo s_placementGhostField =
                AccessTools.Field(typeof(Player), "m_placementGhost");

            /// <summary>
            /// Layers searched for clear candidates. Objects on other layers are never collected,
            /// whatever the radius.
            /// </summary>
            private static readonly int s_shrubMask = LayerMask.GetMask("Default", "Default_small",
                "piece", "piece_nonsolid", "static_solid");

            [HarmonyPostfix]
            private static void Postfix(Player __instance, Piece piece)
            {
                // Checked first so that a disabled feature costs no reflection, physics query or
                // logging.
                if (!IsFeatureEnabled(EnableCustomHoes, true))
                {
                    return;
                }

                if (!IsPathPiece(piece))
                {
                    return;
                }

                // A null or non-GameObject field value ends the clear silently.
                GameObject ghost = s_placementGhostField.GetValue(__instance) as GameObject;
                if (ghost == null)
                {
                    return;
                }

                // The equipped hoe decides both the clear prefab name and the cap. An empty name
                // or a cap of zero or less turns clearing off for that hoe, so an ordinary hoe
                // stops here.
                ItemDrop.ItemData equippedHoe = GetEquippedHoeItem(__instance);
                string clearPrefab = GetCustomHoePrefabName(equippedHoe);
                int maxTargets = GetCustomHoeClearTargetCap(equippedHoe);

                if (string.IsNullOrEmpty(clearPrefab) || maxTargets <= 0)
                {
                    return;
                }

                Vector3 origin = ghost.transform.position;

                // The search radius follows the placed piece's terrain radius, so wider path
                // pieces clear a wider area.
                float radius = GetTerrainRadius(piece.gameObject);

                List<ClearCandidate> candidates = CollectClearCandidates(origin, radius, s_shrubMask);

                if (candidates.Count == 0)
                {
                    Log?.LogInfo($"[FenvoBex] Clear attempt at {origin}: no candidate roots found.");
                    return;
                }

                // The full catalog is logged before filtering, so the log also shows candidates
                // the hoe is not allowed to clear.
                LogClearCatalog(origin, radius, equippedHoe, candidates);
                // The order of this list matters: when the cap is smaller than the count, only the
                // leading entries are destroyed.
                List<ClearCandidate> allowed = GetAllowedCandidatesOrdered(candidates, origin, equippedHoe);
                int destroyableCandidateCount = allowed.Count;

                ClearCandidate normalHitCandidate = null;
                ClearCandidate destroyCandidate = null;
                ClearCandidate fallbackCandidate = null;

                // One pass finds three choices: the first allowed candidate, the first with a hit
                // effect, and the first with a destroy effect. The feedback candidate prefers a
                // hit effect, then a destroy effect, then simply the first entry.
                foreach (ClearCandidate candidate in allowed)
                {
                    if (fallbackCandidate == null)
                    {
                        fallbackCandidate = candidate;
                    }

                    if (normalHitCandidate == null && HasEffects(candidate.HitEffect))
                    {
                        normalHitCandidate = candidate;
                    }

                    if (destroyCandidate == null && HasEffects(candidate.DestroyEffect))
                    {
                        destroyCandidate = candidate;
                    }
                }

                if (normalHitCandidate == null)
                {
                    normalHitCandidate = destroyCandidate;
                }

                if (normalHitCandidate == null)
                {
                    normalHitCandidate = fallbackCandidate;
                }

                // Candidates existed but none were allowed, so there is no stamina check, message
                // or effect.
                if (destroyableCandidateCount == 0)
                {
                    return;
                }

                // The cost is only checked here. It is charged later, and only if something was
                // actually cleared. A cost of zero or less skips the check entirely.
                float cost = GetCustomHoeExtraClearStaminaCost(equippedHoe);
                if (cost > 0f && !__instance.HaveStamina(cost))
                {
                    __instance.Message(MessageHud.MessageType.Center, "Not enough stamina to clear brush.");

                    // When stamina is short, one effect (flag false) plays on the chosen candidate
                    // as feedback and nothing is destroyed.
                    if (normalHitCandidate != null)
                    {
                        PlayCandidateEffect(normalHitCandidate, false, origin);
                    }

                    return;
                }

                int cleared = 0;
                // Example: a cap of 3 with 5 allowed candidates destroys entries 0 to 2. A failed
                // destroy still uses up its slot and is not replaced by a later candidate.
                int limit = Mathf.Min(maxTargets, allowed.Count);

                for (int i = 0; i < limit; i++)
                {
                    ClearCandidate candidate = allowed[i];
                    if (DestroyCandidate(__instance, equippedHoe, candidate))
                    {
                        cleared++;
                    }
                }

                // Stamina is charged once per placement, however many objects were cleared.
                if (cleared > 0)
                {
                    ApplyExtraClearStamina(__instance, equippedHoe);
                    Log?.LogInfo($"[FenvoBex] Cleared {cleared} brush object(s) at {origin} (radius {radius:F1}) using {clearPrefab}.");
                }
            }

            /// <summary>
            /// Names are compared after CleanPrefabName and without regard to case. They must end
            /// in "_clear" and start with "path" or "mud_road". For example, "path_v2_clear"
            /// passes, while "path_v2" and "paved_road_clear" do not.
            /// </summary>
            private static bool IsPathPiece(Piece piece)
            {
                if (piece == null)
                {
                    return false;
                }

                string cleanName = CleanPrefabName(piece.name);

                if (!cleanName.EndsWith("_clear", StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }

                return cleanName.StartsWith("path", StringComparison.OrdinalIgnoreCase)
                    || cleanName.StartsWith("mud_road", StringComparison.OrdinalIgnoreCase);
            }

        }

        /// <summary>
        /// Prefix on TerrainOp.Settings.Serialize. For the four clear variants it writes only the
        /// stable hash of the matching base name and skips the original. Every other prefab,
        /// including a null one, serializes normally.
        /// </summary>
        [HarmonyPatch(typeof(TerrainOp.Settings), "Serialize")]
        internal static class HoeTerrainSettingsSerializePatch
        {
            private static bool Prefix(ZPackage pkg, GameObject prefab)
            {
                if (prefab == null)
                {
                    return true;
                }

                string script;
                // The match is exact and case-sensitive on the cleaned name, unlike IsPathPiece. A
                // name such as "PATH_clear" therefore serializes normally.
                switch (CleanPrefabName(prefab.name))
                {
                    case "path_v2_clear":
                        script = "path_v2";
                        break;
                    case "mud_road_v2_clear":
                        script = "mud_road_v2";
                        break;
                    case "path_clear":
                        script = "path";
                        break;
                    case "mud_road_clear":
                        script = "mud_road";
                        break;
                    default:
                        return true;
                }

                // Only the hash goes into the package. For example, "mud_road_clear" writes the
                // hash of "mud_road". Returning false keeps the original from writing anything
                // more.
                pkg.Write(script.GetStableHashCode());
                return false;
            }
        }

        /// <summary>
        /// Data for one custom item. The GetPrefabNames patch reads RuntimePrefabName and
        /// SpawnAliases from it. The two delegates fetch the runtime prefab and make sure it is
        /// registered in the given ObjectDB and ZNetScene.
        /// </summary>
        private sealed class CustomItemDefinition
        {
            public string ItemId;
            public int PersistenceVersion;
            public string RuntimePrefabName;
            public string SurrogatePrefabName;
            public string DisplayName;
            public string LegacyPrefabMarkerValue;
            public string LegacyPieceTableName;
            public string[] SpawnAliases;
            public Func<GameObject> GetRuntimePrefab;
            public Action<ObjectDB, ZNetScene> EnsureRuntimePrefabAvailable;
        }

        /// <summary>
        /// Pairs an item with the drop prefab recorded as its original.
        /// </summary>
        private sealed class SavedCustomItemDropPrefabState
        {
            public ItemDrop.ItemData Item;
            public GameObject OriginalDropPrefab;
        }

        [HarmonyPatch(typeof(ZNetScene), "GetPrefab", new Type[] { typeof(string) })]
        public static class ZNetScene_GetPrefab_CustomItemAlias_Patch
        {
            // Passes a null ObjectDB. When the name resolves to a custom item prefab, that prefab
            // is returned and the normal lookup is skipped. Otherwise the original lookup runs
            // unchanged.
            private static bool Prefix(ZNetScene __instance, string name, ref GameObject __result)
            {
                GameObject resolved;
                if (!TryResolveCustomItemPrefab(null, __instance, name, out resolved))
                {
                    return true;
                }

                __result = resolved;
                return false;
            }
        }

        [HarmonyPatch(typeof(ZNetScene), "GetPrefabNames")]
        public static class ZNetScene_GetPrefabNames_CustomItemAlias_Patch
        {
            /// <summary>
            /// Adds each definition's runtime name and spawn aliases to the returned list. Contains
            /// checks keep the list free of duplicates, and null definitions are skipped.
            /// </summary>
            private static void Postfix(List<string> __result)
            {
                if (!IsFeatureEnabled(EnableCustomHoes, true))
                {
                    return;
                }

                if (__result == null)
                {
                    return;
                }

                foreach (CustomItemDefinition definition in s_customItemDefinitions)
                {
                    if (definition != null)
                    {
                        if (!__result.Contains(definition.RuntimePrefabName))
                        {
                            __result.Add(definition.RuntimePrefabName);
                        }

                        if (definition.SpawnAliases != null)
                        {
                            foreach (string alias in definition.SpawnAliases)
                            {
                                if (!__result.Contains(alias))
                                {
                                    __result.Add(alias);
                                }
                            }
                        }
                    }
                }
            }
        }

        [HarmonyPatch(typeof(ItemDrop), "DropItem", new Type[] { typeof(ItemDrop.ItemData), typeof(int), typeof(Vector3), typeof(Quaternion) })]
        public static class ItemDrop_DropItem_CustomItemSurrogate_Patch
        {
            // The item is passed by ref, so a non-null surrogate replaces what gets dropped. A
            // null result leaves the original item in place.
            private static void Prefix(ref ItemDrop.ItemData item)
            {
                ItemDrop.ItemData surrogate = CreateSurrogateWorldDropItem(item);
                if (surrogate != null)
                {
                    item = surrogate;
                }
            }
        }

        [HarmonyPatch]
        public static class ItemDrop_LoadFromZDO_CustomItemRepair_Patch
        {
            /// <summary>
            /// Harmony calls this to pick the LoadFromZDO overload taking (ItemData, ZDO, int), out
            /// of the other overloads.
            /// </summary>
            private static MethodBase TargetMethod()
            {
                return AccessTools.Method(typeof(ItemDrop), "LoadFromZDO", new Type[] { typeof(ItemDrop.ItemData), typeof(ZDO), typeof(int) });
            }

            /// <summary>
            /// Runs after the item's data is loaded from the ZDO, so normalization sees the saved
            /// values.
            /// </summary>
            private static void Postfix(ItemDrop.ItemData itemData)
            {
                NormalizeCustomItem(itemData);
            }
        }

        [HarmonyPatch(typeof(ObjectDB), "Awake")]
        private static class ObjectDB_Awake_DvergerHeadlight_Patch
        {
            /// <summary>
            /// Both Awake and CopyOtherDB are patched, so the headlight is configured on either
            /// path that fills an ObjectDB.
            /// </summary>
            private static void Postfix(ObjectDB __instance) { ConfigureDvergerHeadlight(__instance); }
        }

        [HarmonyPatch(typeof(ObjectDB), "CopyOtherDB")]
        private static class ObjectDB_CopyOtherDB_DvergerHeadlight_Patch
        {
            private static void Postfix(ObjectDB __instance) { ConfigureDvergerHeadlight(__instance); }
        }

        [HarmonyPatch(typeof(VisEquipment), "AttachArmor")]
        private static class VisEquipment_AttachArmor_DvergerHeadlight_Patch
        {
            /// <summary>
            /// Only the headlight's hash is handled, and only when a helmet transform exists. The
            /// reflected attach call puts it on the helmet, with a negative variant clamped to 0.
            /// The result holds the attached object, or is empty when the attach gives null, and
            /// the original AttachArmor is skipped.
            /// </summary>
            private static bool Prefix(VisEquipment __instance, int itemHash, int variant, int quality, ref List<GameObject> __result)
            {
                if (itemHash != s_dvergerHeadlightHash || __instance.m_helmet == null)
                {
                    return true;
                }

                GameObject attached = (GameObject)s_headlightAttachItem.Invoke(__instance,
                    new object[] { itemHash, variant < 0 ? 0 : variant, __instance.m_helmet, true, false, quality });
                __result = new List<GameObject>();
                if (attached != null)
                {
                    __result.Add(attached);
                }

                return false;
            }
        }

        /// <summary>
        /// A tagless piece list for the hoe tab. Its pieces come from the bronze hoe's build table,
        /// in that table's order.
        /// </summary>
        private sealed class HoemmerPieceList : IPieceList
        {
            public string DisplayName { get { return "$item_hoe"; } }
            public bool ShowTags { get { return false; } }
            public bool CanCustomizeTags { get { return false; } }
            public int TagCount { get { return 0; } }
            public int TagSeparatorIndex { get { return -1; } }

            public string GetTagDisplayName(int index) { return ""; }
            public int GetTagIdByIndex(int index) { return -1; }
            public void UpdateAvailableTags(PieceTable table) { }

            /// <summary>
            /// tagId is ignored. The list is empty when BronzeHoePrefab is null.
            /// </summary>
            public void GetAvailablePiecesWithTag(int tagId, PieceTable table, IList<Piece> resultOut)
            {
                PieceTable hoeTable = FenvoBexPlugin.BronzeHoePrefab?.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;
                if (hoeTable == null)
                {
                    return;
                }

                foreach (GameObject gameObject in hoeTable.m_pieces)
                {
                    if (gameObject == null || gameObject.name == "piece_groundtorch_wood_hoe")
                    {
                        continue;
                    }

                    Piece piece = gameObject.GetComponent<Piece>();
                    // Only pieces that the active table currently offers are listed. Null entries
                    // and the wood ground torch are skipped.
                    if (piece != null && table.m_availablePieces.Contains(piece))
                    {
                        resultOut.Add(piece);
                    }
                }
            }
        }

        /// <summary>
        /// Added to the BuildUi object. It owns the extra tab's button and state, and remembers the
        /// last piece picked from the hoe list and from the other lists.
        /// </summary>
        private sealed class HoemmerMenuTab : MonoBehaviour
        {
            /// <summary>
            /// This one instance is what IsHoeList compares against by reference.
            /// </summary>
            private readonly HoemmerPieceList pieces = new HoemmerPieceList();
            /// <summary>
            /// Snapshots of the original tabs' layout, taken before rearranging, so that detaching
            /// can put them back.
            /// </summary>
            private readonly List<TabRect> originalRects = new List<TabRect>();
            private Button button;
            private TabHandler.Tab tab;
            private LayoutGroup layout;
            private bool layoutWasEnabled, attached;
            private Player selectionOwner;
            private Piece lastBuildPiece, lastHoePiece;

            internal bool IsHoeList(IPieceList list)
            {
                return list == pieces;
            }

            /// <summary>
            /// The memory is cleared whenever the local player object changes. A selected piece
            /// counts as a hoe piece when the hoe table contains it and it is not the ground torch.
            /// Any other piece counts as a build piece.
            /// </summary>
            internal void RememberSelection()
            {
                Player player = Player.m_localPlayer;

                if (selectionOwner != player)
                {
                    selectionOwner = player;
                    lastBuildPiece = lastHoePiece = null;
                }

                Piece piece = player?.GetSelectedPiece();
                if (piece == null)
                {
                    return;
                }

                PieceTable table = FenvoBexPlugin.BronzeHoePrefab?.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;
                if (table != null && table.m_pieces.Contains(piece.gameObject) && piece.name != "piece_groundtorch_wood_hoe")
                {
                    lastHoePiece = piece;
                }
                else
                {
                    lastBuildPiece = piece;
                }
            }

            /// <summary>
            /// Selects the button of the piece remembered for this kind of list. Only active
            /// buttons are taken, and the first match wins.
            /// </summary>
            internal void FocusSelection(IPieceList list, List<BuildUiPieceButton> buttons)
            {
                Piece target = IsHoeList(list) ? lastHoePiece : lastBuildPiece;
                if (target == null)
                {
                    return;
                }

                foreach (BuildUiPieceButton pieceButton in buttons)
                {
                    if (pieceButton.Piece == target && pieceButton.gameObject.activeInHierarchy)
                    {
                        pieceButton.GetComponent<Button>().Select();
                        break;
                    }
                }
            }

            /// <summary>
            /// On the hoe list this closes the build UI. On any other list it switches to the hoe
            /// list.
            /// </summary>
            internal void Cycle(BuildUi ui, List<IPieceList> lists, int currentList)
            {
                if (IsHoeList(lists[currentList]))
                {
                    Hud.CloseBuildUi();
                }
                else
                {
                    ui.SelectPieceList(lists.IndexOf(pieces));
                }
            }

            /// <summary>
            /// Attaches only when enabled and not yet attached, and detaches only in the opposite
            /// case, so repeated calls with the same flag change nothing but the label.
            /// </summary>
            internal void Configure(BuildUi ui, bool enabled, List<IPieceList> lists,
                List<Button> buttons, RectTransform container, TabHandler handler)
            {
                if (enabled && !attached)
                {
                    // Taken before the hoe button is added, so the snapshot covers only the
                    // original tabs.
                    originalRects.Clear();
                    foreach (Button original in buttons)
                    {
                        originalRects.Add(new TabRect(original.transform as RectTransform));
                    }

                    // The layout group is disabled so that the manual positions below stick. Its
                    // earlier state is restored on detach.
                    layout = container.GetComponent<LayoutGroup>();
                    layoutWasEnabled = layout != null && layout.enabled;
                    if (layoutWasEnabled)
                    {
                        layout.enabled = false;
                    }

                    // The button is cloned from the first tab only once. A fresh onClick drops the
                    // cloned listeners, and the same button and Tab are reused on later attaches.
                    if (button == null)
                    {
                        button = Instantiate(buttons[0], container);
                        button.name = "FenvoBex_HoeTab";
                        button.onClick = new Button.ButtonClickedEvent();
                        button.onClick.AddListener(delegate
                        {
                            ui.SelectPieceList(lists.IndexOf(pieces));
                        });
                        tab = new TabHandler.Tab { m_button = button };
                    }

                    // Appended last to the lists, buttons and tabs alike, so the three stay
                    // index-aligned.
                    button.transform.SetAsLastSibling();
                    button.gameObject.SetActive(true);
                    lists.Add(pieces);
                    buttons.Add(button);
                    handler.m_tabs.Add(tab);

                    // The span runs from the left edge of the first original tab to the right edge
                    // of the last, in the container's local x.
                    TabRect first = originalRects[0], last = originalRects[originalRects.Count - 1];
                    float start = first.rect.localPosition.x + first.rect.rect.xMin;
                    float end = last.rect.localPosition.x + last.rect.rect.xMax;

                    // The gap is the space between the first two original tabs, clamped at zero.
                    // It is zero when there is only one tab.
                    float gap = originalRects.Count > 1
                        ? Mathf.Max(0f, originalRects[1].rect.localPosition.x + originalRects[1].rect.rect.xMin
                            - first.rect.localPosition.x - first.rect.rect.xMax)
                        : 0f;
                    // Example: start -300, end 300, gap 10, and 4 original tabs plus the hoe tab
                    // give (600 - 4*10) / 5 = 112 per button.
                    float width = (end - start - (gap * (buttons.Count - 1))) / buttons.Count;
                    for (int i = 0; i < buttons.Count; i++)
                    {
                        RectTransform rect = buttons[i].transform as RectTransform;
                        // The vertical anchors and offsets come from the first tab. Both
                        // horizontal anchors are 0, so x is measured from the container's left
                        // edge.
                        rect.anchorMin = new Vector2(0f, first.min.y);
                        rect.anchorMax = new Vector2(0f, first.max.y);
                        rect.offsetMin = first.offsetMin;
                        rect.offsetMax = last.offsetMax;
                        rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
                        // start - xMin converts the span start to that left-edge frame. Continuing
                        // the example, button i sits at 300 + i*122, shifted by 56 for a 0.5
                        // pivot.
                        rect.anchoredPosition = new Vector2(start - container.rect.xMin + (i * (width + gap))
                            + (width * rect.pivot.x), rect.anchoredPosition.y);
                    }

                    attached = true;
                }
                else if (!enabled && attached)
                {
                    // Detaching undoes the attach: it removes the list, button and tab, hides the
                    // button, restores every original rect and puts back the layout group's
                    // enabled state.
                    lists.Remove(pieces);
                    buttons.Remove(button);
                    handler.m_tabs.Remove(tab);
                    button.gameObject.SetActive(false);
                    foreach (TabRect original in originalRects)
                    {
                        original.Restore();
                    }

                    if (layout != null)
                    {
                        layout.enabled = layoutWasEnabled;
                    }

                    attached = false;
                }

                // Inactive children are included, and the text is localized again on every call
                // while attached.
                if (attached)
                {
                    foreach (TMP_Text label in button.GetComponentsInChildren<TMP_Text>(true))
                    {
                        label.text = Localization.instance.Localize("$item_hoe");
                    }
                }
            }

            /// <summary>
            /// Stores anchors and offsets, which together fully fix a RectTransform's rect, so
            /// Restore puts a tab back exactly.
            /// </summary>
            private sealed class TabRect
            {
                internal RectTransform rect;
                internal Vector2 min, max, offsetMin, offsetMax;
                internal TabRect(RectTransform rect)
                {
                    this.rect = rect;
                    min = rect.anchorMin;
                    max = rect.anchorMax;
                    offsetMin = rect.offsetMin;
                    offsetMax = rect.offsetMax;
                }
                internal void Restore()
                {
                    rect.anchorMin = min;
                    rect.anchorMax = max;
                    rect.offsetMin = offsetMin;
                    rect.offsetMax = offsetMax;
                }
            }
        }

        [HarmonyPatch(typeof(BuildUi), "OpenBuildMenu")]
        private static class BuildUi_OpenBuildMenu_HoemmerTab_Patch
        {
            private static void Prefix(BuildUi __instance, List<IPieceList> ___m_pieceLists,
                List<Button> ___m_tabButtons, RectTransform ___m_tabContainer, TabHandler ___m_tabHandler,
                ref int ___m_currentPieceList, ref int ___m_currentTagId, PieceTable ___m_currentBuildTool,
                GUIFramework.GuiInputField ___m_searchField)
            {
                // The component is added only for the Hoemmer tool. Once it exists, it is
                // configured on every open, so the tab is removed when another tool opens the
                // menu.
                bool isHoemmerTool = IsHoemmerBuildTool();
                HoemmerMenuTab tabConfiguration = __instance.GetComponent<HoemmerMenuTab>();
                if (tabConfiguration == null && isHoemmerTool)
                {
                    tabConfiguration = __instance.gameObject.AddComponent<HoemmerMenuTab>();
                }

                if (tabConfiguration != null)
                {
                    tabConfiguration.Configure(__instance, isHoemmerTool, ___m_pieceLists,
                        ___m_tabButtons, ___m_tabContainer, ___m_tabHandler);
                }

                if (isHoemmerTool)
                {
                    // The selection is remembered before any reset. The list index, tag and search
                    // are reset when the UI is inactive or the build tool has changed.
                    tabConfiguration.RememberSelection();
                    if (!__instance.gameObject.activeSelf
                        || ___m_currentBuildTool != Player.m_localPlayer.GetBuildTool())
                    {
                        ___m_currentPieceList = 0;
                        ___m_currentTagId = -1;
                        ___m_searchField.SetTextWithoutNotify("");
                    }

                    ZInput.ResetButtonStatus("BuildMenu");
                }

                // Detaching can shrink the list. For example, an index of 4 with only 4 lists
                // falls back to 0.
                if (___m_currentPieceList >= ___m_pieceLists.Count)
                {
                    ___m_currentPieceList = 0;
                }
            }

            private static void Postfix(BuildUi __instance, List<IPieceList> ___m_pieceLists,
                List<BuildUiPieceButton> ___m_pieceButtons, int ___m_currentPieceList)
            {
                if (IsHoemmerBuildTool())
                {
                    // Runs after the menu is built, so the piece buttons exist to select.
                    __instance.GetComponent<HoemmerMenuTab>()?.FocusSelection(
                        ___m_pieceLists[___m_currentPieceList], ___m_pieceButtons);
                }
            }
        }

        [HarmonyPatch(typeof(BuildUi), "SelectPieceList")]
        private static class BuildUi_SelectPieceList_HoemmerSelection_Patch
        {
            private static void Prefix(BuildUi __instance, int tabIndex, List<IPieceList> ___m_pieceLists,
                int ___m_currentPieceList, GUIFramework.GuiInputField ___m_searchField)
            {
                HoemmerMenuTab tabConfiguration = __instance.GetComponent<HoemmerMenuTab>();
                // The search text is cleared only when moving between the hoe list and a non-hoe
                // list. Switching within the same kind keeps it.
                if (IsHoemmerBuildTool() && tabConfiguration != null
                    && tabConfiguration.IsHoeList(___m_pieceLists[tabIndex])
                        != tabConfiguration.IsHoeList(___m_pieceLists[___m_currentPieceList]))
                {
                    ___m_searchField.SetTextWithoutNotify("");
                }
            }

            private static void Postfix(BuildUi __instance, List<IPieceList> ___m_pieceLists,
                List<BuildUiPieceButton> ___m_pieceButtons, int ___m_currentPieceList)
            {
                if (IsHoemmerBuildTool())
                {
                    // Runs after the switch, so the remembered piece for the new list kind gets
                    // focus.
                    __instance.GetComponent<HoemmerMenuTab>()?.FocusSelection(
                        ___m_pieceLists[___m_currentPieceList], ___m_pieceButtons);
                }
            }
        }

        [HarmonyPatch(typeof(BuildUi), "OnSelectPiece")]
        private static class BuildUi_OnSelectPiece_HoemmerSelection_Patch
        {
            private static void Postfix(BuildUi __instance)
            {
                if (IsHoemmerBuildTool())
                {
                    // Records each pick, so reopening the menu or switching lists can focus it
                    // again.
                    __instance.GetComponent<HoemmerMenuTab>()?.RememberSelection();
                }
            }
        }
    }
}
