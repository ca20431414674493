/*
 * Stores per-fuel fire tuning values. Initialize binds one BepInEx config entry per fuel and dial,
 * then copies the checked saved values into in-memory drafts. Get, Set and Reset touch only those
 * drafts until Save writes one fuel's drafts back to the file. Revision rises on each real change
 * so readers can tell the values moved. Initialize must run before any other member, because the
 * drafts, the entries and the config file are filled only there.
 */
using System.Globalization;
using BepInEx.Configuration;
using UnityEngine;
namespace FenvoBex.FireFuel
{
	internal static class FireTuning
	{
		/// <summary>
		/// Labels, Keys, Min and Max are parallel arrays indexed by dial number, while Names is
		/// indexed by fuel kind as an integer.
		/// </summary>
		internal static readonly string[] Labels = { "Hue", "Saturation", "Flame brightness", "Hot-core whiteness", "Flame width", "Flame height", "Flame density", "Coal glow", "Light brightness", "Light range" };
		internal static readonly string[] Keys = { "Hue", "Saturation", "FlameBrightness", "HotCoreWhiteness", "FlameWidth", "FlameHeight", "FlameDensity", "CoalGlow", "LightBrightness", "LightRange" };
		internal static readonly string[] Names = { "Wood", "Core Wood", "Ancient Bark" };
		internal static readonly float[] Min = { 0, 0, 0, 0, 0.5f, 0.25f, 0.1f, 0, 0, 0.25f }, Max = { 360, 1, 3, 1, 3, 3, 3, 3, 2, 2 };
		internal static int Revision { get; private set; }
		/// <summary>
		/// Builds a new array on each call, so Reset can keep the result without sharing it with
		/// anyone. The last branch covers Wood and any other kind.
		/// </summary>
		internal static float[] Defaults(WoodFuel kind)
		{
			return kind == WoodFuel.CoreWood ? new float[] { 14.72049f, 0.8950893f, 0.9924107f, 0.1133929f, 1.004464f, 0.797433f, 0.797991f, 0.4977679f, 0.8955358f, 0.8984375f } :
				kind == WoodFuel.AncientBark ? new float[] { 240.4309f, 0.5941072f, 1.006696f, 0.1629464f, 0.9988839f, 0.4966517f, 1.529464f, 0.4709822f, 1.002679f, 2 } :
				new float[] { 24.13043f, 0.92f, 1, 0.35f, 1.25f, 1, 1.4f, 1, 1, 1 };
		}
		/// <summary>
		/// The first index of both arrays is the fuel kind, 0 to 2, matching the order of Names.
		/// </summary>
		private static readonly float[][] drafts = new float[3][]; private static readonly ConfigEntry<float>[][] entries = new ConfigEntry<float>[3][]; private static ConfigFile config;
		internal static void Initialize(ConfigFile file)
		{
			config = file;
			for (int kind = 0; kind < 3; kind++)
			{
				float[] defaults = Defaults((WoodFuel)kind); entries[kind] = new ConfigEntry<float>[Keys.Length]; drafts[kind] = new float[Keys.Length];
				for (int i = 0; i < Keys.Length; i++)
				{
					entries[kind][i] = file.Bind("Fire Tuning - " + Names[kind], Keys[i], defaults[i], new ConfigDescription(Labels[i] + " for this fuel. Edit the saved config to override the default preset.", new AcceptableValueRange<float>(Min[i], Max[i])));
					// A NaN or infinite saved value falls back to the default, and an out-of-range
					// value is clamped; a Flame width of 5 becomes 3.
					float value = entries[kind][i].Value; drafts[kind][i] = float.IsNaN(value) || float.IsInfinity(value) ? defaults[i] : Mathf.Clamp(value, Min[i], Max[i]);
				}
			}
			Revision++;
		}
		internal static float Get(WoodFuel kind, int dial) { return drafts[(int)kind][dial]; }
		internal static float[] Snapshot(WoodFuel kind) { return (float[])drafts[(int)kind].Clone(); }
		internal static void Set(WoodFuel kind, int dial, float value)
		{
			if (float.IsNaN(value) || float.IsInfinity(value)) return;
			value = Mathf.Clamp(value, Min[dial], Max[dial]);
			// An unchanged value leaves Revision alone, so repeated sets of the same number do not
			// make consumers rebuild.
			if (Mathf.Approximately(value, Get(kind, dial))) return; drafts[(int)kind][dial] = value; Revision++;
		}
		/// <summary>
		/// Resets only the drafts and leaves the config untouched, so Dirty reports true until Save
		/// runs.
		/// </summary>
		internal static void Reset(WoodFuel kind) { drafts[(int)kind] = Defaults(kind); Revision++; }
		internal static bool Dirty(WoodFuel kind)
		{
			// Compares each draft with its bound entry, so it reports edits that have not been
			// saved.
			for (int i = 0; i < Keys.Length; i++) if (!Mathf.Approximately(Get(kind, i), entries[(int)kind][i].Value)) return true;
			return false;
		}
		internal static void Save(WoodFuel kind)
		{
			// Turns off automatic saving so that the ten entry writes produce one file write
			// through config.Save(). The finally block restores the previous setting even if a
			// write throws.
			bool autoSave = config.SaveOnConfigSet; try { config.SaveOnConfigSet = false;
				for (int i = 0; i < Keys.Length; i++) entries[(int)kind][i].Value = Get(kind, i); config.Save();
			} finally { config.SaveOnConfigSet = autoSave; }
		}
		/// <summary>
		/// Dial 0 is in degrees and is scaled to the 0..1 range HSVToRGB expects, so 180 becomes
		/// 0.5. Value is fixed at 1.
		/// </summary>
		internal static Color Hue(WoodFuel kind) { return Color.HSVToRGB(Get(kind, 0) / 360f, Get(kind, 1), 1); }
		internal static bool Recolor(WoodFuel kind)
		{
			// Fuels other than Wood always recolor. Wood recolors only when its hue, saturation or
			// hot-core whiteness moves away from its preset.
			if (kind != WoodFuel.Wood) return true;
			float[] defaults = Defaults(kind);
			return !Mathf.Approximately(Get(kind, 0), defaults[0]) || !Mathf.Approximately(Get(kind, 1), defaults[1]) || !Mathf.Approximately(Get(kind, 3), defaults[3]);
		}
		internal static string MaterialKey(WoodFuel kind)
		{
			string key = ((int)kind).ToString(CultureInfo.InvariantCulture);
			// Only dials 0, 1, 2, 3 and 7 enter the key, because only they change textures or
			// materials. The round-trip format keeps near-equal floats distinct. Kind 0 with dials
			// 10, 0.5, 1, 0 and 1 gives "0:10:0.5:1:0:1".
			foreach (int dial in new[] { 0, 1, 2, 3, 7 }) key += ":" + Get(kind, dial).ToString("R", CultureInfo.InvariantCulture);
			return key;
		}
	}
}
