/*
 * Each test builds a Scene around Spot, creates players, items and objects there, runs the game
 * code as it would run, directly or by name through Call, and compares stamina, forces, distances,
 * timers, pickups or wind. Config switches go through Set, whose Restore puts the old value back
 * when the using block ends, even after a failed assertion. Scene records the local player, the
 * ObjectDB and EnvMan instances and ZDOMan when made and writes them back on Dispose, after
 * destroying every root object within 100 m of Spot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;
using Xunit;
using static FenvoBex.Tests.Reflect;

namespace FenvoBex.Tests
{
    // Equipment and combat jobs J34-J43, played out far from the other tests' objects.
    public class CombatJobTests
    {
        /// <summary>
        /// Scene.Dispose removes every root object within 100 m of this point, so a test must keep
        /// its objects inside that radius.
        /// </summary>
        private static readonly Vector3 Spot = new Vector3(4100f, 0f, -4100f);

        [Fact]
        public void J34_TheLocalPlayersIronPickaxeSwingCostsEightStamina()
        {
            using var scene = new Scene();
            // The local player has 50 stamina here, so 42 left after one swing is the cost of 8
            // the tweak gives the iron pickaxe.
            Player player = scene.Player(1, true);
            ItemDrop.ItemData pickaxe = scene.Give(player, scene.Pickaxe("PickaxeIron"));
            Assert.True(player.EquipItem(pickaxe));
            Assert.True(player.StartAttack(null, false));
            Assert.Equal(42f, player.GetStamina(), 3);
        }

        [Fact]
        public void J34_EachTierHasItsCostWhileOtherSwingsAndTheSwitchedOffTweakKeepTheGamesCost()
        {
            using var scene = new Scene();
            Player local = scene.Player(1, true), remote = scene.Player(2, false);
            // Antler 6, bronze 7, black metal 10; 20 is the game's own charge here, seen for the
            // stone pickaxe, the non-local player, an axe and with EnablePickaxeStaminaTweaks off.
            Assert.Equal(6f, Swing(local, scene.Pickaxe("PickaxeAntler")), 3);
            Assert.Equal(7f, Swing(local, scene.Pickaxe("PickaxeBronze")), 3);
            Assert.Equal(10f, Swing(local, scene.Pickaxe("PickaxeBlackMetal")), 3);
            Assert.Equal(20f, Swing(local, scene.Pickaxe("PickaxeStone")), 3);
            Assert.Equal(20f, Swing(remote, scene.Pickaxe("PickaxeIron")), 3);
            Assert.Equal(20f, Swing(local, scene.Item("AxeIron")), 3);
            using (Set(FenvoBexPlugin.EnablePickaxeStaminaTweaks, false))
                Assert.Equal(20f, Swing(local, scene.Pickaxe("PickaxeIron")), 3);
        }

        [Fact]
        public void J35_ASwingIntoPlainDirtRefundsHalfTheStaminaPaid()
        {
            using var scene = new Scene();
            Player player = scene.Player(1, true);
            // Terrain, a Heightmap with a collider, one metre ahead at ground level: the iron
            // pickaxe's 8 less a refund of half gives 4 net.
            scene.Add("Terrain", Spot + Vector3.forward, typeof(Heightmap), typeof(SphereCollider));
            Assert.Equal(4f, Swing(player, scene.Pickaxe("PickaxeIron"), melee: true), 3);
        }

        [Fact]
        public void J35_RockAndBedrockHitsRefundNothingAndTheRefundFollowsTheTuningFraction()
        {
            using var scene = new Scene();
            Player player = scene.Player(1, true);
            ItemDrop.ItemData pickaxe = scene.Pickaxe("PickaxeIron");
            GameObject ground = scene.Add("Terrain", Spot + Vector3.forward, typeof(Heightmap), typeof(SphereCollider));
            // A fraction of 0.25 refunds 2 of the 8, leaving 6; with the refund off the full 8 is
            // paid.
            using (Set(FenvoBexPlugin.PickaxeDirtOnlyRefundFraction, 0.25f))
                Assert.Equal(6f, Swing(player, pickaxe, melee: true), 3);
            using (Set(FenvoBexPlugin.EnablePickaxeDirtOnlyRefund, false))
                Assert.Equal(8f, Swing(player, pickaxe, melee: true), 3);

            // A rock, a collider without a Heightmap, within reach makes the hit non-dirt, so
            // nothing is refunded; it is destroyed before the next case.
            GameObject rock = scene.Add("rock", Spot + Vector3.right, typeof(SphereCollider));
            Assert.Equal(8f, Swing(player, pickaxe, melee: true), 3);
            UnityEngine.Object.DestroyImmediate(rock);

            // Player and ground moved down to -9, where the hit counts as bedrock: again no
            // refund.
            player.transform.position = Spot + Vector3.down * 9f;
            ground.transform.position = Spot + Vector3.down * 9f + Vector3.forward;
            Assert.Equal(8f, Swing(player, pickaxe, melee: true), 3);
        }

        [Fact]
        public void J36_MacesGetForceFortyAndFourTimesOnTheSecondaryAttackWhenTheObjectDBWakes()
        {
            using var scene = new Scene();
            string[] maces = { "MaceBronze", "MaceIron", "MaceSilver", "MaceNeedle" };
            // The drop prefabs of four maces and an iron sword go into a fresh ObjectDB, whose
            // wake-up applies the tweak.
            ObjectDB db = scene.ObjectDB(maces.Append("SwordIron").Select(name => scene.Item(name).m_dropPrefab).ToArray());
            foreach (string mace in maces)
            {
                Assert.Equal(40f, Shared(db, mace).m_attackForce);
                Assert.Equal(4f, Shared(db, mace).m_secondaryAttack.m_forceMultiplier);
            }
            // The sword keeps 30 force and multiplier 1, so only maces are changed.
            Assert.Equal(30f, Shared(db, "SwordIron").m_attackForce);
            Assert.Equal(1f, Shared(db, "SwordIron").m_secondaryAttack.m_forceMultiplier);
        }

        [Fact]
        public void J36_SwitchedOffTheNextCopyOfTheObjectDBRestoresTheGamesKnockback()
        {
            using var scene = new Scene();
            ObjectDB db = scene.ObjectDB(scene.Item("MaceIron").m_dropPrefab);
            // A second, inactive ObjectDB, so its own Awake does not run; it holds the same prefab
            // list as db.
            GameObject inactive = scene.Add("_OtherDB", Spot);
            inactive.SetActive(false);
            ObjectDB other = inactive.AddComponent<ObjectDB>();
            other.m_items = db.m_items.ToList();
            // As both lists hold the same prefabs, copying with the tweak off must bring the maces
            // on db back to 30 and 1.
            using (Set(FenvoBexPlugin.EnableMaceKnockbackTweaks, false))
                db.CopyOtherDB(other);
            Assert.Equal(30f, Shared(db, "MaceIron").m_attackForce);
            Assert.Equal(1f, Shared(db, "MaceIron").m_secondaryAttack.m_forceMultiplier);
        }

        [Fact]
        public void J37_AHeavyCreatureOfMassFortyIsPushedOneAndAHalfTimesAsFar()
        {
            using var scene = new Scene();
            // Mass 40 gives 1.5 times the unscaled push; an unscaled push moves the body 1 unit,
            // as the unchanged cases of the next test show, so the distance reads directly as the
            // factor.
            Assert.Equal(1.5f, Pushed(scene.Add("Troll", Spot, typeof(Character), typeof(Rigidbody)), 40f), 3);
        }

        [Fact]
        public void J37_PlayersAndLightCreaturesAreUnchangedAndTheBoostStopsAtTwice()
        {
            using var scene = new Scene();
            // Mass 100000 stops at the cap of 2; a boar of mass 10, a Player and the switched-off
            // tweak all stay at 1.
            Assert.Equal(2f, Pushed(scene.Add("Lox", Spot, typeof(Character), typeof(Rigidbody)), 100000f), 3);
            Assert.Equal(1f, Pushed(scene.Add("Boar", Spot, typeof(Character), typeof(Rigidbody)), 10f), 3);
            Assert.Equal(1f, Pushed(scene.Add("Player", Spot, typeof(Player), typeof(Rigidbody)), 40f), 3);
            using (Set(FenvoBexPlugin.EnableCreaturePushbackScaling, false))
                Assert.Equal(1f, Pushed(scene.Add("Troll", Spot, typeof(Character), typeof(Rigidbody)), 40f), 3);
        }

        [Fact]
        public void J38_AThrownSpearCarriesItsThrowerSoAnotherPlayersAutoPickupSkipsItButAPickupByHandTakesIt()
        {
            using var scene = new Scene();
            // Thrower 11 is remote and player 12 local, so the auto pickup under test is another
            // player's.
            Player thrower = scene.Player(11, false), other = scene.Player(12, true);
            ItemDrop spear = scene.Throw(thrower, "SpearFlint");
            Assert.Equal("id:11", spear.m_itemData.m_customData["FenvoBex.ThrownSpearThrowerIdentity"]);
            Call(other, "AutoPickup", 0.1f);
            Assert.Empty(other.GetInventory().GetAllItems());
            // A pickup by hand still takes the spear, and the mark is removed from the item that
            // lands in the inventory.
            Assert.True(other.Pickup(spear.gameObject));
            Assert.False(other.GetInventory().GetAllItems().Single().m_customData.ContainsKey("FenvoBex.ThrownSpearThrowerIdentity"));
        }

        [Fact]
        public void J38_TheThrowerAutoPicksUpItsOwnSpearOtherThrowsAreNotMarkedAndOffLeavesAutoPickupAlone()
        {
            using var scene = new Scene();
            // Here the thrower is local and picks its own spear up automatically; the mark is gone
            // once it is in the inventory.
            Player thrower = scene.Player(11, true), other = scene.Player(12, false);
            scene.Throw(thrower, "SpearBronze");
            Call(thrower, "AutoPickup", 0.1f);
            Assert.False(thrower.GetInventory().GetAllItems().Single().m_customData.ContainsKey("FenvoBex.ThrownSpearThrowerIdentity"));

            // A thrown axe is not a spear and gets no custom data at all.
            Assert.Empty(scene.Throw(thrower, "AxeFlint").m_itemData.m_customData);
            using (Set(FenvoBexPlugin.EnableThrownSpearPickupProtection, false))
            {
                // With the protection off and another player local, a fresh spear carries no mark
                // and that player's auto pickup takes it.
                Player.m_localPlayer = other;
                Assert.Empty(scene.Throw(thrower, "SpearFlint").m_itemData.m_customData);
                Call(other, "AutoPickup", 0.1f);
                Assert.Contains(other.GetInventory().GetAllItems(), item => item.m_dropPrefab.name == "SpearFlint");
            }
        }

        [Fact]
        public void J39_ALoadedCrossbowStaysLoadedAcrossASwapAndFiringUnloadsIt()
        {
            using var scene = new Scene();
            Player player = scene.Player(1, true);
            ItemDrop.ItemData crossbow = scene.Give(player, scene.Crossbow()), axe = scene.Give(player, scene.Item("AxeIron"));
            // Load equips the crossbow, so the unloaded reading after the swap comes from the axe
            // being the weapon; back on the crossbow the load is kept in custom data as "1".
            Load(player, crossbow);
            Assert.True(player.EquipItem(axe));
            Assert.False(player.IsWeaponLoaded());
            Assert.True(player.EquipItem(crossbow));
            Assert.True(player.IsWeaponLoaded());
            Assert.Equal("1", crossbow.m_customData["FenvoBex.PersistentLoadedCrossbow"]);

            // Firing clears both the loaded state and the mark, and a second StartAttack on the
            // empty crossbow fails.
            Assert.True(player.StartAttack(null, false));
            Assert.False(player.IsWeaponLoaded());
            Assert.False(crossbow.m_customData.ContainsKey("FenvoBex.PersistentLoadedCrossbow"));
            Assert.False(player.StartAttack(null, false));
        }

        [Fact]
        public void J39_ABrokenCrossbowOrTheSwitchedOffFeatureUnloadsOnASwap()
        {
            using var scene = new Scene();
            Player player = scene.Player(1, true);
            ItemDrop.ItemData crossbow = scene.Give(player, scene.Crossbow()), axe = scene.Give(player, scene.Item("AxeIron"));
            // With persistence off the swap unloads and writes nothing to custom data.
            using (Set(FenvoBexPlugin.EnableCrossbowLoadedPersistence, false))
            {
                Load(player, crossbow);
                player.EquipItem(axe);
                player.EquipItem(crossbow);
                Assert.False(player.IsWeaponLoaded());
                Assert.Empty(crossbow.m_customData);
            }

            // With durability in use and at 0 the crossbow counts as broken, and the swap unloads
            // it even with the feature on.
            crossbow.m_shared.m_useDurability = true;
            crossbow.m_durability = 0f;
            Load(player, crossbow);
            player.EquipItem(axe);
            player.EquipItem(crossbow);
            Assert.False(player.IsWeaponLoaded());
            Assert.Empty(crossbow.m_customData);
        }

        [Fact]
        public void J40_AMonstersRagdollDropsItsLootAtHalfTheUsualDelay()
        {
            using var scene = new Scene();
            // A monster's ragdoll with m_ttl 4: halved, it is gone by 2.5 s, having dropped the
            // one Coins item its CharacterDrop holds.
            Ragdoll ragdoll = scene.Ragdoll(scene.Add("Greyling", Spot, typeof(Character), typeof(CharacterDrop)), 4f);
            EngineLoop.RunFor(2.5f);
            Assert.False(ragdoll);
            Assert.Single(UnityEngine.Object.FindObjectsOfType<ItemDrop>(), drop => drop.name == "Coins(Clone)");
        }

        [Fact]
        public void J40_APlayersRagdollAndTheSwitchedOffTweakKeepTheUsualDelay()
        {
            using var scene = new Scene();
            // A player's ragdoll and a monster's made with the tweak off both keep the 4 s: still
            // there at 2.5 s, gone by 4.5 s.
            Ragdoll corpse = scene.Ragdoll(scene.Add("Player", Spot, typeof(Player), typeof(CharacterDrop)), 4f);
            Ragdoll monster;
            using (Set(FenvoBexPlugin.EnableFasterMonsterLoot, false))
                monster = scene.Ragdoll(scene.Add("Greyling", Spot, typeof(Character), typeof(CharacterDrop)), 4f);
            EngineLoop.RunFor(2.5f);
            Assert.True(corpse);
            Assert.True(monster);
            EngineLoop.RunFor(2f);
            Assert.False(corpse);
            Assert.False(monster);
        }

        [Fact]
        public void J41_AColdEggBecomesAutoPickupWhileAWarmEggStaysPut()
        {
            using var scene = new Scene();
            // Two eggs 5 m apart, only the second beside a heat area; one engine step decides auto
            // pickup for both.
            ItemDrop cold = scene.Egg(Spot);
            ItemDrop warm = scene.Egg(Spot + Vector3.right * 5f);
            scene.Heat(warm.transform.position);
            EngineLoop.Step();
            Assert.True(cold.m_autoPickup);
            Assert.False(warm.m_autoPickup);
        }

        [Fact]
        public void J41_AGrowingEggStaysPutUntilItsFireGoesOutAndOffLeavesEggsAlone()
        {
            using var scene = new Scene();
            ItemDrop egg = scene.Egg(Spot);
            GameObject fire = scene.Heat(Spot);
            // Six seconds beside the fire start growth, seen as a positive s_growStart in the
            // egg's ZDO, and a growing egg must stay put.
            EngineLoop.RunFor(6f);
            Assert.True(egg.GetComponent<ZNetView>().GetZDO().GetFloat(ZDOVars.s_growStart) > 0f);
            Assert.False(egg.m_autoPickup);
            // With the fire gone, 5 s later the egg must have turned to auto pickup.
            UnityEngine.Object.DestroyImmediate(fire);
            EngineLoop.RunFor(5f);
            Assert.True(egg.m_autoPickup);

            using (Set(FenvoBexPlugin.EnableColdEggAutoPickup, false))
            {
                ItemDrop untouched = scene.Egg(Spot + Vector3.right * 5f);
                EngineLoop.RunFor(6f);
                Assert.False(untouched.m_autoPickup);
            }
        }

        [Fact]
        public void J42_ModerLastsTenMinutesAndTheWindBlowsAcrossTheLocalPlayersShip()
        {
            using var scene = new Scene();
            EnvMan env = scene.Add("_EnvMan", Spot).AddComponent<EnvMan>();
            Ship ship = scene.Add("Karve", Spot).AddComponent<Ship>();
            // The wind starts along world forward, so a ship turned 30 degrees gives a dot of cos
            // 30, 0.866, before Moder.
            ship.transform.rotation = Quaternion.Euler(0f, 30f, 0f);
            Player player = scene.Player(1, true);
            Call(ship, "OnTriggerEnter", player.GetComponent<Collider>());
            Assert.Equal(0.866f, Vector3.Dot(env.GetWindDir(), ship.transform.forward), 3);

            // Moder must last 600 s instead of the 300 Power gives, and turn the wind across the
            // ship: a unit vector at right angles to its forward.
            Assert.True(Power(player, "GP_Moder"));
            Assert.Equal(600f, player.GetSEMan().GetStatusEffect("GP_Moder".GetStableHashCode()).m_ttl);
            Vector3 wind = env.GetWindDir();
            Assert.Equal(0f, Vector3.Dot(wind, ship.transform.forward), 3);
            Assert.Equal(1f, wind.magnitude, 3);
        }

        [Fact]
        public void J42_OtherPowersKeepTheirTimeAndModerOffShipLeavesTheWind()
        {
            using var scene = new Scene();
            EnvMan env = scene.Add("_EnvMan", Spot).AddComponent<EnvMan>();
            Player player = scene.Player(1, true);
            // Eikthyr keeps the 300 s Power gives it, and Moder with no ship leaves the wind along
            // world forward.
            Assert.True(Power(player, "GP_Eikthyr"));
            Assert.Equal(300f, player.GetSEMan().GetStatusEffect("GP_Eikthyr".GetStableHashCode()).m_ttl);
            Assert.True(Power(player, "GP_Moder"));
            Assert.Equal(Vector3.forward, env.GetWindDir());
        }

        [Fact]
        public void J43_TheAsksvinCloakGivesItsTailwindBonusWhenRunningIntoTheWind()
        {
            using var scene = new Scene();
            scene.Add("_EnvMan", Spot).AddComponent<EnvMan>();
            SE_Stats cloak = WindStats("WindRun");
            float speed = 5f, drain = 10f;
            // Vector3.back runs against the forward wind: speed 5 becomes 6 and drain 10 becomes
            // 8, a fifth up and a fifth down, while the modifiers read back unchanged.
            cloak.ModifySpeed(5f, ref speed, null, Vector3.back);
            cloak.ModifyRunStaminaDrain(10f, ref drain, Vector3.back);
            Assert.Equal(6f, speed, 3);
            Assert.Equal(8f, drain, 3);
            Assert.Equal(0.4f, cloak.m_windMovementModifier);
            Assert.Equal(-0.4f, cloak.m_windRunStaminaModifier);
        }

        [Fact]
        public void J43_OtherWindEffectsKeepTheGamesHeadwindPenalty()
        {
            using var scene = new Scene();
            scene.Add("_EnvMan", Spot).AddComponent<EnvMan>();
            float speed = 5f;
            // SlowWind, with the same modifiers, still slows a run into the wind from 5 to 4.
            WindStats("SlowWind").ModifySpeed(5f, ref speed, null, Vector3.back);
            Assert.Equal(4f, speed, 3);
        }

        // The net stamina a swing costs: the attack starts (and for a melee swing, lands) as the game runs it.
        private static float Swing(Player player, ItemDrop.ItemData weapon, bool melee = false)
        {
            // Adds 100 first so a swing is not limited by stamina spent on earlier swings in the
            // same test.
            player.AddStamina(100f);
            float before = player.GetStamina();
            // A clone of the item's attack, so state left by one swing does not carry into the
            // next.
            Attack attack = weapon.m_shared.m_attack.Clone();
            Assert.True(attack.Start(player, null, null, null, null, weapon, null, 0f, 0f));
            // Only the landed hit can refund, so the refund tests pass melee: true and get cost
            // less refund.
            if (melee) Call(attack, "DoMeleeAttack");
            return before - player.GetStamina();
        }

        private static float Pushed(GameObject creature, float mass)
        {
            creature.GetComponent<Rigidbody>().mass = mass;
            Vector3 start = creature.transform.position;
            // Pushes forward with force 100; the result is how far the body moved.
            creature.GetComponent<Character>().ApplyPushback(Vector3.forward, 100f);
            return Vector3.Distance(start, creature.transform.position);
        }

        // A reload as the game runs it: the loading update queues the reload, and its end marks the weapon loaded.
        private static void Load(Player player, ItemDrop.ItemData weapon)
        {
            Assert.True(player.EquipItem(weapon));
            // The loading update must queue the reload, then SetWeaponLoaded finishes it as the
            // end of a reload would.
            Call(player, "UpdateWeaponLoading", weapon, 0.1f);
            Assert.True((bool)Call(player, "IsReloadActionQueued"));
            Call(player, "SetWeaponLoaded", weapon);
        }

        private static bool Power(Player player, string name)
        {
            StatusEffect power = ScriptableObject.CreateInstance<StatusEffect>();
            power.name = name;
            power.m_ttl = 300f;
            // m_guardianSE is non-public, so the chosen power is set by reflection before
            // ActivateGuardianPower uses it.
            typeof(Player).GetField("m_guardianSE", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(player, power);
            return player.ActivateGuardianPower();
        }

        private static SE_Stats WindStats(string name)
        {
            SE_Stats stats = ScriptableObject.CreateInstance<SE_Stats>();
            stats.name = name;
            stats.m_windMovementModifier = 0.4f;
            stats.m_windRunStaminaModifier = -0.4f;
            return stats;
        }

        private static ItemDrop.ItemData.SharedData Shared(ObjectDB db, string name) =>
            db.GetItemPrefab(name).GetComponent<ItemDrop>().m_itemData.m_shared;

        /// <summary>
        /// The Restore sets the entry back to the value read here, so a using block undoes the
        /// change even when an assertion throws.
        /// </summary>
        private static IDisposable Set<T>(ConfigEntry<T> entry, T value)
        {
            T previous = entry.Value;
            entry.Value = value;
            return new Restore(() => entry.Value = previous);
        }

        private sealed class Restore : IDisposable
        {
            private readonly Action m_undo;
            public Restore(Action undo) => m_undo = undo;
            public void Dispose() => m_undo();
        }

        // The objects of one test around Spot, with the prefabs under an inactive root as the game keeps its
        // assets; disposing destroys everything near Spot and puts the singletons back.
        private sealed class Scene : IDisposable
        {
            private static readonly FieldInfo s_objectDb = typeof(ObjectDB).GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static);
            private static readonly FieldInfo s_envMan = typeof(EnvMan).GetField("s_instance", BindingFlags.NonPublic | BindingFlags.Static);
            /// <summary>
            /// global:: is needed because Scene's own Player method hides the type name inside this
            /// class.
            /// </summary>
            private readonly Player m_localPlayer = global::Player.m_localPlayer;
            /// <summary>
            /// The ObjectDB and EnvMan instances are read through non-public static fields and
            /// written back in Dispose.
            /// </summary>
            private readonly object m_objectDb = s_objectDb.GetValue(null), m_envMan = s_envMan.GetValue(null);
            private readonly ZDOMan m_zdoMan = ZDOMan.instance;
            private readonly GameObject m_assets;

            public Scene()
            {
                Assert.NotNull(PluginHost.Plugin);
                // Inactive root, so prefabs stay dormant as assets and only instantiated copies
                // act; placed at Spot, so Dispose removes it too.
                m_assets = Add("_Assets", Spot);
                m_assets.SetActive(false);
            }

            public GameObject Add(string name, Vector3 at, params Type[] components)
            {
                var go = new GameObject(name);
                go.transform.position = at;
                foreach (Type component in components) go.AddComponent(component);
                return go;
            }

            public Player Player(long id, bool local)
            {
                Player player = Add("Player", Spot, typeof(Player), typeof(SphereCollider)).GetComponent<Player>();
                player.SetPlayerID(id, "Viking" + id);
                // OnSpawned is called only for players meant to be local.
                if (local) player.OnSpawned(false);
                return player;
            }

            public GameObject Prefab(string name, params Type[] components)
            {
                var prefab = new GameObject(name);
                prefab.transform.SetParent(m_assets.transform, false);
                foreach (Type component in components) prefab.AddComponent(component);
                return prefab;
            }

            public ItemDrop.ItemData Item(string name)
            {
                // The drop prefab is the prefab itself, which ObjectDB lookups and the
                // thrown-weapon clone names rely on.
                GameObject prefab = Prefab(name, typeof(ItemDrop));
                ItemDrop.ItemData item = prefab.GetComponent<ItemDrop>().m_itemData;
                item.m_shared.m_name = "$item_" + name.ToLowerInvariant();
                item.m_dropPrefab = prefab;
                return item;
            }

            public ItemDrop.ItemData Pickaxe(string name)
            {
                ItemDrop.ItemData pickaxe = Item(name);
                pickaxe.m_shared.m_attack.m_pickaxeSpecial = true;
                pickaxe.m_shared.m_attack.m_spawnOnHitTerrain = Prefab("digg_v3");
                return pickaxe;
            }

            public ItemDrop.ItemData Crossbow()
            {
                ItemDrop.ItemData crossbow = Item("CrossbowArbalest");
                crossbow.m_shared.m_attack.m_requiresReload = true;
                return crossbow;
            }

            public ItemDrop.ItemData Give(Player player, ItemDrop.ItemData item)
            {
                // The inventory gets a clone, and the clone is returned, because equipping needs
                // the item actually held.
                ItemDrop.ItemData copy = item.Clone();
                player.GetInventory().AddItem(copy);
                return copy;
            }

            public ObjectDB ObjectDB(params GameObject[] items)
            {
                GameObject go = Add("_ObjectDB", Spot);
                // m_items is set while the object is inactive, so Awake on SetActive(true) already
                // sees the list.
                go.SetActive(false);
                ObjectDB db = go.AddComponent<ObjectDB>();
                db.m_items = items.ToList();
                go.SetActive(true);
                return db;
            }

            // A projectile of the thrown weapon, set up by its thrower and landing where the players stand.
            public ItemDrop Throw(Player thrower, string weapon)
            {
                Projectile projectile = Add(weapon + "_projectile", Spot).AddComponent<Projectile>();
                projectile.m_respawnItemOnHit = true;
                // The projectile carries a clone of a fresh item and hits at Spot with
                // m_respawnItemOnHit, leaving an ItemDrop named weapon + "(Clone)"; the last match
                // is returned.
                projectile.Setup(thrower, Vector3.forward, 0f, null, Item(weapon).Clone(), null);
                Call(projectile, "OnHit", null, Spot, false, Vector3.up);
                return UnityEngine.Object.FindObjectsOfType<ItemDrop>().Last(drop => drop.name == weapon + "(Clone)");
            }

            public Ragdoll Ragdoll(GameObject victim, float ttl)
            {
                victim.GetComponent<CharacterDrop>().m_drops.Add(new CharacterDrop.Drop { m_prefab = Prefab("Coins", typeof(ItemDrop)) });
                GameObject go = Add(victim.name + "_ragdoll", Spot);
                // Inactive while m_ttl is set, so the ragdoll wakes with the test's lifetime;
                // Setup then hands it the victim's drops.
                go.SetActive(false);
                Ragdoll ragdoll = go.AddComponent<Ragdoll>();
                ragdoll.m_ttl = ttl;
                go.SetActive(true);
                ragdoll.Setup(Vector3.zero, 0f, 0f, 0f, victim.GetComponent<CharacterDrop>());
                return ragdoll;
            }

            public ItemDrop Egg(Vector3 at)
            {
                // A separate ZDOMan is made once per Scene, the first time an egg needs one;
                // Dispose puts the saved one back.
                if (ZDOMan.instance == m_zdoMan) new ZDOMan(41L);
                GameObject go = Add("ChickenEgg", at, typeof(ZNetView));
                ItemDrop egg = go.AddComponent<ItemDrop>();
                // Starts with auto pickup off, so any true later comes from the plugin.
                egg.m_autoPickup = false;
                go.AddComponent<EggGrow>();
                return egg;
            }

            public GameObject Heat(Vector3 at)
            {
                GameObject heat = Add("FireHeat", at, typeof(SphereCollider));
                heat.AddComponent<EffectArea>().m_type = EffectArea.Type.Heat;
                return heat;
            }

            public void Dispose()
            {
                // Inactive objects are included so the asset root and inactive databases go too;
                // only roots are destroyed, their children going with them.
                foreach (Transform t in UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None))
                {
                    if (t && t.parent == null && Vector3.Distance(t.position, Spot) < 100f) UnityEngine.Object.DestroyImmediate(t.gameObject);
                }
                global::Player.m_localPlayer = m_localPlayer;
                s_objectDb.SetValue(null, m_objectDb);
                s_envMan.SetValue(null, m_envMan);
                ZDOMan.instance = m_zdoMan;
            }
        }
    }
}
