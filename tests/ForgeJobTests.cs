/*
 * Tests the plugin's Forge of Potential work: refining items to ranks stored in their custom data,
 * the bonuses those ranks give, staff and summon effects, idol drop changes in two regions, and
 * the rule that refinement stays off when a certain other plugin is loaded. The first group drives
 * the game through World, which sets the refinement entry, wakes an ObjectDB over the named item
 * prefabs, and builds players, a forge, an inventory GUI, creatures, chests and piles on demand.
 * The later tests call RefinementTables, RefinementItem, RefinementRank, RefinementBand,
 * DamageShares and IdolDrops directly to pin their tables, arithmetic and parsing. A rank is
 * stored as "tier:step" under RankKey.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using FenvoBex.ForgeRefinement;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static FenvoBex.Tests.Reflect;

namespace FenvoBex.Tests
{
    public class ForgeJobTests
    {
        /// <summary>
        /// Custom-data key holding an item's rank as "tier:step", for example "2:1".
        /// </summary>
        private const string RankKey = "FenvoBex.ForgeRefinement";

        [Fact]
        public void J19_RefiningASwordAtTheForgeSpendsTheIdolAndIronStoresTheRankAndRaisesItsDamage()
        {
            using var world = new World(true, "SwordBronze", "AxeBronze", "MaceBronze", "Torch", "Upgrader2Weapon", "Iron");
            // Sword 53 and axe 55 slash make their entries easy to tell apart in the upgrade list.
            world.Shared("SwordBronze").m_damages.m_slash = 53f;
            world.Shared("AxeBronze").m_damages.m_slash = 55f;
            Player player = world.LocalPlayer(atForge: true);
            ItemDrop.ItemData sword = world.Give(player, "SwordBronze");
            // Four items get recipes and the player has all four, but only three show up in the
            // upgrade list below.
            foreach (string item in new[] { "SwordBronze", "AxeBronze", "MaceBronze", "Torch" })
            {
                world.Recipe(item);
                if (item != "SwordBronze") world.Give(player, item);
            }
            world.Give(player, "Upgrader2Weapon");
            world.Give(player, "Iron", 25);
            InventoryGui gui = world.Gui();

            gui.Show(null);
            gui.OnTabUpgradePressed();
            EngineLoop.Step();
            Assert.Equal(3, gui.m_recipeListRoot.childCount);
            // The first entry shows damage from 55, so it is the axe; the third, starting at 53,
            // is the sword.
            gui.m_recipeListRoot.GetChild(0).GetComponent<Button>().onClick.Invoke();
            EngineLoop.Step();
            Assert.Contains("Damage: 55 → ", gui.m_recipeDecription.text);
            gui.m_recipeListRoot.GetChild(2).GetComponent<Button>().onClick.Invoke();
            EngineLoop.Step();
            Assert.Equal("Refine to Iron I", gui.m_itemCraftType.text);
            Assert.Contains("Damage: 53 → <color=orange>59</color>", gui.m_recipeDecription.text);

            gui.m_craftButton.onClick.Invoke();
            // 2.5 s lets the craft time run out.
            EngineLoop.RunFor(2.5f);
            // The rank 2:1 is stored while quality stays 1; the idol is spent and 20 Iron is used
            // (25 down to 5), matching the first-step cost of band 2.
            Assert.Equal("2:1", sword.m_customData[RankKey]);
            Assert.Equal(1, sword.m_quality);
            Assert.Equal(0, player.GetInventory().CountItems("$item_upgrader2weapon"));
            Assert.Equal(5, player.GetInventory().CountItems("$item_iron"));
            Assert.Equal(59f, sword.GetDamage().m_slash);
            Assert.Equal("$item_swordbronze refined to Iron I", world.CenterMessage());
        }

        [Fact]
        public void J19_RanksRaiseArmourBlockStaminaAndDrawDrainAndShowInTooltipAndInventoryUpToTheForgeMaximum()
        {
            using var world = new World(true, "SwordBronze", "HelmetBronze", "ShieldWood", "Bow");
            ItemDrop.ItemData.SharedData shared = world.Shared("SwordBronze");
            shared.m_damages.m_slash = 53f;
            shared.m_attack.m_attackStamina = 8f;
            shared.m_secondaryAttack.m_attackStamina = 16f;
            shared.m_maxQuality = 4;
            world.Shared("HelmetBronze").m_armor = 14f;
            world.Shared("ShieldWood").m_blockPower = 18f;
            world.Shared("Bow").m_attack.m_drawStaminaDrain = 4f;
            Player player = world.LocalPlayer();
            // The sword is at Iron I (2:1) and the helmet at Iron III (2:3).
            ItemDrop.ItemData sword = world.Give(player, "SwordBronze", rank: "2:1");
            ItemDrop.ItemData helmet = world.Give(player, "HelmetBronze", rank: "2:3");

            // Ranks raise helmet armour from 14 to 20, shield block from 18 to 29 at 1:2, and bow
            // draw drain from 4 to 6 at 1:1.
            Assert.Equal(20f, helmet.GetArmor(1, 0f));
            Assert.Equal(29f, world.Item("ShieldWood", "1:2").GetBaseBlockPower(1));
            ItemDrop.ItemData bow = world.Item("Bow", "1:1");
            Assert.Equal(6f, bow.GetDrawStaminaDrain());
            // At quality 5, which is past the max quality of 4, the sword's 53 slash gets no
            // bonus.
            Assert.Equal(53f, sword.GetDamage(5, 0f).m_slash);

            Assert.True(player.EquipItem(sword));
            // The primary attack costs 10 (8 raised) and the secondary 20 (16 raised), so stamina
            // drops by 10 and then by 20.
            Assert.True(player.StartAttack(null, false));
            Assert.Equal(40f, player.GetStamina());
            Assert.True(player.StartAttack(null, true));
            Assert.Equal(20f, player.GetStamina());
            // The bonus is applied when the attack is used; the shared data still reads 8.
            Assert.Equal(8f, shared.m_attack.m_attackStamina);

            Assert.Equal("\n$item_quality: <color=orange>1</color>\nForge of Potential Bonus: <color=orange>1</color>\n$item_staminause: <color=orange>10</color>",
                ItemDrop.ItemData.GetTooltip(sword, 1, false, 0f));
            Assert.Contains("\n$item_staminahold: <color=orange>6</color>", ItemDrop.ItemData.GetTooltip(bow, 1, false, 0f));
            // An item past its maximum quality is marked in its tooltip as unable to be refined.
            Assert.Contains("\n<color=#a0a0a0>Upgraded past its maximum: can't be refined</color>",
                ItemDrop.ItemData.GetTooltip(world.Item("SwordBronze", null), 5, false, 0f));

            var grid = world.Track(new GameObject("PlayerGrid", typeof(RectTransform))).AddComponent<InventoryGrid>();
            grid.m_gridRoot = (RectTransform)grid.transform;
            grid.m_elementPrefab = world.Prefab("element", typeof(RectTransform));
            world.Text(grid.m_elementPrefab, "quality");
            grid.UpdateInventory(player.GetInventory(), player, null);
            // Each quality label shows the rank's step as a bonus: "+1" for the sword at 2:1, "+3"
            // for the helmet at 2:3.
            Assert.Equal(new[] { "1 (+1)", "1 (+3)" }, grid.GetComponentsInChildren<TMP_Text>().Select(t => t.text));
        }

        [Fact]
        public void J19_WithTheEntryOffARankStaysAndCarriesThroughAVanillaUpgradeWhichTheForgeRefusesOnceItIsOn()
        {
            // Refinement is off, but the sword still carries rank 2:1.
            using var world = new World(false, "SwordBronze", "Bronze");
            ItemDrop.ItemData.SharedData shared = world.Shared("SwordBronze");
            shared.m_damages.m_slash = 53f;
            shared.m_damagesPerLevel.m_slash = 5f;
            world.Recipe("SwordBronze", ("Bronze", 8, 4));
            Player player = world.LocalPlayer(atForge: true);
            ItemDrop.ItemData sword = world.Give(player, "SwordBronze", rank: "2:1");
            world.Give(player, "Bronze", 10);
            // With the entry off the rank gives nothing: 53 slash, not the 59 it gives when
            // refinement is on.
            Assert.Equal(53f, sword.GetDamage().m_slash);
            InventoryGui gui = world.Gui();
            gui.Show(null);
            gui.OnTabUpgradePressed();

            world.Craft(gui);
            ItemDrop.ItemData upgraded = player.GetInventory().GetItem("$item_swordbronze");
            // The upgraded sword is a new item with quality 2 that keeps the rank string; damage
            // is 53 plus 5 per level, giving 58, and 4 of the 10 Bronze are spent.
            Assert.NotSame(sword, upgraded);
            Assert.Equal(2, upgraded.m_quality);
            Assert.Equal("2:1", upgraded.m_customData[RankKey]);
            Assert.Equal(58f, upgraded.GetDamage().m_slash);
            Assert.Equal(6, player.GetInventory().CountItems("$item_bronze"));

            // Turning refinement on while the craft runs makes the forge refuse it: the same item
            // stays at quality 2 and no Bronze is spent.
            world.Craft(gui, () => world.Gate.Value = true);
            Assert.Same(upgraded, player.GetInventory().GetItem("$item_swordbronze"));
            Assert.Equal(2, upgraded.m_quality);
            Assert.Equal(6, player.GetInventory().CountItems("$item_bronze"));
            Assert.Equal("The Forge of Potential only refines supported items", world.CenterMessage());
        }

        [Fact]
        public void J20_ASkeletonSummonedWithARefinedStaffGetsMoreHealthAndKeepsItWhenLoadedAgain()
        {
            using var world = new World(true, "StaffSkeleton");
            SpawnAbility ability = world.Track(new GameObject("staff_skeleton_spawn")).AddComponent<SpawnAbility>();
            // The staff carries rank 6:2, whose effect factor for this staff is 1.1.
            ability.Setup(world.LocalPlayer(), Vector3.zero, -1f, null, world.Item("StaffSkeleton", "6:2"), null);
            Character skeleton = world.Creature("Skelett_Friendly", 100f);
            Call(ability, "SetupAoe", skeleton, Vector3.zero, null);
            // The summoned skeleton's health goes from 100 to 110, and 1.1 is written to its ZDO.
            Assert.Equal(110f, skeleton.GetMaxHealth(), 3);
            Assert.Equal(1.1f, skeleton.GetComponent<ZNetView>().GetZDO().GetFloat("FenvoBex.ForgeSummonHealth"));

            GameObject loaded = world.Track(new GameObject("Skelett_Friendly"));
            loaded.AddComponent<ZNetView>().GetZDO().Set("FenvoBex.ForgeSummonHealth", 1.1f);
            // A fresh Character whose ZDO already holds 1.1 comes out at 11, which here means its
            // default health of 10 multiplied by 1.1.
            Assert.Equal(11f, loaded.AddComponent<Character>().GetMaxHealth(), 3);
        }

        [Fact]
        public void J20_RefinedStavesRaiseSpellLevelRootSkillAndChannelledSpellDamage()
        {
            using var world = new World(true, "StaffFireball", "StaffGreenRoots", "StaffOrbofAhri", "StaffShield");
            world.Shared("StaffFireball").m_description = "Fireball";
            ItemDrop.ItemData fireball = world.Item("StaffFireball", "6:2");
            fireball.m_quality = 3;
            Aoe blast = world.Track(new GameObject("staff_fireball_explosion")).AddComponent<Aoe>();
            blast.Setup(null, Vector3.zero, -1f, null, fireball, null);
            // Spell level is the quality of 3 plus the rank's bonus of 2, giving 5; the tooltip
            // and the shield effect's tooltip both show 5.
            Assert.Equal(5, typeof(Aoe).GetField("m_level", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(blast));
            Assert.EndsWith("\nSpell level: <color=orange>5</color>", ItemDrop.ItemData.GetTooltip(fireball, 3, false, 0f));
            ItemDrop.ItemData shieldStaff = world.Item("StaffShield", "6:2");
            shieldStaff.m_shared.m_attackStatusEffect = ScriptableObject.CreateInstance<SE_Shield>();
            Assert.Contains("level <color=orange>5</color>", shieldStaff.GetStatusEffectTooltip(3, 0f));

            SpawnAbility roots = world.Track(new GameObject("staff_greenroots_spawn")).AddComponent<SpawnAbility>();
            roots.Setup(null, Vector3.zero, -1f, null, world.Item("StaffGreenRoots", "7:1"), null);
            Character root = world.Creature("TentaRoot", 20f);
            Call(roots, "SetupAoe", root, Vector3.zero, null);
            // SetupAoe runs twice, but the skill factor stays 1.05 instead of compounding to
            // 1.1025.
            Call(roots, "SetupAoe", root, Vector3.zero, null);
            Assert.Equal(1.05f, root.GetComponent<ZNetView>().GetZDO().GetFloat(ZDOVars.s_randomSkillFactor), 4);

            Aoe orbHit = world.Prefab("staff_orb_aoe", typeof(Aoe)).GetComponent<Aoe>();
            orbHit.m_damage.m_lightning = 10f;
            Projectile orb = world.Track(new GameObject("staff_orb_projectile")).AddComponent<Projectile>();
            orb.m_spawnOnHit = orbHit.gameObject;
            orb.Setup(null, Vector3.zero, -1f, null, world.Item("StaffOrbofAhri", "7:2"), null);
            Call(orb, "SpawnOnHit", null, null, Vector3.up);
            Aoe spawned = UnityEngine.Object.FindObjectsOfType<Aoe>().Single(aoe => aoe.name == "staff_orb_aoe(Clone)");
            world.Track(spawned.gameObject);
            // The spawned copy gets 11 lightning from 10; the prefab keeps 10, so the bonus is
            // applied only to the copy.
            Assert.Equal(11f, spawned.m_damage.m_lightning, 3);
            Assert.Equal(10f, orbHit.m_damage.m_lightning);
        }

        [Fact]
        public void J21_AnAshlandsChestRollsTheNextIdolTierThreeTimesOver()
        {
            using var world = new World(true, "Upgrader5Armor", "Upgrader6Armor");
            GameObject go = world.Track(new GameObject("TreasureChest_ashland_stone"));
            go.SetActive(false);
            go.AddComponent<ZNetView>();
            Container chest = go.AddComponent<Container>();
            chest.m_defaultItems = world.Drops("Upgrader5Armor");
            go.SetActive(true);

            // A tier 5 armour idol becomes one stack of 3 tier 6 idols, while the chest's own drop
            // table still names tier 5.
            Call(chest, "AddDefaultItems");
            ItemDrop.ItemData idol = Assert.Single(chest.GetInventory().GetAllItems());
            Assert.Equal("Upgrader6Armor", idol.m_dropPrefab.name);
            Assert.Equal(3, idol.m_stack);
            Assert.Equal("Upgrader5Armor", chest.m_defaultItems.m_drops[0].m_item.name);
        }

        [Fact]
        public void J21_ADeepNorthPileDropsThreeBloodgoldIdolsForFlametalAndOneFlametalIdolWithTheEntryOff()
        {
            using var world = new World(true, "Upgrader6Weapon", "Upgrader7Weapon");
            // Deep North piles turn one tier 6 weapon idol into three tier 7 ones; with the entry
            // off the original single idol drops.
            Assert.Equal(new[] { "Upgrader7Weapon", "Upgrader7Weapon", "Upgrader7Weapon" }, world.Smash("loot_deepNorth_TimberHall", "Upgrader6Weapon"));
            world.Gate.Value = false;
            Assert.Equal(new[] { "Upgrader6Weapon" }, world.Smash("loot_deepNorth_TimberHall", "Upgrader6Weapon"));
        }

        [Fact]
        public void J61_WithReforgedPotentialLoadedRefinementStaysOffAndTheLogSaysSoOnce()
        {
            using var world = new World(true, "SwordBronze");
            world.Shared("SwordBronze").m_damages.m_slash = 53f;
            // Rank 2:1 raises 53 slash to 59 when refinement is active.
            ItemDrop.ItemData sword = world.Item("SwordBronze", "2:1");
            // Registering that plugin ID under the chainloader's plugin infos turns refinement
            // off.
            Chainloader.PluginInfos["akuichi.ReforgedPotential"] = new PluginInfo();
            try
            {
                Assert.Equal(53f, sword.GetDamage().m_slash);
                // Asked twice, the damage stays at the base 53 while the log holds the notice only
                // once.
                Assert.Equal(53f, sword.GetDamage().m_slash);
                lock (ManualLogSource.Lines)
                    Assert.Single(ManualLogSource.Lines, line => line.Contains("Forge of Potential refinement is off because ReforgedPotential is installed"));
            }
            finally
            {
                // Once the ID is removed, the same sword gets its 59 again.
                Chainloader.PluginInfos.Remove("akuichi.ReforgedPotential");
            }
            Assert.Equal(59f, sword.GetDamage().m_slash);
        }

        [Fact]
        public void RefinementTablesMatchPrefabsExactlyShareVariantBandsAndNameTheIdolOfEachBand()
        {
            // A null name fails and gives null; lookups are case-sensitive, so "swordbronze"
            // fails.
            Assert.False(RefinementTables.TryGet(null, out RefinementItem none));
            Assert.Null(none);
            Assert.False(RefinementTables.TryGet("swordbronze", out _));
            Assert.True(RefinementTables.TryGet("SwordNiedhogg", out RefinementItem niedhogg));
            // A variant prefab resolves to the very same item as its base, and that item reports
            // the base prefab name.
            Assert.True(RefinementTables.TryGet("SwordNiedhoggBlood", out RefinementItem variant));
            Assert.Same(niedhogg, variant);
            Assert.Equal("SwordNiedhogg", variant.Prefab);
            Assert.Equal(RefinementTables.Count, RefinementTables.Prefabs.Count());

            // For every prefab, each band's idol must parse to that band's tier, and be a weapon
            // idol exactly for weapons and staves.
            foreach (string prefab in RefinementTables.Prefabs)
            {
                RefinementTables.TryGet(prefab, out RefinementItem item);
                foreach (RefinementBand band in item.Bands)
                {
                    Assert.True(IdolDrops.TryParseIdol(band.Idol, out int tier, out bool battle), prefab);
                    Assert.Equal(band.Tier, tier);
                    Assert.Equal(item.IsWeapon || item.Kind == RefinementKind.Staff, battle);
                }
            }
        }

        [Fact]
        public void RefinementItemsStepThroughTheirBandsAndGiveBonusesOnlyWhereTheBandsSaySo()
        {
            RefinementTables.TryGet("SwordBronze", out RefinementItem sword);
            // With no rank yet, the sword's first step is Iron I (2:1); after step 4 comes 3:1,
            // and there is nothing after 7:4 or from step 5.
            Assert.True(sword.TryGetNext(null, out RefinementRank first));
            Assert.Equal(new RefinementRank(2, 1), first);
            Assert.True(sword.TryGetNext(new RefinementRank(2, 4), out RefinementRank next));
            Assert.Equal(new RefinementRank(3, 1), next);
            Assert.False(sword.TryGetNext(new RefinementRank(7, 4), out _));
            Assert.False(sword.TryGetNext(new RefinementRank(2, 5), out _));
            // 3:2 counts 6 forge levels, the four steps of tier 2 plus two of tier 3; tier 1 lies
            // below the sword's bands and counts 0.
            Assert.Equal(6, sword.ForgeLevels(new RefinementRank(3, 2)));
            Assert.Equal(0, sword.ForgeLevels(new RefinementRank(1, 1)));
            Assert.Equal(0f, sword.ValueBonus(new RefinementRank(1, 1)));
            // The first step of band 2 costs 20 resources and the second costs 10.
            Assert.Equal(20, sword.GetBand(2).ResourceCost(1));
            Assert.Equal(10, sword.GetBand(2).ResourceCost(2));
            // Stamina: 8 becomes 10 and 16 becomes 20, a zero cost stays 0, and 25 for the
            // secondary attack stays 25.
            Assert.Equal(new[] { 10f, 20f, 0f, 25f }, new[] { sword.RefinedStamina(first, 8f, false), sword.RefinedStamina(first, 16f, true), sword.RefinedStamina(first, 0f, false), sword.RefinedStamina(first, 25f, true) });
            Assert.Equal(0f, sword.BlockBonus(first));
            Assert.Equal(1f, sword.EffectFactor(first));

            RefinementTables.TryGet("SledgeStagbreaker", out RefinementItem sledge);
            // Only some items get block: the sledge gains 3 at 1:1 and the pickaxe gains 0.
            Assert.Equal(3f, sledge.BlockBonus(new RefinementRank(1, 1)));
            RefinementTables.TryGet("PickaxeBronze", out RefinementItem pickaxe);
            Assert.Equal(0f, pickaxe.BlockBonus(new RefinementRank(2, 1)));
            RefinementTables.TryGet("Bow", out RefinementItem bow);
            // The bow's draw drain goes from 4 to 6 at 1:1, while the crossbow's non-draw cost of
            // 4 is unchanged at 6:1.
            Assert.Equal(6f, bow.RefinedStamina(new RefinementRank(1, 1), 4f, true));
            RefinementTables.TryGet("CrossbowArbalest", out RefinementItem crossbow);
            Assert.Equal(4f, crossbow.RefinedStamina(new RefinementRank(6, 1), 4f, false));

            RefinementTables.TryGet("StaffFireball", out RefinementItem fireball);
            RefinementTables.TryGet("StaffSkeleton", out RefinementItem skeleton);
            // At 6:2 the fireball staff gains 2 spell levels and no effect factor, while the
            // skeleton staff gains 1.1 effect factor and no levels; its rank reads "Level 2", not
            // a metal name.
            Assert.Equal(2, fireball.SpellLevelBonus(new RefinementRank(6, 2)));
            Assert.Equal(1f, fireball.EffectFactor(new RefinementRank(6, 2)));
            Assert.Equal(0, skeleton.SpellLevelBonus(new RefinementRank(6, 2)));
            Assert.Equal(1.1f, skeleton.EffectFactor(new RefinementRank(6, 2)));
            Assert.Equal("Level 2", skeleton.RankLabel(new RefinementRank(6, 2)));
            Assert.Equal("Flametal II", sword.RankLabel(new RefinementRank(6, 2)));
        }

        [Fact]
        public void RefinementRanksLabelSerializeAndParseStrictly()
        {
            // Unknown tiers and steps read as "?": tier 8 gives "? I", step 5 gives "Wooden ?".
            Assert.Equal("Bloodgold IV", new RefinementRank(7, 4).Label);
            Assert.Equal("? I", new RefinementRank(8, 1).Label);
            Assert.Equal("Wooden ?", new RefinementRank(0, 5).Label);
            // Tier 12 has no name yet still serializes and parses back.
            Assert.True(RefinementRank.TryParse(new RefinementRank(12, 3).Serialize(), out RefinementRank parsed));
            Assert.Equal(new RefinementRank(12, 3), parsed);
            // Parsing rejects empty parts, a negative tier, leading space, non-digits and a
            // missing colon.
            foreach (string bad in new[] { null, "", ":3", "2:", "-1:2", " 2:3", "2:x", "23" })
                Assert.False(RefinementRank.TryParse(bad, out _), bad);
        }

        [Fact]
        public void RefinementDefinitionsRejectMissingValuesMisalignedBlockMissingBandsMismatchedStaffEffectsAndEmptyShares()
        {
            var band = new RefinementBand(1, "Upgrader1Weapon", "Bronze", 8, 4, new[] { 1f }, null, null);
            // A band needs at least one value, and when a second array is given it must be the
            // same length as the values.
            Assert.Throws<ArgumentException>(() => new RefinementBand(1, "Upgrader1Weapon", "Bronze", 8, 4, new float[0], null, null));
            Assert.Throws<ArgumentException>(() => new RefinementBand(1, "Upgrader1Weapon", "Bronze", 8, 4, new[] { 1f, 2f }, null, new[] { 1f }));
            // An item needs at least one band, and a staff effect is required for a Staff and
            // refused for anything else.
            Assert.Throws<ArgumentException>(() => new RefinementItem("X", RefinementKind.Melee, 0, 4, 1f, 0f, default(DamageShares), new RefinementBand[0]));
            Assert.Throws<ArgumentException>(() => new RefinementItem("X", RefinementKind.Staff, 0, 4, 1f, 0f, default(DamageShares), new[] { band }));
            Assert.Throws<ArgumentException>(() => new RefinementItem("X", RefinementKind.Melee, 0, 4, 1f, 0f, default(DamageShares), StaffEffect.RootDamage, new[] { band }));
            // Shares that are all zero are rejected.
            Assert.Throws<ArgumentException>(() => new DamageShares(0f, 0f, 0f, 0f, 0f, 0f));
        }

        [Fact]
        public void IdolDropsParseIdolsExactlyAndRetargetAshlandsAndDeepNorthTablesWithoutDuplicates()
        {
            // Idol names parse to a tier and whether they are weapon idols: tier 3 weapon gives
            // (3, true), tier 0 armour gives (0, false).
            Assert.True(IdolDrops.TryParseIdol("Upgrader3Weapon", out int tier, out bool battle));
            Assert.Equal((3, true), (tier, battle));
            Assert.True(IdolDrops.TryParseIdol("Upgrader0Armor", out tier, out battle));
            Assert.Equal((0, false), (tier, battle));
            foreach (string bad in new[] { null, "Upgrader8Weapon", "Upgrader12Weapon", "UpgraderWeapon", "upgrader3Weapon", "Upgrader3Shield", "Upgrader3" })
            {
                // Tiers 8 and 12, a missing tier, the wrong case, any kind other than Weapon or
                // Armor, and a missing kind all fail with tier set to -1.
                Assert.False(IdolDrops.TryParseIdol(bad, out tier, out _), bad);
                Assert.Equal(-1, tier);
            }

            // Regions match the full name with its case: the lower-case chest name is Unchanged.
            Assert.Equal(IdolRegion.Ashlands, IdolDrops.RegionOf("TreasureChest_ashland_stone"));
            Assert.Equal(IdolRegion.DeepNorth, IdolDrops.RegionOf("Morkhalla_ChestAncient"));
            Assert.Equal(IdolRegion.Unchanged, IdolDrops.RegionOf("treasurechest_ashland_stone"));
            Assert.Equal(IdolRegion.Unchanged, IdolDrops.RegionOf(null));

            // In the Ashlands, tier 5 and 6 idols go up one tier, while tier 4, tier 7 and
            // non-idols stay as they are.
            Assert.Equal(new[] { "Upgrader6Weapon", "Upgrader7Armor", "Upgrader4Weapon", "Upgrader7Weapon", "Coins" },
                new[] { "Upgrader5Weapon", "Upgrader6Armor", "Upgrader4Weapon", "Upgrader7Weapon", "Coins" }.Select(p => IdolDrops.Retarget(IdolRegion.Ashlands, p)));
            // In the Deep North tier 6 goes to 7, a tier 7 drop becomes null and is dropped, and
            // tier 5 is kept.
            Assert.Equal(new[] { "Upgrader7Weapon", null, "Upgrader5Armor", "Coins" },
                new[] { "Upgrader6Weapon", "Upgrader7Weapon", "Upgrader5Armor", "Coins" }.Select(p => IdolDrops.Retarget(IdolRegion.DeepNorth, p)));
            Assert.Equal("Upgrader7Weapon", IdolDrops.Retarget(IdolRegion.Unchanged, "Upgrader7Weapon"));

            // Entries that duplicate an earlier result after retargeting become null, even when no
            // tier changed; a table with nothing to change, or the Unchanged region, returns null.
            Assert.Equal(new[] { "Upgrader7Armor", null, null }, IdolDrops.RetargetTable(IdolRegion.DeepNorth, new[] { "Upgrader6Armor", "Upgrader7Armor", "Upgrader6Armor" }));
            Assert.Equal(new[] { "Upgrader3Weapon", null }, IdolDrops.RetargetTable(IdolRegion.Ashlands, new[] { "Upgrader3Weapon", "Upgrader3Weapon" }));
            Assert.Null(IdolDrops.RetargetTable(IdolRegion.Ashlands, new[] { "Upgrader3Weapon", "Coins" }));
            Assert.Null(IdolDrops.RetargetTable(IdolRegion.Unchanged, new[] { "Upgrader6Armor" }));

            // Stacks triple but stop at the max stack: 1 becomes 3, 20 becomes 50 instead of 60,
            // and with a max of 0 the stack is left at 1.
            Assert.Equal(new[] { 3, 50, 1 }, new[] { IdolDrops.ScaleStack(1, 50), IdolDrops.ScaleStack(20, 50), IdolDrops.ScaleStack(1, 0) });
        }

        /// The stand-in game around one test: the refinement entry set as asked, ObjectDB awake over item prefabs
        /// kept under an inactive root; Dispose restores the entry and takes every object and singleton down.
        private sealed class World : IDisposable
        {
            /// <summary>
            /// The same config entry the plugin reads; its default of false is used only if it
            /// isn't bound yet.
            /// </summary>
            public readonly ConfigEntry<bool> Gate = PluginHost.Plugin.Config.Bind("Features", "ForgeOfPotentialRefinement", false);
            /// <summary>
            /// The entry's value before this world, restored in Dispose.
            /// </summary>
            private readonly bool m_gateWas;
            private readonly List<GameObject> m_objects = new List<GameObject>();
            private readonly GameObject m_assets;

            public World(bool refinement, params string[] items)
            {
                m_gateWas = Gate.Value;
                Gate.Value = refinement;
                new ZDOMan(1L);
                m_assets = Track(new GameObject("_assets"));
                // The root is inactive, so item prefabs parented under it stay inactive and Unity
                // won't wake or update them as live objects.
                m_assets.SetActive(false);
                GameObject db = Track(new GameObject("_ObjectDB"));
                // ObjectDB is added while the object is inactive so that its Awake sees the filled
                // item list once SetActive(true) runs.
                db.SetActive(false);
                ObjectDB objectDB = db.AddComponent<ObjectDB>();
                foreach (string name in items)
                {
                    ItemDrop item = Prefab(name, typeof(ItemDrop)).GetComponent<ItemDrop>();
                    // Tokens are "$item_" plus the lower-case prefab name, which is what the tests
                    // count by, for example "$item_iron".
                    item.m_itemData.m_shared.m_name = "$item_" + name.ToLowerInvariant();
                    item.m_itemData.m_shared.m_maxStackSize = 50;
                    objectDB.m_items.Add(item.gameObject);
                }
                db.SetActive(true);
            }

            public GameObject Track(GameObject go)
            {
                m_objects.Add(go);
                return go;
            }

            public GameObject Prefab(string name, params Type[] components)
            {
                var go = new GameObject(name, components);
                go.transform.SetParent(m_assets.transform, false);
                return go;
            }

            public TMP_Text Text(GameObject parent, string name)
            {
                var go = new GameObject(name, typeof(RectTransform), typeof(TextMeshProUGUI));
                go.transform.SetParent(parent.transform, false);
                return go.GetComponent<TMP_Text>();
            }

            public ItemDrop.ItemData.SharedData Shared(string prefab) =>
                ObjectDB.instance.GetItemPrefab(prefab).GetComponent<ItemDrop>().m_itemData.m_shared;

            public ItemDrop.ItemData Item(string prefab, string rank, int stack = 1)
            {
                GameObject go = ObjectDB.instance.GetItemPrefab(prefab);
                // A clone, so each item has its own custom data and stack; a rank is stored only
                // when one is given.
                ItemDrop.ItemData item = go.GetComponent<ItemDrop>().m_itemData.Clone();
                item.m_dropPrefab = go;
                item.m_stack = stack;
                if (rank != null) item.m_customData[RankKey] = rank;
                return item;
            }

            public ItemDrop.ItemData Give(Player player, string prefab, int stack = 1, string rank = null)
            {
                ItemDrop.ItemData item = Item(prefab, rank, stack);
                player.GetInventory().AddItem(item);
                return item;
            }

            public void Recipe(string prefab, params (string res, int amount, int perLevel)[] resources)
            {
                Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
                recipe.name = "Recipe_" + prefab;
                recipe.m_item = ObjectDB.instance.GetItemPrefab(prefab).GetComponent<ItemDrop>();
                // Each requirement is (resource, amount, amount per level) taken from the tuple.
                recipe.m_resources = resources.Select(r => new Piece.Requirement
                {
                    m_resItem = ObjectDB.instance.GetItemPrefab(r.res).GetComponent<ItemDrop>(),
                    m_amount = r.amount,
                    m_amountPerLevel = r.perLevel
                }).ToArray();
                ObjectDB.instance.m_recipes.Add(recipe);
            }

            public Player LocalPlayer(bool atForge = false)
            {
                Player player = Track(new GameObject("Player")).AddComponent<Player>();
                // Sets the player up as spawned locally; Dispose clears Player.m_localPlayer.
                player.OnSpawned(false);
                // A MessageHud so that CenterMessage has an instance to read from.
                Track(new GameObject("_MessageHud")).AddComponent<MessageHud>();
                if (atForge)
                {
                    // A station named as the forge and marked as an upgrader, set as the player's
                    // current station.
                    CraftingStation forge = Track(new GameObject("piece_forge_of_potential")).AddComponent<CraftingStation>();
                    forge.m_upgrader = true;
                    player.SetCraftingStation(forge);
                }
                return player;
            }

            public Character Creature(string name, float health)
            {
                GameObject go = Track(new GameObject(name));
                // Character is added while the object is inactive so that it wakes with the given
                // health already set.
                go.SetActive(false);
                go.AddComponent<ZNetView>();
                go.AddComponent<Character>().m_health = health;
                go.SetActive(true);
                return go.GetComponent<Character>();
            }

            public InventoryGui Gui()
            {
                // Everything the refine tests read is wired onto the GUI before it is activated.
                GameObject go = Track(new GameObject("InventoryGui", typeof(RectTransform)));
                go.SetActive(false);
                InventoryGui gui = go.AddComponent<InventoryGui>();
                var list = new GameObject("RecipeList", typeof(RectTransform));
                list.transform.SetParent(go.transform, false);
                gui.m_recipeListRoot = (RectTransform)list.transform;
                gui.m_recipeElementPrefab = Prefab("RecipeElement", typeof(RectTransform), typeof(Button));
                Text(gui.m_recipeElementPrefab, "name");
                gui.m_itemCraftType = Text(go, "CraftType");
                gui.m_recipeDecription = Text(go, "Description");
                var craft = new GameObject("Craft", typeof(RectTransform), typeof(Button));
                craft.transform.SetParent(go.transform, false);
                Text(craft, "Text");
                gui.m_craftButton = craft.GetComponent<Button>();
                go.SetActive(true);
                return gui;
            }

            /// Picks the first entry of the list, presses Craft and lets the craft time run out; during lets
            /// something happen while the craft runs.
            public void Craft(InventoryGui gui, Action during = null)
            {
                // One frame lets the GUI build its recipe list before the first entry is picked.
                EngineLoop.Step();
                gui.m_recipeListRoot.GetChild(0).GetComponent<Button>().onClick.Invoke();
                gui.m_craftButton.onClick.Invoke();
                during?.Invoke();
                EngineLoop.RunFor(2.5f);
            }

            public DropTable Drops(string prefab)
            {
                var table = new DropTable();
                // A single entry with weight 1 and a stack of exactly 1, so the only drop is this
                // item.
                table.m_drops.Add(new DropTable.DropData { m_item = ObjectDB.instance.GetItemPrefab(prefab), m_stackMin = 1, m_stackMax = 1, m_weight = 1f });
                return table;
            }

            /// Breaks a pile of the given prefab that drops one idol, and returns the prefab names of what fell out.
            public string[] Smash(string pile, string idol)
            {
                GameObject go = Track(new GameObject(pile));
                go.AddComponent<Destructible>();
                go.AddComponent<DropOnDestroyed>().m_dropWhenDestroyed = Drops(idol);
                // The ItemDrops that existed before the hit; any found afterwards are what the
                // pile dropped.
                var before = new HashSet<ItemDrop>(UnityEngine.Object.FindObjectsOfType<ItemDrop>());
                // 10 blunt damage is what the test uses to break the pile and make it drop its
                // table.
                go.GetComponent<Destructible>().Damage(new HitData { m_damage = new HitData.DamageTypes { m_blunt = 10f } });
                ItemDrop[] dropped = UnityEngine.Object.FindObjectsOfType<ItemDrop>().Where(d => !before.Contains(d)).ToArray();
                foreach (ItemDrop drop in dropped) Track(drop.gameObject);
                // Returns prefab names, so dropped copies compare as "Upgrader7Weapon" instead of
                // carrying Unity's clone suffix.
                return dropped.Select(d => Utils.GetPrefabName(d.gameObject)).ToArray();
            }

            public string CenterMessage() =>
                (string)typeof(MessageHud).GetField("m_centerMessage", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(MessageHud.instance);

            public void Dispose()
            {
                foreach (GameObject go in m_objects) UnityEngine.Object.DestroyImmediate(go);
                // ObjectDB's private static instance is cleared, so the next world's ObjectDB can
                // take its place.
                typeof(ObjectDB).GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
                ZDOMan.instance = null;
                Player.m_localPlayer = null;
                Gate.Value = m_gateWas;
            }
        }
    }
}
