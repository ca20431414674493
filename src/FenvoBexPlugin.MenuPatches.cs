/*
 * Extends the game at runtime through Harmony patches and helpers that run when the network scene
 * wakes, the menus open and close, pieces are placed and location icons are read. Prefab clones
 * for clear-path variants and a hoe-built torch are made inactive, parked under one hidden,
 * scene-surviving container, and registered with ZNetScene through reflection on its private
 * prefab list and name-hash dictionary. Static per-name caches let a later scene awake reuse and
 * re-register the same clones instead of cloning again. Menu prefixes let an open mod options
 * panel take Escape, close and hide before the pause menu sees them. Other patches scale
 * post-processing exposure, add a ring mesh to the ship wind indicator, clear ground debris after
 * placement, and show a one-time banner when the Vendor_BlackForest icon appears.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.PostProcessing;
using UnityEngine.UI;

namespace FenvoBex
{
    public partial class FenvoBexPlugin : BaseUnityPlugin
    {
        public static partial class ZNetScene_Awake_Patch
        {
            /// <summary>
            /// Reflection handle to ZNetScene's private prefab list; if the field can't be found
            /// this is null and RegisterPrefabWithScene skips the list step through the
            /// null-conditional read.
            /// </summary>
            private static readonly FieldInfo s_prefabsField
                = AccessTools.Field(typeof(ZNetScene), "m_prefabs");
            /// <summary>
            /// Reflection handle to ZNetScene's name-hash-to-prefab dictionary, which is what name
            /// lookups on the scene go through; null is tolerated the same way.
            /// </summary>
            private static readonly FieldInfo s_namedPrefabsField
                = AccessTools.Field(typeof(ZNetScene), "m_namedPrefabs");
            /// <summary>
            /// Maps terrain piece base names, matched ignoring case, to icon file names; each pair
            /// of old and v2 names shares one file, so both variants get the same icon.
            /// </summary>
            private static readonly Dictionary<string, string> s_hoeIconFiles = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "path", "clear_path.png" },
                { "path_v2", "clear_path.png" },
                { "mud_road", "clear_ground.png" },
                { "mud_road_v2", "clear_ground.png" }
            };
            private static readonly Dictionary<string, Sprite> s_hoeIconCache = new Dictionary<string, Sprite>(StringComparer.OrdinalIgnoreCase);
            /// <summary>
            /// Clear-path clones keyed by their new name; being static, entries outlive a scene, so
            /// a second scene awake finds the clone here and only re-registers it.
            /// </summary>
            private static readonly Dictionary<string, GameObject> s_clearPieceVariantPrefabs = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);
            /// <summary>
            /// Hoe-table clones such as the hoe torch, keyed by clone name, with the same reuse
            /// rule as the clear-path cache.
            /// </summary>
            private static readonly Dictionary<string, GameObject> s_hoeTablePiecePrefabs = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);
            private static readonly Dictionary<string, float> s_baseTorchSecPerFuel = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
            private static readonly Dictionary<string, float> s_baseTorchMaxFuel = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
            private static readonly List<KeyValuePair<int, Smelter.ItemConversion>> s_removedKilnFineWoodConversions = new List<KeyValuePair<int, Smelter.ItemConversion>>();

            /// <summary>
            /// Drops every table entry whose cleaned name matches any given name ignoring case;
            /// null entries stay in the list, and a null table, null list or empty name list leaves
            /// the table untouched.
            /// </summary>
            private static void RemovePiecesFromTable(PieceTable table, params string[] prefabNames)
            {
                if (table?.m_pieces == null || prefabNames == null || prefabNames.Length == 0)
                {
                    return;
                }

                // The set collapses duplicate names and makes each per-piece check a hash lookup
                // rather than a scan of the name array.
                HashSet<string> names = new HashSet<string>(prefabNames, StringComparer.OrdinalIgnoreCase);
                table.m_pieces.RemoveAll(piece => piece != null && names.Contains(CleanPrefabName(piece.name)));
            }

            /// <summary>
            /// Looks for a prefab in two passes: every name against the table first, then every
            /// name through the scene. A table hit on a later name therefore beats a scene-only hit
            /// on an earlier one; with names ("a", "b"), a table holding b and a scene holding a,
            /// the table's b is returned. Returns null when nothing matches.
            /// </summary>
            private static GameObject ResolveTerrainPiecePrefab(PieceTable table, ZNetScene scene, params string[] prefabNames)
            {
                if (prefabNames == null || prefabNames.Length == 0)
                    return null;

                if (table?.m_pieces != null)
                {
                    foreach (string prefabName in prefabNames)
                    {
                        // Blank names are skipped in both passes so they can neither match a piece
                        // nor be sent to GetPrefab.
                        if (string.IsNullOrWhiteSpace(prefabName))
                            continue;

                        foreach (GameObject piece in table.m_pieces)
                        {
                            if (piece == null)
                                continue;

                            if (string.Equals(CleanPrefabName(piece.name), prefabName, StringComparison.OrdinalIgnoreCase))
                                return piece;
                        }
                    }
                }

                // Scene fallback, for prefabs that exist but are not listed in this table.
                if (scene != null)
                {
                    foreach (string prefabName in prefabNames)
                    {
                        if (string.IsNullOrWhiteSpace(prefabName))
                            continue;

                        GameObject prefab = scene.GetPrefab(prefabName);
                        if (prefab != null)
                            return prefab;
                    }
                }

                return null;
            }

            /// <summary>
            /// Returns a clone of the given prefab under newName, renamed for display and given an
            /// override icon when one loads. A cached clone counts only if it still exists (Unity's
            /// null check treats destroyed objects as null); it is registered again because a fresh
            /// scene starts with its own prefab collections.
            /// </summary>
            private static GameObject GetOrCreateClearPieceVariant(ZNetScene scene, GameObject originalPrefab, string newName, string displayToken)
            {
                if (scene == null || originalPrefab == null || string.IsNullOrWhiteSpace(newName))
                    return null;

                if (s_clearPieceVariantPrefabs.TryGetValue(newName, out GameObject existing) && existing != null)
                {
                    RegisterPrefabWithScene(scene, existing);
                    return existing;
                }

                // Captured before any renaming, so the icon lookup and the log use the source
                // prefab's base name, e.g. "path_v2", not newName.
                string originalBaseName = CleanPrefabName(originalPrefab.name);

                // Disable original while cloning so the clone is created inactive.
                bool wasActive = originalPrefab.activeSelf;
                originalPrefab.SetActive(false);

                GameObject clone = UnityEngine.Object.Instantiate(originalPrefab);
                // The original's active state is restored at once, so only the clone stays
                // inactive; its components do not wake until parking activates it under the
                // inactive container.
                originalPrefab.SetActive(wasActive);

                clone.name = newName;
                // Parking happens before registration so the clone is already hidden and out of
                // the world when the scene can first hand it out.
                ParkCloneAsHiddenPrefab(clone);

                Piece piece = clone.GetComponent<Piece>();
                if (piece != null)
                {
                    piece.m_name = displayToken;
                    piece.m_description = "First click previews brush clearing. Click again to clear.";

                    // The icon is looked up by the source name and replaces the clone's icon only
                    // when a sprite comes back; otherwise the clone keeps the original's icon.
                    Sprite customIcon = LoadHoeIconOverride(originalBaseName);
                    if (customIcon != null)
                        piece.m_icon = customIcon;
                }

                RegisterPrefabWithScene(scene, clone);
                // Cached only after registration succeeded in creating the clone, so a later call
                // for the same name takes the reuse branch above.
                s_clearPieceVariantPrefabs[newName] = clone;

                Log?.LogInfo($"[FenvoBex] Cloned '{originalBaseName}' -> '{newName}'");
                return clone;
            }

            /// <summary>
            /// Scene-only form of radius matching: copies the level-ground prefab's terrain radius
            /// onto the path prefab and logs the change on every successful call, even when the
            /// radii were already equal.
            /// </summary>
            private static bool TryMatchTerrainRadius(ZNetScene scene, string levelGroundPrefabName, string pathPrefabName)
            {
                GameObject levelGround = scene?.GetPrefab(levelGroundPrefabName);
                GameObject path = scene?.GetPrefab(pathPrefabName);

                if (levelGround == null || path == null)
                    return false;

                float levelRadius = GetTerrainRadius(levelGround);
                float pathRadius = GetTerrainRadius(path);

                SetTerrainRadius(path, levelRadius);

                Log?.LogInfo($"[FenvoBex] Widened '{pathPrefabName}' radius from {pathRadius:F1} to {levelRadius:F1} to match '{levelGroundPrefabName}'.");
                return true;
            }

            /// <summary>
            /// Resolves both prefabs table-first through ResolveTerrainPiecePrefab, copies the
            /// level-ground radius onto the path and returns false if either is missing. For a path
            /// of 2.0 and level ground of 4.0 the path becomes 4.0 and "from 2.0 to 4.0" is logged;
            /// equal radii are still written but not logged.
            /// </summary>
            private static bool MatchTerrainRadius(PieceTable table, ZNetScene scene, string levelGroundPrefabName, string pathPrefabName)
            {
                GameObject levelGround = ResolveTerrainPiecePrefab(table, scene, levelGroundPrefabName);
                GameObject path = ResolveTerrainPiecePrefab(table, scene, pathPrefabName);

                if (levelGround == null || path == null)
                    return false;

                float levelRadius = GetTerrainRadius(levelGround);
                float pathRadius = GetTerrainRadius(path);

                SetTerrainRadius(path, levelRadius);

                if (!Mathf.Approximately(pathRadius, levelRadius))
                {
                    Log?.LogInfo(
                        $"[FenvoBex] Widened '{CleanPrefabName(path.name)}' radius from {pathRadius:F1} to {levelRadius:F1} " +
                        $"to match '{CleanPrefabName(levelGround.name)}'.");
                }

                return true;
            }

            /// <summary>
            /// Makes a prefab reachable through the scene: appended to the prefab list only if not
            /// already present, and stored in the dictionary under the stable hash of its name.
            /// Another prefab with the same name is replaced in name lookups.
            /// </summary>
            internal static void RegisterPrefabWithScene(ZNetScene scene, GameObject prefab)
            {
                if (scene == null || prefab == null)
                    return;

                if (s_prefabsField?.GetValue(scene) is List<GameObject> prefabs && !prefabs.Contains(prefab))
                    prefabs.Add(prefab);

                if (s_namedPrefabsField?.GetValue(scene) is Dictionary<int, GameObject> namedPrefabs)
                    namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
            }

            /// <summary>
            /// Adds an existing scene prefab to a table unless a piece of the same cleaned name is
            /// already there. The standing wood torch is special-cased: it is swapped for the hoe
            /// torch clone, and the duplicate check uses the clone's name so repeated calls add it
            /// only once.
            /// </summary>
            private static void AddExistingPieceToTable(
                ZNetScene scene,
                PieceTable table,
                string prefabName)
            {
                if (scene == null || table == null || string.IsNullOrWhiteSpace(prefabName))
                {
                    return;
                }

                string addedPieceName = string.Equals(prefabName, StandingWoodTorchPrefabName, StringComparison.OrdinalIgnoreCase)
                    ? HoeTorchPrefabName
                    : prefabName;

                foreach (GameObject existingPiece in table.m_pieces)
                {
                    if (existingPiece == null)
                    {
                        continue;
                    }

                    if (string.Equals(CleanPrefabName(existingPiece.name), addedPieceName, StringComparison.OrdinalIgnoreCase))
                    {
                        return;
                    }
                }

                // The lookup uses the requested name, not the clone name, because the clone is
                // derived from this original below.
                GameObject prefab = scene.GetPrefab(prefabName);

                if (prefab == null)
                {
                    Log?.LogWarning($"[FenvoBex] Could not find '{prefabName}' in ZNetScene");
                    return;
                }

                if (string.Equals(prefabName, StandingWoodTorchPrefabName, StringComparison.OrdinalIgnoreCase))
                {
                    // From here on prefab is the clone, so the station and category edits below
                    // change only the hoe torch and leave the original torch as it was.
                    prefab = GetOrCreateHoeTablePiecePrefab(scene, prefab, addedPieceName);
                    if (prefab == null)
                    {
                        return;
                    }
                }

                Piece piece = prefab.GetComponent<Piece>();
                if (piece == null)
                {
                    Log?.LogWarning($"[FenvoBex] Prefab '{prefabName}' has no Piece component.");
                    return;
                }

                if (string.Equals(prefabName, StandingWoodTorchPrefabName, StringComparison.OrdinalIgnoreCase))
                {
                    // The clone takes the table's first category and loses its crafting station
                    // requirement, so it shows up with the table's other pieces and can be built
                    // without a station.
                    Piece.PieceCategory category = ResolvePrimaryPieceCategory(table);
                    piece.m_craftingStation = null;
                    piece.m_category = category;
                }

                table.m_pieces.Add(prefab);
                Log?.LogInfo($"[FenvoBex] Added '{prefabName}' to piece table '{table.name}'.");
            }

            /// <summary>
            /// Gets or creates the hoe torch clone and copies the original torch's seconds-per-fuel
            /// and max fuel onto it; because it runs on each call, the clone tracks whatever values
            /// the original holds at that moment. It returns early if either prefab lacks a
            /// Fireplace.
            /// </summary>
            private static void EnsureHoeTorchPrefab(ZNetScene scene)
            {
                GameObject originalPrefab = scene != null ? scene.GetPrefab(StandingWoodTorchPrefabName) : null;
                if (originalPrefab == null)
                {
                    Log?.LogWarning("[FenvoBex] Could not find 'piece_groundtorch_wood' to register hoe-built torches.");
                    return;
                }

                GameObject torchPrefab = GetOrCreateHoeTablePiecePrefab(scene, originalPrefab, HoeTorchPrefabName);

                Fireplace originalFireplace = originalPrefab.GetComponent<Fireplace>();
                Fireplace hoeFireplace = torchPrefab != null ? torchPrefab.GetComponent<Fireplace>() : null;
                if (originalFireplace == null || hoeFireplace == null)
                {
                    return;
                }

                hoeFireplace.m_secPerFuel = originalFireplace.m_secPerFuel;
                hoeFireplace.m_maxFuel = originalFireplace.m_maxFuel;
            }

            /// <summary>
            /// Same clone-and-cache pattern as the clear-path variants, but without changing the
            /// piece's name, description or icon; callers apply their own edits to the returned
            /// clone.
            /// </summary>
            private static GameObject GetOrCreateHoeTablePiecePrefab(ZNetScene scene, GameObject originalPrefab, string cloneName)
            {
                if (scene == null || originalPrefab == null || string.IsNullOrWhiteSpace(cloneName))
                {
                    return null;
                }

                if (s_hoeTablePiecePrefabs.TryGetValue(cloneName, out GameObject existingClone) && existingClone != null)
                {
                    RegisterPrefabWithScene(scene, existingClone);
                    return existingClone;
                }

                bool wasActive = originalPrefab.activeSelf;
                originalPrefab.SetActive(false);

                GameObject clone = UnityEngine.Object.Instantiate(originalPrefab);
                originalPrefab.SetActive(wasActive);

                clone.name = cloneName;
                ParkCloneAsHiddenPrefab(clone);
                RegisterPrefabWithScene(scene, clone);
                s_hoeTablePiecePrefabs[cloneName] = clone;

                return clone;
            }

            /// <summary>
            /// The clone is moved under the inactive container and then set activeSelf true. It
            /// stays inactive in the hierarchy, so it neither appears in the world nor updates,
            /// while copies instantiated from it start active. Returns early when no container is
            /// available.
            /// </summary>
            internal static void ParkCloneAsHiddenPrefab(GameObject clone)
            {
                if (clone == null)
                {
                    return;
                }

                GameObject container = GetOrCreateHiddenPrefabContainer();
                if (container == null)
                {
                    return;
                }

                clone.hideFlags = HideFlags.HideInHierarchy;
                if (clone.transform.parent != container.transform)
                {
                    // worldPositionStays is false so the clone's local transform values are kept
                    // as they were on the prefab.
                    clone.transform.SetParent(container.transform, false);
                }

                if (!clone.activeSelf)
                {
                    clone.SetActive(true);
                }
            }

            /// <summary>
            /// Lazily creates one shared container, inactive and hidden in the hierarchy.
            /// DontDestroyOnLoad keeps it and every parked clone alive across scene loads, which is
            /// what keeps the static clone caches valid.
            /// </summary>
            private static GameObject GetOrCreateHiddenPrefabContainer()
            {
                if (s_hiddenPrefabContainer != null)
                {
                    return s_hiddenPrefabContainer;
                }

                s_hiddenPrefabContainer = new GameObject(HiddenPrefabContainerName);
                s_hiddenPrefabContainer.SetActive(false);
                s_hiddenPrefabContainer.hideFlags = HideFlags.HideInHierarchy;
                UnityEngine.Object.DontDestroyOnLoad(s_hiddenPrefabContainer);
                return s_hiddenPrefabContainer;
            }

            /// <summary>
            /// Returns the category of the first table entry that has a Piece component, and Misc
            /// when the table is null, empty or has no pieces.
            /// </summary>
            private static Piece.PieceCategory ResolvePrimaryPieceCategory(PieceTable table)
            {
                if (table != null && table.m_pieces != null)
                {
                    foreach (GameObject piece in table.m_pieces)
                    {
                        Piece existingPiece = piece?.GetComponent<Piece>();
                        if (existingPiece != null)
                        {
                            return existingPiece.m_category;
                        }
                    }
                }

                return Piece.PieceCategory.Misc;
            }
        }

        [HarmonyPatch(typeof(ColorGradingComponent), "Prepare")]
        private static class ColorGradingComponent_Prepare_Brightness_Patch
        {
            /// <summary>
            /// After Prepare, multiplies the uber material's exposure by brightness percent / 100
            /// times the night-lighting scale; for example 80% at scale 1 gives 0.8. It does
            /// nothing at a factor of 1 and for cameras without CameraEffects, so other cameras
            /// keep their exposure.
            /// </summary>
            private static void Postfix(ColorGradingComponent __instance, Material uberMaterial)
            {
                float scale = GetBrightnessPercent() / 100f * NightLighting.ExposureScale;
                if (Mathf.Approximately(scale, 1f) ||
                    uberMaterial == null ||
                    __instance.context?.camera == null ||
                    __instance.context.camera.GetComponent<CameraEffects>() == null)
                {
                    return;
                }

                uberMaterial.SetFloat(
                    s_brightnessExposureId,
                    uberMaterial.GetFloat(s_brightnessExposureId) * scale);
            }
        }

        [HarmonyPatch(typeof(FejdStartup), "Start")]
        private static class FejdStartup_Start_MainMenuVersionLabel_Patch
        {
            private static void Postfix(FejdStartup __instance)
            {
                AppendMainMenuVersion(__instance);
            }
        }

        /// <summary>
        /// One titled group of options in the mod options menu.
        /// </summary>
        private sealed class ModMenuSection
        {
            public string Header;
            public List<ModMenuOption> Options;
        }

        /// <summary>
        /// One menu row: a text value with a cycle action, or slider get and set delegates with a
        /// range and default; RequiresReload flags changes that don't apply immediately.
        /// </summary>
        private sealed class ModMenuOption
        {
            public string Label;
            public bool RequiresReload;
            public Func<string> GetValueText;
            public Action CycleValue;
            public Func<float> GetSliderValue;
            public Action<float> SetSliderValue;
            public float SliderMin;
            public float SliderMax;
            public float SliderDefault;
        }

        [HarmonyPatch(typeof(FejdStartup), "Start")]
        private static class FejdStartup_Start_ModOptionsMenu_Patch
        {
            private static void Postfix(FejdStartup __instance)
            {
                EnsureMainMenuOptionsButton(__instance);
            }
        }

        [HarmonyPatch(typeof(Menu), "Show")]
        private static class Menu_Show_ModOptionsMenu_Patch
        {
            private static void Postfix(Menu __instance)
            {
                EnsureInGameOptionsButton(__instance);
            }
        }

        [HarmonyPatch(typeof(Menu), "Start")]
        private static class Menu_Start_ModOptionsMenu_Patch
        {
            private static void Postfix(Menu __instance)
            {
                EnsureInGameOptionsButton(__instance);
            }
        }

        [HarmonyPatch(typeof(Menu), "OnClose")]
        private static class Menu_OnClose_ModOptionsMenu_Patch
        {
            /// <summary>
            /// Returning false skips Menu.OnClose, so when an open mod panel was closed the pause
            /// menu stays up and the close only dismisses the panel.
            /// </summary>
            private static bool Prefix()
            {
                return !CloseActiveModOptionsPanel();
            }
        }

        [HarmonyPatch(typeof(Menu), "Update")]
        private static class Menu_Update_ModOptionsMenu_Patch
        {
            /// <summary>
            /// While a mod panel is open, Escape closes only that panel and skips Menu.Update for
            /// that frame so the same key press can't also toggle the pause menu; every other frame
            /// runs normally.
            /// </summary>
            private static bool Prefix()
            {
                if (!HasActiveModOptionsPanel())
                    return true;

                if (Input.GetKeyDown(KeyCode.Escape))
                {
                    CloseActiveModOptionsPanel();
                    return false;
                }

                return true;
            }
        }

        [HarmonyPatch(typeof(Menu), "Hide")]
        private static class Menu_Hide_ModOptionsMenu_Patch
        {
            /// <summary>
            /// Same interception as OnClose: a hide request first closes an open mod panel and is
            /// swallowed in that case.
            /// </summary>
            private static bool Prefix()
            {
                return !CloseActiveModOptionsPanel();
            }
        }

        [HarmonyPatch(typeof(Hud), "Awake")]
        private static class Hud_Awake_ShipWindRing_Patch
        {
            /// <summary>
            /// Adds the ring mesh only when the indicator's "Circle" child has an Image using the
            /// ship_circle_bw sprite, so other artwork is left alone; it is added at most once per
            /// image.
            /// </summary>
            private static void Postfix(Hud __instance)
            {
                RectTransform root = __instance.m_shipWindIndicatorRoot;
                Transform circleTransform = root != null ? root.Find("Circle") : null;
                Image image = circleTransform != null ? circleTransform.GetComponent<Image>() : null;
                if (image == null || image.sprite == null || image.sprite.name != "ship_circle_bw")
                {
                    Log?.LogWarning("[FenvoBex] Ship wind ring not found; leaving its artwork unchanged.");
                    return;
                }

                if (image.GetComponent<ShipWindRingMesh>() == null)
                    image.gameObject.AddComponent<ShipWindRingMesh>();
            }
        }

        [HarmonyPatch(typeof(Player), "PlacePiece")]
        private static class Player_PlacePiece_ClearGroundDebris
        {
            /// <summary>
            /// Only placements by the local player clear path debris, so a remote player's
            /// placement doesn't trigger a second clear on this client.
            /// </summary>
            private static void Postfix(Player __instance, Piece piece, Vector3 pos)
            {
                if (__instance == Player.m_localPlayer)
                {
                    ClearPathGroundDebris(piece, pos);
                }
            }
        }

        [HarmonyPatch(typeof(Piece), nameof(Piece.OnPlaced))]
        private static class Piece_OnPlaced_ClearGroundDebris
        {
            private static void Postfix(Piece __instance)
            {
                // Clearing needs the feature on, a player-placed piece and a WearNTear component.
                if (!IsFeatureEnabled(EnableGroundPickupClearing, true) ||
                    __instance == null ||
                    !__instance.IsPlacedByPlayer() ||
                    __instance.GetComponent<WearNTear>() == null)
                {
                    return;
                }

                ZNetView nview = __instance.GetComponent<ZNetView>();
                // Only the owner of the network object clears, so each placement is cleared by one
                // client rather than by each peer.
                if (nview == null || !nview.IsValid() || !nview.IsOwner())
                    return;

                // SyncTransforms pushes the just-placed transform to the physics colliders first,
                // so the point tests below use the piece's final position.
                Physics.SyncTransforms();
                Collider[] colliders = __instance.GetComponentsInChildren<Collider>();
                // A debris point qualifies when it lies under any of the piece's colliders.
                ClearGroundDebris(point =>
                    Array.Exists(colliders, collider => UnderBuildingCollider(collider, point)));
            }
        }

        // ----------------------------------------------------------------
        // LOG + TRIGGER: fires when ZoneSystem decides to show location icons.
        // ----------------------------------------------------------------
        [HarmonyPatch(typeof(ZoneSystem), nameof(ZoneSystem.GetLocationIcons))]
        public static class ZoneSystem_GetLocationIcons_Log_Patch
        {
            /// <summary>
            /// Static set, so each icon position is logged once per game process, not once per
            /// world.
            /// </summary>
            private static readonly HashSet<Vector3> s_loggedLocationIconPositions = new HashSet<Vector3>();

            private static void Postfix(Dictionary<Vector3, string> icons)
            {
                try
                {
                    if (!IsFeatureEnabled(EnableHaldorSense, true))
                        return;

                    EnsureHaldorSenseWorldState();

                    if (icons == null)
                        return;

                    foreach (KeyValuePair<Vector3, string> kvp in icons)
                    {
                        // Log each location icon once globally (per map position).
                        if (s_loggedLocationIconPositions.Add(kvp.Key))
                        {
                            Log?.LogInfo($"[FenvoBex] GetLocationIcons: pos={kvp.Key} name='{kvp.Value}'");
                        }

                        // For each sighting of the vendor icon, discovery is marked before the
                        // banner step. The banner is marked shown only when ShowHaldorBiomeBanner
                        // returns true, so a failed attempt is tried again on a later icon query.
                        if (kvp.Value == "Vendor_BlackForest")
                        {
                            bool firstThisSession = !s_haldorLocated;
                            Vector3 haldorPosition = kvp.Key;
                            s_haldorLocated = true;

                            if (firstThisSession)
                            {
                                Log?.LogInfo($"[FenvoBex] GetLocationIcons saw Vendor_BlackForest at {haldorPosition} " +
                                    "(Haldor map icon present; firstThisSession=True).");
                            }

                            // Try to show the reveal notification when Haldor's map icon appears.
                            if (Player.m_localPlayer != null)
                            {
                                if (!HasDiscoveredHaldorThisWorld())
                                    MarkHaldorDiscoveredThisWorld();

                                if (!HasShownHaldorBannerThisWorld())
                                {
                                    Vector3 playerPosition = Player.m_localPlayer.transform.position;
                                    // Height is dropped so only the player's horizontal position
                                    // is passed to the banner.
                                    playerPosition.y = 0f;
                                    bool shown = ShowHaldorBiomeBanner(playerPosition, haldorPosition);
                                    Log?.LogInfo($"[FenvoBex] Haldor mystical reveal biome-style popup via GetLocationIcons shown={shown}.");
                                    if (shown)
                                        MarkHaldorBannerShown();
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Exceptions are logged and swallowed, so the game's icon lookup still returns
                    // its results.
                    Log?.LogError($"[FenvoBex] Error in ZoneSystem.GetLocationIcons logging/trigger patch: {e}");
                }
            }
        }

        /// <summary>
        /// A debris object that ground clearing may remove, with its root, name, component type,
        /// effects and minimum tool tier.
        /// </summary>
        private sealed class ClearCandidate
        {
            public GameObject Root;
            public string RootName;
            public string ComponentType;
            public EffectList HitEffect;
            public EffectList DestroyEffect;
            public int MinToolTier;
        }

        /// <summary>
        /// Pairs a loaded clip with the file path it came from.
        /// </summary>
        private class NamedAudioClip
        {
            public string FileName;
            public AudioClip Clip;
        }

        /// <summary>
        /// A loaded clip that passed the audible-window check; FileName is its path from the
        /// Assets folder on.
        /// </summary>
        private sealed class AudioCandidate : NamedAudioClip
        {
            public AudioCandidate(string id, string normalizedPath, AudioClip clip, bool enabled, string groupName, string clipName,
                float peakRms, int sampleRate, int channels, float startSeconds, float endSeconds)
            {
                FileName = normalizedPath;
                Clip = clip;
            }
        }
    }
}
