// Stand-in for the post-processing stack's UnityEngine.PostProcessing.ColorGradingComponent (not available here).
using System.Runtime.CompilerServices;

namespace UnityEngine.PostProcessing
{
    public sealed class ColorGradingComponent
    {
        private const int LutSize = 32;
        private static readonly int s_exposureEV = Shader.PropertyToID("_ExposureEV");

        public PostProcessingContext context;

        public ColorGradingModel model { get; internal set; }

        public void Init(PostProcessingContext pcontext, ColorGradingModel pmodel)
        {
            context = pcontext;
            model = pmodel;
        }

        /// <summary>
        /// Bakes only a 32-pixel gray ramp from contrast, whereas the real component renders a full
        /// color-grading strip through a shader.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GenerateLut()
        {
            RenderTexture lut = model.bakedLut ?? RenderTexture.GetTemporary(LutSize, 1, 0, RenderTextureFormat.ARGBHalf, RenderTextureReadWrite.Linear);
            float contrast = model.settings.basic.contrast;
            for (int i = 0; i < LutSize; i++)
            {
                float v = Mathf.Clamp01((i / (LutSize - 1f) - 0.5f) * contrast + 0.5f);
                lut.m_pixels[i] = new Color(v, v, v, 1f);
            }
            model.bakedLut = lut;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Prepare(Material uberMaterial)
        {
            if (model.isDirty || model.bakedLut == null)
            {
                GenerateLut();
                model.isDirty = false;
            }
            uberMaterial.SetTexture("_LogLut", model.bakedLut);
            uberMaterial.SetFloat(s_exposureEV, Mathf.Exp(model.settings.basic.postExposure * 0.6931472f));
        }
    }
}
