/*
 * Drives night-time lighting from the game's own light: each EnvMan.SetEnv postfix measures
 * ambient and directional light, turns them into a scene EV and a smoothed darkness from 0 to 1,
 * then raises the scene ambient by a gain that grows with darkness. Nine dials, bounded by
 * parallel Min, Max and Defaults arrays, shape that mapping and are bound to the config by
 * Initialize. The colour-grading patches read the same darkness: Prepare picks a contrast and
 * saturation-curve override, and GenerateLut applies it only while the LUT is built before
 * restoring the model's settings. A GetLightLevel patch hides the ambient boost from the stealth
 * measurement, and nothing takes effect until the first update replaces the NaN darkness.
 */
using System.Globalization;
using System.Linq;
using System.Text;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.PostProcessing;
using FenvoBex.Lighting;

namespace FenvoBex {
    internal static class NightLighting {
        /// <summary>
        /// Dial indices; each selects the same slot in Labels, Keys, Min, Max, Defaults and dials,
        /// so a new dial must be added to all six in the same order.
        /// </summary>
        internal const int DirectWeight=0,BrightPoint=1,DarkPoint=2,Smoothing=3,InteriorStrength=4,
            AmbientBoost=5,NightContrast=6,DarkColour=7,NightExposure=8;
        internal static readonly string[] Labels={"Direct light weight","Bright point","Dark point","Smoothing",
            "Interior strength","Ambient boost","Night contrast","Dark colour","Night exposure"};
        internal static readonly string[] Keys={"DirectLightWeight","BrightPointEv","DarkPointEv","SmoothingSeconds",
            "InteriorStrength","AmbientBoostEv","NightContrast","DarkColour","NightExposureEv"};
        /// <summary>
        /// Inclusive bounds per dial; Initialize and Set clamp into them, so for example a Night
        /// contrast of 2 is stored as 1.4.
        /// </summary>
        internal static readonly float[] Min={0f,-3f,-6f,0f,0f,0f,.5f,0f,0f},Max={1f,1f,-.5f,10f,1f,3f,1.4f,1f,2f};
        internal static readonly float[] Defaults={.25f,-1f,-2.5f,3f,1f,1f,.85f,.5f,.5f};
        private static readonly int s_ambientColorId=Shader.PropertyToID("_AmbientColor");
        /// <summary>
        /// These stay null until Initialize runs, which is why Dirty and Save check for that first.
        /// </summary>
        private static ConfigEntry<float>[] entries; private static ConfigEntry<bool> enabledEntry,shadowAwareEntry; private static ConfigFile config;
        /// <summary>
        /// Live dial values used every update; they differ from the config entries until Save
        /// writes them back.
        /// </summary>
        private static float[] dials=(float[])Defaults.Clone();
        internal static bool Enabled=true,ShadowAware=true;
        internal static string EnvironmentName=""; internal static bool Interior; internal static float LitFraction=1f;
        internal static float VanillaAmbientLuminance,DirectLuminance,SceneEv;
        /// <summary>
        /// Darkness is NaN until the first update, which keeps Active false; TargetDarkness is the
        /// unsmoothed value it chases.
        /// </summary>
        internal static float Darkness=float.NaN,TargetDarkness;
        /// <summary>
        /// nextShadowTest throttles the shadow raycast; a negative lastSignalTime marks that no
        /// update has run yet.
        /// </summary>
        private static float nextShadowTest=0f,lastSignalTime=-1f;
        /// <summary>
        /// Grading handoff: Prepare stores the wanted contrast and colour in the pending fields and
        /// GenerateLut copies them to the baked ones; NaN means no override.
        /// </summary>
        private static float pendingContrast=float.NaN,pendingColour=float.NaN,bakedContrast=float.NaN,bakedColour=float.NaN;
        /// <summary>
        /// When any condition fails, all the getters below fall back to vanilla values together.
        /// </summary>
        internal static bool Active=>NightLightingPanel.IsAvailable&&Enabled&&EnvMan.instance!=null&&!float.IsNaN(Darkness);
        /// <summary>
        /// With Ambient boost 1 and Darkness 0.5 the gain is 2^0.5, about 1.41; at Darkness 0 it is
        /// exactly 1.
        /// </summary>
        internal static float AmbientGain=>Active?NightLightingModel.Gain(dials[AmbientBoost],Darkness):1f;
        internal static float ExposureScale=>Active?NightLightingModel.Gain(dials[NightExposure],Darkness):1f;
        internal static float DarkColourAmount=>Active?dials[DarkColour]*Darkness:0f;
        /// <summary>
        /// Blends from vanilla toward the Night contrast dial: vanilla 1, dial 0.85 and Darkness
        /// 0.4 give 0.94.
        /// </summary>
        internal static float Contrast(float vanilla)=>Active?NightLightingModel.Lerp(vanilla,dials[NightContrast],Darkness):vanilla;
        internal static void Initialize(ConfigFile file){
            if(!NightLightingPanel.IsAvailable)return;
            config=file; enabledEntry=file.Bind("Night Lighting Lab","Enabled",true,"Development build only: apply the night lighting levers.");
            shadowAwareEntry=file.Bind("Night Lighting Lab","ShadowAware",true,"Count sun or moon light only when the player is not in its shadow.");
            entries=new ConfigEntry<float>[Keys.Length];
            // Non-finite stored values fall back to the default and the rest are clamped, so a
            // hand-edited config cannot put a dial outside its range.
            for(int i=0;i<Keys.Length;++i){entries[i]=file.Bind("Night Lighting Lab",Keys[i],Defaults[i],new ConfigDescription(Labels[i]+" for the night lighting lab.",new AcceptableValueRange<float>(Min[i],Max[i])));float v=entries[i].Value;dials[i]=float.IsNaN(v)||float.IsInfinity(v)?Defaults[i]:Mathf.Clamp(v,Min[i],Max[i]);}
            Enabled=enabledEntry.Value;ShadowAware=shadowAwareEntry.Value;
        }
        internal static float Get(int dial)=>dials[dial];
        /// <summary>
        /// Non-finite input is ignored and the previous value kept.
        /// </summary>
        internal static void Set(int dial,float value){if(float.IsNaN(value)||float.IsInfinity(value))return;dials[dial]=Mathf.Clamp(value,Min[dial],Max[dial]);}
        /// <summary>
        /// Only live values change, so Dirty reports true until Save.
        /// </summary>
        internal static void Reset(){dials=(float[])Defaults.Clone();Enabled=true;ShadowAware=true;}
        /// <summary>
        /// Compares the live dials and both toggles with their config entries; false before
        /// Initialize.
        /// </summary>
        internal static bool Dirty(){if(entries==null)return false;if(Enabled!=enabledEntry.Value||ShadowAware!=shadowAwareEntry.Value)return true;for(int i=0;i<Keys.Length;++i)if(!Mathf.Approximately(dials[i],entries[i].Value))return true;return false;}
        /// <summary>
        /// Automatic saving is off while every entry is assigned, so config.Save writes the file
        /// once; the flag is restored even if a write throws.
        /// </summary>
        internal static void Save(){if(config==null)return;bool auto=config.SaveOnConfigSet;try{config.SaveOnConfigSet=false;enabledEntry.Value=Enabled;shadowAwareEntry.Value=ShadowAware;for(int i=0;i<Keys.Length;++i)entries[i].Value=dials[i];config.Save();}finally{config.SaveOnConfigSet=auto;}}
        /// <summary>
        /// Percent for Direct weight, Interior strength and Dark colour (0.25 shows as 25%), signed
        /// EV for the two points, a leading plus for the boosts and seconds for Smoothing.
        /// </summary>
        internal static string Format(int dial,float value)=>dial==DirectWeight?value.ToString("P0",CultureInfo.InvariantCulture):dial==BrightPoint||dial==DarkPoint?value.ToString("+0.0;-0.0;0.0",CultureInfo.InvariantCulture)+" EV":dial==AmbientBoost||dial==NightExposure?"+"+value.ToString("0.00",CultureInfo.InvariantCulture)+" EV":dial==Smoothing?value.ToString("0.0",CultureInfo.InvariantCulture)+" s":dial==NightContrast?value.ToString("0.00",CultureInfo.InvariantCulture):value.ToString("P0",CultureInfo.InvariantCulture);
        /// <summary>
        /// A NaN darkness prints as 0.00.
        /// </summary>
        internal static string Summary(){StringBuilder s=new StringBuilder("NightLighting");s.Append(Enabled?" on":" off").Append(ShadowAware?" shadowAware":" noShadowTest");for(int i=0;i<Keys.Length;++i)s.Append(' ').Append(Keys[i]).Append('=').Append(dials[i].ToString("0.###",CultureInfo.InvariantCulture));s.Append(" | env=").Append(EnvironmentName).Append(" interior=").Append(Interior).Append(" sceneEv=").Append(SceneEv.ToString("0.00",CultureInfo.InvariantCulture)).Append(" darkness=").Append((float.IsNaN(Darkness)?0f:Darkness).ToString("0.00",CultureInfo.InvariantCulture));return s.ToString();}

        /// <summary>
        /// Luminances are taken from linear colour; the directional one is also multiplied by light
        /// intensity.
        /// </summary>
        private static void UpdateSignal(EnvMan env){
            EnvironmentName=env.GetCurrentEnvironment()?.m_name??"";
            Color ambient=RenderSettings.ambientLight.linear;
            VanillaAmbientLuminance=NightLightingModel.Luminance(ambient.r,ambient.g,ambient.b);
            var light=env.m_dirLight;Color direct=light!=null?light.color.linear:Color.black;
            DirectLuminance=light!=null?NightLightingModel.Luminance(direct.r,direct.g,direct.b)*light.intensity:0f;
            var player=Player.m_localPlayer;
            // With ShadowAware on, a raycast from the player's centre toward the light runs at
            // most every 0.25 s; a hit on the stealth shadow mask sets LitFraction to 1 minus the
            // light's shadow strength, and between tests the last result is kept.
            if(!ShadowAware)LitFraction=1f;
            else if(Time.time>=nextShadowTest){nextShadowTest=Time.time+.25f;LitFraction=1f;if(player!=null&&light!=null&&light.shadows!=LightShadows.None&&StealthSystem.instance!=null&&Physics.Raycast(player.GetCenterPoint(),-light.transform.forward,1000f,StealthSystem.instance.m_shadowTestMask))LitFraction=1f-light.shadowStrength;}
            Interior=player!=null&&player.InInterior();
            // Direct weight 0.25 gives a reference of 0.278 + 0.25 × 1.064 = 0.544; ambient 0.068
            // with no direct light gives log2(0.068 / 0.544) = -3 EV.
            SceneEv=NightLightingModel.SceneLightEv(VanillaAmbientLuminance,DirectLuminance*LitFraction,dials[DirectWeight]);
            // With points -1 and -2.5 the span is 1.5, so -1.75 EV gives 0.5 and -3 EV clamps to
            // 1; indoors the result is scaled by Interior strength.
            TargetDarkness=NightLightingModel.Darkness(SceneEv,dials[BrightPoint],dials[DarkPoint])*(Interior?dials[InteriorStrength]:1f);
            // A long gap between updates counts as one second; on the first call Darkness is NaN,
            // so Smooth snaps straight to the target.
            float dt=lastSignalTime<0f?0f:Mathf.Min(1f,Time.time-lastSignalTime);lastSignalTime=Time.time;
            // With 3 s smoothing and a 0.1 s step, about 3.3% of the remaining gap is closed.
            Darkness=NightLightingModel.Smooth(Darkness,TargetDarkness,dt,dials[Smoothing]);
        }
        /// <summary>
        /// boostedAmbient records exactly what was written, so the stealth patch can tell whether
        /// something else has since changed the ambient.
        /// </summary>
        private static Color vanillaAmbient,boostedAmbient;
        private static bool ambientBoosted;
        /// <summary>
        /// Takes the ambient as it stands right after SetEnv as the vanilla value, then writes a
        /// boosted copy to RenderSettings and the global _AmbientColor property.
        /// </summary>
        private static void ApplyAmbient(){
            vanillaAmbient=RenderSettings.ambientLight;ambientBoosted=false;
            // Gains within 0.0001 of 1 leave the ambient untouched and ambientBoosted false.
            float gain=AmbientGain;if(gain<=1.0001f)return;
            // Scaling is done in linear space and converted back to gamma; alpha keeps the
            // original value.
            Color raised=vanillaAmbient.linear*gain;raised.a=vanillaAmbient.a;boostedAmbient=raised.gamma;
            RenderSettings.ambientLight=boostedAmbient;Shader.SetGlobalColor(s_ambientColorId,boostedAmbient);ambientBoosted=true;
        }
        /// <summary>
        /// Skipped while there is no main camera.
        /// </summary>
        [HarmonyPatch(typeof(EnvMan),"SetEnv")]
        private static class EnvMan_SetEnv_NightLighting_Patch{private static void Postfix(EnvMan __instance){if(!NightLightingPanel.IsAvailable||Utils.GetMainCamera()==null)return;UpdateSignal(__instance);ApplyAmbient();}}

        /// <summary>
        /// Keeps the ambient boost out of the light level StealthSystem computes.
        /// </summary>
        [HarmonyPatch(typeof(StealthSystem),"GetLightLevel")]
        private static class StealthSystem_GetLightLevel_NightLighting_Patch{
            /// <summary>
            /// Swaps the vanilla ambient in only if the boosted colour is still in place; __state
            /// tells the postfix whether to restore the boost.
            /// </summary>
            private static void Prefix(out bool __state){__state=ambientBoosted&&RenderSettings.ambientLight==boostedAmbient;if(__state)RenderSettings.ambientLight=vanillaAmbient;}
            private static void Postfix(bool __state){if(__state)RenderSettings.ambientLight=boostedAmbient;}
        }

        /// <summary>
        /// Two NaNs count as equal, so "no override" matches "no override".
        /// </summary>
        private static bool SameGrade(float a,float b)=>float.IsNaN(a)?float.IsNaN(b):!float.IsNaN(b)&&Mathf.Approximately(a,b);
        [HarmonyPatch(typeof(ColorGradingComponent),"Prepare")]private static class ColorGradingComponent_Prepare_NightLighting_Patch{
        private static void Prefix(ColorGradingComponent __instance){
            if(!NightLightingPanel.IsAvailable||__instance.model==null)return;
            float contrast=float.NaN,colour=float.NaN;
            // Quantizing (contrast to 0.01, colour to 0.02) keeps small darkness drift from
            // changing the values; contrast is overridden only when it moves more than 0.005 from
            // vanilla, colour only when above zero.
            if(Active&&IsGameCamera(__instance)){float vanilla=__instance.model.settings.basic.contrast,biased=NightLightingModel.Quantize(Contrast(vanilla),.01f);if(Mathf.Abs(biased-vanilla)>.005f)contrast=biased;float quantizedColour=NightLightingModel.Quantize(DarkColourAmount,.02f);if(quantizedColour>0f)colour=quantizedColour;}
            // The model's OnValidate is called only when the wanted values differ from those used
            // in the last LUT build.
            if(!SameGrade(contrast,bakedContrast)||!SameGrade(colour,bakedColour))__instance.model.OnValidate();
            // Stored even when NaN, so the next GenerateLut bakes without overrides.
            pendingContrast=contrast;pendingColour=colour;
        }}
        [HarmonyPatch(typeof(ColorGradingComponent),"GenerateLut")]private static class ColorGradingComponent_GenerateLut_NightLighting_Patch{
        private static void Prefix(ColorGradingComponent __instance,out bool __state){
            // Recorded as baked on every build, whether or not an override follows.
            bakedContrast=pendingContrast;bakedColour=pendingColour;
            __state=!float.IsNaN(pendingContrast)||!float.IsNaN(pendingColour);if(!__state)return;
            // The postfix writes savedGrading back once the LUT is generated.
            savedGrading=__instance.model.settings;var bias=savedGrading;
            if(!float.IsNaN(pendingContrast))bias.basic.contrast=pendingContrast;
            if(!float.IsNaN(pendingColour))bias.curves.lumVSsat=RelaxedCurve(savedGrading.curves.lumVSsat,pendingColour);
            __instance.model.settings=bias;
        }
        private static void Postfix(ColorGradingComponent __instance,bool __state){if(__state)__instance.model.settings=savedGrading;}
        }
        private static ColorGradingModel.Settings savedGrading;
        private static ColorGradingCurve relaxedCurve,relaxedSource;
        private static float relaxedAmount=float.NaN;
        /// <summary>
        /// One result is cached by source reference and amount, so repeated builds with the same
        /// curve and quantized amount reuse it. Example: a key at 0.2 with amount 0.5 moves to 0.35
        /// and its tangents halve.
        /// </summary>
        private static ColorGradingCurve RelaxedCurve(ColorGradingCurve source,float amount){
            // A null or keyless curve is returned unchanged.
            if(source?.curve==null||source.curve.length==0)return source;
            if(relaxedCurve!=null&&ReferenceEquals(relaxedSource,source)&&relaxedAmount==amount)return relaxedCurve;
            var keys=source.curve.keys;
            for(int i=0;i<keys.Length;++i){float v=keys[i].value,li=keys[i].inTangent,ri=keys[i].outTangent;NightLightingModel.RelaxDesaturationKey(ref v,ref li,ref ri,amount);keys[i].value=v;keys[i].inTangent=li;keys[i].outTangent=ri;}
            // The new curve uses 0.5 as its zero value and a 0 to 1 range.
            relaxedCurve=new ColorGradingCurve(new AnimationCurve(keys),NightLightingModel.NeutralSaturation,false,new Vector2(0f,1f));relaxedSource=source;relaxedAmount=amount;
            return relaxedCurve;
        }
        /// <summary>
        /// Only the camera on the CameraEffects.instance GameObject gets the night grading; others
        /// keep vanilla settings.
        /// </summary>
        private static bool IsGameCamera(ColorGradingComponent component){var cam=component.context?.camera;return cam!=null&&CameraEffects.instance!=null&&cam.gameObject==CameraEffects.instance.gameObject;}
    }
}
