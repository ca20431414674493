/*
 * Builds small scenes of game components and drives them through the plugin's behaviour, checking
 * the text, markers, player custom data and timings that result. Each test creates what it needs
 * through a Scene, calls the game's own methods (some by name through Call, Get and Set) and lets
 * time pass only by EngineLoop stepping or direct calls such as SEMan.Update, so every assertion
 * follows a fixed number of steps or seconds. Features behind a config switch get a second test
 * that binds the same entry, turns it off and sets it back in a finally block, so later tests see
 * it on. Scene keeps every object it makes and, on dispose, destroys them, clears the local player
 * and puts back the ZDOMan and ZRoutedRpc singletons it saw when created.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using static FenvoBex.Tests.Reflect;

namespace FenvoBex.Tests
{
    /// <summary>
    /// Tests share static state (config entries, Player.m_localPlayer, Game.m_noMap), so each one
    /// that changes it restores it in a finally block, which runs before the using-declared Scene
    /// is disposed at the end of the method.
    /// </summary>
    public class HudJobTests
    {
        /// <summary>
        /// Name of the child a marked list element carries; MarkerShown counts it as visible only
        /// if it exists, is active and its Label child reads "!".
        /// </summary>
        private const string Marker = "BB_NewUnlockMarker";

        [Fact]
        public void J16_NewPiecesAndRecipesKeepTheirMarkerUntilHoveredOrSelected()
        {
            using var scene = new Scene();
            Player player = scene.Player();
            Hud hud = scene.Add<Hud>("Hud");
            hud.m_pieceListRoot = scene.Make("PieceList", typeof(RectTransform)).GetComponent<RectTransform>();
            // Two pieces on one hammer give two list children in table order, index 0 the wall and
            // index 1 the floor.
            EquipHammer(scene, player, "wood_wall", "wood_floor");

            // UpdatePieceList is invoked by name with the player, and it builds the children
            // together with their markers.
            Call(hud, "UpdatePieceList", player);
            Transform wall = hud.m_pieceListRoot.GetChild(0), floor = hud.m_pieceListRoot.GetChild(1);
            Assert.True(MarkerShown(wall) && MarkerShown(floor));
            // Hovering takes a null event; the flag is stored under fenvobex_seen_piece_ plus the
            // piece name, and only the hovered element loses its marker.
            wall.GetComponent<UIInputHandler>().OnPointerEnter(null);
            Assert.Equal("1", player.m_customData["fenvobex_seen_piece_wood_wall"]);
            Assert.False(MarkerShown(wall));
            Assert.True(MarkerShown(floor));

            InventoryGui gui = CraftingScreen(scene, ("ShieldWood", "Wood shield"), ("Club", "Club"));
            gui.Show(null);
            GameObject shield = Elements(gui)[0], club = Elements(gui)[1];
            Assert.True(MarkerShown(shield.transform) && MarkerShown(club.transform));
            // Selecting a recipe through its button counts as seen, just as hovering does; the
            // recipe key lowercases the prefab name and adds _craft_q1, so ShieldWood becomes
            // fenvobex_seen_recipe_shieldwood_craft_q1.
            shield.GetComponent<Button>().onClick.Invoke();
            Assert.Equal("1", player.m_customData["fenvobex_seen_recipe_shieldwood_craft_q1"]);
            Assert.False(MarkerShown(shield.transform));
            Assert.True(MarkerShown(club.transform));
            // The club entry has no key at all until it is hovered.
            Assert.False(player.m_customData.ContainsKey("fenvobex_seen_recipe_club_craft_q1"));
            club.GetComponent<UIInputHandler>().OnPointerEnter(null);
            Assert.Equal("1", player.m_customData["fenvobex_seen_recipe_club_craft_q1"]);
            Assert.False(MarkerShown(club.transform));
        }

        [Fact]
        public void J16_OffHidesShownMarkersAndHoveringStoresNothing()
        {
            // ConfigFile.Bind returns the entry already registered under this section and key, so
            // setting Value here switches the feature the plugin reads; the default passed in is
            // the value the finally block restores.
            ConfigEntry<bool> markers = Bind("Features", "BuildAndRecipeUnlockMarkers", true);
            using var scene = new Scene();
            try
            {
                Player player = scene.Player();
                Hud hud = scene.Add<Hud>("Hud");
                hud.m_pieceListRoot = scene.Make("PieceList", typeof(RectTransform)).GetComponent<RectTransform>();
                EquipHammer(scene, player, "wood_wall");
                Call(hud, "UpdatePieceList", player);
                Transform wall = hud.m_pieceListRoot.GetChild(0);
                Assert.True(MarkerShown(wall));

                // With the switch off, a rebuild hides the marker already shown on the same child,
                // and hovering afterwards must leave m_customData completely empty.
                markers.Value = false;
                Call(hud, "UpdatePieceList", player);
                Assert.False(MarkerShown(wall));
                wall.GetComponent<UIInputHandler>().OnPointerEnter(null);
                Assert.Empty(player.m_customData);
            }
            finally
            {
                markers.Value = true;
            }
        }

        [Fact]
        public void J17_SortButtonStoresTheChoiceAndTheListComesInNameOrder()
        {
            using var scene = new Scene();
            Player player = scene.Player();
            // Display names decide A-Z order: Club, Stone axe, Wood shield gives Club, AxeStone,
            // ShieldWood, whereas sorting the prefab names would put AxeStone first, so the sort
            // reads m_shared.m_name.
            InventoryGui gui = CraftingScreen(scene, ("ShieldWood", "Wood shield"), ("Club", "Club"), ("AxeStone", "Stone axe"));
            gui.Show(null);
            // The toggle is looked up by name directly under m_crafting after Show, with its
            // caption in a Label child.
            Button toggle = gui.m_crafting.Find("BB_SortToggle").GetComponent<Button>();
            Assert.Equal("Sort: Classic", toggle.transform.Find("Label").GetComponent<TMP_Text>().text);
            // Classic order is the order the recipes were added to ObjectDB.
            Assert.Equal(new[] { "ShieldWood", "Club", "AxeStone" }, RecipeOrder(gui));

            // Each click flips the mode, stores it under the player's unique key sortcraft (Name
            // or Original) and rebuilds the list at once.
            toggle.onClick.Invoke();
            Assert.Equal("Sort: A-Z", toggle.transform.Find("Label").GetComponent<TMP_Text>().text);
            Assert.True(player.TryGetUniqueKeyValue("sortcraft", out string sort));
            Assert.Equal("Name", sort);
            Assert.Equal(new[] { "Club", "AxeStone", "ShieldWood" }, RecipeOrder(gui));

            toggle.onClick.Invoke();
            Assert.True(player.TryGetUniqueKeyValue("sortcraft", out sort));
            Assert.Equal("Original", sort);
            Assert.Equal(new[] { "ShieldWood", "Club", "AxeStone" }, RecipeOrder(gui));
        }

        [Fact]
        public void J17_TurningTheToggleOffRemovesTheButtonOnTheNextShow()
        {
            ConfigEntry<bool> sortToggle = Bind("Features", "CraftingSortToggle", true);
            using var scene = new Scene();
            try
            {
                scene.Player();
                InventoryGui gui = CraftingScreen(scene, ("Club", "Club"));
                gui.Show(null);
                Assert.NotNull(gui.m_crafting.Find("BB_SortToggle"));
                sortToggle.Value = false;
                // The second Show runs with the switch off; the button is checked only after one
                // loop step, so its removal need not happen inside Show itself.
                gui.Show(null);
                EngineLoop.Step();
                Assert.Null(gui.m_crafting.Find("BB_SortToggle"));
            }
            finally
            {
                sortToggle.Value = true;
            }
        }

        [Fact]
        public void J44_DarknessFallsShowsOnceWhenDayTurnsToNight()
        {
            using var scene = new Scene();
            MessageHud messages = scene.Add<MessageHud>("MessageHud");
            // A day lasts 100 seconds here; the assertions pin the center message to appear after
            // the first RunFor(20f, 1f) and by the end of the next 10 seconds.
            scene.Add<EnvMan>("EnvMan").m_dayLengthSec = 100L;
            scene.Player();
            EngineLoop.RunFor(20f, 1f);
            Assert.Equal("", Get<string>(messages, "m_centerMessage"));
            EngineLoop.RunFor(10f, 1f);
            Assert.Equal("Darkness Falls", Get<string>(messages, "m_centerMessage"));
            // The message is cleared by hand so a repeat would be visible; none comes in the
            // following 15 seconds of the same night.
            Set(messages, "m_centerMessage", "");
            EngineLoop.RunFor(15f, 1f);
            Assert.Equal("", Get<string>(messages, "m_centerMessage"));
        }

        [Fact]
        public void J44_NoPopupWhenLoadingIntoNightWhileTimeSkipsOrWhenOff()
        {
            ConfigEntry<bool> popup = Bind("Features", "NightPopup", true);
            using var scene = new Scene();
            try
            {
                MessageHud messages = scene.Add<MessageHud>("MessageHud");
                EnvMan env = scene.Add<EnvMan>("EnvMan");
                env.m_dayLengthSec = 100L;
                // Thirty seconds run before the player exists, past the point where the previous
                // test already sees dusk, so the player arrives in a night under way; 75 more
                // seconds then bring the clock back to day.
                EngineLoop.RunFor(30f, 1f);
                scene.Player();
                EngineLoop.RunFor(75f, 1f);
                Assert.False(EnvMan.IsNight());

                // The skip reaches morning without an ordinary dusk; 13 seconds later the skip is
                // over and it is day.
                env.SkipToMorning();
                EngineLoop.RunFor(13f, 1f);
                Assert.False(env.IsTimeSkipping() || EnvMan.IsNight());

                // The switch is off for the 50 seconds in which night begins, then on for 5 more;
                // the message is never cleared in this test, so the final empty check covers the
                // loaded night, the skip and the dusk passed while off.
                popup.Value = false;
                EngineLoop.RunFor(50f, 1f);
                popup.Value = true;
                EngineLoop.RunFor(5f, 1f);
                Assert.True(EnvMan.IsNight());
                Assert.Equal("", Get<string>(messages, "m_centerMessage"));
            }
            finally
            {
                popup.Value = true;
            }
        }

        [Fact]
        public void J45_NearingTheTraderTellsTheDirectionAndItsMapIconShowsTheBannerOnce()
        {
            using var scene = new Scene();
            MessageHud messages = scene.Add<MessageHud>("MessageHud");
            ZNet net = scene.Add<ZNet>("ZNet");
            ZoneSystem zones = scene.Add<ZoneSystem>("ZoneSystem");
            // AddTrader returns the zone key so the instance's placed flag can be changed later.
            Vector2s zone = AddTrader(zones, new Vector3(1000f, 30f, 0f));
            Player player = scene.Player();
            // At the origin the trader is about 1000 units away, beyond the 600 default bound in
            // the next test, so nothing is said.
            EngineLoop.Step();
            Assert.Equal("", Get<string>(messages, "m_centerMessage"));
            player.transform.position = new Vector3(500f, 0f, 0f);
            EngineLoop.Step();
            // At x 500 the trader is about 500 units away along +x, which is reported as east.
            Assert.Equal("You sense potential to the east.", Get<string>(messages, "m_centerMessage"));
            Set(messages, "m_centerMessage", "");
            // A further step inside the radius repeats nothing.
            EngineLoop.Step();
            Assert.Equal("", Get<string>(messages, "m_centerMessage"));

            var icons = new Dictionary<Vector3, string>();
            // While the instance is unplaced, collecting map icons posts no banner.
            zones.GetLocationIcons(icons);
            Assert.Equal("", Get<string>(messages, "m_biomeFoundMessage"));
            // The instance is copied out, its placed flag set and written back, so the change
            // reaches the dictionary even if the type is a value type.
            ZoneSystem.LocationInstance trader = zones.m_locationInstances[zone];
            trader.m_placed = true;
            zones.m_locationInstances[zone] = trader;
            zones.GetLocationIcons(icons);
            // The banner goes to m_biomeFoundMessage and is recorded in custom data under a key
            // ending in the world UID, so it shows once; the call after clearing stays silent.
            Assert.Equal("Haldor", Get<string>(messages, "m_biomeFoundMessage"));
            Assert.Equal("1", player.m_customData["fenvobex_haldor_banner_shown_" + net.GetWorldUID()]);
            Set(messages, "m_biomeFoundMessage", "");
            zones.GetLocationIcons(icons);
            Assert.Equal("", Get<string>(messages, "m_biomeFoundMessage"));
        }

        [Fact]
        public void J45_RadiusComesFromTheConfigDiscoveryEndsTheSenseAndOffShowsNothing()
        {
            ConfigEntry<float> radius = Bind("Tuning", "HaldorSenseRadius", 600f);
            ConfigEntry<bool> sense = Bind("Features", "HaldorSense", true);
            using var scene = new Scene();
            try
            {
                // The radius is cut to 400 before any step, so a distance of 500 is out of range
                // and one of 300 is in.
                radius.Value = 400f;
                MessageHud messages = scene.Add<MessageHud>("MessageHud");
                ZNet net = scene.Add<ZNet>("ZNet");
                ZoneSystem zones = scene.Add<ZoneSystem>("ZoneSystem");
                AddTrader(zones, new Vector3(0f, 0f, 1000f), placed: true);
                Player player = scene.Player();
                // Trader at z 1000, player at z 500: 500 units apart, outside 400.
                player.transform.position = new Vector3(0f, 0f, 500f);
                EngineLoop.Step();
                Assert.Equal("", Get<string>(messages, "m_centerMessage"));
                player.transform.position = new Vector3(0f, 0f, 700f);
                EngineLoop.Step();
                // At z 700 the gap is 300 and the trader lies along +z, reported as north.
                Assert.Equal("You sense potential to the north.", Get<string>(messages, "m_centerMessage"));

                // Collecting icons for a placed trader counts as discovering it; after that,
                // leaving the radius and entering it again posts no sense message.
                zones.GetLocationIcons(new Dictionary<Vector3, string>());
                Set(messages, "m_centerMessage", "");
                player.transform.position = Vector3.zero;
                EngineLoop.Step();
                player.transform.position = new Vector3(0f, 0f, 700f);
                EngineLoop.Step();
                Assert.Equal("", Get<string>(messages, "m_centerMessage"));

                // With the sense off, ZNet is replaced by a new instance and the banner field
                // cleared; a re-entry followed by an icon pass must leave both messages empty.
                sense.Value = false;
                Object.DestroyImmediate(net.gameObject);
                scene.Add<ZNet>("ZNet");
                Set(messages, "m_biomeFoundMessage", "");
                player.transform.position = Vector3.zero;
                EngineLoop.Step();
                player.transform.position = new Vector3(0f, 0f, 700f);
                EngineLoop.Step();
                zones.GetLocationIcons(new Dictionary<Vector3, string>());
                Assert.Equal("", Get<string>(messages, "m_centerMessage"));
                Assert.Equal("", Get<string>(messages, "m_biomeFoundMessage"));
            }
            finally
            {
                radius.Value = 600f;
                sense.Value = true;
            }
        }

        [Fact]
        public void J46_HoverShowsHowFarAPlantHasGrownAndAPickedBushHasRegrown()
        {
            using var scene = new Scene();
            // A ZNet and a single 1-second step come before anything is planted or placed.
            scene.Add<ZNet>("ZNet");
            EngineLoop.Step(1f);
            // Planted gives a carrot sapling with a 100-second grow time; the bush respawns after
            // 10 minutes, which is 600 seconds.
            Plant plant = Planted(scene, 100f);
            Pickable bush = scene.Add<Pickable>("RaspberryBush");
            bush.m_respawnTimeMinutes = 10f;
            // Plant status goes on a new line below the name and bush status after a space; an
            // unpicked bush gets no suffix.
            Assert.Equal("sapling_carrot\n<color=orange>(recently planted)</color>", plant.GetHoverText());
            Assert.Equal("RaspberryBush", bush.GetHoverText());

            // Interact with a null user picks the bush and starts its respawn clock.
            bush.Interact(null, false, false);
            Assert.Equal("RaspberryBush <color=orange>(recently picked)</color>", bush.GetHoverText());
            EngineLoop.RunFor(50f, 1f);
            // At 50 of 100 seconds the plant reads growing, and at 90 of 100 it reads nearly
            // grown.
            Assert.Equal("sapling_carrot\n<color=orange>(growing)</color>", plant.GetHoverText());
            EngineLoop.RunFor(40f, 1f);
            Assert.Equal("sapling_carrot\n<color=orange>(nearly grown)</color>", plant.GetHoverText());
            EngineLoop.RunFor(100f, 1f);
            // The bush has been picked for 190 of 600 seconds (50 + 40 + 100) and reads regrowing;
            // at 540 seconds, 90 percent, it reads nearly ripe.
            Assert.Equal("RaspberryBush <color=orange>(regrowing)</color>", bush.GetHoverText());
            EngineLoop.RunFor(350f, 1f);
            Assert.Equal("RaspberryBush <color=orange>(nearly ripe)</color>", bush.GetHoverText());
        }

        [Fact]
        public void J46_GrownPlantsAndTheSwitchedOffFeatureKeepTheGameText()
        {
            ConfigEntry<bool> timer = Bind("Features", "PlantGrowthTimer", true);
            using var scene = new Scene();
            try
            {
                scene.Add<ZNet>("ZNet");
                EngineLoop.Step(1f);
                // A 10-second plant is past its grow time after the 20-second run and shows only
                // its name, while the 100-second one is still young.
                Plant grown = Planted(scene, 10f);
                Plant young = Planted(scene, 100f);
                Pickable bush = scene.Add<Pickable>("RaspberryBush");
                bush.m_respawnTimeMinutes = 10f;
                bush.Interact(null, false, false);
                EngineLoop.RunFor(20f, 1f);
                Assert.Equal("sapling_carrot", grown.GetHoverText());

                // Switching off drops the suffix from the young plant as well, and the picked bush
                // shows an empty hover text.
                timer.Value = false;
                Assert.Equal("sapling_carrot", young.GetHoverText());
                Assert.Equal("", bush.GetHoverText());
            }
            finally
            {
                timer.Value = true;
            }
        }

        [Fact]
        public void J47_WithoutAMapTheBiomeNameShowsInTheCornerUntilTheMapOpens()
        {
            // Game.m_noMap is a static shared by all tests, so its value is saved here and
            // restored in finally.
            bool noMap = Game.m_noMap;
            using var scene = new Scene();
            try
            {
                Game.m_noMap = true;
                // After one step, the minimap has a BB_NoMapBiomeLabel child showing the player's
                // current biome name.
                Minimap map = NoMapScene(scene);
                EngineLoop.Step();
                TMP_Text label = map.transform.Find("BB_NoMapBiomeLabel").GetComponent<TMP_Text>();
                Assert.True(label.gameObject.activeSelf);
                Assert.Equal("Meadows", label.text);

                // The Map button is bound to M and held for exactly one step; that step opens the
                // minimap even in no-map mode and hides the label.
                ZInput.AddButton("Map", KeyCode.M);
                Input.SetKey(KeyCode.M, true);
                EngineLoop.Step();
                Input.SetKey(KeyCode.M, false);
                Assert.True(Minimap.IsOpen());
                Assert.False(label.gameObject.activeSelf);
            }
            finally
            {
                Game.m_noMap = noMap;
            }
        }

        [Fact]
        public void J47_LabelHidesWithAMapWithAMenuOpenOrWhenOff()
        {
            bool noMap = Game.m_noMap;
            ConfigEntry<bool> biomeLabel = Bind("Features", "NoMapBiomeLabel", true);
            using var scene = new Scene();
            try
            {
                // The label exists after a step even when a map is available, but it stays
                // inactive.
                Minimap map = NoMapScene(scene);
                Game.m_noMap = false;
                EngineLoop.Step();
                TMP_Text label = map.transform.Find("BB_NoMapBiomeLabel").GetComponent<TMP_Text>();
                Assert.False(label.gameObject.activeSelf);

                Game.m_noMap = true;
                // An open inventory hides the label while no-map mode is on.
                InventoryGui gui = scene.Add<InventoryGui>("InventoryGui");
                gui.Show(null);
                EngineLoop.Step();
                Assert.False(label.gameObject.activeSelf);

                gui.Hide();
                // Once the inventory is closed the switch alone decides: off hides the label and
                // on shows it again on the next step.
                biomeLabel.Value = false;
                EngineLoop.Step();
                Assert.False(label.gameObject.activeSelf);
                biomeLabel.Value = true;
                EngineLoop.Step();
                Assert.True(label.gameObject.activeSelf);
            }
            finally
            {
                Game.m_noMap = noMap;
                biomeLabel.Value = true;
            }
        }

        [Fact]
        public void J48_RestedStartsAfter15SecondsAndTheRestingIconCountsDown()
        {
            using var scene = new Scene();
            // StatusEffects registers Resting with a 20-second delay; reading 15 once ObjectDB is
            // active shows the delay is changed when the database wakes, not when the effect is
            // created.
            SE_Cozy resting = StatusEffects(scene);
            Assert.Equal(15f, resting.m_delay);
            Player player = scene.Player();
            Hud hud = StatusHud(scene);
            SEMan seman = player.GetSEMan();
            // The countdown is text in BB_RestingCountdown under the first status icon, updated on
            // each UpdateStatusEffects call.
            seman.AddStatusEffect("Resting".GetStableHashCode());
            Call(hud, "UpdateStatusEffects", seman.GetStatusEffects());
            Assert.Equal("15", Countdown(hud).text);

            // After 10.5 of 15 seconds, 4.5 remain and the text reads 5; after 14.5 it reads 1,
            // consistent with remaining time rounded up to whole seconds.
            seman.Update(10.5f);
            Call(hud, "UpdateStatusEffects", seman.GetStatusEffects());
            Assert.Equal("5", Countdown(hud).text);
            seman.Update(4f);
            Call(hud, "UpdateStatusEffects", seman.GetStatusEffects());
            Assert.Equal("1", Countdown(hud).text);
            Assert.False(seman.HaveStatusEffect("Rested".GetStableHashCode()));

            // At 15.5 seconds Rested has been applied and the countdown child is hidden.
            seman.Update(1f);
            Call(hud, "UpdateStatusEffects", seman.GetStatusEffects());
            Assert.True(seman.HaveStatusEffect("Rested".GetStableHashCode()));
            Assert.False(Countdown(hud).gameObject.activeSelf);
        }

        [Fact]
        public void J48_OffKeepsTheVanilla20SecondsWithoutCountdownAndOtherCozyEffectsAreLeftAlone()
        {
            ConfigEntry<bool> tweaks = Bind("Features", "RestingTweaks", true);
            using var scene = new Scene();
            try
            {
                // The switch is turned off before ObjectDB wakes, so Resting keeps its 20-second
                // delay.
                tweaks.Value = false;
                SE_Cozy resting = StatusEffects(scene);
                Assert.Equal(20f, resting.m_delay);
                // A cozy effect leading to Warm reads a delay of 10 after Setup.
                SE_Cozy warm = ScriptableObject.CreateInstance<SE_Cozy>();
                warm.m_statusEffect = "Warm";
                warm.Setup(null);
                Assert.Equal(10f, warm.m_delay);

                SEMan seman = scene.Player().GetSEMan();
                Hud hud = StatusHud(scene);
                seman.AddStatusEffect("Resting".GetStableHashCode());
                // At 16 seconds, past the tweaked 15 but short of 20, Rested is still absent and
                // the status element has no countdown child; 5 more seconds bring Rested.
                seman.Update(16f);
                Call(hud, "UpdateStatusEffects", seman.GetStatusEffects());
                Assert.False(seman.HaveStatusEffect("Rested".GetStableHashCode()));
                Assert.Null(hud.m_statusEffectListRoot.GetChild(0).Find("BB_RestingCountdown"));
                seman.Update(5f);
                Assert.True(seman.HaveStatusEffect("Rested".GetStableHashCode()));
            }
            finally
            {
                tweaks.Value = true;
            }
        }

        [Fact]
        public void J50_SeatedOnAShipTheCameraZoomsOutAndTheSailAndWindRingAllowCloserWind()
        {
            using var scene = new Scene();
            GameCamera camera = scene.Add<GameCamera>("GameCamera");
            // Camera limits are 6 normally and 12 on a boat.
            camera.m_maxDistance = 6f;
            camera.m_maxDistanceBoat = 12f;
            Player player = scene.Player();
            Ship ship = scene.Add<Ship>("Karve");
            GameObject seat = scene.Make("sit");
            seat.transform.SetParent(ship.transform, false);
            // The seat is a child of the Ship, so the attach point is on the ship.
            player.AttachStart(seat.transform, null, false, false, true, "attach_chair", Vector3.zero);
            // Distance 10 survives a step because the boat limit of 12 applies, and m_maxDistance
            // itself stays 6.
            Set(camera, "m_distance", 10f);
            EngineLoop.Step();
            Assert.Equal(10f, Get<float>(camera, "m_distance"));
            Assert.Equal(6f, camera.m_maxDistance);

            EnvMan env = scene.Add<EnvMan>("EnvMan");
            // Wind(34f) is the negated vector (sin 34°, 0, cos 34°), about (-0.559, 0, -0.829); at
            // 34° off the bow the factor must lie between 0.5 and 1.
            Set(env, "m_windDir", Wind(34f));
            Assert.InRange(WindFactor(ship), 0.5f, 1f);

            // WindHud gives the indicator a Circle image, and the sprite name decides whether a
            // ShipWindRingMesh is attached.
            Hud hud = WindHud(scene, "ship_circle_bw");
            BaseMeshEffect ring = hud.m_shipWindIndicatorRoot.Find("Circle").GetComponent<ShipWindRingMesh>();
            VertexHelper mesh = Quad();
            // Modifying a 4-vertex quad yields 9 × 361 = 3249 vertices.
            ring.ModifyMesh(mesh);
            Assert.Equal(9 * 361, mesh.currentVertCount);
            UIVertex edge45 = default;
            // Vertex 8 × 361 + 225 = 3113 must carry uv x 0.5 + 0.5·sin 45° ≈ 0.854 while it sits
            // at (sin 30°, cos 30°) ≈ (0.5, 0.866), so the texture is sampled at another angle
            // than where the vertex is drawn.
            mesh.PopulateUIVertex(ref edge45, 8 * 361 + 225);
            Assert.Equal(0.5f + 0.5f * Mathf.Sin(45f * Mathf.Deg2Rad), edge45.uv0.x, 4);
            Assert.Equal(Mathf.Sin(30f * Mathf.Deg2Rad), edge45.position.x, 4);
            Assert.Equal(Mathf.Cos(30f * Mathf.Deg2Rad), edge45.position.y, 4);
        }

        [Fact]
        public void J50_OffShipTheZoomStaysWithin30DegreesTheSailIsDeadAndOtherArtKeepsItsMesh()
        {
            using var scene = new Scene();
            GameCamera camera = scene.Add<GameCamera>("GameCamera");
            camera.m_maxDistance = 6f;
            camera.m_maxDistanceBoat = 12f;
            Player player = scene.Player();
            // The chair has no ship above it, so on the next step distance 10 is clamped to the
            // normal limit of 6.
            player.AttachStart(scene.Make("chair").transform, null, false, false, false, "attach_chair", Vector3.zero);
            Set(camera, "m_distance", 10f);
            EngineLoop.Step();
            Assert.Equal(6f, Get<float>(camera, "m_distance"));

            Ship ship = scene.Add<Ship>("Karve");
            EnvMan env = scene.Add<EnvMan>("EnvMan");
            // At 29° off the bow the factor is exactly 0, compared with at least 0.5 at 34°.
            Set(env, "m_windDir", Wind(29f));
            Assert.Equal(0f, WindFactor(ship));

            Hud hud = WindHud(scene, "other_circle");
            // A sprite named other_circle gets no ring component.
            Assert.Null(hud.m_shipWindIndicatorRoot.Find("Circle").GetComponent<ShipWindRingMesh>());
        }

        // ---- helpers ----

        private sealed class Scene : IDisposable
        {
            /// <summary>
            /// Every GameObject made through Make is listed here so Dispose can destroy it;
            /// children parented to these objects are destroyed with them.
            /// </summary>
            private readonly List<GameObject> m_objects = new List<GameObject>();
            /// <summary>
            /// The singletons seen at construction are written back on dispose, so whatever a test
            /// leaves in ZDOMan.instance and ZRoutedRpc.instance does not carry over.
            /// </summary>
            private readonly ZDOMan m_zdoMan = ZDOMan.instance;
            private readonly ZRoutedRpc m_routedRpc = ZRoutedRpc.instance;

            public GameObject Make(string name, params Type[] components)
            {
                var go = new GameObject(name, components);
                m_objects.Add(go);
                return go;
            }

            public T Add<T>(string name) where T : Component => Make(name).AddComponent<T>();

            /// <summary>
            /// Registers the new player as Player.m_localPlayer; global:: is needed because this
            /// method's own name hides the type inside the class.
            /// </summary>
            public Player Player()
            {
                Player player = Add<Player>("Player");
                global::Player.m_localPlayer = player;
                return player;
            }

            public void Dispose()
            {
                // The local player is cleared first, the objects are destroyed, the singletons
                // restored, and then one step runs on the emptied scene.
                global::Player.m_localPlayer = null;
                foreach (GameObject go in m_objects) Object.DestroyImmediate(go);
                ZDOMan.instance = m_zdoMan;
                ZRoutedRpc.instance = m_routedRpc;
                EngineLoop.Step();
            }
        }

        /// <summary>
        /// Binds under the plugin's own config, so the entry returned for an existing key is the
        /// one the plugin reads.
        /// </summary>
        private static ConfigEntry<T> Bind<T>(string section, string key, T value) => PluginHost.Plugin.Config.Bind(section, key, value);

        private static bool MarkerShown(Transform element)
        {
            Transform marker = element.Find(Marker);
            return marker != null && marker.gameObject.activeSelf && marker.Find("Label").GetComponent<TMP_Text>().text == "!";
        }

        private static void EquipHammer(Scene scene, Player player, params string[] pieces)
        {
            // Each piece's GameObject is added to m_pieces in argument order, which fixes the
            // child order of the piece list.
            PieceTable table = scene.Add<PieceTable>("_HammerPieceTable");
            foreach (string piece in pieces) table.m_pieces.Add(scene.Add<Piece>(piece).gameObject);
            var hammer = new ItemDrop.ItemData();
            hammer.m_shared.m_buildPieces = table;
            // No-placement-cost mode is set before the hammer is added and equipped.
            player.SetNoPlacementCost(true);
            player.GetInventory().AddItem(hammer);
            player.EquipItem(hammer);
        }

        private static InventoryGui CraftingScreen(Scene scene, params (string prefab, string name)[] items)
        {
            // Each item gets an ItemDrop named by its prefab, a display name, and a recipe named
            // Recipe_ plus the prefab name, added to ObjectDB in argument order.
            ObjectDB db = scene.Add<ObjectDB>("ObjectDB");
            foreach ((string prefab, string name) in items)
            {
                ItemDrop item = scene.Add<ItemDrop>(prefab);
                item.m_itemData.m_shared.m_name = name;
                Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
                recipe.name = "Recipe_" + prefab;
                recipe.m_item = item;
                db.m_recipes.Add(recipe);
            }
            InventoryGui gui = scene.Add<InventoryGui>("InventoryGui");
            gui.m_crafting = scene.Make("Crafting", typeof(RectTransform)).GetComponent<RectTransform>();
            gui.m_tabCraft = scene.Make("TabCraft", typeof(RectTransform), typeof(Button)).GetComponent<Button>();
            gui.m_recipeListRoot = scene.Make("RecipeList", typeof(RectTransform)).GetComponent<RectTransform>();
            // The recipe element prefab has a Button and a child text named name; the child goes
            // with the prefab on dispose.
            gui.m_recipeElementPrefab = scene.Make("RecipeElement", typeof(RectTransform), typeof(Button));
            new GameObject("name", typeof(RectTransform), typeof(TextMeshProUGUI)).transform.SetParent(gui.m_recipeElementPrefab.transform, false);
            return gui;
        }

        /// <summary>
        /// m_availableRecipes is read as a plain IList and cast element by element, giving the
        /// pairs in displayed order.
        /// </summary>
        private static List<InventoryGui.RecipeDataPair> Recipes(InventoryGui gui) =>
            Get<IList>(gui, "m_availableRecipes").Cast<InventoryGui.RecipeDataPair>().ToList();

        private static List<GameObject> Elements(InventoryGui gui) => Recipes(gui).Select(pair => pair.InterfaceElement).ToList();

        /// <summary>
        /// Order is reported by the ItemDrop object's name, that is, the prefab name.
        /// </summary>
        private static string[] RecipeOrder(InventoryGui gui) => Recipes(gui).Select(pair => pair.Recipe.m_item.name).ToArray();

        private static Vector2s AddTrader(ZoneSystem zones, Vector3 position, bool placed = false)
        {
            // The location has prefab name Vendor_BlackForest and m_iconPlaced set; the instance
            // is stored under the zone containing the position and replaces any instance already
            // there.
            var location = new ZoneSystem.ZoneLocation { m_prefabName = "Vendor_BlackForest", m_iconPlaced = true };
            Vector2s zone = ZoneSystem.GetZone(position);
            zones.m_locationInstances[zone] = new ZoneSystem.LocationInstance { m_location = location, m_position = position, m_placed = placed };
            return zone;
        }

        private static Plant Planted(Scene scene, float growTime)
        {
            GameObject sapling = scene.Make("sapling_carrot");
            sapling.AddComponent<ZNetView>();
            Plant plant = sapling.AddComponent<Plant>();
            // m_growTime and m_growTimeMax are set equal, so the grow time has no spread.
            plant.m_growTime = plant.m_growTimeMax = growTime;
            return plant;
        }

        private static Minimap NoMapScene(Scene scene)
        {
            // The biome text comes from the word biome_meadows; the player is created here, so
            // callers must not create another.
            Localization.instance.AddWord("biome_meadows", "Meadows");
            Set(scene.Player(), "m_currentBiome", Heightmap.Biome.Meadows);
            Minimap map = scene.Add<Minimap>("Minimap");
            // BiomeNameSmall is parented to the minimap and goes with it on dispose.
            map.m_biomeNameSmall = new GameObject("BiomeNameSmall", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
            map.m_biomeNameSmall.transform.SetParent(map.transform, false);
            return map;
        }

        private static SE_Cozy StatusEffects(Scene scene)
        {
            // The object starts inactive so ObjectDB's Awake waits until both effects are in
            // m_StatusEffects; Unity runs it at SetActive(true).
            GameObject dbObject = scene.Make("ObjectDB");
            dbObject.SetActive(false);
            ObjectDB db = dbObject.AddComponent<ObjectDB>();
            SE_Cozy resting = ScriptableObject.CreateInstance<SE_Cozy>();
            resting.name = "Resting";
            resting.m_delay = 20f;
            resting.m_statusEffect = "Rested";
            SE_Stats rested = ScriptableObject.CreateInstance<SE_Stats>();
            rested.name = "Rested";
            db.m_StatusEffects.Add(resting);
            db.m_StatusEffects.Add(rested);
            dbObject.SetActive(true);
            return resting;
        }

        private static Hud StatusHud(Scene scene)
        {
            Hud hud = scene.Add<Hud>("Hud");
            hud.m_statusEffectListRoot = scene.Make("StatusEffects", typeof(RectTransform)).GetComponent<RectTransform>();
            // The template gets Icon and TimeText children, the latter with a TMP text.
            hud.m_statusEffectTemplate = scene.Make("StatusEffectTemplate", typeof(RectTransform)).GetComponent<RectTransform>();
            new GameObject("Icon", typeof(RectTransform)).transform.SetParent(hud.m_statusEffectTemplate, false);
            new GameObject("TimeText", typeof(RectTransform), typeof(TextMeshProUGUI)).transform.SetParent(hud.m_statusEffectTemplate, false);
            return hud;
        }

        private static TMP_Text Countdown(Hud hud) =>
            hud.m_statusEffectListRoot.GetChild(0).Find("BB_RestingCountdown").GetComponent<TMP_Text>();

        /// <summary>
        /// An angle of 0 gives (0, 0, -1), and 90 gives (-1, 0, 0).
        /// </summary>
        private static Vector3 Wind(float degreesOffTheBow) =>
            -new Vector3(Mathf.Sin(degreesOffTheBow * Mathf.Deg2Rad), 0f, Mathf.Cos(degreesOffTheBow * Mathf.Deg2Rad));

        /// <summary>
        /// GetWindAngleFactor is called by name and its boxed result is unboxed to float.
        /// </summary>
        private static float WindFactor(Ship ship) => (float)Call(ship, "GetWindAngleFactor");

        private static Hud WindHud(Scene scene, string spriteName)
        {
            GameObject hudObject = scene.Make("Hud");
            // The Hud object stays inactive until the Circle and its sprite exist, so the Hud's
            // Awake runs only after they are in place.
            hudObject.SetActive(false);
            Hud hud = hudObject.AddComponent<Hud>();
            hud.m_shipWindIndicatorRoot = scene.Make("WindIndicator", typeof(RectTransform)).GetComponent<RectTransform>();
            GameObject circle = new GameObject("Circle", typeof(RectTransform), typeof(Image));
            circle.transform.SetParent(hud.m_shipWindIndicatorRoot, false);
            circle.GetComponent<Image>().sprite = new Sprite { name = spriteName };
            hudObject.SetActive(true);
            return hud;
        }

        private static VertexHelper Quad()
        {
            var mesh = new VertexHelper();
            // Four corners of a 2 × 2 square centred on the origin, with uv mapped to 0..1, so
            // (-1, -1) maps to (0, 0) and (1, 1) to (1, 1); no triangles are added.
            foreach (Vector2 corner in new[] { new Vector2(-1f, -1f), new Vector2(-1f, 1f), new Vector2(1f, 1f), new Vector2(1f, -1f) })
            {
                mesh.AddVert(new UIVertex { position = corner, uv0 = new Vector4((corner.x + 1f) * 0.5f, (corner.y + 1f) * 0.5f, 0f, 0f) });
            }
            return mesh;
        }
    }
}
