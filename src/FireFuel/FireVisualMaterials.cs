/*
 * Swaps a fireplace's flame materials and glowing coal materials for tinted copies built from the
 * current FireTuning values. The constructor records each affected renderer together with its
 * original materials. Apply then builds or reuses a cached variant for each source material and
 * setting key, and counts references across all instances. Restore puts the originals back and
 * drops this instance's references, destroying any variant whose count reaches zero. Dispose
 * releases everything this instance holds, and the last live instance also empties the shared
 * pixel cache.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace FenvoBex.FireFuel
{
	internal sealed class FireVisualMaterials : IDisposable
	{
		/// <summary>
		/// Flame surfaces are the given particle renderers. Other surfaces are renderers that carry
		/// at least one glowing material.
		/// </summary>
		private sealed class Surface { internal Renderer Renderer; internal Material[] Originals; internal bool Flame; }
		/// <summary>
		/// References counts acquisitions from every instance, and the textures belong to the
		/// variant and are destroyed with it.
		/// </summary>
		private sealed class Variant { internal Material Material; internal int References; internal readonly List<Texture2D> Textures = new List<Texture2D>(); }
		/// <summary>
		/// Keyed by source material instance ID, setting key and flame flag. The same material used
		/// as flame and as coal therefore gets two separate variants.
		/// </summary>
		private static readonly Dictionary<string, Variant> Cache = new Dictionary<string, Variant>();
		/// <summary>
		/// Caches read-back pixels for each source texture, so later rebuilds skip the GPU
		/// readback.
		/// </summary>
		private static readonly Dictionary<Texture, Color[]> SourcePixels = new Dictionary<Texture, Color[]>();
		private static int instances;
		private bool disposed;
		private readonly List<Surface> surfaces = new List<Surface>();
		private readonly List<string> acquired = new List<string>();
		private readonly Shader additiveShader;
		private string currentKey;
		private bool lastSuccess;
		internal FireVisualMaterials(Fireplace fire, ParticleSystem[] particles)
		{
			instances++;
			HashSet<Renderer> flameRenderers = new HashSet<Renderer>();
			// Only the given particle systems count as flame. The additive shader is taken from
			// whichever of their materials uses it, and a later match overwrites an earlier one.
			foreach (ParticleSystem particle in particles) { ParticleSystemRenderer renderer = particle.GetComponent<ParticleSystemRenderer>(); if (renderer != null) flameRenderers.Add(renderer); if (renderer != null) foreach (Material material in renderer.sharedMaterials) if (material != null && material.shader.name == "Legacy Shaders/Particles/Additive") additiveShader = material.shader; }
			// If none of the flames use the additive shader, the fire_pit prefab is searched for
			// it. Without it, CreateVariant cannot swap a gradient-mapped shader.
			if (additiveShader == null && ZNetScene.instance != null)
			{
				GameObject firepitPrefab = ZNetScene.instance.GetPrefab("fire_pit");
				if (firepitPrefab != null)
					foreach (ParticleSystemRenderer renderer in firepitPrefab.GetComponentsInChildren<ParticleSystemRenderer>(true))
						foreach (Material material in renderer.sharedMaterials)
							if (material != null && material.shader.name == "Legacy Shaders/Particles/Additive") additiveShader = material.shader;
			}
			foreach (Renderer renderer in fire.GetComponentsInChildren<Renderer>(true))
			{
				bool flame = flameRenderers.Contains(renderer);
				// Particle renderers outside the given list are ignored. Other renderers are kept
				// only when one of their materials glows.
				if (!flame && renderer is ParticleSystemRenderer) continue;
				Material[] originals = renderer.sharedMaterials; if (!flame && Array.Exists(originals, IsGlowing)) surfaces.Add(new Surface { Renderer = renderer, Originals = originals, Flame = false });
				else if (flame) surfaces.Add(new Surface { Renderer = renderer, Originals = originals, Flame = true });
			}
		}
		/// <summary>
		/// Counts as glowing only with an emission map texture and an emission color whose largest
		/// channel is above zero.
		/// </summary>
		private static bool IsGlowing(Material material) { return material != null && material.HasProperty("_EmissionMap") && material.GetTexture("_EmissionMap") != null && material.HasProperty("_EmissionColor") && material.GetColor("_EmissionColor").maxColorComponent > 0; }
		internal bool Apply(WoodFuel kind, bool enabled)
		{
			string key = enabled ? FireTuning.MaterialKey(kind) : "off";
			// An unchanged key returns the earlier outcome without touching any renderer.
			if (currentKey == key) return lastSuccess;
			// Release previous references first, so a material change does not keep
			// the old variant and its texture copies alive.
			Restore();
			// With tuning disabled, or Wood at its preset colors with brightness and coal glow
			// both at 1, the originals that Restore just reinstated stay in place and no variant
			// is built.
			currentKey = key; bool staticDefault = !enabled || (kind == WoodFuel.Wood && !FireTuning.Recolor(kind) && Mathf.Approximately(FireTuning.Get(kind, 2), 1) && Mathf.Approximately(FireTuning.Get(kind, 7), 1));
			if (staticDefault) return lastSuccess = true;
			try
			{
				foreach (Surface surface in surfaces)
				{
					if (surface.Renderer == null) continue;
					Material[] replacements = (Material[])surface.Originals.Clone();
					for (int i = 0; i < replacements.Length; i++)
					{
						// On flame surfaces every non-null material is replaced. On other surfaces
						// only glowing materials are replaced.
						Material source = replacements[i]; if (source == null || (!surface.Flame && !IsGlowing(source))) continue;
						string cacheKey = source.GetInstanceID().ToString() + ":" + key + ":" + surface.Flame;
						if (!Cache.TryGetValue(cacheKey, out Variant variant)) { variant = CreateVariant(source, kind, surface.Flame, additiveShader); Cache.Add(cacheKey, variant); }
						// Each replaced slot adds one reference and one entry in acquired, so
						// Restore releases exactly as many as were taken.
						variant.References++; acquired.Add(cacheKey); replacements[i] = variant.Material;
					}
					// Materials are assigned one renderer at a time. If a later variant fails,
					// earlier renderers have already changed until the catch block calls Restore.
					surface.Renderer.sharedMaterials = replacements;
				}
				return lastSuccess = true;
			}
			catch (Exception ex)
			{
				// Never make the fire disappear or crash because plugin-created
				// textures could not be allocated. Restore all visuals changed
				// during this partial application, release references, and retry
				// only on the next genuine change.
				Restore(); FenvoBexPlugin.Log?.LogWarning("Fire material recoloring failed; keeping original visuals: " + ex.Message); return lastSuccess = false;
			}
		}
		/// <summary>
		/// Copies the source material. When a flame is recolored, a gradient-mapped particle shader
		/// is switched to the additive one with a white tint. If no additive shader was found, this
		/// throws, and Apply catches the exception. On any failure the partly built variant is
		/// destroyed before rethrowing.
		/// </summary>
		private static Variant CreateVariant(Material source, WoodFuel kind, bool flame, Shader additiveShader)
		{
			Variant variant = new Variant { Material = new Material(source) { name = source.name + " BB " + kind.ToString() } };
			try
			{
				Material rendered = variant.Material;
			if (flame && FireTuning.Recolor(kind) && source.shader.name == "Custom/Gradient Mapped Particle (Unlit)")
			{
				if (additiveShader == null) throw new InvalidOperationException("Additive flame shader unavailable.");
				rendered.shader = additiveShader;
				rendered.SetColor("_TintColor", Color.white);
			}
			if (flame)
			{
				// The tint is turned to gray, so the hue comes from the rebuilt texture and is not
				// mixed with the old tint color.
				if (FireTuning.Recolor(kind) && rendered.HasProperty("_TintColor")) rendered.SetColor("_TintColor", Neutral(rendered.GetColor("_TintColor")));
				ReplaceTexture(variant, source, "_MainTex", kind, false);
			}
			else
			{
				// Coals get both textures rebuilt. Their emission color is scaled by the coal glow
				// dial, and it is grayed first when recoloring.
				ReplaceTexture(variant, source, "_MainTex", kind, true); ReplaceTexture(variant, source, "_EmissionMap", kind, true);
				rendered.SetColor("_EmissionColor", (FireTuning.Recolor(kind) ? Neutral(source.GetColor("_EmissionColor")) : source.GetColor("_EmissionColor")) * FireTuning.Get(kind, 7));
			}
			return variant;
			}
			catch { DestroyVariant(variant); throw; }
		}
		/// <summary>
		/// Keeps the brightest channel and the alpha; (1, 0.5, 0.2, 0.8) becomes (1, 1, 1, 0.8).
		/// </summary>
		internal static Color Neutral(Color color)
		{
			float value = color.maxColorComponent;
			return new Color(value, value, value, color.a);
		}
		private static void ReplaceTexture(Variant variant, Material source, string property, WoodFuel kind, bool coals)
		{
			// A missing property or texture leaves the texture that the material copy already
			// holds.
			if (!source.HasProperty(property) || source.GetTexture(property) == null) return;
			Texture texture = source.GetTexture(property); Texture2D replacement = null;
			try
			{
				replacement = new Texture2D(texture.width, texture.height, TextureFormat.RGBA32, true, true) { name = texture.name + " BB " + kind.ToString(), wrapMode = texture.wrapMode, filterMode = texture.filterMode };
				if (!SourcePixels.TryGetValue(texture, out Color[] sourcePixels))
				{
					// Blitting to a temporary render texture and reading it back works whether or
					// not the source is CPU-readable. The finally block restores the active target
					// and frees the temporary texture.
					RenderTexture previous = RenderTexture.active;
					RenderTexture readable = RenderTexture.GetTemporary(texture.width, texture.height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
					try { Graphics.Blit(texture, readable); RenderTexture.active = readable; replacement.ReadPixels(new Rect(0, 0, texture.width, texture.height), 0, 0);
						// The pixels are read through the replacement texture, which is
						// overwritten later by SetPixels.
						sourcePixels = replacement.GetPixels();
						SourcePixels.Add(texture, sourcePixels);
					}
					finally { RenderTexture.active = previous; RenderTexture.ReleaseTemporary(readable); }
				}
				Color[] pixels = (Color[])sourcePixels.Clone(); Color hue = FireTuning.Hue(kind); bool recolor = FireTuning.Recolor(kind);
				float coreWhiteness = FireTuning.Get(kind, 3), flameBrightness = FireTuning.Get(kind, 2);
				for (int i = 0; i < pixels.Length; i++)
				{
					Color sample = pixels[i]; float intensity = sample.maxColorComponent;
					// Blends the hue toward white by intensity cubed times whiteness, then scales
					// by intensity, and by a further 0.35 for flames. With whiteness 0.35, a pixel
					// at intensity 1 moves 35% toward white, while one at 0.5 moves about 4%.
					Color heated = Color.Lerp(hue, Color.white, Mathf.Pow(intensity, 3f) * coreWhiteness) * intensity * (coals ? 1f : 0.35f);
					// Without recoloring the factor is 0, so only brightness changes. Coal pixels
					// blend only where red exceeds blue: r 0.55 with b 0.5 gives 0.25, and a gap
					// of 0.2 or more gives 1.
					float factor = !recolor ? 0f : coals ? Mathf.Clamp01((sample.r - sample.b) * 5f) : 1f;
					Color colored = Color.Lerp(sample, heated, factor);
					if (!coals) colored *= flameBrightness;
					colored.a = sample.a; pixels[i] = colored;
				}
				// Apply(true, true) builds mipmaps and drops the CPU copy. Setting replacement to
				// null hands ownership to the variant, so the finally block no longer destroys it.
				replacement.SetPixels(pixels); replacement.Apply(true, true); variant.Textures.Add(replacement);
				variant.Material.SetTexture(property, replacement); replacement = null;
			}
			finally { if (replacement != null) UnityEngine.Object.Destroy(replacement); }
		}
		private void Restore()
		{
			foreach (Surface surface in surfaces) if (surface.Renderer != null) surface.Renderer.sharedMaterials = surface.Originals;
			// Each acquired key still holds a reference, so its entry is present. The variant is
			// destroyed only when its last user releases it.
			foreach (string key in acquired) { Variant variant = Cache[key]; if (--variant.References == 0) { Cache.Remove(key); DestroyVariant(variant); } }
			acquired.Clear();
		}
		private static void DestroyVariant(Variant variant) { UnityEngine.Object.Destroy(variant.Material); foreach (Texture2D texture in variant.Textures) UnityEngine.Object.Destroy(texture); }
		/// <summary>
		/// Repeated calls do nothing. The instance that brings the count to zero clears the pixel
		/// cache.
		/// </summary>
		public void Dispose() { if (disposed) return; disposed = true; Restore(); if (--instances == 0) SourcePixels.Clear(); }
	}
}
