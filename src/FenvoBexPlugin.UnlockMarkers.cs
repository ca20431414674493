/*
 * Adds several gameplay and UI features to the plugin. It shows a "!" marker on craft recipes
 * until the player hovers or clicks them, recording each as a key in the player's m_customData,
 * and it shows a biome name label while the map is disabled. It also tracks bedrock placement
 * effects on a stack, overrides pickaxe stamina costs, refunds stamina for swings that hit only
 * dirt, ends potion animations early and overrides Pulled Bear food health. Resource tracker
 * events are broadcast over a routed RPC and applied only on the matching local player. Static
 * fields hold state between calls: a swing opened with BeginLocalPickaxeSwing collects hit flags
 * until FinishLocalPickaxeSwing pays any refund and resets it.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;

namespace FenvoBex
{
    public partial class FenvoBexPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Reads the gui's available-recipe list through a reflected field and prepares every row
        /// that has both a recipe and an element. Components are reused when already present, so
        /// calling this again after the list is rebuilt does not stack handlers on the same row.
        /// </summary>
        private static void WireCraftRecipeHoverHandlers(InventoryGui inventoryGui)
        {
            // A missing reflected field gives null, and a value that is not an IList also ends
            // here, so the method quietly does nothing.
            if (inventoryGui == null || !(s_inventoryAvailableRecipesField?.GetValue(inventoryGui) is System.Collections.IList recipes))
            {
                return;
            }

            for (int i = 0; i < recipes.Count; i++)
            {
                if (!TryGetCraftRecipeData(recipes[i], out Recipe recipe, out ItemDrop.ItemData _, out GameObject element) || element == null)
                {
                    continue;
                }

                UIInputHandler inputHandler = element.GetComponent<UIInputHandler>();
                if (inputHandler == null)
                {
                    inputHandler = element.AddComponent<UIInputHandler>();
                }

                // Plain assignment rather than += replaces any earlier callback, so repeated
                // wiring leaves one hover callback per row.
                inputHandler.m_onPointerEnter = OnCraftRecipePointerEnter;

                FenvoBexPlugin.CraftRecipeSeenClickHandler clickHandler = element.GetComponent<FenvoBexPlugin.CraftRecipeSeenClickHandler>();
                if (clickHandler == null)
                {
                    clickHandler = element.AddComponent<FenvoBexPlugin.CraftRecipeSeenClickHandler>();
                }

                // The click handler is given the gui and the row element on every pass, so a
                // reused handler always points at the current gui instance.
                clickHandler.InventoryGui = inventoryGui;
                clickHandler.Element = element;

                UnityEngine.UI.Button button = element.GetComponent<UnityEngine.UI.Button>();
                if (button != null)
                {
                    // Removing before adding keeps exactly one listener for this handler on the
                    // button. UnityEvent matches listeners by target and method, so the fresh
                    // delegate here still finds the earlier one.
                    button.onClick.RemoveListener(clickHandler.HandleClick);
                    button.onClick.AddListener(clickHandler.HandleClick);
                }
            }
        }

        /// <summary>
        /// The hover callback only receives the input handler, so the gui comes from
        /// InventoryGui.instance. A null handler yields a null element, which the callee rejects.
        /// </summary>
        private static void OnCraftRecipePointerEnter(UIInputHandler inputHandler)
        {
            if (!IsFeatureEnabled(EnableBuildAndRecipeUnlockMarkers, true))
            {
                return;
            }

            MarkCraftRecipeSeenByElement(InventoryGui.instance, inputHandler?.gameObject);
        }

        /// <summary>
        /// Finds the recipe row whose element is this exact GameObject and marks it seen. The
        /// feature check is repeated here because this method has more than one entry point.
        /// </summary>
        private static void MarkCraftRecipeSeenByElement(InventoryGui inventoryGui, GameObject element)
        {
            if (!IsFeatureEnabled(EnableBuildAndRecipeUnlockMarkers, true))
            {
                return;
            }

            Player player = Player.m_localPlayer;
            if (player == null || inventoryGui == null || element == null || !(s_inventoryAvailableRecipesField?.GetValue(inventoryGui) is System.Collections.IList recipes))
            {
                return;
            }

            for (int i = 0; i < recipes.Count; i++)
            {
                // ReferenceEquals compares object identity, so only the row that owns the hovered
                // or clicked element matches.
                if (!TryGetCraftRecipeData(recipes[i], out Recipe recipe, out ItemDrop.ItemData itemData, out GameObject recipeElement) || !ReferenceEquals(recipeElement, element))
                {
                    continue;
                }

                // Markers are rebuilt only when a new key was written. Hovering an already-seen
                // recipe therefore changes nothing.
                if (MarkCraftRecipeSeen(player, recipe, itemData))
                {
                    RefreshCraftRecipeMarkers(inventoryGui, player);
                }

                // Stops at the first matching row even when nothing new was marked.
                return;
            }
        }

        /// <summary>
        /// Recomputes the marker for every recipe row. A marker is shown while the feature is
        /// enabled and the player has no seen-key for that recipe, and hidden otherwise.
        /// </summary>
        private static void RefreshCraftRecipeMarkers(InventoryGui inventoryGui, Player player)
        {
            if (inventoryGui == null || player == null || !(s_inventoryAvailableRecipesField?.GetValue(inventoryGui) is System.Collections.IList recipes))
            {
                return;
            }

            for (int i = 0; i < recipes.Count; i++)
            {
                if (!TryGetCraftRecipeData(recipes[i], out Recipe recipe, out ItemDrop.ItemData itemData, out GameObject element) || element == null)
                {
                    continue;
                }

                // The row's "name" text supplies the marker's font. If that child is missing, the
                // label stays null and the marker keeps the default TMP font.
                TMP_Text labelTemplate = element.transform.Find("name")?.GetComponent<TMP_Text>();
                bool shouldShowMarker = IsFeatureEnabled(EnableBuildAndRecipeUnlockMarkers, true) && !HasSeenCraftRecipe(player, recipe, itemData);
                // With a top-right pivot, (-2, -2) places the 18x18 marker 2 units in from the
                // right and top edges of its anchor.
                SetNewUnlockMarkerVisible(GetMarkerAnchor(element), labelTemplate, shouldShowMarker, new Vector2(-2f, -2f), new Vector2(18f, 18f));
            }
        }

        /// <summary>
        /// Pulls recipe, item data and element from one entry of the reflected recipe list. If a
        /// reflected property is missing, its output stays null. Success requires only recipe and
        /// element; itemData may be null, and GetCraftRecipeSeenKey treats a null itemData as a
        /// fresh craft.
        /// </summary>
        private static bool TryGetCraftRecipeData(object recipeDataPair, out Recipe recipe, out ItemDrop.ItemData itemData, out GameObject element)
        {
            recipe = null;
            itemData = null;
            element = null;

            if (recipeDataPair == null)
            {
                return false;
            }

            recipe = s_inventoryRecipeProperty?.GetValue(recipeDataPair, null) as Recipe;
            itemData = s_inventoryRecipeItemDataProperty?.GetValue(recipeDataPair, null) as ItemDrop.ItemData;
            element = s_inventoryRecipeElementProperty?.GetValue(recipeDataPair, null) as GameObject;
            return recipe != null && element != null;
        }

        /// <summary>
        /// Returns the GameObject stored in the reflected field of a piece icon entry, or null when
        /// the entry or the field is missing.
        /// </summary>
        private static GameObject GetPieceIconObject(object pieceIconData)
        {
            if (pieceIconData == null)
            {
                return null;
            }

            return s_hudPieceIconGoField?.GetValue(pieceIconData) as GameObject;
        }

        /// <summary>
        /// Prefers a child named "icon" so the marker sits on the icon image, and falls back to the
        /// root when no such child exists.
        /// </summary>
        private static GameObject GetMarkerAnchor(GameObject rootObject)
        {
            if (rootObject == null)
            {
                return null;
            }

            Transform iconTransform = rootObject.transform.Find("icon");
            return iconTransform?.gameObject ?? rootObject;
        }

        /// <summary>
        /// Hiding never creates a marker; it only deactivates an existing one. Showing reuses the
        /// child named NewUnlockMarkerObjectName, or creates it on first use. The activeSelf checks
        /// skip redundant SetActive calls on every refresh.
        /// </summary>
        private static void SetNewUnlockMarkerVisible(GameObject anchorObject, TMP_Text templateLabel, bool visible, Vector2 anchoredPosition, Vector2 size)
        {
            if (anchorObject == null)
            {
                return;
            }

            Transform existingMarker = anchorObject.transform.Find(NewUnlockMarkerObjectName);
            if (!visible)
            {
                if (existingMarker != null && existingMarker.gameObject.activeSelf)
                {
                    existingMarker.gameObject.SetActive(false);
                }

                return;
            }

            GameObject markerObject = existingMarker != null
                ? existingMarker.gameObject
                : CreateNewUnlockMarker(anchorObject, templateLabel, anchoredPosition, size);

            if (!markerObject.activeSelf)
            {
                markerObject.SetActive(true);
            }

            Transform markerTransform = markerObject.transform;
            // uGUI draws later siblings on top, so the marker is moved last whenever other
            // children were added after it, keeping it above the icon.
            if (markerTransform.GetSiblingIndex() != anchorObject.transform.childCount - 1)
            {
                markerTransform.SetAsLastSibling();
            }
        }

        /// <summary>
        /// Anchors and pivot are all at (1, 1), so anchoredPosition is measured from the anchor's
        /// top-right corner to the marker's top-right corner.
        /// </summary>
        private static GameObject CreateNewUnlockMarker(GameObject anchorObject, TMP_Text templateLabel, Vector2 anchoredPosition, Vector2 size)
        {
            GameObject markerObject = new GameObject(NewUnlockMarkerObjectName, typeof(RectTransform));
            markerObject.layer = anchorObject.layer;
            RectTransform rectTransform = markerObject.GetComponent<RectTransform>();
            rectTransform.SetParent(anchorObject.transform, false);
            rectTransform.anchorMin = new Vector2(1f, 1f);
            rectTransform.anchorMax = new Vector2(1f, 1f);
            rectTransform.pivot = new Vector2(1f, 1f);
            rectTransform.anchoredPosition = anchoredPosition;
            rectTransform.sizeDelta = size;

            // The shadow is created first, so it is drawn beneath the label, offset by one unit
            // right and one down. Both labels show "!".
            CreateNewUnlockMarkerLabel(rectTransform, templateLabel, "Shadow", new Vector2(1f, -1f), new Color32(0, 0, 0, 220));
            CreateNewUnlockMarkerLabel(rectTransform, templateLabel, "Label", Vector2.zero, new Color32(255, 222, 96, 255));
            return markerObject;
        }

        /// <summary>
        /// Each label stretches across its parent through 0..1 anchors and zero offsets, and
        /// anchoredPosition then shifts the whole rectangle, for example by (1, -1) for the shadow.
        /// </summary>
        private static void CreateNewUnlockMarkerLabel(RectTransform parent, TMP_Text templateLabel, string objectName, Vector2 anchoredPosition, Color color)
        {
            GameObject labelObject = new GameObject(objectName, typeof(RectTransform));
            // The object stays inactive while the text component and its properties are set up,
            // and is activated only at the end.
            labelObject.SetActive(false);
            labelObject.AddComponent<TextMeshProUGUI>();
            labelObject.layer = parent.gameObject.layer;
            RectTransform labelRect = labelObject.GetComponent<RectTransform>();
            labelRect.SetParent(parent, false);
            labelRect.anchorMin = Vector2.zero;
            labelRect.anchorMax = Vector2.one;
            labelRect.offsetMin = Vector2.zero;
            labelRect.offsetMax = Vector2.zero;
            labelRect.anchoredPosition = anchoredPosition;

            TextMeshProUGUI label = labelObject.GetComponent<TextMeshProUGUI>();
            // Copying both font and shared material keeps the marker in the same typeface and
            // outline style as the row's name text.
            if (templateLabel != null)
            {
                label.font = templateLabel.font;
                label.fontSharedMaterial = templateLabel.fontSharedMaterial;
            }

            label.text = "!";
            label.fontStyle = FontStyles.Bold;
            label.fontSize = 22f;
            label.color = color;
            label.alignment = TextAlignmentOptions.Center;
            label.textWrappingMode = TextWrappingModes.NoWrap;
            label.overflowMode = TextOverflowModes.Overflow;
            // Disabling raycastTarget keeps UI raycasts from ever hitting the marker.
            label.raycastTarget = false;
            labelObject.SetActive(true);
        }

        /// <summary>
        /// A piece counts as seen when its key exists in m_customData; the stored value is not
        /// read. A null player or an unusable name gives false.
        /// </summary>
        private static bool HasSeenBuildPiece(Player player, Piece piece)
        {
            string key = GetBuildPieceSeenKey(piece);
            return player != null && !string.IsNullOrEmpty(key) && player.m_customData.ContainsKey(key);
        }

        /// <summary>
        /// Returns true only when the key is newly written. An already-present key, a null player
        /// or a blank name all return false and leave the counter alone.
        /// </summary>
        private static bool MarkBuildPieceSeen(Player player, Piece piece)
        {
            string key = GetBuildPieceSeenKey(piece);
            if (player == null || string.IsNullOrEmpty(key) || player.m_customData.ContainsKey(key))
            {
                return false;
            }

            player.m_customData[key] = "1";
            // The version counter moves once per newly seen piece, giving other code a cheap way
            // to detect that seen-state changed.
            s_buildPieceSeenVersion++;
            return true;
        }

        /// <summary>
        /// Builds the build-piece key from the cleaned prefab name, lowercased so names that differ
        /// only in case share one key. Returns null when no usable name remains.
        /// </summary>
        private static string GetBuildPieceSeenKey(Piece piece)
        {
            string prefabName = CleanPrefabName(piece?.gameObject?.name);
            if (string.IsNullOrWhiteSpace(prefabName))
            {
                return null;
            }

            return NewBuildPieceSeenKeyPrefix + prefabName.ToLowerInvariant();
        }

        private static bool HasSeenCraftRecipe(Player player, Recipe recipe, ItemDrop.ItemData itemData)
        {
            string key = GetCraftRecipeSeenKey(recipe, itemData);
            return player != null && !string.IsNullOrEmpty(key) && player.m_customData.ContainsKey(key);
        }

        /// <summary>
        /// Same write-once rule as for build pieces, but no version counter changes here;
        /// MarkCraftRecipeSeenByElement refreshes the markers itself.
        /// </summary>
        private static bool MarkCraftRecipeSeen(Player player, Recipe recipe, ItemDrop.ItemData itemData)
        {
            string key = GetCraftRecipeSeenKey(recipe, itemData);
            if (player == null || string.IsNullOrEmpty(key) || player.m_customData.ContainsKey(key))
            {
                return false;
            }

            player.m_customData[key] = "1";
            return true;
        }

        /// <summary>
        /// Keys include the recipe kind and target quality, so crafting an item and each upgrade
        /// level are tracked separately.
        /// </summary>
        private static string GetCraftRecipeSeenKey(Recipe recipe, ItemDrop.ItemData itemData)
        {
            string prefabName = CleanPrefabName(recipe != null ? recipe.m_item?.name : null);
            if (string.IsNullOrWhiteSpace(prefabName))
            {
                return null;
            }

            // With no item data, the quality is max(1, 0 + 1) = 1, giving a key ending in
            // "_craft_q1". An item at quality 2 gives max(1, 3) = 3, giving "_upgrade_q3".
            int targetQuality = Mathf.Max(1, (itemData?.m_quality ?? 0) + 1);
            string recipeKind = itemData == null ? "craft" : "upgrade";
            return string.Format("{0}{1}_{2}_q{3}", NewCraftRecipeSeenKeyPrefix, prefabName.ToLowerInvariant(), recipeKind, targetQuality);
        }

        /// <summary>
        /// Mirrors the text of the small biome label into the cloned label, then shows the clone
        /// only when ShouldShowNoMapBiomeLabel allows it and the name is not blank.
        /// </summary>
        private static void UpdateNoMapBiomeLabel(Minimap minimap)
        {
            if (minimap == null || minimap.m_biomeNameSmall == null)
            {
                return;
            }

            TMP_Text label = EnsureNoMapBiomeLabel(minimap);
            if (label == null)
            {
                return;
            }

            bool shouldShow = ShouldShowNoMapBiomeLabel(minimap);
            string biomeName = minimap.m_biomeNameSmall.text ?? string.Empty;
            // Text is assigned only when it differs, so TMP does not redo its layout on every
            // call.
            if (label.text != biomeName)
            {
                label.text = biomeName;
            }

            bool hasName = !string.IsNullOrWhiteSpace(biomeName);
            label.gameObject.SetActive(shouldShow && hasName);
        }

        /// <summary>
        /// Shows the label only while the feature is on, the game runs without a map, the local
        /// player is alive, and no menu, inventory, text input, console or open minimap covers the
        /// screen.
        /// </summary>
        private static bool ShouldShowNoMapBiomeLabel(Minimap minimap)
        {
            if (!IsFeatureEnabled(EnableNoMapBiomeLabel, true))
            {
                return false;
            }

            if (minimap == null || !Game.m_noMap)
            {
                return false;
            }

            if (Player.m_localPlayer == null || Player.m_localPlayer.IsDead())
            {
                return false;
            }

            if (Menu.IsActive() || InventoryGui.IsVisible() || TextInput.IsVisible() || Console.IsVisible())
            {
                return false;
            }

            if (Minimap.IsOpen())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Clones the small biome label under the minimap once and caches the copy in
        /// s_noMapBiomeLabel. Every later call returns that cached label.
        /// </summary>
        private static TMP_Text EnsureNoMapBiomeLabel(Minimap minimap)
        {
            if (s_noMapBiomeLabel != null)
            {
                return s_noMapBiomeLabel;
            }

            TMP_Text template = minimap.m_biomeNameSmall;
            if (template == null)
            {
                return null;
            }

            // Passing false keeps the template's local layout values instead of converting them to
            // keep its world position. The rect is overwritten below anyway.
            GameObject labelObject = Instantiate(template.gameObject, minimap.transform, false);
            if (labelObject == null)
            {
                return null;
            }

            labelObject.name = NoMapBiomeLabelObjectName;
            labelObject.layer = minimap.gameObject.layer;
            labelObject.transform.SetAsLastSibling();

            Animator animator = labelObject.GetComponent<Animator>();
            if (animator != null)
            {
                // Any animator on the copy is removed so it cannot drive the properties set below.
                // Destroy takes effect at the end of the frame.
                Destroy(animator);
            }

            RectTransform rectTransform = labelObject.GetComponent<RectTransform>();
            if (rectTransform != null)
            {
                // With the anchor at the top-right and the pivot at the right-middle,
                // anchoredPosition places the label's right edge. The right-aligned text then
                // grows leftwards from that edge.
                rectTransform.anchorMin = new Vector2(1f, 1f);
                rectTransform.anchorMax = new Vector2(1f, 1f);
                rectTransform.pivot = new Vector2(1f, 0.5f);
                rectTransform.anchoredPosition = NoMapBiomeLabelAnchoredPosition;
                rectTransform.sizeDelta = NoMapBiomeLabelSize;
            }

            UnityEngine.UI.Shadow shadow = labelObject.GetComponent<UnityEngine.UI.Shadow>();
            if (shadow != null)
            {
                shadow.effectColor = NoMapBiomeShadowColor;
                shadow.effectDistance = new Vector2(1f, -1f);
                shadow.useGraphicAlpha = true;
            }

            s_noMapBiomeLabel = labelObject.GetComponent<TMP_Text>();
            if (s_noMapBiomeLabel == null)
            {
                return null;
            }

            s_noMapBiomeLabel.text = string.Empty;
            s_noMapBiomeLabel.color = NoMapBiomeLabelColor;
            s_noMapBiomeLabel.alignment = TextAlignmentOptions.MidlineRight;
            s_noMapBiomeLabel.textWrappingMode = TextWrappingModes.NoWrap;
            s_noMapBiomeLabel.overflowMode = TextOverflowModes.Overflow;
            s_noMapBiomeLabel.raycastTarget = false;
            // The label starts hidden; UpdateNoMapBiomeLabel decides when it becomes visible.
            s_noMapBiomeLabel.gameObject.SetActive(false);

            return s_noMapBiomeLabel;
        }

        /// <summary>
        /// Creates the stack lazily on first use and stores it so later calls share the same
        /// instance.
        /// </summary>
        private static Stack<EffectList> GetSuppressedBedrockPlacementEffects()
        {
            return s_suppressedBedrockPlacementEffects ?? (s_suppressedBedrockPlacementEffects = new Stack<EffectList>());
        }

        private static bool IsPickaxeAttack(Attack attack)
        {
            return attack != null && s_attackPickaxeSpecialRef(attack);
        }

        /// <summary>
        /// Pushes the effect only when the position is at maximum dig depth, and returns whether it
        /// did. The result must be passed to EndSuppressedPlacementEffect so that pushes and pops
        /// stay paired, including when calls nest.
        /// </summary>
        private static bool TryBeginSuppressedPlacementEffect(EffectList effect, Vector3 checkPosition)
        {
            if (effect == null || !Heightmap.AtMaxLevelDepth(checkPosition))
            {
                return false;
            }

            GetSuppressedBedrockPlacementEffects().Push(effect);
            return true;
        }

        /// <summary>
        /// Pops only when the matching begin pushed. The empty check keeps an unpaired end from
        /// throwing on an empty stack.
        /// </summary>
        private static void EndSuppressedPlacementEffect(bool beganSuppression)
        {
            if (!beganSuppression)
            {
                return;
            }

            Stack<EffectList> suppressedEffects = s_suppressedBedrockPlacementEffects;
            if (suppressedEffects == null || suppressedEffects.Count == 0)
            {
                return;
            }

            suppressedEffects.Pop();
        }

        /// <summary>
        /// Only the most recently pushed effect matches. An effect still on the stack under a newer
        /// entry is not treated as suppressed.
        /// </summary>
        private static bool IsSuppressedPlacementEffect(EffectList effect)
        {
            Stack<EffectList> suppressedEffects = s_suppressedBedrockPlacementEffects;
            return effect != null && suppressedEffects != null && suppressedEffects.Count > 0 && ReferenceEquals(suppressedEffects.Peek(), effect);
        }

        /// <summary>
        /// Suppresses a terrain hit effect only during a tracked pickaxe attack at maximum dig
        /// depth, and only when the effect is the same object as the weapon's or the attack's
        /// hit-terrain effect.
        /// </summary>
        private static bool ShouldSuppressPickaxeTerrainEffect(EffectList effect, Vector3 position)
        {
            Attack activeAttack = s_activePickaxeAttack;
            if (activeAttack == null || effect == null || !Heightmap.AtMaxLevelDepth(position))
            {
                return false;
            }

            EffectList weaponTerrainEffect = s_attackWeaponRef(activeAttack)?.m_shared?.m_hitTerrainEffect;
            EffectList attackTerrainEffect = s_attackHitTerrainEffectRef(activeAttack);
            return ReferenceEquals(effect, weaponTerrainEffect) || ReferenceEquals(effect, attackTerrainEffect);
        }

        /// <summary>
        /// Returns null rather than calling the accessor when either the attack or the accessor is
        /// missing.
        /// </summary>
        private static Humanoid GetAttackCharacter(Attack attack)
        {
            return attack == null || s_attackCharacterField == null ? null : s_attackCharacterField(attack);
        }

        /// <summary>
        /// True only for a pickaxe-special attack made by the local player. The out player is set
        /// even when the result is false, so it may be another player.
        /// </summary>
        private static bool TryGetLocalPickaxeSwingPlayer(Attack attack, out Player player)
        {
            player = GetAttackCharacter(attack) as Player;
            return attack != null
                && attack.m_pickaxeSpecial
                && player != null
                && player == Player.m_localPlayer;
        }

        private static bool TryGetOverridePickaxeStaminaCost(Attack attack, out float staminaCost)
        {
            return TryGetOverridePickaxeStaminaCost(attack?.GetWeapon(), out staminaCost);
        }

        /// <summary>
        /// Substring checks run against the normalized name, and the first match wins. For example
        /// "ironpickaxe" skips the first three checks and gets IronPickaxeStaminaCost. Names
        /// matching none of the substrings keep the game's own cost.
        /// </summary>
        private static bool TryGetOverridePickaxeStaminaCost(ItemDrop.ItemData weapon, out float staminaCost)
        {
            staminaCost = 0f;
            string pickaxeName = NormalizePickaxeName(weapon);
            if (string.IsNullOrEmpty(pickaxeName))
            {
                return false;
            }

            if (pickaxeName.Contains("blackmetal"))
            {
                staminaCost = BlackMetalPickaxeStaminaCost;
                return true;
            }

            if (pickaxeName.Contains("bronze"))
            {
                staminaCost = BronzePickaxeStaminaCost;
                return true;
            }

            if (pickaxeName.Contains("antler"))
            {
                staminaCost = AntlerPickaxeStaminaCost;
                return true;
            }

            if (pickaxeName.Contains("iron"))
            {
                staminaCost = IronPickaxeStaminaCost;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses the drop prefab name when one exists and falls back to the shared display name.
        /// Both pass through NormalizeName, so the substring checks see lowercase letters and
        /// digits only.
        /// </summary>
        private static string NormalizePickaxeName(ItemDrop.ItemData weapon)
        {
            if (weapon == null)
            {
                return string.Empty;
            }

            string prefabName = weapon.m_dropPrefab != null ? weapon.m_dropPrefab.name : null;
            if (!string.IsNullOrWhiteSpace(prefabName))
            {
                return NormalizeName(prefabName);
            }

            return NormalizeName(weapon.m_shared?.m_name);
        }

        /// <summary>
        /// Replaces any unfinished swing state. The swing is active only with a real player, a
        /// negative cost is clamped to 0, and both hit flags start false.
        /// </summary>
        private static void BeginLocalPickaxeSwing(Player player, float paidStaminaCost)
        {
            s_activePickaxeSwing = new ActivePickaxeSwingState
            {
                Active = player != null,
                Player = player,
                PaidStaminaCost = Mathf.Max(0f, paidStaminaCost),
                HitDirt = false,
                HitNonDirt = false
            };
        }

        /// <summary>
        /// Asks the game for the current attack's stamina cost through a reflected method; only a
        /// boxed float is accepted. A missing method, another result type or an exception falls
        /// through to the weapon's base attack stamina, clamped to at least 0.
        /// </summary>
        private static float GetCurrentAttackStaminaCost(Attack attack)
        {
            if (attack == null)
            {
                return 0f;
            }

            try
            {
                object result = s_attackGetAttackStaminaMethod?.Invoke(attack, null);
                if (result is float staminaCost)
                {
                    return staminaCost;
                }
            }
            catch (System.Exception ex)
            {
                Log?.LogError($"[FenvoBex] Error reading pickaxe stamina cost for refund tracking: {ex}");
            }

            ItemDrop.ItemData.SharedData shared = attack.GetWeapon()?.m_shared;
            return Mathf.Max(0f, shared?.m_attack?.m_attackStamina ?? 0f);
        }

        /// <summary>
        /// Refunds only when an active swing hit dirt and nothing else and actually cost stamina.
        /// For example, a cost of 10 with a refund fraction of 0.5 returns 5 stamina.
        /// </summary>
        private static void FinishLocalPickaxeSwing()
        {
            try
            {
                if (s_activePickaxeSwing.Active
                    && s_activePickaxeSwing.Player != null
                    && IsFeatureEnabled(EnablePickaxeDirtOnlyRefund, true)
                    && s_activePickaxeSwing.HitDirt
                    && !s_activePickaxeSwing.HitNonDirt
                    && s_activePickaxeSwing.PaidStaminaCost > 0f)
                {
                    s_activePickaxeSwing.Player.AddStamina(s_activePickaxeSwing.PaidStaminaCost * GetPickaxeDirtOnlyRefundFraction());
                }
            }
            finally
            {
                // The finally block clears the swing even if AddStamina throws, so the next swing
                // never inherits stale flags.
                s_activePickaxeSwing = default;
            }
        }

        /// <summary>
        /// Hit flags are only ever set to true during a swing. Hits registered while no swing is
        /// active are ignored.
        /// </summary>
        private static void RegisterLocalPickaxeDirtHit()
        {
            if (!s_activePickaxeSwing.Active || s_activePickaxeSwing.Player == null)
            {
                return;
            }

            s_activePickaxeSwing.HitDirt = true;
        }

        /// <summary>
        /// One non-dirt hit anywhere in the swing cancels the refund, even if dirt was also hit.
        /// </summary>
        private static void RegisterLocalPickaxeNonDirtHit()
        {
            if (!s_activePickaxeSwing.Active || s_activePickaxeSwing.Player == null)
            {
                return;
            }

            s_activePickaxeSwing.HitNonDirt = true;
        }

        /// <summary>
        /// Keeps only letters and digits from the cleaned name, lowercased. A cleaned value such as
        /// "Pickaxe_Iron" becomes "pickaxeiron", and a blank name gives an empty string.
        /// </summary>
        private static string NormalizeName(string name)
        {
            string cleaned = CleanPrefabName(name);
            if (string.IsNullOrWhiteSpace(cleaned))
            {
                return string.Empty;
            }

            System.Text.StringBuilder builder = new System.Text.StringBuilder(cleaned.Length);
            foreach (char character in cleaned)
            {
                if (char.IsLetterOrDigit(character))
                {
                    builder.Append(char.ToLowerInvariant(character));
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Matches consumable drinks that give no food value and apply a status effect when
        /// consumed.
        /// </summary>
        private static bool IsPotionDrink(ItemDrop.ItemData.SharedData shared)
        {
            return shared != null
                && shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable
                && shared.m_isDrink
                && shared.m_food <= 0f
                && shared.m_consumeStatusEffect != null;
        }

        /// <summary>
        /// Returns false when the layer does not exist, or when the layer is neither in the eat
        /// state nor transitioning into it.
        /// </summary>
        private static bool FinishPotionAnimationLayer(Animator animator, int layer, string eatState, string exitState)
        {
            if (layer >= animator.layerCount)
            {
                return false;
            }

            AnimatorStateInfo currentState = animator.GetCurrentAnimatorStateInfo(layer);
            bool inTransition = animator.IsInTransition(layer);
            AnimatorStateInfo nextState = inTransition ? animator.GetNextAnimatorStateInfo(layer) : default;
            if (!currentState.IsName(eatState) && (!inTransition || !nextState.IsName(eatState)))
            {
                return false;
            }

            // If the layer is leaving the eat state for another state, it jumps straight into that
            // target at its current normalized time, which completes the transition immediately.
            if (inTransition && !nextState.IsName(eatState))
            {
                animator.Play(nextState.fullPathHash, layer, nextState.normalizedTime);
                return true;
            }

            // Otherwise the layer restarts in the exit state from its beginning. Nothing is played
            // if that state does not exist on this layer.
            int exitHash = Animator.StringToHash(exitState);
            if (!animator.HasState(layer, exitHash))
            {
                return false;
            }

            animator.Play(exitHash, layer, 0f);
            return true;
        }

        /// <summary>
        /// With the feature off, the saved original health is restored if it was changed. With it
        /// on, the original is saved on the first change only, so later calls never save the
        /// already-modified value. Approximately avoids exact float comparisons.
        /// </summary>
        private static void ApplyPulledBearFoodTweaks(ObjectDB objectDb)
        {
            try
            {
                if (objectDb == null)
                {
                    return;
                }

                ItemDrop pulledBear = objectDb.GetItemPrefab(PulledBearPrefabName)?.GetComponent<ItemDrop>();
                ItemDrop.ItemData.SharedData shared = pulledBear?.m_itemData?.m_shared;
                if (shared == null)
                {
                    return;
                }

                if (!IsFeatureEnabled(EnablePulledBearFoodTweak, true))
                {
                    if (s_vanillaPulledBearHealth.HasValue && !Mathf.Approximately(shared.m_food, s_vanillaPulledBearHealth.Value))
                    {
                        shared.m_food = s_vanillaPulledBearHealth.Value;
                        Log?.LogInfo($"[FenvoBex] Restored vanilla Pulled Bear health ({shared.m_food:0.#}).");
                    }

                    return;
                }

                if (Mathf.Approximately(shared.m_food, PulledBearHealth))
                {
                    return;
                }

                float previousFood = shared.m_food;
                if (!s_vanillaPulledBearHealth.HasValue)
                {
                    s_vanillaPulledBearHealth = previousFood;
                }

                shared.m_food = PulledBearHealth;
                Log?.LogInfo($"[FenvoBex] Updated Pulled Bear health from {previousFood:0.#} to {PulledBearHealth:0.#}.");
            }
            catch (System.Exception ex)
            {
                Log?.LogError($"[FenvoBex] Error while updating Pulled Bear food stats: {ex}");
            }
        }

        /// <summary>
        /// Shorthand for the ledger held by the current tracker session.
        /// </summary>
        private static FenvoBex.ResourceTracking.ResourceLedger s_resourceTrackerTotals => s_resourceTrackerSession.Ledger;

        private static bool IsResourceTrackerEnabled()
        {
            return s_resourceTrackerAvailable && IsFeatureEnabled(EnableResourceTracker, true);
        }

        /// <summary>
        /// Keeps the tracker running on each call. When disabled, pending data is flushed and the
        /// panel closed. RPC registration is ensured even before a player exists. Without a usable
        /// player context, the panel closes. Dirty data is saved once the real-time clock passes
        /// the next scheduled save time.
        /// </summary>
        private static void UpdateResourceTrackerRuntime(Player player)
        {
            if (!IsResourceTrackerEnabled())
            {
                FlushResourceTrackerSave(false);
                CloseResourceTrackerPanel();
                return;
            }

            EnsureResourceTrackerRpcRegistered();
            if (player == null)
            {
                FlushResourceTrackerSave(false);
                return;
            }

            if (!EnsureResourceTrackerContext(player))
            {
                CloseResourceTrackerPanel();
                return;
            }

            if (s_resourceTrackerSession.IsDirty && Time.realtimeSinceStartup >= s_resourceTrackerNextSaveTime)
            {
                SaveResourceTrackerData(false);
            }
        }

        /// <summary>
        /// Registers the handler once per ZRoutedRpc instance. The reference check means a new
        /// instance gets a fresh registration. If registration throws, the stored instance is left
        /// unchanged, so the next call tries again.
        /// </summary>
        private static void EnsureResourceTrackerRpcRegistered()
        {
            ZRoutedRpc instance = ZRoutedRpc.instance;
            if (instance == null || ReferenceEquals(instance, s_resourceTrackerRegisteredRpc))
            {
                return;
            }

            try
            {
                instance.Register<long, string, int, int>(ResourceTrackerRpcName, new RoutedMethod<long, string, int, int>.Method(OnResourceTrackerEventRpc));
                s_resourceTrackerRegisteredRpc = instance;
            }
            catch (System.Exception exception)
            {
                Log?.LogWarning("[FenvoBex] Could not register resource tracker RPC: " + exception.Message);
            }
        }

        /// <summary>
        /// The sender is ignored; an event applies only when its player ID is the local player's.
        /// The kind arrives as an int and is checked against the enum before the cast.
        /// </summary>
        private static void OnResourceTrackerEventRpc(long sender, long playerId, string prefabName, int amount, int eventKind)
        {
            if (!IsResourceTrackerEnabled())
            {
                return;
            }

            Player localPlayer = Player.m_localPlayer;
            if (localPlayer == null || localPlayer.GetPlayerID() != playerId)
            {
                return;
            }

            if (!System.Enum.IsDefined(typeof(FenvoBex.ResourceTracking.ResourceTrackerEventKind), eventKind))
            {
                return;
            }

            if (!EnsureResourceTrackerContext(localPlayer))
            {
                return;
            }

            AddResourceTrackerAmount(prefabName, amount, (FenvoBex.ResourceTracking.ResourceTrackerEventKind)eventKind);
        }

        /// <summary>
        /// Drops events that are disabled, have player ID 0, a blank prefab name or a zero amount.
        /// Otherwise the event is routed with target 0L, ZRoutedRpc's everybody target, and the
        /// player ID filter on receipt decides who records it.
        /// </summary>
        private static void BroadcastResourceTrackerEvent(long playerId, string prefabName, int amount, FenvoBex.ResourceTracking.ResourceTrackerEventKind eventKind)
        {
            if (!IsResourceTrackerEnabled() || playerId == 0L || string.IsNullOrWhiteSpace(prefabName) || amount == 0)
            {
                return;
            }

            EnsureResourceTrackerRpcRegistered();
            if (ZRoutedRpc.instance != null)
            {
                ZRoutedRpc.instance.InvokeRoutedRPC(0L, ResourceTrackerRpcName, playerId, CleanPrefabName(prefabName), amount, (int)eventKind);
                return;
            }

            // Without a routed RPC instance, the event is applied directly, but only when it
            // belongs to the local player.
            Player localPlayer = Player.m_localPlayer;
            if (localPlayer != null && localPlayer.GetPlayerID() == playerId)
            {
                if (!EnsureResourceTrackerContext(localPlayer))
                {
                    return;
                }

                AddResourceTrackerAmount(prefabName, amount, eventKind);
            }
        }

        /// <summary>
        /// Nothing is marked dirty or redrawn when the session rejects the entry.
        /// </summary>
        private static void AddResourceTrackerAmount(string prefabName, int amount, FenvoBex.ResourceTracking.ResourceTrackerEventKind eventKind)
        {
            if (!s_resourceTrackerSession.Add(prefabName, amount, eventKind))
            {
                return;
            }

            MarkResourceTrackerDirty();
            RefreshResourceTrackerPanel();
        }

        /// <summary>
        /// Records an event straight into the local player's session without going through the RPC.
        /// </summary>
        private static void AddLocalResourceTrackerAmount(string prefabName, int amount, FenvoBex.ResourceTracking.ResourceTrackerEventKind eventKind)
        {
            Player localPlayer = Player.m_localPlayer;
            if (localPlayer == null || !IsResourceTrackerEnabled())
            {
                return;
            }

            if (!EnsureResourceTrackerContext(localPlayer))
            {
                return;
            }

            AddResourceTrackerAmount(prefabName, amount, eventKind);
        }

        /// <summary>
        /// Counts consumed items as Used events. Non-positive amounts, untracked items and items
        /// without a prefab name are skipped.
        /// </summary>
        private static void RecordUsedItem(ItemDrop.ItemData item, int amount)
        {
            if (!ShouldTrackUsedItem(item) || amount <= 0)
            {
                return;
            }

            string prefabName = GetItemPrefabName(item);
            if (string.IsNullOrWhiteSpace(prefabName))
            {
                return;
            }

            AddLocalResourceTrackerAmount(prefabName, amount, FenvoBex.ResourceTracking.ResourceTrackerEventKind.Used);
        }
    }
}
