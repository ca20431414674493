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
        /// Config entries stay null until bound; read them through IsFeatureEnabled.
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
        internal static ConfigEntry<WisplightOutsideMistlandsMode> WisplightOutsideMistlandsBehavior;
        internal static ConfigEntry<float> HaldorSenseRadius;
        internal static ConfigEntry<int> BrightnessPercent;
        internal static ConfigEntry<float> PickaxeBedrockAudioVolume;
        internal static ConfigEntry<int> FlintHoeClearTargetCapConfig;
        internal static ConfigEntry<int> BronzeHoeClearTargetCapConfig;
        internal static ConfigEntry<float> PickaxeDirtOnlyRefundFraction;
        internal static ConfigEntry<float> StoneOvenDoorTriggerRadius;
        internal static ConfigEntry<float> StoneOvenDoorCloseDelaySeconds;
        private static readonly FieldInfo s_attackWeaponField = AccessTools.Field(typeof(Attack), "m_weapon");
        private static readonly MethodInfo s_effectListCreateMethod = AccessTools.Method(typeof(EffectList), "Create", new Type[] { typeof(Transform) });
        private static readonly MethodInfo s_componentTransformGetter = AccessTools.PropertyGetter(typeof(Component), nameof(Component.transform));

        private static readonly Dictionary<int, EffectList> s_deerOriginalIdleSounds = new Dictionary<int, EffectList>();
        private static AudioMixerGroup s_customSfxMixer;

        /// <summary>
        /// ThreadStatic fields get no per-thread initializer, so this depth starts at zero on every
        /// thread and must go back to zero when the nested scope ends.
        /// </summary>
        [ThreadStatic] private static int s_localPickaxeVegetationAudioDepth;
        /// <summary>
        /// Null on each thread until first used, so it must be created lazily and not assumed to
        /// exist.
        /// </summary>
        [ThreadStatic] private static HashSet<int> s_localPickaxeVegetationAudioTargets;

        private bool _pinHelpShown;
        /// <summary>
        /// Keyed by prefab instance; a recreated prefab object counts as a new key.
        /// </summary>
        private static readonly Dictionary<GameObject, TerrainRadii> s_vanillaTerrainRadii = new Dictionary<GameObject, TerrainRadii>();
        private static string s_vanillaHoeName;
        private const string TutorialTypeName = "Tutorial";
        private const string TutorialTextTypeName = "TutorialText";
        private const string TutorialTextsFieldName = "m_texts";
        private const string TutorialKnownTextsFieldName = "m_knownTexts";
        private const string CompendiumAssetsFolderName = "Assets";
        private const string CompendiumMarkdownFolderName = "Compendium";
        private const string FenvoBexCompendiumMarkdownFileName = "valheimbutbetter.md";
        /// <summary>
        /// Despite the name, these flags also include public members.
        /// </summary>
        private static readonly BindingFlags s_nonPublicInstanceFlags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        /// <summary>
        /// Despite the name, this covers public as well as non-public static members.
        /// </summary>
        private static readonly BindingFlags s_nonPublicTypeFlags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static;
        private static readonly FenvoBexCompendiumEntry[] s_fenvoBexCompendiumEntries =
        {
            new FenvoBexCompendiumEntry("Recipe_GSW_IdolLight", "Recipe_SwordJotunbane"),
            new FenvoBexCompendiumEntry("Recipe_GSW_MoonFlor渹el", "Recipe_SwordCheat")
        };
        internal static ManualLogSource Log;
        internal static FenvoBexPlugin Instance;
        internal static GameObject FlintHoePrefab;
        internal static GameObject BronzeHoePrefab;
        internal static EffectList FlintHoePreviewEffect;
        internal static string FlintHoePreviewEffectSource;
        internal static float FlintHoeBaseStaminaCost;
        internal static float FlintHoeExtraClearStaminaCost;
        internal static float BronzeHoeBaseStaminaCost;
        internal static float BronzeHoeExtraClearStaminaCost;
        private static bool s_loggedTutorialApiWarning;
        private static bool s_loggedCompendiumInjection;
        private static readonly MethodInfo DeveloperPlayerTakesInput = AccessTools.Method(typeof(Player), "TakeInput");
        private static readonly MethodInfo DeveloperTameCreature = AccessTools.Method(typeof(Character), "SetTamed");
        /// <summary>
        /// Ordinal comparison, so commands match only with this exact lowercase spelling.
        /// </summary>
        private static readonly HashSet<string> DeveloperPlayerCommands =
            new HashSet<string>(new[] { "tamehover", "thover", "tamecircle", "tcircle", "tamecirclestop", "tcirclestop", "tamestop", "tstop", "tameak47", "tak47" }, StringComparer.Ordinal);
        private static bool s_developerCommandsRegistered;
        private static Player s_developerPlayer;
        private static ZNet s_developerNetwork;
        private static DeveloperModes s_developerOwnedModes;

        /// <summary>
        /// Together with the scale factor: a recipe that makes 20 per craft reaches the target of
        /// 100 when multiplied by 5.
        /// </summary>
        private const int AmmoRecipeBatchTargetAmount = 100;
        private const int AmmoRecipeBatchScaleFactor = 5;
        /// <summary>
        /// Keyed by the recipe instance, so a stored amount applies only to that loaded object and
        /// not to a copy made later.
        /// </summary>
        private static readonly Dictionary<Recipe, int> s_vanillaAmmoRecipeAmounts = new Dictionary<Recipe, int>();
        /// <summary>
        /// Keyed by requirement instance for the same reason; a rebuilt requirement array does not
        /// hit these entries.
        /// </summary>
        private static readonly Dictionary<Piece.Requirement, int> s_vanillaAmmoRequirementAmounts = new Dictionary<Piece.Requirement, int>();
        private static readonly AmmoRecipeBatchTweakDefinition[] s_ammoRecipeBatchTweakDefinitions =
        {
            new AmmoRecipeBatchTweakDefinition("ammo_wood", new[] { "$item_ammowood", "$item_arrowwood", "$mod_fenvobex_item_ammowood" }),
            new AmmoRecipeBatchTweakDefinition("ammo_bronzebodkin", new[] { "$item_ammobronzebodkin", "$item_arrowbronzebodkin", "$mod_fenvobex_item_ammobronzebodkin" }),
            new AmmoRecipeBatchTweakDefinition("ammo_cane", new[] { "$item_ammocane", "$item_arrowcane", "$mod_fenvobex_item_ammocane" }),
            new AmmoRecipeBatchTweakDefinition("ammo_iron", new[] { "$item_ammoiron", "$item_ammoironarrow", "$item_arrowiron", "$mod_fenvobex_item_ammoiron" }),
            new AmmoRecipeBatchTweakDefinition("ammo_needle", new[] { "$item_ammoneedle", "$item_needle", "$mod_fenvobex_item_ammoneedle" }),
            new AmmoRecipeBatchTweakDefinition("ammo_obsidianarrow", new[] { "$item_ammoobsidianarrow", "$item_ammoobsidianarrow", "$mod_fenvobex_item_ammoobsidianarrow" }),
            new AmmoRecipeBatchTweakDefinition("ammo_needle_hare", new[] { "$item_ammoneedletarhare", "$item_ammoneedlehare", "$mod_fenvobex_item_ammoneedlehare" }),
            new AmmoRecipeBatchTweakDefinition("ammo_needle_silver", new[] { "$item_ammoneedlesilver", "$item_ammoneedlesilver", "$mod_fenvobex_item_ammoneedlesilver" })
        };

        private const string BearHeaddressRecipeName = "Recipe_HelmetBerserker";
        private const string BearHeaddressOutputPrefabName = "HelmetBerserker";
        /// <summary>
        /// Entries are lowercase with no separators, so a requirement name must be normalized the
        /// same way before lookup or it never matches.
        /// </summary>
        private static readonly HashSet<string> s_bearHeaddressNormalizedRequirementNames = new HashSet<string>(
            StringComparer.Ordinal)
        {
            "helmettrollleather",
            "itemhelmettrollleather",
            "bearfur",
            "itembearfur"
        };
        /// <summary>
        /// Null until the original requirements have been captured; a null here means there is
        /// nothing to restore.
        /// </summary>
        private static Piece.Requirement[] s_vanillaBearHeaddressRequirements;

        private static readonly Func<EggGrow, bool> s_eggCanGrow = AccessTools.MethodDelegate<Func<EggGrow, bool>>(AccessTools.Method(typeof(EggGrow), "CanGrow"));
        /// <summary>
        /// Mass of 10 is the reference point for the logarithmic scaling, with 0.25 setting how
        /// steeply the effect changes around it.
        /// </summary>
        private const float CreaturePushbackMassBaseline = 10f;
        private const float CreaturePushbackMassLogStrength = 0.25f;
        /// <summary>
        /// Whatever the mass scaling produces, pushback is never more than double.
        /// </summary>
        private const float CreaturePushbackMaxMultiplier = 2f;
        /// <summary>
        /// Stored in item custom data, so it is saved with the item; renaming the key loses state
        /// on items that already exist.
        /// </summary>
        private const string PersistentLoadedCrossbowDataKey = "FenvoBex.PersistentLoadedCrossbow";
        /// <summary>
        /// Per-thread hand-off between a prefix and its postfix; clear both fields after use or a
        /// later call on the same thread sees stale values.
        /// </summary>
        [ThreadStatic] private static Player s_loadedWeaponPreservePlayer;
        [ThreadStatic] private static ItemDrop.ItemData s_loadedWeaponPreserveItem;
        private static readonly AccessTools.FieldRef<Player, ItemDrop.ItemData> s_playerLoadedWeaponRef = AccessTools.FieldRefAccess<Player, ItemDrop.ItemData>("m_lastLoadedWeapon");
        private static readonly MethodInfo s_playerSetWeaponLoadedMethod = AccessTools.Method(typeof(Player), "SetWeaponLoaded", new[] { typeof(ItemDrop.ItemData), typeof(Attack) });
        private static readonly MethodInfo s_playerQueueReloadActionMethod = AccessTools.Method(typeof(Player), "QueueReloadAction");
        private static readonly MethodInfo s_playerIsReloadActionQueuedMethod = AccessTools.Method(typeof(Player), "IsReloadActionQueued");
        private static readonly MethodInfo s_playerCancelReloadActionMethod = AccessTools.Method(typeof(Player), "CancelReloadAction");
        private static readonly AccessTools.FieldRef<Container, ZNetView> s_containerNviewRef = AccessTools.FieldRefAccess<Container, ZNetView>("m_nview");
        private static DropTable s_idolDropTable;
        private static GameObject HoemmerPrefab;
        private static Sprite s_hoemmerIcon;
        /// <summary>
        /// Saved item data key; keep it unchanged or forge progress on existing items is no longer
        /// read.
        /// </summary>
        private const string ForgeRefinementDataKey = "FenvoBex.ForgeRefinement";
        private const string ForgeRecipeNamePrefix = "FenvoBex_ForgeRefinement_";
        /// <summary>
        /// Plugin GUIDs of other mods, used to detect whether they are loaded; they must match
        /// those mods exactly.
        /// </summary>
        private const string ReforgedPotentialGuid = "akuichi.ReforgedPotential";
        private const string EpicLootGuid = "randyknapp.mods.epicloot";
        private static readonly AccessTools.FieldRef<InventoryGui, Recipe> s_inventoryCraftRecipeRef = AccessTools.FieldRefAccess<InventoryGui, Recipe>("m_craftRecipe");
        private static readonly AccessTools.FieldRef<InventoryGui, ItemDrop.ItemData> s_inventoryCraftUpgradeItemRef = AccessTools.FieldRefAccess<InventoryGui, ItemDrop.ItemData>("m_craftUpgradeItem");
        private static readonly AccessTools.FieldRef<InventoryGui, float> s_inventoryRecipeListBaseSizeRef = AccessTools.FieldRefAccess<InventoryGui, float>("m_recipeListBaseSize");
        private static readonly FieldInfo s_inventorySelectedRecipeField = AccessTools.Field(typeof(InventoryGui), "m_selectedRecipe");
        private static readonly MethodInfo s_inventoryAddRecipeToListMethod = AccessTools.Method(typeof(InventoryGui), "AddRecipeToList");
        private static readonly MethodInfo s_inventoryUpdateCraftingPanelMethod = AccessTools.Method(typeof(InventoryGui), "UpdateCraftingPanel");
        private static readonly Dictionary<string, Recipe> s_forgeRecipes = new Dictionary<string, Recipe>();
        private static readonly Dictionary<Recipe, ForgeRecipeInfo> s_forgeRecipeInfo = new Dictionary<Recipe, ForgeRecipeInfo>();
        /// <summary>
        /// Keys are compared ignoring case, so shared names that differ only in letter case share
        /// one entry.
        /// </summary>
        private static readonly Dictionary<string, string> s_forgePrefabBySharedName = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private static readonly List<ItemDrop.ItemData> s_forgeTempItems = new List<ItemDrop.ItemData>();
        private static readonly HashSet<string> s_forgeLoggedMissingPrefabs = new HashSet<string>();
        private static ObjectDB s_forgePrefabMapSource;
        /// <summary>
        /// Matches a whole tooltip line such as "Quality: 3" or "$item_quality 3"; group 2 captures
        /// the signed integer, and the colon is optional.
        /// </summary>
        private static readonly Regex s_tooltipQualityLine = new Regex("^\\s*(\\$item_quality|Quality)\\s*:?\\s*(-?\\d+).*$", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        /// <summary>
        /// Captures a number that may sit inside a color tag, accepting either "." or "," as the
        /// decimal mark and an optional "%" or "x" suffix.
        /// </summary>
        private static readonly Regex s_tooltipStaminaValue = new Regex("(?<color><color=[^>]+>)?(?<value>-?\\d+(?:[.,]\\d+)?)(?<suffix>\\s*(?:%|x)?)(?<close>\\s*</color>)?", RegexOptions.Compiled | RegexOptions.CultureInvariant);
        /// <summary>
        /// Unlike the stamina pattern, this one requires an explicit + or - sign, so unsigned
        /// numbers in the tooltip are ignored.
        /// </summary>
        private static readonly Regex s_tooltipDrawValue = new Regex("(?<color><color=[^>]+>)?(?<sign>[-+])(?<value>\\d+(?:[.,]\\d+)?)(?<close>\\s*</color>)?", RegexOptions.Compiled | RegexOptions.CultureInvariant);
        private static bool s_reforgedPotentialLogged;
        private static ForgeRefinementCarry s_forgeRefinementCarry;
        private static int s_forgeCraftPressDepth;
        /// <summary>
        /// Per-thread flags that are meaningful only while the forge attack context is active; set
        /// them and reset them as a pair.
        /// </summary>
        [ThreadStatic] private static bool s_forgeAttackContextActive;
        [ThreadStatic] private static bool s_forgeAttackIsSecondary;
        private static ItemDrop.ItemData s_forgePreviewItem;
        private static string s_forgePreviewKey;
        private static string s_forgePreviewText;
        /// <summary>
        /// Fourteen Roman numerals; index 0 is "I", so any index outside 0 to 13 has no label.
        /// </summary>
        private static readonly string[] s_inventoryQualityNumbers = { "I", "II", "III", "IV", "V", "VI", "VII", "VIII", "IX", "X", "XI", "XII", "XIII", "XIV" };
        private static readonly Dictionary<long, string> s_inventoryForgeQualityLabels = new Dictionary<long, string>();
        private const string ForgeSummonHealthKey = "FenvoBex.ForgeSummonHealth";
        private const string ForgeRootDamageKey = "FenvoBex.ForgeRootDamage";
        private static readonly AccessTools.FieldRef<Aoe, int> s_aoeLevelRef = AccessTools.FieldRefAccess<Aoe, int>("m_level");
        private static readonly AccessTools.FieldRef<SpawnAbility, ItemDrop.ItemData> s_spawnAbilityWeaponRef = AccessTools.FieldRefAccess<SpawnAbility, ItemDrop.ItemData>("m_weapon");
        private static readonly AccessTools.FieldRef<Projectile, ItemDrop.ItemData> s_projectileWeaponRef = AccessTools.FieldRefAccess<Projectile, ItemDrop.ItemData>("m_weapon");
        private static readonly AccessTools.FieldRef<Character, ZNetView> s_characterNviewRef = AccessTools.FieldRefAccess<Character, ZNetView>("m_nview");
        /// <summary>
        /// Per-thread and null by default; it holds data only during a single channelled spawn.
        /// </summary>
        [ThreadStatic] private static ForgeChannelSpawn s_forgeChannelSpawn;
        private static AudioClip s_localPlayerDeathClip;
        private static readonly List<AudioClip> s_maleFallDamageClips = new List<AudioClip>();
        private static readonly List<AudioClip> s_femaleFallDamageClips = new List<AudioClip>();
        private static NamedAudioClip s_pickaxeBedrockClip;
        private const string MuckshakePrefabName = "ShocklateSmoothie";
        private const string MuckshakeAlternatePrefabName = "ShockolateSmoothie";
        private const string MuckshakeLegacyPrefabName = "Muckshake";
        private const string MuckshakeNameKey = "$item_shocklatesmoothie";
        private const float MuckshakeHealthRegen = 2f;
        private static readonly string[] s_muckshakePrefabAliases = { MuckshakePrefabName, MuckshakeAlternatePrefabName, MuckshakeLegacyPrefabName };
        private static readonly Dictionary<ItemDrop.ItemData.SharedData, float> s_vanillaMuckshakeRegen = new Dictionary<ItemDrop.ItemData.SharedData, float>();
        private const string NewUnlockMarkerObjectName = "BB_NewUnlockMarker";
        /// <summary>
        /// Seen keys are this prefix plus a piece or recipe name; changing the prefix makes
        /// everything show as new again.
        /// </summary>
        private const string NewBuildPieceSeenKeyPrefix = "fenvobex_seen_piece_";
        private const string NewCraftRecipeSeenKeyPrefix = "fenvobex_seen_recipe_";
        private static readonly Type s_hudPieceIconDataType = AccessTools.Inner(typeof(Hud), "PieceIconData");
        private static readonly FieldInfo s_hudPieceIconsField = AccessTools.Field(typeof(Hud), "m_pieceIcons");
        private static readonly FieldInfo s_hudPieceIconGoField = AccessTools.Field(s_hudPieceIconDataType, "m_go");
        private static readonly Type s_inventoryRecipeDataPairType = AccessTools.Inner(typeof(InventoryGui), "RecipeDataPair");
        private static readonly FieldInfo s_inventoryAvailableRecipesField = AccessTools.Field(typeof(InventoryGui), "m_availableRecipes");
        private static readonly PropertyInfo s_inventoryRecipeProperty = AccessTools.Property(s_inventoryRecipeDataPairType, "Recipe");
        private static readonly PropertyInfo s_inventoryRecipeItemDataProperty = AccessTools.Property(s_inventoryRecipeDataPairType, "item");
        private static readonly PropertyInfo s_inventoryRecipeElementProperty = AccessTools.Property(s_inventoryRecipeDataPairType, "Element");
        /// <summary>
        /// Build piece markers refresh at most every 0.5 s rather than every frame.
        /// </summary>
        private const float BuildPieceMarkerRefreshInterval = 0.5f;
        private static Hud s_buildPieceMarkerHud;
        private static Player s_buildPieceMarkerPlayer;
        private static object s_buildPieceMarkerPieces;
        private static int s_buildPieceMarkerPieceCount;
        private static int s_buildPieceMarkerIconCount;
        /// <summary>
        /// Compared against the global seen version to tell whether cached markers are out of date.
        /// </summary>
        private static int s_buildPieceMarkerSeenVersion;
        private static bool s_buildPieceMarkerEnabled;
        private static float s_nextBuildPieceMarkerRefresh;
        private static int s_buildPieceSeenVersion;
        private const string NoMapBiomeLabelObjectName = "BB_NoMapBiomeLabel";
        private static readonly Vector2 NoMapBiomeLabelAnchoredPosition = new Vector2(0f, 10f);
        private static readonly Vector2 NoMapBiomeLabelSize = new Vector2(620f, 34f);
        private static readonly Color NoMapBiomeLabelColor = new Color(0.93f, 0.83f, 0.52f, 1f);
        private static readonly Color NoMapBiomeShadowColor = new Color(0f, 0f, 0f, 0.75f);
        private static TMP_Text s_noMapBiomeLabel;
        /// <summary>
        /// Pickaxe attack and nesting depth are tracked per thread, so a nested attack call must
        /// not clear the outer attack until the depth returns to zero.
        /// </summary>
        [ThreadStatic] private static Attack s_activePickaxeAttack;
        [ThreadStatic] private static int s_activePickaxeAttackDepth;
        /// <summary>
        /// Null on each thread until first used; effects pushed here must be popped in the reverse
        /// order.
        /// </summary>
        [ThreadStatic] private static Stack<EffectList> s_suppressedBedrockPlacementEffects;
        private static readonly AccessTools.FieldRef<Attack, bool> s_attackPickaxeSpecialRef = AccessTools.FieldRefAccess<Attack, bool>("m_pickaxeSpecial");
        private static readonly AccessTools.FieldRef<Attack, EffectList> s_attackHitTerrainEffectRef = AccessTools.FieldRefAccess<Attack, EffectList>("m_hitTerrainEffect");
        private static readonly AccessTools.FieldRef<Attack, ItemDrop.ItemData> s_attackWeaponRef = AccessTools.FieldRefAccess<Attack, ItemDrop.ItemData>("m_weapon");
        private static readonly AccessTools.FieldRef<TerrainModifier, EffectList> s_terrainModifierOnPlacedEffectRef = AccessTools.FieldRefAccess<TerrainModifier, EffectList>("m_onPlacedEffect");
        private static readonly AccessTools.FieldRef<TerrainModifier, float> s_terrainModifierLevelOffsetRef = AccessTools.FieldRefAccess<TerrainModifier, float>("m_levelOffset");
        private static readonly AccessTools.FieldRef<TerrainOp, EffectList> s_terrainOpOnPlacedEffectRef = AccessTools.FieldRefAccess<TerrainOp, EffectList>("m_onPlacedEffect");
        private static readonly AccessTools.FieldRef<TerrainOp, TerrainOp.Settings> s_terrainOpSettingsRef = AccessTools.FieldRefAccess<TerrainOp, TerrainOp.Settings>("m_settings");
        private const float AntlerPickaxeStaminaCost = 6f;
        private const float BronzePickaxeStaminaCost = 7f;
        private const float IronPickaxeStaminaCost = 8f;
        private const float BlackMetalPickaxeStaminaCost = 10f;
        private const float DirtOnlyRefundFraction = 0.5f;
        private static readonly AccessTools.FieldRef<Attack, Humanoid> s_attackCharacterField = AccessTools.FieldRefAccess<Attack, Humanoid>("m_character");
        private static readonly MethodInfo s_attackGetAttackStaminaMethod = AccessTools.Method(typeof(Attack), "GetAttackStamina");
        private static ActivePickaxeSwingState s_activePickaxeSwing;
        private const float PotionDrinkDuration = 0.5f;
        private static readonly AccessTools.FieldRef<Humanoid, float> s_potionUseItemTimeRef = AccessTools.FieldRefAccess<Humanoid, float>("m_useItemTime");
        private static readonly AccessTools.FieldRef<Humanoid, ItemDrop.ItemData.SharedData> s_potionUseItemVisualRef = AccessTools.FieldRefAccess<Humanoid, ItemDrop.ItemData.SharedData>("m_useItemVisual");
        private static readonly AccessTools.FieldRef<Character, int> s_potionAnimCacheFrameRef = AccessTools.FieldRefAccess<Character, int>("m_animCacheFrame");
        private static readonly AccessTools.FieldRef<Player, int> s_potionPlayerCacheFrameRef = AccessTools.FieldRefAccess<Player, int>("m_animCacheFrame");
        private const string PulledBearPrefabName = "PulledBear";
        private const float PulledBearHealth = 40f;
        private static float? s_vanillaPulledBearHealth;
        private const string ResourceTrackerButtonName = "BB_ResourceTrackerButton";
        private const string ResourceTrackerPanelName = "BB_ResourceTrackerPanel";
        private const string ResourceTrackerTitle = "Resource Tracker";
        private const float ResourceTrackerPanelWidth = 920f;
        private const float ResourceTrackerPanelHeight = 650f;
        private const float ResourceTrackerScrollbarWidth = 16f;
        private static readonly ResourceLedgerSession s_resourceTrackerSession = new ResourceLedgerSession();
        private static readonly List<ResourceDropContext> s_resourceDropContexts = new List<ResourceDropContext>();
        private static readonly AccessTools.FieldRef<Attack, Humanoid> s_resourceTrackerAttackCharacterRef = AccessTools.FieldRefAccess<Attack, Humanoid>("m_character");
        private static ZRoutedRpc s_resourceTrackerRegisteredRpc;
        private static float s_resourceTrackerNextSaveTime;
        private static float s_resourceTrackerNextStorageRetryTime;
        private static int s_resourceTrackerUsageContextDepth;
        private static readonly ResourceRemovalGate s_resourceTrackerRemovalGate = new ResourceRemovalGate();
        private static GameObject s_resourceTrackerPanel;
        private static RectTransform s_resourceTrackerRowsRoot;
        private static TMP_InputField s_resourceTrackerSearchInput;
        private static TMP_Text s_resourceTrackerTemplateText;
        private static readonly List<ResourceTrackerHeaderLabel> s_resourceTrackerHeaderLabels = new List<ResourceTrackerHeaderLabel>();
        private static ResourceTrackerSortColumn s_resourceTrackerSortColumn = ResourceTrackerSortColumn.Harvested;
        private static bool s_resourceTrackerSortAscending;
        private static float s_resourceTrackerResetConfirmUntil;
        private static readonly bool s_resourceTrackerAvailable = true;
        private const string RestingCountdownObjectName = "BB_RestingCountdown";
        /// <summary>
        /// Resting starts after 15 s instead of 20 s.
        /// </summary>
        private const float RestingDelaySeconds = 15f;
        private const float VanillaRestingDelaySeconds = 20f;
        private static readonly FieldInfo HudStatusEffectsField = AccessTools.Field(typeof(Hud), "m_statusEffects");
        /// <summary>
        /// A half-angle of 30 degrees gives a 60 degree dead zone in total.
        /// </summary>
        internal const float SailingDeadZoneHalfAngle = 30f;
        private static readonly AccessTools.FieldRef<Player, GameObject> s_signPlacementGhost = AccessTools.FieldRefAccess<Player, GameObject>("m_placementGhost");
        private const string ThrownSpearThrowerIdentityDataKey = "FenvoBex.ThrownSpearThrowerIdentity";
        private static readonly FieldInfo s_projectileOwnerField = AccessTools.Field(typeof(Projectile), "m_owner");
        private static readonly FieldInfo s_projectileWeaponField = AccessTools.Field(typeof(Projectile), "m_weapon");
        private static readonly MethodInfo s_playerGetPlayerIdMethod = AccessTools.Method(typeof(Player), nameof(Player.GetPlayerID));
        private static readonly MethodInfo s_playerGetPlayerNameMethod = AccessTools.Method(typeof(Player), nameof(Player.GetPlayerName));
        private static readonly MethodInfo s_characterGetHoverNameMethod = AccessTools.Method(typeof(Character), nameof(Character.GetHoverName));
        private static PendingThrownSpearContext s_pendingThrownSpearContext;
        private static int s_autoPickupContextDepth;
        private const string StoneOvenPrefabName = "piece_oven";
        private const string StoneOvenHatchProxyName = "HatchProxy";
        private const string StoneOvenDoorsName = "doors";
        private const float StoneOvenDoorTriggerRadiusDefault = 0.3f;
        private const float StoneOvenDoorCloseDelayDefaultSeconds = 5f;
        private static readonly AccessTools.FieldRef<ProximityState, List<Collider>> s_proximityStateNearRef = AccessTools.FieldRefAccess<ProximityState, List<Collider>>("m_near");
        private static readonly Dictionary<int, Coroutine> s_stoneOvenDoorCloseCoroutines = new Dictionary<int, Coroutine>();
        /// <summary>
        /// A teleport is logged as stuck after 5 s, recovery is attempted at 10 s, and transient
        /// sounds are cleaned up at 2.25 s.
        /// </summary>
        private const float NonDistantTeleportStuckLogSeconds = 5f;
        private const float NonDistantTeleportRecoverySeconds = 10f;
        private const float NonDistantTeleportTransientSfxCleanupSeconds = 2.25f;
        /// <summary>
        /// Target moves smaller than 0.1 m are treated as the same teleport.
        /// </summary>
        private const float TeleportTrackingPositionEpsilon = 0.1f;
        /// <summary>
        /// Limits how many missing objects are logged, so a bad teleport cannot flood the log.
        /// </summary>
        private const int MaxLoggedMissingTeleportObjects = 8;
        private static readonly AccessTools.FieldRef<Player, bool> s_playerTeleportingRef = AccessTools.FieldRefAccess<Player, bool>("m_teleporting");
        private static readonly AccessTools.FieldRef<Player, bool> s_playerDistantTeleportRef = AccessTools.FieldRefAccess<Player, bool>("m_distantTeleport");
        private static readonly AccessTools.FieldRef<Player, float> s_playerTeleportTimerRef = AccessTools.FieldRefAccess<Player, float>("m_teleportTimer");
        private static readonly AccessTools.FieldRef<Player, Vector3> s_playerTeleportTargetPosRef = AccessTools.FieldRefAccess<Player, Vector3>("m_teleportTargetPos");
        private static readonly MethodInfo s_playerResetClothMethod = AccessTools.Method(typeof(Player), "ResetCloth");
        private static readonly MethodInfo s_zNetSceneIsPrefabZdoValidMethod = AccessTools.Method(typeof(ZNetScene), "IsPrefabZDOValid", new[] { typeof(ZDO) });
        private static readonly MethodInfo s_zNetSceneFindInstanceMethod = AccessTools.Method(typeof(ZNetScene), "FindInstance", new[] { typeof(ZDO) });
        private static bool s_trackingTeleportState;
        private static bool s_attemptedTrackedTeleportTransientSfxCleanup;
        private static bool s_loggedStuckTeleport;
        private static bool s_recoveredStuckTeleport;
        private static bool s_lastTrackedDistantTeleport;
        private static float s_lastTrackedTeleportTimer;
        private static Vector3 s_lastTrackedTeleportTarget;
        private const float WeaponKnockbackBaseForce = 40f;
        /// <summary>
        /// For example, a base force of 40 gives 160 on a secondary attack.
        /// </summary>
        private const float WeaponKnockbackSecondaryForceMultiplier = 4f;
        private static readonly Dictionary<ItemDrop.ItemData.SharedData, VanillaWeaponKnockback> s_vanillaWeaponKnockback = new Dictionary<ItemDrop.ItemData.SharedData, VanillaWeaponKnockback>();
        private static readonly string[] s_maceKnockbackPrefabNames =
        {
            "MaceGolden",
            "MaceBronze",
            "MaceIron",
            "MaceNeedle",
            "MaceSilver"
        };
        private static readonly Vector3 WisplightRetractedChestOffset = new Vector3(0f, 0.03f, 0.04f);
        private static readonly AccessTools.FieldRef<SE_Demister, GameObject> s_demisterBallInstanceRef = AccessTools.FieldRefAccess<SE_Demister, GameObject>("m_ballInstance");
        private static readonly AccessTools.FieldRef<SE_Demister, Vector3> s_demisterBallVelocityRef = AccessTools.FieldRefAccess<SE_Demister, Vector3>("m_ballVelocity");
        /// <summary>
        /// The version suffix lets a changed queue format use a new key instead of misreading old
        /// data.
        /// </summary>
        private const string FireFuelQueueKey = "FenvoBex.FireFuelQueue.v1";
        private const int FireFuelPacketMarker = 0x42424631;
        private const string CustomHoePrefabDataKey = "FenvoBex.CustomHoePrefab";
        private static int s_hoeClearDamageTextSuppressDepth;
        private static float s_hoeClearDamageTextSuppressUntil;
        private static int s_hoeClearDropSuppressDepth;
        /// <summary>
        /// GetStableHashCode gives the same value on every run and machine, unlike
        /// string.GetHashCode, so it can be compared against hashes stored in network data.
        /// </summary>
        private static readonly int s_hoeClearNoDropsStatusHash = "Burning".GetStableHashCode();
        /// <summary>
        /// Reads the scene's private instance map by reference; entries must not be added or
        /// removed while iterating.
        /// </summary>
        private static readonly AccessTools.FieldRef<ZNetScene, Dictionary<ZDO, ZNetView>> CheatCleanupInstances = AccessTools.FieldRefAccess<ZNetScene, Dictionary<ZDO, ZNetView>>("m_instances");
        private const float CheatSweepInterval = 3f;
        /// <summary>
        /// Ten million ticks per second times 8, divided by 10000, gives 8000 ticks (0.8 ms) of
        /// sweep work allowed per frame.
        /// </summary>
        private static readonly long CheatSweepFrameBudget = (long)(((double)TimeSpan.TicksPerSecond * 8.0) / 10000.0);
        /// <summary>
        /// The clock is read only once every 256 items, so one sweep step can run slightly past the
        /// frame budget.
        /// </summary>
        private const int CheatSweepTimeCheckStride = 256;
        /// <summary>
        /// Caps how many cleaned revisions are remembered, so the dictionary cannot grow without
        /// limit in a long session.
        /// </summary>
        private const int CheatCleanedRevisionLimit = 50000;
        /// <summary>
        /// Keyed by ZDOID, so the stored revision stays tied to the networked object even if its
        /// local instance is recreated.
        /// </summary>
        private static readonly Dictionary<ZDOID, uint> s_cleanedCheatRevisions = new Dictionary<ZDOID, uint>();
        private static readonly List<ZDO> s_cheatSweepPending = new List<ZDO>();
        private static int s_cheatSweepNext;
        private static readonly List<int> s_armorStandSlotHashes = new List<int>();
        private static ZNetScene s_cheatCleanupScene;
        private static float s_nextCheatCleanup;
        private const string CustomItemIdDataKey = "FenvoBex.CustomItemId";
        private const string CustomItemPersistenceVersionDataKey = "FenvoBex.CustomItemPersistenceVersion";
        private const string FlintHoeItemId = "fenvobex:hoe_flint";
        private const string BronzeHoeItemId = "fenvobex:hoe_bronze";
        private static readonly CustomItemDefinition s_flintHoeCustomItem;
        private static readonly CustomItemDefinition s_bronzeHoeCustomItem;
        private static readonly CustomItemDefinition s_hoemmerCustomItem;
        private static readonly CustomItemDefinition[] s_customItemDefinitions;
        private static readonly Dictionary<string, CustomItemDefinition> s_customItemsById;
        private const string DvergerHeadlightPrefabName = "HelmetDverger";
        private static readonly int s_dvergerHeadlightHash = AttachData.Headlight.GetStableHashCode();
        private static readonly MethodInfo s_headlightAttachItem = AccessTools.Method(typeof(AttachData), "Add", new[] { typeof(AttachData.Attach), typeof(GameObject), typeof(int) });
        private const string HoemmerPrefabName = "Hoemmer";
        private const string HoemmerDisplayName = "Hømmer";
        private const string HoemmerItemId = "fenvobex:hoemmer";
        private static readonly FieldInfo s_pickablePickedField = AccessTools.Field(typeof(Pickable), "m_picked");
        private static readonly FieldInfo s_pickablePickedTimeField = AccessTools.Field(typeof(Pickable), "m_pickedTime");
        private static readonly FieldInfo s_pickableRespawnMinutesField = AccessTools.Field(typeof(Pickable), "m_respawnTimeMinutes");
        private static readonly MethodInfo s_plantGetGrowTimeMethod = AccessTools.Method(typeof(Plant), "GetGrowTime");
        private static readonly AccessTools.FieldRef<ZNetScene, Dictionary<ZDO, ZNetView>> s_zNetSceneInstancesRef = AccessTools.FieldRefAccess<ZNetScene, Dictionary<ZDO, ZNetView>>("m_instances");
        /// <summary>
        /// The scene instance scan runs at most twice per second.
        /// </summary>
        private const float TrackedSceneInstanceScanInterval = 0.5f;
        private static int s_lastTrackedSceneInstanceSanitizeFrame = -1;
        private static float s_nextTrackedSceneInstanceScanTime;
        private static float s_nextTrackedSceneInstanceSanitizeLogTime;
        private static readonly int s_brightnessExposureId = Shader.PropertyToID("_Exposure");
        /// <summary>
        /// Built once at type load, for example "FenvoBex v1.2.15".
        /// </summary>
        private static readonly string MainMenuVersionText = PluginName + " v" + PluginVersion;
        private const string ModOptionsButtonName = "BB_ModOptionsButton";
        private const string ModOptionsPanelName = "BB_ModOptionsPanel";
        private const string ModOptionsTitle = "FenvoBex Options";
        private const float ModOptionsPanelWidth = 760f;
        private const float ModOptionsPanelHeight = 720f;
        private const float ModOptionsScrollSensitivity = 900f;
        private const float ModOptionsScrollbarWidth = 16f;
        /// <summary>
        /// Config saves wait 0.5 s, so rapid toggles in the panel result in one write.
        /// </summary>
        private const float PluginConfigSaveDelaySeconds = 0.5f;
        /// <summary>
        /// Sections listed here start out collapsed; names must match exactly, including case.
        /// </summary>
        private static readonly HashSet<string> s_collapsedModOptionSections = new HashSet<string>(StringComparer.Ordinal)
        {
            "Compendium"
        };
        private static GameObject s_activeModOptionsPanel;
        private static float s_pluginConfigSaveDueTime;
        private bool _wasInsideHaldorPotentialRadius;
        /// <summary>
        /// Stable hashes of pickable names, computed once so that comparisons are cheap integer
        /// checks.
        /// </summary>
        private static readonly int s_pickableBranchHash = "Branch".GetStableHashCode();
        private static readonly int s_pickableStoneHash = "Stone".GetStableHashCode();
        private static readonly List<Vector3> s_haldorCandidatePositions = new List<Vector3>();
        private static long? s_haldorSenseWorldUid;
        private static string s_haldorDiscoveredKey;
        private static string s_haldorBannerShownKey;
        private static float s_haldorNextCandidateScan;
        private static bool s_haldorCandidateScanFailed;
        private static bool s_haldorSpawned;
        /// <summary>
        /// The GUID names this plugin's BepInEx config file and is what other plugins depend on;
        /// changing it orphans existing settings.
        /// </summary>
        public const string PluginGuid = "com.fenvobex";
        public const string PluginName = "FenvoBex";
        public const string PluginVersion = "1.2.15";
        private const string VanillaHoePrefabName = "Hoe";
        private const string FlintHoePrefabName = "HoeFlint";
        private const string BronzeHoePrefabName = "HoeBronze";
        private const string StandingWoodTorchPrefabName = "piece_groundtorch_wood";
        /// <summary>
        /// A standing torch holds at most 5 fuel with this tweak.
        /// </summary>
        private const int TorchTargetMaxFuel = 5;
        private const string StoneHoeDisplayName = "Stone Hoe";
        private const string FlintHoeDisplayName = "Flint Hoe";
        private const string BronzeHoeDisplayName = "Bronze Hoe";
        /// <summary>
        /// For example, a terrain stamina cost of 10 becomes 2 with the flint hoe, and a clear cost
        /// is halved.
        /// </summary>
        private const float FlintHoeTerrainCostMultiplier = 0.2f;
        private const float FlintHoeClearTotalCostMultiplier = 0.5f;
        /// <summary>
        /// The flint hoe clears at most one target per use and the bronze hoe two.
        /// </summary>
        private const int FlintHoeClearTargetCap = 1;
        private const int BronzeHoeClearTargetCap = 2;
        /// <summary>
        /// Minimum gap between grunts, so several damage events in one burst play a single sound.
        /// </summary>
        private const float FallDamageGruntMinRepeatSeconds = 0.15f;
        /// <summary>
        /// Minimum gap between death sounds.
        /// </summary>
        private const float DeathSplatMinRepeatSeconds = 0.5f;
        /// <summary>
        /// RPC names must be identical on every peer running the plugin.
        /// </summary>
        private const string PlayerSfxRpcName = "FenvoBex_PlayerSfx";
        /// <summary>
        /// These ids travel over the RPC, so sender and receiver must agree on the numbering.
        /// </summary>
        private const int PlayerSfxDamageGrunt = 0;
        private const int PlayerSfxDeathSplat = 1;
        private const string PickaxeTerrainHitPrefabName = "digg_v3";
        private const string PickaxeBedrockAudioFolderName = "Assets";
        private const string PickaxeBedrockAudioFileName = "metal-hit-55.mp3";
        private const string PickaxeBedrockAudioRpcName = "FenvoBex_PickaxeBedrockAudio";
        private const string ResourceTrackerRpcName = "FenvoBex_ResourceTrackerEvent";
        private const string ResourceTrackedPieceZdoKey = "FenvoBex_ResourceTrackedPiece";
        /// <summary>
        /// A bedrock candidate expires after 0.4 s and must lie within 1 m of the hit to count.
        /// </summary>
        private const float PickaxeBedrockCandidateLifetimeSeconds = 0.4f;
        private const float PickaxeBedrockCandidateMaxDistance = 1f;
        /// <summary>
        /// Limits bedrock hit sounds to at most one every 0.05 s.
        /// </summary>
        private const float PickaxeBedrockMinRepeatSeconds = 0.05f;
        /// <summary>
        /// Saves are delayed 2 s after a change, so a run of changes produces one write.
        /// </summary>
        private const float ResourceTrackerSaveDebounceSeconds = 2f;
        private const string NightPopupText = "Darkness Falls";
        private const int FemalePlayerModelIndex = 1;
        private static readonly HashSet<string> s_flintHoeClearableRootNames;
        private static readonly HashSet<string> s_bronzeHoeExtraClearableRootNames;
        private static readonly HashSet<string> s_loggedClearCatalogEntries = new HashSet<string>();
        private static readonly HashSet<string> s_loggedMissingClearEffectEntries = new HashSet<string>();
        private static readonly string s_localPlayerDeathClipFileName;
        private static readonly string[] s_maleFallDamageClipFileNames;
        private static readonly string[] s_femaleFallDamageClipFileNames;
        private static readonly MethodInfo s_getRightItemMethod;
        private static PickaxeBedrockCandidate s_pickaxeBedrockCandidate;
        private static ResourceTrackerBuildContext s_resourceTrackerBuildContext;
        private static bool s_hasNightPopupState;
        private static bool s_wasNightLastUpdate;
        private AudioSource _fallDamageVoiceSource;
        private AudioSource _pickaxeBedrockAudioSource;
        private bool _fallDamageAudioLoadStarted;
        private bool _pickaxeBedrockAudioLoadStarted;

        /// <summary>
        /// A null entry means the config has not been bound yet, so the feature reads as enabled by
        /// default; callers should go through this rather than reading Value directly.
        /// </summary>
        internal static bool IsFeatureEnabled(ConfigEntry<bool> entry, bool defaultValue = true) => entry?.Value ?? defaultValue;
    }
}
