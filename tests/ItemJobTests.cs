// Jobs J28 (ammo batch recipes), J29 (Headdress of the Bear recipe), J30 (Muckshake and Pulled Bear food tweaks),
// J31 (Dverger circlet as a utility item) and J32 (faster potion drinking), driven through the loaded plugin and the
// stand-in game; then the rules those jobs name.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using SharedData = ItemDrop.ItemData.SharedData;
using static FenvoBex.Tests.Reflect;

namespace FenvoBex.Tests
{
    /// <summary>
    /// Checks the plugin's item tweaks by building item prefabs, recipes, players and bodies on
    /// throwaway game objects, waking an ObjectDB over them, and reading back what the patched game
    /// code changed. Item memoizes prefabs by name, so every recipe input, recipe output and copied
    /// item ends up in m_items, and each AwakeDb hands that whole set to a fresh ObjectDB. A test
    /// switches a tweak off and wakes another database, often one that copies the first through
    /// CopyOtherDB, to show that the game values come back. Dispose turns every toggle back on and
    /// clears the static ObjectDB instance and the local player, since those outlive each test
    /// instance.
    /// </summary>
    public class ItemJobTests : IDisposable
    {
        /// <summary>
        /// Every object created through Track, destroyed in Dispose.
        /// </summary>
        private readonly List<GameObject> m_objects = new List<GameObject>();
        /// <summary>
        /// Prefabs by name; the values become the item list of every ObjectDB the test wakes.
        /// </summary>
        private readonly Dictionary<string, ItemDrop> m_items = new Dictionary<string, ItemDrop>();

        [Fact]
        public void AmmoRecipesCraftAHundredWithCommonInputsTimesFiveAndComeBackWhenSwitchedOff()
        {
            // Each recipe starts at an output of 20 with Wood 8 and Feathers 2, next to the metal
            // or gland inputs the tweak must leave alone.
            Recipe[] recipes =
            {
                Recipe("Recipe_ArrowBronze", "ArrowBronze", 20, ("Wood", 8), ("Bronze", 1), ("Feathers", 2)),
                Recipe("Recipe_ArrowIron", "ArrowIron", 20, ("Wood", 8), ("Iron", 1), ("Feathers", 2)),
                Recipe("Recipe_ArrowSilver", "ArrowSilver", 20, ("Wood", 8), ("Silver", 1), ("Feathers", 2)),
                Recipe("Recipe_ArrowFrost", "ArrowFrost", 20, ("Wood", 8), ("Obsidian", 4), ("Feathers", 2), ("FreezeGland", 1)),
                Recipe("Recipe_BoltIron", "BoltIron", 20, ("Wood", 8), ("Iron", 1), ("Feathers", 2)),
                Recipe("Recipe_BoltBlackmetal", "BoltBlackmetal", 20, ("BlackMetal", 2), ("Wood", 8), ("Feathers", 2)),
            };
            // Captured as text before waking, so the later comparison sees the amounts the recipes
            // started with.
            string[] vanilla = recipes.Select(Describe).ToArray();
            ObjectDB db = AwakeDb(recipes);

            // Output goes from 20 to 100, and Wood, Feathers and Obsidian go times five (8 to 40,
            // 2 to 10, 4 to 20), while Bronze, Iron, Silver, FreezeGland and BlackMetal keep their
            // amounts.
            Assert.Equal(new[]
            {
                "100: Wood 40, Bronze 1, Feathers 10",
                "100: Wood 40, Iron 1, Feathers 10",
                "100: Wood 40, Silver 1, Feathers 10",
                "100: Wood 40, Obsidian 20, Feathers 10, FreezeGland 1",
                "100: Wood 40, Iron 1, Feathers 10",
                "100: BlackMetal 2, Wood 40, Feathers 10",
            }, recipes.Select(Describe));

            // With the toggle off, a new database that copies the tweaked one must put every
            // recipe back to its captured text.
            FenvoBexPlugin.EnableAmmoRecipeBatchTweaks.Value = false;
            AwakeDb().CopyOtherDB(db);
            Assert.Equal(vanilla, recipes.Select(Describe));
        }

        [Fact]
        public void AmmoTweakMatchesARenamedRecipeByItsOutputLeavesOtherInputsAndRecipesAloneAndDoesNotCompound()
        {
            // Its name matches no listed recipe, so only its output, ArrowIron, can select it;
            // Resin is not one of the multiplied inputs and must stay at 3.
            Recipe renamed = Recipe("Recipe_ArrowIron_Custom", "ArrowIron", 20, ("Wood", 8), ("Iron", 1), ("Feathers", 2), ("Resin", 3));
            Recipe other = Recipe("Recipe_ArrowFlint", "ArrowFlint", 20, ("Wood", 8), ("Flint", 2), ("Feathers", 2));
            ObjectDB db = AwakeDb(renamed, other);
            // Waking a second database over the same recipes must not multiply again, so Wood
            // stays at 40 rather than becoming 200.
            AwakeDb().CopyOtherDB(db);

            Assert.Equal("100: Wood 40, Iron 1, Feathers 10, Resin 3", Describe(renamed));
            // ArrowFlint is not a tweaked output and stays exactly as built.
            Assert.Equal("20: Wood 8, Flint 2, Feathers 2", Describe(other));
        }

        [Fact]
        public void BearHeaddressLosesTheTrophyTakesBoneFragmentsAndLeatherScrapsAndIsRestoredWhenSwitchedOff()
        {
            // BoneFragments is named only by the tweak and not by the recipe, so it is registered
            // here to be in the list the database wakes over.
            Item("BoneFragments");
            Item("LeatherScraps");
            Recipe recipe = Recipe("Recipe_HelmetBerserker", "HelmetBerserker", 1, ("BjornHide", 6), ("TrophyBjorn", 1), ("LeatherScraps", 4));
            // Holds the original array instance; the assertions below show the tweak puts a new
            // array in place and leaves this one's amounts untouched.
            Piece.Requirement[] vanilla = recipe.m_resources;
            ObjectDB db = AwakeDb(recipe);
            AwakeDb().CopyOtherDB(db);

            // TrophyBjorn is gone, BoneFragments 3 is added and LeatherScraps drops from 4 to 2,
            // with per-level amounts 1, 2 and 2.
            Assert.Equal("1: BjornHide 6, BoneFragments 3, LeatherScraps 2", Describe(recipe));
            Assert.Equal(new[] { 1, 2, 2 }, recipe.m_resources.Select(r => r.m_amountPerLevel));
            Assert.Equal(new[] { 6, 1, 4 }, vanilla.Select(r => r.m_amount));

            // Waking again with the toggle off must restore the very array held in vanilla, not an
            // equal copy.
            FenvoBexPlugin.EnableBearHeaddressRecipeTweak.Value = false;
            AwakeDb(recipe);
            Assert.Same(vanilla, recipe.m_resources);
        }

        [Fact]
        public void MuckshakeRegenBecomesTwoAlsoInTheInventoryPulledBearBecomesFortyAndBothComeBackWhenSwitchedOff()
        {
            // The prefab's shared data, with the m_name the tweak can also match on and a starting
            // regen of 1.
            SharedData muckshake = Item("ShocklateSmoothie", s => { s.m_name = "$item_shocklatesmoothie"; s.m_foodRegen = 1f; }).m_itemData.m_shared;
            SharedData pulledBear = Item("PulledBear", s => s.m_food = 32f).m_itemData.m_shared;
            Player player = Track(new GameObject("Player")).AddComponent<Player>();
            // Both carry their own SharedData from OwnCopy, so the tweak has to reach each of them
            // rather than only the prefab.
            ItemDrop.ItemData carried = OwnCopy("ShocklateSmoothie"), added = OwnCopy("ShocklateSmoothie");
            // Added straight to the item list, bypassing AddItem, so any change to this copy has
            // to come from OnSpawned.
            player.GetInventory().GetAllItems().Add(carried);
            ObjectDB db = AwakeDb();

            player.OnSpawned(false);
            // Goes through AddItem after spawning, so this copy must be updated as it enters the
            // inventory.
            player.GetInventory().AddItem(added);
            // Regen goes from 1 to 2 and Pulled Bear's food from 32 to 40.
            Assert.Equal((2f, 40f), (muckshake.m_foodRegen, pulledBear.m_food));
            Assert.Equal((2f, 2f), (carried.m_shared.m_foodRegen, added.m_shared.m_foodRegen));

            FenvoBexPlugin.EnableMuckshakeFoodTweak.Value = false;
            FenvoBexPlugin.EnablePulledBearFoodTweak.Value = false;
            // A fresh database copying the first, with both toggles off, restores the prefab
            // values, and a second OnSpawned returns the carried copy to regen 1.
            AwakeDb().CopyOtherDB(db);
            player.OnSpawned(false);
            Assert.Equal((1f, 32f), (muckshake.m_foodRegen, pulledBear.m_food));
            Assert.Equal(1f, carried.m_shared.m_foodRegen);
        }

        [Fact]
        public void MuckshakeIsKnownByItsAliasesAndItsNameWhicheverAddItemTakesIt()
        {
            // Every item has its own shared data from OwnCopy, so each value shows whether that
            // item alone was recognised.
            Inventory inventory = new Inventory();
            ItemDrop.ItemData alternate = OwnCopy("ShockolateSmoothie"), legacy = OwnCopy("Muckshake"), variant = OwnCopy("ShocklateSmoothie_Cold");
            // byName sits on an unrelated prefab and can only be recognised by its m_name;
            // MeadHealthMinor matches neither way and must keep regen 1.
            ItemDrop.ItemData byName = OwnCopy("Mead", s => s.m_name = "$item_shocklatesmoothie"), mead = OwnCopy("MeadHealthMinor");
            // Three different AddItem overloads are used, and each must apply the tweak.
            inventory.AddItem(alternate);
            inventory.AddItem(legacy, new Vector2i(1, 0));
            inventory.AddItem(variant, 1, 2, 0, true);
            inventory.AddItem(byName);
            inventory.AddItem(mead);

            Assert.Equal(new[] { 2f, 2f, 2f, 2f, 1f }, new[] { alternate, legacy, variant, byName, mead }.Select(i => i.m_shared.m_foodRegen));
        }

        [Fact]
        public void DvergerCircletBecomesAUtilityItemWhoseLightIsAttachedOnTheHead()
        {
            ItemDrop circlet = Item("HelmetDverger", s => s.m_itemType = ItemDrop.ItemData.ItemType.Helmet);
            // A Light child on the prefab, which must travel with the attached instance.
            new GameObject("Light").AddComponent<Light>().transform.SetParent(circlet.transform, false);
            AwakeDb();
            VisEquipment vis = Body();

            List<GameObject> attached = AttachArmor(vis, "HelmetDverger");

            Assert.Equal(ItemDrop.ItemData.ItemType.Utility, circlet.m_itemData.m_shared.m_itemType);
            // Exactly one object is attached, and it hangs under the helmet joint rather than the
            // body root.
            Assert.Same(vis.m_helmet, Assert.Single(attached).transform.parent);
            Assert.NotNull(attached[0].GetComponentInChildren<Light>());
        }

        [Fact]
        public void OtherArmorAndABodyWithoutAHelmetJointAttachTheGamesWay()
        {
            Item("HelmetDverger");
            Item("BeltStrength");
            AwakeDb();
            // bare loses its helmet joint, so the circlet has no joint to go under.
            VisEquipment vis = Body(), bare = Body();
            bare.m_helmet = null;

            // A belt and a joint-less body both end up directly under the body's root transform.
            Assert.Same(vis.transform, Assert.Single(AttachArmor(vis, "BeltStrength")).transform.parent);
            Assert.Same(bare.transform, Assert.Single(AttachArmor(bare, "HelmetDverger")).transform.parent);
        }

        [Fact]
        public void TheLocalPlayersPotionDrinkFinishesInHalfASecond()
        {
            Player player = Drinker();
            // Only this drinker is spawned; the next test leaves its second drinker unspawned as
            // the other player.
            player.OnSpawned(false);
            Animator animator = player.GetComponentInChildren<Animator>();
            ItemDrop.ItemData mead = Give(player, Potion("MeadHealthMinor"));

            player.UseItem(null, mead, true);
            // Two quarter-second ticks: after the first the eat state is still playing, and after
            // the second, half a second in total, both layers are back to their idle states.
            UseVisual(player, 0.25f);
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Base Layer.eat"));
            UseVisual(player, 0.25f);

            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Base Layer.Movement"));
            Assert.True(animator.GetCurrentAnimatorStateInfo(1).IsName("upperbody.None"));
            // The private m_cachedFrame field must read -1 once the drink is over.
            Assert.Equal(-1, (int)typeof(Player).GetField("m_cachedFrame", Any).GetValue(player));
        }

        [Fact]
        public void FoodAndAnotherPlayersPotionKeepTheirOwnDrinkTime()
        {
            Player local = Drinker(), other = Drinker();
            local.OnSpawned(false);
            // Built through Potion but given food, so the game's use time of 2 seconds must stay.
            ItemDrop food = Potion("CookedMeat");
            food.m_itemData.m_shared.m_food = 20f;
            ItemDrop.ItemData meat = Give(local, food), mead = Give(other, Potion("MeadStaminaMinor"));

            local.UseItem(null, meat, true);
            other.UseItem(null, mead, true);
            // Half a second is when the local drink would be over, yet the other player is still
            // in its eat state with a use time of 1.5.
            UseVisual(other, 0.5f);

            Assert.Equal(2f, UseTime(local));
            Assert.Equal(1.5f, UseTime(other));
            Assert.True(other.GetComponentInChildren<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Base Layer.eat"));
        }

        /// <summary>
        /// xUnit builds a new instance for each test and disposes it afterwards, but the plugin
        /// toggles, the ObjectDB instance and the local player are static, so they are reset here.
        /// </summary>
        public void Dispose()
        {
            FenvoBexPlugin.EnableAmmoRecipeBatchTweaks.Value = true;
            FenvoBexPlugin.EnableBearHeaddressRecipeTweak.Value = true;
            FenvoBexPlugin.EnableMuckshakeFoodTweak.Value = true;
            FenvoBexPlugin.EnablePulledBearFoodTweak.Value = true;
            foreach (GameObject go in m_objects) Object.DestroyImmediate(go);
            // Reflection clears the private static instance, so no test sees a database left by an
            // earlier one.
            typeof(ObjectDB).GetField("m_instance", Any).SetValue(null, null);
            Player.m_localPlayer = null;
        }

        private GameObject Track(GameObject go)
        {
            m_objects.Add(go);
            return go;
        }

        private ItemDrop Item(string name, Action<SharedData> setup = null)
        {
            // Memoized by name: a later call with the same name returns the first object and
            // ignores its setup, so the first caller decides the shared data.
            if (m_items.TryGetValue(name, out ItemDrop drop)) return drop;
            drop = Track(new GameObject(name)).AddComponent<ItemDrop>();
            // The item data names its own object as its drop prefab.
            drop.m_itemData.m_dropPrefab = drop.gameObject;
            setup?.Invoke(drop.m_itemData.m_shared);
            return m_items[name] = drop;
        }

        /// An item of that prefab carrying its own copy of the shared data, as a loaded item can.
        private ItemDrop.ItemData OwnCopy(string prefab, Action<SharedData> setup = null)
        {
            // Item(prefab) also registers the prefab, so every aliased name is in the database the
            // test wakes.
            ItemDrop.ItemData item = Item(prefab).m_itemData.Clone();
            // A fresh SharedData replaces the cloned one, so changes to this copy never reach the
            // prefab; for example ShocklateSmoothie gets m_name $item_shocklatesmoothie and regen
            // 1.
            item.m_shared = new SharedData { m_name = "$item_" + prefab.ToLowerInvariant(), m_foodRegen = 1f };
            setup?.Invoke(item.m_shared);
            return item;
        }

        private Recipe Recipe(string name, string output, int amount, params (string item, int amount)[] resources)
        {
            Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.name = name;
            recipe.m_item = Item(output);
            recipe.m_amount = amount;
            // Output and inputs all go through Item, so each is in the list the database wakes
            // over.
            recipe.m_resources = resources.Select(r => new Piece.Requirement { m_resItem = Item(r.item), m_amount = r.amount }).ToArray();
            return recipe;
        }

        /// <summary>
        /// Output amount, then each input in order, for example "20: Wood 8, Flint 2, Feathers 2".
        /// </summary>
        private static string Describe(Recipe recipe) =>
            recipe.m_amount + ": " + string.Join(", ", recipe.m_resources.Select(r => r.m_resItem.name + " " + r.m_amount));

        /// The game's ObjectDB waking over every item prefab of the test and the given recipes.
        private ObjectDB AwakeDb(params Recipe[] recipes)
        {
            GameObject go = Track(new GameObject("_ObjectDB"));
            // Inactive while the fields are set, so ObjectDB's Awake runs only on SetActive(true),
            // after the items and recipes are in place.
            go.SetActive(false);
            ObjectDB db = go.AddComponent<ObjectDB>();
            // Every prefab registered so far, not only the recipes' items.
            db.m_items = m_items.Values.Select(i => i.gameObject).ToList();
            db.m_recipes = recipes.ToList();
            go.SetActive(true);
            return db;
        }

        private VisEquipment Body()
        {
            VisEquipment vis = Track(new GameObject("Body")).AddComponent<VisEquipment>();
            // The joint the circlet is expected to hang under; callers can null it to check the
            // body-root case.
            vis.m_helmet = new GameObject("Helmet_attach").transform;
            vis.m_helmet.SetParent(vis.transform, false);
            return vis;
        }

        private static List<GameObject> AttachArmor(VisEquipment vis, string item) =>
            (List<GameObject>)typeof(VisEquipment).GetMethod("AttachArmor", Any).Invoke(vis, new object[] { item.GetStableHashCode(), -1, 1 });

        /// <summary>
        /// Memoized through Item, so this setup applies only the first time a name is used.
        /// </summary>
        private ItemDrop Potion(string name) => Item(name, s =>
        {
            s.m_itemType = ItemDrop.ItemData.ItemType.Consumable;
            s.m_isDrink = true;
            s.m_consumeStatusEffect = ScriptableObject.CreateInstance<StatusEffect>();
        });

        private Player Drinker()
        {
            Player player = Track(new GameObject("Player")).AddComponent<Player>();
            // The animator sits on a child, where the tests find it with GetComponentInChildren.
            Animator animator = new GameObject("Visual").AddComponent<Animator>();
            animator.transform.SetParent(player.transform, false);
            // Two layers, each with an idle state and eat, giving the state names the tests check,
            // such as Base Layer.eat and upperbody.None.
            animator.AddLayer("Base Layer", "Movement", "eat");
            animator.AddLayer("upperbody", "None", "eat");
            return player;
        }

        private static ItemDrop.ItemData Give(Player player, ItemDrop drop)
        {
            // The clone is both added and returned, so UseItem gets the exact item in the
            // inventory.
            ItemDrop.ItemData item = drop.m_itemData.Clone();
            player.GetInventory().AddItem(item);
            return item;
        }

        /// One tick of the game's per-frame use-visual update.
        private static void UseVisual(Humanoid humanoid, float dt) => typeof(Humanoid).GetMethod("UpdateUseVisual", Any).Invoke(humanoid, new object[] { dt });

        /// <summary>
        /// Reads the private use duration in seconds, for example 2 for the food and 1.5 for the
        /// other player's potion.
        /// </summary>
        private static float UseTime(Humanoid humanoid) => (float)typeof(Humanoid).GetField("m_useItemTime", Any).GetValue(humanoid);
    }
}
