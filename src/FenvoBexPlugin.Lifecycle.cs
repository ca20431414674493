/*
 * Sets the plugin up when Unity loads it, runs its per-frame work, and forces pending saves when
 * it shuts down. Awake stores the instance and logger, binds config, initialises the fire and
 * night-lighting modules, adds the optional panels, prepares the audio sources, applies every
 * Harmony patch in the assembly and registers two console commands. Update first runs the config
 * save, cheat-marking, developer-session and resource-tracker steps for the local player, even
 * when that player is null. Only when a player exists does it go on to the night popup and Haldor
 * sensing, and it clears their state otherwise. The static fields hold reflection handles, lookup
 * tables and tuning constants shared by the plugin's patches and helpers. The nested Harmony
 * classes hook creature idle and alert sounds and attack sounds.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.PlayerLoop;
using GUIFramework;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;
using Splatform;
using FenvoBex.FireFuel;
using FenvoBex.ResourceTracking;

namespace FenvoBex
{
    public partial class FenvoBexPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Records the banner as shown under a fixed key through MarkPersistentHaldorState, so it
        /// goes with the other persistent Haldor flags rather than into a field of this object.
        /// </summary>
        private static void MarkHaldorBannerShown()
        {
            MarkPersistentHaldorState(s_haldorBannerShownKey);
        }

        private void Awake()
        {
            // Instance and Log are assigned before config binding, module setup and patching, so
            // code run by those steps sees a live plugin and logger. The Log?. calls in this file
            // skip logging while Log is still null.
            Instance = this;
            Log = Logger;
            // Entries are bound before FireTuning and NightLighting receive Config and before the
            // IsFeatureEnabled checks below read their entries.
            BindConfigEntries();
            FireTuning.Initialize(Config);
            NightLighting.Initialize(Config);
            // Each panel is added as a component on the plugin's own GameObject only when its
            // IsAvailable flag is true, so it is destroyed together with the plugin object.
            if (FireTuningPanel.IsAvailable)
            {
                gameObject.AddComponent<FireTuningPanel>();
            }
            if (NightLightingPanel.IsAvailable)
            {
                gameObject.AddComponent<NightLightingPanel>();
            }
            // The fall-damage voice source is always created, but the pickaxe bedrock source
            // depends on its feature flag. The same flag is checked again below before loading
            // starts, so a disabled feature gets neither a source nor a load.
            EnsureFallDamageVoiceSource();
            if (IsFeatureEnabled(EnablePickaxeBedrockAudio, true))
            {
                EnsurePickaxeBedrockAudioSource();
            }
            Log?.LogInfo("FenvoBex v" + PluginVersion + " loaded.");
            // PatchAll scans this assembly for [HarmonyPatch] classes, including the nested patch
            // classes at the end of this file, and applies them under the plugin GUID as the
            // Harmony id.
            new Harmony(PluginGuid).PatchAll();
            // The game keeps console commands in one static table, so bbdev and bbcleanup are
            // registered there once.
            if (!s_developerCommandsRegistered)
            {
                // The flag is static and is set before the two commands are built, so any later
                // Awake skips building them again.
                s_developerCommandsRegistered = true;
                new Terminal.ConsoleCommand("bbdev", "on | off | status - BB developer tools for this session", HandleDeveloperSessionCommand);
                new Terminal.ConsoleCommand("bbcleanup", "on | status - remove developer-command markings", HandleCleanupCommand);
            }
            // The clip loads are started last, after the audio sources they belong to were created
            // earlier in Awake.
            BeginFallDamageAudioLoad();
            if (IsFeatureEnabled(EnablePickaxeBedrockAudio, true))
            {
                BeginPickaxeBedrockAudioLoad();
            }
        }

        private void Update()
        {
            // Passing false lets the save helper decide whether a pending config save is due this
            // frame. The shutdown hooks pass true instead.
            FlushPendingPluginConfigSave(false);
            Player player = Player.m_localPlayer;
            // These three steps run before the null check, so they receive the player even when it
            // is null and have to cope with that case.
            UpdateCheatMarkingRemoval(player, false);
            UpdateDeveloperSession(player);
            UpdateResourceTrackerRuntime(player);
            // With no local player, all popup and Haldor state is cleared. The next player starts
            // fresh, and UpdateNightPopup seeds again instead of comparing with a stale value.
            if (player == null)
            {
                ResetNightPopupState();
                ResetHaldorSenseTracking();
                ClearHaldorSenseWorldState();
                return;
            }
            // The chat command help is shown once, as soon as a player and the chat exist.
            ShowPinHelpOnce();
            // Turning the option off resets the popup state every frame. If it is turned back on
            // at night, the current state is recorded first and no popup fires at once.
            if (IsFeatureEnabled(EnableNightPopup, true))
            {
                UpdateNightPopup();
            }
            else
            {
                ResetNightPopupState();
            }
            // When sensing is enabled the method returns right after updating it. Otherwise it
            // falls through to the same two resets used for the no-player case.
            if (IsFeatureEnabled(EnableHaldorSense, true))
            {
                UpdateHaldorSensing(player);
                return;
            }
            ResetHaldorSenseTracking();
            ClearHaldorSenseWorldState();
        }

        private void OnApplicationQuit()
        {
            // Both shutdown hooks force the config and resource-tracker saves with true, so
            // pending data is written whether the application quits or only the plugin object is
            // destroyed.
            FlushPendingPluginConfigSave(true);
            FlushResourceTrackerSave(true);
        }

        private void OnDestroy()
        {
            FlushPendingPluginConfigSave(true);
            FlushResourceTrackerSave(true);
        }

        private static void ResetNightPopupState()
        {
            // Clearing s_hasNightPopupState makes the next UpdateNightPopup call a seeding call
            // that only records whether it is night.
            s_hasNightPopupState = false;
            s_wasNightLastUpdate = false;
        }

        private static void UpdateNightPopup()
        {
            // Without an environment manager there is no day cycle to read, so the state is reset
            // and will be seeded again once one exists.
            if (EnvMan.instance == null)
            {
                ResetNightPopupState();
                return;
            }
            bool isNight = EnvMan.IsNight();
            // The first call after a reset only stores the current value, so entering a world that
            // is already at night shows no popup.
            if (!s_hasNightPopupState)
            {
                s_hasNightPopupState = true;
                s_wasNightLastUpdate = isNight;
                return;
            }
            // Fires only on the day-to-night edge. Example: the readings false, false, true, true,
            // false, true show the popup twice, once at each change from false to true.
            if (!s_wasNightLastUpdate && isNight)
            {
                ShowNightPopup();
            }
            // Stored on every call, including the edge call, so one long night shows the popup
            // only once.
            s_wasNightLastUpdate = isNight;
        }

        private static void ShowNightPopup()
        {
            // Without a HUD the popup for this edge is dropped and not retried, because
            // UpdateNightPopup still stores that it is now night.
            if (MessageHud.instance == null)
            {
                return;
            }
            // A night that begins while the environment manager reports a time skip shows no popup
            // for that edge.
            if (EnvMan.instance != null && EnvMan.instance.IsTimeSkipping())
            {
                return;
            }
            MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, NightPopupText, 0, null, false, true);
            Log?.LogInfo("[FenvoBex] Night popup shown: 'Darkness Falls'.");
        }

        /// <summary>
        /// Time of the last grunt, death splat and pickaxe bedrock sound. Each starts at -10
        /// seconds, which is already before any game time.
        /// </summary>
        private float _lastFallDamageGruntTime = -10f;
        private float _lastDeathSplatTime = -10f;
        private float _lastPickaxeBedrockTime = -10f;

        #region Reflection references

        /// <summary>
        /// Looked up by name once, when the class is initialised, and reused afterwards.
        /// </summary>
        private static readonly FieldInfo s_attackWeaponField =
            AccessTools.Field(typeof(Attack), "m_weapon");
        /// <summary>
        /// The full parameter list selects one overload of EffectList.Create. AccessTools.Method
        /// yields null when no method has exactly these parameter types.
        /// </summary>
        private static readonly MethodInfo s_effectListCreateMethod =
            AccessTools.Method(typeof(EffectList), nameof(EffectList.Create),
                new Type[] { typeof(Vector3), typeof(Quaternion), typeof(Transform),
                    typeof(float), typeof(int), typeof(ZDOID) });
        /// <summary>
        /// The getter method behind Component.transform, held as a MethodInfo rather than read
        /// through the property.
        /// </summary>
        private static readonly MethodInfo s_componentTransformGetter =
            AccessTools.PropertyGetter(typeof(Component), "transform");
        private static readonly Dictionary<int, EffectList> s_deerOriginalIdleSounds =
            new Dictionary<int, EffectList>();
        #endregion

        #region Terrain radii and compendium
        private static readonly Dictionary<GameObject, TerrainRadii> s_vanillaTerrainRadii =
            new Dictionary<GameObject, TerrainRadii>();
        /// <summary>
        /// Covers public and non-public instance members and excludes static ones.
        /// </summary>
        private static readonly BindingFlags s_anyVisibilityInstanceFlags =
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        /// <summary>
        /// Carries visibility flags only, without Instance or Static, which suits lookups such as
        /// nested types that consider visibility alone.
        /// </summary>
        private static readonly BindingFlags s_anyVisibilityTypeFlags =
            BindingFlags.Public | BindingFlags.NonPublic;
        /// <summary>
        /// Holds one entry. LoadFenvoBexCompendiumText is passed as a method group, so the entry
        /// holds the loader and not text that has already been loaded.
        /// </summary>
        private static readonly FenvoBexCompendiumEntry[] s_fenvoBexCompendiumEntries =
        { new FenvoBexCompendiumEntry("valheimbutbetter", "ValheimButBetter",
            "ValheimButBetter", LoadFenvoBexCompendiumText) };
        #endregion

        #region Developer session
        /// <summary>
        /// Player.TakeInput and Tameable.Tame are resolved by name once. A null here means no
        /// method with that name was found.
        /// </summary>
        private static readonly MethodInfo DeveloperPlayerTakesInput =
            AccessTools.Method(typeof(Player), "TakeInput");
        private static readonly MethodInfo DeveloperTameCreature =
            AccessTools.Method(typeof(Tameable), "Tame");
        /// <summary>
        /// Case-insensitive, so "GOD" and "Spawn" match the entries "god" and "spawn".
        /// </summary>
        private static readonly HashSet<string> DeveloperPlayerCommands =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "god", "ghost", "fly", "nocost", "debugmode",
                "confirmcheats", "spawn"
            };
        #endregion

        #region Ammo recipe batch tweak
        /// <summary>
        /// Amounts are kept per Recipe and per Requirement object, so lookups go by object identity
        /// and not by name.
        /// </summary>
        private static readonly Dictionary<Recipe, int> s_vanillaAmmoRecipeAmounts =
            new Dictionary<Recipe, int>();
        private static readonly Dictionary<Piece.Requirement, int> s_vanillaAmmoRequirementAmounts =
            new Dictionary<Piece.Requirement, int>();
        /// <summary>
        /// Six definitions. Each names a recipe and its item, a one-name array whose name also
        /// appears in that recipe's baseline list, and the baselines with their amounts. For
        /// example, Recipe_ArrowIron has Iron with Wood 8, Iron 1 and Feathers 2.
        /// </summary>
        private static readonly AmmoRecipeBatchTweakDefinition[] s_ammoRecipeBatchTweakDefinitions =
        {
            CreateAmmoRecipeBatchTweakDefinition("Recipe_ArrowBronze", "ArrowBronze", new[] { "Bronze" }, new[]
            {
                new AmmoRequirementBaseline("Wood", 8),
                new AmmoRequirementBaseline("Bronze", 1),
                new AmmoRequirementBaseline("Feathers", 2)
            }),
            CreateAmmoRecipeBatchTweakDefinition("Recipe_ArrowIron", "ArrowIron", new[] { "Iron" }, new[]
            {
                new AmmoRequirementBaseline("Wood", 8),
                new AmmoRequirementBaseline("Iron", 1),
                new AmmoRequirementBaseline("Feathers", 2)
            }),
            CreateAmmoRecipeBatchTweakDefinition("Recipe_ArrowSilver", "ArrowSilver", new[] { "Silver" }, new[]
            {
                new AmmoRequirementBaseline("Wood", 8),
                new AmmoRequirementBaseline("Silver", 1),
                new AmmoRequirementBaseline("Feathers", 2)
            }),
            CreateAmmoRecipeBatchTweakDefinition("Recipe_BoltIron", "BoltIron", new[] { "Iron" }, new[]
            {
                new AmmoRequirementBaseline("Wood", 8),
                new AmmoRequirementBaseline("Iron", 1),
                new AmmoRequirementBaseline("Feathers", 2)
            }),
            CreateAmmoRecipeBatchTweakDefinition("Recipe_BoltBlackmetal", "BoltBlackmetal", new[] { "BlackMetal" }, new[]
            {
                new AmmoRequirementBaseline("BlackMetal", 2),
                new AmmoRequirementBaseline("Wood", 8),
                new AmmoRequirementBaseline("Feathers", 2)
            }),
            CreateAmmoRecipeBatchTweakDefinition("Recipe_ArrowFrost", "ArrowFrost", new[] { "FreezeGland" }, new[]
            {
                new AmmoRequirementBaseline("Wood", 8),
                new AmmoRequirementBaseline("Obsidian", 4),
                new AmmoRequirementBaseline("Feathers", 2),
                new AmmoRequirementBaseline("FreezeGland", 1)
            })
        };
        #endregion

        #region Bear headdress requirement rebalance
        /// <summary>
        /// Compared case-insensitively, so requirement names differing only in letter case still
        /// match.
        /// </summary>
        private static readonly HashSet<string> s_bearHeaddressNormalizedRequirementNames =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "TrophyBjorn",
                "BoneFragments",
                "LeatherScraps"
            };
        #endregion

        #region Egg growth
        // EggGrow.CanGrow is private — reflection-cached invoker.
        private static readonly Func<EggGrow, bool> s_eggCanGrow =
            (Func<EggGrow, bool>)Delegate.CreateDelegate(
                typeof(Func<EggGrow, bool>),
                AccessTools.Method(typeof(EggGrow), "CanGrow"));
        #endregion

        #region Crossbow reload
        /// <summary>
        /// FieldRefAccess gives a delegate that returns a reference to the field, so callers can
        /// read and assign m_weaponLoaded on a given Player without reflection calls each time.
        /// </summary>
        private static readonly AccessTools.FieldRef<Player, ItemDrop.ItemData> s_playerLoadedWeaponRef =
            AccessTools.FieldRefAccess<Player, ItemDrop.ItemData>("m_weaponLoaded");
        /// <summary>
        /// Player's reload methods, resolved by name only and with no parameter list, when the
        /// class is initialised.
        /// </summary>
        private static readonly MethodInfo s_playerSetWeaponLoadedMethod =
            AccessTools.Method(typeof(Player), "SetWeaponLoaded");
        private static readonly MethodInfo s_playerQueueReloadActionMethod =
            AccessTools.Method(typeof(Player), "QueueReloadAction");
        private static readonly MethodInfo s_playerIsReloadActionQueuedMethod =
            AccessTools.Method(typeof(Player), "IsReloadActionQueued");
        private static readonly MethodInfo s_playerCancelReloadActionMethod =
            AccessTools.Method(typeof(Player), "CancelReloadAction");
        private static readonly AccessTools.FieldRef<Container, ZNetView> s_containerNviewRef =
            AccessTools.FieldRefAccess<Container, ZNetView>("m_nview");
        #endregion

        #region Forge crafting
        /// <summary>
        /// The crafting recipe, upgrade item and base list size are typed refs. m_selectedRecipe is
        /// held as a plain FieldInfo.
        /// </summary>
        private static readonly AccessTools.FieldRef<InventoryGui, Recipe> s_inventoryCraftRecipeRef =
            AccessTools.FieldRefAccess<InventoryGui, Recipe>("m_craftRecipe");
        private static readonly AccessTools.FieldRef<InventoryGui, ItemDrop.ItemData> s_inventoryCraftUpgradeItemRef =
            AccessTools.FieldRefAccess<InventoryGui, ItemDrop.ItemData>("m_craftUpgradeItem");
        private static readonly AccessTools.FieldRef<InventoryGui, float> s_inventoryRecipeListBaseSizeRef =
            AccessTools.FieldRefAccess<InventoryGui, float>("m_recipeListBaseSize");
        private static readonly FieldInfo s_inventorySelectedRecipeField =
            AccessTools.Field(typeof(InventoryGui), "m_selectedRecipe");
        private static readonly MethodInfo s_inventoryAddRecipeToListMethod =
            AccessTools.Method(typeof(InventoryGui), "AddRecipeToList");
        private static readonly MethodInfo s_inventoryUpdateCraftingPanelMethod =
            AccessTools.Method(typeof(InventoryGui), "UpdateCraftingPanel");
        /// <summary>
        /// Ordinal comparison, so recipe names must match exactly, letter case included.
        /// </summary>
        private static readonly Dictionary<string, Recipe> s_forgeRecipes =
            new Dictionary<string, Recipe>(StringComparer.Ordinal);
        private static readonly Dictionary<Recipe, ForgeRecipeInfo> s_forgeRecipeInfo =
            new Dictionary<Recipe, ForgeRecipeInfo>();
        /// <summary>
        /// Maps shared item names to prefab names, also with exact ordinal matching.
        /// </summary>
        private static readonly Dictionary<string, string> s_forgePrefabBySharedName =
            new Dictionary<string, string>(StringComparer.Ordinal);
        private static readonly List<ItemDrop.ItemData> s_forgeTempItems =
            new List<ItemDrop.ItemData>();
        /// <summary>
        /// Names stored here mark prefabs already reported as missing.
        /// </summary>
        private static readonly HashSet<string> s_forgeLoggedMissingPrefabs =
            new HashSet<string>(StringComparer.Ordinal);
        /// <summary>
        /// Matches a quality line such as "$item_quality: &lt;color=orange&gt;3&lt;/color&gt;" with
        /// any color value. The digits are matched but not captured.
        /// </summary>
        private static readonly Regex s_tooltipQualityLine =
            new Regex(@"\$item_quality: <color=[^>]*>[0-9]+</color>");
        // Stamina value (int/float form, possibly with decimal comma for de).
        private static readonly Regex s_tooltipStaminaValue =
            new Regex(@"(\$item_staminause: <color=[^>]*>)([0-9]+(?:[.,][0-9]+)?)");
        // Draw stamina value, same formatting as the use-stamina line.
        private static readonly Regex s_tooltipDrawValue =
            new Regex(@"(\$item_staminahold: <color=[^>]*>)([0-9]+(?:[.,][0-9]+)?)");
        /// <summary>
        /// Sixteen slots, indexes 0 to 15.
        /// </summary>
        private static readonly string[] s_inventoryQualityNumbers = new string[16];
        private static readonly Dictionary<long, string> s_inventoryForgeQualityLabels =
            new Dictionary<long, string>();
        /// <summary>
        /// Refs to the private level and weapon fields on Aoe, SpawnAbility and Projectile, and to
        /// a character's net view.
        /// </summary>
        private static readonly AccessTools.FieldRef<Aoe, int> s_aoeLevelRef =
            AccessTools.FieldRefAccess<Aoe, int>("m_level");
        private static readonly AccessTools.FieldRef<SpawnAbility, ItemDrop.ItemData> s_spawnAbilityWeaponRef =
            AccessTools.FieldRefAccess<SpawnAbility, ItemDrop.ItemData>("m_weapon");
        private static readonly AccessTools.FieldRef<Projectile, ItemDrop.ItemData> s_projectileWeaponRef =
            AccessTools.FieldRefAccess<Projectile, ItemDrop.ItemData>("m_weapon");
        private static readonly AccessTools.FieldRef<Character, ZNetView> s_characterNviewRef =
            AccessTools.FieldRefAccess<Character, ZNetView>("m_nview");
        #endregion

        /// <summary>
        /// The three prefab names accepted for the muckshake item.
        /// </summary>
        private static readonly string[] s_muckshakePrefabAliases = new[]
        {
            MuckshakePrefabName,
            MuckshakeAlternatePrefabName,
            MuckshakeLegacyPrefabName
        };
        /// <summary>
        /// One regen value kept per shared item data object.
        /// </summary>
        private static readonly Dictionary<ItemDrop.ItemData.SharedData, float> s_vanillaMuckshakeRegen =
            new Dictionary<ItemDrop.ItemData.SharedData, float>();
        #region Resource tracker HUD lifecycle
        /// <summary>
        /// AccessTools.Inner finds a nested type by name, non-public ones included. PieceIconData
        /// is nested in Hud and RecipeDataPair in InventoryGui.
        /// </summary>
        private static readonly Type s_hudPieceIconDataType =
            AccessTools.Inner(typeof(Hud), "PieceIconData");
        private static readonly FieldInfo s_hudPieceIconsField =
            AccessTools.Field(typeof(Hud), "m_pieceIcons");
        /// <summary>
        /// Reads s_hudPieceIconDataType. Static fields in one file are initialised top to bottom,
        /// so this declaration has to stay below that one.
        /// </summary>
        private static readonly FieldInfo s_hudPieceIconGoField =
            AccessTools.Field(s_hudPieceIconDataType, "m_go");
        private static readonly Type s_inventoryRecipeDataPairType =
            AccessTools.Inner(typeof(InventoryGui), "RecipeDataPair");
        private static readonly FieldInfo s_inventoryAvailableRecipesField =
            AccessTools.Field(typeof(InventoryGui), "m_availableRecipes");
        /// <summary>
        /// The same ordering rule applies: the three RecipeDataPair properties read
        /// s_inventoryRecipeDataPairType, which is set above.
        /// </summary>
        private static readonly PropertyInfo s_inventoryRecipeProperty =
            AccessTools.Property(s_inventoryRecipeDataPairType, "Recipe");
        private static readonly PropertyInfo s_inventoryRecipeItemDataProperty =
            AccessTools.Property(s_inventoryRecipeDataPairType, "ItemData");
        private static readonly PropertyInfo s_inventoryRecipeElementProperty =
            AccessTools.Property(s_inventoryRecipeDataPairType, "InterfaceElement");
        /// <summary>
        /// These start at -1, a value no real count or version takes, so the first comparison with
        /// live values always differs.
        /// </summary>
        private static int s_buildPieceMarkerPieceCount = -1;
        private static int s_buildPieceMarkerIconCount = -1;
        private static int s_buildPieceMarkerSeenVersion = -1;
        #endregion

        #region No-map biome label HUD lifecycle
        /// <summary>
        /// Offset of -24 on both axes from the anchor, inside a box 220 wide and 24 high.
        /// </summary>
        private static readonly Vector2 NoMapBiomeLabelAnchoredPosition = new Vector2(-24f, -24f);
        private static readonly Vector2 NoMapBiomeLabelSize = new Vector2(220f, 24f);
        /// <summary>
        /// The Color32 bytes 224, 178 and 74 convert to Color channels of about 0.88, 0.70 and
        /// 0.29, fully opaque.
        /// </summary>
        private static readonly Color NoMapBiomeLabelColor = new Color32(224, 178, 74, 255);
        /// <summary>
        /// Black at 0.7 alpha.
        /// </summary>
        private static readonly Color NoMapBiomeShadowColor = new Color(0f, 0f, 0f, 0.7f);
        private static readonly AccessTools.FieldRef<Attack, bool> s_attackPickaxeSpecialRef =
            AccessTools.FieldRefAccess<Attack, bool>("m_pickaxeSpecial");
        private static readonly AccessTools.FieldRef<Attack, EffectList> s_attackHitTerrainEffectRef =
            AccessTools.FieldRefAccess<Attack, EffectList>("m_hitTerrainEffect");
        private static readonly AccessTools.FieldRef<Attack, ItemDrop.ItemData> s_attackWeaponRef =
            AccessTools.FieldRefAccess<Attack, ItemDrop.ItemData>("m_weapon");
        private static readonly AccessTools.FieldRef<TerrainModifier, EffectList> s_terrainModifierOnPlacedEffectRef =
            AccessTools.FieldRefAccess<TerrainModifier, EffectList>("m_onPlacedEffect");
        private static readonly AccessTools.FieldRef<TerrainModifier, float> s_terrainModifierLevelOffsetRef =
            AccessTools.FieldRefAccess<TerrainModifier, float>("m_levelOffset");
        /// <summary>
        /// TerrainModifier and TerrainOp each have their own m_onPlacedEffect, so each gets a
        /// separate ref.
        /// </summary>
        private static readonly AccessTools.FieldRef<TerrainOp, EffectList> s_terrainOpOnPlacedEffectRef =
            AccessTools.FieldRefAccess<TerrainOp, EffectList>("m_onPlacedEffect");
        private static readonly AccessTools.FieldRef<TerrainOp, TerrainOp.Settings> s_terrainOpSettingsRef =
            AccessTools.FieldRefAccess<TerrainOp, TerrainOp.Settings>("m_settings");
        #endregion

        #region Attack-level FenvoBex interceptor plumbing
        private static readonly AccessTools.FieldRef<Attack, Humanoid> s_attackCharacterField =
            AccessTools.FieldRefAccess<Attack, Humanoid>("m_character");
        /// <summary>
        /// Attack.GetAttackStamina, resolved by name for calls through reflection.
        /// </summary>
        private static readonly MethodInfo s_attackGetAttackStaminaMethod =
            AccessTools.Method(typeof(Attack), "GetAttackStamina");
        #endregion

        #region Potion CombatAction interceptor plumbing
        /// <summary>
        /// Refs to Humanoid's item-use timer and visual, and to the animation cache frame counters
        /// on Character and Player.
        /// </summary>
        private static readonly AccessTools.FieldRef<Humanoid, float> s_potionUseItemTimeRef =
            AccessTools.FieldRefAccess<Humanoid, float>("m_useItemTime");
        private static readonly AccessTools.FieldRef<Humanoid, ItemDrop.ItemData.SharedData> s_potionUseItemVisualRef =
            AccessTools.FieldRefAccess<Humanoid, ItemDrop.ItemData.SharedData>("m_useItemVisual");
        private static readonly AccessTools.FieldRef<Character, int> s_potionAnimCacheFrameRef =
            AccessTools.FieldRefAccess<Character, int>("m_cachedAnimHashFrame");
        private static readonly AccessTools.FieldRef<Player, int> s_potionPlayerCacheFrameRef =
            AccessTools.FieldRefAccess<Player, int>("m_cachedFrame");
        #endregion

        #region Resource Tracker HUD
        #region State
        /// <summary>
        /// The tracker session is built during class initialisation. Its file storage sits under
        /// the BepInEx config folder, in PluginName/ResourceTracker, with Path.Combine joining the
        /// parts using the platform separator.
        /// </summary>
        private static readonly ResourceLedgerSession s_resourceTrackerSession =
            new ResourceLedgerSession(new ResourceLedgerFileStorage(
                Path.Combine(Paths.ConfigPath, PluginName, "ResourceTracker")));
        private static readonly List<ResourceDropContext> s_resourceDropContexts =
            new List<ResourceDropContext>();
        private static readonly AccessTools.FieldRef<Attack, Humanoid> s_resourceTrackerAttackCharacterRef =
            AccessTools.FieldRefAccess<Attack, Humanoid>("m_character");
        /// <summary>
        /// A single gate instance shared through a static field.
        /// </summary>
        private static readonly ResourceRemovalGate s_resourceTrackerRemovalGate =
            new ResourceRemovalGate();
        private static readonly List<ResourceTrackerHeaderLabel> s_resourceTrackerHeaderLabels =
            new List<ResourceTrackerHeaderLabel>();
        /// <summary>
        /// Sorting starts on the item column, ascending.
        /// </summary>
        private static ResourceTrackerSortColumn s_resourceTrackerSortColumn =
            ResourceTrackerSortColumn.Item;
        private static bool s_resourceTrackerSortAscending = true;
        /// <summary>
        /// Starts false.
        /// </summary>
        private static bool s_resourceTrackerAvailable = false;
        #endregion
        #endregion

        private static readonly FieldInfo HudStatusEffectsField =
            AccessTools.Field(typeof(Hud), "m_statusEffects");
        /// <summary>
        /// Ref to the player's placement ghost object.
        /// </summary>
        private static readonly AccessTools.FieldRef<Player, GameObject> s_signPlacementGhost =
            AccessTools.FieldRefAccess<Player, GameObject>("m_placementGhost");

        /// <summary>
        /// Projectile owner and weapon as FieldInfo handles, alongside the typed weapon ref
        /// declared earlier.
        /// </summary>
        private static readonly FieldInfo s_projectileOwnerField =
            AccessTools.Field(typeof(Projectile), "m_owner");
        private static readonly FieldInfo s_projectileWeaponField =
            AccessTools.Field(typeof(Projectile), "m_weapon");
        /// <summary>
        /// Player ID, player name and hover name methods, resolved by name.
        /// </summary>
        private static readonly MethodInfo s_playerGetPlayerIdMethod =
            AccessTools.Method(typeof(Player), "GetPlayerID");
        private static readonly MethodInfo s_playerGetPlayerNameMethod =
            AccessTools.Method(typeof(Player), "GetPlayerName");
        private static readonly MethodInfo s_characterGetHoverNameMethod =
            AccessTools.Method(typeof(Character), "GetHoverName");
        /// <summary>
        /// Ref to the collider list kept by ProximityState.
        /// </summary>
        private static readonly AccessTools.FieldRef<ProximityState, List<Collider>> s_proximityStateNearRef =
            AccessTools.FieldRefAccess<ProximityState, List<Collider>>("m_near");
        /// <summary>
        /// At most one coroutine per int key, so a stored coroutine can be found again for its key.
        /// </summary>
        private static readonly Dictionary<int, Coroutine> s_stoneOvenDoorCloseCoroutines =
            new Dictionary<int, Coroutine>();
        /// <summary>
        /// Refs to the player's teleport flags, timer and target position.
        /// </summary>
        private static readonly AccessTools.FieldRef<Player, bool> s_playerTeleportingRef =
            AccessTools.FieldRefAccess<Player, bool>("m_teleporting");
        private static readonly AccessTools.FieldRef<Player, bool> s_playerDistantTeleportRef =
            AccessTools.FieldRefAccess<Player, bool>("m_distantTeleport");
        private static readonly AccessTools.FieldRef<Player, float> s_playerTeleportTimerRef =
            AccessTools.FieldRefAccess<Player, float>("m_teleportTimer");
        private static readonly AccessTools.FieldRef<Player, Vector3> s_playerTeleportTargetPosRef =
            AccessTools.FieldRefAccess<Player, Vector3>("m_teleportTargetPos");
        private static readonly MethodInfo s_playerResetClothMethod =
            AccessTools.Method(typeof(Player), "ResetCloth");
        /// <summary>
        /// Both ZNetScene methods are chosen by their single ZDO parameter.
        /// </summary>
        private static readonly MethodInfo s_zNetSceneIsPrefabZdoValidMethod =
            AccessTools.Method(typeof(ZNetScene), "IsPrefabZDOValid",
                new Type[] { typeof(ZDO) });
        private static readonly MethodInfo s_zNetSceneFindInstanceMethod =
            AccessTools.Method(typeof(ZNetScene), "FindInstance",
                new Type[] { typeof(ZDO) });
        /// <summary>
        /// One knockback record per shared item data object.
        /// </summary>
        private static readonly Dictionary<ItemDrop.ItemData.SharedData, VanillaWeaponKnockback>
            s_vanillaWeaponKnockback =
            new Dictionary<ItemDrop.ItemData.SharedData, VanillaWeaponKnockback>();
        /// <summary>
        /// The four mace prefab names.
        /// </summary>
        private static readonly string[] s_maceKnockbackPrefabNames =
        {
            "MaceBronze",
            "MaceIron",
            "MaceSilver",
            "MaceNeedle"
        };
        /// <summary>
        /// Offset with x 0, y 1.15 and z 0.45, which are Unity's up and forward axes.
        /// </summary>
        private static readonly Vector3 WisplightRetractedChestOffset =
            new Vector3(0f, 1.15f, 0.45f);
        /// <summary>
        /// Refs to the demister ball object and its velocity.
        /// </summary>
        private static readonly AccessTools.FieldRef<SE_Demister, GameObject> s_demisterBallInstanceRef =
            AccessTools.FieldRefAccess<SE_Demister, GameObject>("m_ballInstance");
        private static readonly AccessTools.FieldRef<SE_Demister, Vector3> s_demisterBallVelocityRef =
            AccessTools.FieldRefAccess<SE_Demister, Vector3>("m_ballVel");
        /// <summary>
        /// GetStableHashCode gives the same int for this name on every run, unlike
        /// string.GetHashCode, so the value stays comparable across sessions and peers.
        /// </summary>
        private static readonly int s_hoeClearNoDropsStatusHash =
            "FenvoBex_HoeClearNoDrops".GetStableHashCode();
        private static readonly AccessTools.FieldRef<ZNetScene, Dictionary<ZDO, ZNetView>>
            CheatCleanupInstances = AccessTools
                .FieldRefAccess<ZNetScene, Dictionary<ZDO, ZNetView>>("m_instances");
        /// <summary>
        /// Integer division of ticks per second. With a Stopwatch.Frequency of 10,000,000 the
        /// budget is 5,000 ticks.
        /// </summary>
        private static readonly long CheatSweepFrameBudget =
            Stopwatch.Frequency / 2000L; // 0.5ms in Stopwatch ticks
        /// <summary>
        /// Stores one uint per object id.
        /// </summary>
        private static readonly Dictionary<ZDOID, uint> s_cleanedCheatRevisions =
            new Dictionary<ZDOID, uint>();
        private static readonly List<ZDO> s_cheatSweepPending = new List<ZDO>();
        /// <summary>
        /// An int list, filled at runtime.
        /// </summary>
        private static readonly List<int> s_armorStandSlotHashes =
            new List<int>();
        /// <summary>
        /// GetRuntimePrefab is a lambda, so FlintHoePrefab is read each time it is called and not
        /// when this definition is built. A prefab assigned later is still returned.
        /// </summary>
        private static readonly CustomItemDefinition s_flintHoeCustomItem =
            new CustomItemDefinition
            {
                ItemId = FlintHoeItemId,
                PersistenceVersion = 1,
                RuntimePrefabName = FlintHoePrefabName,
                SurrogatePrefabName = VanillaHoePrefabName,
                DisplayName = FlintHoeDisplayName,
                LegacyPrefabMarkerValue = FlintHoePrefabName,
                LegacyPieceTableName = "HoeFlint_PieceTable",
                SpawnAliases = new[] { "flinthoe", "flint_hoe" },
                GetRuntimePrefab = () => FlintHoePrefab,
                EnsureRuntimePrefabAvailable = EnsureFlintHoeCustomItemPrefabAvailable
            };
        /// <summary>
        /// Built the same way as the flint hoe, on the vanilla hoe as surrogate and with its own
        /// two spawn aliases.
        /// </summary>
        private static readonly CustomItemDefinition s_bronzeHoeCustomItem =
            new CustomItemDefinition
            {
                ItemId = BronzeHoeItemId,
                PersistenceVersion = 1,
                RuntimePrefabName = BronzeHoePrefabName,
                SurrogatePrefabName = VanillaHoePrefabName,
                DisplayName = BronzeHoeDisplayName,
                LegacyPrefabMarkerValue = BronzeHoePrefabName,
                LegacyPieceTableName = "HoeBronze_PieceTable",
                SpawnAliases = new[] { "bronzehoe", "bronze_hoe" },
                GetRuntimePrefab = () => BronzeHoePrefab,
                EnsureRuntimePrefabAvailable = EnsureBronzeHoeCustomItemPrefabAvailable
            };
        /// <summary>
        /// Uses "Hammer" as its surrogate. Its aliases include the non-ASCII spelling "hømmer".
        /// </summary>
        private static readonly CustomItemDefinition s_hoemmerCustomItem =
            new CustomItemDefinition
            {
                ItemId = HoemmerItemId,
                PersistenceVersion = 1,
                RuntimePrefabName = HoemmerPrefabName,
                SurrogatePrefabName = "Hammer",
                DisplayName = HoemmerDisplayName,
                LegacyPrefabMarkerValue = HoemmerPrefabName,
                LegacyPieceTableName = "Hoemmer_PieceTable",
                SpawnAliases = new[] { "hoemmer", "hømmer", "iron_hoemmer" },
                GetRuntimePrefab = () => HoemmerPrefab,
                EnsureRuntimePrefabAvailable = EnsureHoemmerPrefab
            };
        /// <summary>
        /// The three definitions above are assigned before this array, following the top-to-bottom
        /// initialisation order.
        /// </summary>
        private static readonly CustomItemDefinition[] s_customItemDefinitions =
        {
            s_flintHoeCustomItem,
            s_bronzeHoeCustomItem,
            s_hoemmerCustomItem
        };
        /// <summary>
        /// Runs after s_customItemDefinitions is assigned, following the textual order of
        /// initialisers in this file.
        /// </summary>
        private static readonly Dictionary<string, CustomItemDefinition> s_customItemsById =
            BuildCustomItemsById();

        /// <summary>
        /// Stable hash of the headlight prefab name, computed once.
        /// </summary>
        private static readonly int s_dvergerHeadlightHash =
            DvergerHeadlightPrefabName.GetStableHashCode();
        /// <summary>
        /// The parameter list picks the six-parameter overload of VisEquipment.AttachItem.
        /// </summary>
        private static readonly MethodInfo s_headlightAttachItem =
            AccessTools.Method(typeof(VisEquipment), "AttachItem",
                new Type[] { typeof(int), typeof(int), typeof(Transform),
                              typeof(bool), typeof(bool), typeof(int) });

        /// <summary>
        /// Pickable state fields and Plant.GetGrowTime, accessed through reflection.
        /// </summary>
        private static readonly FieldInfo s_pickablePickedField =
            AccessTools.Field(typeof(Pickable), "m_picked");
        private static readonly FieldInfo s_pickablePickedTimeField =
            AccessTools.Field(typeof(Pickable), "m_pickedTime");
        private static readonly FieldInfo s_pickableRespawnMinutesField =
            AccessTools.Field(typeof(Pickable), "m_respawnTimeMinutes");
        private static readonly MethodInfo s_plantGetGrowTimeMethod =
            AccessTools.Method(typeof(Plant), "GetGrowTime");
        private static readonly AccessTools.FieldRef<ZNetScene, Dictionary<ZDO, ZNetView>>
            s_zNetSceneInstancesRef =
                AccessTools.FieldRefAccess<ZNetScene, Dictionary<ZDO, ZNetView>>("m_instances");
        /// <summary>
        /// The frame and time markers start at -1, before any real frame or time.
        /// </summary>
        private static int s_lastTrackedSceneInstanceSanitizeFrame = -1;
        private static float s_nextTrackedSceneInstanceScanTime = -1f;
        private static float s_nextTrackedSceneInstanceSanitizeLogTime = -1f;
        #region Brightness
        /// <summary>
        /// Shader.PropertyToID turns "_ExposureEV" into an int id once, for use with the int-based
        /// shader property setters.
        /// </summary>
        private static readonly int s_brightnessExposureId =
            Shader.PropertyToID("_ExposureEV");
        #endregion
        private static string MainMenuVersionText =
            "FenvoBex v" + PluginVersion;
        #region Mod option sheet
        /// <summary>
        /// Section names are compared ordinally, with case mattering.
        /// </summary>
        private static readonly HashSet<string> s_collapsedModOptionSections =
            new HashSet<string>(StringComparer.Ordinal);
        /// <summary>
        /// Starts at -1.
        /// </summary>
        private static float s_pluginConfigSaveDueTime = -1f;
        #endregion
        #region Boosted small tree clearing
        /// <summary>
        /// Stable hashes of the branch and stone pickable names, computed once.
        /// </summary>
        private static readonly int s_pickableBranchHash =
            "Pickable_Branch".GetStableHashCode();
        private static readonly int s_pickableStoneHash =
            "Pickable_Stone".GetStableHashCode();
        #endregion

        /// <summary>
        /// Haldor candidate positions and a located flag, both shared as static state.
        /// </summary>
        private static readonly List<Vector3> s_haldorCandidatePositions =
            new List<Vector3>();
        private static bool s_haldorLocated = false;
        #region Hoe clearing
        /// <summary>
        /// Eight object names compared case-insensitively, so "bush01" matches "Bush01".
        /// </summary>
        private static readonly HashSet<string> s_flintHoeClearableRootNames =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "Beech_small1",
                "Beech_small2",
                "Bush01",
                "Bush02",
                "Bush01_heath",
                "shrub_1",
                "shrub_2",
                "shrub_2_heath"
            };
        /// <summary>
        /// Two further names, kept in a separate case-insensitive set.
        /// </summary>
        private static readonly HashSet<string> s_bronzeHoeExtraClearableRootNames =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "FirTree_oldLog",
                "stubbe"
            };

        /// <summary>
        /// Entries already logged, kept so the same name is not logged again.
        /// </summary>
        private static readonly HashSet<string> s_loggedClearCatalogEntries =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private static readonly HashSet<string> s_loggedMissingClearEffectEntries =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        #endregion
        #region Player death splat
        private static readonly string s_localPlayerDeathClipFileName = "deathsplat.wav";
        #endregion
        #region Fall damage grunt
        /// <summary>
        /// Male file names. The female list below uses the same names with an "f" suffix.
        /// </summary>
        private static readonly string[] s_maleFallDamageClipFileNames =
        {
            "grunt1.wav",
            "grunt2.wav"
        };
        private static readonly string[] s_femaleFallDamageClipFileNames =
        {
            "grunt1f.wav",
            "grunt2f.wav"
        };
        /// <summary>
        /// Empty at first; these are filled with loaded clips at runtime.
        /// </summary>
        private static readonly List<AudioClip> s_maleFallDamageClips =
            new List<AudioClip>();
        private static readonly List<AudioClip> s_femaleFallDamageClips =
            new List<AudioClip>();
        #endregion
        #region Static helpers
        /// <summary>
        /// Humanoid.GetRightItem, resolved by name.
        /// </summary>
        private static readonly MethodInfo s_getRightItemMethod =
            AccessTools.Method(typeof(Humanoid), "GetRightItem");
        #endregion

        /// <summary>
        /// Hooks BaseAI.DoIdleSound. The prefix runs before the idle sound is created, and the
        /// transpiler rewrites the method body once, when PatchAll applies it.
        /// </summary>
        [HarmonyPatch(typeof(BaseAI), "DoIdleSound")]
        public static class BaseAI_DoIdleSound_AttachedOriginSound_Patch
        {
            /// <summary>
            /// The alerted value is computed null-safely, so a null instance passes false, and ?.
            /// passes a null effect list.
            /// </summary>
            private static void Prefix(BaseAI __instance)
            {
                SetDeerAlertedIdleSoundState(__instance, __instance != null && __instance.IsAlerted());
                ForceAttachSoundEffects(__instance?.m_idleSound);
            }

            /// <summary>
            /// The instruction stream is handed to
            /// ReplaceEffectListCreateNullParentWithSelfTransform, and the rewritten stream
            /// replaces the method body.
            /// </summary>
            private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
            {
                return ReplaceEffectListCreateNullParentWithSelfTransform(instructions);
            }
        }

        /// <summary>
        /// Hooks BaseAI.SetAlerted with a prefix, a postfix and the same transpiler helper used for
        /// idle sounds.
        /// </summary>
        [HarmonyPatch(typeof(BaseAI), "SetAlerted")]
        public static class BaseAI_SetAlerted_AttachedOriginSound_Patch
        {
            /// <summary>
            /// Runs before SetAlerted, so the alerted effect list is adjusted before the method
            /// uses it.
            /// </summary>
            private static void Prefix(BaseAI __instance)
            {
                ForceAttachSoundEffects(__instance?.m_alertedEffects);
            }

            /// <summary>
            /// __0 is Harmony's name for the first argument. The postfix records the value passed
            /// to SetAlerted after the method has run.
            /// </summary>
            private static void Postfix(BaseAI __instance, bool __0)
            {
                SetDeerAlertedIdleSoundState(__instance, __0);
            }

            private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
            {
                return ReplaceEffectListCreateNullParentWithSelfTransform(instructions);
            }
        }

        /// <summary>
        /// The postfix runs on BaseAI destruction and clears the deer idle-sound state kept for
        /// that instance.
        /// </summary>
        [HarmonyPatch(typeof(BaseAI), "OnDestroy")]
        public static class BaseAI_OnDestroy_DeerAlertedScaredSfx_Patch
        {
            private static void Postfix(BaseAI __instance)
            {
                ClearDeerAlertedIdleSoundState(__instance);
            }
        }

        /// <summary>
        /// Prefix on Attack.Update that passes the attack to NormalizeAttackStartSoundEffects each
        /// time Update runs.
        /// </summary>
        [HarmonyPatch(typeof(Attack), "Update")]
        public static class Attack_Update_AttachedOriginSound_Patch
        {
            private static void Prefix(Attack __instance)
            {
                NormalizeAttackStartSoundEffects(__instance);
            }
        }

        /// <summary>
        /// Melee, area and projectile attacks share one trigger-sound helper, each called in a
        /// prefix before the attack method runs.
        /// </summary>
        [HarmonyPatch(typeof(Attack), "DoMeleeAttack")]
        public static class Attack_DoMeleeAttack_AttachedOriginSound_Patch
        {
            private static void Prefix(Attack __instance)
            {
                NormalizeAttackTriggerSoundEffects(__instance);
            }
        }

        [HarmonyPatch(typeof(Attack), "DoAreaAttack")]
        public static class Attack_DoAreaAttack_AttachedOriginSound_Patch
        {
            private static void Prefix(Attack __instance)
            {
                NormalizeAttackTriggerSoundEffects(__instance);
            }
        }

        [HarmonyPatch(typeof(Attack), "ProjectileAttackTriggered")]
        public static class Attack_ProjectileAttackTriggered_AttachedOriginSound_Patch
        {
            private static void Prefix(Attack __instance)
            {
                NormalizeAttackTriggerSoundEffects(__instance);
            }
        }
    }
}
