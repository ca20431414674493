// Stand-in for the post-processing stack's UnityEngine.PostProcessing.ColorGradingModel (not available here).
namespace UnityEngine.PostProcessing
{
    public class ColorGradingModel
    {
        public struct BasicSettings
        {
            public float postExposure;
            public float contrast;
        }

        public struct CurvesSettings
        {
            public ColorGradingCurve lumVSsat;
        }

        public struct Settings
        {
            public BasicSettings basic;
            public CurvesSettings curves;
        }

        /// <summary>
        /// Only contrast is preset here, and curves.lumVSsat starts null. The real model starts
        /// from its full default settings, which build the curves.
        /// </summary>
        private Settings m_Settings = new Settings { basic = new BasicSettings { contrast = 1f } };

        public Settings settings
        {
            get => m_Settings;
            set
            {
                m_Settings = value;
                OnValidate();
            }
        }

        public bool isDirty { get; internal set; } = true;
        public RenderTexture bakedLut { get; internal set; }

        public void OnValidate()
        {
            isDirty = true;
        }
    }
}
