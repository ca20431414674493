/*
 * These xUnit tests build a small in-memory game world from a few shared prefabs and check what
 * the plugin does to it. They cover the flint and bronze hoes it registers and how they are stored
 * as the vanilla Hoe with an id in custom data, and the clear-brush pieces that remove bushes and
 * logs for stamina. They also cover the Hoemmer's extra build-menu tab and the removal of branches
 * and stones under a placed path or floor. Each test opens a World, which wakes ZNetScene and
 * ObjectDB over the prefabs and whose Dispose destroys what the test made and clears the
 * singletons. Config entries are changed only inside try/finally, so later tests see the defaults
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static FenvoBex.Tests.Reflect;

namespace FenvoBex.Tests
{
    public class HoeJobTests
    {
        // The game's prefabs, made once and kept under an inactive root as the game keeps its assets.
        private static readonly GameObject s_assets = Assets();
        /// <summary>
        /// Keyed by prefab name and never cleared, so the same prefab objects are reused by every
        /// World in every test; only their tracked clones are destroyed.
        /// </summary>
        private static readonly Dictionary<string, GameObject> s_prefabs = new Dictionary<string, GameObject>();

        [Fact]
        public void J12_HoesAreRegisteredAndAFlintHoeKeepsItsIdentityThroughSaveLoadDropAndPickup()
        {
            // The using declaration disposes the world at the end of the method, after all
            // asserts.
            using var world = new World();
            ObjectDB db = ObjectDB.instance;
            // The World constructor has just reset the hoe's name to "$item_hoe", so this name can
            // only come from the plugin changing the vanilla hoe.
            Assert.Equal("Stone Hoe", Shared("Hoe").m_name);
            // One row per custom hoe: its prefab, its recipe, the ore it needs besides Wood, and
            // the display name it must carry.
            foreach (var (prefab, recipe, ore, name) in new[] { ("HoeFlint", "Recipe_HoeFlint", "Flint", "Flint Hoe"), ("HoeBronze", "Recipe_HoeBronze", "Bronze", "Bronze Hoe") })
            {
                Recipe r = db.m_recipes.Single(x => x.name == recipe);
                Assert.Equal(prefab, r.m_item.name);
                // Resource order matters: Wood first, then the ore.
                Assert.Equal(new[] { "Wood", ore }, r.m_resources.Select(q => q.m_resItem.name));
                ItemDrop.ItemData.SharedData shared = db.GetItemPrefab(prefab).GetComponent<ItemDrop>().m_itemData.m_shared;
                Assert.Equal(name, shared.m_name);
                // The custom hoes cost 1 stamina per swing (checked to 3 decimals), while the
                // vanilla hoe keeps the 5 that Item gives it, as the check after the loop shows.
                Assert.Equal(1f, shared.m_attack.m_attackStamina, 3);
                Assert.Equal(prefab + "_PieceTable", shared.m_buildPieces.name);
                // Each custom hoe gets its own piece table named after its prefab, never the
                // vanilla hoe's table.
                Assert.NotSame(Shared("Hoe").m_buildPieces, shared.m_buildPieces);
            }
            Assert.Equal(5f, Shared("Hoe").m_attack.m_attackStamina);
            // TerrainPiece set this radius to 1.5 when the World was built; 3 shows the plugin
            // widened the vanilla path, and the CustomHoes-off test expects 1.5 again.
            Assert.Equal(3f, s_prefabs["path_v2"].GetComponent<TerrainOp>().m_settings.m_paintRadius);

            Player player = world.LocalPlayer();
            ItemDrop.ItemData flint = world.Give(player, "HoeFlint");
            // A flint hoe in the inventory is saved, and the package is then read twice: once by
            // hand, once by Inventory.Load.
            var pkg = new ZPackage();
            player.GetInventory().Save(pkg);
            // After saving, the live item still points at HoeFlint; only what was written to the
            // package differs.
            Assert.Equal("HoeFlint", flint.m_dropPrefab.name);
            pkg.SetPos(0);
            // Skips the leading int so the next read is the first stored string, which must be the
            // vanilla "Hoe" rather than "HoeFlint".
            pkg.ReadInt();
            Assert.Equal("Hoe", pkg.ReadString());
            var loaded = new Inventory();
            // Rewinds to the start so Load reads the whole package from the beginning.
            pkg.SetPos(0);
            loaded.Load(pkg);
            ItemDrop.ItemData reloaded = loaded.GetAllItems().Single();
            Assert.Equal("Flint Hoe", reloaded.m_shared.m_name);
            Assert.Equal("HoeFlint", reloaded.m_dropPrefab.name);
            // The id under "FenvoBex.CustomItemId" is what turns the stored "Hoe" back into the
            // flint hoe on load.
            Assert.Equal("fenvobex:hoe_flint", reloaded.m_customData["FenvoBex.CustomItemId"]);
            // A save that holds the surrogate's hash and the marker: read back through the hash overload.
            var marker = new Dictionary<string, string> { ["FenvoBex.CustomItemId"] = "fenvobex:hoe_flint" };
            // The hash overload gets the vanilla Hoe hash plus the marker and 50 durability; it
            // must resolve to HoeFlint and keep that durability.
            ItemDrop.ItemData byHash = loaded.AddItem("Hoe".GetStableHashCode(), 1, 50f, default(Vector2i), false, 1, 0, 0L, "", marker, 0, false, false, true);
            Assert.Equal("HoeFlint", byHash.m_dropPrefab.name);
            Assert.Equal(50f, byHash.m_durability);

            // Dropped, then the world is left and loaded again: the drop comes back from its ZDO.
            player.GetInventory().RemoveItem(flint);
            // Track puts the dropped object in the World's list so Dispose destroys it even if an
            // assert fails.
            ItemDrop dropped = world.Track(ItemDrop.DropItem(flint, 1, Vector3.one, Quaternion.identity).gameObject).GetComponent<ItemDrop>();
            // The object in the world is the vanilla Hoe; the flint identity lives only in the
            // item data it carries.
            Assert.Equal("Hoe", dropped.m_itemData.m_dropPrefab.name);
            ZDO zdo = dropped.GetComponent<ZNetView>().GetZDO();
            // Destroying the object leaves its ZDO behind, which is what Reload rebuilds from, as
            // a world loaded again would.
            UnityEngine.Object.DestroyImmediate(dropped.gameObject);
            dropped = world.Reload(zdo).GetComponent<ItemDrop>();
            Assert.Equal("Flint Hoe", dropped.m_itemData.m_shared.m_name);
            Assert.Equal("fenvobex:hoe_flint", dropped.m_itemData.m_customData["FenvoBex.CustomItemId"]);
            // Pickup must return true and leave one item in the inventory with both the flint name
            // and the flint drop prefab.
            Assert.True(player.Pickup(dropped.gameObject));
            ItemDrop.ItemData picked = player.GetInventory().GetAllItems().Single();
            Assert.Equal("Flint Hoe", picked.m_shared.m_name);
            Assert.Equal("HoeFlint", picked.m_dropPrefab.name);
        }

        [Fact]
        public void J12_AliasesResolveToTheCustomHoesAndWithCustomHoesOffTheVanillaHoeIsRestored()
        {
            using (var world = new World())
            {
                // Lower-case and underscored alias names must resolve to the custom prefabs
                // through ObjectDB and ZNetScene lookups alike.
                Assert.Equal("HoeFlint", ObjectDB.instance.GetItemPrefab("flinthoe").name);
                Assert.True(ObjectDB.instance.TryGetItemPrefab("bronze_hoe", out GameObject bronze));
                Assert.Equal("HoeBronze", bronze.name);
                Assert.Equal("Hoemmer", ZNetScene.instance.GetPrefab("hømmer").name);
                // The alias also has to appear among the scene's prefab names.
                Assert.Contains("flinthoe", ZNetScene.instance.GetPrefabNames());

                // A bronze hoe lying in the world as the vanilla surrogate, the marker in its ZDO.
                ItemDrop.ItemData item = s_prefabs["Hoe"].GetComponent<ItemDrop>().m_itemData.Clone();
                // Copies the vanilla hoe's item and marks it as a bronze hoe, the form a saved
                // custom hoe takes.
                item.m_customData["FenvoBex.CustomItemId"] = "fenvobex:hoe_bronze";
                // The ZDO carries the vanilla Hoe's hash, so only the marker written next can make
                // it a bronze hoe.
                ZDO zdo = ZDOMan.instance.CreateNewZDO(Vector3.zero, "Hoe".GetStableHashCode());
                ItemDrop.SaveToZDO(item, zdo);
                item = world.Reload(zdo).GetComponent<ItemDrop>().m_itemData;
                Assert.Equal("Bronze Hoe", item.m_shared.m_name);
                Assert.Equal("HoeBronze", item.m_dropPrefab.name);
            }

            // Bind on a section and key that are already bound returns the same entry, so this
            // changes the setting the plugin reads.
            ConfigEntry<bool> hoes = PluginHost.Plugin.Config.Bind("Features", "CustomHoes", true);
            // Set before the next World is built, because the plugin applies this feature while
            // ObjectDB wakes.
            hoes.Value = false;
            try
            {
                using (new World())
                {
                    // With the feature off, the reset made by the World constructor stands:
                    // vanilla name token and the 1.5 path radius.
                    Assert.Equal("$item_hoe", Shared("Hoe").m_name);
                    Assert.Equal(1.5f, s_prefabs["path_v2"].GetComponent<TerrainOp>().m_settings.m_paintRadius);
                    Assert.Null(ObjectDB.instance.GetItemPrefab("flinthoe"));
                    Assert.DoesNotContain(ObjectDB.instance.m_recipes, r => r.name == "Recipe_HoeFlint");
                }
            }
            finally
            {
                // Restored whatever the asserts did, since the plugin and its config outlive the
                // test.
                hoes.Value = true;
            }
        }

        [Fact]
        public void J13_TheFlintHoesClearBrushPathClearsABushWithoutDropsOrDamageNumbersAndChargesStamina()
        {
            using var world = new World();
            Player player = world.LocalPlayer();
            world.Equip(player, "HoeFlint");
            // A DamageText is added so any damage number would show up in its m_worldTexts list,
            // which must stay empty.
            DamageText damageText = world.Track(new GameObject("DamageText")).AddComponent<DamageText>();
            // A bush at x = 1 whose DropOnDestroyed drops exactly one Wood.
            Destructible bush = world.Brush("Bush01", 1f);
            // Read before placing so the cost of clearing can be checked as a difference.
            float stamina = player.GetStamina();

            Piece placed = world.Place(player, "path_v2_clear", Vector3.zero);
            // Steps the engine loop once so that whatever placement set in motion has run before
            // the asserts.
            EngineLoop.Step();

            // Unity's bool conversion on an object is false once it is destroyed, so this asserts
            // the bush is gone.
            Assert.False(bush);
            // A Wood drop would appear as "Wood(Clone)"; none may exist.
            Assert.Null(GameObject.Find("Wood(Clone)"));
            Assert.Empty(Get<List<float>>(damageText, "m_worldTexts"));
            // Clearing charges 1.5 stamina, more than the 1 per swing the flint hoe costs.
            Assert.Equal(stamina - 1.5f, player.GetStamina(), 3);
            // Place returns the prefab's Piece, so these are the names the plugin gave the
            // clear-brush piece itself.
            Assert.Equal("Pathen (Clear Brush)", placed.m_name);
            Assert.Equal("clear_path", placed.m_icon.name);
        }

        [Fact]
        public void J13_EachHoeClearsItsOwnRootsUpToItsCapAndNothingWithoutTheStamina()
        {
            // The bound default is 2; it is lowered to 1 only around the bronze placement and
            // restored in finally.
            ConfigEntry<int> bronzeCap = PluginHost.Plugin.Config.Bind("Tuning", "BronzeHoeClearTargetCap", 2);
            using var world = new World();
            Player player = world.LocalPlayer();
            world.Equip(player, "HoeFlint");
            // Each call makes a fresh row of targets on the x axis: a bush at 1, a log at 1.5, a
            // bush at 2.
            Func<Component[]> brush = () => new Component[] { world.Brush("Bush01", 1f), world.Log("FirTree_oldLog", 1.5f), world.Brush("Bush02", 2f) };

            Component[] flintTargets = brush();
            world.Place(player, "path_v2_clear", Vector3.zero);
            EngineLoop.Step();
            // The flint hoe clears only the bush at x = 1 and leaves the log and the farther bush.
            Assert.Equal(new[] { false, true, true }, flintTargets.Select(t => (bool)t));

            world.Equip(player, "HoeBronze");
            // Changed after the World is built, so the cap is read when the piece is placed, not
            // at startup.
            bronzeCap.Value = 1;
            try
            {
                world.Place(player, "mud_road_v2_clear", Vector3.zero);
                EngineLoop.Step();
                // With a cap of 1 the bronze hoe clears one more target, the log, and leaves the
                // bush at x = 2.
                Assert.Equal(new[] { false, false, true }, flintTargets.Select(t => (bool)t));
            }
            finally
            {
                bronzeCap.Value = 2;
            }

            // A MessageHud is added so the warning can be read from its m_centerMessage.
            MessageHud hud = world.Track(new GameObject("MessageHud")).AddComponent<MessageHud>();
            // Leaves exactly 1 stamina, less than the 1.5 a clear costs.
            player.UseStamina(player.GetStamina() - 1f);
            Component[] tiredTargets = brush();
            world.Place(player, "path_v2_clear", Vector3.zero);
            EngineLoop.Step();
            // A fresh row is made, and none of it may be cleared when stamina is short.
            Assert.All(tiredTargets, t => Assert.True(t));
            // Nothing is charged when the clear is refused.
            Assert.Equal(1f, player.GetStamina(), 3);
            Assert.Equal("Not enough stamina to clear brush.", Get<string>(hud, "m_centerMessage"));
        }

        [Fact]
        public void J13_AClearBrushTerrainOpSerialisesAsItsVanillaPiece()
        {
            using var world = new World();
            // Takes the clear-brush road piece from the flint hoe's own piece table.
            GameObject clear = ObjectDB.instance.GetItemPrefab("HoeFlint").GetComponent<ItemDrop>()
                .m_itemData.m_shared.m_buildPieces.m_pieces.Single(p => p.name == "mud_road_v2_clear");
            var pkg = new ZPackage();
            clear.GetComponent<TerrainOp>().m_settings.Serialize(pkg, clear);
            pkg.SetPos(0);
            Assert.Equal("mud_road_v2".GetStableHashCode(), pkg.ReadInt());
            // The clear variant writes only the vanilla piece's name hash, 4 bytes, and none of
            // its settings.
            Assert.Equal(4, pkg.Size());

            var plain = new ZPackage();
            s_prefabs["mud_road_v2"].GetComponent<TerrainOp>().m_settings.Serialize(plain, s_prefabs["mud_road_v2"]);
            // The vanilla piece writes more than the hash, so the two packages differ only because
            // of the clear variant.
            Assert.True(plain.Size() > 4);
        }

        [Fact]
        public void J14_TheHoemmerIsCraftableAndItsBuildMenuGetsTheHoeTabThatTheBuildKeyCyclesToAndCloses()
        {
            using var world = new World();
            Recipe recipe = ObjectDB.instance.m_recipes.Single(r => r.name == "Recipe_Hoemmer");
            Assert.Equal("Hoemmer", recipe.m_item.name);
            Assert.Equal("Hømmer", recipe.m_item.m_itemData.m_shared.m_name);
            Assert.Equal("hoemmer", recipe.m_item.m_itemData.m_shared.m_icons[0].name);
            // Resources are compared in order as (name, amount) pairs: 5 Wood, then 2 Iron.
            Assert.Equal(new[] { ("Wood", 5), ("Iron", 2) }, recipe.m_resources.Select(r => (r.m_resItem.name, r.m_amount)));
            Player player = world.LocalPlayer();
            // No placement cost, so equipping and the build menu are not limited by materials.
            player.SetNoPlacementCost(true);
            world.Equip(player, "Hoemmer");
            BuildUi ui = world.BuildMenu();

            ui.OpenBuildMenu();
            // BuildMenu made two category tabs, so the hoe tab the plugin adds is the last and
            // third.
            Button hoeTab = ui.m_tabButtons.Last();
            Assert.Equal("FenvoBex_HoeTab", hoeTab.name);
            Assert.Equal(3, ui.m_pieceLists.Count);
            hoeTab.onClick.Invoke();
            var bronzePieces = ObjectDB.instance.GetItemPrefab("HoeBronze").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces.m_pieces;
            Assert.Contains("path_v2_clear", ShownPieces(ui));
            // The hoe tab shows the bronze hoe's pieces in table order, minus the ground torch.
            Assert.Equal(bronzePieces.Select(p => p.name).Where(n => n != "piece_groundtorch_wood_hoe"), ShownPieces(ui));

            // Starting from the first tab, one build-key press jumps to the hoe tab (index 2) and
            // keeps the menu open; a second press closes it.
            ui.SelectPieceList(0);
            ZInput.AddButton("BuildMenu", KeyCode.Tab);
            PressKey(KeyCode.Tab);
            Assert.True(ui.gameObject.activeSelf);
            Assert.Equal(2, Get<int>(ui, "m_currentPieceList"));
            PressKey(KeyCode.Tab);
            Assert.False(ui.gameObject.activeSelf);
        }

        [Fact]
        public void J14_EnteringTheHoeTabClearsTheSearchAndAnotherToolsMenuHasNoHoeTab()
        {
            using var world = new World();
            Player player = world.LocalPlayer();
            player.SetNoPlacementCost(true);
            world.Equip(player, "Hoemmer");
            BuildUi ui = world.BuildMenu();
            ui.OpenBuildMenu();
            ui.m_searchField.text = "path";
            ui.SelectPieceList(1);
            // Switching between ordinary tabs keeps the search text.
            Assert.Equal("path", ui.m_searchField.text);
            ui.m_tabButtons.Last().onClick.Invoke();
            // Entering the hoe tab empties the search, so no filter hides its pieces.
            Assert.Equal("", ui.m_searchField.text);
            Hud.CloseBuildUi();

            world.Equip(player, "Hammer");
            ui.OpenBuildMenu();
            // With the Hammer equipped the menu keeps only its two category tabs, and no hoe tab
            // is added.
            Assert.Equal(2, ui.m_pieceLists.Count);
            Assert.DoesNotContain(ui.m_tabButtons, b => b.name == "FenvoBex_HoeTab");
            Assert.Equal(0, Get<int>(ui, "m_currentPieceList"));
            // Only Building pieces of the Hammer table show on the first tab, which here is the
            // single wood_floor.
            Assert.Equal(new[] { "wood_floor" }, ShownPieces(ui));
        }

        [Fact]
        public void J18_LayingAPathOrPlacingAFloorRemovesTheBranchesAndStonesUnderItOnly()
        {
            using var world = new World();
            Player player = world.LocalPlayer();
            player.SetNoPlacementCost(true);
            // Under the path at the origin: a branch at (1, 0) and a stone at (2, 1).
            ZNetView[] underPath = { world.Pickup("Pickable_Branch", 1f, 0f), world.Pickup("Pickable_Stone", 2f, 1f) };
            // Kept: flint at (1, 1) even though it is close to the path, a branch at (5, 0) beyond
            // the path, and a stone at (11.5, 0) beyond the floor's radius-1 collider at x = 10.
            ZNetView[] kept = { world.Pickup("Pickable_Flint", 1f, 1f), world.Pickup("Pickable_Branch", 5f, 0f), world.Pickup("Pickable_Stone", 11.5f, 0f) };
            // A stone half a unit from the floor's center, inside its collider.
            ZNetView underFloor = world.Pickup("Pickable_Stone", 10f, 0.5f);

            // The GameObject overload places the vanilla prefabs directly rather than taking them
            // from a tool's piece table.
            world.Place(player, s_prefabs["path_v2"], Vector3.zero);
            world.Place(player, s_prefabs["wood_floor"], new Vector3(10f, 0f, 0f));
            EngineLoop.Step();

            Assert.All(underPath.Append(underFloor), view => Assert.False(view));
            // Kept views must both still exist and still be valid.
            Assert.All(kept, view => Assert.True(view && view.IsValid()));
        }

        [Fact]
        public void J18_WithGroundPickupClearingOffNothingIsRemoved()
        {
            ConfigEntry<bool> clearing = PluginHost.Plugin.Config.Bind("Features", "GroundPickupClearing", true);
            using var world = new World();
            Player player = world.LocalPlayer();
            player.SetNoPlacementCost(true);
            ZNetView[] views = { world.Pickup("Pickable_Branch", 1f, 0f), world.Pickup("Pickable_Stone", 10f, 0.5f) };
            // Turned off after the World is built but before placement, so the plugin checks it at
            // placement time.
            clearing.Value = false;
            try
            {
                world.Place(player, s_prefabs["path_v2"], Vector3.zero);
                world.Place(player, s_prefabs["wood_floor"], new Vector3(10f, 0f, 0f));
                EngineLoop.Step();
            }
            finally
            {
                clearing.Value = true;
            }

            // Both pickables that the previous test saw removed must survive with the feature off.
            Assert.All(views, view => Assert.True(view && view.IsValid()));
        }

        /// <summary>
        /// Holds the key down for exactly one engine step, then releases it, so it counts as one
        /// press.
        /// </summary>
        private static void PressKey(KeyCode key)
        {
            Input.SetKey(key, true);
            EngineLoop.Step();
            Input.SetKey(key, false);
        }

        /// <summary>
        /// Only active piece buttons count as shown, giving the piece names in button order.
        /// </summary>
        private static string[] ShownPieces(BuildUi ui) =>
            Get<List<BuildUiPieceButton>>(ui, "m_pieceButtons").Where(b => b.gameObject.activeSelf).Select(b => b.Piece.name).ToArray();

        /// The game's own build-menu tab: the available pieces of one category.
        private sealed class CategoryList : IPieceList
        {
            /// <summary>
            /// The one category whose pieces this tab lists; the tab has no tags, and the tag id
            /// passed in is ignored.
            /// </summary>
            private readonly Piece.PieceCategory m_category;
            public CategoryList(Piece.PieceCategory category) { m_category = category; }
            public string DisplayName => m_category.ToString();
            public bool ShowTags => false;
            public bool CanCustomizeTags => false;
            public int TagCount => 0;
            public int TagSeparatorIndex => -1;
            public string GetTagDisplayName(int index) => "";
            public int GetTagIdByIndex(int index) => -1;
            public void UpdateAvailableTags(PieceTable table) { }
            public void GetAvailablePiecesWithTag(int tagId, PieceTable table, IList<Piece> resultOut)
            {
                // Filters the table's available pieces, not its full m_pieces list, and appends to
                // resultOut without clearing it.
                foreach (Piece piece in table.m_availablePieces.Where(p => p.m_category == m_category)) resultOut.Add(piece);
            }
        }

        /// <summary>
        /// Reads shared data straight from the cached prefab, not through ObjectDB.
        /// </summary>
        private static ItemDrop.ItemData.SharedData Shared(string prefab) => s_prefabs[prefab].GetComponent<ItemDrop>().m_itemData.m_shared;

        private static GameObject Assets()
        {
            // Created inactive so prefabs parented under it stay dormant.
            var root = new GameObject("_GameAssets");
            root.SetActive(false);
            return root;
        }

        private static GameObject Prefab(string name, params Type[] components)
        {
            // Returns the cached object as is; components are added only the first time, so later
            // calls with other types add nothing.
            if (s_prefabs.TryGetValue(name, out GameObject existing)) return existing;
            var go = new GameObject(name);
            // worldPositionStays false keeps the prefab's local transform at its defaults under
            // the root.
            go.transform.SetParent(s_assets.transform, false);
            foreach (Type type in components) go.AddComponent(type);
            s_prefabs[name] = go;
            return go;
        }

        /// <summary>
        /// Called by every World constructor on the cached prefab, so name, piece table and stamina
        /// are reset to these values before the plugin runs again.
        /// </summary>
        private static ItemDrop Item(string name, string token, PieceTable table = null, float stamina = 5f)
        {
            ItemDrop drop = Prefab(name, typeof(ZNetView), typeof(ItemDrop)).GetComponent<ItemDrop>();
            drop.m_itemData.m_shared.m_name = token;
            drop.m_itemData.m_shared.m_buildPieces = table;
            drop.m_itemData.m_shared.m_attack.m_attackStamina = stamina;
            // The item's drop prefab is its own prefab, as for the vanilla items.
            drop.m_itemData.m_dropPrefab = drop.gameObject;
            return drop;
        }

        private static PieceTable Table(string name, params GameObject[] pieces)
        {
            PieceTable table = Prefab(name, typeof(PieceTable)).GetComponent<PieceTable>();
            // Replaces the table's piece list on every call, so plugin additions from an earlier
            // world do not carry over.
            table.m_pieces = pieces.ToList();
            return table;
        }

        private static GameObject TerrainPiece(string name, string token, float radius)
        {
            GameObject go = Prefab(name, typeof(Piece), typeof(TerrainOp));
            go.GetComponent<Piece>().m_name = token;
            TerrainOp.Settings s = go.GetComponent<TerrainOp>().m_settings;
            // All four radii get the same value, so each World starts with path_v2 at 1.5 and
            // mud_road_v2 at 3.
            s.m_levelRadius = s.m_raiseRadius = s.m_smoothRadius = s.m_paintRadius = radius;
            return go;
        }

        private static Recipe Recipe(string name, ItemDrop item, params (ItemDrop res, int amount)[] resources)
        {
            Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.name = name;
            recipe.m_item = item;
            // Requirement order follows the argument order, which the recipe asserts compare
            // against.
            recipe.m_resources = resources.Select(r => new Piece.Requirement { m_resItem = r.res, m_amount = r.amount }).ToArray();
            return recipe;
        }

        /// The stand-in game around one test: ZNetScene and ObjectDB awake over the game's prefabs, the way
        /// the game starts a world; Dispose takes every singleton and object of the test down again.
        private sealed class World : IDisposable
        {
            private readonly List<GameObject> m_objects = new List<GameObject>();

            public World()
            {
                // The plugin must already be loaded by the host, since the world relies on it to
                // patch the game as it wakes.
                Assert.NotNull(PluginHost.Plugin);
                GameObject path = TerrainPiece("path_v2", "$piece_path", 1.5f);
                GameObject level = TerrainPiece("mud_road_v2", "$piece_mud_road", 3f);
                GameObject floor = Prefab("wood_floor", typeof(ZNetView), typeof(Piece), typeof(WearNTear), typeof(SphereCollider));
                floor.GetComponent<Piece>().m_category = Piece.PieceCategory.Building;
                floor.GetComponent<SphereCollider>().radius = 1f;
                ItemDrop wood = Item("Wood", "$item_wood"), stone = Item("Stone", "$item_stone"), flint = Item("Flint", "$item_flint");
                ItemDrop bronze = Item("Bronze", "$item_bronze"), iron = Item("Iron", "$item_iron");
                ItemDrop hoe = Item("Hoe", "$item_hoe", Table("_HoePieceTable", path, level));
                ItemDrop hammer = Item("Hammer", "$item_hammer", Table("_HammerPieceTable", floor));
                Prefab("forge", typeof(CraftingStation));
                var items = new[] { wood, stone, flint, bronze, iron, hoe, hammer }.Select(i => i.gameObject).ToList();

                // Dispose clears ZDOMan.instance, so a fresh ZDOMan exists for every world.
                new ZDOMan(1L);
                // Created inactive so ZNetScene does not wake until its prefab list is filled;
                // activating it wakes it.
                ZNetScene scene = Create<ZNetScene>("_ZNetScene");
                scene.m_prefabs = items.Concat(new[] { path, level, floor, s_prefabs["forge"] }).ToList();
                scene.gameObject.SetActive(true);
                // ObjectDB wakes after the scene, once its items and recipes are set.
                ObjectDB db = Create<ObjectDB>("_ObjectDB");
                db.m_items = items;
                db.m_recipes = new List<Recipe>
                {
                    Recipe("Recipe_Hoe", hoe, (wood, 5), (stone, 2)),
                    Recipe("Recipe_Hammer", hammer, (wood, 3), (stone, 2)),
                };
                // The Hammer recipe needs the forge; the Hoe recipe needs no station.
                db.m_recipes[1].m_craftingStation = s_prefabs["forge"].GetComponent<CraftingStation>();
                db.gameObject.SetActive(true);
            }

            /// <summary>
            /// Objects made here are tracked and start inactive so fields can be set before they
            /// wake.
            /// </summary>
            private T Create<T>(string name) where T : Component
            {
                var go = new GameObject(name);
                go.SetActive(false);
                m_objects.Add(go);
                return go.AddComponent<T>();
            }

            /// <summary>
            /// Returns the same object so tracking can be chained onto creation.
            /// </summary>
            public GameObject Track(GameObject go)
            {
                m_objects.Add(go);
                return go;
            }

            /// Brings an object back from its ZDO, as a world loaded again does.
            public GameObject Reload(ZDO zdo) => Track((GameObject)Call(ZNetScene.instance, "CreateObject", zdo));

            public Player LocalPlayer()
            {
                Player player = Track(new GameObject("Player")).AddComponent<Player>();
                // Dispose clears Player.m_localPlayer again at the end of the world.
                player.SetPlayerID(7L, "Tester");
                player.OnSpawned(false);
                return player;
            }

            public ItemDrop.ItemData Give(Player player, string prefab)
            {
                GameObject go = ObjectDB.instance.GetItemPrefab(prefab);
                // A clone of the prefab's item data with its drop prefab set to the prefab, so the
                // inventory gets its own item.
                ItemDrop.ItemData item = go.GetComponent<ItemDrop>().m_itemData.Clone();
                item.m_dropPrefab = go;
                player.GetInventory().AddItem(item);
                return item;
            }

            public void Equip(Player player, string prefab)
            {
                ItemDrop.ItemData item = Give(player, prefab);
                // Fails the test at once if the player cannot equip the item.
                Assert.True(player.EquipItem(item));
            }

            public Destructible Brush(string name, float x)
            {
                GameObject go = Target(name, x);
                Destructible destructible = go.AddComponent<Destructible>();
                DropOnDestroyed drops = go.AddComponent<DropOnDestroyed>();
                // Exactly one Wood (min and max 1), so any drop shows up as a single
                // "Wood(Clone)".
                drops.m_dropWhenDestroyed.m_drops.Add(new DropTable.DropData { m_item = s_prefabs["Wood"], m_stackMin = 1, m_stackMax = 1, m_weight = 1f });
                return destructible;
            }

            public TreeLog Log(string name, float x) => Target(name, x).AddComponent<TreeLog>();

            /// <summary>
            /// Every target sits on the x axis at height 0 with a default SphereCollider.
            /// </summary>
            private GameObject Target(string name, float x)
            {
                GameObject go = Track(new GameObject(name));
                go.transform.position = new Vector3(x, 0f, 0f);
                go.AddComponent<SphereCollider>();
                return go;
            }

            public ZNetView Pickup(string name, float x, float z)
            {
                GameObject go = Track(new GameObject(name));
                go.transform.position = new Vector3(x, 0f, z);
                // A ZNetView and Pickable on an object named after the pickable kind, at (x, 0,
                // z).
                ZNetView view = go.AddComponent<ZNetView>();
                go.AddComponent<Pickable>();
                return view;
            }

            /// Places a piece from the equipped tool's table where the placement ghost stands, as the game does on a click.
            public Piece Place(Player player, string piece, Vector3 at) =>
                Place(player, player.GetBuildTool().m_pieces.Single(p => p.name == piece), at);

            public Piece Place(Player player, GameObject piece, Vector3 at)
            {
                GameObject ghost = Track(new GameObject("PlacementGhost"));
                ghost.transform.position = at;
                // Sets the private placement ghost through reflection, so placement happens where
                // the ghost stands.
                typeof(Player).GetField("m_placementGhost", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(player, ghost);
                // Calls the private TryPlacePiece and fails the test unless it returns true.
                Assert.True((bool)typeof(Player).GetMethod("TryPlacePiece", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(player, new object[] { piece.GetComponent<Piece>() }));
                // Tracks the first object found by the clone's name so Dispose removes it.
                Track(GameObject.Find(piece.name + "(Clone)"));
                // Returns the prefab's Piece, not the placed clone's.
                return piece.GetComponent<Piece>();
            }

            public BuildUi BuildMenu()
            {
                BuildUi ui = Track(new GameObject("BuildUi", typeof(RectTransform))).AddComponent<BuildUi>();
                ui.m_tabContainer = new GameObject("Tabs", typeof(RectTransform)).GetComponent<RectTransform>();
                ui.m_tabContainer.SetParent(ui.transform, false);
                ui.m_tabHandler = ui.gameObject.AddComponent<TabHandler>();
                ui.m_searchField = ui.gameObject.AddComponent<GUIFramework.GuiInputField>();
                // Two category tabs, Building then Misc, each with a button, a TabHandler tab and
                // a CategoryList at matching indices.
                foreach (Piece.PieceCategory category in new[] { Piece.PieceCategory.Building, Piece.PieceCategory.Misc })
                {
                    Button tab = new GameObject(category.ToString(), typeof(RectTransform)).AddComponent<Button>();
                    tab.transform.SetParent(ui.m_tabContainer, false);
                    ui.m_tabButtons.Add(tab);
                    ui.m_tabHandler.m_tabs.Add(new TabHandler.Tab { m_button = tab });
                    ui.m_pieceLists.Add(new CategoryList(category));
                }
                // Left inactive, so the build key must open it and close it again.
                ui.gameObject.SetActive(false);
                return ui;
            }

            public void Dispose()
            {
                // Only tracked objects are destroyed; cached prefabs stay for the next world.
                foreach (GameObject go in m_objects) UnityEngine.Object.DestroyImmediate(go);
                // ObjectDB's static instance field is private, so it is cleared through
                // reflection.
                typeof(ObjectDB).GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
                ZDOMan.instance = null;
                Player.m_localPlayer = null;
            }
        }
    }
}
