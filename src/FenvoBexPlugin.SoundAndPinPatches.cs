/*
 * Harmony patches that hook game methods to adjust sounds, add chat commands for map pins, extend
 * the in-game compendium, rescale some recipes, auto-pick up cold eggs, scale creature pushback by
 * mass and keep crossbows loaded. Most patch classes only pass the patched instance and arguments
 * on to helper methods of this partial plugin class, so the behaviour lives in those helpers. Some
 * patches depend on call order: the terrain-hit prefix records data that the later OnPlaced prefix
 * consumes, and the melee-attack prefix and finalizer bracket the Damage prefixes that replay
 * vegetation hit effects. The crossbow patches share one piece of per-player state, the loaded
 * weapon, plus a persistent flag stored on each weapon item.
 */
using BepInEx;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace FenvoBex
{
    public partial class FenvoBexPlugin : BaseUnityPlugin
    {
        [HarmonyPatch(typeof(Attack), "OnTrailStart")]
        public static class Attack_OnTrailStart_AttachedOriginSound_Patch
        {
            /// <summary>
            /// Runs before OnTrailStart, so the attack's trail sound effects are already adjusted
            /// by the helper when the original method plays them.
            /// </summary>
            private static void Prefix(Attack __instance)
            {
                NormalizeAttackTrailSoundEffects(__instance);
            }
        }

        [HarmonyPatch(typeof(Character), "ApplyDamage")]
        public static class Character_ApplyDamage_FallDamageGrunt_Patch
        {
            /// <summary>
            /// Harmony carries __state from this prefix to the postfix of the same call. Zero means
            /// "do not grunt", and health is captured only when the hit qualifies.
            /// </summary>
            private static void Prefix(Character __instance, HitData hit, ref float __state)
            {
                __state = 0f;
                if (!ShouldPlayFallDamageGrunt(__instance, hit))
                {
                    return;
                }

                __state = __instance.GetHealth();
            }

            private static void Postfix(Character __instance, HitData hit, float __state)
            {
                // A zero __state covers both a hit that did not qualify and a player who already
                // had no health before the hit.
                if (__state <= 0f || !ShouldPlayFallDamageGrunt(__instance, hit))
                {
                    return;
                }

                float healthAfter = __instance.GetHealth();
                // A lethal hit never grunts. The health drop must also exceed 0.1, so 80 to 75
                // plays the sound but a drop smaller than that does not.
                if (healthAfter <= 0f || (__state - healthAfter) <= 0.1f)
                {
                    return;
                }

                // The cast always succeeds here because ShouldPlayFallDamageGrunt accepted the
                // character only as a Player.
                TryBroadcastPlayerDamageGrunt(__instance as Player);
            }

            /// <summary>
            /// Only the local player's fall hits qualify, so each client handles only its own
            /// character and a grunt is not started once per peer.
            /// </summary>
            private static bool ShouldPlayFallDamageGrunt(Character character, HitData hit)
            {
                Player player = character as Player;
                return player != null
                    && player == Player.m_localPlayer
                    && hit != null
                    && hit.m_hitType == HitData.HitType.Fall;
            }
        }

        [HarmonyPatch(typeof(Character), "AddFireDamage")]
        public static class Character_AddFireDamage_FireDamageGrunt_Patch
        {
            /// <summary>
            /// Any positive fire damage on the local player leads to a grunt request. Zero or
            /// negative amounts and other characters are ignored.
            /// </summary>
            private static void Postfix(Character __instance, float damage)
            {
                Player player = __instance as Player;
                if (player == null || player != Player.m_localPlayer || damage <= 0f)
                {
                    return;
                }

                TryBroadcastPlayerDamageGrunt(player);
            }
        }

        [HarmonyPatch(typeof(Player), "Awake")]
        public static class Player_Awake_PlayerSfxRpc_Patch
        {
            /// <summary>
            /// Awake runs for every Player object, remote ones included, so both RPC handlers are
            /// registered on each player instance, not only on the local one.
            /// </summary>
            private static void Postfix(Player __instance)
            {
                RegisterPlayerSfxRpc(__instance);
                RegisterPickaxeBedrockAudioRpc(__instance);
            }
        }

        [HarmonyPatch(typeof(Player), "OnDeath")]
        public static class Player_OnDeath_DeathSplat_Patch
        {
            private static void Postfix(Player __instance)
            {
                // Only the dying client broadcasts, so one death produces one splat message and
                // not one from every peer that sees it.
                if (__instance == null || __instance != Player.m_localPlayer)
                {
                    return;
                }

                TryBroadcastPlayerDeathSplat(__instance);
            }
        }

        [HarmonyPatch(typeof(Attack), "SpawnOnHitTerrain")]
        public static class Attack_SpawnOnHitTerrain_PickaxeBedrockTracking_Patch
        {
            /// <summary>
            /// The terrain hit is recorded here, before the TerrainOp is placed, so the OnPlaced
            /// prefix below can act on it.
            /// </summary>
            private static void Prefix(Vector3 hitPoint, GameObject prefab, Character character, ItemDrop.ItemData weapon)
            {
                // The helper receives the hit point, the spawned terrain prefab, the attacker and
                // the weapon, which is enough to tell whether this was a local pickaxe strike.
                RegisterLocalPickaxeTerrainHit(hitPoint, prefab, character, weapon);
            }
        }

        [HarmonyPatch(typeof(TerrainOp), "OnPlaced")]
        public static class TerrainOp_OnPlaced_PickaxeBedrockAudio_Patch
        {
            private static void Prefix(TerrainOp __instance)
            {
                // Runs before the op changes terrain, so the helper sees the op as placed and can
                // match it against the hit recorded earlier.
                TryHandlePickaxeBedrockHit(__instance);
            }
        }

        [HarmonyPatch(typeof(Attack), "DoMeleeAttack")]
        private static class Attack_DoMeleeAttack_PickaxeVegetationAudioContext
        {
            private static void Prefix(Attack __instance, out bool __state)
            {
                // The helper's return value records whether it opened a pickaxe audio context, and
                // only then does the finalizer's call close anything.
                __state = BeginLocalPickaxeVegetationAudio(__instance);
            }

            /// <summary>
            /// A finalizer runs whether or not DoMeleeAttack throws, so the context is always
            /// ended. Returning __exception unchanged passes any original exception on as it was.
            /// </summary>
            private static Exception Finalizer(bool __state, Exception __exception)
            {
                EndLocalPickaxeVegetationAudio(__state);
                return __exception;
            }
        }

        [HarmonyPatch(typeof(Destructible), "Damage")]
        private static class Destructible_Damage_PickaxeVegetationAudio_Patch
        {
            private static void Prefix(Destructible __instance, HitData hit)
            {
                try
                {
                    // The hit effect is read only when the instance exists and is passed on with
                    // the hit data. Damage calls made while a melee attack runs fall inside the
                    // context opened above.
                    TryReplayPickaxeVegetationHitEffect(__instance, __instance != null ? __instance.m_hitEffect : null, hit);
                }
                catch (Exception ex)
                {
                    // The exception is logged and swallowed, so a failure in the replay never
                    // stops the original Damage from running.
                    Log?.LogError($"[FenvoBex] Error replaying pickaxe destructible vegetation hit effect: {ex}");
                }
            }
        }

        [HarmonyPatch(typeof(WearNTear), "Damage")]
        private static class WearNTear_Damage_PickaxeVegetationAudio_Patch
        {
            private static void Prefix(WearNTear __instance, HitData hit)
            {
                try
                {
                    // Same replay as for Destructible, applied to building pieces through their
                    // own hit effect.
                    TryReplayPickaxeVegetationHitEffect(__instance, __instance != null ? __instance.m_hitEffect : null, hit);
                }
                catch (Exception ex)
                {
                    Log?.LogError($"[FenvoBex] Error replaying pickaxe wear-and-tear vegetation hit effect: {ex}");
                }
            }
        }

        [HarmonyPatch(typeof(ZSFX), "Awake")]
        public static class ZSFX_Awake_TrainingDummySoundRange_Patch
        {
            private static void Prefix(ZSFX __instance)
            {
                // The name is matched case-insensitively as a prefix, so only training-dummy sound
                // objects are changed and every other ZSFX keeps its settings.
                if (__instance == null || !__instance.gameObject.name.StartsWith("sfx_trainingdummy_", StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                AudioSource source = __instance.GetComponent<AudioSource>();
                if (source != null)
                {
                    // Set in a prefix, so the new range is already in place when ZSFX.Awake runs.
                    source.maxDistance = 50f;
                }
            }
        }

        [HarmonyPatch(typeof(AudioMan), "SelectRandomAmbientClip")]
        private static class AudioMan_SelectRandomAmbientClip_RemoveWaterEmergeSounds_Patch
        {
            private static void Postfix(ref AudioClip clip, ref bool __result)
            {
                // Only a successful pick of a water-emerge clip is overridden. Failed picks and
                // other clips pass through untouched.
                if (!__result || !IsWaterEmergeSound(clip))
                {
                    return;
                }

                // Clearing the clip and reporting false makes the caller act as though no ambient
                // clip was chosen this time.
                clip = null;
                __result = false;
            }
        }

        [HarmonyPatch(typeof(Chat), "InputText")]
        public static class Chat_InputText_Patch
        {
            /// <summary>
            /// In meters. Used when /removepin has no argument or one that is not a positive finite
            /// number.
            /// </summary>
            private const float DefaultRemovePinRadius = 10f;

            // keep a reference to the private Minimap.GetClosestPin(Vector3, float, bool) used by the game's own removal logic
            private static readonly MethodInfo GetClosestSavedPin =
                AccessTools.Method(
                    typeof(Minimap),
                    "GetClosestPin",
                    new[] { typeof(Vector3), typeof(float), typeof(bool) }
                );

            /// <summary>
            /// Returning true lets the game's own InputText run. Returning false skips it, which is
            /// how the three handled commands stay out of normal chat.
            /// </summary>
            private static bool Prefix(ref Chat __instance)
            {
                // take whatever the player typed into the chat field
                string text = __instance.m_input.text;

                // ignore empty strings (e.g. spaces or blank lines)
                if (string.IsNullOrWhiteSpace(text))
                {
                    return true;
                }

                // ignore all normal non-command text
                if (!text.StartsWith("/", StringComparison.Ordinal))
                {
                    return true;
                }

                // handle /addpin
                if (text.StartsWith("/addpin", StringComparison.OrdinalIgnoreCase))
                {
                    HandleAddPin(__instance, text);
                    return false; // suppress further processing of this input
                }

                // removepin
                if (text.StartsWith("/removepin", StringComparison.OrdinalIgnoreCase))
                {
                    HandleRemoveNearestPin(__instance, text);
                    return false;
                }

                // cleardeaths
                if (text.StartsWith("/cleardeaths", StringComparison.OrdinalIgnoreCase))
                {
                    HandleClearDeathPins(__instance);
                    return false;
                }

                // other unknown commands are allowed
                return true;
            }

            /// <summary>
            /// Returns without touching the input when there is no local player or minimap, so
            /// nothing is placed outside a running world.
            /// </summary>
            private static void HandleAddPin(Chat chat, string text)
            {
                if (Player.m_localPlayer == null || Minimap.instance == null)
                {
                    return;
                }

                // Splitting on spaces with empty entries removed lets "/addpin   2" parse the same
                // as "/addpin 2".
                string[] args = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                // /addpin help
                if (args.Length >= 2 && args[1].Equals("help", StringComparison.OrdinalIgnoreCase))
                {
                    ShowHelp();
                    chat.m_input.text = string.Empty;
                    return;
                }

                // default
                Minimap.PinType pinType = Minimap.PinType.Icon3;
                // Kept next to pinType so the chat reply reports the index that was actually used.
                int pinIndex = 3;

                if (args.Length >= 2)
                {
                    string raw = args[1];

                    if (raw.StartsWith("icon", StringComparison.OrdinalIgnoreCase))
                    {
                        // Accepts both "icon2" and "2". After the four-letter prefix is removed,
                        // "icon2" leaves "2".
                        raw = raw.Substring(4);
                    }

                    int parsed;
                    if (int.TryParse(raw, out parsed))
                    {
                        // Out-of-range or non-numeric input falls back silently to the default:
                        // "/addpin 7" and "/addpin abc" both place an Icon3 pin and report "Pin
                        // 3".
                        if (parsed >= 0 && parsed <= 4)
                        {
                            Minimap.PinType parsedPinType;
                            // The name is built as "Icon" plus the digit, so input 0 becomes
                            // Icon0. The pin type and index change only if that enum name exists.
                            if (Enum.TryParse("Icon" + parsed.ToString(), out parsedPinType))
                            {
                                pinType = parsedPinType;
                                pinIndex = parsed;
                            }
                        }
                    }
                }

                // The pin is placed at the player's feet position at the moment the command is
                // entered.
                Vector3 pos = Player.m_localPlayer.transform.position;

                Minimap.instance.AddPin(
                    pos,
                    pinType,
                    string.Empty,
                    true,
                    false,
                    0L,
                    default(Splatform.PlatformUserID)
                );

                Log?.LogInfo($"[FenvoBex] /addpin -> {pinType} at {pos}");

                if (Chat.instance != null)
                {
                    Chat.instance.AddString(
                        PluginName,
                        $"Pin {pinIndex} added.\n" +
                        "Options: Pin 0 = Campfire, Pin 1 = House, Pin 2 = Anchor, Pin 3 = Dot, Pin 4 = Portal",
                        Talker.Type.Normal,
                        false
                    );
                }

                // Clearing the field keeps the command text from staying in the chat input after
                // it has been handled.
                chat.m_input.text = string.Empty;
            }

            private static void HandleRemoveNearestPin(Chat chat, string text)
            {
                if (Player.m_localPlayer == null || Minimap.instance == null)
                {
                    return;
                }

                float radius = DefaultRemovePinRadius;

                string[] args = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                float parsedRadius;
                // Radius input must parse as a finite float and be above zero. "/removepin 25"
                // uses 25, while "/removepin -3" or "/removepin x" falls back to 10.
                if (args.Length >= 2 && InputSanitizing.TryParseFiniteFloat(args[1], out parsedRadius) && parsedRadius > 0f)
                {
                    radius = parsedRadius;
                }

                Vector3 pos = Player.m_localPlayer.transform.position;

                // Only one pin is removed per command, the closest one inside the radius.
                bool removed = RemoveNearestSavedPin(Minimap.instance, pos, radius);

                if (Chat.instance != null)
                {
                    // The 0.# format shows at most one decimal, so 12.345 prints as "12.3" and 10
                    // prints as "10".
                    string message = removed
                        ? $"Removed nearest pin within {radius:0.#}m."
                        : $"No pin found within {radius:0.#}m.";

                    Chat.instance.AddString(PluginName, message, Talker.Type.Normal, false);
                }

                chat.m_input.text = string.Empty;
            }

            /// <summary>
            /// Goes through the game's private GetClosestPin so the nearest pin is chosen the same
            /// way the game chooses it. A null result means no pin lay within the radius.
            /// </summary>
            internal static bool RemoveNearestSavedPin(Minimap minimap, Vector3 position, float radius)
            {
                // Arguments are boxed into an object array for reflection, in the order the
                // signature resolved above declares them.
                Minimap.PinData closest = (Minimap.PinData)GetClosestSavedPin.Invoke(minimap, new object[] { position, radius, false });
                if (closest == null)
                {
                    return false;
                }

                minimap.RemovePin(closest);
                return true;
            }

            private static void HandleClearDeathPins(Chat chat)
            {
                if (Minimap.instance == null)
                {
                    return;
                }

                int removedCount = 0;

                try
                {
                    Minimap minimap = Minimap.instance;

                    // The pin list is private, so it is read by reflection on each call. Both
                    // failure paths log a warning and leave the pins unchanged.
                    FieldInfo pinListField =
                        typeof(Minimap).GetField("m_pins", BindingFlags.NonPublic | BindingFlags.Instance);

                    if (pinListField == null)
                    {
                        Log?.LogWarning("[FenvoBex] Could not find Minimap.m_pins via reflection.");
                        return;
                    }

                    List<Minimap.PinData> pins = pinListField.GetValue(minimap) as List<Minimap.PinData>;
                    if (pins == null)
                    {
                        Log?.LogWarning("[FenvoBex] Minimap.m_pins is null or of unexpected type.");
                        return;
                    }

                    // Vanilla death pins use Minimap.PinType.Death
                    List<Minimap.PinData> deathPins = new List<Minimap.PinData>();
                    // Matches are collected into a separate list first, so the pin list is not
                    // changed while it is being enumerated.
                    foreach (Minimap.PinData pin in pins)
                    {
                        if (pin.m_type == Minimap.PinType.Death)
                        {
                            deathPins.Add(pin);
                        }
                    }

                    // Counted before removal, so the reply reports how many death pins were found
                    // and passed to RemovePin.
                    removedCount = deathPins.Count;

                    foreach (Minimap.PinData pin in deathPins)
                    {
                        minimap.RemovePin(pin);
                    }

                    if (Chat.instance != null)
                    {
                        string response = removedCount > 0
                            ? $"Removed {removedCount} death marker(s)."
                            : "No death markers found.";

                        Chat.instance.AddString(PluginName, response, Talker.Type.Normal, false);
                    }
                }
                catch (Exception ex)
                {
                    Log?.LogError($"[FenvoBex] Error clearing death pins: {ex}");
                }
                finally
                {
                    // The finally block clears the input after the early reflection returns and
                    // after any exception. The null-minimap return above happens before the try
                    // and leaves the input as typed.
                    chat.m_input.text = string.Empty;
                }
            }

            /// <summary>
            /// Public, so it can also be called from outside the chat patch. It prints nothing when
            /// there is no chat instance.
            /// </summary>
            public static void ShowHelp()
            {
                if (Chat.instance == null)
                {
                    return;
                }

                string help =
                    "FenvoBex command help:\n" +
                    "/addpin [index] - Add a map pin at your current position.\n" +
                    "    index: 0 = Campfire, 1 = House, 2 = Anchor, 3 = Dot, 4 = Portal (default: 3)\n" +
                    "/removepin [radius] - Remove the nearest pin within the given radius (meters).\n" +
                    "    radius: optional, default is 10.\n" +
                    "/cleardeaths - Remove all death markers from the map.";

                Chat.instance.AddString(PluginName, help, Talker.Type.Normal, false);
            }
        }

        /// <summary>
        /// Snapshot of the radius settings of a terrain modifier and a terrain op, so a caller can
        /// change them and later put the same values back with Write.
        /// </summary>
        private struct TerrainRadii
        {
            public float ModifierLevel;
            public float ModifierSmooth;
            public float ModifierPaint;

            public float OpLevel;
            public float OpRaise;
            public float OpSmooth;
            public float OpPaint;

            /// <summary>
            /// A null modifier, or a null op or op settings, leaves that group of fields at zero.
            /// </summary>
            public static TerrainRadii Read(TerrainModifier modifier, TerrainOp op)
            {
                TerrainRadii radii = new TerrainRadii();
                if (modifier != null)
                {
                    radii.ModifierLevel = modifier.m_levelRadius;
                    radii.ModifierSmooth = modifier.m_smoothRadius;
                    radii.ModifierPaint = modifier.m_paintRadius;
                }

                if (op != null && op.m_settings != null)
                {
                    radii.OpLevel = op.m_settings.m_levelRadius;
                    radii.OpRaise = op.m_settings.m_raiseRadius;
                    radii.OpSmooth = op.m_settings.m_smoothRadius;
                    radii.OpPaint = op.m_settings.m_paintRadius;
                }

                return radii;
            }

            /// <summary>
            /// Writes to whichever targets are non-null. A snapshot read from a null source carries
            /// zeros, so Read and Write should be given the same objects.
            /// </summary>
            public void Write(TerrainModifier modifier, TerrainOp op)
            {
                if (modifier != null)
                {
                    modifier.m_levelRadius = this.ModifierLevel;
                    modifier.m_smoothRadius = this.ModifierSmooth;
                    modifier.m_paintRadius = this.ModifierPaint;
                }

                if (op != null && op.m_settings != null)
                {
                    op.m_settings.m_levelRadius = this.OpLevel;
                    op.m_settings.m_raiseRadius = this.OpRaise;
                    op.m_settings.m_smoothRadius = this.OpSmooth;
                    op.m_settings.m_paintRadius = this.OpPaint;
                }
            }
        }
        
        /// <summary>
        /// Compendium entry whose text is built on first use instead of at construction.
        /// </summary>
        private sealed class FenvoBexCompendiumEntry
        {
            private readonly Func<string> _textFactory;
            private string _text;

            /// <summary>
            /// Wraps the fixed text in a lambda so both constructors share the lazy path. A null
            /// text string ends up as an empty string when read.
            /// </summary>
            public FenvoBexCompendiumEntry(string name, string topic, string label, string text)
                : this(name, topic, label, () => text)
            {
            }

            public FenvoBexCompendiumEntry(string name, string topic, string label, Func<string> textFactory)
            {
                if (textFactory == null)
                {
                    throw new ArgumentNullException(nameof(textFactory));
                }

                this.Name = name;
                this.Topic = topic;
                this.Label = label;
                this._textFactory = textFactory;
            }

            public string Label { get; }
                  
            public string Name { get; }
                   
            public string Topic { get; }
            
            public string Text
            {
                get
                {
                    if (this._text == null)
                    {
                        // The factory is called at most once after it succeeds. A null result is
                        // stored as an empty string, so it is not called again, while an exception
                        // leaves _text null and the next read tries again.
                        this._text = this._textFactory() ?? string.Empty;
                    }

                    return this._text;
                }
            }
        }

        [HarmonyPatch]
        private static class Tutorial_Awake_FenvoBexCompendium_Patch
        {
            /// <summary>
            /// The tutorial type is looked up by name when patching, not referenced at compile
            /// time. That is why the postfix takes its instance as a plain object.
            /// </summary>
            private static MethodBase TargetMethod()
            {
                Type tutorialType = AccessTools.TypeByName(TutorialTypeName);
                return tutorialType == null ? null : AccessTools.Method(tutorialType, "Awake");
            }

            private static void Postfix(object __instance)
            {
                EnsureFenvoBexCompendiumEntries(__instance);
            }
        }

        [HarmonyPatch(typeof(Player), "GetKnownTexts")]
        private static class Player_GetKnownTexts_FenvoBexCompendium_Patch
        {
            /// <summary>
            /// The result list is passed by ref to the helper after the game has built it, so the
            /// helper works on the list the caller will receive.
            /// </summary>
            private static void Postfix(ref List<KeyValuePair<string, string>> __result)
            {
                EnsureFenvoBexKnownTexts(__result);
            }
        }

        /// <summary>
        /// Describes how one ammo recipe is rescaled: which requirements keep their base amount and
        /// what each requirement's base amount is.
        /// </summary>
        private sealed class AmmoRecipeBatchTweakDefinition
        {
            public string RecipeName;
            public string OutputPrefabName;
            public HashSet<string> StaticRequirementPrefabNames;
            public Dictionary<string, int> VanillaRequirementAmounts;

            /// <summary>
            /// Returns false for a blank name, missing base amounts or a requirement not listed.
            /// Otherwise listed static requirements keep their amount and the rest are multiplied,
            /// so with a factor of 2 a base amount of 4 becomes 8.
            /// </summary>
            public bool TryGetTargetRequirementAmount(string requirementPrefabName, out int amount)
            {
                amount = 0;
                int vanillaAmount;
                if (string.IsNullOrWhiteSpace(requirementPrefabName)
                    || this.VanillaRequirementAmounts == null
                    || !this.VanillaRequirementAmounts.TryGetValue(requirementPrefabName, out vanillaAmount))
                {
                    return false;
                }

                amount = this.StaticRequirementPrefabNames != null
                    && this.StaticRequirementPrefabNames.Contains(requirementPrefabName)
                    ? vanillaAmount
                    : vanillaAmount * AmmoRecipeBatchScaleFactor;
                return true;
            }
        }

        /// <summary>
        /// Pairs a requirement prefab name with its amount as captured for later comparison or
        /// restoring.
        /// </summary>
        private struct AmmoRequirementBaseline
        {
            public string PrefabName;
            public int Amount;

            public AmmoRequirementBaseline(string prefabName, int amount)
            {
                this.PrefabName = prefabName;
                this.Amount = amount;
            }
        }

        [HarmonyPatch(typeof(ObjectDB), "Awake")]
        private static class ObjectDB_Awake_AmmoRecipeBatchTweaks_Patch
        {
            /// <summary>
            /// Applied after Awake and again after CopyOtherDB below, so the tweaks are present
            /// however the object database gets filled.
            /// </summary>
            private static void Postfix(ObjectDB __instance)
            {
                ApplyAmmoRecipeBatchTweaks(__instance);
            }
        }

        [HarmonyPatch(typeof(ObjectDB), "CopyOtherDB")]
        private static class ObjectDB_CopyOtherDB_AmmoRecipeBatchTweaks_Patch
        {
            private static void Postfix(ObjectDB __instance)
            {
                ApplyAmmoRecipeBatchTweaks(__instance);
            }
        }
        
        [HarmonyPatch(typeof(ObjectDB), "Awake")]
        private static class ObjectDB_Awake_BearHeaddressRecipe_Patch
        {
            /// <summary>
            /// Same two hook points as the ammo tweaks, so the headdress recipe change also
            /// survives a database copy.
            /// </summary>
            private static void Postfix(ObjectDB __instance)
            {
                UpdateBearHeaddressRecipe(__instance);
            }
        }

        [HarmonyPatch(typeof(ObjectDB), "CopyOtherDB")]
        private static class ObjectDB_CopyOtherDB_BearHeaddressRecipe_Patch
        {
            private static void Postfix(ObjectDB __instance)
            {
                UpdateBearHeaddressRecipe(__instance);
            }
        }

        [HarmonyPatch(typeof(EggGrow), "Start")]
        private static class EggGrow_Start_ColdEggAutoPickup_Patch
        {
            /// <summary>
            /// Triple-underscore parameters are Harmony's injection of the private m_item and
            /// m_nview fields.
            /// </summary>
            private static void Postfix(EggGrow __instance, ItemDrop ___m_item, ZNetView ___m_nview)
            {
                if (___m_nview == null || !___m_nview.IsValid())
                {
                    return;
                }

                // At start the grow value comes from the stored grow-start float, defaulting to 0
                // when it is absent, and is passed to the same helper the UpdateEffects patch
                // uses.
                UpdateColdEggAutoPickup(__instance, ___m_item, ___m_nview.GetZDO().GetFloat(ZDOVars.s_growStart, 0f));
            }
        }

        [HarmonyPatch(typeof(EggGrow), "UpdateEffects")]
        private static class EggGrow_UpdateEffects_ColdEggAutoPickup_Patch
        {
            private static void Postfix(EggGrow __instance, ItemDrop ___m_item, float grow)
            {
                // Called with the grow value each time the game updates egg effects, so pickup
                // state follows growth changes. There is no network-view check here, unlike in
                // Start.
                UpdateColdEggAutoPickup(__instance, ___m_item, grow);
            }
        }

        [HarmonyPatch(
            typeof(Character),
            "ApplyPushback",
            new[] { typeof(Vector3), typeof(float) })]
        private static class Character_ApplyPushback_CreatureMassScaling_Patch
        {
            // The force is changed by ref before the original applies it. Players, zero force and
            // bodies at or below the baseline mass keep the original push.
            private static void Prefix(Character __instance, ref float pushForce)
            {
                if (!IsFeatureEnabled(EnableCreaturePushbackScaling, true) || __instance == null || __instance.IsPlayer())
                {
                    return;
                }

                if (pushForce == 0f)
                {
                    return;
                }

                Rigidbody body = __instance.GetComponent<Rigidbody>();
                if (body == null || body.mass <= CreaturePushbackMassBaseline)
                {
                    return;
                }

                // The multiplier grows with the base-2 log of the mass ratio. A body eight times
                // the baseline gives a log of 3 and a multiplier of 1 + 3 × strength, capped at
                // the configured maximum.
                float massStep = body.mass / CreaturePushbackMassBaseline;
                float pushMultiplier = 1f + (Mathf.Log(massStep, 2f) * CreaturePushbackMassLogStrength);
                pushForce *= Mathf.Min(pushMultiplier, CreaturePushbackMaxMultiplier);
            }
        }

        [HarmonyPatch]
        private static class Player_UpdateWeaponLoading_PersistentCrossbowLoad_Patch
        {
            private static MethodBase TargetMethod()
            {
                return AccessTools.Method(typeof(Player), "UpdateWeaponLoading");
            }

            /// <summary>
            /// When the feature is on, this prefix always returns false and fully replaces the
            /// game's weapon-loading update. The original runs only when the feature is off.
            /// </summary>
            private static bool Prefix(Player __instance, ItemDrop.ItemData weapon, float dt)
            {
                if (!IsFeatureEnabled(EnableCrossbowLoadedPersistence, true))
                {
                    return true;
                }

                // Stale loaded-weapon state is cleared before it is read, so the comparison below
                // uses the current value.
                ClearInvalidLoadedWeapon(__instance);
                ItemDrop.ItemData loadedWeapon = GetLoadedWeapon(__instance);
                if (!RequiresReload(weapon))
                {
                    return false;
                }

                // A weapon that already carries the persistent flag counts as loaded without a
                // reload, and the player's loaded-weapon field is pointed at it if needed.
                if (HasPersistentLoadedFlag(weapon))
                {
                    if (loadedWeapon != weapon)
                    {
                        SetLoadedWeapon(__instance, weapon);
                    }

                    return false;
                }

                // The queue check comes first, so eitr is spent only when no reload is queued, and
                // a reload is queued only if TryUseEitr succeeds.
                if (!IsReloadActionQueued(__instance) && __instance.TryUseEitr(weapon.m_shared.m_attack.m_reloadEitrDrain))
                {
                    QueueReloadAction(__instance);
                }

                return false;
            }
        }

        [HarmonyPatch]
        private static class Player_SetWeaponLoaded_PersistentCrossbowLoad_Patch
        {
            private static MethodBase TargetMethod()
            {
                return AccessTools.Method(typeof(Player), "SetWeaponLoaded");
            }

            /// <summary>
            /// The weapon loaded before this call is captured so the postfix can clear its flag
            /// when loading is reset. It is null when the feature is off.
            /// </summary>
            private static void Prefix(Player __instance, out PreviousLoadedWeaponState __state)
            {
                __state = new PreviousLoadedWeaponState
                {
                    Weapon = IsFeatureEnabled(EnableCrossbowLoadedPersistence, true) ? GetLoadedWeapon(__instance) : null
                };
            }

            private static void Postfix(Player __instance, ItemDrop.ItemData weapon, PreviousLoadedWeaponState __state)
            {
                if (!IsFeatureEnabled(EnableCrossbowLoadedPersistence, true))
                {
                    return;
                }

                // Unloading through SetWeaponLoaded(null) removes the persistent flag from
                // whatever weapon was loaded before the call.
                if (weapon == null && __state.Weapon != null)
                {
                    SetPersistentLoadedFlag(__state.Weapon, false);
                }

                // Loading a weapon that needs a reload marks that item as persistently loaded, so
                // the state stays on the item itself.
                if (RequiresReload(weapon))
                {
                    SetPersistentLoadedFlag(weapon, true);
                }
            }
        }

        [HarmonyPatch]
        private static class Player_IsWeaponLoaded_PersistentCrossbowLoad_Patch
        {
            private static MethodBase TargetMethod()
            {
                return AccessTools.Method(typeof(Player), "IsWeaponLoaded");
            }

            /// <summary>
            /// For the local player with the feature on, the returned value is replaced entirely by
            /// the persistent flag. Remote players keep the game's own result.
            /// </summary>
            private static void Postfix(Player __instance, ref bool __result)
            {
                if (!IsFeatureEnabled(EnableCrossbowLoadedPersistence, true))
                {
                    return;
                }

                if (__instance == null || __instance != Player.m_localPlayer)
                {
                    return;
                }

                ItemDrop.ItemData currentWeapon = __instance.GetCurrentWeapon();
                if (!RequiresReload(currentWeapon))
                {
                    __result = false;
                    return;
                }

                if (HasPersistentLoadedFlag(currentWeapon))
                {
                    if (GetLoadedWeapon(__instance) != currentWeapon)
                    {
                        SetLoadedWeapon(__instance, currentWeapon);
                    }

                    __result = true;
                    return;
                }

                // When an unflagged weapon is still recorded as loaded, the record is cleared so
                // later checks agree with the false result.
                if (GetLoadedWeapon(__instance) == currentWeapon)
                {
                    ClearLoadedWeapon(__instance);
                }

                __result = false;
            }
        }
    }
}
