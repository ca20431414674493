/*
 * Uses Harmony patches to do three things. First, it tags fuel added to wood-burning fireplaces
 * with a fuel kind and keeps a queue of those kinds in the fire's ZDO so every client can colour
 * the flames. Second, it builds two extra hoes cloned from the vanilla hoe, adds their recipes,
 * and redirects inventory, equip and prefab lookups to them. Third, it strips drops and damage
 * text from objects destroyed by a hoe-clear hit. For fuel, the sending prefix rewrites an empty
 * RPC_AddFuel argument list, the owner's receive prefix and postfix wrap the handler, and
 * UpdateState repaints from the stored queue. Drop suppression pairs each Begin in a prefix with
 * an End in a finalizer and puts back any field it swapped.
 */
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.U2D;
using Object = UnityEngine.Object;
using UnityEngine.UI;

namespace FenvoBex;

public partial class FenvoBexPlugin : BaseUnityPlugin
{
    #region FireFuel_Wiring

    /// <summary>
    /// Carries owner-side state from the receive prefix to its postfix: the fire, the queue already
    /// reconciled to the pre-call fuel level, that level, and the kind decoded from the packet.
    /// </summary>
    private sealed class FuelReceipt
    {
        internal Fireplace Fire;
        internal FireFuel.FuelQueue Queue;
        /// <summary>
        /// Fuel level read before the original handler ran; the postfix credits only the rise above
        /// this value.
        /// </summary>
        internal float Before;
        internal FireFuel.WoodFuel Kind;
    }

    [HarmonyPatch(typeof(ZNetView), nameof(ZNetView.InvokeRPC), typeof(string), typeof(object[]))]
    private static class FireFuel_Send_Patch
    {
        /// <summary>
        /// Only an RPC_AddFuel call with an empty, non-null argument list is rewritten, so a call
        /// that already carries arguments goes out unchanged. Replacing the array through ref makes
        /// the original InvokeRPC send the marker and kind as two ints. A fire whose fuel item
        /// fails TryWoodFuel sends the plain call.
        /// </summary>
        private static void Prefix(ZNetView __instance, string method, ref object[] parameters)
        {
            if (method != "RPC_AddFuel" || parameters == null || parameters.Length != 0)
            {
                return;
            }

            Fireplace fire = __instance.GetComponent<Fireplace>();
            FireFuel.WoodFuel kind;
            if (fire != null && TryWoodFuel(fire.m_fuelItem, out kind))
            {
                // The kind is cast to int so the receiver can read it back with a second ReadInt
                // after the marker.
                parameters = new object[] { FireFuelPacketMarker, (int)kind };
            }
        }
    }

    [HarmonyPatch(typeof(ZNetView), nameof(ZNetView.HandleRoutedRPC))]
    private static class FireFuel_Receive_Patch
    {
        /// <summary>
        /// Computed once and compared with each routed call's method hash, so every other RPC
        /// leaves the prefix at the first check.
        /// </summary>
        private static readonly int AddFuelHash = StringExtensionMethods.GetStableHashCode("RPC_AddFuel");

        /// <summary>
        /// Acts only on the ZDO owner, the one peer that writes the queue back. __state stays null
        /// on every early exit, which makes the postfix a no-op.
        /// </summary>
        private static void Prefix(ZNetView __instance, ZRoutedRpc.RoutedRPCData rpcData, out FuelReceipt __state)
        {
            __state = null;
            if (rpcData.m_methodHash != AddFuelHash || !__instance.IsValid() || !__instance.IsOwner())
            {
                return;
            }

            Fireplace fire = __instance.GetComponent<Fireplace>();
            if (fire == null || !TryWoodFuel(fire.m_fuelItem, out _))
            {
                return;
            }

            FireFuel.WoodFuel kind = FireFuel.WoodFuel.Wood;
            ZPackage pkg = rpcData.m_parameters;
            // Saved so the finally block can rewind the package. The original handler then reads
            // the parameters from their start, whether or not they carried the marker.
            int readStart = pkg.GetPos();
            try
            {
                // Only treat an exact two-field packet carrying our marker as tagged; anything else
                // keeps the default kind. The read position is always restored.
                if (pkg.Size() - readStart == 8 && pkg.ReadInt() == FireFuelPacketMarker)
                {
                    // Values outside 0 to 2 are ignored and the kind stays Wood. For example, a
                    // raw 7 still records Wood.
                    int raw = pkg.ReadInt();
                    if (raw >= 0 && raw <= 2)
                    {
                        kind = (FireFuel.WoodFuel)raw;
                    }
                }
            }
            finally
            {
                pkg.SetPos(readStart);
            }
            ZDO zdo = __instance.GetZDO();
            // Reconciling before the handler runs aligns the queue with the current fuel level.
            // The postfix then measures the handler's change against that same baseline.
            float before = zdo.GetFloat(ZDOVars.s_fuel, 0f);
            FireFuel.FuelQueue queue = FireFuel.FuelQueue.Load(zdo.GetString(FireFuelQueueKey, ""));
            queue.Reconcile(before);

            __state = new FuelReceipt { Fire = fire, Queue = queue, Before = before, Kind = kind };
        }

        /// <summary>
        /// Credits only a rise in fuel. For example, Before 3.0 and after 4.0 adds 1.0 of the
        /// packet's kind. If the level did not rise, nothing is added, but the queue is still
        /// reconciled, saved if changed, and repainted.
        /// </summary>
        private static void Postfix(ZNetView __instance, FuelReceipt __state)
        {
            if (__state == null || !__instance.IsValid() || !__instance.IsOwner())
            {
                return;
            }

            ZDO zdo = __instance.GetZDO();
            float after = zdo.GetFloat(ZDOVars.s_fuel, 0f);
            if (after > __state.Before)
            {
                __state.Queue.Add(__state.Kind, after - __state.Before);
            }

            __state.Queue.Reconcile(after);
            // Comparing the serialized queue with the stored string means the ZDO is written only
            // when the queue actually differs.
            string written = __state.Queue.SaveForWorld();
            if (zdo.GetString(FireFuelQueueKey, "") != written)
            {
                zdo.Set(FireFuelQueueKey, written);
            }

            // Paints the fire using the queue's Burning kind, read after reconciliation.
            ApplyWoodFireColor(__state.Fire, __state.Queue.Burning);
        }
    }

    /// <summary>
    /// UpdateState runs on every client - including ones that join mid-burn and never saw a
    /// packet - so the queue lives in the ZDO and every client can repaint from it.
    /// </summary>
    [HarmonyPatch(typeof(Fireplace), "UpdateState")]
    private static class FireFuel_Update_Patch
    {
        /// <summary>
        /// Clients that are not the owner parse and reconcile a local copy only for painting. Only
        /// the owner stores the healed string.
        /// </summary>
        private static void Postfix(Fireplace __instance, ZNetView ___m_nview)
        {
            FireFuel.WoodFuel kind;
            if (___m_nview == null || !___m_nview.IsValid() || !TryWoodFuel(__instance.m_fuelItem, out kind))
            {
                return;
            }

            ZDO zdo = ___m_nview.GetZDO();
            string wire = zdo.GetString(FireFuelQueueKey, "");
            if (wire.Length == 0)
            {
                // An empty stored queue paints plain Wood without parsing anything or writing to
                // the ZDO.
                ApplyWoodFireColor(__instance, FireFuel.WoodFuel.Wood);
                return;
            }

            FireFuel.FuelQueue queue = FireFuel.FuelQueue.Load(wire);
            queue.Reconcile(zdo.GetFloat(ZDOVars.s_fuel, 0f));
            string healed = queue.SaveForWorld();
            // Compare against the raw wire so the ZDO is only rewritten when the stored queue changed.
            if (___m_nview.IsOwner() && wire != healed)
            {
                zdo.Set(FireFuelQueueKey, healed);
            }

            ApplyWoodFireColor(__instance, queue.Burning);
        }
    }

    [HarmonyPatch(typeof(Fireplace), nameof(Fireplace.UseItem))]
    private static class Fireplace_UseItem_AltFuel_Patch
    {
        /// <summary>
        /// When the fire burns wood fuel and the offered item's prefab is also a wood fuel,
        /// m_fuelItem is swapped to that prefab. The original UseItem then checks the offered item
        /// against it. __state keeps the fire's own fuel item for the finalizer.
        /// </summary>
        private static void Prefix(Fireplace __instance, ItemDrop.ItemData item, out ItemDrop __state)
        {
            __state = null;
            if (!IsFeatureEnabled(EnableAlternateFireFuel, true) ||
                !TryWoodFuel(__instance.m_fuelItem, out _) ||
                item?.m_dropPrefab == null)
            {
                return;
            }

            ItemDrop itemDrop = item.m_dropPrefab.GetComponent<ItemDrop>();
            if (!TryWoodFuel(itemDrop, out _))
            {
                return;
            }

            __state = __instance.m_fuelItem;
            // From here until the finalizer runs, the fireplace reports the offered item as its
            // fuel.
            __instance.m_fuelItem = itemDrop;
        }

        /// <summary>
        /// A finalizer runs even when UseItem throws, so the fire always gets its own fuel item
        /// back. A null state means no swap took place.
        /// </summary>
        private static void Finalizer(Fireplace __instance, ItemDrop __state)
        {
            if (__state != null)
            {
                __instance.m_fuelItem = __state;
            }
        }
    }
    #endregion FireFuel_Wiring

    #region CustomHoes_RuntimeRegistration

    [HarmonyPatch(typeof(ObjectDB), "Awake")]
    public static class ObjectDB_Awake_Patch
    {
        /// <summary>
        /// Exceptions are logged rather than rethrown, so a registration failure does not abort
        /// ObjectDB.Awake.
        /// </summary>
        private static void Postfix(ObjectDB __instance)
        {
            if (!IsFeatureEnabled(EnableCustomHoes, true))
            {
                return;
            }

            try
            {
                EnsureCustomHoeRegistrations(__instance);
            }
            catch (Exception ex)
            {
                Log?.LogError($"[FenvoBex] Error while registering custom hoe recipes: {ex}");
            }
        }

        private static void EnsureFlintHoeRegistered(ObjectDB objectDB)
        {
            EnsureCustomHoeRegistered(
                objectDB,
                FlintHoePrefab,
                FlintHoePrefabName,
                "Recipe_HoeFlint",
                "Flint",
                FlintHoeDisplayName);
        }

        private static void EnsureBronzeHoeRegistered(ObjectDB objectDB)
        {
            EnsureCustomHoeRegistered(
                objectDB,
                BronzeHoePrefab,
                BronzeHoePrefabName,
                "Recipe_HoeBronze",
                "Bronze",
                BronzeHoeDisplayName);
        }

        /// <summary>
        /// The order matters. Prefabs are built first because EnsureCustomHoeRegistered returns
        /// early on a null prefab, so recipes can only be added after the clones exist.
        /// </summary>
        internal static void EnsureCustomHoeRegistrations(ObjectDB objectDB)
        {
            if (!IsFeatureEnabled(EnableCustomHoes, true))
            {
                return;
            }

            EnsureCustomHoePrefabsAvailable(objectDB);
            EnsureFlintHoeRegistered(objectDB);
            EnsureBronzeHoeRegistered(objectDB);
            EnsureHoemmerRegistered(objectDB, ZNetScene.instance);
        }

        /// <summary>
        /// The stamina fields are passed by ref, so the costs computed for each hoe land in that
        /// hoe's static fields.
        /// </summary>
        internal static void EnsureCustomHoePrefabsAvailable(ObjectDB objectDB)
        {
            EnsureCustomHoePrefabAvailable(
                objectDB,
                ref FlintHoePrefab,
                FlintHoePrefabName,
                FlintHoeDisplayName,
                "A flint-edged hoe for wider roadwork and brush clearing.",
                ref FlintHoeBaseStaminaCost,
                ref FlintHoeExtraClearStaminaCost);

            EnsureCustomHoePrefabAvailable(
                objectDB,
                ref BronzeHoePrefab,
                BronzeHoePrefabName,
                BronzeHoeDisplayName,
                "A bronze hoe that clears more brush with each swing. Can also clear dead tree logs and stumps.",
                ref BronzeHoeBaseStaminaCost,
                ref BronzeHoeExtraClearStaminaCost);
        }

        /// <summary>
        /// With vanilla attack stamina S, the base cost is S × FlintHoeTerrainCostMultiplier and
        /// the extra cost is max(0, S × FlintHoeClearTotalCostMultiplier − base). For example, if
        /// those products were 10 and 7, the extra cost would clamp to 0 rather than −3. The method
        /// does nothing when the vanilla hoe or its ItemDrop is missing.
        /// </summary>
        private static void EnsureCustomHoePrefabAvailable(ObjectDB objectDB, ref GameObject customHoePrefab, string customHoePrefabName, string displayName, string description, ref float baseStaminaCost, ref float extraClearStaminaCost)
        {
            if (objectDB == null)
            {
                return;
            }

            GameObject hoePrefab = objectDB.GetItemPrefab(VanillaHoePrefabName);
            ItemDrop hoeDrop = hoePrefab?.GetComponent<ItemDrop>();
            if (hoePrefab == null || hoeDrop == null)
            {
                return;
            }

            RenameVanillaHoe(hoeDrop);

            // The clone is made only once. Later calls reuse the stored prefab and just reapply
            // its name, description, costs and piece table.
            if (customHoePrefab == null)
            {
                customHoePrefab = CreateDetachedCustomHoePrefab(hoePrefab, customHoePrefabName);
            }

            ItemDrop customHoeDrop = customHoePrefab.GetComponent<ItemDrop>();
            if (customHoeDrop == null)
            {
                Log?.LogWarning($"[FenvoBex] ItemDrop missing on {displayName} prefab.");
                return;
            }

            // Sets the clone's drop prefab to the clone itself, so the item data refers to the
            // custom prefab.
            customHoeDrop.m_itemData.m_dropPrefab = customHoePrefab;
            customHoeDrop.m_itemData.m_shared.m_name = displayName;
            customHoeDrop.m_itemData.m_shared.m_description = description;

            // Falls back to 5 when the vanilla hoe has no attack.
            float vanillaAttackStamina = hoeDrop.m_itemData.m_shared.m_attack?.m_attackStamina ?? 5f;
            baseStaminaCost = vanillaAttackStamina * FlintHoeTerrainCostMultiplier;
            extraClearStaminaCost = Mathf.Max(0f, vanillaAttackStamina * FlintHoeClearTotalCostMultiplier - baseStaminaCost);

            if (customHoeDrop.m_itemData.m_shared.m_attack != null)
            {
                // When the clone has no attack, the costs are still stored in the ref fields but
                // no attack is updated.
                customHoeDrop.m_itemData.m_shared.m_attack.m_attackStamina = baseStaminaCost;
            }

            EnsureDetachedClonedPieceTable(hoeDrop, customHoeDrop, customHoePrefabName + "_PieceTable");
        }

        /// <summary>
        /// Deactivating the original before Instantiate makes the clone start inactive, so Unity
        /// does not run Awake on its components. The original's active state is then restored. The
        /// clone stays inactive and marked DontDestroyOnLoad, so it outlives scene loads without
        /// appearing in the world.
        /// </summary>
        internal static GameObject CreateDetachedCustomHoePrefab(GameObject originalHoePrefab, string prefabName)
        {
            bool originalWasActive = originalHoePrefab.activeSelf;
            originalHoePrefab.SetActive(false);
            GameObject customHoeRoot = Object.Instantiate(originalHoePrefab);
            originalHoePrefab.SetActive(originalWasActive);

            customHoeRoot.name = prefabName;
            customHoeRoot.SetActive(false);
            Object.DontDestroyOnLoad(customHoeRoot);
            return customHoeRoot;
        }

        /// <summary>
        /// Returns the existing table when the custom item already holds one with the expected
        /// name, so repeated calls do not clone again. Otherwise it clones the vanilla hoe's table
        /// so changes to the custom table leave the vanilla one untouched. It returns null, leaving
        /// the custom item's field as it was, when the vanilla hoe has no table.
        /// </summary>
        internal static PieceTable EnsureDetachedClonedPieceTable(ItemDrop originalHoeItem, ItemDrop customHoeItem, string pieceTableName)
        {
            PieceTable existingPieceTable = customHoeItem.m_itemData?.m_shared?.m_buildPieces;
            if (existingPieceTable != null && existingPieceTable.gameObject != null && existingPieceTable.gameObject.name == pieceTableName)
            {
                return existingPieceTable;
            }

            PieceTable originalPieceTable = originalHoeItem.m_itemData?.m_shared?.m_buildPieces;
            if (originalPieceTable == null || originalPieceTable.gameObject == null)
            {
                return null;
            }

            GameObject pieceTableRoot = Object.Instantiate(originalPieceTable.gameObject);
            pieceTableRoot.name = pieceTableName;
            Object.DontDestroyOnLoad(pieceTableRoot);

            PieceTable clonedPieceTable = pieceTableRoot.GetComponent<PieceTable>();
            customHoeItem.m_itemData.m_shared.m_buildPieces = clonedPieceTable;
            return clonedPieceTable;
        }

        /// <summary>
        /// The prefab is added to m_items at most once. A single pass then finds the vanilla recipe
        /// and any existing custom recipe. A recipe counts as the custom one when its item's prefab
        /// name matches, or when its own name matches recipeName ignoring case; the last match
        /// wins.
        /// </summary>
        private static void EnsureCustomHoeRegistered(ObjectDB objectDB, GameObject customHoePrefab, string customHoePrefabName, string recipeName, string replacementRequirementPrefab, string displayName)
        {
            if (objectDB == null || objectDB.m_items == null || objectDB.m_recipes == null || customHoePrefab == null)
            {
                return;
            }

            GameObject hoePrefab = objectDB.GetItemPrefab(VanillaHoePrefabName);
            if (hoePrefab != null)
            {
                ItemDrop loadedVanillaHoeDrop = hoePrefab.GetComponent<ItemDrop>();
                if (loadedVanillaHoeDrop != null)
                {
                    RenameVanillaHoe(loadedVanillaHoeDrop);
                }
            }

            if (!objectDB.m_items.Contains(customHoePrefab))
            {
                objectDB.m_items.Add(customHoePrefab);
            }

            ItemDrop customHoeDrop = customHoePrefab.GetComponent<ItemDrop>();
            if (customHoeDrop == null)
            {
                return;
            }

            Recipe vanillaHoeRecipe = null;
            Recipe existingCustomHoeRecipe = null;
            foreach (Recipe recipe in objectDB.m_recipes)
            {
                if (recipe == null || recipe.m_item == null)
                {
                    continue;
                }

                string itemPrefabName = CleanPrefabName(recipe.m_item.name);
                if (itemPrefabName == VanillaHoePrefabName)
                {
                    vanillaHoeRecipe = recipe;
                }

                if (itemPrefabName == customHoePrefabName ||
                    string.Equals(recipe.name, recipeName, StringComparison.OrdinalIgnoreCase))
                {
                    existingCustomHoeRecipe = recipe;
                }
            }

            // Without a vanilla recipe to copy, the registers are still refreshed so the item
            // added above is picked up, but no recipe is created.
            if (vanillaHoeRecipe == null)
            {
                Log?.LogWarning($"[FenvoBex] Could not find the vanilla Hoe recipe to clone for {displayName}.");
                RefreshObjectDB(objectDB);
                return;
            }

            // A new recipe is cloned from the vanilla one and added only when none exists. The
            // fields below are overwritten on every call, so a rerun reapplies them.
            if (existingCustomHoeRecipe == null)
            {
                existingCustomHoeRecipe = Object.Instantiate(vanillaHoeRecipe);
                objectDB.m_recipes.Add(existingCustomHoeRecipe);
            }

            existingCustomHoeRecipe.name = recipeName;
            existingCustomHoeRecipe.m_item = customHoeDrop;
            existingCustomHoeRecipe.m_enabled = true;
            // Requirements are rebuilt from the vanilla recipe each time, not from the custom
            // recipe, so repeated calls do not compound the replacement.
            existingCustomHoeRecipe.m_resources = BuildCustomHoeRequirements(objectDB, vanillaHoeRecipe.m_resources, replacementRequirementPrefab);

            RefreshObjectDB(objectDB);
        }

        /// <summary>
        /// Copies each requirement into a new object so the vanilla recipe is never modified,
        /// skipping null entries and entries without an item. Any Stone requirement gets the
        /// replacement material. For example, Wood ×5 plus Stone ×2 with "Flint" becomes Wood ×5
        /// plus Flint ×2. If the replacement prefab cannot be found, Stone is kept.
        /// </summary>
        private static Piece.Requirement[] BuildCustomHoeRequirements(ObjectDB objectDB, Piece.Requirement[] sourceRequirements, string replacementRequirementPrefab)
        {
            if (sourceRequirements == null || sourceRequirements.Length == 0)
            {
                return Array.Empty<Piece.Requirement>();
            }

            List<Piece.Requirement> updatedRequirements = new List<Piece.Requirement>(sourceRequirements.Length);
            foreach (Piece.Requirement sourceRequirement in sourceRequirements)
            {
                if (sourceRequirement == null || sourceRequirement.m_resItem == null)
                {
                    continue;
                }

                Piece.Requirement clonedRequirement = new Piece.Requirement
                {
                    m_resItem = sourceRequirement.m_resItem,
                    m_amount = sourceRequirement.m_amount,
                    m_extraAmountOnlyOneIngredient = sourceRequirement.m_extraAmountOnlyOneIngredient,
                    m_amountPerLevel = sourceRequirement.m_amountPerLevel,
                    m_upgraderResource = sourceRequirement.m_upgraderResource,
                    m_recover = sourceRequirement.m_recover
                };

                if (string.Equals(CleanPrefabName(sourceRequirement.m_resItem.name), "Stone", StringComparison.OrdinalIgnoreCase))
                {
                    ItemDrop replacementItem = objectDB.GetItemPrefab(replacementRequirementPrefab)?.GetComponent<ItemDrop>();
                    if (replacementItem != null)
                    {
                        clonedRequirement.m_resItem = replacementItem;
                    }
                }

                updatedRequirements.Add(clonedRequirement);
            }

            return updatedRequirements.ToArray();
        }

        /// <summary>
        /// Looked up once by reflection. If no such method exists, RefreshObjectDB does nothing.
        /// </summary>
        private static readonly MethodInfo s_updateRegistersMethod =
            AccessTools.Method(typeof(ObjectDB), "UpdateRegisters");

        internal static void RefreshObjectDB(ObjectDB objectDB)
        {
            s_updateRegistersMethod?.Invoke(objectDB, null);
        }
    }

    [HarmonyPatch(typeof(ObjectDB), nameof(ObjectDB.CopyOtherDB))]
    public static class ObjectDB_CopyOtherDB_CustomHoeRegistration_Patch
    {
        /// <summary>
        /// Runs the same registration after the database copies another one. The prefabs stored
        /// earlier are reused rather than cloned again.
        /// </summary>
        private static void Postfix(ObjectDB __instance)
        {
            if (!IsFeatureEnabled(EnableCustomHoes, true))
            {
                return;
            }

            try
            {
                ObjectDB_Awake_Patch.EnsureCustomHoeRegistrations(__instance);
            }
            catch (Exception ex)
            {
                Log?.LogError($"[FenvoBex] Error while re-registering custom hoes after ObjectDB copy: {ex}");
            }
        }
    }

    [HarmonyPatch(typeof(Player), nameof(Player.OnSpawned))]
    public static class Player_OnSpawned_CustomHoeRepair_Patch
    {
        /// <summary>
        /// Only the local player's inventory is repaired. Errors are logged so spawning continues.
        /// </summary>
        private static void Postfix(Player __instance)
        {
            if (!IsFeatureEnabled(EnableCustomHoes, true))
            {
                return;
            }

            if (__instance != Player.m_localPlayer)
            {
                return;
            }

            try
            {
                RepairCustomItemInventory(__instance.GetInventory());
            }
            catch (Exception ex)
            {
                Log?.LogError($"[FenvoBex] Error while repairing custom hoe inventory items: {ex}");
            }
        }
    }

    [HarmonyPatch(typeof(Inventory), nameof(Inventory.Save))]
    public static class Inventory_Save_CustomHoeRepair_Patch
    {
        /// <summary>
        /// The prefix prepares the inventory and hands the returned state to the postfix, which
        /// restores it after the save. When the feature is off or preparation throws, the postfix
        /// receives null.
        /// </summary>
        private static void Prefix(Inventory __instance, out List<SavedCustomItemDropPrefabState> __state)
        {
            __state = null;

            if (!IsFeatureEnabled(EnableCustomHoes, true))
            {
                return;
            }

            try
            {
                __state = PrepareCustomItemInventoryForSave(__instance);
            }
            catch (Exception ex)
            {
                Log?.LogError($"[FenvoBex] Error while repairing custom hoes before inventory save: {ex}");
            }
        }

        private static void Postfix(List<SavedCustomItemDropPrefabState> __state)
        {
            RestoreCustomItemInventoryAfterSave(__state);
        }
    }

    [HarmonyPatch(typeof(Inventory), nameof(Inventory.AddItem), typeof(ItemDrop.ItemData))]
    public static class Inventory_AddItem_CustomHoeRepair_Patch
    {
        /// <summary>
        /// This patch and the next two apply the same normalization to each AddItem overload that
        /// takes an ItemData, so every one of these paths sees a normalized item.
        /// </summary>
        private static void Prefix(ItemDrop.ItemData item)
        {
            if (!IsFeatureEnabled(EnableCustomHoes, true))
            {
                return;
            }

            NormalizeCustomItem(item);
        }
    }

    [HarmonyPatch(typeof(Inventory), nameof(Inventory.AddItem), typeof(ItemDrop.ItemData), typeof(Vector2i))]
    public static class Inventory_AddItemAtPos_CustomHoeRepair_Patch
    {
        private static void Prefix(ItemDrop.ItemData item)
        {
            if (!IsFeatureEnabled(EnableCustomHoes, true))
            {
                return;
            }

            NormalizeCustomItem(item);
        }
    }

    [HarmonyPatch]
    public static class Inventory_AddItemToGrid_CustomHoeRepair_Patch
    {
        /// <summary>
        /// Resolved by explicit signature to pick the overload taking an item plus four int and
        /// bool arguments.
        /// </summary>
        private static System.Reflection.MethodBase TargetMethod()
        {
            return AccessTools.Method(typeof(Inventory), nameof(Inventory.AddItem), new[]
            {
                typeof(ItemDrop.ItemData),
                typeof(int),
                typeof(int),
                typeof(int),
                typeof(bool)
            });
        }

        private static void Prefix(ItemDrop.ItemData item)
        {
            if (!IsFeatureEnabled(EnableCustomHoes, true))
            {
                return;
            }

            NormalizeCustomItem(item);
        }
    }

    [HarmonyPatch]
    public static class Inventory_AddSerializedItem_CustomHoeAlias_Patch
    {
        private static System.Reflection.MethodBase TargetMethod()
        {
            return AccessTools.Method(typeof(Inventory), nameof(Inventory.AddItem), new[]
            {
                typeof(int), typeof(int), typeof(float), typeof(Vector2i), typeof(bool), typeof(int), typeof(int),
                typeof(long), typeof(string), typeof(Dictionary<string, string>), typeof(int), typeof(bool), typeof(bool), typeof(bool)
            });
        }

        /// <summary>
        /// When ObjectDB is missing or does not know the hash, the hash is matched against the
        /// stable hash of each custom definition's runtime prefab name. On a successful resolution,
        /// the hash is replaced with the runtime prefab's hash, so the original AddItem creates
        /// that prefab instead.
        /// </summary>
        private static void Prefix(ref int prefabHash, Dictionary<string, string> customData)
        {
            if (!IsFeatureEnabled(EnableCustomHoes, true))
            {
                return;
            }

            string sourcePrefabName = ObjectDB.instance?.GetItemPrefab(prefabHash)?.name;
            if (sourcePrefabName == null)
            {
                foreach (CustomItemDefinition definition in s_customItemDefinitions)
                {
                    if (StringExtensionMethods.GetStableHashCode(definition.RuntimePrefabName) == prefabHash)
                    {
                        sourcePrefabName = definition.RuntimePrefabName;
                        break;
                    }
                }
            }

            if (!TryResolveSerializedCustomItemRuntimePrefab(sourcePrefabName, customData, out string runtimePrefabName))
            {
                return;
            }

            prefabHash = StringExtensionMethods.GetStableHashCode(runtimePrefabName);
        }
    }

    [HarmonyPatch(
        typeof(Inventory),
        nameof(Inventory.AddItem),
        typeof(string), typeof(int), typeof(float), typeof(Vector2i), typeof(bool), typeof(int), typeof(int),
        typeof(long), typeof(string), typeof(Dictionary<string, string>), typeof(int), typeof(bool), typeof(bool), typeof(bool))]
    public static class Inventory_AddLegacySerializedItem_CustomHoeAlias_Patch
    {
        /// <summary>
        /// Handles the name-based overload by swapping the name for the resolved runtime prefab
        /// name. This patch does not check EnableCustomHoes.
        /// </summary>
        private static void Prefix(ref string name, Dictionary<string, string> customData)
        {
            if (TryResolveSerializedCustomItemRuntimePrefab(name, customData, out string runtimePrefabName))
            {
                name = runtimePrefabName;
            }
        }
    }

    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.EquipItem))]
    public static class Humanoid_EquipItem_CustomHoeRepair_Patch
    {
        /// <summary>
        /// Only items recognized as custom hoes are normalized before equipping.
        /// </summary>
        private static void Prefix(ItemDrop.ItemData item)
        {
            if (!IsFeatureEnabled(EnableCustomHoes, true))
            {
                return;
            }

            if (!IsCustomHoeItem(item))
            {
                return;
            }

            NormalizeCustomItem(item);
        }
    }

    [HarmonyPatch(typeof(ObjectDB), nameof(ObjectDB.GetItemPrefab), typeof(string))]
    public static class ObjectDB_GetItemPrefab_CustomHoeAlias_Patch
    {
        /// <summary>
        /// Returning false skips the original lookup and returns the resolved custom prefab. Names
        /// that do not resolve fall through to the normal lookup.
        /// </summary>
        private static bool Prefix(ObjectDB __instance, string name, ref GameObject __result)
        {
            if (!IsFeatureEnabled(EnableCustomHoes, true))
            {
                return true;
            }

            if (!TryResolveCustomItemPrefab(__instance, null, name, out GameObject resolvedPrefab))
            {
                return true;
            }

            __result = resolvedPrefab;
            return false;
        }
    }

    [HarmonyPatch]
    public static class ObjectDB_TryGetItemPrefab_CustomHoeAlias_Patch
    {
        private static System.Reflection.MethodBase TargetMethod()
        {
            return AccessTools.Method(typeof(ObjectDB), "TryGetItemPrefab", new[]
            {
                typeof(string),
                typeof(GameObject).MakeByRefType()
            });
        }

        /// <summary>
        /// There is no __instance here, so resolution uses ObjectDB.instance. __result is true only
        /// when a prefab was resolved.
        /// </summary>
        private static bool Prefix(string name, ref bool __result, ref GameObject prefab)
        {
            if (!IsFeatureEnabled(EnableCustomHoes, true))
            {
                return true;
            }

            if (!TryResolveCustomItemPrefab(ObjectDB.instance, null, name, out GameObject resolvedPrefab))
            {
                return true;
            }

            prefab = resolvedPrefab;
            __result = prefab != null;
            return false;
        }
    }
    #endregion CustomHoes_RuntimeRegistration

    #region HoeClearNoDrops
    [HarmonyPatch]
    private static class DamageText_ShowText_HoeClearSuppress_Patch
    {
        /// <summary>
        /// Yields every public instance overload named ShowText, so all of them share one
        /// suppression check.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<System.Reflection.MethodBase> TargetMethods()
        {
            foreach (System.Reflection.MethodInfo method in typeof(DamageText).GetMethods(
                         System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
            {
                if (method.Name == nameof(DamageText.ShowText))
                {
                    yield return method;
                }
            }
        }

        /// <summary>
        /// Text is skipped while the suppression depth is above zero, or until real time reaches
        /// the suppress-until mark, even after the depth has fallen back to zero.
        /// </summary>
        private static bool Prefix()
        {
            return s_hoeClearDamageTextSuppressDepth <= 0 &&
                Time.realtimeSinceStartup >= s_hoeClearDamageTextSuppressUntil;
        }
    }

    [HarmonyPatch(typeof(TreeBase), "RPC_Damage")]
    private static class TreeBase_RPCDamage_HoeClearNoDrops_Patch
    {
        /// <summary>
        /// Swaps in an empty drop table for a hoe-clear hit, so a tree destroyed during this RPC
        /// drops nothing. The original table is kept in __state.
        /// </summary>
        private static void Prefix(TreeBase __instance, HitData hit, out TreeBaseDropSuppressState __state)
        {
            __state = default;

            if (__instance == null || !IsHoeClearNoDropsHit(hit))
            {
                return;
            }

            __state = new TreeBaseDropSuppressState
            {
                Active = true,
                DropWhenDestroyed = __instance.m_dropWhenDestroyed
            };

            BeginHoeClearDropSuppress();
            __instance.m_dropWhenDestroyed = new DropTable();
        }

        /// <summary>
        /// Finalizers run even on exceptions, so the drop table is always put back. End is called
        /// only when the prefix called Begin, keeping the depth balanced.
        /// </summary>
        private static void Finalizer(TreeBase __instance, TreeBaseDropSuppressState __state)
        {
            if (!__state.Active)
            {
                return;
            }

            if (__instance != null)
            {
                __instance.m_dropWhenDestroyed = __state.DropWhenDestroyed;
            }

            EndHoeClearDropSuppress();
        }
    }

    [HarmonyPatch(typeof(TreeBase), "SpawnLog")]
    private static class TreeBase_SpawnLog_HoeClearNoDrops_Patch
    {
        /// <summary>
        /// Log spawning is skipped while drop suppression is active.
        /// </summary>
        private static bool Prefix()
        {
            return !ShouldSuppressHoeClearDrops();
        }
    }

    [HarmonyPatch(typeof(TreeLog), "Destroy")]
    private static class TreeLog_Destroy_HoeClearNoDrops_Patch
    {
        /// <summary>
        /// Suppression covers both the log's drop table and its sub-log prefab. Both are saved in
        /// __state so the finalizer can restore them.
        /// </summary>
        private static void Prefix(TreeLog __instance, HitData hitData, out TreeLogDropSuppressState __state)
        {
            __state = default;

            if (__instance == null || !IsHoeClearNoDropsHit(hitData))
            {
                return;
            }

            __state = new TreeLogDropSuppressState
            {
                Active = true,
                DropWhenDestroyed = __instance.m_dropWhenDestroyed,
                SubLogPrefab = __instance.m_subLogPrefab
            };

            BeginHoeClearDropSuppress();

            // If this log reaches zero health, Destroy() also decides whether to spawn a
            // leftover sub-log. Suppress both that and its drop table while the hoe caused it.
            __instance.m_dropWhenDestroyed = new DropTable();
            // A null prefab means no leftover sub-log can be chosen for this hit.
            __instance.m_subLogPrefab = null;
        }

        private static void Finalizer(TreeLog __instance, TreeLogDropSuppressState __state)
        {
            if (!__state.Active)
            {
                return;
            }

            if (__instance != null)
            {
                __instance.m_dropWhenDestroyed = __state.DropWhenDestroyed;
                __instance.m_subLogPrefab = __state.SubLogPrefab;
            }

            EndHoeClearDropSuppress();
        }
    }

    [HarmonyPatch(typeof(Destructible), "Destroy", typeof(HitData))]
    private static class Destructible_Destroy_HoeClearNoDrops_Patch
    {
        /// <summary>
        /// For a hoe-clear hit, clears the object spawned on destruction and keeps the original for
        /// the finalizer.
        /// </summary>
        private static void Prefix(Destructible __instance, HitData hit, out DestructibleDropSuppressState __state)
        {
            __state = default;

            if (__instance == null || !IsHoeClearNoDropsHit(hit))
            {
                return;
            }

            __state = new DestructibleDropSuppressState
            {
                Active = true,
                SpawnWhenDestroyed = __instance.m_spawnWhenDestroyed
            };

            BeginHoeClearDropSuppress();
            __instance.m_spawnWhenDestroyed = null;
        }

        private static void Finalizer(Destructible __instance, DestructibleDropSuppressState __state)
        {
            if (!__state.Active)
            {
                return;
            }

            if (__instance != null)
            {
                __instance.m_spawnWhenDestroyed = __state.SpawnWhenDestroyed;
            }

            EndHoeClearDropSuppress();
        }
    }

    [HarmonyPatch(typeof(WearNTear), nameof(WearNTear.Destroy), typeof(HitData), typeof(bool))]
    private static class WearNTear_Destroy_HoeClearNoDrops_Patch
    {
        /// <summary>
        /// Sets the original method's blockDrop argument to true, on top of starting the shared
        /// suppression.
        /// </summary>
        private static void Prefix(HitData hitData, ref bool blockDrop, out HoeClearDropSuppressState __state)
        {
            __state = default;

            if (!IsHoeClearNoDropsHit(hitData))
            {
                return;
            }

            __state = new HoeClearDropSuppressState { Active = true };
            BeginHoeClearDropSuppress();
            blockDrop = true;
        }

        private static void Finalizer(HoeClearDropSuppressState __state)
        {
            if (__state.Active)
            {
                EndHoeClearDropSuppress();
            }
        }
    }

    [HarmonyPatch(typeof(DropOnDestroyed), "OnDestroyed")]
    private static class DropOnDestroyed_OnDestroyed_HoeClearNoDrops_Patch
    {
        /// <summary>
        /// Destroy-time drops are skipped while drop suppression is active.
        /// </summary>
        private static bool Prefix()
        {
            return !ShouldSuppressHoeClearDrops();
        }
    }
    #endregion HoeClearNoDrops
}
