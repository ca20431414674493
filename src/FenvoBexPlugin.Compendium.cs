/*
 * Helpers for several plugin features that share static state on this partial class. Pickaxe
 * bedrock audio works in two steps: the local player's pickaxe terrain hit stores a short-lived
 * candidate, and when a matching TerrainOp reaches maximum dig depth near it, the owner broadcasts
 * an RPC that each client with the registered handler plays. Vegetation rustle replay uses a
 * depth-counted scope with a set of instance IDs, so each bush rustles once per swing. Hoe
 * renaming and terrain-radius overrides snapshot vanilla values first so RestoreVanillaHoeContent
 * can put them back. Compendium entries are injected into the game's tutorial collections through
 * reflection, and a developer session records which cheat modes it turned on so it can switch only
 * those off when it ends.
 */
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.IO;
using System.IO.Compression;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Networking;

namespace FenvoBex
{
    public partial class FenvoBexPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// True only when every link from the item to its attack is non-null and the attack carries
        /// the pickaxe special flag; a null weapon or missing shared data yields false instead of
        /// throwing.
        /// </summary>
        private static bool IsPickaxeWeapon(ItemDrop.ItemData weapon)
        {
            return weapon != null &&
                   weapon.m_shared != null &&
                   weapon.m_shared.m_attack != null &&
                   weapon.m_shared.m_attack.m_pickaxeSpecial;
        }

        /// <summary>
        /// Compares the name after stripping "(Clone)", case-insensitively, so both the source
        /// prefab and a spawned instance match PickaxeTerrainHitPrefabName.
        /// </summary>
        private static bool IsPickaxeTerrainHitPrefab(GameObject prefab)
        {
            if (prefab == null)
            {
                return false;
            }
            return string.Equals(CleanPrefabName(prefab.name), PickaxeTerrainHitPrefabName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Same name test as IsPickaxeTerrainHitPrefab, applied to the game object that carries the
        /// TerrainOp when the op actually runs.
        /// </summary>
        private static bool IsPickaxeTerrainOp(TerrainOp terrainOp)
        {
            if (terrainOp == null)
            {
                return false;
            }
            return string.Equals(CleanPrefabName(terrainOp.gameObject.name), PickaxeTerrainHitPrefabName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// First half of bedrock detection: records where the local player's pickaxe swing spawned
        /// its terrain-hit prefab, so TryHandlePickaxeBedrockHit can later tie a TerrainOp to this
        /// swing. Only one candidate is kept, and each new qualifying hit overwrites the previous
        /// one.
        /// </summary>
        private static void RegisterLocalPickaxeTerrainHit(Vector3 hitPoint, GameObject prefab, Character character, ItemDrop.ItemData weapon)
        {
            if (!IsFeatureEnabled(EnablePickaxeBedrockAudio, true))
            {
                return;
            }

            // Hits by other players or by creatures are ignored, so only the hitting client
            // creates a candidate; other clients learn of the hit through the later broadcast.
            Player player = character as Player;
            if (player == null || player != Player.m_localPlayer)
            {
                return;
            }

            if (!IsPickaxeTerrainHitPrefab(prefab) || !IsPickaxeWeapon(weapon))
            {
                return;
            }

            // The expiry uses unscaled time, so time scaling does not stretch the window. For
            // example, a hit at t=10 with lifetime L stays matchable until 10+L.
            s_pickaxeBedrockCandidate = new PickaxeBedrockCandidate
            {
                Active = true,
                Player = player,
                Position = hitPoint,
                ExpiresAt = Time.unscaledTime + PickaxeBedrockCandidateLifetimeSeconds
            };
        }

        /// <summary>
        /// Expiry is lazy: an expired candidate is only deactivated when this check runs. An
        /// active, unexpired candidate matches when it lies within
        /// PickaxeBedrockCandidateMaxDistance of the given position.
        /// </summary>
        private static bool HasMatchingPickaxeBedrockCandidate(Vector3 position)
        {
            if (!s_pickaxeBedrockCandidate.Active)
            {
                return false;
            }

            if (Time.unscaledTime > s_pickaxeBedrockCandidate.ExpiresAt)
            {
                s_pickaxeBedrockCandidate.Active = false;
                return false;
            }

            return Vector3.Distance(position, s_pickaxeBedrockCandidate.Position) <= PickaxeBedrockCandidateMaxDistance;
        }

        private static void TryHandlePickaxeBedrockHit(TerrainOp terrainOp)
        {
            if (!IsFeatureEnabled(EnablePickaxeBedrockAudio, true))
            {
                return;
            }

            if (!IsPickaxeTerrainOp(terrainOp) || terrainOp.m_settings == null)
            {
                return;
            }

            // Probes the level the op digs to, which is its position raised by m_levelOffset,
            // rather than the raw position. Only when that point is already at the heightmap's
            // maximum dig depth does the hit count as bedrock.
            if (!Heightmap.AtMaxLevelDepth(terrainOp.transform.position + Vector3.up * terrainOp.m_settings.m_levelOffset))
            {
                return;
            }

            if (!HasMatchingPickaxeBedrockCandidate(terrainOp.transform.position))
            {
                return;
            }

            // The player is read before Active is cleared, so one candidate triggers at most one
            // broadcast even when several ops spawn near the same point.
            Player player = s_pickaxeBedrockCandidate.Player;
            s_pickaxeBedrockCandidate.Active = false;
            TryBroadcastPickaxeBedrockClip(player, terrainOp.transform.position);
        }

        /// <summary>
        /// Registers the named RPC on a player's network view; a handler must be registered on a
        /// client before that client can receive the owner's invoke. The closure captures this
        /// player, so the handler knows whose hit it is. A missing or invalid view is skipped.
        /// </summary>
        internal static void RegisterPickaxeBedrockAudioRpc(Player player)
        {
            ZNetView view = player != null ? player.GetComponent<ZNetView>() : null;
            if (view == null || !view.IsValid())
            {
                return;
            }

            view.Register<Vector3>(PickaxeBedrockAudioRpcName, delegate (long sender, Vector3 hitPosition)
            {
                RPC_PickaxeBedrockAudio(player, sender, hitPosition);
            });
        }

        /// <summary>
        /// The sender id is not used; the captured player decides between local and positional
        /// playback.
        /// </summary>
        private static void RPC_PickaxeBedrockAudio(Player player, long sender, Vector3 hitPosition)
        {
            TryPlayPickaxeBedrockClip(player, hitPosition);
        }

        /// <summary>
        /// Only the owner of the player's view sends the RPC, addressed to ZNetView.Everybody.
        /// Playback for every receiver goes through RPC_PickaxeBedrockAudio rather than being
        /// started directly here.
        /// </summary>
        private static void TryBroadcastPickaxeBedrockClip(Player player, Vector3 hitPosition)
        {
            if (!IsFeatureEnabled(EnablePickaxeBedrockAudio, true))
            {
                return;
            }

            ZNetView view = player != null ? player.GetComponent<ZNetView>() : null;
            if (view == null || !view.IsValid() || !view.IsOwner())
            {
                return;
            }

            view.InvokeRPC(ZNetView.Everybody, PickaxeBedrockAudioRpcName, hitPosition);
        }

        /// <summary>
        /// Playback on a receiving client. It needs a loaded clip and a custom SFX mixer. The
        /// repeat limit is measured in unscaled time on a timestamp stored on Instance, so it is
        /// shared across all players' hits on this client.
        /// </summary>
        private static void TryPlayPickaxeBedrockClip(Player player, Vector3 hitPosition)
        {
            if (!IsFeatureEnabled(EnablePickaxeBedrockAudio, true))
            {
                return;
            }

            // The dedicated audio source is created lazily and only for the local player's hits.
            // Other players' hits never need it.
            if (player == Player.m_localPlayer && Instance != null && Instance._pickaxeBedrockAudioSource == null)
            {
                Instance.EnsurePickaxeBedrockAudioSource();
            }

            if (Instance == null || s_pickaxeBedrockClip == null || s_pickaxeBedrockClip.Clip == null)
            {
                return;
            }

            // Without the custom mixer nothing is played, so volume routing stays consistent.
            AudioMixerGroup mixer = GetCustomSfxMixer();
            if (mixer == null)
            {
                return;
            }

            // If the minimum were 0.5 s, a hit 0.3 s after the last play would be dropped without
            // resetting the timer. The timestamp is updated only when a clip actually plays.
            if (Time.unscaledTime - Instance._lastPickaxeBedrockTime < PickaxeBedrockMinRepeatSeconds)
            {
                return;
            }

            Instance._lastPickaxeBedrockTime = Time.unscaledTime;
            // Local hits play on the persistent source, which is stopped first so rapid hits do
            // not stack. Other players' hits play at the hit position. The mixer and volume are
            // reapplied on each play, so changes to the volume setting take effect without
            // recreating the source.
            if (player == Player.m_localPlayer &&
                Instance._pickaxeBedrockAudioSource != null)
            {
                Instance._pickaxeBedrockAudioSource.Stop();
                Instance._pickaxeBedrockAudioSource.outputAudioMixerGroup = mixer;
                Instance._pickaxeBedrockAudioSource.volume = GetPickaxeBedrockAudioVolume();
                Instance._pickaxeBedrockAudioSource.PlayOneShot(s_pickaxeBedrockClip.Clip);
            }
            else
            {
                PlayCustomSfxAtPoint(s_pickaxeBedrockClip.Clip, hitPosition, GetPickaxeBedrockAudioVolume(), mixer);
            }

            Log?.LogDebug($"[{PluginName}] Pickaxe bedrock clip: {s_pickaxeBedrockClip.FileName}");
        }

        /// <summary>
        /// Lazily creates the shared set of game-object instance IDs already rustled during the
        /// current swing.
        /// </summary>
        private static HashSet<int> GetLocalPickaxeVegetationAudioTargets()
        {
            return s_localPickaxeVegetationAudioTargets ?? (s_localPickaxeVegetationAudioTargets = new HashSet<int>());
        }

        /// <summary>
        /// Opens a tracking scope for a local player's pickaxe swing and returns whether it did;
        /// callers must pass that result to EndLocalPickaxeVegetationAudio. The depth counter
        /// allows nested calls. The target set is cleared only when the outermost scope opens, so
        /// inner calls share it.
        /// </summary>
        private static bool BeginLocalPickaxeVegetationAudio(Attack attack)
        {
            if (!TryGetLocalPickaxeSwingPlayer(attack, out Player _))
            {
                return false;
            }

            if (s_localPickaxeVegetationAudioDepth == 0)
            {
                GetLocalPickaxeVegetationAudioTargets().Clear();
            }

            s_localPickaxeVegetationAudioDepth++;
            return true;
        }

        /// <summary>
        /// Closes a scope opened by BeginLocalPickaxeVegetationAudio. A false beganTracking or a
        /// zero depth is ignored, so unbalanced calls cannot drive the counter negative. Leaving
        /// the outermost scope clears the set.
        /// </summary>
        private static void EndLocalPickaxeVegetationAudio(bool beganTracking)
        {
            if (!beganTracking || s_localPickaxeVegetationAudioDepth <= 0)
            {
                return;
            }

            s_localPickaxeVegetationAudioDepth--;
            if (s_localPickaxeVegetationAudioDepth == 0)
            {
                GetLocalPickaxeVegetationAudioTargets().Clear();
            }
        }

        private static bool IsLocalPickaxeVegetationAudioActive()
        {
            return s_localPickaxeVegetationAudioDepth > 0;
        }

        /// <summary>
        /// HashSet.Add returns false for a duplicate ID, so this is true only the first time a game
        /// object is seen within the active scope. Outside a scope it always returns false.
        /// </summary>
        private static bool TryRegisterLocalPickaxeVegetationTarget(Component component)
        {
            if (!IsLocalPickaxeVegetationAudioActive() || component == null)
            {
                return false;
            }

            return GetLocalPickaxeVegetationAudioTargets().Add(component.gameObject.GetInstanceID());
        }

        /// <summary>
        /// True if any effect prefab's normalized name contains "sfxbushhit". A missing prefab
        /// passes null into NormalizeName.
        /// </summary>
        private static bool IsBushRustleHitEffect(EffectList effects)
        {
            if (!HasEffects(effects))
            {
                return false;
            }

            foreach (EffectList.EffectData effectData in effects.m_effectPrefabs)
            {
                string prefabName = NormalizeName(effectData.m_prefab != null ? effectData.m_prefab.name : null);
                if (prefabName.Contains("sfxbushhit"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Replays a bush rustle for a vegetation target hit by a local pickaxe swing, at most once
        /// per target per swing. The target is registered only after the effect is confirmed to be
        /// a rustle, so a non-rustle effect does not use up the target's single slot.
        /// </summary>
        private static void TryReplayPickaxeVegetationHitEffect(Component target, EffectList hitEffect, HitData hit)
        {
            if (target == null || !IsBushRustleHitEffect(hitEffect) || !TryRegisterLocalPickaxeVegetationTarget(target))
            {
                return;
            }

            Vector3 hitPoint = hit != null ? hit.m_point : target.transform.position;
            // A zero hit point is treated as missing, and the target's own position is used
            // instead so the effect does not appear at the world origin.
            if (hitPoint == Vector3.zero)
            {
                hitPoint = target.transform.position;
            }

            // Plays at the chosen hit point with no rotation and no parent.
            hitEffect.Create(hitPoint, Quaternion.identity, null, 1.0f);
        }

        /// <summary>
        /// Case-insensitive prefix match, so every clip name starting with Splash_WaterEmerge
        /// matches; a null clip yields false.
        /// </summary>
        private static bool IsWaterEmergeSound(AudioClip clip)
        {
            return clip != null && clip.name.StartsWith("Splash_WaterEmerge", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Shows the chat command help once per plugin instance. The flag is set only after
        /// Chat.instance exists, so a call made before chat is ready leaves the help pending for a
        /// later call.
        /// </summary>
        private void ShowPinHelpOnce()
        {
            if (_pinHelpShown)
            {
                return;
            }

            if (Chat.instance == null)
            {
                return;
            }

            _pinHelpShown = true;
            Chat_InputText_Patch.ShowHelp();
        }

        /// <summary>
        /// Returns the largest radius across the TerrainModifier and the TerrainOp settings. For
        /// example, level 1.5, smooth 3 and paint 2 give 3. The result falls back to 2 when the
        /// prefab is null, has neither component, or all its radii are zero.
        /// </summary>
        private static float GetTerrainRadius(GameObject prefab)
        {
            if (prefab == null)
            {
                return 2.0f;
            }

            float radius = 0.0f;
            TerrainModifier modifier = prefab.GetComponent<TerrainModifier>();
            if (modifier != null)
            {
                radius = Mathf.Max(radius, modifier.m_levelRadius);
                radius = Mathf.Max(radius, modifier.m_smoothRadius);
                radius = Mathf.Max(radius, modifier.m_paintRadius);
            }

            TerrainOp terrainOp = prefab.GetComponent<TerrainOp>();
            if (terrainOp != null && terrainOp.m_settings != null)
            {
                radius = Mathf.Max(radius, terrainOp.m_settings.m_levelRadius);
                radius = Mathf.Max(radius, terrainOp.m_settings.m_raiseRadius);
                radius = Mathf.Max(radius, terrainOp.m_settings.m_smoothRadius);
                radius = Mathf.Max(radius, terrainOp.m_settings.m_paintRadius);
            }

            return radius > 0.0f ? radius : 2.0f;
        }

        /// <summary>
        /// Overwrites every modifier and op radius on the prefab with one value; a null prefab or a
        /// non-positive radius is ignored.
        /// </summary>
        private static void SetTerrainRadius(GameObject prefab, float radius)
        {
            if (prefab == null || radius <= 0.0f)
            {
                return;
            }

            TerrainModifier modifier = prefab.GetComponent<TerrainModifier>();
            TerrainOp terrainOp = prefab.GetComponent<TerrainOp>();
            // Snapshots the vanilla radii only on the first call per prefab. Repeated calls
            // therefore keep the original values for RestoreVanillaHoeContent instead of recording
            // an override.
            if (!s_vanillaTerrainRadii.ContainsKey(prefab))
            {
                s_vanillaTerrainRadii[prefab] = TerrainRadii.Read(modifier, terrainOp);
            }

            TerrainRadii values = new TerrainRadii
            {
                ModifierLevel = radius,
                ModifierSmooth = radius,
                ModifierPaint = radius,
                OpLevel = radius,
                OpRaise = radius,
                OpSmooth = radius,
                OpPaint = radius
            };
            values.Write(modifier, terrainOp);
        }

        /// <summary>
        /// Keeps only the first name seen as the vanilla name, so a second call does not store the
        /// already-replaced display name. The hoe and its item and shared data must be non-null.
        /// </summary>
        private static void RenameVanillaHoe(ItemDrop hoe)
        {
            if (s_vanillaHoeName == null)
            {
                s_vanillaHoeName = hoe.m_itemData.m_shared.m_name;
            }

            hoe.m_itemData.m_shared.m_name = StoneHoeDisplayName;
        }

        /// <summary>
        /// Undoes RenameVanillaHoe and SetTerrainRadius. The name is restored only if it was
        /// captured, and each snapshotted prefab gets its recorded radii back; destroyed prefabs
        /// are skipped. The snapshot dictionary itself is left intact.
        /// </summary>
        private static void RestoreVanillaHoeContent(ZNetScene scene)
        {
            GameObject hoePrefab = scene != null ? scene.GetPrefab(VanillaHoePrefabName) : null;
            ItemDrop hoe = hoePrefab != null ? hoePrefab.GetComponent<ItemDrop>() : null;
            if (hoe != null && s_vanillaHoeName != null)
            {
                hoe.m_itemData.m_shared.m_name = s_vanillaHoeName;
            }

            foreach (KeyValuePair<GameObject, TerrainRadii> entry in s_vanillaTerrainRadii)
            {
                if (entry.Key != null)
                {
                    entry.Value.Write(entry.Key.GetComponent<TerrainModifier>(), entry.Key.GetComponent<TerrainOp>());
                }
            }
        }

        /// <summary>
        /// Removes every "(Clone)" occurrence, not just a trailing one. Null or empty becomes an
        /// empty string, so comparisons never see null.
        /// </summary>
        private static string CleanPrefabName(string name)
        {
            return string.IsNullOrEmpty(name) ? string.Empty : name.Replace("(Clone)", string.Empty);
        }

        /// <summary>
        /// The union set uses OrdinalIgnoreCase, so the combined names compare case-insensitively
        /// whatever comparers the source sets use.
        /// </summary>
        private static IEnumerable<string> GetAllPreviewClearableRootNames()
        {
            HashSet<string> rootNames = new HashSet<string>(s_flintHoeClearableRootNames, StringComparer.OrdinalIgnoreCase);
            rootNames.UnionWith(s_bronzeHoeExtraClearableRootNames);
            return rootNames;
        }

        /// <summary>
        /// Bronze hoe and Hoemmer items may clear both the flint roots and the bronze extras. A
        /// flint hoe may clear only flint roots, and any other item clears nothing. Bronze and
        /// Hoemmer are tested first, so an item matching several predicates gets the wider set.
        /// </summary>
        private static bool IsRootClearableForHoe(ItemDrop.ItemData hoeItem, string rootName)
        {
            if (string.IsNullOrWhiteSpace(rootName))
            {
                return false;
            }

            if (IsBronzeHoeItem(hoeItem) || IsHoemmerItem(hoeItem))
            {
                return s_flintHoeClearableRootNames.Contains(rootName) ||
                       s_bronzeHoeExtraClearableRootNames.Contains(rootName);
            }

            if (IsFlintHoeItem(hoeItem))
            {
                return s_flintHoeClearableRootNames.Contains(rootName);
            }

            return false;
        }

        /// <summary>
        /// Null-safe test that the list has at least one effect prefab.
        /// </summary>
        private static bool HasEffects(EffectList effects)
        {
            return effects != null && effects.m_effectPrefabs != null && effects.m_effectPrefabs.Length > 0;
        }

        /// <summary>
        /// Reflection entry point. It accepts an object only when its type's short name equals
        /// TutorialTypeName, so other objects are ignored silently. It then finds the nested text
        /// type and the texts and known-texts fields by name and adds the mod's entries to each.
        /// Every exception is caught and logged, so a changed game API cannot break the caller.
        /// </summary>
        private static void EnsureFenvoBexCompendiumEntries(object tutorialInstance)
        {
            try
            {
                if (tutorialInstance == null)
                {
                    return;
                }

                Type tutorialType = tutorialInstance.GetType();
                if (!string.Equals(tutorialType.Name, TutorialTypeName, StringComparison.Ordinal))
                {
                    return;
                }

                // The nested type and both fields are looked up regardless of visibility. A
                // missing text type or texts field stops injection entirely, while a missing
                // known-texts field only skips that collection.
                Type tutorialTextType = tutorialType.GetNestedType(TutorialTextTypeName, s_anyVisibilityTypeFlags);
                FieldInfo textsField = AccessTools.Field(tutorialType, TutorialTextsFieldName);
                FieldInfo knownTextsField = AccessTools.Field(tutorialType, TutorialKnownTextsFieldName);

                if (tutorialTextType == null || textsField == null)
                {
                    LogTutorialApiWarning(tutorialType, tutorialTextType, textsField, knownTextsField);
                    return;
                }

                bool changed = false;
                // The texts collection always receives full text objects. Whether the known-texts
                // collection stores names or objects depends on its element type.
                changed |= EnsureEntriesInCollectionField(tutorialInstance, textsField, tutorialTextType, false);

                if (knownTextsField != null)
                {
                    changed |= EnsureEntriesInCollectionField(tutorialInstance, knownTextsField, tutorialTextType, ShouldKnownTextFieldUseNamesOnly(knownTextsField, tutorialTextType));
                }

                // The injection is logged once per process, shared with EnsureFenvoBexKnownTexts.
                if (changed && !s_loggedCompendiumInjection)
                {
                    s_loggedCompendiumInjection = true;
                    Log?.LogInfo($"[{PluginName}] Injected FenvoBex entries into the in-game compendium.");
                }
            }
            catch (Exception exception)
            {
                Log?.LogError($"[{PluginName}] Error injecting compendium entries: {exception}");
            }
        }

        /// <summary>
        /// Reads the compendium markdown from the assets folder beside the plugin DLL. The built-in
        /// text is returned instead when the plugin location is empty, when the file is missing or
        /// blank, or when reading throws. The default is built before the try, so every fallback
        /// path has it.
        /// </summary>
        private static string LoadFenvoBexCompendiumText()
        {
            string defaultText = GetDefaultFenvoBexCompendiumText();

            try
            {
                string pluginDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (string.IsNullOrEmpty(pluginDirectory))
                {
                    return defaultText;
                }

                string markdownPath = Path.Combine(pluginDirectory, CompendiumAssetsFolderName, CompendiumMarkdownFolderName, FenvoBexCompendiumMarkdownFileName);
                if (!File.Exists(markdownPath))
                {
                    Log?.LogWarning($"[{PluginName}] Compendium markdown file not found: {markdownPath}. Falling back to built-in text.");
                    return defaultText;
                }

                string markdown = File.ReadAllText(markdownPath);
                if (string.IsNullOrWhiteSpace(markdown))
                {
                    Log?.LogWarning($"[{PluginName}] Compendium markdown file was empty: {markdownPath}. Falling back to built-in text.");
                    return defaultText;
                }

                return NormalizeCompendiumText(markdown);
            }
            catch (Exception exception)
            {
                Log?.LogWarning($"[{PluginName}] Failed to load compendium markdown file. Falling back to built-in text. {exception}");
                return defaultText;
            }
        }

        /// <summary>
        /// Converts CRLF line endings to LF and trims outer whitespace; null or whitespace-only
        /// input becomes empty.
        /// </summary>
        private static string NormalizeCompendiumText(string text)
        {
            return string.IsNullOrWhiteSpace(text) ? string.Empty : text.Replace("\r\n", "\n").Trim();
        }

        /// <summary>
        /// Built-in compendium text using Unity rich-text color tags for headings.
        /// LoadFenvoBexCompendiumText returns it whenever the markdown file cannot be used.
        /// </summary>
        private static string GetDefaultFenvoBexCompendiumText()
        {
            return "<color=orange>Overview</color>\n" +
                   "ValheimButBetter bundles several quality-of-life tweaks into one mod.\n\n" +
                   "<color=orange>Custom Hoes</color>\n" +
                   "The vanilla Hoe is relabeled as Stone Hoe.\n" +
                   "Flint Hoe lowers terrain stamina cost and can clear one nearby shrub or root on the first click.\n" +
                   "Bronze Hoe clears more brush and can remove up to two nearby targets on the first click.\n\n" +
                   "<color=orange>World Tweaks</color>\n" +
                   "Fireplaces can burn core wood or ancient bark when normal wood is missing.\n" +
                   "Wood Fire Colors tracks fuel in insertion order and subtly tints fires according to the wood currently burning. Unknown fuel types count as regular wood.\n" +
                   "Monster Loot Delay: Half Time halves the usual monster loot/corpse delay. Both features can be toggled in FenvoBex Options.\n" +
                   "Moder lasts 10 minutes and changes ship wind to a side wind while active.\n" +
                   "The Asksvin Cloak treats the wind as always at your back, so its running speed and stamina bonus no longer depend on direction.\n" +
                   "Headdress of the Bear no longer requires a bear trophy.\n\n" +
                   "<color=orange>Combat and Gear</color>\n" +
                   "Crossbows stay loaded when you swap away from them and back.\n" +
                   "Wisplight stays equipped, but rests in front of you outside Mistlands.\n" +
                   "Muckshake health regen increased to 2.\n" +
                   "Pulled Bear provides 40 health.\n" +
                   "Metal arrows and bolts craft in batches of 100 while keeping their metal bar costs at vanilla values.\n" +
                   "Frost arrows also craft in batches of 100 while keeping their freeze gland cost at the vanilla value.\n" +
                   "Bronze, iron, silver, and needle maces have lower primary knockback and stronger secondary knockback.\n\n" +
                   "<color=orange>Feedback</color>\n" +
                   "Plants show qualitative growth state on hover instead of exact timers.\n" +
                   "Picked regrowing plants show qualitative regrowth state on hover.\n" +
                   "Newly unlocked build pieces and crafting recipes show a ! marker until hovered or selected.\n" +
                   "Dirt-only pickaxe swings refund part of the stamina cost.\n" +
                   "Bedrock pickaxe hits get custom audio feedback.\n\n" +
                   "<color=orange>Config</color>\n" +
                   "Major features can be toggled in BepInEx/config/com.fenvobex.cfg.\n" +
                   "Tunables include Haldor sense radius, bedrock audio volume, hoe clear target caps, and dirt-only pickaxe stamina refund.\n\n" +
                   "<color=orange>Commands</color>\n" +
                   "/addpin\n" +
                   "/removepin\n" +
                   "/cleardeaths";
        }

        /// <summary>
        /// Logs at most once per process. It warns when the text type or texts field is unresolved,
        /// and otherwise logs that only the texts collection will be filled.
        /// </summary>
        private static void LogTutorialApiWarning(Type tutorialType, Type tutorialTextType, FieldInfo textsField, FieldInfo knownTextsField)
        {
            if (s_loggedTutorialApiWarning)
            {
                return;
            }

            s_loggedTutorialApiWarning = true;
            string knownTextsName = knownTextsField != null ? knownTextsField.Name : "null";
            if (tutorialTextType == null || textsField == null)
            {
                Log?.LogWarning($"[{PluginName}] Could not resolve the Tutorial compendium API. type={(tutorialType != null ? tutorialType.FullName : "null")}, textType={(tutorialTextType != null ? tutorialTextType.FullName : "null")}, textsField={(textsField != null ? textsField.Name : "null")}, knownTextsField={knownTextsName}.");
            }
            else
            {
                Log?.LogInfo($"[{PluginName}] Tutorial compendium sync field is unavailable in this Valheim build; injecting entries into m_texts only. knownTextsField={knownTextsName}.");
            }
        }

        /// <summary>
        /// Adds each entry to the known-text pairs unless a pair with the same topic key or the
        /// same text value already exists, so repeated calls do not duplicate entries. Comparisons
        /// are ordinal. It shares the one-time log flag with EnsureFenvoBexCompendiumEntries, so
        /// only the first injection from either path is logged.
        /// </summary>
        private static void EnsureFenvoBexKnownTexts(List<KeyValuePair<string, string>> knownTexts)
        {
            if (knownTexts == null)
            {
                return;
            }

            bool changed = false;
            foreach (FenvoBexCompendiumEntry entry in s_fenvoBexCompendiumEntries)
            {
                bool exists = false;
                foreach (KeyValuePair<string, string> knownText in knownTexts)
                {
                    if (string.Equals(knownText.Key, entry.Topic, StringComparison.Ordinal) ||
                        string.Equals(knownText.Value, entry.Text, StringComparison.Ordinal))
                    {
                        exists = true;
                        break;
                    }
                }

                if (!exists)
                {
                    knownTexts.Add(new KeyValuePair<string, string>(entry.Topic, entry.Text));
                    changed = true;
                }
            }

            if (changed && !s_loggedCompendiumInjection)
            {
                s_loggedCompendiumInjection = true;
                Log?.LogInfo($"[{PluginName}] Added FenvoBex entries to Player.GetKnownTexts for the compendium.");
            }
        }

        /// <summary>
        /// Names-only mode applies when the element type is string, or when the element type is
        /// known but cannot hold a tutorial text. For example, List&lt;string&gt; gives true, a
        /// list of the tutorial text type gives false, and a non-generic type has no element type
        /// and gives false.
        /// </summary>
        private static bool ShouldKnownTextFieldUseNamesOnly(FieldInfo knownTextsField, Type tutorialTextType)
        {
            Type elementType = GetCollectionElementType(knownTextsField != null ? knownTextsField.FieldType : null);
            return elementType == typeof(string) || (elementType != null && tutorialTextType != null && !elementType.IsAssignableFrom(tutorialTextType));
        }

        /// <summary>
        /// Adds missing entries to a list-like field in place; arrays go to
        /// EnsureEntriesInArrayField because they cannot grow. A field value that is not an IList,
        /// including null, is replaced with a newly created list. Returns whether anything was
        /// added.
        /// </summary>
        private static bool EnsureEntriesInCollectionField(object instance, FieldInfo field, Type tutorialTextType, bool addNamesOnly)
        {
            if (instance == null || field == null)
            {
                return false;
            }

            if (field.FieldType.IsArray)
            {
                return EnsureEntriesInArrayField(instance, field, tutorialTextType, addNamesOnly);
            }

            IList collection = field.GetValue(instance) as IList;
            if (collection == null)
            {
                // When the element type cannot be read from the field type, the tutorial text type
                // is used to build the list.
                collection = CreateCollectionList(field.FieldType, GetCollectionElementType(field.FieldType) ?? tutorialTextType);
                if (collection == null)
                {
                    return false;
                }

                field.SetValue(instance, collection);
            }

            bool changed = false;
            foreach (FenvoBexCompendiumEntry entry in s_fenvoBexCompendiumEntries)
            {
                if (!CollectionContainsEntry(collection, entry))
                {
                    // In names-only mode the entry's Name string is stored; otherwise a new
                    // tutorial text object is stored. A failed creation returns null, which is
                    // skipped without counting as a change.
                    object item = addNamesOnly ? entry.Name : CreateTutorialText(tutorialTextType, entry);
                    if (item != null)
                    {
                        collection.Add(item);
                        changed = true;
                    }
                }
            }

            return changed;
        }

        /// <summary>
        /// Copies the array into a list and appends missing entries. It writes back a new array of
        /// the element type only when something was added, so an unchanged field keeps its original
        /// array instance. A null array is treated as empty. An added item not assignable to the
        /// element type makes Array.SetValue throw, which the caller's catch logs.
        /// </summary>
        private static bool EnsureEntriesInArrayField(object instance, FieldInfo field, Type tutorialTextType, bool addNamesOnly)
        {
            Type elementType = GetCollectionElementType(field.FieldType) ?? (addNamesOnly ? typeof(string) : tutorialTextType);
            if (elementType == null)
            {
                return false;
            }

            Array currentArray = field.GetValue(instance) as Array;
            if (currentArray == null)
            {
                currentArray = Array.CreateInstance(elementType, 0);
            }

            List<object> items = new List<object>(currentArray.Length);
            foreach (object item in currentArray)
            {
                items.Add(item);
            }

            bool changed = false;
            foreach (FenvoBexCompendiumEntry entry in s_fenvoBexCompendiumEntries)
            {
                if (!CollectionContainsEntry(items, entry))
                {
                    object item = addNamesOnly ? entry.Name : CreateTutorialText(tutorialTextType, entry);
                    if (item != null)
                    {
                        items.Add(item);
                        changed = true;
                    }
                }
            }

            if (!changed)
            {
                return false;
            }

            Array newArray = Array.CreateInstance(elementType, items.Count);
            for (int index = 0; index < items.Count; index++)
            {
                newArray.SetValue(items[index], index);
            }

            field.SetValue(instance, newArray);
            return true;
        }

        /// <summary>
        /// Instantiates the declared collection type when it is concrete, and builds
        /// List&lt;elementType&gt; for an interface or abstract type. Returns null when neither
        /// applies or construction throws, and the caller then leaves that field alone.
        /// </summary>
        private static IList CreateCollectionList(Type collectionType, Type elementType)
        {
            try
            {
                if (collectionType != null && !collectionType.IsInterface && !collectionType.IsAbstract)
                {
                    return Activator.CreateInstance(collectionType) as IList;
                }

                if (elementType != null)
                {
                    Type concreteListType = typeof(List<>).MakeGenericType(elementType);
                    return Activator.CreateInstance(concreteListType) as IList;
                }
            }
            catch (Exception exception)
            {
                Log?.LogError($"[{PluginName}] Error creating tutorial collection list: {exception}");
            }

            return null;
        }

        /// <summary>
        /// Returns an array's element type or the single type argument of a one-argument generic.
        /// Anything else, including a two-argument generic such as a dictionary, yields null.
        /// </summary>
        private static Type GetCollectionElementType(Type collectionType)
        {
            if (collectionType == null)
            {
                return null;
            }

            if (collectionType.IsArray)
            {
                return collectionType.GetElementType();
            }

            if (collectionType.IsGenericType)
            {
                Type[] genericArgs = collectionType.GetGenericArguments();
                if (genericArgs.Length == 1)
                {
                    return genericArgs[0];
                }
            }

            return null;
        }

        /// <summary>
        /// Linear scan using DoesCollectionItemMatchEntry; a null collection or entry counts as not
        /// present.
        /// </summary>
        private static bool CollectionContainsEntry(IEnumerable collection, FenvoBexCompendiumEntry entry)
        {
            if (collection == null || entry == null)
            {
                return false;
            }

            foreach (object item in collection)
            {
                if (DoesCollectionItemMatchEntry(item, entry))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A plain string matches on entry.Name. Any other item has m_name, then m_topic, read by
        /// reflection on its runtime type, and equality of either counts as a match. An item
        /// lacking both fields never matches.
        /// </summary>
        private static bool DoesCollectionItemMatchEntry(object item, FenvoBexCompendiumEntry entry)
        {
            if (item == null || entry == null)
            {
                return false;
            }

            if (item is string textName)
            {
                return string.Equals(textName, entry.Name, StringComparison.Ordinal);
            }

            Type itemType = item.GetType();
            FieldInfo nameField = AccessTools.Field(itemType, "m_name");
            if (string.Equals(nameField?.GetValue(item) as string, entry.Name, StringComparison.Ordinal))
            {
                return true;
            }

            FieldInfo topicField = AccessTools.Field(itemType, "m_topic");
            return string.Equals(topicField?.GetValue(item) as string, entry.Topic, StringComparison.Ordinal);
        }

        /// <summary>
        /// Creates a tutorial text with its parameterless constructor and fills fields by name.
        /// SetFieldValue skips fields the type lacks, so a text type with fewer fields still works.
        /// Any exception is logged and turns into null, which callers skip.
        /// </summary>
        private static object CreateTutorialText(Type tutorialTextType, FenvoBexCompendiumEntry entry)
        {
            if (tutorialTextType == null || entry == null)
            {
                return null;
            }

            try
            {
                object tutorialText = Activator.CreateInstance(tutorialTextType);
                SetFieldValue(tutorialText, "m_name", entry.Name);
                SetFieldValue(tutorialText, "m_globalKeyTrigger", string.Empty);
                SetFieldValue(tutorialText, "m_tutorialTrigger", string.Empty);
                SetFieldValue(tutorialText, "m_topic", entry.Topic);
                SetFieldValue(tutorialText, "m_label", entry.Label);
                SetFieldValue(tutorialText, "m_isMunin", false);
                SetFieldValue(tutorialText, "m_text", entry.Text);
                return tutorialText;
            }
            catch (Exception exception)
            {
                Log?.LogError($"[{PluginName}] Error creating tutorial text '{entry.Name}': {exception}");
                return null;
            }
        }

        /// <summary>
        /// Sets a field of any visibility by name. A null value, or one already of the field's
        /// type, is assigned directly. An int is converted to bool and a bool to int, and any other
        /// mismatch goes through Convert.ChangeType, which can throw to the caller.
        /// </summary>
        private static void SetFieldValue(object target, string fieldName, object value)
        {
            if (target == null || string.IsNullOrWhiteSpace(fieldName))
            {
                return;
            }

            FieldInfo field = target.GetType().GetField(fieldName, s_anyVisibilityInstanceFlags);
            if (field == null)
            {
                return;
            }

            if (value == null || field.FieldType.IsInstanceOfType(value))
            {
                field.SetValue(target, value);
                return;
            }

            if (field.FieldType == typeof(bool) && value is int intValue)
            {
                field.SetValue(target, intValue != 0);
                return;
            }

            if (field.FieldType == typeof(int) && value is bool boolValue)
            {
                field.SetValue(target, boolValue ? 1 : 0);
                return;
            }

            field.SetValue(target, Convert.ChangeType(value, field.FieldType));
        }

        /// <summary>
        /// The session counts as active only while the given player is the local player and is the
        /// one recorded for the session, and the current ZNet instance is the one recorded with it.
        /// A different player or network instance ends it.
        /// </summary>
        private static bool IsDeveloperSessionActive(Player player)
        {
            return player != null &&
                   player == Player.m_localPlayer &&
                   player == s_developerPlayer &&
                   ZNet.instance != null &&
                   ZNet.instance == s_developerNetwork;
        }

        /// <summary>
        /// Packs the player's current cheat states into flags. Debug mode is a static on Player,
        /// not a per-player state.
        /// </summary>
        private static DeveloperModes GetDeveloperModes(Player player)
        {
            if (player == null)
            {
                return DeveloperModes.None;
            }

            return (player.InGodMode() ? DeveloperModes.God : DeveloperModes.None) |
                   (player.InGhostMode() ? DeveloperModes.Ghost : DeveloperModes.None) |
                   (player.IsDebugFlying() ? DeveloperModes.Fly : DeveloperModes.None) |
                   (player.NoCostCheat() ? DeveloperModes.Build : DeveloperModes.None) |
                   (Player.m_debugMode ? DeveloperModes.Debug : DeveloperModes.None);
        }

        /// <summary>
        /// Keeps the set of modes this session turned on: modes newly on after an action are added,
        /// and any mode now off is dropped. For example, owned God, before God and after God|Fly
        /// give God|Fly; if a later check finds only Fly on, owned becomes Fly.
        /// </summary>
        private static void RecordDeveloperModes(DeveloperModes before, Player player)
        {
            DeveloperModes after = GetDeveloperModes(player);
            s_developerOwnedModes = (s_developerOwnedModes | (after & ~before)) & after;
        }

        /// <summary>
        /// Clears all session state first, then switches off only the modes the session owns, so
        /// modes enabled some other way are left alone.
        /// </summary>
        private static void LockDeveloperSession()
        {
            Player player = s_developerPlayer;
            DeveloperModes ownedModes = s_developerOwnedModes;
            s_developerPlayer = null;
            s_developerNetwork = null;
            s_developerOwnedModes = DeveloperModes.None;

            // Debug mode is global, so it is reset even when the recorded player no longer exists.
            if ((ownedModes & DeveloperModes.Debug) != 0)
            {
                Player.m_debugMode = false;
            }

            if (player == null)
            {
                return;
            }

            if ((ownedModes & DeveloperModes.God) != 0)
            {
                player.SetGodMode(false);
            }

            if ((ownedModes & DeveloperModes.Ghost) != 0)
            {
                player.SetGhostMode(false);
            }

            if ((ownedModes & DeveloperModes.Build) != 0)
            {
                player.SetNoPlacementCost(false);
            }

            // Fly has only a toggle, so it is flipped only while the player is still flying;
            // flipping it otherwise would turn fly on.
            if ((ownedModes & DeveloperModes.Fly) != 0 && player.IsDebugFlying())
            {
                player.ToggleDebugFly();
            }
        }

        /// <summary>
        /// When the session is not active, any leftover session state is torn down and the method
        /// returns. Otherwise B and Z key presses are forwarded to TryDeveloperShortcut.
        /// </summary>
        private static void UpdateDeveloperSession(Player player)
        {
            if (!IsDeveloperSessionActive(player))
            {
                // This check keeps LockDeveloperSession from running on every call when no session
                // state remains.
                if (s_developerNetwork != null || s_developerOwnedModes != DeveloperModes.None)
                {
                    LockDeveloperSession();
                }
                return;
            }

            if (ZInput.GetKeyDown(KeyCode.B, true))
            {
                TryDeveloperShortcut(player, KeyCode.B);
            }
            if (ZInput.GetKeyDown(KeyCode.Z, true))
            {
                TryDeveloperShortcut(player, KeyCode.Z);
            }
        }
    }
}
