/*
 * Maps inventory items to custom item definitions and keeps those items pointing at their live
 * runtime prefabs. It finds an item's definition by trying, in order, the markers in its custom
 * data, its drop prefab name, its shared display name and its build piece table name. Around a
 * save, each custom item's drop prefab is swapped to a surrogate prefab and swapped back
 * afterwards, and the two calls must be made as a pair. It also builds the Hoemmer prefab and its
 * forge recipe from the Hammer, turns pickable and plant timers into short growth labels, and
 * prunes invalid entries from the scene's tracked instance map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using UnityEngine;

namespace FenvoBex {
    public partial class FenvoBexPlugin : BaseUnityPlugin {
        /// <summary>
        /// Builds a case-insensitive lookup of definitions by id. Null definitions and blank ids
        /// are skipped. When two definitions share an id, ignoring case, the later one in the list
        /// wins because the indexer overwrites.
        /// </summary>
        private static Dictionary<string, CustomItemDefinition> BuildCustomItemsById() {
            var definitionsById = new Dictionary<string, CustomItemDefinition>(StringComparer.OrdinalIgnoreCase);
            foreach (var definition in s_customItemDefinitions) {
                if (definition != null && !string.IsNullOrWhiteSpace(definition.ItemId)) {
                    definitionsById[definition.ItemId] = definition;
                }
            }

            return definitionsById;
        }

        /// <summary>
        /// With a scene, only the flint hoe prefab is ensured, through the scene path. Without one,
        /// the custom hoe prefabs are ensured through the given ObjectDB, or through the global
        /// instance when none is passed. Nothing happens while the custom hoe feature is off.
        /// </summary>
        private static void EnsureFlintHoeCustomItemPrefabAvailable(ObjectDB objectDB, ZNetScene scene) {
            if (!IsFeatureEnabled(EnableCustomHoes)) {
                return;
            }

            if (scene != null) {
                ZNetScene_Awake_Patch.EnsureFlintHoePrefab(scene);
            } else {
                ObjectDB_Awake_Patch.EnsureCustomHoePrefabsAvailable(objectDB ?? ObjectDB.instance);
            }
        }

        /// <summary>
        /// Follows the same scene-or-ObjectDB fallback as the flint hoe method, but the scene path
        /// ensures only the bronze hoe prefab.
        /// </summary>
        private static void EnsureBronzeHoeCustomItemPrefabAvailable(ObjectDB objectDB, ZNetScene scene) {
            if (!IsFeatureEnabled(EnableCustomHoes)) {
                return;
            }

            if (scene != null) {
                ZNetScene_Awake_Patch.EnsureBronzeHoePrefab(scene);
            } else {
                ObjectDB_Awake_Patch.EnsureCustomHoePrefabsAvailable(objectDB ?? ObjectDB.instance);
            }
        }

        /// <summary>
        /// Blank ids return false before the dictionary is touched, which also keeps a null key
        /// away from TryGetValue, where it would throw.
        /// </summary>
        private static bool TryGetCustomItemDefinitionById(string itemId, out CustomItemDefinition definition) {
            definition = null;
            return !string.IsNullOrWhiteSpace(itemId) &&
                   s_customItemsById.TryGetValue(itemId, out definition);
        }

        /// <summary>
        /// Cleans the value stored under the legacy hoe prefab key and returns the first
        /// definition, in list order, whose legacy marker matches it ignoring case. Definitions
        /// without a legacy marker can never match.
        /// </summary>
        private static bool TryGetCustomItemDefinitionByLegacyMarker(Dictionary<string, string> customData, out CustomItemDefinition definition) {
            definition = null;
            if (customData == null || !customData.TryGetValue(CustomHoePrefabDataKey, out var markerValue)) {
                return false;
            }

            var cleanedMarkerValue = CleanPrefabName(markerValue);
            foreach (var candidate in s_customItemDefinitions) {
                if (candidate == null || string.IsNullOrWhiteSpace(candidate.LegacyPrefabMarkerValue)) {
                    continue;
                }

                if (string.Equals(cleanedMarkerValue, candidate.LegacyPrefabMarkerValue, StringComparison.OrdinalIgnoreCase)) {
                    definition = candidate;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The current id marker takes priority. If it is absent or names an unknown id, the legacy
        /// marker is tried instead, so items that carry only the older key still resolve.
        /// </summary>
        private static bool TryGetCustomItemDefinitionByMarkers(Dictionary<string, string> customData, out CustomItemDefinition definition) {
            definition = null;
            if (customData != null &&
                customData.TryGetValue(CustomItemIdDataKey, out var itemIdMarkerValue) &&
                TryGetCustomItemDefinitionById(itemIdMarkerValue, out definition)) {
                return true;
            }

            return TryGetCustomItemDefinitionByLegacyMarker(customData, out definition);
        }

        /// <summary>
        /// Compares the cleaned drop prefab name with each definition's RuntimePrefabName, ignoring
        /// case. The first match in list order wins, and a name that is blank after cleaning
        /// matches nothing.
        /// </summary>
        private static bool TryGetCustomItemDefinitionByRuntimePrefabName(string prefabName, out CustomItemDefinition definition) {
            definition = null;
            var cleanedName = CleanPrefabName(prefabName);
            if (string.IsNullOrWhiteSpace(cleanedName)) {
                return false;
            }

            foreach (var candidate in s_customItemDefinitions) {
                if (candidate == null) {
                    continue;
                }

                if (string.Equals(cleanedName, candidate.RuntimePrefabName, StringComparison.OrdinalIgnoreCase)) {
                    definition = candidate;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The display name is compared as given, without CleanPrefabName, so it has to equal the
        /// definition's DisplayName apart from case.
        /// </summary>
        private static bool TryGetCustomItemDefinitionByDisplayName(string displayName, out CustomItemDefinition definition) {
            definition = null;
            if (string.IsNullOrWhiteSpace(displayName)) {
                return false;
            }

            foreach (var candidate in s_customItemDefinitions) {
                if (candidate == null) {
                    continue;
                }

                if (string.Equals(displayName, candidate.DisplayName, StringComparison.OrdinalIgnoreCase)) {
                    definition = candidate;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Matches the name of the item's build piece table object against LegacyPieceTableName.
        /// Definitions with no legacy table name are skipped.
        /// </summary>
        private static bool TryGetCustomItemDefinitionByPieceTableName(string pieceTableName, out CustomItemDefinition definition) {
            definition = null;
            if (string.IsNullOrWhiteSpace(pieceTableName)) {
                return false;
            }

            foreach (var candidate in s_customItemDefinitions) {
                if (candidate == null || string.IsNullOrWhiteSpace(candidate.LegacyPieceTableName)) {
                    continue;
                }

                if (string.Equals(pieceTableName, candidate.LegacyPieceTableName, StringComparison.OrdinalIgnoreCase)) {
                    definition = candidate;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The first lookup that succeeds decides the result, so an item whose markers name a
        /// definition resolves to it even when its prefab or shared data currently point elsewhere.
        /// A null m_shared skips the display name and piece table checks.
        /// </summary>
        private static bool TryGetCustomItemDefinition(ItemDrop.ItemData item, out CustomItemDefinition definition) {
            definition = null;
            if (item == null) {
                return false;
            }

            if (TryGetCustomItemDefinitionByMarkers(item.m_customData, out definition)) {
                return true;
            }

            if (TryGetCustomItemDefinitionByRuntimePrefabName(item.m_dropPrefab?.name, out definition)) {
                return true;
            }

            if (item.m_shared != null) {
                if (TryGetCustomItemDefinitionByDisplayName(item.m_shared.m_name, out definition)) {
                    return true;
                }

                if (TryGetCustomItemDefinitionByPieceTableName(item.m_shared.m_buildPieces?.gameObject?.name, out definition)) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True only when the id marker equals this definition's id, ignoring case. A legacy marker
        /// alone does not count, so NormalizeCustomItem reports such items as having had a marker
        /// added.
        /// </summary>
        private static bool HasCurrentCustomItemMarker(Dictionary<string, string> customData, CustomItemDefinition definition) {
            return definition != null &&
                   customData != null &&
                   customData.TryGetValue(CustomItemIdDataKey, out var markerValue) &&
                   string.Equals(markerValue, definition.ItemId, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Overwrites the id and persistence version markers and creates the custom data dictionary
        /// if it is missing. The legacy key is written only when the definition has a legacy value,
        /// so any existing legacy entry is otherwise left as it is.
        /// </summary>
        private static void ApplyCustomItemMarkers(ItemDrop.ItemData item, CustomItemDefinition definition) {
            if (item == null || definition == null) {
                return;
            }

            if (item.m_customData == null) {
                item.m_customData = new Dictionary<string, string>();
            }

            item.m_customData[CustomItemIdDataKey] = definition.ItemId;
            item.m_customData[CustomItemPersistenceVersionDataKey] = definition.PersistenceVersion.ToString();
            if (!string.IsNullOrWhiteSpace(definition.LegacyPrefabMarkerValue)) {
                item.m_customData[CustomHoePrefabDataKey] = definition.LegacyPrefabMarkerValue;
            }
        }

        /// <summary>
        /// The item can resolve through any of the lookups in TryGetCustomItemDefinition. Only the
        /// resolved definition's ItemId is compared, ignoring case.
        /// </summary>
        private static bool IsRegisteredCustomItem(ItemDrop.ItemData item, string itemId) {
            return TryGetCustomItemDefinition(item, out var definition) &&
                   string.Equals(definition.ItemId, itemId, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Resolves the item first, then accepts a match on either the runtime prefab name or the
        /// display name. The arguments are not cleaned before they are compared.
        /// </summary>
        private static bool MatchesRegisteredCustomItem(ItemDrop.ItemData item, string prefabName, string displayName) {
            if (!TryGetCustomItemDefinition(item, out var definition)) {
                return false;
            }

            return string.Equals(definition.RuntimePrefabName, prefabName, StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(definition.DisplayName, displayName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Searches the ObjectDB item prefabs first and the scene prefabs second. Returns null when
        /// the definition has no surrogate name, when neither instance exists, or when the name is
        /// not found.
        /// </summary>
        private static GameObject GetSurrogatePrefab(CustomItemDefinition definition) {
            if (definition == null || string.IsNullOrWhiteSpace(definition.SurrogatePrefabName)) {
                return null;
            }

            var objectDB = ObjectDB.instance;
            if (objectDB != null) {
                var objectPrefab = objectDB.GetItemPrefab(definition.SurrogatePrefabName);
                if (objectPrefab != null) {
                    return objectPrefab;
                }
            }

            var scene = ZNetScene.instance;
            return scene != null ? scene.GetPrefab(definition.SurrogatePrefabName) : null;
        }

        /// <summary>
        /// Resolves the definition and normalizes the item with it. Returns false for items that
        /// are not custom items and leaves them unchanged.
        /// </summary>
        private static bool NormalizeCustomItem(ItemDrop.ItemData item) {
            if (!IsFeatureEnabled(EnableCustomHoes)) {
                return false;
            }

            return TryGetCustomItemDefinition(item, out var definition) && NormalizeCustomItem(item, definition);
        }

        private static bool NormalizeCustomItem(ItemDrop.ItemData item, CustomItemDefinition definition) {
            if (!IsFeatureEnabled(EnableCustomHoes)) {
                return false;
            }

            if (item == null || definition == null) {
                return false;
            }

            // Both delegates are optional. If GetRuntimePrefab is missing, runtimePrefab stays
            // null and the method returns false before changing the item.
            definition.EnsureRuntimePrefabAvailable?.Invoke(ObjectDB.instance, ZNetScene.instance);
            var runtimePrefab = definition.GetRuntimePrefab?.Invoke();
            var runtimeItemDrop = runtimePrefab != null ? runtimePrefab.GetComponent<ItemDrop>() : null;
            var runtimeShared = runtimeItemDrop?.m_itemData?.m_shared;
            // On failure the item is left untouched, markers included.
            if (runtimePrefab == null || runtimeItemDrop == null || runtimeShared == null) {
                return false;
            }

            // These three flags are captured before the assignments below so the log line can
            // report what actually changed.
            var hadMarker = HasCurrentCustomItemMarker(item.m_customData, definition);
            var restoredDropPrefab = item.m_dropPrefab != runtimePrefab;
            var restoredShared = !ReferenceEquals(item.m_shared, runtimeShared);

            // The item takes the runtime prefab and the same shared data reference the prefab's
            // ItemDrop holds, so its stats follow the live prefab.
            item.m_dropPrefab = runtimePrefab;
            item.m_shared = runtimeShared;
            ApplyCustomItemMarkers(item, definition);

            // Logs only when something changed. Normalizing an item that is already correct is
            // silent but still returns true.
            if (restoredDropPrefab || restoredShared || !hadMarker) {
                Log?.LogInfo($"[FenvoBex] Normalized custom item '{definition.DisplayName}' (restoredPrefab={restoredDropPrefab}, restoredShared={restoredShared}, addedMarker={!hadMarker}).");
            }

            return true;
        }

        /// <summary>
        /// Normalizes every item in the inventory. Items with no definition are left as they are,
        /// and the individual results are ignored.
        /// </summary>
        private static void RepairCustomItemInventory(Inventory inventory) {
            if (inventory == null) {
                return;
            }

            foreach (var item in inventory.GetAllItems()) {
                NormalizeCustomItem(item);
            }
        }

        /// <summary>
        /// Always returns a list, empty when the feature is off or the inventory is null. Each
        /// custom item is normalized and marked, then its drop prefab is replaced by the surrogate.
        /// The original prefab is recorded so RestoreCustomItemInventoryAfterSave can put it back
        /// after the save.
        /// </summary>
        private static List<SavedCustomItemDropPrefabState> PrepareCustomItemInventoryForSave(Inventory inventory) {
            var savedStates = new List<SavedCustomItemDropPrefabState>();
            if (!IsFeatureEnabled(EnableCustomHoes)) {
                return savedStates;
            }

            if (inventory == null) {
                return savedStates;
            }

            foreach (var item in inventory.GetAllItems()) {
                if (!TryGetCustomItemDefinition(item, out var definition)) {
                    continue;
                }

                NormalizeCustomItem(item, definition);
                // The markers are applied even when NormalizeCustomItem returned false, for
                // example because the runtime prefab is unavailable, so the saved data still
                // identifies the item.
                ApplyCustomItemMarkers(item, definition);

                var surrogatePrefab = GetSurrogatePrefab(definition);
                // Items without a surrogate, or already on it, are neither recorded nor changed,
                // so restoring them later cannot overwrite anything.
                if (surrogatePrefab == null || item.m_dropPrefab == surrogatePrefab) {
                    continue;
                }

                savedStates.Add(new SavedCustomItemDropPrefabState {
                    Item = item,
                    OriginalDropPrefab = item.m_dropPrefab,
                });

                item.m_dropPrefab = surrogatePrefab;
            }

            return savedStates;
        }

        /// <summary>
        /// Puts each recorded item's drop prefab back to the stored value, whatever it was. Entries
        /// without an item are skipped.
        /// </summary>
        private static void RestoreCustomItemInventoryAfterSave(List<SavedCustomItemDropPrefabState> savedStates) {
            if (savedStates == null || savedStates.Count == 0) {
                return;
            }

            foreach (var state in savedStates) {
                if (state?.Item == null) {
                    continue;
                }

                state.Item.m_dropPrefab = state.OriginalDropPrefab;
            }
        }

        /// <summary>
        /// Maps a serialized name and its custom data to a runtime prefab name, trying the markers
        /// first and then treating the name as an alias. The runtime prefab is ensured before its
        /// name is returned. A definition with a blank runtime name yields false.
        /// </summary>
        private static bool TryResolveSerializedCustomItemRuntimePrefab(string name, Dictionary<string, string> customData, out string resolvedName) {
            resolvedName = null;
            if (!IsFeatureEnabled(EnableCustomHoes)) {
                return false;
            }

            if (!TryGetCustomItemDefinitionByMarkers(customData, out var definition) &&
                !TryGetCustomItemDefinitionByAlias(name, out definition)) {
                return false;
            }

            definition.EnsureRuntimePrefabAvailable?.Invoke(ObjectDB.instance, ZNetScene.instance);
            resolvedName = definition.RuntimePrefabName;
            return !string.IsNullOrWhiteSpace(resolvedName);
        }

        /// <summary>
        /// Compares the cleaned name with the id, runtime prefab name, display name and legacy
        /// marker, then with each spawn alias. The first definition in list order that matches any
        /// of them wins, so a name shared by two definitions resolves to the earlier one.
        /// </summary>
        private static bool TryGetCustomItemDefinitionByAlias(string name, out CustomItemDefinition definition) {
            definition = null;
            var cleanedName = CleanPrefabName(name);
            if (string.IsNullOrWhiteSpace(cleanedName)) {
                return false;
            }

            foreach (var candidate in s_customItemDefinitions) {
                if (candidate == null) {
                    continue;
                }

                if (string.Equals(cleanedName, candidate.ItemId, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(cleanedName, candidate.RuntimePrefabName, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(cleanedName, candidate.DisplayName, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(cleanedName, candidate.LegacyPrefabMarkerValue, StringComparison.OrdinalIgnoreCase)) {
                    definition = candidate;
                    return true;
                }

                if (candidate.SpawnAliases != null) {
                    foreach (var spawnAlias in candidate.SpawnAliases) {
                        if (string.Equals(cleanedName, spawnAlias, StringComparison.OrdinalIgnoreCase)) {
                            definition = candidate;
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Resolves the name by alias only, not by markers. The ObjectDB and scene that are passed
        /// in take precedence over the global instances, both when ensuring the prefab and when it
        /// is returned.
        /// </summary>
        private static bool TryResolveCustomItemPrefab(ObjectDB objectDB, ZNetScene scene, string name, out GameObject prefab) {
            prefab = null;
            if (!IsFeatureEnabled(EnableCustomHoes)) {
                return false;
            }

            if (!TryGetCustomItemDefinitionByAlias(name, out var definition)) {
                return false;
            }

            definition.EnsureRuntimePrefabAvailable?.Invoke(objectDB ?? ObjectDB.instance, scene ?? ZNetScene.instance);
            prefab = definition.GetRuntimePrefab?.Invoke();
            return prefab != null;
        }

        /// <summary>
        /// Every change is made on a clone, and the clone is what gets normalized and marked.
        /// Returns null when the feature is off, the item is not custom, normalization fails or no
        /// surrogate prefab exists.
        /// </summary>
        private static ItemDrop.ItemData CreateSurrogateWorldDropItem(ItemDrop.ItemData item) {
            if (!IsFeatureEnabled(EnableCustomHoes)) {
                return null;
            }

            if (!TryGetCustomItemDefinition(item, out var definition)) {
                return null;
            }

            var clonedItem = item.Clone();
            if (!NormalizeCustomItem(clonedItem, definition)) {
                return null;
            }

            var surrogatePrefab = GetSurrogatePrefab(definition);
            if (surrogatePrefab == null) {
                return null;
            }

            // The drop prefab is set to the surrogate after normalization, because normalization
            // would otherwise overwrite it with the runtime prefab.
            clonedItem.m_dropPrefab = surrogatePrefab;
            ApplyCustomItemMarkers(clonedItem, definition);
            return clonedItem;
        }

        /// <summary>
        /// Changes the item type on the headlight prefab's shared data to Utility. Nothing happens
        /// when the ObjectDB, the prefab or its ItemDrop data is missing.
        /// </summary>
        private static void ConfigureDvergerHeadlight(ObjectDB objectDb) {
            var itemDrop = objectDb?.GetItemPrefab(DvergerHeadlightPrefabName)?.GetComponent<ItemDrop>();
            if (itemDrop?.m_itemData?.m_shared != null) {
                itemDrop.m_itemData.m_shared.m_itemType = ItemDrop.ItemData.ItemType.Utility;
            }
        }

        private static bool IsHoemmerItem(ItemDrop.ItemData item) => IsRegisteredCustomItem(item, HoemmerItemId);

        /// <summary>
        /// The prefab is created once from the Hammer, looked up in the ObjectDB first and then in
        /// the scene. Its name, stats, icon and piece table are applied again on every call.
        /// Nothing happens when no Hammer prefab with an ItemDrop is found.
        /// </summary>
        private static void EnsureHoemmerPrefab(ObjectDB objectDB, ZNetScene scene) {
            if (!IsFeatureEnabled(EnableCustomHoes)) {
                return;
            }

            objectDB = objectDB ?? ObjectDB.instance;
            var sourcePrefab = objectDB?.GetItemPrefab("Hammer") ?? scene?.GetPrefab("Hammer");
            var source = sourcePrefab?.GetComponent<ItemDrop>();
            if (source == null) {
                return;
            }

            if (HoemmerPrefab == null) {
                HoemmerPrefab = ObjectDB_Awake_Patch.CreateDetachedCustomHoePrefab(sourcePrefab, HoemmerPrefabName);
            }

            var item = HoemmerPrefab.GetComponent<ItemDrop>();
            item.m_itemData.m_dropPrefab = HoemmerPrefab;
            item.m_itemData.m_shared.m_name = HoemmerDisplayName;
            // Both durability values are the Hammer's plus 100. For example, a source with 100 max
            // durability and 50 per level gives 200 and 150.
            item.m_itemData.m_shared.m_maxDurability = source.m_itemData.m_shared.m_maxDurability + 100f;
            item.m_itemData.m_shared.m_durabilityPerLevel = source.m_itemData.m_shared.m_durabilityPerLevel + 100f;
            // The prefab's current durability is refilled to the maximum for its level each time
            // this runs.
            item.m_itemData.m_durability = item.m_itemData.GetMaxDurability();
            item.m_itemData.m_shared.m_description = "An iron hammer and hoe in one. Build, repair, shape terrain, and clear brush, dead logs and stumps.";

            // The icon is loaded once from Icons/hoe/hoemmer.png beside the plugin assembly and
            // cached in a static field. If the file is missing, no icon is assigned and the icons
            // carried over from the clone stay.
            if (s_hoemmerIcon == null) {
                var iconPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Icons", "hoe", "hoemmer.png");
                if (File.Exists(iconPath)) {
                    var texture = ZNetScene_Awake_Patch.LoadTextureFromPng(iconPath);
                    texture.wrapMode = TextureWrapMode.Clamp;
                    texture.filterMode = FilterMode.Bilinear;
                    s_hoemmerIcon = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f);
                    s_hoemmerIcon.name = "hoemmer";
                }
            }

            if (s_hoemmerIcon != null) {
                item.m_itemData.m_shared.m_icons = new[] { s_hoemmerIcon };
            }

            // Merges the Hammer's pieces into the Hoemmer's own piece table, and the bronze hoe's
            // pieces as well when that prefab already exists. Nulls, pieces already in the table
            // and piece_groundtorch_wood_hoe are skipped. The Contains check keeps repeated calls
            // from adding duplicates.
            var buildPieces = ObjectDB_Awake_Patch.EnsureDetachedClonedPieceTable(source, item, "Hoemmer_PieceTable");
            // This is null until the bronze hoe prefab has been built. In that case only the
            // Hammer's pieces are merged, so the bronze hoe must be set up first for its pieces to
            // appear.
            var bronzeBuildPieces = BronzeHoePrefab?.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;
            if (buildPieces != null) {
                foreach (var piece in source.m_itemData.m_shared.m_buildPieces.m_pieces.Concat(bronzeBuildPieces != null ? (IEnumerable<GameObject>)bronzeBuildPieces.m_pieces : Enumerable.Empty<GameObject>())) {
                    if (piece != null && piece.name != "piece_groundtorch_wood_hoe" && !buildPieces.m_pieces.Contains(piece)) {
                        buildPieces.m_pieces.Add(piece);
                    }
                }
            }

            // Parks the prefab as a hidden clone and then registers it with the scene that was
            // passed in.
            ZNetScene_Awake_Patch.ParkCloneAsHiddenPrefab(HoemmerPrefab);
            ZNetScene_Awake_Patch.RegisterPrefabWithScene(scene, HoemmerPrefab);
        }

        /// <summary>
        /// The prefab is added to the ObjectDB item list only once, and the ObjectDB is refreshed
        /// on every call before the recipe is set up.
        /// </summary>
        private static void EnsureHoemmerRegistered(ObjectDB objectDB, ZNetScene scene) {
            EnsureHoemmerPrefab(objectDB, scene);
            if (objectDB == null || HoemmerPrefab == null) {
                return;
            }

            if (!objectDB.m_items.Contains(HoemmerPrefab)) {
                objectDB.m_items.Add(HoemmerPrefab);
            }
            ObjectDB_Awake_Patch.RefreshObjectDB(objectDB);

            // Takes the first Hammer recipe that is not marked as upgrade-only as the template.
            var recipe = objectDB.m_recipes.FirstOrDefault(r => r != null && r.m_item != null && r.m_item.name == "Hammer" && !r.m_noCraftOnlyUpgrade);
            // The forge station is taken from any existing recipe whose station is named "forge",
            // with the scene's forge prefab as the fallback.
            var craftingStation = objectDB.m_recipes.Select(r => r?.m_craftingStation).FirstOrDefault(s => s != null && s.name == "forge") ?? scene?.GetPrefab("forge")?.GetComponent<CraftingStation>();
            var wood = objectDB.GetItemPrefab("Wood")?.GetComponent<ItemDrop>();
            var iron = objectDB.GetItemPrefab("Iron")?.GetComponent<ItemDrop>();
            // If any input is missing, the item stays registered without a recipe.
            if (recipe == null || craftingStation == null || wood == null || iron == null) {
                return;
            }

            // Reuses the recipe named Recipe_Hoemmer when it already exists, so repeated calls
            // update it instead of adding copies.
            var hoemmerRecipe = objectDB.m_recipes.FirstOrDefault(r => r != null && r.name == "Recipe_Hoemmer");
            if (hoemmerRecipe == null) {
                hoemmerRecipe = UnityEngine.Object.Instantiate(recipe);
                hoemmerRecipe.name = "Recipe_Hoemmer";
                objectDB.m_recipes.Add(hoemmerRecipe);
            }

            hoemmerRecipe.m_item = HoemmerPrefab.GetComponent<ItemDrop>();
            hoemmerRecipe.m_enabled = true;
            hoemmerRecipe.m_noCraftOnlyUpgrade = false;
            hoemmerRecipe.m_craftingStation = craftingStation;
            hoemmerRecipe.m_repairStation = craftingStation;
            hoemmerRecipe.m_minStationLevel = 1;
            // Stone becomes Iron with an amount of 2, Wood gets an amount of 5, and other
            // resources keep their amounts. Wood is matched by reference and Stone by name. For
            // example, a template of Wood 3 and Stone 2 becomes Wood 5 and Iron 2, with the
            // per-level amounts and flags copied unchanged.
            hoemmerRecipe.m_resources = recipe.m_resources.Select(requirement => new Piece.Requirement
            {
                m_resItem = requirement.m_resItem.name == "Stone" ? iron : requirement.m_resItem,
                m_amount = requirement.m_resItem == wood ? 5 : requirement.m_resItem.name == "Stone" ? 2 : requirement.m_amount,
                m_amountPerLevel = requirement.m_amountPerLevel,
                m_extraAmountOnlyOneIngredient = requirement.m_extraAmountOnlyOneIngredient,
                m_upgraderResource = requirement.m_upgraderResource,
                m_recover = requirement.m_recover
            }).ToArray();
        }

        /// <summary>
        /// Compares, by reference, the piece table returned by the local player's GetBuildTool with
        /// the Hoemmer's piece table. Returns false when there is no local player, the feature is
        /// off or the Hoemmer has not been built.
        /// </summary>
        private static bool IsHoemmerBuildTool() {
            var currentBuildPieces = Player.m_localPlayer?.GetBuildTool();
            return IsFeatureEnabled(EnableCustomHoes) &&
                   currentBuildPieces != null &&
                   currentBuildPieces == HoemmerPrefab?.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;
        }

        /// <summary>
        /// Reads the respawn minutes through a reflected field, and any positive value counts as
        /// regrowing. Returns false when the field could not be resolved.
        /// </summary>
        private static bool IsRegrowingPickable(Pickable pickable) {
            if (pickable == null || s_pickableRespawnMinutesField == null) {
                return false;
            }

            var respawnMinutes = (float)s_pickableRespawnMinutesField.GetValue(pickable);
            return respawnMinutes > 0f;
        }

        private static bool TryGetPickableRegrowthProgress(Pickable pickable, out double progress) {
            progress = 0d;
            if (pickable == null || ZNet.instance == null || s_pickablePickedTimeField == null || s_pickableRespawnMinutesField == null) {
                return false;
            }

            // When the reflected picked time is not positive, the time stored on the network
            // object is used instead.
            var pickedTimeTicks = (long)s_pickablePickedTimeField.GetValue(pickable);
            if (pickedTimeTicks <= 0L) {
                var view = pickable.GetComponent<ZNetView>();
                var zdo = view != null && view.IsValid() ? view.GetZDO() : null;
                if (zdo != null) {
                    pickedTimeTicks = zdo.GetLong(ZDOVars.s_pickedTime, 0L);
                }
            }

            var respawnMinutes = (float)s_pickableRespawnMinutesField.GetValue(pickable);
            if (pickedTimeTicks <= 0L || respawnMinutes <= 0f) {
                return false;
            }

            var respawnSeconds = respawnMinutes * 60d;
            if (respawnSeconds <= 0d) {
                return false;
            }

            // The ticks are treated as DateTime ticks and measured against network time. Progress
            // is elapsed time over respawn time, clamped to 0..1. For example, a 10 minute respawn
            // picked 150 seconds ago gives 150/600 = 0.25.
            var elapsedSeconds = (ZNet.instance.GetTime() - new DateTime(pickedTimeTicks)).TotalSeconds;
            progress = Math.Max(0d, Math.Min(1d, elapsedSeconds / respawnSeconds));
            return true;
        }

        /// <summary>
        /// Below 0.2 gives "recently picked", below 0.85 gives "regrowing", and anything higher
        /// gives "nearly ripe". When progress cannot be computed, the label also falls back to
        /// "recently picked". For example, 0.25 gives "regrowing" and 0.9 gives "nearly ripe".
        /// </summary>
        private static string GetPickableRegrowthLabel(Pickable pickable) {
            if (!TryGetPickableRegrowthProgress(pickable, out var progress)) {
                return "recently picked";
            }

            if (progress < 0.2d) {
                return "recently picked";
            }

            if (progress < 0.85d) {
                return "regrowing";
            }

            return "nearly ripe";
        }

        private static bool TryGetPlantGrowthProgress(Plant plant, out double progress) {
            progress = 0d;
            if (plant == null || ZNet.instance == null) {
                return false;
            }

            var view = plant.GetComponent<ZNetView>();
            if (view == null || !view.IsValid()) {
                return false;
            }

            var zdo = view.GetZDO();
            if (zdo == null) {
                return false;
            }

            // A stored plant time of zero means there is no plant time, so no progress is
            // reported.
            var plantTimeTicks = zdo.GetLong("plantTime", 0L);
            if (plantTimeTicks == 0L) {
                return false;
            }

            var elapsedSeconds = (ZNet.instance.GetTime() - new DateTime(plantTimeTicks)).TotalSeconds;
            // A plant time later than the current network time returns false instead of being
            // clamped to zero.
            if (elapsedSeconds < 0d) {
                return false;
            }

            var growSeconds = GetPlantGrowSeconds(plant);
            if (growSeconds <= 0d) {
                return false;
            }

            progress = Math.Max(0d, Math.Min(1d, elapsedSeconds / growSeconds));
            return true;
        }

        /// <summary>
        /// Prefers the reflected grow-time method. Any failure of that call, including a return
        /// value that is not a float, is swallowed and replaced by the midpoint of m_growTime and
        /// m_growTimeMax, with the maximum raised to at least the minimum. For example, 3000 and
        /// 5000 give 4000, while 3000 and 2000 give 3000.
        /// </summary>
        private static double GetPlantGrowSeconds(Plant plant) {
            try {
                if (s_plantGetGrowTimeMethod != null) {
                    return (float)s_plantGetGrowTimeMethod.Invoke(plant, null);
                }
            } catch {
            }

            var minimumSeconds = plant.m_growTime;
            var maximumSeconds = Math.Max(minimumSeconds, (double)plant.m_growTimeMax);
            return (minimumSeconds + maximumSeconds) * 0.5d;
        }

        /// <summary>
        /// Only healthy plants get a label. Null means no label, which covers plants that are fully
        /// grown and plants whose progress cannot be computed. The thresholds match the pickable
        /// ones: below 0.2, below 0.85, then nearly grown.
        /// </summary>
        private static string GetPlantGrowthLabel(Plant plant) {
            if (plant == null || plant.GetStatus() != Plant.Status.Healthy) {
                return null;
            }

            if (!TryGetPlantGrowthProgress(plant, out var progress) || progress >= 1d) {
                return null;
            }

            if (progress < 0.2d) {
                return "recently planted";
            }

            if (progress < 0.85d) {
                return "growing";
            }

            return "nearly grown";
        }

        /// <summary>
        /// Null or empty text, or text read when no localization instance exists, is returned
        /// unchanged.
        /// </summary>
        private static string LocalizeHoverText(string text) {
            return string.IsNullOrEmpty(text) || Localization.instance == null ? text : Localization.instance.Localize(text);
        }

        /// <summary>
        /// Runs at most once per frame unless forced. The frame and the next scan time are recorded
        /// before the map is read, so even scans that find nothing push back the next scheduled
        /// one. Returns the number of entries removed.
        /// </summary>
        private static int SanitizeTrackedSceneInstances(ZNetScene scene, bool force = false) {
            if (scene == null || (!force && Time.frameCount == s_lastTrackedSceneInstanceSanitizeFrame)) {
                return 0;
            }

            s_lastTrackedSceneInstanceSanitizeFrame = Time.frameCount;
            s_nextTrackedSceneInstanceScanTime = Time.unscaledTime + TrackedSceneInstanceScanInterval;

            var instances = s_zNetSceneInstancesRef(scene);
            if (instances == null || instances.Count == 0) {
                return 0;
            }

            // Invalid entries are collected first and removed afterwards, because removing them
            // during the foreach would invalidate the enumerator. Only the first reason found is
            // kept, as the sample for the log.
            List<ZDO> trackedZdosToRemove = null;
            string sampleReason = null;
            foreach (var pair in instances) {
                if (TryGetInvalidTrackedSceneInstanceReason(pair.Key, pair.Value, out var reason)) {
                    trackedZdosToRemove ??= new List<ZDO>();
                    trackedZdosToRemove.Add(pair.Key);
                    sampleReason ??= reason;
                }
            }

            if (trackedZdosToRemove == null || trackedZdosToRemove.Count == 0) {
                return 0;
            }

            var removed = 0;
            foreach (var zdo in trackedZdosToRemove) {
                if (zdo == null || !instances.Remove(zdo)) {
                    continue;
                }

                removed++;
                // Each removed ZDO is either destroyed or marked as not created, depending on
                // ShouldDestroySanitizedTrackedZdo.
                if (ShouldDestroySanitizedTrackedZdo(zdo)) {
                    ZDOMan.instance.DestroyZDO(zdo);
                } else {
                    zdo.Created = false;
                }
            }

            // The warning is limited to once every 5 seconds of unscaled time, and removals in
            // between are counted in the return value but not logged.
            if (removed > 0 && Time.unscaledTime >= s_nextTrackedSceneInstanceSanitizeLogTime) {
                s_nextTrackedSceneInstanceSanitizeLogTime = Time.unscaledTime + 5f;
                Log?.LogWarning($"[FenvoBex] Removed {removed} invalid ZNetScene instance(s) during scene cleanup. Sample: {sampleReason ?? "n/a"}");
            }

            return removed;
        }

    }
}
