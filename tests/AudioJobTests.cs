/*
 * Checks the plugin's sound and effect jobs inside a throwaway World: each test drives game
 * methods, many by name through Call, then looks at what the plugin played or spawned. Clips
 * played on the plugin's own AudioSources are read from their m_oneShots list with TakeOneShots,
 * which empties the list, so each take holds only what happened since the one before. Spawned
 * effects are counted by their clone name, prefab plus "(Clone)". Config entries belong to the one
 * plugin instance every test shares, so a test that changes one sets it back in finally.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx.Logging;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;
using static FenvoBex.Tests.Reflect;

namespace FenvoBex.Tests
{
    public class AudioJobTests
    {
        [Fact]
        public void J52_FallAndFireDamageToTheLocalPlayerGruntWithAClipOfTheirBodyType()
        {
            using var world = new World(0f);
            AudioSource voice = PluginSource("_fallDamageVoiceSource");
            // The startup log shows two male and two female grunt clips, which is why the name
            // patterns below allow only a 1 or a 2.
            Assert.Contains(ManualLogSource.Lines, line => line.Contains("Loaded death clip: yes; 2 male and 2 female fall grunt clip(s)."));

            // With m_modelIndex at its default, a fall of 5 must give exactly one male grunt.
            Call(world.Player, "ApplyDamage", Hit(HitData.HitType.Fall, 5f));
            Assert.Matches("^grunt[12]$", Assert.Single(TakeOneShots(voice)).name);

            // Setting m_modelIndex to 1 must move the choice to the female clips, whose names end
            // in f; fire damage is the second trigger checked, 0.2 s of engine time after the
            // first grunt.
            typeof(Player).GetField("m_modelIndex", Any).SetValue(world.Player, 1);
            EngineLoop.RunFor(0.2f);
            world.Player.AddFireDamage(1f);
            Assert.Matches("^grunt[12]f$", Assert.Single(TakeOneShots(voice)).name);
        }

        [Fact]
        public void J52_GruntNeedsAFallDropAboveTheThresholdOrFireOnTheLocalPlayerOncePerCooldownWithTheFeatureOn()
        {
            // Bind with an existing section and key hands back the entry the plugin already reads,
            // so changing Value switches the live feature.
            var grunts = PluginHost.Plugin.Config.Bind("Features", "PlayerDamageGruntSfx", true);
            using var world = new World(0f);
            AudioSource voice = PluginSource("_fallDamageVoiceSource");
            try
            {
                // A fall of 0.05 stays below the drop threshold and a PlayerHit is neither fall
                // nor fire, so both must stay silent.
                Call(world.Player, "ApplyDamage", Hit(HitData.HitType.Fall, 0.05f));
                Call(world.Player, "ApplyDamage", Hit(HitData.HitType.PlayerHit, 2f));
                Assert.Empty(TakeOneShots(voice));

                // A fall and a fire hit back to back give only one grunt, the second arriving
                // inside the cooldown the first started.
                Call(world.Player, "ApplyDamage", Hit(HitData.HitType.Fall, 1f));
                world.Player.AddFireDamage(1f);
                Assert.Single(TakeOneShots(voice));

                // Only the local player is voiced, so the fall and fire on OtherPlayer add
                // nothing; the empty take below also covers the local fall of 100 after them.
                Player other = world.NewPlayer("OtherPlayer");
                EngineLoop.RunFor(0.2f);
                Call(other, "ApplyDamage", Hit(HitData.HitType.Fall, 5f));
                other.AddFireDamage(1f);
                Call(world.Player, "ApplyDamage", Hit(HitData.HitType.Fall, 100f));
                Assert.Empty(TakeOneShots(voice));

                grunts.Value = false;
                world.Player.AddFireDamage(0f);
                Call(world.Player, "ApplyDamage", Hit(HitData.HitType.Fall, 1f));
                Assert.Empty(TakeOneShots(voice));
            }
            finally
            {
                // Set back even when an assertion throws, since later tests bind the same shared
                // entry.
                grunts.Value = true;
            }
        }

        [Fact]
        public void J53_LocalPlayerDeathPlaysTheDeathSplatOncePerCooldown()
        {
            var deaths = PluginHost.Plugin.Config.Bind("Features", "PlayerDeathSfx", true);
            using var world = new World(0f);
            AudioSource voice = PluginSource("_fallDamageVoiceSource");
            try
            {
                // The first local death plays deathsplat on the same voice source as the grunts.
                Call(world.Player, "OnDeath");
                Assert.Equal("deathsplat", Assert.Single(TakeOneShots(voice)).name);

                // A second local death straight after, and a death of another player, must both
                // stay silent.
                Call(world.Player, "OnDeath");
                Call(world.NewPlayer("OtherPlayer"), "OnDeath");
                Assert.Empty(TakeOneShots(voice));

                // Waiting 0.6 s before switching PlayerDeathSfx off means the silence of the next
                // death is due to the switch, not the cooldown.
                EngineLoop.RunFor(0.6f);
                deaths.Value = false;
                Call(world.Player, "OnDeath");
                Assert.Empty(TakeOneShots(voice));
            }
            finally
            {
                deaths.Value = true;
            }
        }

        [Fact]
        public void J54_PickaxeHitOnTerrainAtMaximumDigDepthPlaysTheBedrockClipAtTheConfiguredVolume()
        {
            var volume = PluginHost.Plugin.Config.Bind("Tuning", "PickaxeBedrockAudioVolume", 1f);
            using var world = new World(-8f);
            // Declared after world, so the using declarations put the previous clip back before
            // the World is torn down.
            using var clip = new AudibleBedrockClip();
            AudioSource bedrock = PluginSource("_pickaxeBedrockAudioSource");
            try
            {
                // At a PickaxeBedrockAudioVolume of 0.5 the source must end at 0.2 to five places,
                // so the setting is not copied straight onto the source.
                volume.Value = 0.5f;
                world.Swing(world.Pickaxe(), world.Terrain(-8f));
                Assert.Equal("metal-hit-55", Assert.Single(TakeOneShots(bedrock)).name);
                Assert.Equal(0.2f, bedrock.volume, 5);

                // A snapshot of every AudioSource, so the one the RPC creates can be picked out
                // with Except.
                var earlier = UnityEngine.Object.FindObjectsOfType<AudioSource>();
                Player other = world.NewPlayer("OtherPlayer");
                EngineLoop.RunFor(0.2f);
                // The bedrock RPC for another player must create exactly one new source, named
                // FenvoBex_CustomSfx, at the same 0.2 volume as the local hit.
                other.GetComponent<ZNetView>().InvokeRPC(ZNetView.Everybody, "FenvoBex_PickaxeBedrockAudio", other.transform.position);
                AudioSource remote = Assert.Single(UnityEngine.Object.FindObjectsOfType<AudioSource>().Except(earlier), s => s.name == "FenvoBex_CustomSfx");
                Assert.Equal(0.2f, remote.volume, 5);
            }
            finally
            {
                volume.Value = 1f;
            }
        }

        [Fact]
        public void J54_AudibleWindowIsMeasuredSilenceIsRejectedAndOnlyBedrockPickaxeHitsWithTheFeatureOnPlay()
        {
            // The startup log must show the shipped metal-hit-55.mp3 rejected as silent, its peak
            // RMS printed starting with 0.
            Assert.Contains(ManualLogSource.Lines, line => line.Contains("Rejected pickaxe bedrock clip because no meaningful audio was detected") && line.Contains("metal-hit-55.mp3 peakRms=0."));
            var feature = PluginHost.Plugin.Config.Bind("Features", "PickaxeBedrockAudio", true);
            using var world = new World(-8f);
            using var clip = new AudibleBedrockClip();
            AudioSource bedrock = PluginSource("_pickaxeBedrockAudioSource");
            try
            {
                // Slots 3 to 6 are written back through args by the reflective call; for this clip
                // slot 3 must lie in 0.09 to 0.15, slot 4 in 0.29 to 0.35, slot 6 in 0.3 to 0.4,
                // and slot 5 must be exactly a tenth of slot 6.
                object[] args = { clip.Clip, clip.Clip.frequency, clip.Clip.channels, 0f, 0f, 0f, 0f };
                Assert.True((bool)typeof(FenvoBexPlugin).GetMethod("TryGetRelevantAudioWindow", Any).Invoke(null, args));
                Assert.InRange((float)args[3], 0.09f, 0.15f);
                Assert.InRange((float)args[4], 0.29f, 0.35f);
                Assert.InRange((float)args[6], 0.3f, 0.4f);
                Assert.Equal((float)args[6] * 0.1f, (float)args[5], 5);

                // Three swings that must stay silent: one while another player is local, one into
                // terrain at -7 above the depth limit, and one with PickaxeBedrockAudio off.
                Player.m_localPlayer = world.NewPlayer("OtherPlayer");
                world.Swing(world.Pickaxe(), world.Terrain(-8f));
                Player.m_localPlayer = world.Player;
                world.Swing(world.Pickaxe(), world.Terrain(-7f));
                feature.Value = false;
                world.Swing(world.Pickaxe(), world.Terrain(-8f));
                Assert.Empty(TakeOneShots(bedrock));
            }
            finally
            {
                feature.Value = true;
            }
        }

        [Fact]
        public void J55_DirtParticlesOfAPickaxeHitAreNotSpawnedAtMaximumDigDepthButAreAbove()
        {
            // At the depth limit the pickaxe's hit-terrain and dig-placed effects must both be
            // held back, while the swing's own trigger effect still spawns once.
            using var world = new World(-8f);
            world.Swing(world.Pickaxe(), world.Terrain(-8f));
            Assert.Equal(0, Spawned("vfx_dig_hit") + Spawned("vfx_dig_placed"));
            Assert.Equal(1, Spawned("vfx_swing"));

            // Raising player and terrain to -3 puts the hit above the limit; the counts are
            // scene-wide, so the zero counts above are what make 1 the result of this swing alone.
            world.Player.transform.position = new Vector3(World.X, -3f, 0f);
            world.Swing(world.Pickaxe(), world.Terrain(-3f));
            Assert.Equal(1, Spawned("vfx_dig_hit"));
            Assert.Equal(1, Spawned("vfx_dig_placed"));
        }

        [Fact]
        public void J55_TerrainModifierPlacedAtMaximumDigDepthSpawnsNoEffect()
        {
            using var world = new World(0f);
            // Each modifier stands at y + 1 with m_levelOffset -1, so position plus offset comes
            // to y: -8 at the depth limit, -2 above it. The effect name carries y, giving
            // vfx_path_-8 and vfx_path_-2.
            foreach (float y in new[] { -8f, -2f })
            {
                TerrainModifier modifier = world.Track(new GameObject("path")).AddComponent<TerrainModifier>();
                modifier.transform.position = new Vector3(World.X, y + 1f, 0f);
                modifier.m_levelOffset = -1f;
                modifier.m_onPlacedEffect = world.Effects("vfx_path_" + y);
                Call(modifier, "OnPlaced");
            }
            Assert.Equal(0, Spawned("vfx_path_-8"));
            Assert.Equal(1, Spawned("vfx_path_-2"));
        }

        [Fact]
        public void J56_CreatureIdleSoundIsAttachedToTheCreature()
        {
            using var world = new World(0f);
            BaseAI boar = world.Track(new GameObject("Boar")).AddComponent<BaseAI>();
            // The idle EffectList holds a sound and a visual; only the sound clone may be parented
            // to the boar, the breath clone stays at the root. Clone also fails unless exactly one
            // of each exists.
            boar.m_idleSound = world.Effects("sfx_boar_idle", "vfx_boar_breath");
            Call(boar, "DoIdleSound");
            Assert.Equal(boar.transform, Clone("sfx_boar_idle").transform.parent);
            Assert.Null(Clone("vfx_boar_breath").transform.parent);
        }

        [Fact]
        public void J56_AlertedDeerUseTheirAlertedSoundUntilCalmAndAttackSoundsFollowTheAttacker()
        {
            using var world = new World(0f);
            BaseAI deer = world.Track(new GameObject("Deer(Clone)")).AddComponent<BaseAI>();
            EffectList idle = deer.m_idleSound = world.Effects("sfx_deer_idle");
            deer.m_alertedEffects = world.Effects("sfx_deer_alerted");
            // The plugin's map of saved idle sounds, keyed by instance ID, read so the test can
            // see a destroyed deer leave it.
            var saved = (IDictionary)typeof(FenvoBexPlugin).GetField("s_deerOriginalIdleSounds", Any).GetValue(null);

            // Alerting must spawn the alerted sound under the deer, and an idle sound while
            // alerted must play the alerted sound again, giving two such children.
            Call(deer, "SetAlerted", true);
            Assert.Equal(deer.transform, Clone("sfx_deer_alerted").transform.parent);
            Call(deer, "DoIdleSound");
            Assert.Equal(2, deer.GetComponentsInChildren<Transform>().Count(t => t.name == "sfx_deer_alerted(Clone)"));
            // Calming down must hand back the very EffectList that was there before, not a copy.
            Call(deer, "SetAlerted", false);
            Assert.Same(idle, deer.m_idleSound);
            // Alerting again stores the original under the deer's instance ID; DestroyImmediate
            // must drop that entry.
            Call(deer, "SetAlerted", true);
            Assert.True(saved.Contains(deer.GetInstanceID()));
            UnityEngine.Object.DestroyImmediate(deer.gameObject);
            Assert.False(saved.Contains(deer.GetInstanceID()));

            Humanoid troll = world.Track(new GameObject("Troll")).AddComponent<Humanoid>();
            troll.transform.position = new Vector3(World.X, 0f, 10f);
            // Start runs twice with an Update between, yet exactly one start-effect clone may hang
            // under the troll; the swing and trail clones must each exist once, parented to the
            // troll.
            var attack = new Attack { m_startEffect = world.Effects("sfx_troll_start"), m_triggerEffect = world.Effects("sfx_troll_swing"), m_trailStartEffect = world.Effects("sfx_troll_trail") };
            var club = new ItemDrop.ItemData();
            attack.Start(troll, null, null, null, null, club, null, 0f, 0f);
            attack.Update(0f);
            attack.Start(troll, null, null, null, null, club, null, 0f, 0f);
            Call(attack, "DoMeleeAttack");
            attack.OnTrailStart();
            Assert.Single(troll.GetComponentsInChildren<Transform>(), t => t.name == "sfx_troll_start(Clone)");
            foreach (string sound in new[] { "sfx_troll_swing", "sfx_troll_trail" })
                Assert.Equal(troll.transform, Clone(sound).transform.parent);
        }

        [Fact]
        public void J57_LocalPickaxeHittingABushPlaysItsBushHitEffectOncePerTarget()
        {
            using var world = new World(0f);
            Destructible bush = world.Bush<Destructible>("sfx_bush_hit");
            bush.m_hitEffect = world.Effects("sfx_bush_hit");
            // No terrain is passed, so the bush, with a collider on itself and one on its child,
            // is the only thing hit; one clone means one effect per target, not per collider.
            world.Swing(world.Pickaxe(), null);
            Assert.Equal(1, Spawned("sfx_bush_hit"));
        }

        [Fact]
        public void J57_OnlyPickaxeSwingsOnBushHitEffectsRustleAndBuildingPiecesToo()
        {
            using var world = new World(0f);
            // Which targets rustle follows the hit effect, not the component: the WearNTear with
            // an sfx_bush_hit effect plays, the Destructible with sfx_rock_hit does not.
            WearNTear shrub = world.Bush<WearNTear>("shrub");
            shrub.m_hitEffect = world.Effects("sfx_bush_hit_shrub");
            Destructible rock = world.Bush<Destructible>("rock");
            rock.m_hitEffect = world.Effects("sfx_rock_hit");
            world.Swing(world.Pickaxe(), null);
            Assert.Equal(1, Spawned("sfx_bush_hit_shrub"));
            Assert.Equal(0, Spawned("sfx_rock_hit"));

            // A swing without m_pickaxeSpecial must add no clone, so the count stays at the 1 left
            // by the first swing.
            ItemDrop.ItemData club = world.Pickaxe();
            club.m_shared.m_attack.m_pickaxeSpecial = false;
            world.Swing(club, null);
            Assert.Equal(1, Spawned("sfx_bush_hit_shrub"));
        }

        [Fact]
        public void J58_TrainingDummySoundsCarryFiftyMetresAndWaterEmergeAmbienceIsNeverChosen()
        {
            using var world = new World(0f);
            // Only the training dummy's sound, known by its clone name, is cut to 50 m; 500 is
            // Unity's default maxDistance for an AudioSource.
            AudioSource dummy = world.Track(new GameObject("sfx_trainingdummy_hit(Clone)", typeof(AudioSource), typeof(ZSFX))).GetComponent<AudioSource>();
            AudioSource other = world.Track(new GameObject("sfx_boar_idle(Clone)", typeof(AudioSource), typeof(ZSFX))).GetComponent<AudioSource>();
            Assert.Equal(50f, dummy.maxDistance);
            Assert.Equal(500f, other.maxDistance);

            AudioMan audioMan = AudioMan.instance;
            // Each case gives AudioMan a single ambient clip: the water emerge splash must be
            // refused with a null out argument, the crickets chosen and handed back.
            foreach (var (clip, chosen) in new[] { ("Splash_WaterEmerge2", false), ("Ambient_Crickets", true) })
            {
                audioMan.m_randomAmbientClips = new List<AudioClip> { world.Clip(clip) };
                object[] args = { null };
                Assert.Equal(chosen, (bool)Call(audioMan, "SelectRandomAmbientClip", args));
                Assert.Equal(chosen ? clip : null, ((AudioClip)args[0])?.name);
            }
        }

        private static HitData Hit(HitData.HitType type, float damage) =>
            new HitData { m_hitType = type, m_damage = new HitData.DamageTypes { m_damage = damage } };

        private static AudioSource PluginSource(string field) => (AudioSource)typeof(FenvoBexPlugin).GetField(field, Any).GetValue(PluginHost.Plugin);

        /// <summary>
        /// Copies the recorded one-shots before clearing the list, so the caller gets everything
        /// played since the last take and the next take starts empty.
        /// </summary>
        private static List<AudioClip> TakeOneShots(AudioSource source)
        {
            var played = (List<AudioClip>)typeof(AudioSource).GetField("m_oneShots", Any).GetValue(source);
            var taken = played.ToList();
            played.Clear();
            return taken;
        }

        /// <summary>
        /// Counts live clones, including ones from earlier steps of the same test, which
        /// World.Dispose removes later.
        /// </summary>
        private static int Spawned(string prefab) => UnityEngine.Object.FindObjectsOfType<Transform>().Count(t => t.name == prefab + "(Clone)");

        /// <summary>
        /// Single throws unless exactly one such clone exists, so it also checks that the effect
        /// spawned once.
        /// </summary>
        private static GameObject Clone(string prefab) => UnityEngine.Object.FindObjectsOfType<Transform>().Single(t => t.name == prefab + "(Clone)").gameObject;

        /// <summary>
        /// A short audible metal-hit-55.mp3 (tests/data) loaded through the plugin's own bedrock-clip loader, in place
        /// of the silent placeholder the plugin ships; the previous clip is put back on dispose.
        /// </summary>
        private sealed class AudibleBedrockClip : IDisposable
        {
            private static readonly FieldInfo s_clipField = typeof(FenvoBexPlugin).GetField("s_pickaxeBedrockClip", Any);
            /// <summary>
            /// Captured by the field initializer before the constructor loads the new clip, so
            /// Dispose can restore it.
            /// </summary>
            private readonly object m_previous = s_clipField.GetValue(null);

            /// <summary>
            /// The compiler fills CallerFilePath with this source file's path, so the data folder
            /// is found beside the tests whatever the working directory.
            /// </summary>
            public AudibleBedrockClip([CallerFilePath] string testFile = "")
            {
                string file = Path.Combine(Path.GetDirectoryName(testFile), "data", "metal-hit-55.mp3");
                // The loader is a coroutine: invoking it only builds the IEnumerator,
                // StartCoroutine drives it, and 0.1 s of engine loop lets it finish before the
                // field is read.
                var load = (IEnumerator)typeof(FenvoBexPlugin).GetMethod("LoadPickaxeBedrockAudioClip", Any).Invoke(PluginHost.Plugin, new object[] { file });
                PluginHost.Plugin.StartCoroutine(load);
                EngineLoop.RunFor(0.1f);
                object loaded = s_clipField.GetValue(null);
                Assert.NotNull(loaded);
                // The stored value carries FileName and Clip fields; the file name check proves
                // this load replaced the clip.
                Assert.EndsWith("data/metal-hit-55.mp3", (string)loaded.GetType().GetField("FileName").GetValue(loaded));
                Clip = (AudioClip)loaded.GetType().GetField("Clip").GetValue(loaded);
            }

            public AudioClip Clip { get; }

            public void Dispose() => s_clipField.SetValue(null, m_previous);
        }

        /// <summary>
        /// A small networked scene far from the origin: the session's ZDOMan/ZRoutedRpc/ZNetScene, an AudioMan whose
        /// master mixer has an SFX group, and the local player standing at height y. Everything is removed on dispose.
        /// </summary>
        private sealed class World : IDisposable
        {
            public const float X = 3100f;
            private readonly List<GameObject> m_objects = new List<GameObject>();
            /// <summary>
            /// Names of every prefab made, so Dispose can find their clones, which sit outside
            /// m_objects.
            /// </summary>
            private readonly List<string> m_prefabNames = new List<string>();
            private readonly GameObject m_prefabs;

            public World(float y)
            {
                // Both are built only for their side effect of becoming the session instances,
                // which Dispose sets back to null.
                new ZDOMan(1L);
                new ZRoutedRpc(1L);
                Track(new GameObject("_ZNetScene")).AddComponent<ZNetScene>();
                var mixer = new AudioMixer();
                var sfx = new AudioMixerGroup { name = "SFX" };
                // The SFX group is tied to the mixer through non-public fields, m_audioMixer on
                // the group and the mixer's m_groups list.
                typeof(AudioMixerGroup).GetField("m_audioMixer", Any).SetValue(sfx, mixer);
                ((List<AudioMixerGroup>)typeof(AudioMixer).GetField("m_groups", Any).GetValue(mixer)).Add(sfx);
                Track(new GameObject("_AudioMan")).AddComponent<AudioMan>().m_masterMixer = mixer;
                m_prefabs = Track(new GameObject("_prefabs"));
                // Inactive, so prefabs built under it stay dormant like assets and only their
                // clones are live.
                m_prefabs.SetActive(false);
                Player = NewPlayer("Player");
                Player.transform.position = new Vector3(X, y, 0f);
                Player.m_localPlayer = Player;
                // 0.6 s of engine time lets startup work settle; the two takes then drop whatever
                // the plugin's sources recorded so far, so each test starts with empty lists.
                EngineLoop.RunFor(0.6f);
                TakeOneShots(PluginSource("_fallDamageVoiceSource"));
                TakeOneShots(PluginSource("_pickaxeBedrockAudioSource"));
            }

            public Player Player { get; }

            public GameObject Track(GameObject go)
            {
                m_objects.Add(go);
                return go;
            }

            public Player NewPlayer(string name)
            {
                GameObject go = Track(new GameObject(name));
                go.AddComponent<ZNetView>();
                return go.AddComponent<Player>();
            }

            /// <summary>
            /// Made under the inactive root and not tracked: it goes when m_prefabs is destroyed,
            /// while its name is kept for finding clones.
            /// </summary>
            public GameObject Prefab(string name)
            {
                var prefab = new GameObject(name);
                prefab.transform.SetParent(m_prefabs.transform, false);
                m_prefabNames.Add(name);
                return prefab;
            }

            public EffectList Effects(params string[] prefabs) =>
                new EffectList { m_effectPrefabs = prefabs.Select(p => new EffectList.EffectData { m_prefab = Prefab(p) }).ToArray() };

            public ItemDrop.ItemData Pickaxe()
            {
                // The terrain-op prefab the swing spawns on terrain; its placed effect,
                // vfx_dig_placed, is one the depth tests count.
                GameObject digg = Prefab("digg_v3");
                TerrainOp op = digg.AddComponent<TerrainOp>();
                op.m_onPlacedEffect = Effects("vfx_dig_placed");
                var pickaxe = new ItemDrop.ItemData();
                pickaxe.m_shared.m_name = "$item_pickaxe_antler";
                // Pickaxe damage 20, m_pickaxeSpecial on and no stamina cost, so Start never fails
                // for stamina and every swing counts as a pickaxe swing.
                pickaxe.m_shared.m_damages.m_pickaxe = 20f;
                pickaxe.m_shared.m_hitTerrainEffect = Effects("vfx_dig_hit");
                pickaxe.m_shared.m_attack = new Attack { m_pickaxeSpecial = true, m_spawnOnHitTerrain = digg, m_attackStamina = 0f, m_triggerEffect = Effects("vfx_swing") };
                return pickaxe;
            }

            /// <summary>A ground chunk (Heightmap with a collider) just in front of the player, its surface at y.</summary>
            public GameObject Terrain(float y)
            {
                GameObject ground = Track(new GameObject("Terrain", typeof(Heightmap), typeof(Collider)));
                ground.transform.position = new Vector3(X, y, 1f);
                return ground;
            }

            /// <summary>A target with two colliders in reach of the player.</summary>
            public T Bush<T>(string name) where T : Component
            {
                GameObject bush = Track(new GameObject(name, typeof(Collider)));
                bush.transform.position = Player.transform.position + Vector3.forward;
                new GameObject("collider", typeof(Collider)).transform.SetParent(bush.transform, false);
                return bush.AddComponent<T>();
            }

            /// <summary>Swings the weapon the way the game does: the attack starts, its trigger runs the melee hit.</summary>
            public void Swing(ItemDrop.ItemData weapon, GameObject terrain)
            {
                EngineLoop.RunFor(0.2f);
                Attack attack = weapon.m_shared.m_attack;
                Assert.True(attack.Start(Player, null, null, null, null, weapon, null, 0f, 0f));
                Call(attack, "DoMeleeAttack");
                EngineLoop.Step();
                // Removing the terrain means a later Terrain call in the same test gives the only
                // ground there.
                if (terrain != null) UnityEngine.Object.DestroyImmediate(terrain);
            }

            /// <summary>An ambient clip of that name, read from a copy of a WAV the plugin ships.</summary>
            public AudioClip Clip(string name)
            {
                // A fresh temp folder per call with the file named after the clip, since the
                // loaded clip takes its name from the file, as the name check in J58 expects.
                string file = Path.Combine(Path.GetTempPath(), "fenvobex-audio-" + Guid.NewGuid().ToString("N"), name + ".wav");
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.Copy(Path.Combine(AppContext.BaseDirectory, "Assets", "grunt1.wav"), file);
                using var request = UnityEngine.Networking.UnityWebRequestMultimedia.GetAudioClip(new Uri(file).AbsoluteUri, AudioType.WAV);
                request.SendWebRequest();
                Directory.Delete(Path.GetDirectoryName(file), true);
                return UnityEngine.Networking.DownloadHandlerAudioClip.GetContent(request);
            }

            public void Dispose()
            {
                Player.m_localPlayer = null;
                // Clones go first, as they sit at the scene root outside m_objects; Unity's bool
                // check skips objects already destroyed along with a parent.
                foreach (Transform clone in UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => m_prefabNames.Any(p => t.name == p + "(Clone)")))
                    if (clone) UnityEngine.Object.DestroyImmediate(clone.gameObject);
                foreach (GameObject go in m_objects)
                    if (go) UnityEngine.Object.DestroyImmediate(go);
                // Clears the instances the constructor set, then runs one engine step with them
                // gone.
                ZDOMan.instance = null;
                ZRoutedRpc.instance = null;
                EngineLoop.Step();
            }
        }
    }
}
