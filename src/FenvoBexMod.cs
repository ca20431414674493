/*
 * Loads a WAV clip that sits next to the plugin assembly, using a hand-written coroutine state
 * machine, and declares the small state structs and enums the plugin shares. It also provides
 * input-parsing helpers, and a fireplace component that recolors and resizes its particles and
 * lights for each wood fuel. The loader's caller sets fileName, label and onLoaded and hands the
 * object to Unity as a coroutine. Unity resumes MoveNext once the web request finishes, and the
 * clip is passed to onLoaded. WoodFireTint snapshots the original particle and light settings on
 * its first ready Apply. Every later change is computed from that snapshot, so repeated calls
 * don't compound, and Update reapplies the last request whenever FireTuning.Revision moves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Splatform;
using FenvoBex.FireFuel;
using FenvoBex.ResourceTracking;
using Object = UnityEngine.Object;

namespace FenvoBex
{
    public partial class FenvoBexPlugin : BaseUnityPlugin
    {
        private sealed partial class LoadSingleAudioClipIterator : IEnumerator<object>, IDisposable, IEnumerator
        {
            /// <summary>
            /// States: 0 means not started, 1 means suspended on the web request, -3 means a
            /// request is live and owned, and -1 means finished. Dispose releases the request only
            /// in state -3.
            /// </summary>
            bool IEnumerator.MoveNext()
            {
                // handled stays false only if an exception leaves the switch. The finally block
                // then runs Dispose, so a live request is still released.
                var handled = false;
                try
                {
                    switch (state)
                    {
                        case 0:
                        {
                            state = -1;
                            // The clip must sit in the same directory as the executing plugin
                            // assembly.
                            var directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                            if (string.IsNullOrEmpty(directory)) { handled = true; return false; }
                            filePath = Path.Combine(directory, fileName);
                            if (!File.Exists(filePath))
                            {
                                FenvoBexPlugin.Log?.LogWarning("[FenvoBex] Missing " + label + " audio clip: " + filePath);
                                handled = true;
                                return false;
                            }
                            // AbsoluteUri turns the local path into a file URI, which is what
                            // UnityWebRequest expects.
                            request = UnityWebRequestMultimedia.GetAudioClip(new Uri(filePath).AbsoluteUri, AudioType.WAV);
                            // State -3 is set before SendWebRequest, so if that call throws,
                            // Dispose releases the request.
                            state = -3;
                            // Yielding the async operation makes Unity's coroutine runner wait
                            // until the request completes before calling MoveNext again.
                            current = request.SendWebRequest();
                            state = 1;
                            handled = true;
                            return true;
                        }
                        case 1:
                        {
                            // Back in -3 while the result is inspected, so a throwing GetContent
                            // or onLoaded callback still lets Dispose release the request.
                            state = -3;
                            if (request.result != UnityWebRequest.Result.Success)
                            {
                                FenvoBexPlugin.Log?.LogError("[FenvoBex] Failed loading audio clip '" + filePath + "': " + request.error);
                            }
                            else
                            {
                                var clip = DownloadHandlerAudioClip.GetContent(request);
                                if (clip == null)
                                {
                                    FenvoBexPlugin.Log?.LogWarning("[FenvoBex] Loaded audio clip was null: " + filePath);
                                }
                                else
                                {
                                    // The clip is named after the file without its extension, e.g.
                                    // "chime.wav" becomes "chime".
                                    clip.name = Path.GetFileNameWithoutExtension(fileName);
                                    onLoaded?.Invoke(clip);
                                    ReleaseRequest();
                                    request = null;
                                    handled = true;
                                    return false;
                                }
                            }
                            ReleaseRequest();
                            handled = true;
                            return false;
                        }
                    }
                    handled = true;
                    return false;
                }
                finally
                {
                    if (!handled) ((IDisposable)this).Dispose();
                }
            }

            /// <summary>
            /// Sets the finished state first, so a later Dispose sees -1 and doesn't release the
            /// request a second time.
            /// </summary>
            private void ReleaseRequest()
            {
                state = -1;
                if (request != null) request.Dispose();
            }

            object IEnumerator<object>.Current { get { return current; } }

            /// <summary>
            /// The iterator can't be restarted, because the request and the state are consumed.
            /// </summary>
            void IEnumerator.Reset() { throw new NotSupportedException(); }

            object IEnumerator.Current { get { return current; } }
        }

        private sealed partial class LoadSingleAudioClipIterator
        {
            private int state;
            private object current;
            private string filePath;
            private UnityWebRequest request;
            public string fileName;
            public string label;
            public Action<AudioClip> onLoaded;

            /// <summary>
            /// A state of 0 starts the machine at the path lookup.
            /// </summary>
            public LoadSingleAudioClipIterator(int state) { this.state = state; }

            void IDisposable.Dispose()
            {
                if (state == -3) ReleaseRequest();
            }
        }

        private struct SectionHeaderControls
        {
            public Button Button;
            public TMP_Text Label;
        }

        internal enum WisplightOutsideMistlandsMode
        {
            VanillaOrbit,
            Off,
            LockedInPlace
        }

        private struct ActivePickaxeSwingState
        {
            public bool Active;
            public Player Player;
            public float PaidStaminaCost;
            public bool HitDirt;
            public bool HitNonDirt;
        }

        private struct PickaxeBedrockCandidate
        {
            public bool Active;
            public Player Player;
            public Vector3 Position;
            public float ExpiresAt;
        }

        private struct TreeLogDropSuppressState
        {
            public bool Active;
            public DropTable DropWhenDestroyed;
            public GameObject SubLogPrefab;
        }

        private struct TreeBaseDropSuppressState
        {
            public bool Active;
            public DropTable DropWhenDestroyed;
        }

        private struct DestructibleDropSuppressState
        {
            public bool Active;
            public GameObject SpawnWhenDestroyed;
        }

        private struct HoeClearDropSuppressState
        {
            public bool Active;
        }

        /// <summary>
        /// Bit flags that can be combined, e.g. God | Fly has the value 5.
        /// </summary>
        [Flags]
        private enum DeveloperModes
        {
            None = 0,
            God = 1 << 0,
            Ghost = 1 << 1,
            Fly = 1 << 2,
            Build = 1 << 3,
            Debug = 1 << 4
        }

        private struct PreviousLoadedWeaponState
        {
            public ItemDrop.ItemData Weapon;
        }

        private struct VanillaWeaponKnockback
        {
            public float AttackForce;
            public float SecondaryForceMultiplier;
        }

        private struct PendingThrownSpearContext
        {
            public bool Active;
            public string ThrowerIdentity;
            public string ExpectedItemName;
        }

        private struct IdolDropRoll
        {
            public DropTable Table;
            public List<DropTable.DropData> OriginalDrops;
            public DropTable PreviousTable;
        }

        private struct ForgeChannelFrame
        {
            public ForgeChannelSpawn Previous;
            public ForgeChannelSpawn Current;
        }

        private struct ForgeListCandidate
        {
            public Recipe Recipe;
            public ItemDrop.ItemData Item;
            public bool CanCraft;
            public string SortName;
        }

        private struct ForgeRefinementCarry
        {
            public bool Active;
            public ItemDrop.ItemData Source;
            public string SharedName;
            public string Value;
        }

        private struct ResourceTrackerHeaderLabel
        {
            public TMP_Text Label;
            public string Text;
            public ResourceTrackerSortColumn Column;
        }

        private struct ResourceTrackerBuildContext
        {
            public bool Active;
            public long PlayerId;
        }

        private struct ResourceTrackerInventoryRemoveState
        {
            public bool Active;
            public ResourceRemovalGate.Lease Scope;
            public string PrefabName;
            public int BeforeStack;
            public int BeforeCount;
        }

        private enum ResourceTrackerSortColumn
        {
            Item,
            Collected,
            Used,
            InBuilds,
            Net,
            Inventory
        }
    }

    /// <summary>
    /// Helpers that turn free-form text into bounded values.
    /// </summary>
    internal static class InputSanitizing
    {
        // Parses culture-tolerantly and rejects NaN/+Infinity/-Infinity.
        // Returns false for any unparseable or non-finite input.
        internal static bool TryParseFiniteFloat(string text, out float value)
        {
            // Invariant culture is tried first. A text such as "1,5" fails there, because
            // NumberStyles.Float allows no group separators, and is then parsed by a current
            // culture that uses a comma as its decimal separator.
            if (!float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value)
                && !float.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value))
                return false;
            if (float.IsNaN(value) || float.IsInfinity(value))
                return false;
            return true;
        }

        // Mathematical (always non-negative) wrap-around: result is in [0, count).
        internal static int WrapIndex(int value, int count)
        {
            if (count <= 0) return 0;
            // C# % keeps the sign of the dividend: value -1 with count 5 gives -1, and adding
            // count then gives 4.
            int wrapped = value % count;
            if (wrapped < 0) wrapped += count;
            return wrapped;
        }
    }

    /// <summary>
    /// Holds one fireplace's visual snapshot plus the last Apply request, so it can reapply after
    /// the tuning revision changes.
    /// </summary>
    internal sealed class WoodFireTint : MonoBehaviour
    {
        private ParticleSystem[] particles;
        private ParticleSystem.MinMaxGradient[] originalStartColors;
        private ParticleSystem.MinMaxGradient[] originalLifetimeColors;
        private ParticleShape[] originalShapes;
        private FireFuel.FireVisualMaterials materials;
        private Light[] lights;
        private Color[] originalLightColors;
        private float[] originalRanges;
        /// <summary>
        /// Starts null, so the first ready Apply never matches the unchanged-check and always
        /// writes.
        /// </summary>
        private FireFuel.WoodFuel? current;
        private bool currentEnabled;
        private int tuningRevision = -1;
        private bool ready;
        private Fireplace pendingFire;
        private FireFuel.WoodFuel pendingKind;
        private bool pendingEnabled;
        private float nextTuningUpdate;

        /// <summary>
        /// Throttled to at most once every 0.15 s of unscaled time. It only reapplies when the
        /// tuning revision differs from the one last written.
        /// </summary>
        private void Update() { if (!ready || pendingFire == null || tuningRevision == FireTuning.Revision || Time.unscaledTime < nextTuningUpdate) return; nextTuningUpdate = Time.unscaledTime + 0.15f; Apply(pendingFire, pendingKind, pendingEnabled); }
        /// <summary>
        /// Waits one frame before marking ready. Apply calls made earlier only record the request,
        /// and that request is applied here.
        /// </summary>
        private IEnumerator Start() { yield return null; ready = true; if (pendingFire != null) Apply(pendingFire, pendingKind, pendingEnabled); }
        internal void Apply(Fireplace fire, FireFuel.WoodFuel kind, bool enabled)
        {
            // The request is stored even when not yet ready, so Start and Update can replay it.
            pendingFire = fire; pendingKind = kind; pendingEnabled = enabled; if (!ready) return;
            // The snapshot is taken only once. Later calls reuse the originals, so scaling
            // multiplies the original sizes and not already scaled ones.
            if (particles == null)
            {
                var roots = new GameObject[] { fire.m_enabledObject, fire.m_enabledObjectLow, fire.m_enabledObjectHigh };
                var found = new List<ParticleSystem>();
                var foundLights = new List<Light>();
                foreach (var root in roots)
                {
                    if (root == null) continue;
                    foreach (var particle in root.GetComponentsInChildren<ParticleSystem>(true))
                    {
                        var label = particle.name.ToLowerInvariant();
                        // Particle systems whose names contain "smok" or "steam" are skipped.
                        // Duplicates are dropped because the three roots may share children, and
                        // children include inactive objects.
                        if (!label.Contains("smok") && !label.Contains("steam") && !found.Contains(particle)) found.Add(particle);
                    }
                    foreach (var light in root.GetComponentsInChildren<Light>(true))
                        if (!foundLights.Contains(light)) foundLights.Add(light);
                }
                particles = found.ToArray();
                lights = foundLights.ToArray();
                originalStartColors = new ParticleSystem.MinMaxGradient[particles.Length];
                originalLifetimeColors = new ParticleSystem.MinMaxGradient[particles.Length];
                originalShapes = new ParticleShape[particles.Length];
                originalLightColors = new Color[lights.Length];
                originalRanges = new float[lights.Length];
                for (var i = 0; i < particles.Length; i++)
                {
                    var main = particles[i].main;
                    originalStartColors[i] = main.startColor;
                    originalLifetimeColors[i] = particles[i].colorOverLifetime.color;
                    originalShapes[i] = new ParticleShape
                    {
                        IsFlame = particles[i].name.ToLowerInvariant().Contains("flame"),
                        Size3D = main.startSize3D,
                        X = main.startSizeX,
                        Y = main.startSizeY,
                        Z = main.startSizeZ,
                        Rate = particles[i].emission.rateOverTimeMultiplier,
                        MaxParticles = main.maxParticles
                    };
                }
                for (var i = 0; i < lights.Length; i++) { originalLightColors[i] = lights[i].color; originalRanges[i] = lights[i].range; }
                materials = new FireFuel.FireVisualMaterials(fire, particles);
            }
            // Returns early when the fuel, the enabled flag and the tuning revision are all
            // unchanged since the last write.
            if (current == kind && currentEnabled == enabled && tuningRevision == FireTuning.Revision) return;
            // active needs both the enabled flag and FireTuning.Recolor for this fuel. colored is
            // whatever the material swap reports.
            var active = enabled && FireTuning.Recolor(kind); var colored = materials.Apply(kind, enabled);
            for (var i = 0; i < particles.Length; i++)
            {
                if (particles[i] == null) continue;
                var main = particles[i].main;
                // Here Oak and Pine act only as a switch for Tint. Oak routes colors through
                // FireVisualMaterials.Neutral, while Pine returns the originals unchanged. The
                // fuel actually burning doesn't matter on this line.
                main.startColor = Tint(originalStartColors[i], active && colored ? FireFuel.WoodFuel.Oak : FireFuel.WoodFuel.Pine);
                var lifetime = particles[i].colorOverLifetime;
                lifetime.color = Tint(originalLifetimeColors[i], active && colored ? FireFuel.WoodFuel.Oak : FireFuel.WoodFuel.Pine);
                var shape = originalShapes[i];
                // Only particle systems whose names contain "flame" are resized and re-rated.
                if (shape.IsFlame)
                {
                    // When enabled, sizing is forced per-axis. Y is scaled from Y if the system
                    // was already per-axis, or from X if it wasn't, and Z copies X in the second
                    // case. Example: a uniform flame with X=1, slot 4 = 1.2 and slot 5 = 1.5 gets
                    // X=1.2, Y=1.5, Z=1.
                    main.startSize3D = enabled || shape.Size3D; main.startSizeX = enabled ? Scale(shape.X, FireTuning.Get(kind, 4)) : shape.X;
                    main.startSizeY = enabled ? Scale(shape.Size3D ? shape.Y : shape.X, FireTuning.Get(kind, 5)) : shape.Y; main.startSizeZ = enabled && !shape.Size3D ? shape.X : shape.Z;
                    var emission = particles[i].emission; emission.rateOverTimeMultiplier = shape.Rate * (enabled ? FireTuning.Get(kind, 6) : 1f);
                    // The particle cap scales with the same factor as emission, rounded up and
                    // kept at least 1. For example, 50 × 0.3 = 15, and 3 × 0.1 = 0.3 becomes 1.
                    main.maxParticles = enabled ? Mathf.Max(1, Mathf.CeilToInt(shape.MaxParticles * FireTuning.Get(kind, 6))) : shape.MaxParticles;
                }
            }
            for (var i = 0; i < lights.Length; i++)
            {
                if (lights[i] == null) continue;
                lights[i].color = enabled && colored ? LightColor(originalLightColors[i], kind) : originalLightColors[i];
                // Light range is scaled by tuning slot 9 while enabled, and reset to the original
                // range otherwise.
                lights[i].range = originalRanges[i] * (enabled ? FireTuning.Get(kind, 9) : 1f);
            }
            // Recorded only after every write, so the unchanged-check reflects what is actually
            // shown.
            current = kind; currentEnabled = enabled; tuningRevision = FireTuning.Revision;
        }
        /// <summary>
        /// Each curve mode keeps its numbers in a different field. Constant scales the single
        /// value, TwoConstants scales both bounds, and curve modes scale curveMultiplier.
        /// </summary>
        private static ParticleSystem.MinMaxCurve Scale(ParticleSystem.MinMaxCurve curve, float multiplier)
        {
            if (curve.mode == ParticleSystemCurveMode.Constant) curve.constant *= multiplier;
            else if (curve.mode == ParticleSystemCurveMode.TwoConstants) { curve.constantMin *= multiplier; curve.constantMax *= multiplier; }
            else curve.curveMultiplier *= multiplier;
            return curve;
        }
        private void OnDestroy() { materials?.Dispose(); }
        private sealed class ParticleShape { internal bool IsFlame, Size3D; internal ParticleSystem.MinMaxCurve X, Y, Z; internal float Rate; internal int MaxParticles; }
        private static Color Tint(Color color, FireFuel.WoodFuel kind) { return kind == FireFuel.WoodFuel.Pine ? color : FireFuel.FireVisualMaterials.Neutral(color); }
        /// <summary>
        /// The tuned hue is multiplied by the original's brightest channel, keeping intensity while
        /// replacing hue. The result is then multiplied by tuning slot 8, and the original alpha is
        /// kept.
        /// </summary>
        private static Color LightColor(Color color, FireFuel.WoodFuel kind) { var colored = FireTuning.Recolor(kind) ? FireTuning.Hue(kind) * color.maxColorComponent : color; var tinted = colored * FireTuning.Get(kind, 8); tinted.a = color.a; return tinted; }
        private static Gradient Tint(Gradient source, FireFuel.WoodFuel kind)
        {
            // A null gradient passes through as null.
            if (source == null) return null;
            var keys = source.colorKeys;
            for (var i = 0; i < keys.Length; i++)
                keys[i].color = Tint(keys[i].color, kind);
            // A new Gradient is built with the source's mode and alpha keys, so only the color
            // keys change and the source object isn't written to.
            var gradient = new Gradient { mode = source.mode };
            gradient.SetKeys(keys, source.alphaKeys);
            return gradient;
        }

        private static ParticleSystem.MinMaxGradient Tint(ParticleSystem.MinMaxGradient source, FireFuel.WoodFuel kind)
        {
            // Pine leaves the gradient untouched, matching the Color overload of Tint.
            if (kind == FireFuel.WoodFuel.Pine) return source;
            var tinted = source;
            switch (source.mode)
            {
                case ParticleSystemGradientMode.Color:
                    tinted.color = Tint(source.color, kind);
                    break;
                case ParticleSystemGradientMode.TwoColors:
                    tinted.colorMin = Tint(source.colorMin, kind);
                    tinted.colorMax = Tint(source.colorMax, kind);
                    break;
                case ParticleSystemGradientMode.TwoGradients:
                    tinted.gradientMin = Tint(source.gradientMin, kind);
                    tinted.gradientMax = Tint(source.gradientMax, kind);
                    break;
                // Covers the remaining modes, Gradient and RandomColor, which both store their
                // colors in gradient.
                default:
                    tinted.gradient = Tint(source.gradient, kind);
                    break;
            }

            return tinted;
        }
    }
}
