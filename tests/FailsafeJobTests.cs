/*
 * Tests the plugin's teleport failsafe and scene-cleanup jobs by building a small network session,
 * stepping frames through EngineLoop and reading the plugin's log. The constructor adds ZNet and a
 * ZNetScene that wakes with three prefabs already registered. Dispose destroys everything made
 * through Make and puts back the ZDOMan and ZRoutedRpc instances captured when the test object was
 * built. Teleport, View and Orphans create the players, net views and uninstantiated ZDOs each
 * case needs. NewLog returns only the log lines written since the last mark, so every assertion
 * sees just the output of the step before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using static FenvoBex.Tests.Reflect;

namespace FenvoBex.Tests
{
    /// <summary>
    /// xUnit builds a fresh instance for every test and disposes it afterwards, so each test starts
    /// from its own scene and a log mark of its own.
    /// </summary>
    public class FailsafeJobTests : IDisposable
    {
        /// <summary>
        /// Every teleport in these tests aims here, and Orphans places its ZDOs at and beside this
        /// point so they count as being at the destination.
        /// </summary>
        private static readonly Vector3 Target = new Vector3(10f, 0f, 10f);
        /// <summary>
        /// Filled only through Make; Dispose destroys exactly these objects.
        /// </summary>
        private readonly List<GameObject> m_objects = new List<GameObject>();
        /// <summary>
        /// Field initializers run before the constructor body, so these two hold the instances that
        /// existed before this test added its ZNet; Dispose restores them.
        /// </summary>
        private readonly ZDOMan m_zdoMan = ZDOMan.instance;
        private readonly ZRoutedRpc m_routedRpc = ZRoutedRpc.instance;
        private readonly ZNet m_net;
        private readonly ZNetScene m_scene;
        /// <summary>
        /// An index into ManualLogSource.Lines; NewLog returns the lines after it and then moves it
        /// to the end.
        /// </summary>
        private int m_logMark;

        public FailsafeJobTests()
        {
            // Fails at once if the plugin isn't loaded, since every assertion here reads behaviour
            // the plugin adds.
            Assert.NotNull(PluginHost.Plugin);
            m_net = Make("_Network").AddComponent<ZNet>();
            GameObject sceneObject = Make("_NetScene");
            // Adding ZNetScene to an inactive object holds back its Awake until SetActive(true),
            // so the scene wakes with Rock, sfx_rock_hit and barrel already in m_prefabs.
            sceneObject.SetActive(false);
            m_scene = sceneObject.AddComponent<ZNetScene>();
            foreach (string prefab in new[] { "Rock", "sfx_rock_hit", "barrel" }) m_scene.m_prefabs.Add(Make(prefab));
            sceneObject.SetActive(true);
        }

        public void Dispose()
        {
            // Teleport points this at a player that is about to be destroyed, so it is cleared
            // first.
            Player.m_localPlayer = null;
            foreach (GameObject go in m_objects) Object.DestroyImmediate(go);
            ZDOMan.instance = m_zdoMan;
            ZRoutedRpc.instance = m_routedRpc;
            // Runs one frame after the restore, with the test's objects gone.
            EngineLoop.Step();
        }

        [Fact]
        public void J59_AHangingTeleportIsLoggedAfter5sAndEndedAfter10s()
        {
            // With a ZoneSystem present the target zone counts as loaded; the test without it
            // shows recovery being skipped.
            Make("_ZoneSystem").AddComponent<ZoneSystem>();
            // One Rock ZDO sits at the target with no object made for it; the stuck log reports it
            // as missing=1 with a Rock@ entry.
            Orphans("Rock", 1);
            Player player = Teleport();
            // A second player whose ZDO is owned by peer 2 also teleports; Assert.Single below
            // shows only one stuck teleport is reported.
            Player remote = Make("Player").AddComponent<ZNetView>().gameObject.AddComponent<Player>();
            remote.GetComponent<ZNetView>().GetZDO().SetOwner(2L);
            Assert.True(remote.TeleportTo(Target, Quaternion.identity, false));

            // 4.9 s is just under the 5 s mark, so nothing is logged yet; 0.2 s more brings the
            // total to 5.1 s and the stuck line appears.
            EngineLoop.RunFor(4.9f);
            Assert.DoesNotContain(NewLog(), line => line.Contains("appears stuck"));
            EngineLoop.RunFor(0.2f);
            string stuck = Assert.Single(NewLog(), line => line.Contains("Non-distant teleport appears stuck after 5.0s"));
            Assert.Contains("missing=1", stuck);
            Assert.Contains("Rock@", stuck);
            // Logging the stall does not end it; the player is still teleporting.
            Assert.True(Get<bool>(player, "m_teleporting"));

            // The total reaches 10.1 s, past the 10 s mark, so the teleport is ended and the
            // player stands at Target.
            EngineLoop.RunFor(5f);
            Assert.Single(NewLog(), line => line.Contains("Recovered stuck non-distant teleport after 10.0s"));
            Assert.False(Get<bool>(player, "m_teleporting"));
            Assert.Equal(Target, player.transform.position);
        }

        [Fact]
        public void J59_OnlyTheServerRemovesOrphanedSfxAtTheTargetAtMostEightAtATime()
        {
            Make("_ZoneSystem").AddComponent<ZoneSystem>();
            // Ten SFX ZDOs at Target, Target+(1,0,0) and onward to +(9,0,0), all at the
            // destination.
            List<ZDO> sfx = Orphans("sfx_rock_hit", 10);
            List<ZDO> rock = Orphans("Rock", 1);
            // As a client, three seconds pass and every SFX ZDO survives.
            Set(m_net, "m_isServer", false);
            Teleport();
            EngineLoop.RunFor(3f);
            Assert.All(sfx, zdo => Assert.True(zdo.IsValid()));

            // After switching to server one frame is enough: 8 of the 10 go, 2 remain, and the
            // Rock ZDO is never touched.
            Set(m_net, "m_isServer", true);
            EngineLoop.Step();
            string removed = Assert.Single(NewLog(), line => line.Contains("orphaned transient SFX"));
            Assert.Contains("Removed 8 orphaned transient SFX ZDO(s)", removed);
            // Splitting on the marker yields one more piece than there are occurrences, so 8 means
            // each removed ZDO is named in the line.
            Assert.Equal(8, removed.Split("sfx_rock_hit@").Length - 1);
            Assert.Equal(2, sfx.Count(zdo => zdo.IsValid()));
            Assert.True(rock[0].IsValid());
        }

        [Fact]
        public void J59_RecoveryWaitsUntilTheTargetZoneIsLoaded()
        {
            // No ZoneSystem is created here, so the target zone is not loaded.
            Orphans("Rock", 1);
            Player player = Teleport();
            // 10.1 s is past the recovery mark, yet the player is left teleporting and the skip is
            // logged.
            EngineLoop.RunFor(10.1f);
            Assert.Contains(NewLog(), line => line.Contains("is not loaded yet. Skipping recovery."));
            Assert.True(Get<bool>(player, "m_teleporting"));

            // Once a ZoneSystem exists, a single frame is enough for the recovery to go through.
            Make("_ZoneSystem").AddComponent<ZoneSystem>();
            EngineLoop.Step();
            Assert.Contains(NewLog(), line => line.Contains("Recovered stuck non-distant teleport"));
            Assert.False(Get<bool>(player, "m_teleporting"));
        }

        [Fact]
        public void J59_ATeleportThatFinishesOrIsDistantIsLeftAlone()
        {
            Make("_ZoneSystem").AddComponent<ZoneSystem>();
            // With nothing missing at the target, the teleport finishes on its own within 2.5 s.
            Player player = Teleport();
            EngineLoop.RunFor(2.5f);
            Assert.False(Get<bool>(player, "m_teleporting"));
            Assert.Equal(Target, player.transform.position);

            Orphans("Rock", 1);
            // A distant teleport (last argument true) with a missing Rock at the destination runs
            // 11 s without being logged or ended.
            player.TeleportTo(Vector3.zero, Quaternion.identity, true);
            EngineLoop.RunFor(11f);
            Assert.True(Get<bool>(player, "m_teleporting"));
            Assert.DoesNotContain(NewLog(), line => line.Contains("teleport"));
        }

        [Fact]
        public void J60_StaleInstanceEntriesAreRemovedBeforeRemoveObjectsAndCounted()
        {
            // Two Rocks and a barrel, each registered by its net view in the scene's m_instances.
            ZNetView[] views = { View("Rock"), View("barrel"), View("Rock") };
            // Pointing the first two views at the third's ZDO makes their entries stale; after
            // cleanup only views[2] is left.
            Set(views[0], "m_zdo", views[2].GetZDO());
            Set(views[1], "m_zdo", views[2].GetZDO());
            // Marked after the views are made, so the next read sees only the cleanup log.
            m_logMark = ManualLogSource.Lines.Count;

            EngineLoop.Step(5.1f);
            Assert.Single(NewLog(), line => line.Contains("Removed 2 invalid ZNetScene instance(s) during scene cleanup."));
            Assert.Same(views[2], Assert.Single(Instances()).Value);
        }

        [Fact]
        public void J60_TheScanRunsAtMostTwiceASecondAndAThrowingRemoveObjectsIsCleanedUp()
        {
            ZNetView[] views = { View("Rock"), View("barrel"), View("Rock") };
            // A 0.6 s step lets a scan run before any entry is corrupted.
            EngineLoop.Step(0.6f);
            Set(views[0], "m_zdo", views[2].GetZDO());
            // 0.1 s later, which is within half a second of the last scan, the stale entry is
            // still there; at 0.55 s after that scan, the next step removes it.
            EngineLoop.Step(0.1f);
            Assert.Equal(3, Instances().Count);
            EngineLoop.Step(0.45f);
            Assert.Equal(2, Instances().Count);

            // views[1] now has no ZDO; calling RemoveObjects directly leaves only views[2], so
            // that entry is dropped along with the earlier stale one.
            Set(views[1], "m_zdo", null);
            var near = new List<ZDO> { views[2].GetZDO() };
            Call(m_scene, "RemoveObjects", near, new List<ZDO>());
            Assert.Same(views[2], Assert.Single(Instances()).Value);

            // Reflection wraps what the method throws in TargetInvocationException; the inner
            // exception shows a null first list raises ArgumentNullException.
            var error = Assert.Throws<TargetInvocationException>(() => Call(m_scene, "RemoveObjects", null, new List<ZDO>()));
            Assert.IsType<ArgumentNullException>(error.InnerException);
        }

        /// <summary>
        /// Makes the local player and starts a non-distant teleport to Target, after marking the
        /// log so that later reads see only what follows the teleport.
        /// </summary>
        private Player Teleport()
        {
            Player player = Make("Player").AddComponent<ZNetView>().gameObject.AddComponent<Player>();
            Player.m_localPlayer = player;
            m_logMark = ManualLogSource.Lines.Count;
            Assert.True(player.TeleportTo(Target, Quaternion.identity, false));
            return player;
        }

        /// ZDOs at the teleport target that the scene never instantiated.
        private static List<ZDO> Orphans(string prefab, int count) =>
            Enumerable.Range(0, count).Select(i => ZDOMan.instance.CreateNewZDO(Target + new Vector3(i, 0f, 0f), prefab.GetStableHashCode())).ToList();

        /// <summary>
        /// Names the object as Unity names an instantiated copy of a registered prefab, with
        /// "(Clone)" appended.
        /// </summary>
        private ZNetView View(string prefab) => Make(prefab + "(Clone)").AddComponent<ZNetView>();

        /// <summary>
        /// Reads ZNetScene's private m_instances map by reflection.
        /// </summary>
        private Dictionary<ZDO, ZNetView> Instances() => Get<Dictionary<ZDO, ZNetView>>(m_scene, "m_instances");

        private List<string> NewLog()
        {
            // Copies the lines and moves the mark while holding the list's lock, so both agree for
            // any writer that takes the same lock.
            lock (ManualLogSource.Lines)
            {
                List<string> lines = ManualLogSource.Lines.Skip(m_logMark).ToList();
                m_logMark = ManualLogSource.Lines.Count;
                return lines;
            }
        }

        /// <summary>
        /// Every object made here is tracked, so Dispose can destroy it.
        /// </summary>
        private GameObject Make(string name)
        {
            var go = new GameObject(name);
            m_objects.Add(go);
            return go;
        }
    }
}
