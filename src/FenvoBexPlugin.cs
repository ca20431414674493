/*
 * Holds the plugin's shared state: one BepInEx plugin class whose static ConfigEntry fields carry
 * feature switches and tuning values, next to constants and static runtime fields covering
 * torches, hoes, pickaxes, forge refinement, unlock markers, resource tracking, teleport tracking,
 * cheat sweeps and mod options. Most fields are static, so there is one copy for the process.
 * Fields marked ThreadStatic have a separate copy on each thread. The only behaviour here is
 * IsFeatureEnabled, which reads a boolean switch and falls back to a default when the entry has
 * not been assigned.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using FenvoBex.ResourceTracking;

namespace FenvoBex
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public partial class FenvoBexPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Each switch is null until something assigns it. Reading it through IsFeatureEnabled
        /// returns the caller's default for a null entry instead of throwing.
        /// </summary>
        internal static ConfigEntry<bool> EnableStandingTorchAndKilnTweaks;
        internal static ConfigEntry<bool> EnableWoodFireColors;
        internal static ConfigEntry<bool> EnableAlternateFireFuel;
        internal static ConfigEntry<bool> EnableFasterMonsterLoot;
        internal static ConfigEntry<bool> EnableRemoveCheatMarkings;
        internal static ConfigEntry<bool> EnableBuildAndRecipeUnlockMarkers;
        internal static ConfigEntry<bool> EnableNoMapBiomeLabel;
        internal static ConfigEntry<bool> EnableNightPopup;
        internal static ConfigEntry<bool> EnableHaldorSense;
        internal static ConfigEntry<bool> EnableRestingTweaks;
        internal static ConfigEntry<bool> EnableCrossbowLoadedPersistence;
        internal static ConfigEntry<bool> EnablePickaxeStaminaTweaks;
        internal static ConfigEntry<bool> EnablePickaxeDirtOnlyRefund;
        internal static ConfigEntry<bool> EnablePickaxeBedrockAudio;
        internal static ConfigEntry<bool> EnableCustomHoes;
        internal static ConfigEntry<bool> EnableGroundPickupClearing;
        internal static ConfigEntry<bool> EnableCraftingSortToggle;
        internal static ConfigEntry<bool> EnablePlantGrowthTimer;
        internal static ConfigEntry<bool> EnableWisplightAutoRetract;
        internal static ConfigEntry<bool> EnableStoneOvenDoorTweaks;
        internal static ConfigEntry<bool> EnableMaceKnockbackTweaks;
        internal static ConfigEntry<bool> EnableCreaturePushbackScaling;
        internal static ConfigEntry<bool> EnableThrownSpearPickupProtection;
        internal static ConfigEntry<bool> EnableResourceTracker;
        internal static ConfigEntry<bool> EnableForgeRefinement;
        internal static ConfigEntry<bool> EnableColdEggAutoPickup;
        internal static ConfigEntry<bool> EnablePlayerDamageGruntSfx;
        internal static ConfigEntry<bool> EnablePlayerDeathSfx;
        internal static ConfigEntry<bool> EnableAmmoRecipeBatchTweaks;
        internal static ConfigEntry<bool> EnableBearHeaddressRecipeTweak;
        internal static ConfigEntry<bool> EnableMuckshakeFoodTweak;
        internal static ConfigEntry<bool> EnablePulledBearFoodTweak;
        /// <summary>
        /// The only enum-valued setting. Its value set is whatever WisplightOutsideMistlandsMode
        /// declares.
        /// </summary>
        internal static ConfigEntry<WisplightOutsideMistlandsMode> WisplightOutsideMistlandsBehavior;
        internal static ConfigEntry<float> HaldorSenseRadius;
        internal static ConfigEntry<int> BrightnessPercent;
        internal static ConfigEntry<float> PickaxeBedrockAudioVolume;
        /// <summary>
        /// These Config-suffixed entries sit beside the same-named consts FlintHoeClearTargetCap
        /// (1) and BronzeHoeClearTargetCap (2). Check which of the two a use reads before changing
        /// either.
        /// </summary>
        internal static ConfigEntry<int> FlintHoeClearTargetCapConfig;
        internal static ConfigEntry<int> BronzeHoeClearTargetCapConfig;
        internal static ConfigEntry<float> PickaxeDirtOnlyRefundFraction;
        internal static ConfigEntry<float> StoneOvenDoorTriggerRadius;
        internal static ConfigEntry<float> StoneOvenDoorCloseDelaySeconds;

        /// <summary>
        /// Static and null until assigned. Any reader has to handle the null case.
        /// </summary>
        private static AudioMixerGroup s_customSfxMixer;

        /// <summary>
        /// ThreadStatic fields start at their default on every thread, because a field initializer
        /// would run on only one thread. This depth starts at 0 and the set below starts null on
        /// each thread, so the set has to be created before first use.
        /// </summary>
        [ThreadStatic] private static int s_localPickaxeVegetationAudioDepth;
        [ThreadStatic] private static HashSet<int> s_localPickaxeVegetationAudioTargets;

        /// <summary>
        /// An instance field, unlike most state here, so it belongs to one plugin object rather
        /// than the process.
        /// </summary>
        private bool _pinHelpShown;
        private static string s_vanillaHoeName;
        /// <summary>
        /// The tutorial type and field names are plain strings rather than compiled references. A
        /// renamed game type or field shows up only at runtime, not as a build error.
        /// </summary>
        private const string TutorialTypeName = "Tutorial";
        private const string TutorialTextTypeName = "TutorialText";
        private const string TutorialTextsFieldName = "m_texts";
        private const string TutorialKnownTextsFieldName = "m_knownTexts";
        private const string CompendiumAssetsFolderName = "Assets";
        private const string CompendiumMarkdownFolderName = "Compendium";
        private const string FenvoBexCompendiumMarkdownFileName = "valheimbutbetter.md";
        /// <summary>
        /// Both stay null until assigned, so static code that runs earlier cannot log through Log
        /// or reach Instance.
        /// </summary>
        internal static ManualLogSource Log;
        internal static FenvoBexPlugin Instance;
        internal static GameObject FlintHoePrefab;
        internal static GameObject BronzeHoePrefab;
        internal static EffectList FlintHoePreviewEffect;
        internal static string FlintHoePreviewEffectSource;
        /// <summary>
        /// These stamina costs default to 0 until assigned.
        /// </summary>
        internal static float FlintHoeBaseStaminaCost;
        internal static float FlintHoeExtraClearStaminaCost;
        internal static float BronzeHoeBaseStaminaCost;
        internal static float BronzeHoeExtraClearStaminaCost;
        /// <summary>
        /// These one-shot flags start false, so each matching message can be logged once per
        /// process.
        /// </summary>
        private static bool s_loggedTutorialApiWarning;
        private static bool s_loggedCompendiumInjection;
        private static bool s_developerCommandsRegistered;
        private static Player s_developerPlayer;
        private static ZNet s_developerNetwork;
        private static DeveloperModes s_developerOwnedModes;

        /// <summary>
        /// Private consts are copied into each use at compile time. Changing them needs a rebuild
        /// of this assembly only.
        /// </summary>
        private const int AmmoRecipeBatchTargetAmount = 100;
        private const int AmmoRecipeBatchScaleFactor = 5;

        private const string BearHeaddressRecipeName = "Recipe_HelmetBerserker";
        private const string BearHeaddressOutputPrefabName = "HelmetBerserker";
        /// <summary>
        /// Null until an array is stored. Null therefore means no requirement list has been kept
        /// yet.
        /// </summary>
        private static Piece.Requirement[] s_vanillaBearHeaddressRequirements;

        private const float CreaturePushbackMassBaseline = 10f;
        private const float CreaturePushbackMassLogStrength = 0.25f;
        /// <summary>
        /// The pushback ceiling is a factor of 2. The baseline mass of 10 and the log strength of
        /// 0.25 are the other two inputs named for that scaling.
        /// </summary>
        private const float CreaturePushbackMaxMultiplier = 2f;
        /// <summary>
        /// Data keys carry a FenvoBex prefix, so they stay distinct from unprefixed keys in the
        /// same store. Renaming one changes which stored value it finds.
        /// </summary>
        private const string PersistentLoadedCrossbowDataKey = "FenvoBex.PersistentLoadedCrossbow";
        /// <summary>
        /// This player and item pair is per thread, so the pair set on one thread is invisible to
        /// another.
        /// </summary>
        [ThreadStatic] private static Player s_loadedWeaponPreservePlayer;
        [ThreadStatic] private static ItemDrop.ItemData s_loadedWeaponPreserveItem;
        private static DropTable s_idolDropTable;
        private static GameObject HoemmerPrefab;
        private static Sprite s_hoemmerIcon;
        private const string ForgeRefinementDataKey = "FenvoBex.ForgeRefinement";
        private const string ForgeRecipeNamePrefix = "FenvoBex_ForgeRefinement_";
        /// <summary>
        /// These are GUID strings in the same dotted style as PluginGuid. A lookup by them matches
        /// only an exact, case-sensitive string.
        /// </summary>
        private const string ReforgedPotentialGuid = "akuichi.ReforgedPotential";
        private const string EpicLootGuid = "randyknapp.mods.epicloot";
        private static ObjectDB s_forgePrefabMapSource;
        private static bool s_reforgedPotentialLogged;
        private static ForgeRefinementCarry s_forgeRefinementCarry;
        /// <summary>
        /// Unlike the attack flags below, this depth counter is not ThreadStatic and is shared
        /// across threads.
        /// </summary>
        private static int s_forgeCraftPressDepth;
        [ThreadStatic] private static bool s_forgeAttackContextActive;
        [ThreadStatic] private static bool s_forgeAttackIsSecondary;
        /// <summary>
        /// The preview item, key and text are three separate statics. Nothing here keeps them in
        /// step when one of them changes.
        /// </summary>
        private static ItemDrop.ItemData s_forgePreviewItem;
        private static string s_forgePreviewKey;
        private static string s_forgePreviewText;
        private const string ForgeSummonHealthKey = "FenvoBex.ForgeSummonHealth";
        private const string ForgeRootDamageKey = "FenvoBex.ForgeRootDamage";
        [ThreadStatic] private static ForgeChannelSpawn s_forgeChannelSpawn;
        private static AudioClip s_localPlayerDeathClip;
        private static NamedAudioClip s_pickaxeBedrockClip;
        /// <summary>
        /// Three alternative prefab names appear for the same drink. Matching any of them covers
        /// each spelling.
        /// </summary>
        private const string MuckshakePrefabName = "ShocklateSmoothie";
        private const string MuckshakeAlternatePrefabName = "ShockolateSmoothie";
        private const string MuckshakeLegacyPrefabName = "Muckshake";
        private const string MuckshakeNameKey = "$item_shocklatesmoothie";
        private const float MuckshakeHealthRegen = 2f;
        private const string NewUnlockMarkerObjectName = "BB_NewUnlockMarker";
        /// <summary>
        /// Seen-marker keys are lowercase prefixes. A full key is formed by appending an
        /// identifier, so changing a prefix makes previously stored keys unreachable.
        /// </summary>
        private const string NewBuildPieceSeenKeyPrefix = "fenvobex_seen_piece_";
        private const string NewCraftRecipeSeenKeyPrefix = "fenvobex_seen_recipe_";
        /// <summary>
        /// The refresh interval is 0.5 seconds, which allows at most two refreshes per second when
        /// it is measured against the stored next time.
        /// </summary>
        private const float BuildPieceMarkerRefreshInterval = 0.5f;
        private static Hud s_buildPieceMarkerHud;
        private static Player s_buildPieceMarkerPlayer;
        /// <summary>
        /// Typed as object, so it can hold any reference, and readers must cast it back to its
        /// actual type.
        /// </summary>
        private static object s_buildPieceMarkerPieces;
        private static bool s_buildPieceMarkerEnabled;
        private static float s_nextBuildPieceMarkerRefresh;
        private static int s_buildPieceSeenVersion;
        private const string NoMapBiomeLabelObjectName = "BB_NoMapBiomeLabel";
        private static TMP_Text s_noMapBiomeLabel;
        [ThreadStatic] private static Attack s_activePickaxeAttack;
        [ThreadStatic] private static int s_activePickaxeAttackDepth;
        /// <summary>
        /// Null on each thread until a stack is created there. Pushes and pops made on one thread
        /// never affect another thread's stack.
        /// </summary>
        [ThreadStatic] private static Stack<EffectList> s_suppressedBedrockPlacementEffects;
        /// <summary>
        /// The fixed pickaxe stamina costs rise by tier: 6, 7, 8 and 10.
        /// </summary>
        private const float AntlerPickaxeStaminaCost = 6f;
        private const float BronzePickaxeStaminaCost = 7f;
        private const float IronPickaxeStaminaCost = 8f;
        private const float BlackMetalPickaxeStaminaCost = 10f;
        /// <summary>
        /// This const 0.5 is separate from the PickaxeDirtOnlyRefundFraction config entry.
        /// </summary>
        private const float DirtOnlyRefundFraction = 0.5f;
        private static ActivePickaxeSwingState s_activePickaxeSwing;
        private const float PotionDrinkDuration = 0.5f;
        private const string PulledBearPrefabName = "PulledBear";
        private const float PulledBearHealth = 40f;
        /// <summary>
        /// The nullable float tells "not captured" (null) apart from a captured health value,
        /// including 0.
        /// </summary>
        private static float? s_vanillaPulledBearHealth;
        private const string ResourceTrackerButtonName = "BB_ResourceTrackerButton";
        private const string ResourceTrackerPanelName = "BB_ResourceTrackerPanel";
        private const string ResourceTrackerTitle = "Resource Tracker";
        /// <summary>
        /// The tracker panel is 920 by 650 units, with a 16-unit scrollbar.
        /// </summary>
        private const float ResourceTrackerPanelWidth = 920f;
        private const float ResourceTrackerPanelHeight = 650f;
        private const float ResourceTrackerScrollbarWidth = 16f;
        /// <summary>
        /// Holding the ZRoutedRpc reference lets later code compare by reference whether the
        /// current instance is the same one.
        /// </summary>
        private static ZRoutedRpc s_resourceTrackerRegisteredRpc;
        private static float s_resourceTrackerNextSaveTime;
        private static float s_resourceTrackerNextStorageRetryTime;
        private static int s_resourceTrackerUsageContextDepth;
        private static GameObject s_resourceTrackerPanel;
        private static RectTransform s_resourceTrackerRowsRoot;
        private static TMP_InputField s_resourceTrackerSearchInput;
        private static TMP_Text s_resourceTrackerTemplateText;
        /// <summary>
        /// A timestamp that starts at 0.
        /// </summary>
        private static float s_resourceTrackerResetConfirmUntil;
        private const string RestingCountdownObjectName = "BB_RestingCountdown";
        /// <summary>
        /// The resting delay of 15 seconds is 5 seconds shorter than the 20 held as
        /// VanillaRestingDelaySeconds.
        /// </summary>
        private const float RestingDelaySeconds = 15f;
        private const float VanillaRestingDelaySeconds = 20f;
        /// <summary>
        /// Internal, so any code in the assembly can read it. A 30-degree half angle spans 60
        /// degrees in total, 30 on each side of the centre line.
        /// </summary>
        internal const float SailingDeadZoneHalfAngle = 30f;
        private const string ThrownSpearThrowerIdentityDataKey = "FenvoBex.ThrownSpearThrowerIdentity";
        private static PendingThrownSpearContext s_pendingThrownSpearContext;
        private static int s_autoPickupContextDepth;
        private const string StoneOvenPrefabName = "piece_oven";
        private const string StoneOvenHatchProxyName = "HatchProxy";
        private const string StoneOvenDoorsName = "doors";
        /// <summary>
        /// These are the defaults beside the config entries StoneOvenDoorTriggerRadius and
        /// StoneOvenDoorCloseDelaySeconds: 0.3 units and 5 seconds.
        /// </summary>
        private const float StoneOvenDoorTriggerRadiusDefault = 0.3f;
        private const float StoneOvenDoorCloseDelayDefaultSeconds = 5f;
        /// <summary>
        /// The teleport timing steps are 5 seconds for the stuck log, 10 seconds for recovery and
        /// 2.25 seconds for transient sound cleanup.
        /// </summary>
        private const float NonDistantTeleportStuckLogSeconds = 5f;
        private const float NonDistantTeleportRecoverySeconds = 10f;
        private const float NonDistantTeleportTransientSfxCleanupSeconds = 2.25f;
        /// <summary>
        /// A 0.1-unit tolerance, so position differences smaller than this count as the same
        /// target.
        /// </summary>
        private const float TeleportTrackingPositionEpsilon = 0.1f;
        /// <summary>
        /// A cap of 8 entries for missing teleport objects.
        /// </summary>
        private const int MaxLoggedMissingTeleportObjects = 8;
        private static bool s_trackingTeleportState;
        private static bool s_attemptedTrackedTeleportTransientSfxCleanup;
        private static bool s_loggedStuckTeleport;
        private static bool s_recoveredStuckTeleport;
        private static bool s_lastTrackedDistantTeleport;
        private static float s_lastTrackedTeleportTimer;
        private static Vector3 s_lastTrackedTeleportTarget;
        private const float WeaponKnockbackBaseForce = 40f;
        /// <summary>
        /// Multiplied against the 40 base force, this factor of 4 gives 160.
        /// </summary>
        private const float WeaponKnockbackSecondaryForceMultiplier = 4f;
        /// <summary>
        /// The ".v1" suffix is part of the key itself. A different suffix names a different stored
        /// entry.
        /// </summary>
        private const string FireFuelQueueKey = "FenvoBex.FireFuelQueue.v1";
        private const int FireFuelPacketMarker = 0x42424631;
        private const string CustomHoePrefabDataKey = "FenvoBex.CustomHoePrefab";
        private static int s_hoeClearDamageTextSuppressDepth;
        private static float s_hoeClearDamageTextSuppressUntil;
        /// <summary>
        /// Two depth counters and a timestamp, all shared across threads because none is
        /// ThreadStatic.
        /// </summary>
        private static int s_hoeClearDropSuppressDepth;
        /// <summary>
        /// The cheat sweep runs on a 3-second interval, with a stride of 256 and a cap of 50000
        /// cleaned revisions.
        /// </summary>
        private const float CheatSweepInterval = 3f;
        private const int CheatSweepTimeCheckStride = 256;
        private const int CheatCleanedRevisionLimit = 50000;
        private static int s_cheatSweepNext;
        private static ZNetScene s_cheatCleanupScene;
        private static float s_nextCheatCleanup;
        private const string CustomItemIdDataKey = "FenvoBex.CustomItemId";
        private const string CustomItemPersistenceVersionDataKey = "FenvoBex.CustomItemPersistenceVersion";
        /// <summary>
        /// Item ids use a "fenvobex:" prefix. They are compared as exact strings.
        /// </summary>
        private const string FlintHoeItemId = "fenvobex:hoe_flint";
        private const string BronzeHoeItemId = "fenvobex:hoe_bronze";
        private const string DvergerHeadlightPrefabName = "HelmetDverger";
        private const string HoemmerPrefabName = "Hoemmer";
        /// <summary>
        /// The display name contains a non-ASCII character, so the source file's encoding must
        /// preserve it.
        /// </summary>
        private const string HoemmerDisplayName = "Hømmer";
        private const string HoemmerItemId = "fenvobex:hoemmer";
        private const float TrackedSceneInstanceScanInterval = 0.5f;
        private const string ModOptionsButtonName = "BB_ModOptionsButton";
        private const string ModOptionsPanelName = "BB_ModOptionsPanel";
        private const string ModOptionsTitle = "FenvoBex Options";
        private const float ModOptionsPanelWidth = 760f;
        private const float ModOptionsPanelHeight = 720f;
        /// <summary>
        /// The options panel is 760 by 720 units, with a scroll sensitivity of 900 and a 16-unit
        /// scrollbar.
        /// </summary>
        private const float ModOptionsScrollSensitivity = 900f;
        private const float ModOptionsScrollbarWidth = 16f;
        /// <summary>
        /// Config saves wait 0.5 seconds.
        /// </summary>
        private const float PluginConfigSaveDelaySeconds = 0.5f;
        private static GameObject s_activeModOptionsPanel;
        /// <summary>
        /// Instance state that holds the previous inside/outside result for the radius check.
        /// </summary>
        private bool _wasInsideHaldorPotentialRadius;
        /// <summary>
        /// Null means no world UID has been recorded yet. A value of 0 still counts as recorded.
        /// </summary>
        private static long? s_haldorSenseWorldUid;
        private static string s_haldorDiscoveredKey;
        private static string s_haldorBannerShownKey;
        private static float s_haldorNextCandidateScan;
        private static bool s_haldorCandidateScanFailed;
        /// <summary>
        /// These must be consts because the BepInPlugin attribute accepts only compile-time
        /// constants. BepInEx names the plugin's config file after PluginGuid, so changing the GUID
        /// points to a different config file.
        /// </summary>
        public const string PluginGuid = "com.fenvobex";
        public const string PluginName = "FenvoBex";
        public const string PluginVersion = "1.2.15";
        private const string VanillaHoePrefabName = "Hoe";
        private const string FlintHoePrefabName = "HoeFlint";
        private const string BronzeHoePrefabName = "HoeBronze";
        private const string StandingWoodTorchPrefabName = "piece_groundtorch_wood";
        /// <summary>
        /// The standing torch's fuel target is 5.
        /// </summary>
        private const int TorchTargetMaxFuel = 5;
        private const string StoneHoeDisplayName = "Stone Hoe";
        private const string FlintHoeDisplayName = "Flint Hoe";
        private const string BronzeHoeDisplayName = "Bronze Hoe";
        /// <summary>
        /// These are scaling factors. For example, a cost of 10 times 0.2 is 2, and times 0.5 is 5.
        /// </summary>
        private const float FlintHoeTerrainCostMultiplier = 0.2f;
        private const float FlintHoeClearTotalCostMultiplier = 0.5f;
        private const int FlintHoeClearTargetCap = 1;
        private const int BronzeHoeClearTargetCap = 2;
        /// <summary>
        /// Minimum repeat gaps of 0.15 seconds for the grunt and 0.5 seconds for the death sound.
        /// </summary>
        private const float FallDamageGruntMinRepeatSeconds = 0.15f;
        private const float DeathSplatMinRepeatSeconds = 0.5f;
        /// <summary>
        /// The sender and the receiver must agree on both the RPC name and the sound codes, 0 for
        /// the grunt and 1 for the death splat.
        /// </summary>
        private const string PlayerSfxRpcName = "FenvoBex_PlayerSfx";
        private const int PlayerSfxDamageGrunt = 0;
        private const int PlayerSfxDeathSplat = 1;
        private const string PickaxeTerrainHitPrefabName = "digg_v3";
        private const string PickaxeBedrockAudioFolderName = "Assets";
        private const string PickaxeBedrockAudioFileName = "metal-hit-55.mp3";
        private const string PickaxeBedrockAudioRpcName = "FenvoBex_PickaxeBedrockAudio";
        private const string ResourceTrackerRpcName = "FenvoBex_ResourceTrackerEvent";
        private const string ResourceTrackedPieceZdoKey = "FenvoBex_ResourceTrackedPiece";
        /// <summary>
        /// Bedrock candidates last 0.4 seconds and must lie within 1 unit, and repeats are at least
        /// 0.05 seconds apart.
        /// </summary>
        private const float PickaxeBedrockCandidateLifetimeSeconds = 0.4f;
        private const float PickaxeBedrockCandidateMaxDistance = 1f;
        private const float PickaxeBedrockMinRepeatSeconds = 0.05f;
        /// <summary>
        /// Resource tracker saves are debounced by 2 seconds.
        /// </summary>
        private const float ResourceTrackerSaveDebounceSeconds = 2f;
        private const string NightPopupText = "Darkness Falls";
        private const int FemalePlayerModelIndex = 1;
        private static PickaxeBedrockCandidate s_pickaxeBedrockCandidate;
        private static ResourceTrackerBuildContext s_resourceTrackerBuildContext;
        private static bool s_hasNightPopupState;
        private static bool s_wasNightLastUpdate;
        /// <summary>
        /// Per-instance audio sources, each paired with a flag that starts false and marks whether
        /// its load has begun.
        /// </summary>
        private AudioSource _fallDamageVoiceSource;
        private AudioSource _pickaxeBedrockAudioSource;
        private bool _fallDamageAudioLoadStarted;
        private bool _pickaxeBedrockAudioLoadStarted;

        /// <summary>
        /// The null-conditional access followed by ?? returns defaultValue only when entry is null.
        /// For example, IsFeatureEnabled(null) is true and IsFeatureEnabled(null, false) is false,
        /// while an assigned entry always returns its own Value whatever the default.
        /// </summary>
        internal static bool IsFeatureEnabled(ConfigEntry<bool> entry, bool defaultValue = true) => entry?.Value ?? defaultValue;
    }
}
