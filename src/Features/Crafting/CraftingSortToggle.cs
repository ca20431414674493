/*
 * Adds a button to the inventory crafting panel that switches the craft list between classic order
 * and name order. A Harmony postfix on InventoryGui.Show removes the button when the feature is
 * off. Otherwise it builds the button if it is absent and refreshes the button's label and colour.
 * The chosen mode is kept in the local player's unique key-value pairs under one key. A click
 * flips that value, repaints the button, then asks the GUI to redraw its crafting panel through
 * reflection. No static reference to the button is held; each method finds it again by object name
 * under the crafting root.
 */
using System.Reflection;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace FenvoBex.Features.Crafting
{
    internal static class CraftingSortToggle
    {
        /// <summary>
        /// Key under which the sort mode is stored on the player; only a value matching the Name
        /// constant means alphabetical, so any other or missing value reads as classic order.
        /// </summary>
        private const string CraftSortKey = "sortcraft";
        private const string ClassicSortValue = "Original";
        private const string AlphabeticalSortValue = "Name";
        /// <summary>
        /// Child names used to find the button and its label again with Transform.Find;
        /// EnsureToggle treats a button without the label child as incomplete.
        /// </summary>
        private const string ToggleObjectName = "BB_SortToggle";
        private const string ToggleLabelObjectName = "Label";

        /// <summary>
        /// Private InventoryGui members looked up once, when the class is first used; each is null
        /// if the member is absent, and every use goes through ?. so that case quietly does
        /// nothing.
        /// </summary>
        private static readonly FieldInfo CraftingRootField = AccessTools.Field(typeof(InventoryGui), "m_crafting");
        private static readonly FieldInfo TabCraftField = AccessTools.Field(typeof(InventoryGui), "m_tabCraft");
        private static readonly MethodInfo UpdateCraftingPanelMethod = AccessTools.Method(typeof(InventoryGui), "UpdateCraftingPanel");

        [HarmonyPatch(typeof(InventoryGui), "Show")]
        private static class InventoryGuiShowPatch
        {
            private static void Postfix(InventoryGui __instance)
            {
                if (!FenvoBexPlugin.IsFeatureEnabled(FenvoBexPlugin.EnableCraftingSortToggle))
                {
                    RemoveToggle(__instance);
                    return;
                }

                EnsureToggle(__instance);
                UpdateToggleVisual(__instance);
            }
        }

        private static void EnsureToggle(InventoryGui inventoryGui)
        {
            if (!FenvoBexPlugin.IsFeatureEnabled(FenvoBexPlugin.EnableCraftingSortToggle))
            {
                RemoveToggle(inventoryGui);
                return;
            }

            RectTransform craftingRoot = CraftingRootField?.GetValue(inventoryGui) as RectTransform;
            Button craftTabButton = TabCraftField?.GetValue(inventoryGui) as Button;
            // Both are required: the craft tab supplies the layer and font to copy, and the
            // crafting panel is the parent.
            if (craftingRoot == null || craftTabButton == null)
            {
                return;
            }

            Transform existing = craftingRoot.Find(ToggleObjectName);
            // A button missing its Label child is destroyed and rebuilt rather than reused; an
            // intact one is kept, so repeated Show calls add no duplicates.
            if (existing != null && existing.Find(ToggleLabelObjectName) == null)
            {
                Object.Destroy(existing.gameObject);
                existing = null;
            }

            if (existing != null)
            {
                return;
            }

            // The craft tab's Text child is the style template; when it is missing, CreateLabel
            // falls back to fixed sizing and colour.
            TMP_Text templateLabel = craftTabButton.transform.Find("Text")?.GetComponent<TMP_Text>();
            GameObject toggleObject = BuildToggleButton(craftTabButton, templateLabel, craftingRoot);
            var button = toggleObject.GetComponent<Button>();
            if (button == null)
            {
                return;
            }

            // The listener captures this InventoryGui instance, so a click updates the same GUI
            // the button was built under.
            button.onClick.AddListener(delegate { ToggleSortMode(inventoryGui); });
            UpdateToggleVisual(inventoryGui);
        }

        private static void RemoveToggle(InventoryGui inventoryGui)
        {
            RectTransform craftingRoot = CraftingRootField?.GetValue(inventoryGui) as RectTransform;
            Transform existing = craftingRoot != null ? craftingRoot.Find(ToggleObjectName) : null;
            if (existing != null)
            {
                Object.Destroy(existing.gameObject);
            }
        }

        private static GameObject BuildToggleButton(Button templateButton, TMP_Text templateLabel, RectTransform craftingRoot)
        {
            var toggleObject = new GameObject(ToggleObjectName, typeof(RectTransform), typeof(Image), typeof(Button))
            {
                layer = templateButton.gameObject.layer
            };

            var rect = toggleObject.GetComponent<RectTransform>();
            rect.SetParent(craftingRoot, false);
            // Anchor and pivot both sit at the top-right corner, so the 132x28 button lies 10
            // units in from the right edge and 72 down from the top of the crafting panel.
            rect.anchorMin = new Vector2(1f, 1f);
            rect.anchorMax = new Vector2(1f, 1f);
            rect.pivot = new Vector2(1f, 1f);
            rect.anchoredPosition = new Vector2(-10f, -72f);
            rect.sizeDelta = new Vector2(132f, 28f);

            Image background = toggleObject.GetComponent<Image>();
            background.type = Image.Type.Simple;
            background.raycastTarget = true;

            Button button = toggleObject.GetComponent<Button>();
            ApplyButtonSettings(button, background);
            CreateLabel(rect, templateLabel);
            // Moved to the last sibling so it draws above the panel's other children and is hit by
            // clicks first.
            rect.SetAsLastSibling();

            return toggleObject;
        }

        private static void CreateLabel(RectTransform parent, TMP_Text templateLabel)
        {
            var labelObject = new GameObject(ToggleLabelObjectName, typeof(RectTransform));
            // Kept inactive while its text settings are applied, then activated at the end.
            labelObject.SetActive(false);
            labelObject.AddComponent<TextMeshProUGUI>();
            labelObject.layer = parent.gameObject.layer;

            var labelRect = labelObject.GetComponent<RectTransform>();
            labelRect.SetParent(parent, false);
            labelRect.anchorMin = Vector2.zero;
            labelRect.anchorMax = Vector2.one;
            // Stretches across the button, inset by 10 on each side and by 2 at top and bottom,
            // which leaves a 112x24 text area inside the 132x28 button.
            labelRect.offsetMin = new Vector2(10f, 2f);
            labelRect.offsetMax = new Vector2(-10f, -2f);

            TextMeshProUGUI label = labelObject.GetComponent<TextMeshProUGUI>();
            if (templateLabel != null)
            {
                label.font = templateLabel.font;
                label.fontSharedMaterial = templateLabel.fontSharedMaterial;
                label.fontStyle = templateLabel.fontStyle;
                label.fontSize = templateLabel.fontSize;
                label.color = templateLabel.color;
                label.characterSpacing = templateLabel.characterSpacing;
                label.wordSpacing = templateLabel.wordSpacing;
                label.lineSpacing = templateLabel.lineSpacing;
                label.enableAutoSizing = true;
                label.fontSizeMin = 10f;
                // Auto-sizing is capped at the larger of the template size and 18: a template of
                // 24 allows up to 24, while a template of 14 still allows 18.
                label.fontSizeMax = Mathf.Max(templateLabel.fontSize, 18f);
            }
            else
            {
                label.enableAutoSizing = true;
                label.fontSizeMin = 10f;
                label.fontSizeMax = 18f;
                label.color = new Color32(255, 214, 0, 255);
            }

            label.alignment = TextAlignmentOptions.Center;
            label.textWrappingMode = TextWrappingModes.NoWrap;
            // No wrapping plus an ellipsis keep the label on one line; raycasts are off so clicks
            // on the text reach the button's Image.
            label.overflowMode = TextOverflowModes.Ellipsis;
            label.raycastTarget = false;
            labelObject.SetActive(true);
        }

        private static void ApplyButtonSettings(Button button, Image background)
        {
            if (button == null)
            {
                return;
            }

            // The tint colours multiply the background colour that UpdateToggleVisual sets, so
            // white leaves the mode colour as it is and pressed darkens it to 85%. Navigation is
            // off so keyboard or gamepad focus never moves onto the button.
            button.transition = Selectable.Transition.ColorTint;
            button.targetGraphic = background;
            button.navigation = new Navigation
            {
                mode = Navigation.Mode.None
            };
            button.colors = new ColorBlock
            {
                normalColor = Color.white,
                highlightedColor = new Color(1f, 1f, 1f, 0.95f),
                pressedColor = new Color(0.85f, 0.85f, 0.85f, 1f),
                selectedColor = Color.white,
                disabledColor = new Color(0.7f, 0.7f, 0.7f, 0.8f),
                colorMultiplier = 1f,
                fadeDuration = 0.1f
            };
        }

        private static void ToggleSortMode(InventoryGui inventoryGui)
        {
            if (!FenvoBexPlugin.IsFeatureEnabled(FenvoBexPlugin.EnableCraftingSortToggle))
            {
                return;
            }

            Player player = Player.m_localPlayer;
            if (player == null)
            {
                return;
            }

            // The current mode is read before anything is rewritten: classic or no value becomes
            // Name, and Name becomes Original. The key is removed before it is added again with
            // the new value.
            bool useAlphabetical = !IsAlphabeticalSortEnabled(player);
            player.RemoveUniqueKeyValue(CraftSortKey);
            player.AddUniqueKeyValue(CraftSortKey, useAlphabetical ? AlphabeticalSortValue : ClassicSortValue);
            UpdateToggleVisual(inventoryGui);

            // Invoked with a single true argument after the key is rewritten, so the panel is
            // redrawn against the new mode; skipped if the method was not found.
            UpdateCraftingPanelMethod?.Invoke(inventoryGui, new object[] { true });
        }

        private static void UpdateToggleVisual(InventoryGui inventoryGui)
        {
            RectTransform craftingRoot = CraftingRootField?.GetValue(inventoryGui) as RectTransform;
            if (craftingRoot == null)
            {
                return;
            }

            Transform toggle = craftingRoot.Find(ToggleObjectName);
            if (toggle == null)
            {
                return;
            }

            // A null local player counts as classic, so the button still shows a label before a
            // player exists.
            bool alphabeticalEnabled = IsAlphabeticalSortEnabled(Player.m_localPlayer);
            string labelText = alphabeticalEnabled ? "Sort: A-Z" : "Sort: Classic";

            TMP_Text label = toggle.Find(ToggleLabelObjectName)?.GetComponent<TMP_Text>();
            if (label != null)
            {
                label.text = labelText;
            }

            Image background = toggle.GetComponent<Image>();
            if (background != null)
            {
                // Brown-gold background for A-Z and grey for classic, each nearly opaque (alpha
                // 245 and 235 out of 255).
                background.color = alphabeticalEnabled
                    ? (Color)new Color32(88, 68, 34, 245)
                    : (Color)new Color32(58, 58, 58, 235);
            }
        }

        private static bool IsAlphabeticalSortEnabled(Player player)
        {
            // The comparison ignores case, so a stored "name" also counts as alphabetical; a null
            // player or a missing key gives false.
            return player != null
                && player.TryGetUniqueKeyValue(CraftSortKey, out string sortValue)
                && string.Equals(sortValue, AlphabeticalSortValue, System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
