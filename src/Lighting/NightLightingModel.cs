using System;

namespace FenvoBex.Lighting {
    /// Pure night-lighting math with no Unity types.
    internal static class NightLightingModel {
        internal const float ReferenceAmbient=0.278f;
        internal const float ReferenceSun=1.064f;
        internal const float NeutralSaturation=0.5f;
        private const float MinimumSpan=0.1f;

        internal static float Clamp01(float value)=>value<0f?0f:(value>1f?1f:value);
        internal static float Lerp(float a,float b,float t)=>a+(b-a)*Clamp01(t);
        internal static float Quantize(float value,float step)=>(float)Math.Round(value/step)*step;

        /// Rec.709 luminance from linear RGB.
        internal static float Luminance(float r,float g,float b)=>0.2126f*r+0.7152f*g+0.0722f*b;

        /// sRGB transfer decode.
        internal static float SrgbToLinear(float c)=>c<=0.04045f?c/12.92f:(float)Math.Pow((c+0.055f)/1.055f,2.4f);

        /// Scene light in EV relative to the reference level. DirectWeight selects
        /// how much of the directional contribution counts.
        internal static float SceneLightEv(float ambient,float direct,float directWeight){
            directWeight=Clamp01(directWeight);
            float reference=ReferenceAmbient+directWeight*ReferenceSun;
            // The total is floored at 1e-5 before the logarithm so darkness never gives -infinity.
            // With weight 0, ambient 0.139 gives log2(0.139/0.278) = -1 EV.
            return(float)Math.Log(Math.Max(Math.Max(0f,ambient)+directWeight*Math.Max(0f,direct),1e-5f)/reference,2.0);
        }

        /// 1 at or below DarkPointEv, 0 at or above BrightPointEv.
        internal static float Darkness(float ev,float brightEv,float darkEv){
            // The span is kept at least 0.1 EV so a bright point at or below the dark point cannot
            // divide by zero or invert. With bright -1 and dark -2.5, an EV of -1.75 gives 0.5.
            float span=Math.Max(MinimumSpan,brightEv-darkEv);
            return Clamp01((brightEv-ev)/span);
        }

        /// Exponential approach to target.
        internal static float Smooth(float current,float target,float dt,float seconds){
            // A NaN current value, meaning no previous sample, jumps straight to the target; a
            // zero or negative time constant disables smoothing.
            if(seconds<=0f||float.IsNaN(current))return target;
            if(dt<=0f)return current;
            // After one time constant the remaining gap shrinks to about 37 %.
            return current+(target-current)*(1f-(float)Math.Exp(-dt/seconds));
        }

        /// Power-of-two gain that reaches 2^maxEv at full darkness and identity at full light.
        internal static float Gain(float maxEv,float darkness)=>(float)Math.Pow(2.0,Math.Max(0f,maxEv)*Clamp01(darkness));

        /// Pull a below-neutral saturation key toward neutral by amount; tangents scale by (1-amount).
        internal static void RelaxDesaturationKey(ref float value,ref float inTangent,ref float outTangent,float amount){
            // Keys already at or above neutral are left as they are, so the change only lifts
            // desaturation and never reduces saturation.
            if(value>=NeutralSaturation)return;
            amount=Clamp01(amount);
            value=Lerp(value,NeutralSaturation,amount);
            inTangent*=1f-amount;outTangent*=1f-amount;
        }
    }
}
