/*
 * Exercises the plugin's placement, oven hatch and Wisplight changes against live game components,
 * with each test building its own scene from bare GameObjects. The helpers at the bottom build the
 * pieces and walk them through the game's own paths, such as the placement ghost, TryPlacePiece,
 * UpdateSupport and the status effect manager. Private game members are reached by name through
 * the Reflect helpers. Every object goes through Track, so Dispose can clear the local player and
 * destroy the whole scene before the next test.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using static FenvoBex.Tests.Reflect;

namespace FenvoBex.Tests
{
    public class PlacementJobTests : IDisposable
    {
        /// <summary>
        /// Every object a test creates or finds; Dispose destroys them all.
        /// </summary>
        private readonly List<GameObject> m_objects = new List<GameObject>();

        public void Dispose()
        {
            Player.m_localPlayer = null;
            foreach (GameObject go in m_objects) Object.DestroyImmediate(go);
            // One more engine step lets the destroys settle before the next test builds its scene.
            EngineLoop.Step();
        }

        [Fact]
        public void J22_ASignGhostIsValidOnAChestAndThePlacedSignStaysAttachedWithWhiteText()
        {
            Player player = NewPlayer();
            // The chest gives no support itself, so the sign can only stay up through support
            // granted to signs on containers.
            Piece(Make("piece_chest_wood", new Vector3(0f, 0.5f, 0f)), supports: false).gameObject.AddComponent<Container>();
            GameObject signPrefab = SignPrefab();

            Assert.True(Place(player, signPrefab, new Vector3(0f, 0.9f, 0.45f)));
            // The placed instance is found by its clone name. The ghost was renamed and destroyed
            // in Place, so it can't match.
            GameObject sign = Track(GameObject.Find("sign(Clone)"));
            // SignPrefab sets the text to black, so white here shows placement recoloured it.
            Assert.Equal(Color.white, sign.GetComponent<Sign>().m_textWidget.color);

            Call(sign.GetComponent<WearNTear>(), "UpdateSupport");
            EngineLoop.Step();
            // Unity's bool conversion is false for a destroyed object, so this checks that the
            // support update did not break the sign.
            Assert.True(sign);
        }

        [Fact]
        public void J22_OnlySignsOnContainerPiecesGetTheExtraSupport()
        {
            Player player = NewPlayer();
            Piece(Make("piece_chest_wood", new Vector3(0f, 0.5f, 0f)), supports: false).gameObject.AddComponent<Container>();
            Piece(Make("stone_pile", new Vector3(10f, 0.5f, 0f)), supports: false);
            GameObject beam = Piece(Make("wood_beam", new Vector3(0f, 1000f, 0f))).gameObject;

            // A beam at the same spot on the chest is refused, and so is a sign on a non-container
            // pile.
            Assert.False(Place(player, beam, new Vector3(0f, 0.9f, 0.45f)));
            Assert.False(Place(player, SignPrefab(), new Vector3(10f, 0.9f, 0.45f)));

            WearNTear attachedBeam = Piece(Make("wood_beam", new Vector3(0f, 0.9f, 0.45f))).GetComponent<WearNTear>();
            Call(attachedBeam, "UpdateSupport");
            EngineLoop.Step();
            // A beam forced into the same spot collapses once support is updated, so the extra
            // support is for signs only.
            Assert.False(attachedBeam);
        }

        [Fact]
        public void J23_AStationExtensionGhostIgnoresWaterAndSpaceLimits()
        {
            Player player = NewPlayer();
            Make("ZoneSystem", Vector3.zero).AddComponent<ZoneSystem>();
            // A nearby object holding a StationExtension, which the space check would otherwise
            // count against the ghost.
            Make("piece_chest", new Vector3(1f, 0f, 0f)).AddComponent<StationExtension>();
            Piece extension = Piece(Make("forge_ext1", new Vector3(0f, 1000f, 0f)));
            extension.gameObject.AddComponent<StationExtension>();
            extension.m_noInWater = true;
            extension.m_spaceRequirement = 2f;
            Piece bench = Piece(Make("piece_bench", new Vector3(0f, 1000f, 0f)));
            bench.m_noInWater = true;

            // The ghost is a copy of the extension, so the asserts below read the ghost's own
            // flags rather than the prefab's.
            GameObject ghost = Ghost(player, extension.gameObject, Vector3.zero);
            Call(player, "UpdatePlacementGhost", false);
            Assert.Equal("Valid", Get<object>(player, "m_placementStatus").ToString());
            Assert.False(ghost.GetComponent<Piece>().m_noInWater);
            Assert.Equal(0f, ghost.GetComponent<Piece>().m_spaceRequirement);

            // A bench at the same spot keeps its water limit and stays Invalid, so the relief
            // applies only to extensions.
            Ghost(player, bench.gameObject, Vector3.zero);
            Call(player, "UpdatePlacementGhost", false);
            Assert.Equal("Invalid", Get<object>(player, "m_placementStatus").ToString());
        }

        [Fact]
        public void J24_TheOvenHatchGetsTheTightRadiusAndClosesOnlyAfterTheDelay()
        {
            GameObject prefab = OvenPrefab();
            ZNetScene scene = Scene(prefab);
            // The prefab's proxy collider was built with radius 2. Registering it with ZNetScene
            // narrows it to 0.3, checked to three decimals.
            Assert.Equal(0.3f, prefab.GetComponentInChildren<SphereCollider>().radius, 3);

            ProximityState hatch = PlaceOven(prefab);
            Collider player = NewPlayer().gameObject.AddComponent<SphereCollider>();
            Call(hatch, "OnTriggerEnter", player);
            Call(hatch, "OnTriggerExit", player);
            // After leaving, the hatch is still open at 4.8 s and closed by 5.2 s, so the close
            // delay lies between the two.
            EngineLoop.RunFor(4.8f);
            Assert.True(hatch.m_animator.GetBool("near"));
            EngineLoop.RunFor(0.4f);
            Assert.False(hatch.m_animator.GetBool("near"));
        }

        [Fact]
        public void J24_ComingBackKeepsTheHatchOpenTheRadiusFollowsTheConfigAndOffClosesAtOnce()
        {
            GameObject prefab = OvenPrefab();
            Scene(prefab);
            Collider player = NewPlayer().gameObject.AddComponent<SphereCollider>();
            float radius = FenvoBexPlugin.StoneOvenDoorTriggerRadius.Value;
            try
            {
                FenvoBexPlugin.StoneOvenDoorTriggerRadius.Value = 1.5f;
                ProximityState hatch = PlaceOven(prefab);
                // The config radius is read when the oven is placed, so it must be set before
                // PlaceOven.
                Assert.Equal(1.5f, hatch.GetComponent<SphereCollider>().radius, 3);

                Call(hatch, "OnTriggerEnter", player);
                Call(hatch, "OnTriggerExit", player);
                EngineLoop.RunFor(3f);
                Call(hatch, "OnTriggerEnter", player);
                // That is six seconds since the first exit, past the close delay. The door staying
                // open shows that re-entering cancelled the pending close.
                EngineLoop.RunFor(3f);
                Assert.True(hatch.m_animator.GetBool("near"));

                FenvoBexPlugin.EnableStoneOvenDoorTweaks.Value = false;
                Call(hatch, "OnTriggerExit", player);
                // With the tweaks off, leaving closes the hatch at once, with no delay.
                Assert.False(hatch.m_animator.GetBool("near"));
            }
            finally
            {
                // The config entries are shared across tests, so they are restored even when an
                // assert fails.
                FenvoBexPlugin.StoneOvenDoorTriggerRadius.Value = radius;
                FenvoBexPlugin.EnableStoneOvenDoorTweaks.Value = true;
            }
        }

        [Fact]
        public void J33_OutsideTheMistlandsTheWisplightIsLockedInFrontOfTheChest()
        {
            Player player = NewPlayer();
            player.transform.position = new Vector3(5f, 0f, 5f);
            player.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            SE_Demister demister = EquipWisplight(player, Heightmap.Biome.Meadows, out GameObject ball);
            Assert.NotEqual(string.Empty, demister.m_startMessage);

            player.transform.position = new Vector3(8f, 0f, 5f);
            RunWisplight(player, 10);
            // The chest point is the player's local offset (0, 1.15, 0.45). With a 90° yaw, local
            // forward is world +x, so at (8, 0, 5) the ball must sit at about (8.45, 1.15, 5).
            Vector3 chest = player.transform.position + player.transform.TransformVector(new Vector3(0f, 1.15f, 0.45f));
            Assert.True(Vector3.Distance(chest, ball.transform.position) < 0.001f);
            // The template ball starts with velocity (1, 1, 1), so zero here shows the lock
            // cleared it.
            Assert.Equal(Vector3.zero, ball.GetComponent<Rigidbody>().linearVelocity);
            Assert.Equal(Vector3.zero, Get<object>(demister, "m_ballVel"));
        }

        [Fact]
        public void J33_OffHidesTheBallVanillaOrbitAndTheMistlandsKeepTheGamesOrbit()
        {
            var mode = FenvoBexPlugin.WisplightOutsideMistlandsBehavior;
            try
            {
                mode.Value = FenvoBexPlugin.WisplightOutsideMistlandsMode.Off;
                SE_Demister hidden = EquipWisplight(NewPlayer(), Heightmap.Biome.Meadows, out GameObject ball);
                Assert.Equal(string.Empty, hidden.m_startMessage);
                Assert.False(ball);
                Assert.Null(Get<object>(hidden, "m_ballInstance"));

                mode.Value = FenvoBexPlugin.WisplightOutsideMistlandsMode.VanillaOrbit;
                AssertGameOrbit(Heightmap.Biome.Meadows);
                mode.Value = FenvoBexPlugin.WisplightOutsideMistlandsMode.LockedInPlace;
                AssertGameOrbit(Heightmap.Biome.Mistlands);
            }
            finally
            {
                mode.Value = FenvoBexPlugin.WisplightOutsideMistlandsMode.LockedInPlace;
            }
        }

        private void AssertGameOrbit(Heightmap.Biome biome)
        {
            Player player = NewPlayer();
            SE_Demister demister = EquipWisplight(player, biome, out GameObject ball);
            Vector3 chest = player.transform.position + player.transform.TransformVector(new Vector3(0f, 1.15f, 0.45f));
            Assert.True(ball);
            Assert.True(Vector3.Distance(chest, ball.transform.position) > 0.1f);
            Assert.NotEqual(Vector3.zero, Get<object>(demister, "m_ballVel"));
            // Removed now so that the next EquipWisplight call cannot pick up this ball through
            // its name-based fallback.
            Object.DestroyImmediate(ball);
        }

        /// Equips the Wisplight the way the game does (its status effect is added to the player), runs a few frames
        /// and returns the active effect and its ball.
        private SE_Demister EquipWisplight(Player player, Heightmap.Biome biome, out GameObject ball)
        {
            // The biome is written straight into the player, which is what decides between the
            // locked and the orbiting behaviour.
            Set(player, "m_currentBiome", biome);
            SE_Demister template = ScriptableObject.CreateInstance<SE_Demister>();
            template.name = "Demister";
            template.m_startMessage = "$se_demister_start";
            template.m_ballPrefab = Make("demister_ball", new Vector3(0f, 1000f, 0f));
            // A non-zero starting velocity lets the tests tell a locked ball from one that was
            // left alone.
            template.m_ballPrefab.AddComponent<Rigidbody>().linearVelocity = Vector3.one;
            var demister = (SE_Demister)player.GetSEMan().AddStatusEffect(template);
            RunWisplight(player, 30);
            // The ball is read from the effect's field first, falling back to a search by clone
            // name. In Off mode neither finds one, and ball stays null.
            ball = (GameObject)Get<object>(demister, "m_ballInstance") ?? GameObject.Find("demister_ball(Clone)");
            if (ball) Track(ball);
            return demister;
        }

        private static void RunWisplight(Player player, int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                EngineLoop.Step();
                // The status effect manager is updated by hand each frame after the engine step,
                // using that frame's delta time.
                player.GetSEMan().Update(Time.deltaTime);
            }
        }

        private GameObject OvenPrefab()
        {
            // Prefab-like objects are parked at y = 1000, away from the test area where clones are
            // placed.
            GameObject oven = Make("piece_oven", new Vector3(0f, 1000f, 0f));
            GameObject doors = new GameObject("doors");
            doors.transform.SetParent(oven.transform, false);
            GameObject proxy = new GameObject("HatchProxy");
            proxy.transform.SetParent(oven.transform, false);
            proxy.AddComponent<SphereCollider>().radius = 2f;
            // The proxy collider starts at radius 2, and the hatch drives the Animator on the
            // sibling doors object.
            proxy.AddComponent<ProximityState>().m_animator = doors.AddComponent<Animator>();
            return oven;
        }

        private ZNetScene Scene(GameObject prefab)
        {
            GameObject go = Make("_NetScene", Vector3.zero);
            // Adding ZNetScene to an inactive object holds back its Awake until SetActive(true),
            // so the prefab is already in m_prefabs when the scene initialises.
            go.SetActive(false);
            ZNetScene scene = go.AddComponent<ZNetScene>();
            scene.m_prefabs.Add(prefab);
            go.SetActive(true);
            return scene;
        }

        private ProximityState PlaceOven(GameObject prefab)
        {
            GameObject oven = Track(Object.Instantiate(prefab, new Vector3(20f, 0f, 0f), Quaternion.identity));
            // One step lets the new instance run its start-up code, which applies the configured
            // trigger radius.
            EngineLoop.Step();
            return oven.GetComponentInChildren<ProximityState>();
        }

        private GameObject SignPrefab()
        {
            GameObject sign = Make("sign", new Vector3(0f, 1000f, 0f));
            var text = new GameObject("Text", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
            // Black text, so a test can tell whether placement changed the colour.
            text.color = Color.black;
            text.transform.SetParent(sign.transform, false);
            Piece(sign).gameObject.AddComponent<Sign>();
            return sign;
        }

        private bool Place(Player player, GameObject prefab, Vector3 at)
        {
            Ghost(player, prefab, at);
            bool placed = (bool)Call(player, "TryPlacePiece", prefab.GetComponent<Piece>());
            // The ghost is destroyed whether or not placement succeeded, so a later Find cannot
            // match it and the next Place starts clean.
            Object.DestroyImmediate((GameObject)Get<object>(player, "m_placementGhost"));
            return placed;
        }

        /// The placement ghost the game keeps: a copy of the selected piece at the aimed point.
        private GameObject Ghost(Player player, GameObject prefab, Vector3 at)
        {
            GameObject ghost = Track(Object.Instantiate(prefab, at, Quaternion.identity));
            ghost.name = "PlacementGhost";
            // Stored in the player's m_placementGhost, where the player's placement code reads the
            // ghost from.
            Set(player, "m_placementGhost", ghost);
            return ghost;
        }

        private static Piece Piece(GameObject go, bool supports = true)
        {
            // WearNTear is added first, with supports true by default. Passing false makes a piece
            // that gives no support to things attached to it.
            go.AddComponent<WearNTear>().m_supports = supports;
            return go.AddComponent<Piece>();
        }

        private Player NewPlayer()
        {
            Player player = Make("Player", Vector3.zero).AddComponent<Player>();
            // Set as the local player for the game code. Dispose resets it to null.
            Player.m_localPlayer = player;
            return player;
        }

        private GameObject Make(string name, Vector3 at)
        {
            GameObject go = Track(new GameObject(name));
            go.transform.position = at;
            return go;
        }

        private GameObject Track(GameObject go)
        {
            m_objects.Add(go);
            return go;
        }
    }
}
