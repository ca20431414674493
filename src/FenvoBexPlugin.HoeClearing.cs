/*
 * Helpers for several game tweaks in this plugin. On the server, it destroys "sfx_" network
 * objects that have no live scene instance near a teleport target. It sets or restores mace
 * knockback from a snapshot of the original values, and pins or removes the demister ball outside
 * the Mistlands. It maps wood items to fuel kinds that tint fires. For the custom hoes, colliders
 * found by an overlap sphere resolve to clearable roots, which are filtered, sorted by horizontal
 * distance and hit with an overwhelming damage packet tagged by a status hash. Static
 * dictionaries, log-once sets and depth counters carry state between these calls.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using FenvoBex.FireFuel;

namespace FenvoBex
{
    public partial class FenvoBexPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Returns true only when at least one ZDO was destroyed. It runs only with all four
        /// network singletons present, the target zone loaded and this peer acting as server. It
        /// removes at most eight orphaned ZDOs whose prefab name starts with "sfx_" per call.
        /// </summary>
        private static bool TryCleanupTrackedTeleportTransientSfx(Vector3 teleportTarget)
        {
            // A missing singleton means no world is running, so there is nothing to scan.
            if (ZoneSystem.instance == null || ZDOMan.instance == null || ZNetScene.instance == null || ZNet.instance == null)
            {
                return false;
            }

            Vector2s teleportZone = ZoneSystem.GetZone(teleportTarget);
            // ZDOs of an unloaded zone are not inspected; the caller sees false and can try again
            // later.
            if (!ZoneSystem.instance.IsZoneLoaded(teleportZone))
            {
                return false;
            }

            // Only the server destroys ZDOs here; clients always get false.
            if (!ZNet.instance.IsServer())
            {
                return false;
            }

            List<string> removedEntries = new List<string>();
            List<ZDO> nearbyZdos = new List<ZDO>();
            // Fills nearbyZdos with the ZDOs found around the target zone.
            ZDOMan.instance.FindSectorObjects(teleportZone, new SimulationDistance(1, 0, true), nearbyZdos, null);
            foreach (ZDO sectorZdo in nearbyZdos)
            {
                // Also skips every ZDO when the reflected validity check is unavailable, because
                // IsPrefabZdoValid then returns false.
                if (sectorZdo == null || !IsPrefabZdoValid(ZNetScene.instance, sectorZdo))
                {
                    continue;
                }

                // A ZDO with an instantiated ZNetView is live and is left alone; only ZDOs with no
                // scene instance count as orphaned.
                if (FindSceneInstance(ZNetScene.instance, sectorZdo) != null)
                {
                    continue;
                }

                int prefabHash = sectorZdo.GetPrefab();
                GameObject prefab = ZNetScene.instance.GetPrefab(prefabHash);
                // An unknown prefab becomes "hash:<n>". That text can never start with "sfx_", so
                // ZDOs with unresolved prefabs are never removed.
                string prefabName = prefab != null ? CleanPrefabName(prefab.name) : "hash:" + prefabHash;
                if (!prefabName.StartsWith("sfx_", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // The description is built before DestroyZDO, while the ZDO's position and text
                // are still read from the object.
                removedEntries.Add(prefabName + "@" + sectorZdo.GetPosition() + " [" + sectorZdo + "]");
                ZDOMan.instance.DestroyZDO(sectorZdo);

                // Stops after the eighth removal; any remaining matches are left for a later call.
                if (removedEntries.Count >= 8)
                {
                    break;
                }
            }

            // Nothing matched, so nothing is logged and the caller is told no cleanup happened.
            if (removedEntries.Count == 0)
            {
                return false;
            }

            Log?.LogWarning(
                "[FenvoBex] Removed " + removedEntries.Count +
                " orphaned transient SFX ZDO(s) from teleport target zone " + teleportZone + ": " +
                string.Join(" | ", removedEntries.ToArray()));
            return true;
        }

        /// <summary>
        /// Calls the ZNetScene validity method through reflection. It returns false when the scene,
        /// the ZDO or the resolved method is null, or when the result is not a bool.
        /// </summary>
        private static bool IsPrefabZdoValid(ZNetScene scene, ZDO zdo)
        {
            if (scene != null && zdo != null && s_zNetSceneIsPrefabZdoValidMethod != null)
            {
                object result = s_zNetSceneIsPrefabZdoValidMethod.Invoke(scene, new object[] { zdo });
                if (result is bool)
                {
                    return (bool)result;
                }
            }

            return false;
        }

        /// <summary>
        /// Looks up the ZNetView for a ZDO through reflection. It returns null when any input or
        /// the method is missing, or when the result is not a ZNetView.
        /// </summary>
        private static ZNetView FindSceneInstance(ZNetScene scene, ZDO zdo)
        {
            if (scene == null || zdo == null || s_zNetSceneFindInstanceMethod == null)
            {
                return null;
            }

            return s_zNetSceneFindInstanceMethod.Invoke(scene, new object[] { zdo }) as ZNetView;
        }

        /// <summary>
        /// Applies the mace knockback values when the feature is on and restores the saved
        /// originals when it is off. Each case logs only when at least one mace actually changed,
        /// so repeated calls with the same settings stay silent. Exceptions are logged, not
        /// rethrown.
        /// </summary>
        private static void ApplyWeaponKnockbackTweaks(ObjectDB objectDb)
        {
            try
            {
                if (objectDb == null)
                {
                    return;
                }

                if (!IsFeatureEnabled(EnableMaceKnockbackTweaks, true))
                {
                    int restoredCount = 0;
                    // Restoring works only for maces that were tweaked earlier, since only those
                    // have a snapshot in s_vanillaWeaponKnockback.
                    foreach (string maceName in s_maceKnockbackPrefabNames)
                    {
                        if (TryRestoreWeaponKnockbackTweak(objectDb, maceName))
                        {
                            restoredCount++;
                        }
                    }

                    if (restoredCount > 0)
                    {
                        Log?.LogInfo("[FenvoBex] Restored vanilla knockback on " + restoredCount + " maces.");
                    }

                    return;
                }

                int adjustedCount = 0;
                foreach (string maceName in s_maceKnockbackPrefabNames)
                {
                    if (TryApplyWeaponKnockbackTweak(objectDb, maceName))
                    {
                        adjustedCount++;
                    }
                }

                if (adjustedCount > 0)
                {
                    Log?.LogInfo(
                        "[FenvoBex] Updated knockback on " +
                        adjustedCount +
                        " maces to base force " +
                        WeaponKnockbackBaseForce.ToString("0.#") +
                        " and secondary force multiplier " +
                        WeaponKnockbackSecondaryForceMultiplier.ToString("0.#") +
                        ".");
                }
            }
            catch (Exception e)
            {
                Log?.LogError("[FenvoBex] Error while updating weapon knockback: " + e.ToString());
            }
        }

        /// <summary>
        /// The original values are captured once per SharedData instance, before the first
        /// overwrite. Later applies therefore never record tweaked numbers as vanilla. A missing
        /// prefab logs a warning and counts as unchanged.
        /// </summary>
        private static bool TryApplyWeaponKnockbackTweak(ObjectDB objectDb, string prefabName)
        {
            GameObject itemPrefab = objectDb.GetItemPrefab(prefabName);
            ItemDrop.ItemData.SharedData shared = itemPrefab != null
                ? itemPrefab.GetComponent<ItemDrop>()?.m_itemData?.m_shared
                : null;

            if (shared == null)
            {
                Log?.LogWarning("[FenvoBex] Could not find weapon prefab '" + prefabName + "' while applying knockback tweaks.");
                return false;
            }

            if (!s_vanillaWeaponKnockback.ContainsKey(shared))
            {
                s_vanillaWeaponKnockback[shared] = new VanillaWeaponKnockback
                {
                    AttackForce = shared.m_attackForce,
                    SecondaryForceMultiplier = shared.m_secondaryAttack.m_forceMultiplier
                };
            }

            // The same two constants are printed in the log message in ApplyWeaponKnockbackTweaks.
            return SetWeaponKnockback(shared, WeaponKnockbackBaseForce, WeaponKnockbackSecondaryForceMultiplier);
        }

        /// <summary>
        /// Returns false, without logging, when the prefab is missing or the mace was never tweaked
        /// and has no snapshot.
        /// </summary>
        private static bool TryRestoreWeaponKnockbackTweak(ObjectDB objectDb, string prefabName)
        {
            GameObject itemPrefab = objectDb.GetItemPrefab(prefabName);
            ItemDrop.ItemData.SharedData shared = itemPrefab != null
                ? itemPrefab.GetComponent<ItemDrop>()?.m_itemData?.m_shared
                : null;

            if (shared == null)
            {
                return false;
            }

            VanillaWeaponKnockback vanilla;
            if (!s_vanillaWeaponKnockback.TryGetValue(shared, out vanilla))
            {
                return false;
            }

            return SetWeaponKnockback(shared, vanilla.AttackForce, vanilla.SecondaryForceMultiplier);
        }

        /// <summary>
        /// Writes each field only when it differs by more than Mathf.Approximately allows. It
        /// returns true if either field changed. For example, a matching attack force with a
        /// different secondary multiplier still returns true.
        /// </summary>
        private static bool SetWeaponKnockback(ItemDrop.ItemData.SharedData shared, float attackForce, float secondaryForceMultiplier)
        {
            bool changed = false;
            if (!Mathf.Approximately(shared.m_attackForce, attackForce))
            {
                shared.m_attackForce = attackForce;
                changed = true;
            }

            if (!Mathf.Approximately(shared.m_secondaryAttack.m_forceMultiplier, secondaryForceMultiplier))
            {
                shared.m_secondaryAttack.m_forceMultiplier = secondaryForceMultiplier;
                changed = true;
            }

            return changed;
        }

        /// <summary>
        /// Returns false for any character that is not the local player, so the override never
        /// affects remote players. The biome is a flag value: any set Mistlands bit counts as
        /// inside.
        /// </summary>
        private static bool IsOutsideMistlands(SE_Demister demister)
        {
            Player player = demister?.m_character as Player;
            if (player == null || player != Player.m_localPlayer)
            {
                return false;
            }

            int biomeId = (int)player.GetCurrentBiome();
            return (biomeId & (int)Heightmap.Biome.Mistlands) == 0;
        }

        /// <summary>
        /// The biome is checked only when the configured mode differs from VanillaOrbit.
        /// </summary>
        private static bool ShouldOverrideWisplightBall(SE_Demister demister)
        {
            return GetWisplightOutsideMistlandsBehavior() != WisplightOutsideMistlandsMode.VanillaOrbit &&
                   IsOutsideMistlands(demister);
        }

        /// <summary>
        /// Keeps the demister ball fixed at the chest offset. It reuses the existing instance or
        /// creates one, writing it back through the field reference.
        /// </summary>
        private static void PinWisplightBallToChest(SE_Demister demister)
        {
            Character character = demister?.m_character;
            if (character == null || demister.m_ballPrefab == null)
            {
                return;
            }

            GameObject ballInstance = s_demisterBallInstanceRef(demister);
            if (ballInstance == null)
            {
                ballInstance = UnityEngine.Object.Instantiate(
                    demister.m_ballPrefab,
                    GetWisplightChestPosition(character),
                    character.transform.rotation);
                // Storing the new instance prevents a second ball from being instantiated on the
                // next call.
                s_demisterBallInstanceRef(demister) = ballInstance;
            }

            // Position and rotation are set on every call, so the ball follows the character each
            // time this runs.
            ballInstance.transform.position = GetWisplightChestPosition(character);
            ballInstance.transform.rotation = character.transform.rotation;
            // Clearing both the stored velocity and the rigidbody motion keeps leftover momentum
            // from moving the ball away from the chest between calls.
            s_demisterBallVelocityRef(demister) = Vector3.zero;

            Rigidbody rigidbody = ballInstance.GetComponent<Rigidbody>();
            if (rigidbody != null)
            {
                rigidbody.linearVelocity = Vector3.zero;
                rigidbody.angularVelocity = Vector3.zero;
            }
        }

        /// <summary>
        /// Destroys the ball and clears the stored reference, so a later PinWisplightBallToChest
        /// creates a fresh instance. A null demister is ignored.
        /// </summary>
        private static void HideWisplightBall(SE_Demister demister)
        {
            GameObject ballInstance = demister == null ? null : s_demisterBallInstanceRef(demister);
            if (ballInstance != null)
            {
                UnityEngine.Object.Destroy(ballInstance);
                s_demisterBallInstanceRef(demister) = null;
            }

            if (demister != null)
            {
                s_demisterBallVelocityRef(demister) = Vector3.zero;
            }
        }

        /// <summary>
        /// TransformVector applies the character's rotation and scale to the offset, so the point
        /// stays in front of the chest as the character turns.
        /// </summary>
        private static Vector3 GetWisplightChestPosition(Character character)
        {
            return character.transform.position + character.transform.TransformVector(WisplightRetractedChestOffset);
        }

        /// <summary>
        /// Maps a cleaned prefab name to a fuel kind: "RoundLog" to CoreWood, "ElderBark" to
        /// AncientBark, "Wood" to Wood. Any other name returns false with kind left at Wood.
        /// </summary>
        private static bool TryWoodFuel(ItemDrop item, out WoodFuel kind)
        {
            kind = WoodFuel.Wood;
            string prefabName = CleanPrefabName(item != null ? item.name : null);
            if (prefabName == "RoundLog")
            {
                kind = WoodFuel.CoreWood;
            }
            else if (prefabName == "ElderBark")
            {
                kind = WoodFuel.AncientBark;
            }
            else if (prefabName != "Wood")
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds the tint component on first use. When wood colors are disabled, the plain Wood kind
        /// is passed with the enabled flag false.
        /// </summary>
        private static void ApplyWoodFireColor(Fireplace fire, WoodFuel kind)
        {
            WoodFireTint tint = fire.GetComponent<WoodFireTint>();
            if (tint == null)
            {
                tint = fire.gameObject.AddComponent<WoodFireTint>();
            }

            bool colorEnabled = IsFeatureEnabled(EnableWoodFireColors, true);
            tint.Apply(fire, colorEnabled ? kind : WoodFuel.Wood, colorEnabled);
        }

        /// <summary>
        /// False for every item while custom hoes are disabled, whatever the item is.
        /// </summary>
        private static bool IsCustomHoeItem(ItemDrop.ItemData item)
        {
            return IsFeatureEnabled(EnableCustomHoes, true) &&
                   (IsFlintHoeItem(item) || IsBronzeHoeItem(item) || IsHoemmerItem(item));
        }

        private static bool IsFlintHoeItem(ItemDrop.ItemData item)
        {
            return IsRegisteredCustomItem(item, FlintHoeItemId);
        }

        private static bool IsBronzeHoeItem(ItemDrop.ItemData item)
        {
            return IsRegisteredCustomItem(item, BronzeHoeItemId);
        }

        /// <summary>
        /// Recognises hits built by CreateClearHit by the status-effect hash they carry.
        /// </summary>
        private static bool IsHoeClearNoDropsHit(HitData hit)
        {
            return hit != null && hit.m_statusEffectHash == s_hoeClearNoDropsStatusHash;
        }

        /// <summary>
        /// Depth counter: a nonzero depth means at least one Begin is still open, so nested
        /// begin/end pairs work.
        /// </summary>
        private static bool ShouldSuppressHoeClearDrops()
        {
            return s_hoeClearDropSuppressDepth > 0;
        }

        private static void BeginHoeClearDropSuppress()
        {
            s_hoeClearDropSuppressDepth++;
        }

        private static void EndHoeClearDropSuppress()
        {
            // Clamped at zero, so an extra End never drives the depth negative.
            s_hoeClearDropSuppressDepth = Math.Max(0, s_hoeClearDropSuppressDepth - 1);
        }

        /// <summary>
        /// Effect choice: the preview effect when not preferring destruction and the preview has
        /// entries. Otherwise it uses the destroy effect when preferred and present, else the hit
        /// effect. Empty results fall back to the destroy effect. For example, preferDestroyEffect
        /// false with an empty preview and an empty HitEffect ends on DestroyEffect.
        /// </summary>
        private static void PlayCandidateEffect(ClearCandidate candidate, bool preferDestroyEffect, Vector3? positionOverride = null)
        {
            if (candidate?.Root == null)
            {
                return;
            }

            EffectList effects = null;
            if (!preferDestroyEffect && HasEffects(FlintHoePreviewEffect))
            {
                effects = FlintHoePreviewEffect;
            }
            else
            {
                effects = preferDestroyEffect && HasEffects(candidate.DestroyEffect)
                    ? candidate.DestroyEffect
                    : candidate.HitEffect;
            }

            if (!HasEffects(effects))
            {
                effects = candidate.DestroyEffect;
            }

            // With no usable effect, the missing entry is logged once per component and root pair,
            // and nothing plays.
            if (!HasEffects(effects))
            {
                string effectKey = candidate.ComponentType + ":" + candidate.RootName;
                if (s_loggedMissingClearEffectEntries.Add(effectKey))
                {
                    Log?.LogInfo("[FenvoBex] Clear effect missing: root='" + candidate.RootName + "', component=" + candidate.ComponentType);
                }

                return;
            }

            Vector3 effectPosition = positionOverride ?? candidate.Root.transform.position;
            effects.Create(effectPosition, Quaternion.identity, null, 1f, -1);
        }

        /// <summary>
        /// Builds a candidate from the first damageable component found, in the order TreeBase,
        /// TreeLog, Destructible, WearNTear. Objects with a Pickable are never candidates.
        /// </summary>
        private static ClearCandidate CreateCandidate(GameObject go)
        {
            if (go == null || go.GetComponent<Pickable>() != null)
            {
                return null;
            }

            string rootName = CleanPrefabName(go.name);
            TreeBase tree = go.GetComponent<TreeBase>();
            if (tree != null)
            {
                return new ClearCandidate
                {
                    Root = go,
                    RootName = rootName,
                    ComponentType = "TreeBase",
                    HitEffect = tree.m_hitEffect,
                    DestroyEffect = tree.m_destroyedEffect,
                    MinToolTier = tree.m_minToolTier
                };
            }

            TreeLog log = go.GetComponent<TreeLog>();
            if (log != null)
            {
                return new ClearCandidate
                {
                    Root = go,
                    RootName = rootName,
                    ComponentType = "TreeLog",
                    HitEffect = log.m_hitEffect,
                    DestroyEffect = log.m_destroyedEffect,
                    MinToolTier = log.m_minToolTier
                };
            }

            Destructible destructible = go.GetComponent<Destructible>();
            if (destructible != null)
            {
                return new ClearCandidate
                {
                    Root = go,
                    RootName = rootName,
                    ComponentType = "Destructible",
                    HitEffect = destructible.m_hitEffect,
                    DestroyEffect = destructible.m_destroyedEffect,
                    MinToolTier = destructible.m_minToolTier
                };
            }

            WearNTear wearNTear = go.GetComponent<WearNTear>();
            if (wearNTear != null)
            {
                return new ClearCandidate
                {
                    Root = go,
                    RootName = rootName,
                    ComponentType = "WearNTear",
                    HitEffect = wearNTear.m_hitEffect,
                    DestroyEffect = wearNTear.m_destroyedEffect,
                    MinToolTier = wearNTear.m_minToolTier
                };
            }

            // Names on either clearable list with no damageable component give a plain GameObject
            // candidate. Its effects and MinToolTier are left at their defaults.
            if (s_flintHoeClearableRootNames.Contains(rootName) || s_bronzeHoeExtraClearableRootNames.Contains(rootName))
            {
                return new ClearCandidate
                {
                    Root = go,
                    RootName = rootName,
                    ComponentType = "GameObject"
                };
            }

            return null;
        }

        /// <summary>
        /// Walks from the start object up through its parents and returns the first one that forms
        /// a candidate. A hit on a child collider therefore resolves to the clearable root.
        /// </summary>
        private static ClearCandidate FindCandidate(GameObject start)
        {
            if (start == null)
            {
                return null;
            }

            Transform t = start.transform;
            while (t != null)
            {
                ClearCandidate candidate = CreateCandidate(t.gameObject);
                if (candidate != null)
                {
                    return candidate;
                }

                t = t.parent;
            }

            return null;
        }

        /// <summary>
        /// Returns one candidate per root within the sphere; an empty list when nothing matched.
        /// </summary>
        private static List<ClearCandidate> CollectClearCandidates(Vector3 center, float radius, int mask)
        {
            List<ClearCandidate> list = new List<ClearCandidate>();
            HashSet<int> seenRoots = new HashSet<int>();
            Collider[] hits = Physics.OverlapSphere(center, radius, mask);
            if (hits == null || hits.Length == 0)
            {
                return list;
            }

            foreach (Collider hit in hits)
            {
                if (hit == null)
                {
                    continue;
                }

                // Starting from the rigidbody's object groups compound colliders under their
                // physics body.
                GameObject fromObject = hit.attachedRigidbody != null ? hit.attachedRigidbody.gameObject : hit.gameObject;
                ClearCandidate candidate = FindCandidate(fromObject);
                if (candidate == null || candidate.Root == null)
                {
                    continue;
                }

                int id = candidate.Root.GetInstanceID();
                // Several colliders often share a root; the instance ID set keeps only the first.
                if (!seenRoots.Add(id))
                {
                    continue;
                }

                list.Add(candidate);
            }

            return list;
        }

        /// <summary>
        /// Logs a per-attempt summary with the count allowed for this hoe. Each component and root
        /// pair gets a catalog line only once, since s_loggedClearCatalogEntries keeps earlier
        /// keys.
        /// </summary>
        private static void LogClearCatalog(Vector3 center, float radius, ItemDrop.ItemData hoeItem, List<ClearCandidate> candidates)
        {
            int allowedCount = 0;
            foreach (ClearCandidate candidate in candidates)
            {
                if (candidate != null && IsRootClearableForHoe(hoeItem, candidate.RootName))
                {
                    allowedCount++;
                }
            }

            Log?.LogInfo(
                "[FenvoBex] Clear attempt at " + center +
                " radius=" + radius.ToString("F1") +
                ": " + candidates.Count + " nearby candidates, " +
                allowedCount + " currently allowed.");

            foreach (ClearCandidate candidate in candidates)
            {
                if (candidate == null)
                {
                    continue;
                }

                string key = candidate.ComponentType + ":" + candidate.RootName;
                if (s_loggedClearCatalogEntries.Add(key))
                {
                    Log?.LogInfo(
                        "[FenvoBex] Clear catalog: root='" + candidate.RootName +
                        "', component=" + candidate.ComponentType +
                        ", minToolTier=" + candidate.MinToolTier +
                        ", allowed=" + IsRootClearableForHoe(hoeItem, candidate.RootName));
                }
            }
        }

        /// <summary>
        /// Checks run in the order Hoemmer, bronze, flint; any other item yields an empty string.
        /// </summary>
        private static string GetCustomHoePrefabName(ItemDrop.ItemData hoeItem)
        {
            if (IsHoemmerItem(hoeItem))
            {
                return HoemmerPrefabName;
            }

            if (IsBronzeHoeItem(hoeItem))
            {
                return BronzeHoePrefabName;
            }

            if (IsFlintHoeItem(hoeItem))
            {
                return FlintHoePrefabName;
            }

            return string.Empty;
        }

        /// <summary>
        /// The Hoemmer shares the bronze cap; items that are not custom hoes get 0.
        /// </summary>
        private static int GetCustomHoeClearTargetCap(ItemDrop.ItemData hoeItem)
        {
            if (IsBronzeHoeItem(hoeItem) || IsHoemmerItem(hoeItem))
            {
                return GetBronzeHoeClearTargetCap();
            }

            if (IsFlintHoeItem(hoeItem))
            {
                return GetFlintHoeClearTargetCap();
            }

            return 0;
        }

        /// <summary>
        /// Same precedence as the cap: the Hoemmer uses the bronze cost, and other items cost 0.
        /// </summary>
        private static float GetCustomHoeExtraClearStaminaCost(ItemDrop.ItemData hoeItem)
        {
            if (IsBronzeHoeItem(hoeItem) || IsHoemmerItem(hoeItem))
            {
                return BronzeHoeExtraClearStaminaCost;
            }

            if (IsFlintHoeItem(hoeItem))
            {
                return FlintHoeExtraClearStaminaCost;
            }

            return 0f;
        }

        /// <summary>
        /// Null when the player is null, the reflected method is unresolved or the result is not
        /// ItemData.
        /// </summary>
        private static ItemDrop.ItemData GetEquippedHoeItem(Player player)
        {
            return player == null ? null : s_getRightItemMethod?.Invoke(player, null) as ItemDrop.ItemData;
        }

        /// <summary>
        /// Height is ignored, so objects at different heights but the same map spot tie on
        /// distance.
        /// </summary>
        private static float GetHorizontalDistanceSqr(Vector3 a, Vector3 b)
        {
            float dx = a.x - b.x;
            float dz = a.z - b.z;
            return dx * dx + dz * dz;
        }

        /// <summary>
        /// Keeps candidates with live roots that this hoe may clear, then sorts them into a fixed
        /// order. The order is nearest horizontal distance first, then root name ignoring case,
        /// then instance ID. For example, two roots at squared distance 4 named "Rock" and "bush"
        /// come out with "bush" first.
        /// </summary>
        private static List<ClearCandidate> GetAllowedCandidatesOrdered(List<ClearCandidate> candidates, Vector3 center, ItemDrop.ItemData hoeItem)
        {
            List<ClearCandidate> ordered = new List<ClearCandidate>();
            if (candidates == null || candidates.Count == 0)
            {
                return ordered;
            }

            foreach (ClearCandidate candidate in candidates)
            {
                if (candidate == null || candidate.Root == null)
                {
                    continue;
                }

                if (!IsRootClearableForHoe(hoeItem, candidate.RootName))
                {
                    continue;
                }

                ordered.Add(candidate);
            }

            ordered.Sort(delegate(ClearCandidate left, ClearCandidate right)
            {
                if (ReferenceEquals(left, right))
                {
                    return 0;
                }

                // Candidates whose root became null sort to the end, after every live one.
                if (left?.Root == null)
                {
                    return 1;
                }

                if (right?.Root == null)
                {
                    return -1;
                }

                int byDistance = GetHorizontalDistanceSqr(left.Root.transform.position, center)
                    .CompareTo(GetHorizontalDistanceSqr(right.Root.transform.position, center));
                if (byDistance != 0)
                {
                    return byDistance;
                }

                int byRootName = string.Compare(left.RootName, right.RootName, StringComparison.OrdinalIgnoreCase);
                if (byRootName != 0)
                {
                    return byRootName;
                }

                // The instance ID is the final tiebreaker, so equal-distance, equal-name roots
                // still get a stable order.
                return left.Root.GetInstanceID().CompareTo(right.Root.GetInstanceID());
            });

            return ordered;
        }

        /// <summary>
        /// Builds an overwhelming player hit on the root. The tool tier is the candidate's
        /// MinToolTier clamped to at least 0, and the damage is 9999 in six types. It carries the
        /// no-drops status hash that IsHoeClearNoDropsHit looks for.
        /// </summary>
        private static HitData CreateClearHit(Player player, ItemDrop.ItemData hoeItem, ClearCandidate candidate)
        {
            Vector3 hitPoint = candidate.Root.transform.position;
            Vector3 hitDir = player != null
                ? candidate.Root.transform.position - player.transform.position
                : Vector3.up;
            // A near-zero direction (squared length at most 0.0001) cannot be normalized
            // meaningfully, so it falls back to straight up; a null player also uses up.
            if (hitDir.sqrMagnitude <= 0.0001f)
            {
                hitDir = Vector3.up;
            }
            else
            {
                hitDir.Normalize();
            }

            HitData hit = new HitData
            {
                m_hitType = HitData.HitType.PlayerHit,
                m_point = hitPoint,
                m_dir = hitDir,
                m_toolTier = (short)Math.Max(0, candidate.MinToolTier),
                m_statusEffectHash = s_hoeClearNoDropsStatusHash
            };

            // Uses the higher of the world level and the hoe's own world level, so the hit is
            // never below the world level.
            hit.m_itemWorldLevel = (byte)Mathf.Max(Game.m_worldLevel, hoeItem != null ? hoeItem.m_worldLevel : 0);
            hit.m_damage.m_damage = 9999f;
            hit.m_damage.m_blunt = 9999f;
            hit.m_damage.m_slash = 9999f;
            hit.m_damage.m_pierce = 9999f;
            hit.m_damage.m_chop = 9999f;
            hit.m_damage.m_pickaxe = 9999f;
            hit.SetAttacker(player);
            return hit;
        }

        /// <summary>
        /// Damages the root through the first component found, in the same order as
        /// CreateCandidate. A plain GameObject candidate has none of them and returns false. True
        /// means the Damage call returned, not that the object was destroyed.
        /// </summary>
        private static bool DestroyCandidate(Player player, ItemDrop.ItemData hoeItem, ClearCandidate candidate)
        {
            if (candidate?.Root == null)
            {
                return false;
            }

            HitData hit = CreateClearHit(player, hoeItem, candidate);
            TreeBase tree = candidate.Root.GetComponent<TreeBase>();
            if (tree != null)
            {
                return InvokeHoeClearDamage(delegate { tree.Damage(hit); });
            }

            TreeLog log = candidate.Root.GetComponent<TreeLog>();
            if (log != null)
            {
                return InvokeHoeClearDamage(delegate { log.Damage(hit); });
            }

            Destructible destructible = candidate.Root.GetComponent<Destructible>();
            if (destructible != null)
            {
                return InvokeHoeClearDamage(delegate { destructible.Damage(hit); });
            }

            WearNTear wearNTear = candidate.Root.GetComponent<WearNTear>();
            return wearNTear != null && InvokeHoeClearDamage(delegate { wearNTear.Damage(hit); });
        }

        /// <summary>
        /// Raises the damage-text suppression depth and pushes the suppression deadline to at least
        /// 0.5 seconds of real time from now. It returns true once the action completes.
        /// </summary>
        private static bool InvokeHoeClearDamage(Action damageAction)
        {
            if (damageAction == null)
            {
                return false;
            }

            s_hoeClearDamageTextSuppressDepth++;
            s_hoeClearDamageTextSuppressUntil = Mathf.Max(
                s_hoeClearDamageTextSuppressUntil,
                Time.realtimeSinceStartup + 0.5f);

            try
            {
                damageAction();
                return true;
            }
            finally
            {
                // Runs even when the damage call throws, so the depth always returns to its
                // earlier value; the exception still propagates.
                s_hoeClearDamageTextSuppressDepth = Math.Max(0, s_hoeClearDamageTextSuppressDepth - 1);
            }
        }

        /// <summary>
        /// Charges the hoe's extra stamina cost; nothing happens for a null player or a cost of
        /// zero or less.
        /// </summary>
        private static void ApplyExtraClearStamina(Player player, ItemDrop.ItemData hoeItem)
        {
            float extraCost = GetCustomHoeExtraClearStaminaCost(hoeItem);
            if (player == null || extraCost <= 0f)
            {
                return;
            }

            player.UseStamina(extraCost);
        }
    }
}
