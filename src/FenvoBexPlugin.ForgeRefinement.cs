/*
 * Adds a forge refinement path to the crafting panel, separate from quality upgrades, along with
 * helpers for refined-item labels, staff tooltips, summon health, a Muckshake food-regen tweak and
 * markers on new build pieces. BuildForgeRefinementList lists each refinable item the player
 * carries, using runtime recipes built and cached by GetForgeRefinementRecipe.
 * CompleteForgeRefinement, TryGetSelectedForgeRecipe and GetForgePreviewText look up a selected
 * recipe's source, entry and rank in s_forgeRecipeInfo. The Muckshake helpers record the original
 * regen per SharedData before overwriting it, so they can restore it when the setting is off.
 * InventoryGui and Hud internals are reached through reflected fields, properties and methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection.Emit;
using System.Text;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Logging;
using UnityEngine.UI;
using TMPro;

namespace FenvoBex
{
    public partial class FenvoBexPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Returns the runtime recipe for refining items of the source recipe to the given rank, or
        /// null when the rank's band or either of its resource prefabs can't be resolved. Results
        /// are cached by source recipe name plus serialized rank, so each list rebuild reuses one
        /// Recipe object per pair.
        /// </summary>
        private static Recipe GetForgeRefinementRecipe(Recipe source,
            ForgeRefinement.RefinementItem entry,
            ForgeRefinement.RefinementRank rank)
        {
            string key = source.name + "|" + rank.Serialize();
            if (s_forgeRecipes.TryGetValue(key, out Recipe recipe))
            {
                // A cached recipe is reused only if it still exists, targets the same item, and
                // still has the two-requirement shape built below with both resources present.
                // Anything else is evicted and rebuilt.
                if (recipe != null && recipe.m_item == source.m_item
                    && recipe.m_resources.Length == 2
                    && recipe.m_resources[0].m_resItem != null
                    && recipe.m_resources[1].m_resItem != null)
                    return recipe;

                s_forgeRecipes.Remove(key);
                // The cast to object tests the real reference, because Unity's == reports a
                // destroyed object as null. The info entry is dropped even for a destroyed recipe,
                // and Destroy runs only on one that is still alive.
                if ((object)recipe != null)
                {
                    s_forgeRecipeInfo.Remove(recipe);
                    if (recipe != null)
                        UnityEngine.Object.Destroy(recipe);
                }
            }

            ForgeRefinement.RefinementBand band = entry.GetBand(rank.Tier);
            ItemDrop idol = GetForgeResource(band?.Idol);
            ItemDrop cost = GetForgeResource(band?.Resource);
            // Callers treat null as "this rank is not offered" and skip the item.
            if (band == null || idol == null || cost == null)
                return null;

            recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.name = ForgeRecipeNamePrefix + key;
            // HideAndDontSave keeps this runtime-only asset out of the hierarchy and out of saves,
            // and stops unused-asset unloading from removing it while the cache still holds it.
            recipe.hideFlags = HideFlags.HideAndDontSave;
            recipe.m_item = source.m_item;
            recipe.m_amount = 1;
            recipe.m_enabled = true;
            recipe.m_craftingStation = source.m_craftingStation;
            recipe.m_repairStation = source.m_repairStation;
            recipe.m_minStationLevel = 1;
            recipe.m_listSortWeight = source.m_listSortWeight;
            // Requirement 0 is always a single idol. Requirement 1 is the band's cost resource, in
            // the amount the band gives for this rank's Rank value.
            recipe.m_resources = new[]
            {
                CreateForgeRequirement(idol, 1),
                CreateForgeRequirement(cost, band.ResourceCost(rank.Rank))
            };
            s_forgeRecipes[key] = recipe;
            // Recipe-to-info mapping is what lets the selection and completion code recover the
            // source recipe, entry and target rank from a recipe object alone.
            s_forgeRecipeInfo[recipe] = new ForgeRecipeInfo
            {
                Source = source,
                Entry = entry,
                Rank = rank
            };
            return recipe;
        }

        /// <summary>
        /// m_amountPerLevel is zero, so the amount doesn't grow with a per-level step. m_recover is
        /// false, so the requirement is flagged as not recoverable.
        /// </summary>
        private static Piece.Requirement CreateForgeRequirement(ItemDrop item, int amount)
        {
            return new Piece.Requirement
            {
                m_resItem = item,
                m_amount = amount,
                m_amountPerLevel = 0,
                m_upgraderResource = true,
                m_recover = false
            };
        }

        /// <summary>
        /// Returns null for an empty name, before ObjectDB exists, or when the prefab has no
        /// ItemDrop.
        /// </summary>
        private static ItemDrop GetForgeResource(string prefab)
        {
            if (string.IsNullOrEmpty(prefab) || ObjectDB.instance == null)
                return null;
            ItemDrop item = ObjectDB.instance.GetItemPrefab(prefab)?.GetComponent<ItemDrop>();
            // HashSet.Add returns false for a name already recorded, so each missing prefab is
            // warned about once per session rather than on every list rebuild.
            if (item == null && s_forgeLoggedMissingPrefabs.Add(prefab))
                Log?.LogWarning($"[FenvoBex] Forge refinement resource '{prefab}' was not found; ranks that need it are unavailable.");
            return item;
        }

        /// <summary>
        /// Replaces the contents of the crafting list with one row per carried item that has a next
        /// refinement rank, then resizes the list content to fit the rows.
        /// </summary>
        private static void BuildForgeRefinementList(InventoryGui gui, Player player, List<Recipe> recipes)
        {
            // Destroys the GameObject of each existing row before clearing the reflected list, so
            // old rows don't stay in the UI.
            if (s_inventoryAvailableRecipesField?.GetValue(gui) is IList available)
            {
                foreach (object element in available)
                {
                    if (s_inventoryRecipeElementProperty?.GetValue(element, null) is GameObject elementObject && elementObject != null)
                        UnityEngine.Object.Destroy(elementObject);
                }

                available.Clear();
            }

            bool noCost = ZoneSystem.instance != null
                && ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoCraftCost);
            List<ForgeListCandidate> candidates = new List<ForgeListCandidate>();
            // The same ItemData could be reached through more than one recipe for the same item.
            // This set keeps each item to a single row.
            HashSet<ItemDrop.ItemData> seen = new HashSet<ItemDrop.ItemData>();

            foreach (Recipe recipe in recipes)
            {
                if (recipe == null || recipe.m_item == null
                    || !ForgeRefinement.RefinementTables.TryGet(recipe.m_item.name, out var entry))
                    continue;
                s_forgeTempItems.Clear();
                // s_forgeTempItems is a shared static buffer. It is cleared before each fill
                // because GetAllItems appends to the list it is given.
                player.GetInventory().GetAllItems(recipe.m_item.m_itemData.m_shared.m_name, s_forgeTempItems);
                foreach (ItemDrop.ItemData item in s_forgeTempItems)
                {
                    // Items already listed, or already at their highest rank, produce no row.
                    if (!seen.Add(item)
                        || !TryGetNextForgeRank(item, entry, out var rank))
                        continue;
                    Recipe forgeRecipe = GetForgeRefinementRecipe(recipe, entry, rank);
                    if (forgeRecipe == null)
                        continue;
                    candidates.Add(new ForgeListCandidate
                    {
                        Recipe = forgeRecipe,
                        Item = item,
                        CanCraft = noCost || player.HaveRequirements(forgeRecipe, false, item.m_quality + 1, 1),
                        SortName = Localization.instance.Localize(item.m_shared.m_name)
                    });
                }
            }
            // Cleared afterwards so the static buffer doesn't keep references to inventory items
            // between calls.
            s_forgeTempItems.Clear();
            // Sort order is craftable rows first (b before a, since true compares above false),
            // then by localized name, then higher quality first. For example, two craftable Iron
            // Swords at quality 3 and 2 list the quality-3 one first.
            candidates.Sort((a, b) =>
            {
                int order = b.CanCraft.CompareTo(a.CanCraft);
                if (order == 0) order = string.Compare(a.SortName, b.SortName, StringComparison.CurrentCulture);
                return order == 0 ? b.Item.m_quality.CompareTo(a.Item.m_quality) : order;
            });
            // Each row is added through the panel's reflected add method, which receives the
            // player, forge recipe, item and craftable flag.
            foreach (ForgeListCandidate candidate in candidates)
                s_inventoryAddRecipeToListMethod.Invoke(gui, new object[]
                {
                    player, candidate.Recipe, candidate.Item, candidate.CanCraft
                });

            float minSize = s_inventoryRecipeListBaseSizeRef(gui);
            // List height is the larger of the panel's base size and rows × spacing. For example,
            // 5 rows at 32 spacing give 160 unless the base size is larger.
            float size = Mathf.Max(minSize, candidates.Count * gui.m_recipeListSpace);
            gui.m_recipeListRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size);
        }

        /// <summary>
        /// Succeeds only when the panel's selected entry holds a recipe registered by
        /// GetForgeRefinementRecipe and also carries an item. Vanilla recipes return false.
        /// </summary>
        private static bool TryGetSelectedForgeRecipe(InventoryGui gui, out ForgeRecipeInfo info, out ItemDrop.ItemData item)
        {
            info = null;
            item = null;
            object selected = s_inventorySelectedRecipeField?.GetValue(gui);
            if (selected == null
                || !(s_inventoryRecipeProperty?.GetValue(selected, null) is Recipe recipe)
                || !s_forgeRecipeInfo.TryGetValue(recipe, out info))
                return false;
            item = s_inventoryRecipeItemDataProperty?.GetValue(selected, null) as ItemDrop.ItemData;
            return item != null;
        }

        private static void SelectForgeRecipe(InventoryGui gui, Recipe recipe, ItemDrop.ItemData item)
        {
            if (s_inventorySelectedRecipeField == null || s_inventoryRecipeDataPairType == null)
                return;
            // Builds the panel's selection pair reflectively from the recipe, the item, null and
            // false, and stores it as the current selection.
            object pair = Activator.CreateInstance(s_inventoryRecipeDataPairType, new object[] { recipe, item, null, false });
            s_inventorySelectedRecipeField.SetValue(gui, pair);
        }

        /// <summary>
        /// Rechecks every condition at the moment of crafting, because the selected row may be
        /// stale. The item may have left the inventory or already gained the rank since the list
        /// was built.
        /// </summary>
        private static void CompleteForgeRefinement(InventoryGui gui, Player player, Recipe recipe, ItemDrop.ItemData item)
        {
            if (!IsForgeRefinementActive())
            {
                player.Message(MessageHud.MessageType.Center, "Forge refinement is turned off");
                return;
            }

            if (!IsForgeStation(player) || !s_forgeRecipeInfo.TryGetValue(recipe, out ForgeRecipeInfo info))
                return;

            if (item == null || !player.GetInventory().ContainsItem(item))
            {
                player.Message(MessageHud.MessageType.Center, "$msg_missingrequirement");
                return;
            }

            // Completion requires the item's current entry to be the same one the recipe was built
            // for, and its next rank to equal the recipe's rank. This stops a recipe for an old
            // rank from applying twice.
            if (!TryGetForgeRefinementEntry(item, out var entry) || entry != info.Entry
                || !TryGetNextForgeRank(item, entry, out var nextRank)
                || !nextRank.Equals(info.Rank))
            {
                player.Message(MessageHud.MessageType.Center, "This item can't take that refinement");
                return;
            }

            // Unlike the list's noCost flag, this also honours the player's own no-cost cheat, so
            // the list may show a row as not craftable that still completes here.
            bool noCost = player.NoCostCheat()
                || (ZoneSystem.instance != null && ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoCraftCost));
            // quality + 1 matches the level the list used for HaveRequirements, so the check and
            // the consumption agree.
            int quality = item.m_quality + 1;
            if (!noCost && !player.HaveRequirements(recipe, false, quality, 1))
            {
                player.Message(MessageHud.MessageType.Center, "$msg_missingrequirement");
                return;
            }

            if (!noCost)
                player.ConsumeResources(recipe.m_resources, quality);

            // Resources are consumed before the rank is set, and item.m_quality is never changed.
            // Refinement is tracked separately from quality.
            SetForgeRefinementRank(item, nextRank);
            PlayForgeRefinementEffects(player.GetCurrentCraftingStation(), player.transform.position);
            player.Message(MessageHud.MessageType.Center,
                Localization.instance.Localize(item.m_shared.m_name) + " refined to " + entry.RankLabel(nextRank));
            Log?.LogInfo($"[FenvoBex] Forge refinement: {entry.Prefab} quality {item.m_quality} now {entry.RankLabel(nextRank)}.");

            // When a further rank exists, the next recipe is selected for the same item, so the
            // panel stays on it for repeated refinement. At the last rank the selection is left as
            // it is.
            if (entry.TryGetNext(nextRank, out var followingRank))
            {
                Recipe nextRecipe = GetForgeRefinementRecipe(info.Source, entry, followingRank);
                if (nextRecipe != null)
                    SelectForgeRecipe(gui, nextRecipe, item);
            }
            // Refreshes the crafting panel through the reflected update method, passing false.
            s_inventoryUpdateCraftingPanelMethod?.Invoke(gui, new object[] { false });
        }

        /// <summary>
        /// Spawns the station's craft-done effects at the player's position and removes every Aoe
        /// component in them, including inactive ones, so the visual plays without any area effect.
        /// </summary>
        private static void PlayForgeRefinementEffects(CraftingStation station, Vector3 position)
        {
            GameObject[] created = station.m_craftItemDoneEffects.Create(position, Quaternion.identity, null, 1f, -1, default);
            if (created == null)
                return;
            foreach (GameObject effect in created)
            {
                if (effect == null)
                    continue;
                foreach (Aoe aoe in effect.GetComponentsInChildren<Aoe>(true))
                {
                    // Disabled first because Destroy takes effect only at the end of the frame,
                    // and the component shouldn't run in the meantime.
                    aoe.enabled = false;
                    UnityEngine.Object.Destroy(aoe);
                }
            }
        }

        /// <summary>
        /// Builds the "refine to" tooltip. It clones the item, applies the target rank to the
        /// clone, and lists the stats that differ between the original and the clone, followed by
        /// the clone's full tooltip.
        /// </summary>
        private static string GetForgePreviewText(ForgeRecipeInfo info, ItemDrop.ItemData item)
        {
            ForgeRefinement.RefinementItem entry = info.Entry;
            ForgeRefinement.RefinementRank next = info.Rank;
            ForgeRefinement.RefinementRank? current = GetForgeRefinementRank(item, entry);
            // Cache key is quality, current rank (or "-" if none) and target rank. For example,
            // quality 3, unrefined, target S gives "3|-|S". The cache holds only the last item,
            // and the check also requires the same ItemData reference.
            string key = item.m_quality + "|" + (current.HasValue ? current.Value.Serialize() : "-")
                + "|" + next.Serialize();
            if (ReferenceEquals(item, s_forgePreviewItem) && key == s_forgePreviewKey)
                return s_forgePreviewText;

            // The clone carries the new rank, so the real item is never modified by previewing.
            ItemDrop.ItemData refined = item.Clone();
            SetForgeRefinementRank(refined, next);
            StringBuilder text = new StringBuilder();
            text.Append("<color=orange>Refine to ").Append(entry.RankLabel(next))
                .Append("</color>: guaranteed; quality stays ").Append(item.m_quality).Append('.');
            if (entry.Kind == ForgeRefinement.RefinementKind.Armor || entry.Kind == ForgeRefinement.RefinementKind.Cape)
            {
                AppendForgeChange(text, "Armor", item.GetArmor(item.m_quality, item.m_worldLevel),
                    refined.GetArmor(refined.m_quality, refined.m_worldLevel), "");
            }
            else if (entry.Kind == ForgeRefinement.RefinementKind.Shield)
            {
                AppendForgeChange(text, "Block", item.GetBaseBlockPower(item.m_quality),
                    refined.GetBaseBlockPower(refined.m_quality), "");
            }
            else if (entry.Kind == ForgeRefinement.RefinementKind.Staff)
            {
                AppendForgeStaffPreview(text, item, refined, entry, current, next);
            }
            else
            {
                AppendForgeChange(text, entry.Kind == ForgeRefinement.RefinementKind.Pickaxe
                    ? "Mining damage" : "Damage", ForgeMainDamage(item.GetDamage(), entry), ForgeMainDamage(refined.GetDamage(), entry), "");
                // Bows compare draw stamina drain, crossbows get no stamina line, and every other
                // weapon compares attack stamina.
                if (entry.Kind == ForgeRefinement.RefinementKind.Bow)
                {
                    // Both sides start from the unrefined item's shared baseline and differ only
                    // by rank, so the compared values don't compound an earlier refinement.
                    AppendForgeChange(text, "Draw stamina", ForgeDrawDrain(item, entry, current),
                        ForgeDrawDrain(item, entry, next), "/s");
                }
                else if (entry.Kind != ForgeRefinement.RefinementKind.Crossbow)
                {
                    AppendForgeChange(text, "Attack stamina", ForgeStamina(item, entry, current),
                        ForgeStamina(item, entry, next), "");
                }
                // Some bands also change blocking, and for those the weapon preview adds a block
                // line.
                if (entry.GetBand(next.Tier).ChangesBlock)
                {
                    float before = item.GetBaseBlockPower(item.m_quality);
                    AppendForgeChange(text, "Block", before, refined.GetBaseBlockPower(refined.m_quality), "");
                }
            }
            text.Append("\n\n").Append(ItemDrop.ItemData.GetTooltip(refined, refined.m_quality, false, refined.m_worldLevel));
            s_forgePreviewItem = item;
            s_forgePreviewKey = key;
            // Localization runs on the whole text, so $ tokens in the appended vanilla tooltip are
            // resolved too.
            s_forgePreviewText = Localization.instance.Localize(text.ToString());
            return s_forgePreviewText;
        }

        /// <summary>
        /// For pickaxes only pickaxe damage counts. Otherwise it is blunt + slash + pierce + frost
        /// + lightning, so slash 50 and lightning 10 give 60. Fire, poison, spirit and chop are
        /// left out.
        /// </summary>
        private static float ForgeMainDamage(HitData.DamageTypes damage, ForgeRefinement.RefinementItem entry)
        {
            return entry.Kind == ForgeRefinement.RefinementKind.Pickaxe
                ? damage.m_pickaxe
                : damage.m_blunt + damage.m_slash + damage.m_pierce + damage.m_frost + damage.m_lightning;
        }

        /// <summary>
        /// With no rank the baseline attack stamina is returned unchanged. This stands for an
        /// unrefined item.
        /// </summary>
        private static float ForgeStamina(ItemDrop.ItemData item, ForgeRefinement.RefinementItem entry,
            ForgeRefinement.RefinementRank? rank)
        {
            float baseline = item.m_shared.m_attack.m_attackStamina;
            return rank.HasValue ? entry.RefinedStamina(rank.Value, baseline, false) : baseline;
        }

        private static float ForgeDrawDrain(ItemDrop.ItemData item, ForgeRefinement.RefinementItem entry,
            ForgeRefinement.RefinementRank? rank)
        {
            float baseline = item.m_shared.m_attack.m_drawStaminaDrain;
            return rank.HasValue ? entry.RefinedStamina(rank.Value, baseline, false) : baseline;
        }

        /// <summary>
        /// Writes nothing when the two values are approximately equal, so only stats that change
        /// appear. Otherwise it writes a line like "Armor: 20 →
        /// &lt;color=orange&gt;24&lt;/color&gt;", with the unit after both numbers.
        /// </summary>
        private static void AppendForgeChange(StringBuilder text, string label, float now, float next, string unit)
        {
            if (Mathf.Approximately(now, next)) return;
            text.Append('\n').Append(label).Append(": ").Append(FormatTooltipNumber(now)).Append(unit)
                .Append(" → <color=orange>").Append(FormatTooltipNumber(next)).Append(unit).Append("</color>");
        }

        // Forge refinement is a separate axis from quality. Keeping the quality number visible
        // lets the player distinguish a normal forged copy from a higher-quality item that was
        // used as a cheaper, faster refinement source, while still making the effective tier clear.
        private static string GetInventoryQualityLabel(ItemDrop.ItemData item)
        {
            int quality = item.m_quality;
            if (TryGetActiveForgeRefinement(item, quality, out var entry, out var rank))
            {
                int effective = entry.ForgeLevels(rank);
                // Packs quality into the high 32 bits and the effective forge level into the low
                // 32. The uint cast stops sign extension from overwriting the high half. For
                // example, quality 2 and effective level 3 give key (2<<32)|3 and label "2 (+3)".
                long key = ((long)quality << 32) | (uint)effective;
                if (!s_inventoryForgeQualityLabels.TryGetValue(key, out string label))
                    s_inventoryForgeQualityLabels[key] = label = quality.ToString(CultureInfo.InvariantCulture)
                        + " (+" + effective.ToString(CultureInfo.InvariantCulture) + ")";
                return label;
            }
            // Plain quality strings are cached per index. Qualities outside the array are
            // formatted again on every call.
            if (quality < 0 || quality >= s_inventoryQualityNumbers.Length) return quality.ToString();
            return s_inventoryQualityNumbers[quality] ?? (s_inventoryQualityNumbers[quality] = quality.ToString());
        }
        /// <summary>
        /// True only when the item has an active refinement whose staff effect is the one asked
        /// for. Otherwise both outputs are reset.
        /// </summary>
        private static bool TryGetStaffRefinement(ItemDrop.ItemData item, ForgeRefinement.StaffEffect effect,
            out ForgeRefinement.RefinementItem entry, out ForgeRefinement.RefinementRank rank)
        {
            if (item != null && TryGetActiveForgeRefinement(item, item.m_quality, out entry, out rank)
                && entry.Effect == effect)
                return true;
            entry = null;
            rank = default(ForgeRefinement.RefinementRank);
            return false;
        }

        private static string FormatForgeFactor(float factor)
        {
            // "0.##" drops trailing zeros, so 1.25 shows as "×1.25", 1.5 as "×1.5" and 2 as "×2".
            // The current culture may use a comma as the decimal separator.
            return "×" + factor.ToString("0.##", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Returns one tooltip line for the staff's effect, or an empty string for any other
        /// effect.
        /// </summary>
        private static string ForgeStaffTooltipLine(ForgeRefinement.RefinementItem entry,
            ForgeRefinement.RefinementRank rank, int quality)
        {
            switch (entry.Effect)
            {
            case ForgeRefinement.StaffEffect.SpellLevel:
                // Spell level shown is quality plus the rank's bonus, so quality 3 with bonus 2
                // shows 5.
                return "\nSpell level: <color=orange>" + (quality + entry.SpellLevelBonus(rank)) + "</color>";
            case ForgeRefinement.StaffEffect.SummonHealth:
                return "\nSummon health: <color=orange>" + FormatForgeFactor(entry.EffectFactor(rank)) + "</color>";
            case ForgeRefinement.StaffEffect.RootDamage:
                return "\nRoot damage: <color=orange>" + FormatForgeFactor(entry.EffectFactor(rank)) + "</color>";
            case ForgeRefinement.StaffEffect.ChannelDamage:
                return "\nSpell damage: <color=orange>" + FormatForgeFactor(entry.EffectFactor(rank)) + "</color>";
            }
            return "";
        }

        /// <summary>
        /// For the spell-level effect, compares levels and the stats that derive from them. For the
        /// other effects, compares the multiplier before and after.
        /// </summary>
        private static void AppendForgeStaffPreview(StringBuilder text, ItemDrop.ItemData item,
            ItemDrop.ItemData preview, ForgeRefinement.RefinementItem entry,
            ForgeRefinement.RefinementRank? current, ForgeRefinement.RefinementRank next)
        {
            if (entry.Effect == ForgeRefinement.StaffEffect.SpellLevel)
            {
                // With no current rank, the current level is the bare quality.
                int now = item.m_quality + (current.HasValue ? entry.SpellLevelBonus(current.Value) : 0);
                int after = item.m_quality + entry.SpellLevelBonus(next);
                AppendForgeChange(text, "Spell level", now, after, "");
                AppendForgeChange(text, "Damage", item.GetDamage().GetTotalDamage(),
                    preview.GetDamage().GetTotalDamage(), "");
                StatusEffect attack = item.m_shared.m_attackStatusEffect;
                if (attack is SE_Shield shield && shield.m_ttlPerItemLevel > 0)
                {
                    // Duration scales linearly with level. At 10 s per level, going from level 3
                    // to 5 shows 30 → 50 s.
                    AppendForgeChange(text, "Duration", shield.m_ttlPerItemLevel * now,
                        shield.m_ttlPerItemLevel * after, "s");
                }
                else if (attack is SE_React react && react.m_ttlPerItemLevel > 0f)
                {
                    AppendForgeChange(text, "Duration", react.m_ttlPerItemLevel * now,
                        react.m_ttlPerItemLevel * after, "s");
                    Projectile projectile = react.m_spawnObj != null
                        ? react.m_spawnObj.GetComponent<Projectile>() : null;
                    if (projectile != null)
                        AppendForgeChange(text, "Retaliation frost",
                            projectile.m_damage.m_frost + react.m_damagePerLevel.m_frost * (now - 1),
                            projectile.m_damage.m_frost + react.m_damagePerLevel.m_frost * (after - 1), "");
                }
                return;
            }
            // Any effect other than summon health or root damage is labelled "Spell damage".
            string label = entry.Effect == ForgeRefinement.StaffEffect.SummonHealth
                ? "Summon health" : entry.Effect == ForgeRefinement.StaffEffect.RootDamage
                    ? "Root damage" : "Spell damage";
            // An unrefined staff starts at factor 1. This line is always written, even when the
            // factors are equal, unlike AppendForgeChange.
            float beforeFactor = current.HasValue ? entry.EffectFactor(current.Value) : 1f;
            text.Append('\n').Append(label).Append(": ").Append(FormatForgeFactor(beforeFactor))
                .Append(" → <color=orange>").Append(FormatForgeFactor(entry.EffectFactor(next))).Append("</color>");
            if (entry.Effect == ForgeRefinement.StaffEffect.RootDamage)
                text.Append(" on each root's attack");
        }

        /// <summary>
        /// Scales a summon's max health by the factor stored on its ZDO. An absent or non-positive
        /// factor leaves it unchanged.
        /// </summary>
        private static void ApplyForgeSummonHealth(Character character, ZDO zdo)
        {
            float factor = zdo.GetFloat(ForgeSummonHealthKey, 0f);
            if (factor <= 0f) return;
            float expected = character.GetMaxHealthBase() * character.GetLevel();
            // Scaling happens only while max health still equals base × level, so it can't
            // compound on repeat calls. With base 100 at level 2, expected is 200 and factor 1.5
            // gives 300. A later call then sees 300 ≠ 200 and does nothing.
            if (Mathf.Approximately(character.GetMaxHealth(), expected))
                character.SetMaxHealth(expected * factor);
        }

        // Apply the Muckshake regen to the prefab's normally immutable shared item data only
        // when the setting is enabled; restore the vanilla value once it is turned off.
        private static void ApplyMuckshakeFoodTweaks(ObjectDB objectDb)
        {
            try
            {
                if (objectDb == null) return;

                if (!IsFeatureEnabled(EnableMuckshakeFoodTweak, true))
                {
                    // Restoring needs a recorded original value. If the tweak was never applied
                    // this session, turning it off changes nothing.
                    if (s_vanillaMuckshakeRegen.Count > 0
                        && TryGetMuckshakeSharedData(objectDb, out ItemDrop.ItemData.SharedData disabledShared,
                            out string disabledPrefabName)
                        && RestoreMuckshakeFoodTweak(disabledShared))
                    {
                        Log?.LogInfo("[FenvoBex] Restored vanilla Muckshake health regen.");
                    }
                    return;
                }
                if (TryApplyMuckshakeFoodTweak(objectDb, out float previousRegen, out string resolvedPrefabName))
                {
                    Log?.LogInfo(
                        $"[FenvoBex] Updated Muckshake health regen on '{resolvedPrefabName}' from {previousRegen:0.#} to {MuckshakeHealthRegen:0.#}.");
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so an error here can't interrupt whatever
                // ObjectDB step called this.
                Log?.LogError($"[FenvoBex] Error while updating Muckshake food stats: {ex}");
            }
        }

        private static bool TryApplyMuckshakeFoodTweak(ObjectDB objectDb, out float previousHealthRegen, out string resolvedPrefabName)
        {
            previousHealthRegen = 0f;
            resolvedPrefabName = string.Empty;

            if (!TryGetMuckshakeSharedData(objectDb, out ItemDrop.ItemData.SharedData shared, out resolvedPrefabName))
            {
                // Warns and returns false when no prefab matches by alias or by scan. The previous
                // regen then stays 0.
                Log?.LogWarning($"[FenvoBex] Could not resolve the Muckshake prefab while applying food tweaks (tried {string.Join(", ", s_muckshakePrefabAliases)} and '$item_shocklatesmoothie').");
                return false;
            }

            return ApplyMuckshakeFoodTweak(shared, out previousHealthRegen);
        }

        private static bool TryGetMuckshakeSharedData(ObjectDB objectDb, out ItemDrop.ItemData.SharedData shared,
            out string resolvedPrefabName)
        {
            shared = null;
            resolvedPrefabName = string.Empty;

            if (objectDb == null)
                return false;

            // Known aliases are tried first as direct lookups. Only if none resolves does it scan
            // every item prefab and test each with the same matching rules.
            foreach (string prefabName in s_muckshakePrefabAliases)
            {
                GameObject prefab = objectDb.GetItemPrefab(prefabName);
                if (TryGetMuckshakeSharedData(prefab, out shared))
                {
                    resolvedPrefabName = CleanPrefabName(prefab.name);
                    return true;
                }
            }

            if (objectDb.m_items == null)
                return false;

            foreach (GameObject prefab in objectDb.m_items)
            {
                if (TryGetMuckshakeSharedData(prefab, out shared))
                {
                    resolvedPrefabName = CleanPrefabName(prefab.name);
                    return true;
                }
            }

            return false;
        }

        private static bool TryGetMuckshakeSharedData(GameObject prefab, out ItemDrop.ItemData.SharedData shared)
        {
            // Null at any step (no prefab, no ItemDrop, no item data) yields null shared data and
            // false.
            shared = prefab != null ? prefab.GetComponent<ItemDrop>()?.m_itemData?.m_shared : null;
            return shared != null && IsMuckshakeSharedData(shared, prefab);
        }

        private static bool ApplyMuckshakeFoodTweak(ItemDrop.ItemData.SharedData shared, out float previousHealthRegen)
        {
            previousHealthRegen = 0f;
            if (shared == null)
                return false;

            previousHealthRegen = shared.m_foodRegen;
            // Already at the target value means no change and false, so the caller logs nothing.
            if (Mathf.Approximately(previousHealthRegen, MuckshakeHealthRegen))
                return false;
            // The original is recorded only the first time for each SharedData object. A later
            // apply can't overwrite the original with the tweaked value.
            if (!s_vanillaMuckshakeRegen.ContainsKey(shared))
                s_vanillaMuckshakeRegen[shared] = shared.m_foodRegen;
            shared.m_foodRegen = MuckshakeHealthRegen;

            return true;
        }

        private static bool RestoreMuckshakeFoodTweak(ItemDrop.ItemData.SharedData shared)
        {
            // Restores only shared data with a recorded original that currently differs from it. A
            // true result means the value actually changed.
            if (shared == null || !s_vanillaMuckshakeRegen.TryGetValue(shared, out float regen)
                || Mathf.Approximately(shared.m_foodRegen, regen))
                return false;
            shared.m_foodRegen = regen;
            return true;
        }

        /// <summary>
        /// Brings the shared data of each Muckshake item in the inventory in line with the current
        /// setting.
        /// </summary>
        private static void RepairMuckshakeInventory(Inventory inventory)
        {
            if (inventory == null)
                return;

            foreach (ItemDrop.ItemData item in inventory.GetAllItems())
                NormalizeMuckshakeItem(item);
        }

        private static void NormalizeMuckshakeItem(ItemDrop.ItemData item)
        {
            bool tweakEnabled = IsFeatureEnabled(EnableMuckshakeFoodTweak, true);
            // When the tweak is off and nothing was ever recorded, there is nothing to restore, so
            // no item needs checking.
            if (!tweakEnabled && s_vanillaMuckshakeRegen.Count == 0)
                return;
            if (!IsMuckshakeItem(item))
                return;
            if (tweakEnabled)
            {
                ApplyMuckshakeFoodTweak(item.m_shared, out _);
                return;
            }
            RestoreMuckshakeFoodTweak(item.m_shared);
        }

        private static bool IsMuckshakeItem(ItemDrop.ItemData item)
        {
            return item != null && IsMuckshakeSharedData(item.m_shared, item.m_dropPrefab);
        }

        /// <summary>
        /// A match on the prefab name takes precedence. Otherwise the shared name must equal the
        /// name key or the legacy prefab name, ignoring case.
        /// </summary>
        private static bool IsMuckshakeSharedData(ItemDrop.ItemData.SharedData shared, GameObject prefab)
        {
            if (shared == null)
                return false;

            string prefabName = CleanPrefabName(prefab != null ? prefab.name : null);
            if (MatchesMuckshakePrefabName(prefabName))
                return true;

            return string.Equals(shared.m_name, MuckshakeNameKey, StringComparison.OrdinalIgnoreCase)
                || string.Equals(shared.m_name, MuckshakeLegacyPrefabName, StringComparison.OrdinalIgnoreCase);
        }

        private static bool MatchesMuckshakePrefabName(string prefabName)
        {
            if (string.IsNullOrWhiteSpace(prefabName))
                return false;

            foreach (string alias in s_muckshakePrefabAliases)
            {
                if (string.Equals(prefabName, alias, StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            // Names that aren't exact aliases still match if they contain both "shockl" and
            // "smoothie" in any case.
            return prefabName.IndexOf("shockl", StringComparison.OrdinalIgnoreCase) >= 0
                && prefabName.IndexOf("smoothie", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Shows a marker on each build-piece icon whose piece the player hasn't seen, pairing icon
        /// i with piece i. Icons beyond the piece list get their marker hidden.
        /// </summary>
        private static void RefreshNewBuildPieceMarkers(Hud hud, Player player, bool onlyIfChanged = false)
        {
            if (hud == null || player == null)
                return;

            if (!(s_hudPieceIconsField?.GetValue(hud) is IList icons))
                return;

            List<Piece> pieces = player.GetBuildPieces();
            if (pieces == null)
                return;

            bool enabled = IsFeatureEnabled(EnableBuildAndRecipeUnlockMarkers, true);
            // With onlyIfChanged, the refresh is skipped until the interval elapses, but only if
            // hud, player, piece list, both counts, the seen version and the setting all match the
            // last snapshot. Any change forces a refresh straight away.
            if (onlyIfChanged
                && Time.unscaledTime < s_nextBuildPieceMarkerRefresh
                && ReferenceEquals(hud, s_buildPieceMarkerHud)
                && ReferenceEquals(player, s_buildPieceMarkerPlayer)
                && ReferenceEquals(pieces, s_buildPieceMarkerPieces)
                && pieces.Count == s_buildPieceMarkerPieceCount
                && icons.Count == s_buildPieceMarkerIconCount
                && s_buildPieceSeenVersion == s_buildPieceMarkerSeenVersion
                && enabled == s_buildPieceMarkerEnabled)
                return;

            // The snapshot is taken before the loop, so the next throttled call compares against
            // this refresh.
            s_buildPieceMarkerHud = hud;
            s_buildPieceMarkerPlayer = player;
            s_buildPieceMarkerPieces = pieces;
            s_buildPieceMarkerPieceCount = pieces.Count;
            s_buildPieceMarkerIconCount = icons.Count;
            s_buildPieceMarkerSeenVersion = s_buildPieceSeenVersion;
            s_buildPieceMarkerEnabled = enabled;
            s_nextBuildPieceMarkerRefresh = Time.unscaledTime + BuildPieceMarkerRefreshInterval;

            for (int i = 0; i < icons.Count; i++)
            {
                GameObject iconObject = GetPieceIconObject(icons[i]);
                if (iconObject == null)
                    continue;

                bool visible = enabled && i < pieces.Count
                    && pieces[i] != null && !HasSeenBuildPiece(player, pieces[i]);
                // The marker is placed at a fixed offset of (-3, -1) with an 18×18 size on the
                // icon's anchor.
                SetNewUnlockMarkerVisible(GetMarkerAnchor(iconObject), hud.m_buildSelection, visible,
                    new Vector2(-3f, -1f), new Vector2(18f, 18f));
            }
        }

        /// <summary>
        /// Finds the icon's index by reference in the hud's icon list and returns the piece at the
        /// same index, using the pairing RefreshNewBuildPieceMarkers relies on. Returns null if the
        /// icon isn't found or has no matching piece.
        /// </summary>
        private static Piece GetBuildPieceForIcon(Hud hud, Player player, GameObject iconObject)
        {
            if (hud == null || player == null || iconObject == null)
                return null;
            if (!(s_hudPieceIconsField?.GetValue(hud) is IList icons))
                return null;

            List<Piece> pieces = player.GetBuildPieces();
            if (pieces == null)
                return null;

            for (int i = 0; i < icons.Count; i++)
            {
                if (ReferenceEquals(GetPieceIconObject(icons[i]), iconObject))
                    return i < pieces.Count ? pieces[i] : null;
            }
            return null;
        }
    }
}
