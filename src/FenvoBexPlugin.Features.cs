/*
 * Builds the in-game mod menu and holds shared helpers used by several features.
 * BuildModMenuSections turns config entries into ModMenuOption objects whose delegates read, cycle
 * or slide values. Those delegates route their writes through ChangePluginConfig, which batches
 * saves and can defer them until FlushPendingPluginConfigSave is polled. UI factory methods build
 * rows, text, buttons and sliders in code, copying font and colour from a template text when one
 * is found. Ground-debris helpers remove branch and stone pickables inside a region, and the
 * Haldor sense path caches vendor candidate positions per world and shows a compass-direction
 * message when the player enters range of the nearest one.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace FenvoBex;

public partial class FenvoBexPlugin : BaseUnityPlugin
{
    /// <summary>
    /// Adds three siblings to the parent: the slider row, a value label and a Reset button. They
    /// are laid out side by side by the parent's layout group, not nested inside the slider.
    /// </summary>
    private static void CreateOptionSlider(Transform parent, TMP_Text templateText, ModMenuOption option, bool editable)
    {
        // The row's Image is made fully transparent, so it only gives the Slider a graphic to
        // receive pointer input.
        GameObject rowObject = new GameObject("Slider", typeof(RectTransform), typeof(Image), typeof(Slider));
        rowObject.transform.SetParent(parent, false);
        AddLayout(rowObject, 220f, 32f);
        rowObject.GetComponent<Image>().color = Color.clear;

        GameObject trackObject = new GameObject("Track", typeof(RectTransform), typeof(Image));
        trackObject.transform.SetParent(rowObject.transform, false);
        RectTransform trackRect = trackObject.GetComponent<RectTransform>();
        trackRect.anchorMin = new Vector2(0f, 0.5f);
        trackRect.anchorMax = new Vector2(1f, 0.5f);
        // The negative width delta shrinks the stretched track by 8 units on each side, matching
        // the handle area inset below, so the handle's centre runs exactly along the visible
        // track.
        trackRect.sizeDelta = new Vector2(-16f, 6f);
        trackObject.GetComponent<Image>().color = new Color(0.35f, 0.26f, 0.18f, 1f);
        // With raycasts off on the track, clicks fall through to the row's Image, so the Slider
        // handles them.
        trackObject.GetComponent<Image>().raycastTarget = false;

        GameObject handleAreaObject = new GameObject("Handle Area", typeof(RectTransform));
        handleAreaObject.transform.SetParent(rowObject.transform, false);
        RectTransform handleAreaRect = handleAreaObject.GetComponent<RectTransform>();
        handleAreaRect.anchorMin = Vector2.zero;
        handleAreaRect.anchorMax = Vector2.one;
        handleAreaRect.offsetMin = new Vector2(8f, 0f);
        handleAreaRect.offsetMax = new Vector2(-8f, 0f);

        GameObject handleObject = new GameObject("Handle", typeof(RectTransform), typeof(Image));
        handleObject.transform.SetParent(handleAreaObject.transform, false);
        RectTransform handleRect = handleObject.GetComponent<RectTransform>();
        // Only the width is fixed at 16; the zero height delta leaves the handle as tall as the
        // anchors the Slider assigns it.
        handleRect.sizeDelta = new Vector2(16f, 0f);
        Image handleImage = handleObject.GetComponent<Image>();
        handleImage.color = Color.white;

        Slider slider = rowObject.GetComponent<Slider>();
        slider.direction = Slider.Direction.LeftToRight;
        slider.handleRect = handleRect;
        slider.targetGraphic = handleImage;
        slider.minValue = option.SliderMin;
        slider.maxValue = option.SliderMax;
        // With whole numbers on, a drag snaps to integers, so the brightness option's 50 to 200
        // range gives 151 possible values.
        slider.wholeNumbers = true;
        // The initial value is set without notification, so building the menu never writes the
        // option back or triggers a config save.
        slider.SetValueWithoutNotify(option.GetSliderValue());
        slider.interactable = editable;

        ColorBlock sliderColors = slider.colors;
        sliderColors.normalColor = new Color(0.68f, 0.56f, 0.34f, 1f);
        sliderColors.highlightedColor = new Color(0.82f, 0.68f, 0.42f, 1f);
        sliderColors.selectedColor = sliderColors.highlightedColor;
        sliderColors.pressedColor = new Color(0.48f, 0.38f, 0.22f, 1f);
        slider.colors = sliderColors;

        TextMeshProUGUI valueText = CreateText(parent, "Value", option.GetValueText(), templateText, 19f, TextAlignmentOptions.Center);
        AddLayout(valueText.gameObject, 60f, 32f);

        // Each change is written to the option first and the label is then re-read from the
        // option, so the text shows whatever the setter actually stored.
        slider.onValueChanged.AddListener(value =>
        {
            option.SetSliderValue(value);
            valueText.text = option.GetValueText();
        });

        Button resetButton = CreateTextButton(parent, "Reset", "Reset", templateText, new Vector2(76f, 32f));
        resetButton.interactable = editable;
        // Assigning value instead of calling SetValueWithoutNotify sends the default through the
        // listener above, so the option and label update as if the handle had been dragged.
        resetButton.onClick.AddListener(() => slider.value = option.SliderDefault);
    }

    /// <summary>
    /// A new list is built on each call, so options always hold live references to the current
    /// config entries. The last argument to CreateToggleOption marks options that need a reload
    /// before they take effect.
    /// </summary>
    private static List<ModMenuSection> BuildModMenuSections()
    {
        return new List<ModMenuSection>
        {
            new ModMenuSection
            {
                Header = "Building & Crafting",
                Options = new List<ModMenuOption>
                {
                    CreateToggleOption("1. Standing Torch / Kiln Tweaks", EnableStandingTorchAndKilnTweaks, true),
                    CreateToggleOption("2. Custom Hoes & Hømmer", EnableCustomHoes, true),
                    CreateToggleOption("Clear Branches / Stones When Building", EnableGroundPickupClearing, false),
                    CreateToggleOption("Wood Fire Colors", EnableWoodFireColors, false),
                    CreateToggleOption("Alternate Fire Fuel", EnableAlternateFireFuel, false),
                    CreateToggleOption("Forge of Potential Refinement", EnableForgeRefinement, false)
                }
            },
            new ModMenuSection
            {
                Header = "Item Tweaks",
                Options = new List<ModMenuOption>
                {
                    CreateToggleOption("9. Ammo Batch Recipe Tweaks", EnableAmmoRecipeBatchTweaks, true),
                    CreateToggleOption("10. Headdress of the Bear Recipe Tweak", EnableBearHeaddressRecipeTweak, true),
                    CreateToggleOption("11. Muckshake Food Tweak", EnableMuckshakeFoodTweak, true),
                    CreateToggleOption("Pulled Bear: 40 Health", EnablePulledBearFoodTweak, true)
                }
            },
            new ModMenuSection
            {
                Header = "Equipment & Combat",
                Options = new List<ModMenuOption>
                {
                    CreateWisplightModeOption(),
                    CreateToggleOption("4. Pickaxe Stamina Tweaks", EnablePickaxeStaminaTweaks, false),
                    CreateToggleOption("5. Dirt-Only Pickaxe Stamina Refund", EnablePickaxeDirtOnlyRefund, false),
                    CreateToggleOption("6. Mace Knockback Tweaks", EnableMaceKnockbackTweaks, true),
                    CreateToggleOption("7. Creature Pushback Scaling", EnableCreaturePushbackScaling, false),
                    CreateToggleOption("8. Thrown Spear Pickup Protection", EnableThrownSpearPickupProtection, false),
                    CreateToggleOption("Cold Egg Auto-Pickup", EnableColdEggAutoPickup, true),
                    CreateToggleOption("Monster Loot Delay: Half Time", EnableFasterMonsterLoot, false)
                }
            },
            new ModMenuSection
            {
                Header = "World & UI",
                Options = new List<ModMenuOption>
                {
                    CreateToggleOption("12. Night Popup", EnableNightPopup, false),
                    CreateToggleOption("13. Build/Craft Unlock Markers", EnableBuildAndRecipeUnlockMarkers, false),
                    CreateToggleOption("14. Plant Growth Hover States", EnablePlantGrowthTimer, false),
                    CreateToggleOption("15. No-Map Biome Label", EnableNoMapBiomeLabel, false),
                    CreateToggleOption("16. Resting Delay / Countdown", EnableRestingTweaks, false),
                    CreateToggleOption("18. Haldor Sense", EnableHaldorSense, false)
                }
            },
            new ModMenuSection
            {
                Header = "Audio and Visual Effects",
                Options = new List<ModMenuOption>
                {
                    CreateBrightnessOption(),
                    CreateToggleOption("19. Fall / Fire Damage Grunt SFX", EnablePlayerDamageGruntSfx, false),
                    CreateToggleOption("20. Death SFX", EnablePlayerDeathSfx, false)
                }
            }
        };
    }

    /// <summary>
    /// Toggle options have no slider delegates; the menu changes them only through CycleValue,
    /// which flips the boolean.
    /// </summary>
    private static ModMenuOption CreateToggleOption(string label, ConfigEntry<bool> entry, bool requiresReload)
    {
        return new ModMenuOption
        {
            Label = label,
            RequiresReload = requiresReload,
            GetValueText = () => IsConfigEnabled(entry) ? "On" : "Off",
            CycleValue = () =>
            {
                // With no entry there is nothing to flip, so the click does nothing and no save is
                // triggered.
                if (entry == null)
                {
                    return;
                }

                ChangePluginConfig(() => entry.Value = !entry.Value);
            }
        };
    }

    /// <summary>
    /// Unlike toggle options, this one sets no CycleValue and no RequiresReload, so it is driven
    /// only by the slider, with 100 as the Reset value.
    /// </summary>
    private static ModMenuOption CreateBrightnessOption()
    {
        return new ModMenuOption
        {
            Label = "Brightness",
            GetValueText = GetBrightnessText,
            GetSliderValue = GetBrightnessSliderValue,
            SetSliderValue = SetBrightnessFromSlider,
            SliderMin = 50f,
            SliderMax = 200f,
            SliderDefault = 100f
        };
    }

    /// <summary>
    /// Presents two config entries, the auto-retract flag and the outside-Mistlands mode, as one
    /// three-state option.
    /// </summary>
    private static ModMenuOption CreateWisplightModeOption()
    {
        return new ModMenuOption
        {
            Label = "3. Wisplight Outside Mistlands Behavior",
            RequiresReload = false,
            GetValueText = GetWisplightModeText,
            CycleValue = () =>
            {
                WisplightOutsideMistlandsMode current = GetWisplightOutsideMistlandsBehavior();
                // The cycle is Off to VanillaOrbit to LockedInPlace and back to Off; any other
                // current value also goes to Off.
                WisplightOutsideMistlandsMode next = current == WisplightOutsideMistlandsMode.Off
                    ? WisplightOutsideMistlandsMode.VanillaOrbit
                    : current == WisplightOutsideMistlandsMode.VanillaOrbit
                    ? WisplightOutsideMistlandsMode.LockedInPlace
                    : WisplightOutsideMistlandsMode.Off;

                ChangePluginConfig(() =>
                {
                    if (EnableWisplightAutoRetract != null)
                    {
                        // Auto-retract is on for both non-Off states, so stepping to VanillaOrbit
                        // or LockedInPlace turns it on and stepping to Off turns it off.
                        EnableWisplightAutoRetract.Value = next != WisplightOutsideMistlandsMode.Off;
                    }

                    // When stepping to Off, the stored mode is left unchanged and only the
                    // auto-retract flag changes.
                    if (WisplightOutsideMistlandsBehavior != null && next != WisplightOutsideMistlandsMode.Off)
                    {
                        WisplightOutsideMistlandsBehavior.Value = next;
                    }
                });
            }
        };
    }

    /// <summary>
    /// Only Off and LockedInPlace have their own text; VanillaOrbit and any other value show
    /// "Vanilla".
    /// </summary>
    private static string GetWisplightModeText()
    {
        switch (GetWisplightOutsideMistlandsBehavior())
        {
            case WisplightOutsideMistlandsMode.Off:
                return "Off";
            case WisplightOutsideMistlandsMode.LockedInPlace:
                return "Locked";
            default:
                return "Vanilla";
        }
    }

    private static bool IsConfigEnabled(ConfigEntry<bool> entry)
    {
        // A null entry counts as enabled, so unbound options behave as on.
        return entry == null || entry.Value;
    }

    /// <summary>
    /// Runs a config change with automatic saving suspended, so a change that sets several entries
    /// causes at most one write, done either at once or scheduled.
    /// </summary>
    private static void ChangePluginConfig(Action change, bool deferSave = false)
    {
        ConfigFile config = Instance != null ? Instance.Config : null;
        // The current auto-save flag is captured so the finally block can restore it exactly; with
        // no config it is recorded as false and never touched.
        bool previousSaveOnConfigSet = config != null && config.SaveOnConfigSet;

        try
        {
            if (config != null)
            {
                // Turning this off stops each entry assignment inside change from writing the file
                // separately.
                config.SaveOnConfigSet = false;
            }

            change();
        }
        finally
        {
            if (config != null)
            {
                // Restored in finally, so an exception from change cannot leave auto-saving
                // disabled. That exception still propagates, so no save is made or scheduled for
                // it.
                config.SaveOnConfigSet = previousSaveOnConfigSet;
            }
        }

        // Deferred saves only record a due time PluginConfigSaveDelaySeconds ahead; FlushPendingPluginConfigSave
        // must be polled to write them, and each new deferred change pushes the deadline back.
        if (deferSave)
        {
            s_pluginConfigSaveDueTime = Time.realtimeSinceStartup + PluginConfigSaveDelaySeconds;
            return;
        }

        // In the immediate path the file is written once here, after all assignments have been
        // made.
        SavePluginConfigNow();
    }

    private static void SavePluginConfigNow()
    {
        // Setting the due time to -1 clears any pending deferred save, so a later flush does
        // nothing until a new deferred change schedules one.
        s_pluginConfigSaveDueTime = -1f;

        if (Instance != null)
        {
            Instance.Config.Save();
        }
    }

    private static void FlushPendingPluginConfigSave(bool force = false)
    {
        // A negative due time means nothing is pending, so polling is cheap when there are no
        // deferred changes.
        if (s_pluginConfigSaveDueTime < 0f)
        {
            return;
        }

        // With force, a pending save is written even before its delay has passed.
        if (force || Time.realtimeSinceStartup >= s_pluginConfigSaveDueTime)
        {
            SavePluginConfigNow();
        }
    }

    /// <summary>
    /// Makes a transparent horizontal row that sizes its children from their layout elements
    /// without stretching them, left-aligned and vertically centred.
    /// </summary>
    private static GameObject CreateLayoutRow(Transform parent, string name, float preferredHeight)
    {
        GameObject rowObject = new GameObject(name, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(HorizontalLayoutGroup), typeof(LayoutElement));
        rowObject.transform.SetParent(parent, false);

        HorizontalLayoutGroup layout = rowObject.GetComponent<HorizontalLayoutGroup>();
        layout.spacing = 10f;
        layout.padding = new RectOffset(10, 10, 4, 4);
        layout.childAlignment = TextAnchor.MiddleLeft;
        layout.childControlWidth = true;
        layout.childControlHeight = true;
        layout.childForceExpandWidth = false;
        layout.childForceExpandHeight = false;
        rowObject.GetComponent<Image>().color = Color.clear;
        // The row already carries a LayoutElement, which AddLayout reuses, setting only its
        // preferred height.
        AddLayout(rowObject, preferredHeight: preferredHeight);
        return rowObject;
    }

    /// <summary>
    /// Copies font, shared material and colour from the template when one is given; with no
    /// template it uses the default font with white text. The text is single-line, ends in an
    /// ellipsis on overflow and never blocks clicks.
    /// </summary>
    private static TextMeshProUGUI CreateText(Transform parent, string name, string text, TMP_Text templateText, float fontSize, TextAlignmentOptions alignment)
    {
        GameObject textObject = new GameObject(name, typeof(RectTransform));
        // The object stays inactive while the text component is added and configured, so the
        // component's activation runs once everything is set, when the object is activated below.
        textObject.SetActive(false);
        textObject.AddComponent<TextMeshProUGUI>();
        textObject.transform.SetParent(parent, false);

        TextMeshProUGUI label = textObject.GetComponent<TextMeshProUGUI>();
        if (templateText != null)
        {
            label.font = templateText.font;
            label.fontSharedMaterial = templateText.fontSharedMaterial;
            label.color = templateText.color;
        }
        else
        {
            label.color = Color.white;
        }

        label.text = text;
        label.fontSize = fontSize;
        label.alignment = alignment;
        label.textWrappingMode = TextWrappingModes.NoWrap;
        label.overflowMode = TextOverflowModes.Ellipsis;
        label.raycastTarget = false;
        textObject.SetActive(true);
        return label;
    }

    private static Button CreateTextButton(Transform parent, string name, string text, TMP_Text templateText, Vector2 size)
    {
        GameObject buttonObject = CreateBasicButtonObject(parent, name, templateText, size);
        Button button = buttonObject.GetComponent<Button>();
        SetButtonText(buttonObject, text);
        return button;
    }

    /// <summary>
    /// Builds the button background, its hover and press tints, and an empty centred label inset 8
    /// by 2 units. The caller fills in the label text.
    /// </summary>
    private static GameObject CreateBasicButtonObject(Transform parent, string name, TMP_Text templateText, Vector2 size)
    {
        GameObject buttonObject = new GameObject(name, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(Button), typeof(LayoutElement));
        buttonObject.transform.SetParent(parent, false);
        AddLayout(buttonObject, size.x, size.y);

        Image image = buttonObject.GetComponent<Image>();
        image.color = new Color(0.62f, 0.49f, 0.28f, 0.95f);

        Button button = buttonObject.GetComponent<Button>();
        ColorBlock colors = button.colors;
        colors.normalColor = new Color(0.62f, 0.49f, 0.28f, 0.95f);
        colors.highlightedColor = new Color(0.74f, 0.58f, 0.35f, 1f);
        colors.pressedColor = new Color(0.44f, 0.34f, 0.18f, 1f);
        colors.selectedColor = colors.highlightedColor;
        button.colors = colors;

        TextMeshProUGUI label = CreateText(buttonObject.transform, "Text", string.Empty, templateText, 19f, TextAlignmentOptions.Center);
        RectTransform labelRect = label.rectTransform;
        labelRect.anchorMin = Vector2.zero;
        labelRect.anchorMax = Vector2.one;
        labelRect.offsetMin = new Vector2(8f, 2f);
        labelRect.offsetMax = new Vector2(-8f, -2f);
        // The label gets flexible width and height so it fills the button if the button itself
        // lays out its children.
        AddLayout(label.gameObject, flexibleWidth: 1f, flexibleHeight: 1f);
        return buttonObject;
    }

    private static TMP_Text GetTemplateText(Transform parent)
    {
        // Searches inactive children too, so a hidden menu can still provide the font; a null
        // parent yields null, and CreateText then falls back to white text.
        return parent == null ? null : parent.GetComponentInChildren<TMP_Text>(true);
    }

    /// <summary>
    /// A negative argument means leave that property unchanged, so callers can set, for example,
    /// only a preferred height. An existing LayoutElement is reused instead of adding a second one.
    /// </summary>
    private static void AddLayout(GameObject gameObject, float preferredWidth = -1f, float preferredHeight = -1f, float flexibleWidth = -1f, float flexibleHeight = -1f)
    {
        LayoutElement layout = gameObject.GetComponent<LayoutElement>() ?? gameObject.AddComponent<LayoutElement>();
        if (preferredWidth >= 0f)
        {
            layout.preferredWidth = preferredWidth;
        }

        if (preferredHeight >= 0f)
        {
            layout.preferredHeight = preferredHeight;
        }

        if (flexibleWidth >= 0f)
        {
            layout.flexibleWidth = flexibleWidth;
        }

        if (flexibleHeight >= 0f)
        {
            layout.flexibleHeight = flexibleHeight;
        }
    }

    /// <summary>
    /// Applies the layer depth-first to the object and every descendant; a null object ends that
    /// branch.
    /// </summary>
    private static void SetLayerRecursive(GameObject gameObject, int layer)
    {
        if (gameObject == null)
        {
            return;
        }

        gameObject.layer = layer;
        foreach (Transform child in gameObject.transform)
        {
            SetLayerRecursive(child.gameObject, layer);
        }
    }

    /// <summary>
    /// Identifies branch and stone pickables by their network prefab hash. A pickup without a valid
    /// network view is never treated as debris.
    /// </summary>
    private static bool IsGroundDebris(Pickable pickup)
    {
        ZNetView view = pickup != null ? pickup.GetComponent<ZNetView>() : null;

        if (view == null || !view.IsValid())
        {
            return false;
        }

        int prefabHash = view.GetZDO().GetPrefab();
        return prefabHash == s_pickableBranchHash || prefabHash == s_pickableStoneHash;
    }

    /// <summary>
    /// Removes every branch or stone pickable, including inactive ones, whose position the
    /// predicate accepts. It does nothing when the feature is off or no network scene exists.
    /// </summary>
    private static void ClearGroundDebris(Func<Vector3, bool> contains)
    {
        if (!IsFeatureEnabled(EnableGroundPickupClearing, defaultValue: true) || ZNetScene.instance == null)
        {
            return;
        }

        foreach (Pickable pickup in UnityEngine.Object.FindObjectsByType<Pickable>(FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            if (IsGroundDebris(pickup) && contains(pickup.transform.position))
            {
                ZNetView view = pickup.GetComponent<ZNetView>();
                // Ownership is claimed before destroying, and the destroy runs only if the claim
                // left this client as owner; otherwise the pickup is left in place.
                view.ClaimOwnership();
                if (view.IsOwner())
                {
                    view.Destroy();
                }
            }
        }
    }

    /// <summary>
    /// Runs only for the listed path and paved-road pieces, clearing debris around the placement
    /// point within the piece's clearing paint radius.
    /// </summary>
    private static void ClearPathGroundDebris(Piece piece, Vector3 position)
    {
        if (piece == null || !IsFeatureEnabled(EnableGroundPickupClearing, defaultValue: true))
        {
            return;
        }

        // Names are compared after CleanPrefabName, so a name other than the six listed, after
        // cleaning, skips clearing entirely.
        string pieceName = CleanPrefabName(piece.name);
        if (pieceName != "path"
            && pieceName != "path_v2"
            && pieceName != "path_clear"
            && pieceName != "path_v2_clear"
            && pieceName != "paved_road"
            && pieceName != "paved_road_v2")
        {
            return;
        }

        TerrainOp terrainOp = piece.GetComponent<TerrainOp>();
        TerrainModifier modifier = piece.GetComponent<TerrainModifier>();
        // The TerrainOp radius is used if that op paints cleared ground, then the TerrainModifier
        // radius under the same condition; if neither applies, the radius is 0 and nothing is
        // cleared.
        float radius = terrainOp != null && terrainOp.m_settings.m_paintCleared
            ? terrainOp.m_settings.m_paintRadius
            : modifier != null && modifier.m_paintCleared
                ? modifier.m_paintRadius
                : 0f;

        if (radius <= 0f)
        {
            return;
        }

        // The predicate compares against the radius squared and allows 2 units of height
        // difference. For a radius of 2, a pickup 1.5 units away horizontally and 1 unit higher is
        // cleared, while one 2.5 units away or 3 units higher is kept.
        ClearGroundDebris(point => GetHorizontalDistanceSqr(point, position) < radius * radius && Mathf.Abs(point.y - position.y) <= 2f);
    }

    /// <summary>
    /// Returns true when a solid, enabled, active collider has a surface on the vertical line
    /// through the point, and the point lies between 50 units below the collider's bounds and 0.5
    /// units above them.
    /// </summary>
    private static bool UnderBuildingCollider(Collider collider, Vector3 point)
    {
        if (collider == null || !collider.enabled || collider.isTrigger || !collider.gameObject.activeInHierarchy)
        {
            return false;
        }

        Bounds b = collider.bounds;
        // A cheap bounds check rejects most points before the physics raycast is run.
        if (point.x < b.min.x || point.x > b.max.x || point.z < b.min.z || point.z > b.max.z
            || point.y > b.max.y + 0.5f || point.y < b.min.y - 50f)
        {
            return false;
        }
        // The ray starts 1 unit above the top of the bounds and runs size.y + 2 units, so it
        // reaches 1 unit below the bottom and crosses the collider's full height.
        return collider.Raycast(
            new Ray(new Vector3(point.x, b.max.y + 1f, point.z), Vector3.down),
            out _,
            b.size.y + 2f);
    }

    // -------------------------------------------------------------
    // Haldor Sense: potential proximity message
    // -------------------------------------------------------------

    private void UpdateHaldorSensing(Player player)
    {
        // Finds the nearest cached vendor candidate by horizontal distance and shows the sense
        // message when the player moves from outside its radius to inside it. Leaving and
        // re-entering shows it again until the world is marked discovered.
        if (!IsFeatureEnabled(EnableHaldorSense, defaultValue: true))
        {
            return;
        }

        // This call must come first: it sets the per-world keys and clears candidates when the
        // world changes, and the discovery check below depends on those keys.
        EnsureHaldorSenseWorldState();

        // Once discovered in this world the player is never prompted again; the located flag also
        // stops candidate rescans.
        if (HasDiscoveredHaldorThisWorld())
        {
            s_haldorLocated = true;
            return;
        }

        EnsureHaldorCandidatesCached();
        if (s_haldorLocated || s_haldorCandidatePositions.Count == 0)
        {
            return;
        }

        // Height is zeroed on both the player and each candidate, so only horizontal distance
        // counts.
        Vector3 playerXZ = player.transform.position;
        playerXZ.y = 0f;

        float bestDistanceSqr = float.MaxValue;
        Vector3 bestPotentialLocation = Vector3.zero;
        bool found = false;

        foreach (Vector3 pos in s_haldorCandidatePositions)
        {
            Vector3 posXZ = pos;
            posXZ.y = 0f;
            float sqrDist = (posXZ - playerXZ).sqrMagnitude;
            if (sqrDist < bestDistanceSqr)
            {
                bestDistanceSqr = sqrDist;
                bestPotentialLocation = pos;
                found = true;
            }
        }

        if (!found)
        {
            return;
        }

        float dist = Mathf.Sqrt(bestDistanceSqr);
        float radius = GetHaldorSenseRadius();
        // The square root is taken once, for the nearest candidate only, and compared in metres
        // with the configured radius.
        bool nowInside = dist <= radius;

        // Show the message only on an outside-to-inside transition.
        if (nowInside && !_wasInsideHaldorPotentialRadius)
        {
            bool shown = ShowHaldorSenseMessage(playerXZ, bestPotentialLocation);
            Log?.LogInfo($"[FenvoBex] Haldor potential sense trigger (dist={dist:F1}m, shown={shown}).");
        }

        // Updated on every call, including when outside, so the next entry into the radius is
        // detected as a fresh transition.
        _wasInsideHaldorPotentialRadius = nowInside;
    }

    /// <summary>
    /// Clearing the flag makes the next reading inside the radius count as an entry and show the
    /// message.
    /// </summary>
    private void ResetHaldorSenseTracking()
    {
        _wasInsideHaldorPotentialRadius = false;
    }

    private static void EnsureHaldorSenseWorldState()
    {
        if (ZNet.instance == null)
        {
            ClearHaldorSenseWorldState();
            return;
        }

        // State is kept per world UID, so the reset below runs only when the world changes, not on
        // every call.
        long worldUid = ZNet.instance.GetWorldUID();
        if (s_haldorSenseWorldUid.HasValue && s_haldorSenseWorldUid.Value == worldUid)
        {
            return;
        }

        s_haldorSenseWorldUid = worldUid;
        // The keys include the UID, so discovery flags stored on the player are separate for each
        // world; a UID of 12345 gives "fenvobex_haldor_discovered_12345".
        s_haldorDiscoveredKey = $"fenvobex_haldor_discovered_{worldUid}";
        s_haldorBannerShownKey = $"fenvobex_haldor_banner_shown_{worldUid}";

        // Candidates and the backoff time from the previous world are dropped, so the next
        // EnsureHaldorCandidatesCached call scans this world at once.
        s_haldorCandidatePositions.Clear();
        s_haldorNextCandidateScan = 0f;
        s_haldorCandidateScanFailed = false;
        s_haldorLocated = false;
        if (Instance != null)
        {
            Instance._wasInsideHaldorPotentialRadius = false;
        }

        Log?.LogInfo($"[FenvoBex] Reset Haldor sense state for world {worldUid}.");
    }

    private static void ClearHaldorSenseWorldState()
    {
        // Returns early when nothing world-specific is set, so repeated calls while there is no
        // network instance do no work.
        if (!s_haldorSenseWorldUid.HasValue && s_haldorCandidatePositions.Count == 0 && !s_haldorLocated && s_haldorNextCandidateScan == 0f)
        {
            return;
        }

        s_haldorSenseWorldUid = null;
        s_haldorDiscoveredKey = null;
        s_haldorBannerShownKey = null;
        s_haldorCandidatePositions.Clear();
        s_haldorNextCandidateScan = 0f;
        s_haldorCandidateScanFailed = false;
        s_haldorLocated = false;
        if (Instance != null)
        {
            Instance._wasInsideHaldorPotentialRadius = false;
        }
    }

    private static void EnsureHaldorCandidatesCached()
    {
        // A scan runs only when nothing is located, no candidates are cached and the backoff time
        // has passed.
        if (s_haldorLocated || s_haldorCandidatePositions.Count > 0 || Time.realtimeSinceStartup < s_haldorNextCandidateScan)
        {
            return;
        }

        // The rescan backoff is 30 seconds, so an empty candidate list is retried at most that
        // often.
        s_haldorNextCandidateScan = Time.realtimeSinceStartup + 30f;

        // The backoff is set before this check, so a missing zone system is also retried only
        // after the delay.
        if (ZoneSystem.instance == null || ZoneSystem.instance.m_locationInstances == null)
        {
            return;
        }

        try
        {
            foreach (KeyValuePair<Vector2s, ZoneSystem.LocationInstance> kvp in ZoneSystem.instance.m_locationInstances)
            {
                ZoneSystem.LocationInstance locationInstance = kvp.Value;
                // Only location instances whose prefab is "Vendor_BlackForest" are kept as
                // candidates; their stored positions are used as they are.
                if (locationInstance.m_location != null && locationInstance.m_location.m_prefabName == "Vendor_BlackForest")
                {
                    s_haldorCandidatePositions.Add(locationInstance.m_position);
                }
            }

            s_haldorCandidateScanFailed = false;
            if (s_haldorCandidatePositions.Count > 0)
            {
                Log?.LogInfo($"[FenvoBex] Cached {s_haldorCandidatePositions.Count} Vendor_BlackForest candidate locations for Haldor potential sensing.");
            }
        }
        catch (Exception ex)
        {
            // A partial list is discarded so a failed scan looks the same as an empty one. The
            // error is logged only once until a scan succeeds, which resets the failure flag.
            s_haldorCandidatePositions.Clear();
            if (!s_haldorCandidateScanFailed)
            {
                Log?.LogError($"[FenvoBex] Error while caching Haldor candidate locations: {ex}");
            }

            s_haldorCandidateScanFailed = true;
        }
    }

    /// <summary>
    /// Shows a centre-screen line naming the compass direction from the player to the candidate. It
    /// returns false when the HUD is missing or throws, and the caller only logs that result.
    /// </summary>
    private static bool ShowHaldorSenseMessage(Vector3 fromPosXZ, Vector3 targetPos)
    {
        try
        {
            Log?.LogInfo("[FenvoBex] ShowHaldorSenseMessage called.");
            if (MessageHud.instance == null)
            {
                Log?.LogWarning("[FenvoBex] MessageHud.instance is null, cannot show Haldor sense message.");
                return false;
            }

            Vector3 targetXZ = targetPos;
            targetXZ.y = 0f;

            string dir = GetDirectionText(fromPosXZ, targetXZ);
            string message = $"You sense potential to the {dir}.";

            MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, message, 0, null, false, true);

            Log?.LogInfo($"[FenvoBex] Center message shown: '{message}'.");
            return true;
        }
        catch (Exception ex)
        {
            Log?.LogError($"[FenvoBex] Error showing Haldor sense message: {ex}");
            return false;
        }
    }

    /// <summary>
    /// Turns a horizontal offset into one of eight compass words; a near-zero offset falls back to
    /// forward and so reads as north.
    /// </summary>
    private static string GetDirectionText(Vector3 fromXZ, Vector3 toXZ)
    {
        Vector3 dir = toXZ - fromXZ;
        dir.y = 0f;

        if (dir.sqrMagnitude < 0.001f)
        {
            dir = Vector3.forward;
        }

        dir.Normalize();

        // Valheim compass: N=0°, E=90°, S=180°, W=270°.
        float angle = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
        // Atan2 gives -180 to 180 degrees, so negatives are shifted into 0 to 360 before
        // bucketing.
        if (angle < 0f)
        {
            angle += 360f;
        }

        string[] names = { "north", "north-east", "east", "south-east", "south", "south-west", "west", "north-west" };
        // Each word covers 45 degrees centred on its heading. An offset of (1, 0, 1) gives 45
        // degrees, index 1, "north-east", and 350 degrees rounds to 8, which the modulo wraps to
        // 0, "north".
        int index = Mathf.RoundToInt(angle / 45f) % 8;
        return names[index];
    }

    /// <summary>
    /// Shows a biome-discovery style popup with the fixed text "Haldor" and reports whether the HUD
    /// accepted it.
    /// </summary>
    private static bool ShowHaldorBiomeBanner(Vector3 fromPosXZ, Vector3 targetPos)
    {
        try
        {
            if (MessageHud.instance == null)
            {
                Log?.LogWarning("[FenvoBex] MessageHud.instance is null, cannot show Haldor biome-style popup.");
                return false;
            }

            string message = "Haldor";
            MessageHud.instance.ShowBiomeFoundMsg(message, true);
            Log?.LogInfo($"[FenvoBex] Haldor biome-style popup queued: '{message}'.");
            return true;
        }
        catch (Exception ex)
        {
            Log?.LogError($"[FenvoBex] Error showing Haldor biome-style popup: {ex}");
            return false;
        }
    }

    /// <summary>
    /// Looks up a flag by key in the local player's m_customData; only the key's presence matters,
    /// not its value.
    /// </summary>
    private static bool HasPersistentHaldorState(string key)
    {
        Player player = Player.m_localPlayer;
        if (player == null)
        {
            return false;
        }

        // The key is null until EnsureHaldorSenseWorldState has run for a world, so before that
        // every flag reads as not set.
        if (string.IsNullOrEmpty(key))
        {
            return false;
        }

        return player.m_customData.ContainsKey(key);
    }

    private static void MarkPersistentHaldorState(string key)
    {
        Player player = Player.m_localPlayer;
        if (player == null)
        {
            return;
        }

        if (string.IsNullOrEmpty(key))
        {
            return;
        }

        // Writing "1" under the key marks the flag; repeat calls just overwrite it, and nothing
        // happens without a local player or key.
        player.m_customData[key] = "1";
    }

    private static bool HasDiscoveredHaldorThisWorld()
    {
        return HasPersistentHaldorState(s_haldorDiscoveredKey);
    }

    private static void MarkHaldorDiscoveredThisWorld()
    {
        MarkPersistentHaldorState(s_haldorDiscoveredKey);
    }

    private static bool HasShownHaldorBannerThisWorld()
    {
        return HasPersistentHaldorState(s_haldorBannerShownKey);
    }
}
