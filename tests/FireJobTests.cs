// Jobs J15 (standing torch and kiln tweaks), J25 (alternate fire fuel) and J26 (wood fire colours and the fuel
// queue), driven through the loaded plugin and the stand-in game; then the rules of FireFuel's FuelQueue and FireTuning.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using static FenvoBex.Tests.Reflect;

namespace FenvoBex.Tests
{
    /// <summary>
    /// Reaches the plugin's FireFuel types by name through reflection. The World cases share the
    /// plugin's live config, and every test that flips a feature switch puts it back in a finally
    /// block.
    /// </summary>
    public class FireJobTests
    {
        /// <summary>
        /// The ZDO string key the fuel queue is saved under; World.Queue reads it.
        /// </summary>
        private const string QueueKey = "FenvoBex.FireFuelQueue.v1";
        private static readonly Assembly Mod = typeof(FenvoBexPlugin).Assembly;
        /// <summary>
        /// Both are looked up by full name in the plugin assembly; a wrong name gives null and the
        /// tests fail where they use it.
        /// </summary>
        private static readonly Type QueueType = Mod.GetType("FenvoBex.FireFuel.FuelQueue");
        private static readonly Type Tuning = Mod.GetType("FenvoBex.FireFuel.FireTuning");
        /// <summary>
        /// WoodFuel values 0, 1 and 2; these are the kind digits in saved queues such as
        /// "1|1:1.5|2:1", where each entry is kind:amount.
        /// </summary>
        private static readonly object Wood = Fuel(0), CoreWood = Fuel(1), AncientBark = Fuel(2);

        [Fact]
        public void SceneAwakeDoublesTorchBurnTimeFreesTheStandingTorchAndKeepsFineWoodOutOfTheKiln()
        {
            // The torch starts tied to a workbench so the test can see the tweak clear it.
            var workbench = new GameObject("piece_workbench").AddComponent<CraftingStation>();
            GameObject torch = Prefab("piece_groundtorch_wood"), brazier = Prefab("piece_brazierfloor01"), firePit = Prefab("fire_pit");
            torch.GetComponent<Piece>().m_craftingStation = workbench;
            var kiln = new GameObject("charcoal_kiln").AddComponent<Smelter>();
            // The kiln gets conversions from both Wood and FineWood; with the tweak on, only the
            // Wood conversion remains.
            Smelter.ItemConversion fromWood = new Smelter.ItemConversion { m_from = Item("Wood", "$item_wood") }, fromFineWood = new Smelter.ItemConversion { m_from = Item("FineWood", "$item_finewood") };
            kiln.m_conversion.AddRange(new[] { fromWood, fromFineWood });
            ItemDrop hoe = Item("Hoe", "$item_hoe");
            hoe.m_itemData.m_shared.m_buildPieces = new GameObject("_HoePieceTable").AddComponent<PieceTable>();
            GameObject[] prefabs = { torch, brazier, firePit, kiln.gameObject, hoe.gameObject };
            var scenes = new List<ZNetScene>();
            // The plugin's hoe fields as they were before this test, so cleanup destroys only hoes
            // made during it.
            GameObject[] hoesBefore = CustomHoes();
            try
            {
                ZNetScene scene = AwakeScene(prefabs, scenes);
                Fireplace torchFire = torch.GetComponent<Fireplace>();
                // With the tweak on, the torch burns 6 s per fuel instead of 3 and holds 5 fuel
                // instead of 10; the brazier also goes to 6 s but keeps 10; the fire pit stays at
                // 3 s.
                Assert.Equal((6f, 5f), (torchFire.m_secPerFuel, torchFire.m_maxFuel));
                Assert.Equal((6f, 10f), (brazier.GetComponent<Fireplace>().m_secPerFuel, brazier.GetComponent<Fireplace>().m_maxFuel));
                Assert.Equal(3f, firePit.GetComponent<Fireplace>().m_secPerFuel);
                Assert.Null(torch.GetComponent<Piece>().m_craftingStation);
                // A copy of the torch that the flint hoe can build, carrying the same 6 s and 5
                // fuel.
                GameObject hoeTorch = scene.GetPrefab("piece_groundtorch_wood_hoe");
                Assert.Equal((6f, 5f), (hoeTorch.GetComponent<Fireplace>().m_secPerFuel, hoeTorch.GetComponent<Fireplace>().m_maxFuel));
                Assert.Contains(hoeTorch, FlintHoePieces(scene));
                Assert.Equal(new[] { fromWood }, kiln.m_conversion.ToArray());

                // Switching the tweak off and waking a fresh scene undoes it on the same prefab
                // objects: the torch is back to 3 s and 10 fuel, the hoe torch leaves the flint
                // hoe's pieces and FineWood returns to the kiln.
                Feature("StandingTorchAndKilnTweaks").Value = false;
                scene = AwakeScene(prefabs, scenes);
                Assert.Equal((3f, 10f), (torchFire.m_secPerFuel, torchFire.m_maxFuel));
                Assert.Equal(3f, brazier.GetComponent<Fireplace>().m_secPerFuel);
                Assert.DoesNotContain(hoeTorch, FlintHoePieces(scene));
                Assert.Equal(new[] { fromWood, fromFineWood }, kiln.m_conversion.ToArray());
            }
            finally
            {
                // Puts the switch back on so later tests see it at its default.
                Feature("StandingTorchAndKilnTweaks").Value = true;
                // Objects made outside the prefabs array, which must be destroyed as well.
                GameObject[] parts = { workbench.gameObject, fromWood.m_from.gameObject, fromFineWood.m_from.gameObject, hoe.m_itemData.m_shared.m_buildPieces.gameObject };
                foreach (GameObject go in prefabs.Concat(parts).Concat(scenes.Select(s => s.gameObject))) Object.DestroyImmediate(go);
                // Flint and Bronze hoes first made from this test's Hoe go too, so the next world makes them from its own.
                foreach (GameObject made in CustomHoes().Where(h => h && !hoesBefore.Contains(h)))
                {
                    Object.DestroyImmediate(made.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces?.gameObject);
                    Object.DestroyImmediate(made);
                }
                // Cleared so no later test reaches a destroyed scene through the singleton.
                ZNetScene.instance = null;
            }
        }

        [Fact]
        public void AFireTakesCoreWoodFromAPlayerWithoutWood()
        {
            using var world = new World();
            // The player holds only three RoundLog and no Wood.
            var player = world.Player(("RoundLog", "$item_roundlog", 3));
            Fireplace fire = world.Fire();
            // Lighting adds one fuel and uses one log (3 to 2), while the fire's fuel item is
            // still the Wood prefab afterwards.
            Assert.True(fire.Interact(player, false, false));
            Assert.Equal(1f, world.Fuel(fire));
            Assert.Equal(2, player.GetInventory().CountItems("$item_roundlog"));
            Assert.Same(world.WoodPrefab, fire.m_fuelItem);
        }

        [Fact]
        public void WoodStaysFirstAncientBarkCanBeUsedDirectlyAndTheSwitchRestoresTheGamesRule()
        {
            using var world = new World();
            // One each of RoundLog, Wood and ElderBark: interacting uses the Wood and leaves the
            // RoundLog.
            var player = world.Player(("RoundLog", "$item_roundlog", 1), ("Wood", "$item_wood", 1), ("ElderBark", "$item_elderbark", 1));
            Fireplace fire = world.Fire();
            Assert.True(fire.Interact(player, false, false));
            Assert.Equal((0, 1), (player.GetInventory().CountItems("$item_wood"), player.GetInventory().CountItems("$item_roundlog")));
            // ElderBark can be fed directly, bringing the fire to 2 fuel.
            Assert.True(fire.UseItem(player, player.GetInventory().GetItem("$item_elderbark")));
            Assert.Equal((2f, 0), (world.Fuel(fire), player.GetInventory().CountItems("$item_elderbark")));
            try
            {
                // With the switch off, neither interacting nor feeding a RoundLog adds anything:
                // fuel stays 2 and the log stays in the inventory.
                Feature("AlternateFireFuel").Value = false;
                Assert.False(fire.Interact(player, false, false));
                Assert.False(fire.UseItem(player, player.GetInventory().GetItem("$item_roundlog")));
                Assert.Equal((2f, 1), (world.Fuel(fire), player.GetInventory().CountItems("$item_roundlog")));
            }
            finally
            {
                Feature("AlternateFireFuel").Value = true;
            }
        }

        [Fact]
        public void AFireRecordsItsFuelsInOrderAndTintsForTheOneBurningNow()
        {
            using var world = new World();
            Fireplace fire = world.Fire();
            Light light = fire.m_enabledObject.GetComponent<Light>();
            Assert.True(fire.Interact(world.Player(("RoundLog", "$item_roundlog", 1)), false, false));
            // One RoundLog gives "1|1:1", a single CoreWood batch of 1; the Wood added next is
            // appended as "|0:1".
            Assert.Equal("1|1:1", world.Queue(fire));
            Assert.True(fire.Interact(world.Player(("Wood", "$item_wood", 1)), false, false));
            Assert.Equal("1|1:1|0:1", world.Queue(fire));
            EngineLoop.RunFor(0.1f);
            Assert.NotNull(fire.GetComponent(Mod.GetType("FenvoBex.WoodFireTint")));
            // The light takes the tint of the batch burning now, the CoreWood added first, which
            // is the same 14.72° hue FireTuning gives CoreWood.
            Assert.Equal(14.72, Hue(light.color), 1);

            // At 5 s per fuel, just over one unit of the 2 burns in 6 s, leaving between 0.5 and
            // 1. The CoreWood batch is used up, a queue of only Wood saves as "", and the light
            // goes back to white.
            EngineLoop.RunFor(6f, 0.25f);
            Assert.InRange(world.Fuel(fire), 0.5f, 1f);
            Assert.Equal("", world.Queue(fire));
            Assert.Equal(Color.white, light.color);
        }

        [Fact]
        public void TrackingGoesOnWithColoursOffAndOnlyTheThreeFuelsAreStored()
        {
            using var world = new World();
            Fireplace fire = world.Fire();
            Light light = fire.m_enabledObject.GetComponent<Light>();
            // ElderBark tints the light to a hue of 240.43°.
            fire.Interact(world.Player(("ElderBark", "$item_elderbark", 1)), false, false);
            EngineLoop.RunFor(0.1f);
            Assert.Equal(240.43, Hue(light.color), 1);
            try
            {
                Feature("WoodFireColors").Value = false;
                // With colours off the light turns white, but tracking goes on: about 0.02 of the
                // first bark burned in 0.1 s, so 0.98 plus the new 1 gives the 1.9x matched below.
                fire.Interact(world.Player(("ElderBark", "$item_elderbark", 1)), false, false);
                Assert.Equal(Color.white, light.color);
                Assert.Matches(@"^1\|2:1\.9\d*$", world.Queue(fire));
            }
            finally
            {
                Feature("WoodFireColors").Value = true;
            }

            // A tagged packet carrying a tint marker (Oak = 3) and an untagged packet from a peer without the mod both
            // count as Wood.
            int marker = (int)typeof(FenvoBexPlugin).GetField("FireFuelPacketMarker", Any).GetValue(null);
            ZNetView view = fire.GetComponent<ZNetView>();
            // One RPC carries the marker followed by 3; the routed call has no arguments. Both are
            // merged into a single Wood batch (kind 0), so no kind 3 is ever stored.
            view.InvokeRPC("RPC_AddFuel", marker, 3);
            ZRoutedRpc.instance.InvokeRoutedRPC(view.GetZDO().GetOwner(), view.GetZDO().m_uid, "RPC_AddFuel");
            Assert.Matches(@"^1\|2:1\.9\d*\|0:(2|1\.9\d*)$", world.Queue(fire));
        }

        [Fact]
        public void FuelQueueMergesLikeBatchesAndBurnsTheOldestFirst()
        {
            object queue = Activator.CreateInstance(QueueType);
            // 1.0 and 0.5 of CoreWood merge into one 1.5 batch; the NaN and negative Wood amounts
            // are ignored. With the bark this gives "1|1:1.5|2:1", and the oldest batch, CoreWood,
            // is burning.
            Call(queue, "Add", CoreWood, 1.0);
            Call(queue, "Add", CoreWood, 0.5);
            Call(queue, "Add", Wood, double.NaN);
            Call(queue, "Add", Wood, -1.0);
            Call(queue, "Add", AncientBark, 1.0);
            Assert.Equal(("1|1:1.5|2:1", CoreWood), (Call(queue, "Save"), Get(queue, "Burning")));
            // Reconcile takes the fire's current fuel: 3.0 is more than the 2.5 queued, so the
            // extra 0.5 is appended as Wood.
            Call(queue, "Reconcile", 3.0);
            Assert.Equal("1|1:1.5|2:1|0:0.5", Call(queue, "Save"));
            // At 1.25 out of 3 queued, 1.75 has burned from the oldest end: the 1.5 of CoreWood is
            // gone and the bark drops from 1 to 0.75.
            Call(queue, "Reconcile", 1.25);
            Assert.Equal(("1|2:0.75|0:0.5", AncientBark, "1|2:0.75|0:0.5"), (Call(queue, "Save"), Get(queue, "Burning"), Call(queue, "SaveForWorld")));
            // NaN empties the queue to "1", which then reads as Wood only and saves "" for the
            // world.
            Call(queue, "Reconcile", double.NaN);
            Assert.Equal(("1", Wood, true, ""), (Call(queue, "Save"), Get(queue, "Burning"), Get(queue, "OnlyWood"), Call(queue, "SaveForWorld")));
        }

        [Fact]
        public void FuelQueueLoadsOnlyWhatSaveWritesAndNeverATintMarker()
        {
            // A saved queue loads back to the same text, and a queue of only Wood saves "" for the
            // world.
            Assert.Equal("1|1:2.5|0:1", Call(Load("1|1:2.5|0:1"), "Save"));
            Assert.Equal("", Call(Load("1|0:2"), "SaveForWorld"));
            // Each of these loads as an empty queue: null, empty, format 2, kind 3 (the marker),
            // one bad kind among good ones, a negative kind, a zero amount, NaN, no amount, a
            // non-numeric kind, and an amount 65536 characters too long.
            foreach (string bad in new[] { null, "", "2|1:1", "1|3:1", "1|1:2.5|4:1", "1|-1:1", "1|1:0", "1|1:NaN", "1|1", "1|x:1", "1|1:1" + new string('0', 65536) })
                Assert.Equal("1", Call(Load(bad), "Save"));
        }

        [Fact]
        public void FireTuningClampsHandEditsAndWritesDraftsOnlyOnSave()
        {
            // A unique temp file, so the test writes nothing to the plugin's own config.
            string path = Path.Combine(Path.GetTempPath(), "fenvobex-firetuning-" + Guid.NewGuid().ToString("N") + ".cfg");
            // A Wood hue of 400 that is out of range and a CoreWood saturation of 0.5 that is
            // valid.
            File.WriteAllText(path, "[Fire Tuning - Wood]\nHue = 400\n\n[Fire Tuning - Core Wood]\nSaturation = 0.5\n");
            var file = new ConfigFile(path, false);
            try
            {
                Call(Tuning, "Initialize", file);
                // The hue is clamped to 360, the saturation is taken as written, and AncientBark
                // keeps its default hue of 240.4309.
                Assert.Equal((360f, 0.5f, 240.4309f), ((float)Call(Tuning, "Get", Wood, 0), (float)Call(Tuning, "Get", CoreWood, 1), (float)Call(Tuning, "Get", AncientBark, 0)));
                int revision = (int)Get(Tuning, "Revision");
                // Three sets move the dial only once: it ends at 3 and Revision rises by exactly
                // one, so out-of-range and NaN inputs are clamped or dropped rather than stored.
                Call(Tuning, "Set", Wood, 2, 5f);
                Call(Tuning, "Set", Wood, 2, 3.0000001f);
                Call(Tuning, "Set", Wood, 2, float.NaN);
                Assert.Equal((3f, revision + 1, true), ((float)Call(Tuning, "Get", Wood, 2), (int)Get(Tuning, "Revision"), (bool)Call(Tuning, "Dirty", Wood)));
                // The change is only a draft until Save writes it to the file and clears Dirty;
                // the config file is left saving on every set.
                Assert.DoesNotContain("FlameBrightness = 3", File.ReadAllText(path));
                Call(Tuning, "Save", Wood);
                Assert.Contains("FlameBrightness = 3", File.ReadAllText(path));
                Assert.Equal((false, true), ((bool)Call(Tuning, "Dirty", Wood), file.SaveOnConfigSet));
                // Reset brings the Wood hue back to its default of 24.13043 and marks the entry
                // dirty again, unsaved.
                Call(Tuning, "Reset", Wood);
                Assert.Equal((24.13043f, true), ((float)Call(Tuning, "Get", Wood, 0), (bool)Call(Tuning, "Dirty", Wood)));
            }
            finally
            {
                // Points FireTuning back at the plugin's config before the temp file is deleted.
                Call(Tuning, "Initialize", PluginHost.Plugin.Config);
                File.Delete(path);
            }
        }

        [Fact]
        public void FireTuningRecoloursWoodOnlyWhenItsColourMovesAndKeysOnlyTheMaterialDials()
        {
            try
            {
                // With default dials Wood is not recoloured, while CoreWood and AncientBark are.
                Assert.Equal((false, true, true), ((bool)Call(Tuning, "Recolor", Wood), (bool)Call(Tuning, "Recolor", CoreWood), (bool)Call(Tuning, "Recolor", AncientBark)));
                Assert.Equal(14.72, Hue((Color)Call(Tuning, "Hue", CoreWood)), 1);
                // The key from the default dials, used to compare after each set.
                string key = (string)Call(Tuning, "MaterialKey", Wood);
                // Dials 4 and 9 change neither the recolour flag nor the material key.
                Call(Tuning, "Set", Wood, 4, 2f);
                Call(Tuning, "Set", Wood, 9, 2f);
                Assert.Equal((false, key), ((bool)Call(Tuning, "Recolor", Wood), Call(Tuning, "MaterialKey", Wood)));
                // Dial 3 at 0.5 moves the colour, so Wood is recoloured and its key changes.
                Call(Tuning, "Set", Wood, 3, 0.5f);
                Assert.True((bool)Call(Tuning, "Recolor", Wood));
                Assert.NotEqual(key, Call(Tuning, "MaterialKey", Wood));
                // With dial 3 at 0.35 Recolor is false again, yet dial 7 at 2 still changes the
                // key, so it is one of the material dials.
                Call(Tuning, "Set", Wood, 3, 0.35f);
                Call(Tuning, "Set", Wood, 7, 2f);
                Assert.False((bool)Call(Tuning, "Recolor", Wood));
                Assert.NotEqual(key, Call(Tuning, "MaterialKey", Wood));
            }
            finally
            {
                // Reloads the tuning from the plugin's config, discarding the dials set above.
                Call(Tuning, "Initialize", PluginHost.Plugin.Config);
            }
        }

        /// <summary>
        /// Bind returns the entry already bound under that section and key; the default of true
        /// applies only when no entry exists yet.
        /// </summary>
        private static ConfigEntry<bool> Feature(string key) => PluginHost.Plugin.Config.Bind("Features", key, true);
        private static object Fuel(int kind) => Enum.ToObject(Mod.GetType("FenvoBex.FireFuel.WoodFuel"), kind);
        private static object Load(string text) => QueueType.GetMethod("Load", Any).Invoke(null, new object[] { text });
        /// <summary>
        /// A Type target reads a static property and anything else an instance property, both
        /// through the Any binding flags.
        /// </summary>
        private static object Get(object target, string name) =>
            (target as Type ?? target.GetType()).GetProperty(name, Any).GetValue(target is Type ? null : target);

        /// <summary>
        /// RGBToHSV gives a hue from 0 to 1, which is scaled to degrees: 0.5 becomes 180.
        /// </summary>
        private static double Hue(Color color)
        {
            Color.RGBToHSV(color, out float h, out _, out _);
            return h * 360.0;
        }

        private static ItemDrop Item(string prefab, string token)
        {
            var drop = new GameObject(prefab).AddComponent<ItemDrop>();
            drop.m_itemData.m_shared.m_name = token;
            // Points the item at its own object as the drop prefab.
            drop.m_itemData.m_dropPrefab = drop.gameObject;
            return drop;
        }

        private static GameObject Prefab(string name) => new GameObject(name, typeof(Piece), typeof(Fireplace));

        /// ZNetScene wakes with the game's prefabs already in its list, as the game's scene holds them.
        private static ZNetScene AwakeScene(GameObject[] prefabs, List<ZNetScene> scenes)
        {
            // Adding ZNetScene while the object is inactive delays its Awake until
            // SetActive(true), after m_prefabs is filled.
            var go = new GameObject("_NetScene");
            go.SetActive(false);
            var scene = go.AddComponent<ZNetScene>();
            scene.m_prefabs.AddRange(prefabs);
            scenes.Add(scene);
            go.SetActive(true);
            return scene;
        }

        /// <summary>
        /// Reads the plugin's static hoe prefab fields; either one may be null before any world has
        /// made it.
        /// </summary>
        private static GameObject[] CustomHoes() =>
            new[] { "FlintHoePrefab", "BronzeHoePrefab" }.Select(name => (GameObject)typeof(FenvoBexPlugin).GetField(name, Any).GetValue(null)).ToArray();

        /// <summary>
        /// The pieces the flint hoe can build, taken from the HoeFlint prefab in the given scene.
        /// </summary>
        private static GameObject[] FlintHoePieces(ZNetScene scene) =>
            scene.GetPrefab("HoeFlint").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces.m_pieces.ToArray();

        /// A network session with one peer that owns everything: ZNet (with ZDOMan and ZRoutedRpc) and ZNetScene.
        private sealed class World : IDisposable
        {
            /// <summary>
            /// Every object the world makes; Dispose destroys them all.
            /// </summary>
            private readonly List<GameObject> objects = new List<GameObject>();
            internal readonly ItemDrop WoodPrefab;

            internal World()
            {
                objects.Add(new GameObject("_NetworkSession", typeof(ZNet)));
                objects.Add(new GameObject("_NetScene", typeof(ZNetScene)));
                // Kept on the world so Fire can use it as the fuel item and tests can check the
                // fire still points at it.
                WoodPrefab = Keep(Item("Wood", "$item_wood"));
            }

            private T Keep<T>(T component) where T : Component { objects.Add(component.gameObject); return component; }

            internal Player Player(params (string Prefab, string Token, int Stack)[] items)
            {
                var player = Keep(new GameObject("Player").AddComponent<Player>());
                foreach (var (prefab, token, stack) in items)
                {
                    // A clone, so each stack in the inventory has its own data with its own count.
                    ItemDrop.ItemData data = Keep(Item(prefab, token)).m_itemData.Clone();
                    data.m_stack = stack;
                    player.GetInventory().AddItem(data);
                }
                return player;
            }

            internal Fireplace Fire()
            {
                var go = new GameObject("fire_pit");
                objects.Add(go);
                go.AddComponent<ZNetView>();
                var fire = go.AddComponent<Fireplace>();
                // 5 s per fuel; the burn timings in the tests above are reckoned from this.
                fire.m_secPerFuel = 5f;
                fire.m_fuelItem = WoodPrefab;
                // The child that Light lives on; the tint tests read its colour.
                fire.m_enabledObject = new GameObject("_enabled");
                fire.m_enabledObject.transform.SetParent(go.transform);
                fire.m_enabledObject.AddComponent<Light>();
                return fire;
            }

            /// <summary>
            /// Fuel and queue are read from the fire's ZDO, where the game and plugin store them.
            /// </summary>
            internal float Fuel(Fireplace fire) => fire.GetComponent<ZNetView>().GetZDO().GetFloat(ZDOVars.s_fuel, 0f);
            internal string Queue(Fireplace fire) => fire.GetComponent<ZNetView>().GetZDO().GetString(QueueKey, "");

            public void Dispose()
            {
                foreach (GameObject go in objects) Object.DestroyImmediate(go);
                // Cleared so the next World starts without this session's network singletons.
                ZDOMan.instance = null;
                ZRoutedRpc.instance = null;
            }
        }
    }
}
