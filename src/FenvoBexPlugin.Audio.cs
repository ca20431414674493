/*
 * Binds the plugin's feature and tuning settings and supplies getters that read them with
 * fallbacks and clamps. The rest handles sound: effect lists are changed so creature and attack
 * sounds follow their source, and a transpiler rewrites one EffectList call. Coroutines load
 * custom WAV and MPEG clips from the plugin folder into static fields. Player grunt and death
 * sounds go from the local owner's ZNetView to every peer by RPC, and each receiver plays them
 * through the master mixer's SFX group. RegisterPlayerSfxRpc must run on a player before its RPCs
 * can be handled, and nothing plays until the clips have loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Networking;

namespace FenvoBex;
public partial class FenvoBexPlugin : BaseUnityPlugin
{
    /// <summary>
    /// With auto-retract off the result is VanillaOrbit whatever mode is chosen; with it on but the
    /// entry not yet bound, LockedInPlace is used.
    /// </summary>
    internal static WisplightOutsideMistlandsMode GetWisplightOutsideMistlandsBehavior() =>
        !IsFeatureEnabled(EnableWisplightAutoRetract)
            ? WisplightOutsideMistlandsMode.VanillaOrbit
            : WisplightOutsideMistlandsBehavior?.Value ?? WisplightOutsideMistlandsMode.LockedInPlace;
    /// <summary>
    /// Before binding the radius is 600 m; a negative bound value is raised to 0.
    /// </summary>
    internal static float GetHaldorSenseRadius() => HaldorSenseRadius is null ? 600f : Mathf.Max(0f, HaldorSenseRadius.Value);
    internal static float GetPickaxeBedrockAudioVolume() => PickaxeBedrockCandidateLifetimeSeconds * (PickaxeBedrockAudioVolume is null ? 1f : Mathf.Clamp01(PickaxeBedrockAudioVolume.Value));
    /// <summary>
    /// Both hoe caps use their built-in constant before binding and turn a negative bound value
    /// into 0.
    /// </summary>
    internal static int GetFlintHoeClearTargetCap() => FlintHoeClearTargetCapConfig is null ? FlintHoeClearTargetCap : Mathf.Max(0, FlintHoeClearTargetCapConfig.Value);
    internal static int GetBronzeHoeClearTargetCap() => BronzeHoeClearTargetCapConfig is null ? BronzeHoeClearTargetCap : Mathf.Max(0, BronzeHoeClearTargetCapConfig.Value);
    /// <summary>
    /// Clamp01 keeps the refund between nothing and the whole paid cost, so 1.4 becomes 1.
    /// </summary>
    internal static float GetPickaxeDirtOnlyRefundFraction() => PickaxeDirtOnlyRefundFraction is null ? DirtOnlyRefundFraction : Mathf.Clamp01(PickaxeDirtOnlyRefundFraction.Value);
    /// <summary>
    /// Clamped to the same 0.1–5 m range the entry declares, and the close delay below to its
    /// declared 0–30 s.
    /// </summary>
    internal static float GetStoneOvenDoorTriggerRadius() => StoneOvenDoorTriggerRadius is null ? StoneOvenDoorTriggerRadiusDefault : Mathf.Clamp(StoneOvenDoorTriggerRadius.Value, 0.1f, 5f);
    internal static float GetStoneOvenDoorCloseDelaySeconds() => StoneOvenDoorCloseDelaySeconds is null ? StoneOvenDoorCloseDelayDefaultSeconds : Mathf.Clamp(StoneOvenDoorCloseDelaySeconds.Value, 0f, 30f);

    /// <summary>
    /// Each Config.Bind reads its value from the plugin's config file, creating the entry with the
    /// given default and description when absent. Until this runs the entry fields are null, so the
    /// getters above return their fallbacks.
    /// </summary>
    private void BindConfigEntries()
    {
        BrightnessPercent = Config.Bind("Visuals", "BrightnessPercent", 100, new ConfigDescription("Screen brightness percentage. 100 preserves normal brightness; changes apply immediately.", new AcceptableValueRange<int>(50, 200)));
        EnableGroundPickupClearing = Config.Bind("Features", "GroundPickupClearing", true, "Permanently remove branch and loose-stone pickup spots when laying dirt or paved paths or placing building pieces over them. Includes already-picked spots. Disabling stops future clearing; removed spots stay removed.");
        EnableWoodFireColors = Config.Bind("Features", "WoodFireColors", true, "Subtly tint wood fires according to the fuel currently burning, in insertion order. Fuel tracking continues when colors are disabled.");
        EnableAlternateFireFuel = Config.Bind("Features", "AlternateFireFuel", true, "Let wood-burning fires use Core Wood or Ancient Bark when you carry no regular Wood, or when you add those directly.");
        EnableFasterMonsterLoot = Config.Bind("Features", "FasterMonsterLoot", true, "Halve the normal monster ragdoll delay before loot drops and the corpse disappears. Applies to newly killed creatures; requires the mod on the machine creating their ragdoll.");
        EnableRemoveCheatMarkings = Config.Bind("OptIns", "CheatMarkingCleanupActivated", false, "Activated by the bbcleanup on console command. Starts off; once activated it stays enabled across restarts for every character in this mod-manager profile. Removes dev-command markings, prevents new ones, and uses vanilla's achievement bypass. Other players must activate their own cleanup. Saved cleanup is permanent.");
        EnableStandingTorchAndKilnTweaks = Config.Bind("Features", "StandingTorchAndKilnTweaks", true, "Apply standing wood torch max-fuel/no-station tweaks and prevent charcoal kilns from consuming Fine Wood.");
        EnableBuildAndRecipeUnlockMarkers = Config.Bind("Features", "BuildAndRecipeUnlockMarkers", true, "Show ! markers on newly unlocked build pieces and crafting recipes until seen.");
        EnableNightPopup = Config.Bind("Features", "NightPopup", true, "Show a center-screen message when night begins.");
        EnableHaldorSense = Config.Bind("Features", "HaldorSense", true, "Show Haldor direction and discovery messages regardless of map mode.");
        EnableCrossbowLoadedPersistence = Config.Bind("Features", "CrossbowLoadedPersistence", true, "Keep reload-required weapons loaded when swapping away and back.");
        EnablePickaxeStaminaTweaks = Config.Bind("Features", "PickaxeStaminaTweaks", true, "Adjust pickaxe stamina costs for all pickaxe tiers.");
        EnablePickaxeDirtOnlyRefund = Config.Bind("Features", "PickaxeDirtOnlyRefund", true, "Refund part of pickaxe stamina cost when a swing only hits dirt.");
        EnablePickaxeBedrockAudio = Config.Bind("Features", "PickaxeBedrockAudio", true, "Play custom audio feedback when a pickaxe hits bedrock.");
        EnableCustomHoes = Config.Bind("Features", "CustomHoes", true, "Enable Stone/Flint/Bronze hoe progression, the Hømmer, and brush-clearing modes.");
        EnableCraftingSortToggle = Config.Bind("Features", "CraftingSortToggle", true, "Show the crafting list sort toggle in the crafting UI.");
        EnablePlantGrowthTimer = Config.Bind("Features", "PlantGrowthTimer", true, "Show qualitative growth and regrowth states for plants and picked regrowing objects.");
        EnableWisplightAutoRetract = Config.Bind("Features", "WisplightAutoRetract", true, "Pin the Wisplight in front of the player outside the Mistlands without unequipping it.");
        WisplightOutsideMistlandsBehavior = Config.Bind("Features", "WisplightOutsideMistlandsBehavior", WisplightOutsideMistlandsMode.LockedInPlace, "Wisplight behavior outside the Mistlands: VanillaOrbit, Off, or LockedInPlace.");
        EnableStoneOvenDoorTweaks = Config.Bind("Features", "StoneOvenDoorTweaks", true, "Use a tighter stone oven door proximity trigger and delay closing to reduce repeated open/close chatter.");
        EnableMaceKnockbackTweaks = Config.Bind("Features", "MaceKnockbackTweaks", true, "Apply lower primary and stronger secondary knockback to bronze, iron, silver, and needle maces.");
        EnableCreaturePushbackScaling = Config.Bind("Features", "CreaturePushbackScaling", true, "Apply a mild logarithmic pushback boost to heavier non-player creatures without changing actual rigidbody mass.");
        EnableThrownSpearPickupProtection = Config.Bind("Features", "ThrownSpearPickupProtection", true, "Prevent thrown spears from being auto-picked up by the wrong player.");
        EnableColdEggAutoPickup = Config.Bind("Features", "ColdEggAutoPickup", true, "Auto-pick up cold eggs and egg stacks while leaving warm eggs in place.");
        EnableAmmoRecipeBatchTweaks = Config.Bind("Features", "AmmoRecipeBatchTweaks", true, "Craft selected arrows and bolts in larger batches while keeping scarce ingredient costs close to vanilla.");
        EnableBearHeaddressRecipeTweak = Config.Bind("Features", "BearHeaddressRecipeTweak", true, "Remove the Bear Trophy requirement from Headdress of the Bear and replace it with common materials.");
        EnableMuckshakeFoodTweak = Config.Bind("Features", "MuckshakeFoodTweak", true, "Increase Muckshake health regeneration.");
        EnablePulledBearFoodTweak = Config.Bind("Features", "PulledBearFoodTweak", true, "Set Pulled Bear food health to 40.");
        EnableNoMapBiomeLabel = Config.Bind("Features", "NoMapBiomeLabel", true, "Show the current biome label in no-map mode while the map is closed.");
        EnableRestingTweaks = Config.Bind("Features", "RestingTweaks", true, "Reduce the resting delay and show a countdown on the Resting status icon.");
        EnableResourceTracker = Config.Bind("Features", "ResourceTracker", true, "Temporarily unavailable until it works on server-hosted games; this setting has no effect for now. Tracks collected, consumed, and currently invested resources per character and world.");
        EnableForgeRefinement = Config.Bind("Features", "ForgeOfPotentialRefinement", false, "Off by default while still in development. When on, the Forge of Potential refines supported weapons, armor, shields, capes and staves with guaranteed ranks instead of chance-based upgrades, and blocks other items; chests, pots and piles drop three times as many idols, and Ashlands and Deep North loot carries Flametal and Bloodgold idols. Chest loot follows the setting of the game or server that generates the area. Ranks stay on the item when this is off. Has no effect when ReforgedPotential is installed.");
        EnablePlayerDamageGruntSfx = Config.Bind("Features", "PlayerDamageGruntSfx", true, "Play player grunt SFX on fall and fire damage.");
        EnablePlayerDeathSfx = Config.Bind("Features", "PlayerDeathSfx", true, "Play player death SFX.");
        HaldorSenseRadius = Config.Bind("Tuning", "HaldorSenseRadius", 600f, new ConfigDescription("Distance in meters for the lighter Haldor direction sense message.", new AcceptableValueRange<float>(50f, 2000f)));
        PickaxeBedrockAudioVolume = Config.Bind("Tuning", "PickaxeBedrockAudioVolume", 1f, new ConfigDescription("Volume multiplier for the custom pickaxe bedrock audio.", new AcceptableValueRange<float>(0f, 1f)));
        // The hoe caps and refund fraction default to the same constants the getters fall back to,
        // so values do not change when binding happens.
        FlintHoeClearTargetCapConfig = Config.Bind("Tuning", "FlintHoeClearTargetCap", FlintHoeClearTargetCap, new ConfigDescription("Maximum brush objects the Flint Hoe can clear per click.", new AcceptableValueRange<int>(0, 20)));
        BronzeHoeClearTargetCapConfig = Config.Bind("Tuning", "BronzeHoeClearTargetCap", BronzeHoeClearTargetCap, new ConfigDescription("Maximum brush objects the Bronze Hoe and Hømmer can clear per click.", new AcceptableValueRange<int>(0, 20)));
        PickaxeDirtOnlyRefundFraction = Config.Bind("Tuning", "PickaxeDirtOnlyRefundFraction", DirtOnlyRefundFraction, new ConfigDescription("Fraction of paid pickaxe stamina refunded when the swing only hits dirt.", new AcceptableValueRange<float>(0f, 1f)));
        StoneOvenDoorTriggerRadius = Config.Bind("Tuning", "StoneOvenDoorTriggerRadius", StoneOvenDoorTriggerRadiusDefault, new ConfigDescription("Stone oven hatch proximity radius in meters. Vanilla is 2.", new AcceptableValueRange<float>(0.1f, 5f)));
        StoneOvenDoorCloseDelaySeconds = Config.Bind("Tuning", "StoneOvenDoorCloseDelaySeconds", StoneOvenDoorCloseDelayDefaultSeconds, new ConfigDescription("Seconds the stone oven hatch waits before closing after the last nearby player leaves.", new AcceptableValueRange<float>(0f, 30f)));
    }
    /// <summary>
    /// Marks enabled entries whose cleaned prefab name starts with sfx_ as attached, so the spawned
    /// sound is parented to the effect's origin instead of staying where it started. Returns how
    /// many entries changed; entries already attached are not counted, so a second call on the same
    /// list returns 0.
    /// </summary>
    private static int ForceAttachSoundEffects(EffectList? effects)
    {
        if (!HasEffects(effects))
        {
            return 0;
        }

        int patchedEffectCount = 0;
        foreach (var effectData in effects!.m_effectPrefabs)
        {
            // Null, prefab-less or disabled entries are skipped and left as they are.
            if (effectData is null || effectData.m_prefab is null || !effectData.m_enabled)
            {
                continue;
            }

            string prefabName = CleanPrefabName(effectData.m_prefab.name);
            if (!ShouldAttachCreatureOriginSoundPrefab(prefabName))
            {
                continue;
            }

            if (!effectData.m_attach)
            {
                effectData.m_attach = true;
                patchedEffectCount++;
            }
        }

        return patchedEffectCount;
    }
    private static bool ShouldAttachCreatureOriginSoundPrefab(string prefabName)
    {
        return prefabName.StartsWith("sfx_", StringComparison.OrdinalIgnoreCase);
    }
    /// <summary>
    /// Reads the attack's weapon through the reflected field; null when the attack is null, the
    /// field was not found, or the value is not an ItemData.
    /// </summary>
    private static ItemDrop.ItemData? GetAttackWeapon(Attack? attack)
    {
        return attack is not null
            && s_attackWeaponField is not null
                ? s_attackWeaponField.GetValue(attack) as ItemDrop.ItemData
                : null;
    }
    /// <summary>
    /// The weapon's shared start effects and the attack's own start effects are both changed, since
    /// either list can hold the sound that plays.
    /// </summary>
    private static void NormalizeAttackStartSoundEffects(Attack? attack)
    {
        if (attack is null)
        {
            return;
        }

        ForceAttachSoundEffects(GetAttackWeapon(attack)?.m_shared?.m_startEffect);
        ForceAttachSoundEffects(attack.m_startEffect);
    }
    /// <summary>
    /// Same pairing as the start effects, applied to the trigger effects.
    /// </summary>
    private static void NormalizeAttackTriggerSoundEffects(Attack? attack)
    {
        if (attack is null)
        {
            return;
        }

        ForceAttachSoundEffects(GetAttackWeapon(attack)?.m_shared?.m_triggerEffect);
        ForceAttachSoundEffects(attack.m_triggerEffect);
    }
    /// <summary>
    /// Same pairing again, applied to the trail start effects.
    /// </summary>
    private static void NormalizeAttackTrailSoundEffects(Attack? attack)
    {
        if (attack is null)
        {
            return;
        }

        ForceAttachSoundEffects(GetAttackWeapon(attack)?.m_shared?.m_trailStartEffect);
        ForceAttachSoundEffects(attack.m_trailStartEffect);
    }
    /// <summary>
    /// Only instances named Deer or Deer_0 after cleaning, ignoring case, are affected.
    /// </summary>
    private static bool IsDeerIdleSoundTarget(BaseAI? ai)
    {
        if (ai is null)
        {
            return false;
        }

        var cleanName = CleanPrefabName(ai.gameObject.name);
        return string.Equals(cleanName, "Deer", StringComparison.OrdinalIgnoreCase)
            || string.Equals(cleanName, "Deer_0", StringComparison.OrdinalIgnoreCase);
    }
    /// <summary>
    /// Swaps a deer's idle sound for its alerted effects while alerted and puts the saved idle
    /// sound back when calm. The original is kept in s_deerOriginalIdleSounds under the instance
    /// ID.
    /// </summary>
    private static void SetDeerAlertedIdleSoundState(BaseAI? deer, bool alerted)
    {
        if (!IsDeerIdleSoundTarget(deer))
        {
            return;
        }

        var deerId = deer.GetInstanceID();
        if (alerted)
        {
            if (!HasEffects(deer.m_alertedEffects))
            {
                return;
            }

            // Only the first alerted call stores the original: on a repeat call m_idleSound
            // already holds the alerted list, and saving it would overwrite the real idle sound.
            if (!s_deerOriginalIdleSounds.ContainsKey(deerId))
            {
                s_deerOriginalIdleSounds[deerId] = deer.m_idleSound;
            }

            ForceAttachSoundEffects(deer.m_alertedEffects);
            deer.m_idleSound = deer.m_alertedEffects!;
            return;
        }

        // A calm call for a deer that was never swapped changes nothing.
        if (!s_deerOriginalIdleSounds.TryGetValue(deerId, out var originalIdleSound))
        {
            return;
        }

        deer.m_idleSound = originalIdleSound;
        s_deerOriginalIdleSounds.Remove(deerId);
    }
    /// <summary>
    /// Drops the saved entry without restoring m_idleSound, so the dictionary no longer holds that
    /// ID.
    /// </summary>
    private static void ClearDeerAlertedIdleSoundState(BaseAI? ai)
    {
        if (ai is null)
        {
            return;
        }

        s_deerOriginalIdleSounds.Remove(ai.GetInstanceID());
    }
    /// <summary>
    /// Transpiler that looks for an ldnull which sits six instructions before a call to
    /// s_effectListCreateMethod, with an initobj of ZDOID four instructions after it. It replaces
    /// that null argument with the instance's own transform.
    /// </summary>
    private static IEnumerable<CodeInstruction> ReplaceEffectListCreateNullParentWithSelfTransform(IEnumerable<CodeInstruction> instructions)
    {
        var list = new List<CodeInstruction>(instructions);
        var replacementCount = 0;

        // The bound keeps i + 6 inside the list; Count is read again on each pass because an
        // insertion makes the list longer.
        for (var i = 0; i <= list.Count - 7; i++)
        {
            if (list[i].opcode != OpCodes.Ldnull ||
                list[i + 6].operand is not MethodInfo method ||
                method != s_effectListCreateMethod)
            {
                continue;
            }

            // The ZDOID initobj at i + 4 narrows the match to call sites with this exact argument
            // layout.
            if (list[i + 4].opcode != OpCodes.Initobj || !Equals(list[i + 4].operand, typeof(ZDOID)))
            {
                continue;
            }

            // ldnull becomes ldarg_0 followed by a call to the transform getter, so the argument
            // is this object's transform instead of null; i++ steps past the inserted call.
            list[i].opcode = OpCodes.Ldarg_0;
            list[i].operand = null;
            list.Insert(i + 1, new CodeInstruction(OpCodes.Call, s_componentTransformGetter));
            replacementCount++;
            i++;
        }

        // Exactly one match is required; zero or several throws, so a changed method body makes
        // the patch fail rather than alter the wrong place.
        if (replacementCount != 1)
        {
            throw new InvalidOperationException($"Expected one creature sound parent replacement, found {replacementCount}.");
        }

        return list;
    }
    /// <summary>
    /// Returns the master mixer's group named exactly SFX. The cache is reused only while it
    /// belongs to the current master mixer, so a replaced mixer triggers a new search.
    /// FindMatchingGroups can return several groups, hence the exact-name check. When none matches,
    /// null is returned and the next call searches again.
    /// </summary>
    private static AudioMixerGroup? GetCustomSfxMixer()
    {
        var audioMan = AudioMan.instance;
        if (audioMan is null || audioMan.m_masterMixer is null)
        {
            return null;
        }

        if (s_customSfxMixer is not null && s_customSfxMixer.audioMixer == audioMan.m_masterMixer)
        {
            return s_customSfxMixer;
        }

        s_customSfxMixer = null;
        foreach (var group in audioMan.m_masterMixer.FindMatchingGroups("SFX"))
        {
            if (group.name == "SFX")
            {
                s_customSfxMixer = group;
                break;
            }
        }

        return s_customSfxMixer;
    }
    /// <summary>
    /// Plays a fully 3D one-off clip from a temporary object placed at the position; without a clip
    /// or mixer group nothing is created.
    /// </summary>
    private static void PlayCustomSfxAtPoint(AudioClip? clip, Vector3 position, float volume, AudioMixerGroup? mixer)
    {
        if (clip is null || mixer is null)
        {
            return;
        }

        var audioObject = new GameObject("FenvoBex_CustomSfx")
        {
            transform =
            {
                position = position,
            },
        };

        var audioSource = audioObject.AddComponent<AudioSource>();
        audioSource.playOnAwake = false;
        audioSource.outputAudioMixerGroup = mixer;
        audioSource.spatialBlend = 1f;
        audioSource.volume = volume;
        audioSource.clip = clip;
        audioSource.Play();
        // Destroy's delay runs in scaled time while audio plays in real time, so the length is
        // scaled: a 2 s clip at timeScale 0.5 gets a 1 s delay. The 0.01 floor keeps the delay
        // above zero when timeScale is 0.
        Destroy(audioObject, clip.length * Mathf.Max(Time.timeScale, 0.01f));
    }
    /// <summary>
    /// Creates, once, a 2D source on the plugin's own object that bypasses effects, reverb zones
    /// and doppler, so the local player's voice plays at a steady level wherever the listener
    /// stands.
    /// </summary>
    private void EnsureFallDamageVoiceSource()
    {
        if (_fallDamageVoiceSource != null)
        {
            return;
        }

        _fallDamageVoiceSource = gameObject.AddComponent<AudioSource>();
        _fallDamageVoiceSource.playOnAwake = false;
        _fallDamageVoiceSource.loop = false;
        _fallDamageVoiceSource.spatialBlend = 0f;
        _fallDamageVoiceSource.volume = 1f;
        _fallDamageVoiceSource.dopplerLevel = 0f;
        _fallDamageVoiceSource.bypassEffects = true;
        _fallDamageVoiceSource.bypassListenerEffects = true;
        _fallDamageVoiceSource.bypassReverbZones = true;
        _fallDamageVoiceSource.reverbZoneMix = 0f;
        _fallDamageVoiceSource.spatialize = false;
    }
    /// <summary>
    /// The flag is set before the coroutine starts and never cleared, so repeated calls start at
    /// most one load per plugin instance, whatever its result.
    /// </summary>
    private void BeginFallDamageAudioLoad()
    {
        if (_fallDamageAudioLoadStarted)
        {
            return;
        }

        _fallDamageAudioLoadStarted = true;
        StartCoroutine(LoadFallDamageAudioClips());
    }
    /// <summary>
    /// Clears earlier clips, then loads the death clip, the male set and the female set in turn,
    /// each awaited before the next starts.
    /// </summary>
    private IEnumerator LoadFallDamageAudioClips()
    {
        s_localPlayerDeathClip = null;
        s_maleFallDamageClips.Clear();
        s_femaleFallDamageClips.Clear();

        yield return LoadSingleAudioClip(
            s_localPlayerDeathClipFileName,
            clip => s_localPlayerDeathClip = clip,
            "death");

        yield return LoadFallDamageAudioClipSet(s_maleFallDamageClipFileNames, s_maleFallDamageClips, "male");
        yield return LoadFallDamageAudioClipSet(s_femaleFallDamageClipFileNames, s_femaleFallDamageClips, "female");

        Log?.LogInfo($"[FenvoBex] Loaded death clip: {(s_localPlayerDeathClip != null ? "yes" : "no")}; {s_maleFallDamageClips.Count} male and {s_femaleFallDamageClips.Count} female fall grunt clip(s).");
    }
    /// <summary>
    /// Files load one at a time in list order; a file that fails is skipped, so destination can end
    /// up shorter than the name list.
    /// </summary>
    private IEnumerator LoadFallDamageAudioClipSet(IEnumerable<string> fileNames, List<AudioClip> destination, string label)
    {
        foreach (var fileName in fileNames)
        {
            yield return LoadSingleAudioClip(
                fileName,
                clip => destination.Add(clip),
                label);
        }
    }
    /// <summary>
    /// Finds one WAV by file name anywhere under the plugin's Assets folder and passes it to
    /// onLoaded; every failure logs a warning and ends without calling it.
    /// </summary>
    private IEnumerator LoadSingleAudioClip(string fileName, Action<AudioClip> onLoaded, string label)
    {
        var assemblyLocation = typeof(FenvoBexPlugin).Assembly.Location;
        var pluginDirectory = Path.GetDirectoryName(assemblyLocation);
        if (string.IsNullOrEmpty(pluginDirectory))
        {
            yield break;
        }

        var assetsDirectory = Path.Combine(pluginDirectory, "Assets");
        if (!Directory.Exists(assetsDirectory))
        {
            Log?.LogWarning($"[FenvoBex] Missing fall damage audio directory: {assetsDirectory}");
            yield break;
        }

        // Sorting ignoring case makes the pick stable when several subfolders hold the same name:
        // the alphabetically first path is used.
        var matchingFiles = Directory.GetFiles(assetsDirectory, fileName, SearchOption.AllDirectories);
        Array.Sort(matchingFiles, StringComparer.OrdinalIgnoreCase);
        if (matchingFiles.Length == 0)
        {
            Log?.LogWarning($"[FenvoBex] Missing fall damage {label} clip: {fileName}");
            yield break;
        }

        var filePath = matchingFiles[0];
        // AbsoluteUri turns the local path into an escaped file URI that UnityWebRequest accepts.
        // The clips are .wav files, so they are decoded as WAV.
        using var request = UnityWebRequestMultimedia.GetAudioClip(new Uri(filePath).AbsoluteUri, AudioType.WAV);
        yield return request.SendWebRequest();

        if (request.result != UnityWebRequest.Result.Success)
        {
            Log?.LogWarning($"[FenvoBex] Failed to load fall damage {label} clip '{filePath}': {request.error}");
            yield break;
        }

        var preloadedClip = DownloadHandlerAudioClip.GetContent(request);
        // A request can succeed yet yield no clip, so onLoaded only ever receives a non-null clip.
        if (preloadedClip == null)
        {
            Log?.LogWarning($"[FenvoBex] Fall damage {label} clip had no decoded audio content: {filePath}");
            yield break;
        }

        onLoaded(preloadedClip);
        Log?.LogInfo($"[FenvoBex] Loaded fall damage {label} clip: {filePath}");
    }
    private static bool IsFemalePlayer(Player? player)
    {
        return player is not null && player.GetPlayerModel() == FemalePlayerModelIndex;
    }
    /// <summary>
    /// Counts file names, not loaded clips, with the same gender fallback as GetDamageGruntClips.
    /// The sender picks a variant from this count and each receiver maps it onto its own loaded
    /// list, so a peer missing some files still plays something.
    /// </summary>
    private static int GetDamageGruntVariantCount(Player? player)
    {
        var clipCount = IsFemalePlayer(player)
            ? s_femaleFallDamageClipFileNames.Length
            : s_maleFallDamageClipFileNames.Length;
        if (clipCount == 0)
        {
            clipCount = IsFemalePlayer(player)
                ? s_maleFallDamageClipFileNames.Length
                : s_femaleFallDamageClipFileNames.Length;
        }

        return clipCount;
    }
    /// <summary>
    /// Female players use the female list, all others the male list; an empty list falls back to
    /// the other one.
    /// </summary>
    private static List<AudioClip> GetDamageGruntClips(Player? player)
    {
        var clips = IsFemalePlayer(player)
            ? s_femaleFallDamageClips
            : s_maleFallDamageClips;
        if (clips.Count == 0)
        {
            clips = IsFemalePlayer(player)
                ? s_maleFallDamageClips
                : s_femaleFallDamageClips;
        }

        return clips;
    }
    /// <summary>
    /// Registers a handler for PlayerSfxRpcName on this player's ZNetView; the lambda captures the
    /// player, so a received RPC plays at that player. With an invalid view nothing is registered
    /// and no SFX RPC for this player is handled.
    /// </summary>
    internal static void RegisterPlayerSfxRpc(Player player)
    {
        var networkView = player != null ? player.GetComponent<ZNetView>() : null;
        if (networkView == null || !networkView.IsValid())
        {
            return;
        }

        networkView.Register<int, int>(
            PlayerSfxRpcName,
            (sender, sfxType, variant) => RPC_PlayerSfx(player, sender, sfxType, variant));
    }
    /// <summary>
    /// Unknown sfxType values are ignored; variant is used only for damage grunts.
    /// </summary>
    private static void RPC_PlayerSfx(Player player, long sender, int sfxType, int variant)
    {
        if (player is null)
        {
            return;
        }

        switch (sfxType)
        {
            case PlayerSfxDamageGrunt:
                TryPlayPlayerDamageGrunt(player, variant);
                break;

            case PlayerSfxDeathSplat:
                TryPlayPlayerDeathSplat(player);
                break;
        }
    }
    /// <summary>
    /// Only the local player, through a view it owns, sends the grunt. The gap is measured in
    /// unscaled time, so pausing or time scale does not shorten it. The timestamp is updated only
    /// when an RPC is sent, so a call stopped by an earlier check does not restart the gap.
    /// </summary>
    internal static void TryBroadcastPlayerDamageGrunt(Player? player)
    {
        if (Instance is null || player is null || player != Player.m_localPlayer)
        {
            return;
        }

        if (Time.unscaledTime - Instance._lastFallDamageGruntTime < FallDamageGruntMinRepeatSeconds)
        {
            return;
        }

        var variantCount = GetDamageGruntVariantCount(player);
        if (variantCount == 0)
        {
            return;
        }

        var networkView = player.GetComponent<ZNetView>();
        if (networkView == null || !networkView.IsValid() || !networkView.IsOwner())
        {
            return;
        }

        Instance._lastFallDamageGruntTime = Time.unscaledTime;
        // Integer Random.Range excludes its upper bound, so the variant is 0 to variantCount − 1;
        // with three names it is 0, 1 or 2.
        networkView.InvokeRPC(ZNetView.Everybody, PlayerSfxRpcName, PlayerSfxDamageGrunt, UnityEngine.Random.Range(0, variantCount));
    }
    /// <summary>
    /// Same checks as the grunt but with its own timestamp and DeathSplatMinRepeatSeconds, so
    /// grunts and death sounds do not hold each other back; the variant is always 0.
    /// </summary>
    internal static void TryBroadcastPlayerDeathSplat(Player? player)
    {
        if (Instance is null || player is null || player != Player.m_localPlayer)
        {
            return;
        }

        if (Time.unscaledTime - Instance._lastDeathSplatTime < DeathSplatMinRepeatSeconds)
        {
            return;
        }

        var networkView = player.GetComponent<ZNetView>();
        if (networkView == null || !networkView.IsValid() || !networkView.IsOwner())
        {
            return;
        }

        Instance._lastDeathSplatTime = Time.unscaledTime;
        networkView.InvokeRPC(ZNetView.Everybody, PlayerSfxRpcName, PlayerSfxDeathSplat, 0);
    }
    /// <summary>
    /// The toggle is checked where the sound plays, so each client's own setting decides whether it
    /// hears grunts, whatever the sender has set.
    /// </summary>
    private static void TryPlayPlayerDamageGrunt(Player? player, int variant)
    {
        if (!IsFeatureEnabled(EnablePlayerDamageGruntSfx))
        {
            return;
        }

        var clips = GetDamageGruntClips(player);
        if (clips.Count == 0)
        {
            return;
        }

        // WrapIndex turns the received variant into an index inside the loaded list.
        PlayPlayerVoiceClip(player, clips[InputSanitizing.WrapIndex(variant, clips.Count)]);
    }
    private static void TryPlayPlayerDeathSplat(Player? player)
    {
        // Without a loaded death clip, or with the toggle off, the RPC is received but nothing
        // plays.
        if (!IsFeatureEnabled(EnablePlayerDeathSfx) || s_localPlayerDeathClip == null)
        {
            return;
        }

        PlayPlayerVoiceClip(player, s_localPlayerDeathClip);
    }
    /// <summary>
    /// The local player's clip goes through the reusable 2D voice source; any other player's clip
    /// plays in 3D at that player's position. Nothing plays when the SFX mixer group cannot be
    /// found.
    /// </summary>
    private static void PlayPlayerVoiceClip(Player? player, AudioClip? clip)
    {
        if (player is null || clip == null)
        {
            return;
        }

        var outputGroup = GetCustomSfxMixer();
        if (outputGroup == null)
        {
            return;
        }

        if (player == Player.m_localPlayer && Instance != null)
        {
            Instance.EnsureFallDamageVoiceSource();
        }

        if (player == Player.m_localPlayer && Instance != null && Instance._fallDamageVoiceSource != null)
        {
            Instance._fallDamageVoiceSource.Stop();
            // The group is assigned on every play because GetCustomSfxMixer may return a new group
            // after the master mixer changes.
            Instance._fallDamageVoiceSource.outputAudioMixerGroup = outputGroup;
            Instance._fallDamageVoiceSource.PlayOneShot(clip);
            return;
        }

        PlayCustomSfxAtPoint(clip, player.transform.position, 1f, outputGroup);
    }
    /// <summary>
    /// Built like the voice source, but its volume comes from GetPickaxeBedrockAudioVolume once, at
    /// creation. No source is created while the feature is off.
    /// </summary>
    private void EnsurePickaxeBedrockAudioSource()
    {
        if (!IsFeatureEnabled(EnablePickaxeBedrockAudio))
        {
            return;
        }

        if (_pickaxeBedrockAudioSource != null)
        {
            return;
        }

        _pickaxeBedrockAudioSource = gameObject.AddComponent<AudioSource>();
        _pickaxeBedrockAudioSource.playOnAwake = false;
        _pickaxeBedrockAudioSource.loop = false;
        _pickaxeBedrockAudioSource.spatialBlend = 0f;
        _pickaxeBedrockAudioSource.volume = GetPickaxeBedrockAudioVolume();
        _pickaxeBedrockAudioSource.dopplerLevel = 0f;
        _pickaxeBedrockAudioSource.bypassEffects = true;
        _pickaxeBedrockAudioSource.bypassListenerEffects = true;
        _pickaxeBedrockAudioSource.bypassReverbZones = true;
        _pickaxeBedrockAudioSource.reverbZoneMix = 0f;
        _pickaxeBedrockAudioSource.spatialize = false;
    }
    /// <summary>
    /// The feature is checked before the guard flag, so a call made while it is off does not use up
    /// the one load.
    /// </summary>
    private void BeginPickaxeBedrockAudioLoad()
    {
        if (!IsFeatureEnabled(EnablePickaxeBedrockAudio))
        {
            return;
        }

        if (_pickaxeBedrockAudioLoadStarted)
        {
            return;
        }

        _pickaxeBedrockAudioLoadStarted = true;
        StartCoroutine(LoadPickaxeBedrockAudioClips());
    }
    /// <summary>
    /// Clears the stored clip, then loads the first file named PickaxeBedrockAudioFileName under
    /// PickaxeBedrockAudioFolderName, in case-insensitive alphabetical order of path.
    /// </summary>
    private IEnumerator LoadPickaxeBedrockAudioClips()
    {
        s_pickaxeBedrockClip = null;

        var assemblyLocation = typeof(FenvoBexPlugin).Assembly.Location;
        var pluginDirectory = Path.GetDirectoryName(assemblyLocation);
        if (string.IsNullOrEmpty(pluginDirectory))
        {
            yield break;
        }

        var assetsDirectory = Path.Combine(pluginDirectory, PickaxeBedrockAudioFolderName);
        if (!Directory.Exists(assetsDirectory))
        {
            Log?.LogWarning($"[FenvoBex] Missing pickaxe bedrock audio directory: {assetsDirectory}");
            yield break;
        }

        var matchingFiles = Directory.GetFiles(assetsDirectory, PickaxeBedrockAudioFileName, SearchOption.AllDirectories);
        Array.Sort(matchingFiles, StringComparer.OrdinalIgnoreCase);
        if (matchingFiles.Length == 0)
        {
            Log?.LogWarning($"[FenvoBex] Missing pickaxe bedrock clip: {PickaxeBedrockAudioFileName}");
            yield break;
        }

        yield return LoadPickaxeBedrockAudioClip(matchingFiles[0]);
        Log?.LogInfo($"[FenvoBex] Loaded pickaxe bedrock clip: {(s_pickaxeBedrockClip != null ? s_pickaxeBedrockClip.FileName : "none")}.");
    }
    /// <summary>
    /// Decodes the file as MPEG, rejects it when TryGetRelevantAudioWindow finds no audible window,
    /// and otherwise stores it with its path, group and window as s_pickaxeBedrockClip. On any
    /// failure the field stays null, since the caller cleared it first.
    /// </summary>
    private IEnumerator LoadPickaxeBedrockAudioClip(string filePath)
    {
        using var request = UnityWebRequestMultimedia.GetAudioClip(
            new Uri(filePath).AbsoluteUri,
            AudioType.MPEG);

        yield return request.SendWebRequest();

        if (request.result != UnityWebRequest.Result.Success)
        {
            Log?.LogWarning($"[FenvoBex] Failed to load pickaxe bedrock clip '{filePath}': {request.error}");
            yield break;
        }

        var preloadedClip = DownloadHandlerAudioClip.GetContent(request);
        if (preloadedClip == null)
        {
            Log?.LogWarning($"[FenvoBex] Pickaxe bedrock clip had no decoded audio content: {filePath}");
            yield break;
        }

        var hasRelevantAudio = TryGetRelevantAudioWindow(
            preloadedClip,
            GetClipSampleRate(preloadedClip),
            GetClipChannelCount(preloadedClip),
            out var relevantStartSeconds,
            out var relevantEndSeconds,
            out var threshold,
            out var peakRms);

        if (!hasRelevantAudio)
        {
            Log?.LogInfo($"[FenvoBex] Rejected pickaxe bedrock clip because no meaningful audio was detected: {filePath} peakRms={peakRms:0.#####}.");
            yield break;
        }

        // The path is cut at the last folder marker, and the +1 drops the leading separator. A
        // file at .../<folder>/rock/hit.mp3 becomes <folder>/rock/hit.mp3, with group rock and
        // clip name hit.
        var filePathRelativeToPlugin = filePath;
        var marker = Path.DirectorySeparatorChar + PickaxeBedrockAudioFolderName + Path.DirectorySeparatorChar;
        var markerIndex = filePath.LastIndexOf(marker, StringComparison.OrdinalIgnoreCase);
        if (markerIndex >= 0)
        {
            filePathRelativeToPlugin = filePath.Substring(markerIndex + 1);
        }

        var normalizedPath = filePathRelativeToPlugin.Replace(Path.DirectorySeparatorChar, '/');
        var groupName = Path.GetFileName(Path.GetDirectoryName(filePathRelativeToPlugin) ?? string.Empty);
        var clipName = Path.GetFileNameWithoutExtension(filePath) ?? filePath;
        // The enabled state is read once here, at load time, and stored in the candidate.
        s_pickaxeBedrockClip = new AudioCandidate(
            "FenvoBex_PickaxeBedrockClip",
            normalizedPath,
            preloadedClip,
            IsPickaxeBedrockAudioEnabled(),
            groupName,
            clipName,
            peakRms,
            GetClipSampleRate(preloadedClip),
            GetClipChannelCount(preloadedClip),
            relevantStartSeconds,
            relevantEndSeconds);

        Log?.LogInfo($"[FenvoBex] Loaded pickaxe bedrock clip candidate: {s_pickaxeBedrockClip.FileName} rms={peakRms:0.#####} window={relevantStartSeconds:0.###}s-{relevantEndSeconds:0.###}s threshold={threshold:0.#####}.");
    }

    private static bool IsPickaxeBedrockAudioEnabled() => IsFeatureEnabled(EnablePickaxeBedrockAudio);
    private static int GetClipSampleRate(AudioClip clip) => clip.frequency;
    private static int GetClipChannelCount(AudioClip clip) => clip.channels;

    /// <summary>
    /// Measures the clip's loudness in 10 ms windows: the audible window runs from the first to the
    /// last window whose RMS reaches a tenth of the peak. A clip whose peak is below 0.001 counts
    /// as silent and has no window.
    /// </summary>
    private static bool TryGetRelevantAudioWindow(AudioClip clip, int sampleRate, int channels, out float startSeconds, out float endSeconds, out float threshold, out float peakRms)
    {
        // The outs are zeroed first so every false return leaves them at 0.
        startSeconds = endSeconds = threshold = peakRms = 0f;
        channels = Math.Max(1, channels);
        var samples = new float[clip.samples * channels];
        // GetData fills the interleaved samples of all channels; a zero rate, an empty clip or a
        // failed read returns false.
        if (sampleRate <= 0 || samples.Length == 0 || !clip.GetData(samples, 0))
        {
            return false;
        }

        // Windows are 10 ms: 441 frames at 44100 Hz. Rates below 100 Hz fall back to one frame per
        // window.
        var framesPerWindow = Math.Max(1, sampleRate / 100);
        // Ceiling division gives trailing frames their own window: 44100 frames make 100 windows,
        // 44101 make 101.
        var windowCount = (clip.samples + framesPerWindow - 1) / framesPerWindow;
        var windowRms = new float[windowCount];
        for (var window = 0; window < windowCount; window++)
        {
            // Offsets are into the interleaved array, so a stereo window spans 882 floats at 44100
            // Hz; last is clamped for the final partial window.
            var first = window * framesPerWindow * channels;
            var last = Math.Min(samples.Length, first + framesPerWindow * channels);
            double sum = 0;
            for (var i = first; i < last; i++)
            {
                sum += samples[i] * samples[i];
            }

            // RMS over every channel in the window; Max(1, ...) avoids dividing by zero.
            windowRms[window] = (float)Math.Sqrt(sum / Math.Max(1, last - first));
            peakRms = Math.Max(peakRms, windowRms[window]);
        }

        // Below 0.001 the clip counts as silent, though peakRms is still set for the log.
        if (peakRms < 0.001f)
        {
            return false;
        }

        // With peak 0.5 the threshold is 0.05. If windows 3 to 40 reach it at 44100 Hz, start is 3
        // × 441 / 44100 = 0.03 s and end is 41 × 441 / 44100 = 0.41 s. The peak window always
        // qualifies, so both indices are found.
        var loudness = threshold = peakRms * 0.1f;
        var firstLoud = Array.FindIndex(windowRms, rms => rms >= loudness);
        var lastLoud = Array.FindLastIndex(windowRms, rms => rms >= loudness);
        startSeconds = firstLoud * framesPerWindow / (float)sampleRate;
        // The end is capped at clip.samples so a partial last window cannot run past the clip's
        // length.
        endSeconds = Math.Min(clip.samples, (lastLoud + 1) * framesPerWindow) / (float)sampleRate;
        return true;
    }
}
