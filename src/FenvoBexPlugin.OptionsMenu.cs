/*
 * Adds a mod options button to the main menu and to the in-game menu, and builds the overlay panel
 * that button opens; it also holds helpers that check a tracked scene instance against its network
 * object, and helpers that clamp the brightness setting. Each Ensure*OptionsButton call picks a
 * template button (one whose label mentions settings, else any child button), then reuses, clones
 * or builds the options button and points its click at OpenModOptionsPanel. Opening is a toggle: a
 * panel already found under the same canvas is closed instead. The panel is an overlay holding a
 * window with a header, a scroll list of sections from BuildModMenuSections, and a footer.
 * s_activeModOptionsPanel tracks the open panel, and s_collapsedModOptionSections remembers
 * collapsed sections by header text across rebuilds.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace FenvoBex
{
    public partial class FenvoBexPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Returns true and a reason when the tracked pair cannot be used: the ZDO is null, the
        /// view is missing, GetZDO throws, the view has no ZDO, or the view holds a different ZDO.
        /// It returns false with a null reason only when the view's ZDO equals the tracked one.
        /// Every reason after the null case starts with DescribeTrackedZdo text, so a log line
        /// names the object.
        /// </summary>
        private static bool TryGetInvalidTrackedSceneInstanceReason(ZDO trackedZdo, ZNetView trackedView, out string reason)
        {
            if (trackedZdo == null)
            {
                reason = "null tracked ZDO key";
                return true;
            }

            // The implicit bool test on a Unity object treats a destroyed view the same as a null
            // one.
            if (!trackedView)
            {
                reason = DescribeTrackedZdo(trackedZdo) + " missing tracked view";
                return true;
            }

            ZDO viewZdo;
            // GetZDO is wrapped so that a failing view gives a reason, not an exception, to the
            // caller.
            try
            {
                viewZdo = trackedView.GetZDO();
            }
            catch (Exception exception)
            {
                reason = DescribeTrackedZdo(trackedZdo) + " GetZDO threw " + exception.GetType().Name;
                return true;
            }

            if (viewZdo == null)
            {
                reason = DescribeTrackedZdo(trackedZdo) + " missing view ZDO";
                return true;
            }

            if (viewZdo != trackedZdo)
            {
                // Both ZDOs are described, so the log shows which object the view now holds.
                reason = DescribeTrackedZdo(trackedZdo) + " mismatched view ZDO " + DescribeTrackedZdo(viewZdo);
                return true;
            }

            reason = null;
            return false;
        }

        /// <summary>
        /// Every condition must hold: a non-null, valid, non-persistent ZDO for which IsOwner() is
        /// true, with a ZDOMan instance present. Because &amp;&amp; short-circuits, a null ZDO
        /// stops at the first test and its members are never called.
        /// </summary>
        private static bool ShouldDestroySanitizedTrackedZdo(ZDO trackedZdo)
        {
            return trackedZdo != null
                   && trackedZdo.IsValid()
                   && !trackedZdo.Persistent
                   && trackedZdo.IsOwner()
                   && ZDOMan.instance != null;
        }

        /// <summary>
        /// Formats the ZDO's own string plus its prefab hash, for use in the reason texts above.
        /// </summary>
        private static string DescribeTrackedZdo(ZDO trackedZdo)
        {
            if (trackedZdo == null)
            {
                return "zdo:null";
            }

            int prefabHash;
            try
            {
                prefabHash = trackedZdo.GetPrefab();
            }
            catch
            {
                // A failing GetPrefab is reported as 0, so describing a broken ZDO never throws.
                prefabHash = 0;
            }

            return trackedZdo + " prefabHash=" + prefabHash;
        }

        /// <summary>
        /// A missing config entry counts as 100; any stored value is clamped to 50..200, so 250
        /// reads as 200 and 30 reads as 50.
        /// </summary>
        private static int GetBrightnessPercent()
        {
            return Mathf.Clamp(BrightnessPercent == null ? 100 : BrightnessPercent.Value, 50, 200);
        }

        private static string GetBrightnessText()
        {
            return GetBrightnessPercent() + "%";
        }

        /// <summary>
        /// The slider works in percent units, so its value is the same clamped percent as a float.
        /// </summary>
        private static float GetBrightnessSliderValue()
        {
            return GetBrightnessPercent();
        }

        private static void SetBrightnessFromSlider(float value)
        {
            // Example: a slider value of 149.6 rounds to 150; 300 clamps to 200.
            int percent = Mathf.Clamp(Mathf.RoundToInt(value), 50, 200);
            // Returns early when there is no config entry or the value would not change, so no
            // config write is queued.
            if (BrightnessPercent == null || BrightnessPercent.Value == percent)
            {
                return;
            }

            // A drag sends many values, so the write is deferred until the slider rests.
            ChangePluginConfig(() => BrightnessPercent.Value = percent, deferSave: true);
        }

        /// <summary>
        /// Adds MainMenuVersionText to the game's version label at most once. The Contains check
        /// makes repeat calls do nothing.
        /// </summary>
        private static void AppendMainMenuVersion(FejdStartup fejdStartup)
        {
            if (fejdStartup?.m_versionLabel == null)
            {
                return;
            }

            string current = fejdStartup.m_versionLabel.text ?? string.Empty;
            if (current.Contains(MainMenuVersionText))
            {
                return;
            }

            // An empty or whitespace label is replaced outright, so it never starts with a blank
            // line.
            fejdStartup.m_versionLabel.text = string.IsNullOrWhiteSpace(current)
                ? MainMenuVersionText
                : current + "\n" + MainMenuVersionText;
        }

        /// <summary>
        /// In the main menu the buttons live under m_menuList; the settings-like button is
        /// preferred as template, and any button, inactive ones included, is the fallback.
        /// </summary>
        private static void EnsureMainMenuOptionsButton(FejdStartup fejdStartup)
        {
            Transform parent = fejdStartup?.m_menuList != null ? fejdStartup.m_menuList.transform : null;
            if (parent == null)
            {
                return;
            }

            Button templateButton = FindSettingsLikeButton(parent) ?? parent.GetComponentInChildren<Button>(true);
            // false marks the main menu, where options that need a reload stay editable.
            EnsureOptionsButton(parent, templateButton, false);
        }

        private static void EnsureInGameOptionsButton(Menu menu)
        {
            // In game the buttons live under menuEntriesParent; the template choice is the same as
            // in the main menu.
            RectTransform parent = menu?.menuEntriesParent;
            if (parent == null)
            {
                return;
            }

            Button templateButton = FindSettingsLikeButton(parent) ?? parent.GetComponentInChildren<Button>(true);
            // true marks the in-game menu, where options that need a reload are locked.
            EnsureOptionsButton(parent, templateButton, true);
        }

        /// <summary>
        /// Returns the first button, in hierarchy order and inactive ones included, whose first
        /// label contains "settings" or "$menu_settings", ignoring case. The second test matches a
        /// label that still shows the raw localization key.
        /// </summary>
        private static Button FindSettingsLikeButton(Transform parent)
        {
            if (parent == null)
            {
                return null;
            }

            Button[] buttons = parent.GetComponentsInChildren<Button>(true);
            foreach (Button button in buttons)
            {
                string text = GetButtonText(button);
                if (text.IndexOf("settings", StringComparison.OrdinalIgnoreCase) >= 0
                    || text.IndexOf("$menu_settings", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return button;
                }
            }

            return null;
        }

        /// <summary>
        /// Reuses a button already named ModOptionsButtonName, so repeat calls never add a second
        /// one. Otherwise it clones the template next to it, or builds a plain 260x42 button when
        /// there is no template.
        /// </summary>
        private static void EnsureOptionsButton(Transform parent, Button template, bool inGame)
        {
            if (parent == null)
            {
                return;
            }

            Button existing = FindExistingOptionsButton(parent);
            if (existing != null)
            {
                ConfigureOptionsButton(existing, parent, template, inGame);
                return;
            }

            GameObject source;
            if (template != null)
            {
                // The clone goes under the template's own parent, which may sit below the parent
                // passed in. The sibling index after the template's puts it right after: a
                // template at index 3 gives a clone at 4.
                source = UnityEngine.Object.Instantiate(template.gameObject, template.transform.parent, false);
                source.transform.SetSiblingIndex(template.transform.GetSiblingIndex() + 1);
            }
            else
            {
                source = CreateBasicButtonObject(parent, ModOptionsButtonName, GetTemplateText(parent), new Vector2(260f, 42f));
            }

            source.name = ModOptionsButtonName;
            source.SetActive(true);
            // A clone keeps the template's Button; the plain object gets one added if it lacks
            // one.
            Button button = source.GetComponent<Button>() ?? source.AddComponent<Button>();
            ConfigureOptionsButton(button, parent, template, inGame);
        }

        /// <summary>
        /// Also runs for an existing button, so its click always uses the latest parent, template
        /// and inGame values.
        /// </summary>
        private static void ConfigureOptionsButton(Button button, Transform parent, Button template, bool inGame)
        {
            if (button == null)
            {
                return;
            }

            SetButtonText(button.gameObject, ModOptionsTitle);
            // A new event drops any listeners copied from the cloned template, so clicking does
            // not also run the template's own action.
            button.onClick = new Button.ButtonClickedEvent();
            button.onClick.AddListener(() => OpenModOptionsPanel(parent, template, inGame));
            button.interactable = true;
            button.gameObject.SetActive(true);
        }

        /// <summary>
        /// Matches on the GameObject name over the whole subtree, inactive buttons included.
        /// </summary>
        private static Button FindExistingOptionsButton(Transform parent)
        {
            if (parent == null)
            {
                return null;
            }

            Button[] buttons = parent.GetComponentsInChildren<Button>(true);
            foreach (Button button in buttons)
            {
                if (button != null && button.gameObject.name == ModOptionsButtonName)
                {
                    return button;
                }
            }

            return null;
        }

        /// <summary>
        /// Reads only the first TMP_Text under the button; a missing label or null text gives an
        /// empty string.
        /// </summary>
        private static string GetButtonText(Button button)
        {
            TMP_Text text = button != null ? button.GetComponentInChildren<TMP_Text>(true) : null;
            return text == null ? string.Empty : text.text ?? string.Empty;
        }

        /// <summary>
        /// Sets every TMP_Text under the object, so a template with several labels shows the title
        /// in all of them.
        /// </summary>
        private static void SetButtonText(GameObject buttonObject, string text)
        {
            if (buttonObject == null)
            {
                return;
            }

            TMP_Text[] texts = buttonObject.GetComponentsInChildren<TMP_Text>(true);
            foreach (TMP_Text label in texts)
            {
                label.text = text;
            }
        }

        /// <summary>
        /// Clicking while a panel is open closes it instead of building a second one.
        /// </summary>
        private static void OpenModOptionsPanel(Transform owner, Button templateButton, bool inGame)
        {
            if (owner == null)
            {
                return;
            }

            GameObject existing = FindExistingOptionsPanel(owner);
            if (existing != null)
            {
                CloseModOptionsPanel(existing);
                return;
            }

            Canvas canvas = owner.GetComponentInParent<Canvas>();
            // The overlay goes under the owner's Canvas, or the root when there is none.
            // FindExistingOptionsPanel uses the same rule, so the toggle finds the panel it built.
            Transform overlayParent = canvas != null ? canvas.transform : owner.root;
            TMP_Text templateText = templateButton != null ? templateButton.GetComponentInChildren<TMP_Text>(true) : GetTemplateText(owner);
            s_activeModOptionsPanel = CreateOptionsPanel(overlayParent, templateText, inGame);
            // The new objects take the menu's layer, so the panel sits on the same layer as the
            // menu that opened it.
            SetLayerRecursive(s_activeModOptionsPanel, owner.gameObject.layer);
        }

        private static GameObject FindExistingOptionsPanel(Transform owner)
        {
            Canvas canvas = owner != null ? owner.GetComponentInParent<Canvas>() : null;
            Transform parent = canvas != null ? canvas.transform : (owner != null ? owner.root : null);
            // Transform.Find looks only at direct children by name, which matches how the overlay
            // is parented.
            return parent == null ? null : parent.Find(ModOptionsPanelName)?.gameObject;
        }

        /// <summary>
        /// Builds a full-screen overlay with a 55% black Image, drawn as the last sibling so it
        /// sits above earlier siblings. A centered, fixed-size window holds the header, scroll list
        /// and footer, stacked in creation order.
        /// </summary>
        private static GameObject CreateOptionsPanel(Transform parent, TMP_Text templateText, bool inGame)
        {
            GameObject overlay = new GameObject(ModOptionsPanelName, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            overlay.transform.SetParent(parent, false);
            overlay.transform.SetAsLastSibling();

            RectTransform overlayRect = overlay.GetComponent<RectTransform>();
            overlayRect.anchorMin = Vector2.zero;
            overlayRect.anchorMax = Vector2.one;
            overlayRect.offsetMin = Vector2.zero;
            overlayRect.offsetMax = Vector2.zero;
            overlay.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.55f);

            GameObject window = new GameObject("Window", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(VerticalLayoutGroup));
            window.transform.SetParent(overlay.transform, false);
            RectTransform windowRect = window.GetComponent<RectTransform>();
            windowRect.anchorMin = new Vector2(0.5f, 0.5f);
            windowRect.anchorMax = new Vector2(0.5f, 0.5f);
            windowRect.pivot = new Vector2(0.5f, 0.5f);
            windowRect.sizeDelta = new Vector2(ModOptionsPanelWidth, ModOptionsPanelHeight);
            windowRect.anchoredPosition = Vector2.zero;
            window.GetComponent<Image>().color = new Color(0.08f, 0.075f, 0.065f, 1f);

            VerticalLayoutGroup layout = window.GetComponent<VerticalLayoutGroup>();
            layout.padding = new RectOffset(22, 22, 18, 18);
            layout.spacing = 12f;
            layout.childControlWidth = true;
            layout.childControlHeight = true;
            layout.childForceExpandWidth = true;
            // With forced height expansion off, only the scroll area, which has flexibleHeight 1,
            // grows to fill the window; the header and footer keep their row heights.
            layout.childForceExpandHeight = false;

            CreateHeader(window.transform, templateText, overlay);
            CreateOptionsScroll(window.transform, templateText, inGame);
            CreateFooter(window.transform, templateText, overlay);

            return overlay;
        }

        /// <summary>
        /// A 46-unit row: the title takes all free width and a 46x38 "X" button closes this
        /// overlay.
        /// </summary>
        private static void CreateHeader(Transform parent, TMP_Text templateText, GameObject overlay)
        {
            GameObject header = CreateLayoutRow(parent, "Header", 46f);
            Transform headerParent = header.transform;
            header.GetComponent<HorizontalLayoutGroup>().childAlignment = TextAnchor.MiddleCenter;

            TextMeshProUGUI title = CreateText(headerParent, "Title", ModOptionsTitle, templateText, 30f, TextAlignmentOptions.MidlineLeft);
            AddLayout(title.gameObject, flexibleWidth: 1f, preferredHeight: 42f);

            Button close = CreateTextButton(headerParent, "Close", "X", templateText, new Vector2(46f, 38f));
            close.onClick.AddListener(() => CloseModOptionsPanel(overlay));
        }

        /// <summary>
        /// The flexible-width spacer pushes the Done button to the right edge; Done closes the
        /// overlay like X.
        /// </summary>
        private static void CreateFooter(Transform parent, TMP_Text templateText, GameObject overlay)
        {
            GameObject footer = CreateLayoutRow(parent, "Footer", 42f);
            Transform footerParent = footer.transform;
            footer.GetComponent<HorizontalLayoutGroup>().childAlignment = TextAnchor.MiddleRight;

            GameObject spacer = new GameObject("Spacer", typeof(RectTransform), typeof(LayoutElement));
            spacer.transform.SetParent(footerParent, false);
            AddLayout(spacer, flexibleWidth: 1f);

            Button done = CreateTextButton(footerParent, "Done", "Done", templateText, new Vector2(130f, 38f));
            done.onClick.AddListener(() => CloseModOptionsPanel(overlay));
        }

        /// <summary>
        /// Returns whether a panel was open, so a caller can tell if anything was closed.
        /// </summary>
        private static bool CloseActiveModOptionsPanel()
        {
            if (s_activeModOptionsPanel == null)
            {
                return false;
            }

            CloseModOptionsPanel(s_activeModOptionsPanel);
            return true;
        }

        private static bool HasActiveModOptionsPanel()
        {
            return s_activeModOptionsPanel != null;
        }

        /// <summary>
        /// Clears the static reference only when it points at this panel, so closing an older panel
        /// does not forget a different active one.
        /// </summary>
        private static void CloseModOptionsPanel(GameObject panel)
        {
            if (panel == null)
            {
                return;
            }

            if (s_activeModOptionsPanel == panel)
            {
                s_activeModOptionsPanel = null;
            }

            // Unity's Object.Destroy takes effect at the end of the frame, not at once.
            UnityEngine.Object.Destroy(panel);
        }

        /// <summary>
        /// Builds a vertical, clamped scroll list. The viewport Mask hides rows that overflow it,
        /// and showMaskGraphic false keeps the mask working while hiding its image.
        /// </summary>
        private static void CreateOptionsScroll(Transform parent, TMP_Text templateText, bool inGame)
        {
            GameObject scrollObject = new GameObject("Scroll", typeof(RectTransform), typeof(ScrollRect), typeof(LayoutElement));
            scrollObject.transform.SetParent(parent, false);
            AddLayout(scrollObject, flexibleHeight: 1f);

            GameObject viewport = new GameObject("Viewport", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(Mask));
            viewport.transform.SetParent(scrollObject.transform, false);
            RectTransform viewportRect = viewport.GetComponent<RectTransform>();
            viewportRect.anchorMin = Vector2.zero;
            viewportRect.anchorMax = Vector2.one;
            viewportRect.offsetMin = Vector2.zero;
            // The -24 right offset leaves room for the 16-unit scrollbar anchored to the right
            // edge of the scroll object.
            viewportRect.offsetMax = new Vector2(-24f, 0f);
            viewport.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.12f);
            viewport.GetComponent<Mask>().showMaskGraphic = false;

            GameObject content = new GameObject("Content", typeof(RectTransform), typeof(VerticalLayoutGroup), typeof(ContentSizeFitter));
            content.transform.SetParent(viewport.transform, false);
            RectTransform contentRect = content.GetComponent<RectTransform>();
            // Content is anchored and pivoted at the top, so it grows downward. The
            // ContentSizeFitter sets its height to its preferred size, which gives ScrollRect its
            // scroll range.
            contentRect.anchorMin = new Vector2(0f, 1f);
            contentRect.anchorMax = new Vector2(1f, 1f);
            contentRect.pivot = new Vector2(0.5f, 1f);
            contentRect.offsetMin = new Vector2(8f, 0f);
            contentRect.offsetMax = new Vector2(-8f, 0f);

            VerticalLayoutGroup layout = content.GetComponent<VerticalLayoutGroup>();
            layout.spacing = 8f;
            layout.padding = new RectOffset(4, 10, 4, 4);
            layout.childControlWidth = true;
            layout.childControlHeight = true;
            layout.childForceExpandWidth = true;
            layout.childForceExpandHeight = false;
            content.GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            ScrollRect scrollRect = scrollObject.GetComponent<ScrollRect>();
            scrollRect.viewport = viewportRect;
            scrollRect.content = contentRect;
            scrollRect.horizontal = false;
            scrollRect.vertical = true;
            scrollRect.movementType = ScrollRect.MovementType.Clamped;
            scrollRect.scrollSensitivity = ModOptionsScrollSensitivity;
            scrollRect.verticalScrollbar = CreateScrollbar(scrollObject.transform);
            scrollRect.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.Permanent;

            // Sections are rebuilt on each open, so rows show the config as it is when the panel
            // opens.
            IEnumerable<ModMenuSection> sections = BuildModMenuSections();
            foreach (ModMenuSection section in sections)
            {
                CreateOptionSection(content.transform, templateText, section, inGame);
            }
        }

        /// <summary>
        /// A 16-unit bar spans the right edge. The sliding area is inset 2 units and the handle
        /// fills it until the Scrollbar resizes the handle by its size.
        /// </summary>
        private static Scrollbar CreateScrollbar(Transform parent)
        {
            GameObject scrollbarObject = new GameObject("Scrollbar", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(Scrollbar));
            scrollbarObject.transform.SetParent(parent, false);

            RectTransform scrollbarRect = scrollbarObject.GetComponent<RectTransform>();
            scrollbarRect.anchorMin = new Vector2(1f, 0f);
            scrollbarRect.anchorMax = new Vector2(1f, 1f);
            scrollbarRect.pivot = new Vector2(1f, 0.5f);
            scrollbarRect.sizeDelta = new Vector2(16f, 0f);
            scrollbarRect.anchoredPosition = Vector2.zero;

            Image background = scrollbarObject.GetComponent<Image>();
            background.color = new Color(0f, 0f, 0f, 0.32f);

            GameObject slidingArea = new GameObject("Sliding Area", typeof(RectTransform));
            slidingArea.transform.SetParent(scrollbarObject.transform, false);
            RectTransform slidingRect = slidingArea.GetComponent<RectTransform>();
            slidingRect.anchorMin = Vector2.zero;
            slidingRect.anchorMax = Vector2.one;
            slidingRect.offsetMin = new Vector2(2f, 2f);
            slidingRect.offsetMax = new Vector2(-2f, -2f);

            GameObject handle = new GameObject("Handle", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            handle.transform.SetParent(slidingArea.transform, false);
            RectTransform handleRect = handle.GetComponent<RectTransform>();
            handleRect.anchorMin = Vector2.zero;
            handleRect.anchorMax = Vector2.one;
            handleRect.offsetMin = Vector2.zero;
            handleRect.offsetMax = Vector2.zero;
            Image handleImage = handle.GetComponent<Image>();
            handleImage.color = new Color(0.68f, 0.56f, 0.34f, 0.95f);

            Scrollbar scrollbar = scrollbarObject.GetComponent<Scrollbar>();
            // BottomToTop matches ScrollRect's vertical position, where 1 is the top.
            scrollbar.direction = Scrollbar.Direction.BottomToTop;
            scrollbar.targetGraphic = handleImage;
            scrollbar.handleRect = handleRect;
            scrollbar.size = 0.22f;
            ColorBlock colors = scrollbar.colors;
            colors.normalColor = handleImage.color;
            colors.highlightedColor = new Color(0.82f, 0.68f, 0.42f, 1f);
            colors.pressedColor = new Color(0.48f, 0.38f, 0.22f, 1f);
            scrollbar.colors = colors;

            return scrollbar;
        }

        /// <summary>
        /// A null section or one with a blank header is skipped, options and all. Its header text
        /// is the key for collapsed state, so sections with the same header share it.
        /// </summary>
        private static void CreateOptionSection(Transform parent, TMP_Text templateText, ModMenuSection section, bool inGame)
        {
            if (section == null || string.IsNullOrWhiteSpace(section.Header))
            {
                return;
            }

            bool collapsed = s_collapsedModOptionSections.Contains(section.Header);
            SectionHeaderControls header = CreateSectionHeader(parent, templateText, section.Header, collapsed);

            GameObject content = new GameObject(section.Header + " Content", typeof(RectTransform), typeof(VerticalLayoutGroup), typeof(ContentSizeFitter));
            content.transform.SetParent(parent, false);
            VerticalLayoutGroup layout = content.GetComponent<VerticalLayoutGroup>();
            layout.spacing = 7f;
            layout.padding = new RectOffset(0, 0, 0, 2);
            layout.childControlWidth = true;
            layout.childControlHeight = true;
            layout.childForceExpandWidth = true;
            layout.childForceExpandHeight = false;
            content.GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            IEnumerable<ModMenuOption> options = section.Options;
            // Rows are built even for a collapsed section and hidden afterwards, so expanding it
            // needs no rebuild of rows.
            foreach (ModMenuOption option in options)
            {
                CreateOptionRow(content.transform, templateText, option, inGame);
            }

            content.SetActive(!collapsed);

            // Flips the section's entry in the shared set, shows or hides its content, and changes
            // the prefix: expanded "Visuals" becomes "+ Visuals" and is added to the set. The
            // forced rebuild moves the sections below at once rather than on a later layout pass.
            header.Button.onClick.AddListener(() =>
            {
                bool nextCollapsed = !s_collapsedModOptionSections.Contains(section.Header);
                if (nextCollapsed)
                {
                    s_collapsedModOptionSections.Add(section.Header);
                }
                else
                {
                    s_collapsedModOptionSections.Remove(section.Header);
                }

                content.SetActive(!nextCollapsed);
                header.Label.text = GetSectionHeaderText(section.Header, nextCollapsed);
                RebuildParentLayout(parent);
            });
        }

        /// <summary>
        /// A tinted row made clickable; the button's colors are mostly transparent tints: alpha 0
        /// when idle, a faint light on hover, a faint dark when pressed.
        /// </summary>
        private static SectionHeaderControls CreateSectionHeader(Transform parent, TMP_Text templateText, string headerText, bool collapsed)
        {
            GameObject headerObject = CreateLayoutRow(parent, "SectionHeader", 40f);
            headerObject.GetComponent<Image>().color = new Color(0.62f, 0.49f, 0.25f, 0.34f);

            Button headerButton = headerObject.AddComponent<Button>();
            ColorBlock headerColors = headerButton.colors;
            headerColors.normalColor = new Color(1f, 1f, 1f, 0f);
            headerColors.highlightedColor = new Color(1f, 1f, 1f, 0.08f);
            headerColors.pressedColor = new Color(0f, 0f, 0f, 0.16f);
            headerButton.colors = headerColors;

            TextMeshProUGUI header = CreateText(headerObject.transform, "Label", GetSectionHeaderText(headerText, collapsed), templateText, 21f, TextAlignmentOptions.MidlineLeft);
            AddLayout(header.gameObject, flexibleWidth: 1f, preferredHeight: 34f);

            return new SectionHeaderControls
            {
                Button = headerButton,
                Label = header
            };
        }

        private static string GetSectionHeaderText(string headerText, bool collapsed)
        {
            // "+ " marks a collapsed section and "- " an expanded one.
            return (collapsed ? "+ " : "- ") + headerText;
        }

        /// <summary>
        /// Only a RectTransform can be rebuilt; a plain Transform parent is ignored.
        /// </summary>
        private static void RebuildParentLayout(Transform parent)
        {
            if (parent is RectTransform rectTransform)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
            }
        }

        private static void CreateOptionRow(Transform parent, TMP_Text templateText, ModMenuOption option, bool inGame)
        {
            // In the main menu every option is editable; in game, options with RequiresReload are
            // locked.
            bool editable = !inGame || !option.RequiresReload;
            GameObject row = CreateLayoutRow(parent, "OptionRow", 44f);
            row.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.055f);
            Transform rowParent = row.transform;

            TextMeshProUGUI label = CreateText(rowParent, "Label", option.Label, templateText, 20f, TextAlignmentOptions.MidlineLeft);
            AddLayout(label.gameObject, flexibleWidth: 1f, preferredHeight: 38f);

            // An option with GetSliderValue gets a slider instead of a cycle button.
            if (option.GetSliderValue != null)
            {
                CreateOptionSlider(rowParent, templateText, option, editable);
                return;
            }

            // Locked buttons are 270 wide instead of 190, which gives the extra suffix text room.
            Button valueButton = CreateTextButton(rowParent, "Value", GetOptionValueButtonText(option, editable), templateText, new Vector2(editable ? 190f : 270f, 36f));
            // A non-interactable button never fires its click, so a locked option cannot be
            // cycled.
            valueButton.interactable = editable;
            // After CycleValue the label is read back from the option, so it shows the value the
            // option now reports.
            valueButton.onClick.AddListener(() =>
            {
                option.CycleValue();
                TMP_Text text = valueButton.GetComponentInChildren<TMP_Text>(true);
                if (text != null)
                {
                    text.text = GetOptionValueButtonText(option, editable);
                }
            });

            // Locked buttons get a grey disabled tint and grey text on top of being
            // non-interactable.
            if (!editable)
            {
                ColorBlock colors = valueButton.colors;
                colors.disabledColor = new Color(0.45f, 0.45f, 0.45f, 0.65f);
                valueButton.colors = colors;
                TMP_Text text = valueButton.GetComponentInChildren<TMP_Text>(true);
                if (text != null)
                {
                    text.color = new Color(0.74f, 0.74f, 0.74f, 1f);
                }
            }
        }

        /// <summary>
        /// Example: a locked option whose value text is "On" shows "On (Change in Main Menu)".
        /// </summary>
        private static string GetOptionValueButtonText(ModMenuOption option, bool editable)
        {
            string valueText = option.GetValueText();
            return editable ? valueText : valueText + " (Change in Main Menu)";
        }
    }
}
