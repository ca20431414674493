// Stand-in for Unity's UnityEngine.ParticleSystem, its modules and MinMax structs (the engine's assembly, not available here).
namespace UnityEngine
{
    public enum ParticleSystemCurveMode
    {
        Constant = 0,
        Curve = 1,
        TwoCurves = 2,
        TwoConstants = 3
    }

    public enum ParticleSystemGradientMode
    {
        Color = 0,
        Gradient = 1,
        TwoColors = 2,
        TwoGradients = 3,
        RandomColor = 4
    }

    public class ParticleSystem : Component
    {
        private MinMaxGradient m_startColor = new MinMaxGradient { color = Color.white };
        private bool m_startSize3D;
        private MinMaxCurve m_startSizeX = new MinMaxCurve { constant = 1f, curveMultiplier = 1f };
        private MinMaxCurve m_startSizeY = new MinMaxCurve { constant = 1f, curveMultiplier = 1f };
        private MinMaxCurve m_startSizeZ = new MinMaxCurve { constant = 1f, curveMultiplier = 1f };
        private int m_maxParticles = 1000;
        private float m_rateOverTimeMultiplier = 10f;
        private MinMaxGradient m_colorOverLifetime = new MinMaxGradient { mode = ParticleSystemGradientMode.Gradient, gradient = new Gradient() };

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);

        public struct MainModule
        {
            private readonly ParticleSystem m_system;

            internal MainModule(ParticleSystem system) { m_system = system; }

            public MinMaxGradient startColor { get => m_system.m_startColor; set => m_system.m_startColor = value; }
            public bool startSize3D { get => m_system.m_startSize3D; set => m_system.m_startSize3D = value; }
            public MinMaxCurve startSizeX { get => m_system.m_startSizeX; set => m_system.m_startSizeX = value; }
            public MinMaxCurve startSizeY { get => m_system.m_startSizeY; set => m_system.m_startSizeY = value; }
            public MinMaxCurve startSizeZ { get => m_system.m_startSizeZ; set => m_system.m_startSizeZ = value; }
            public int maxParticles { get => m_system.m_maxParticles; set => m_system.m_maxParticles = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem m_system;

            internal EmissionModule(ParticleSystem system) { m_system = system; }

            public float rateOverTimeMultiplier { get => m_system.m_rateOverTimeMultiplier; set => m_system.m_rateOverTimeMultiplier = value; }
        }

        /// <summary>
        /// In Unity this module also has an enabled switch, which is off on a new system. This stub
        /// has no such switch, so the color set here is never tied to an on or off state.
        /// </summary>
        public struct ColorOverLifetimeModule
        {
            private readonly ParticleSystem m_system;

            internal ColorOverLifetimeModule(ParticleSystem system) { m_system = system; }

            public MinMaxGradient color { get => m_system.m_colorOverLifetime; set => m_system.m_colorOverLifetime = value; }
        }

        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode { get; set; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public float constant { get => constantMax; set => constantMax = value; }
            public float curveMultiplier { get; set; }
        }

        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode { get; set; }
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }
            public Color color { get => colorMax; set => colorMax = value; }
            public Gradient gradientMin { get; set; }
            public Gradient gradientMax { get; set; }
            public Gradient gradient { get => gradientMax; set => gradientMax = value; }
        }
    }
}
