// Stand-in for the Unity engine's particle system, written for this project so its scripts can run
// without Unity. No particles are simulated or drawn: the modules keep the values the scripts set.
// Only the members the scripts use.
using System;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }
    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Circle = 10, Edge = 12 }
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }
    public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3 }

    /// <summary>
    /// Module values. As in Unity, a module is a struct that refers to its particle system, so
    /// `var main = ps.main; main.startSpeed = 1f;` changes the system.
    /// </summary>
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        private readonly MainData mainData = new MainData();
        private readonly EmissionData emissionData = new EmissionData();
        private readonly ShapeData shapeData = new ShapeData();
        private readonly NoiseData noiseData = new NoiseData();
        private readonly ColorOverLifetimeData colorData = new ColorOverLifetimeData();

        public MainModule main => new MainModule(mainData);
        public EmissionModule emission => new EmissionModule(emissionData);
        public ShapeModule shape => new ShapeModule(shapeData);
        public NoiseModule noise => new NoiseModule(noiseData);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(colorData);

        internal sealed class MainData
        {
            public ParticleSystemSimulationSpace simulationSpace = ParticleSystemSimulationSpace.Local;
            public MinMaxCurve startLifetime = 5f;
            public MinMaxCurve startSpeed = 5f;
            public MinMaxCurve startSize = 1f;
            public MinMaxGradient startColor = Color.white;
            public int maxParticles = 1000;
        }

        internal sealed class EmissionData
        {
            public MinMaxCurve rateOverTime = 10f;
        }

        internal sealed class ShapeData
        {
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public Vector3 scale = Vector3.one;
        }

        internal sealed class NoiseData
        {
            public bool enabled;
            public MinMaxCurve strength = 1f;
            public float frequency = 0.5f;
        }

        internal sealed class ColorOverLifetimeData
        {
            public bool enabled;
            public MinMaxGradient color = Color.white;
        }

        public struct MainModule
        {
            private readonly MainData d;
            internal MainModule(MainData data) { d = data; }
            public ParticleSystemSimulationSpace simulationSpace { get => d.simulationSpace; set => d.simulationSpace = value; }
            public MinMaxCurve startLifetime { get => d.startLifetime; set => d.startLifetime = value; }
            public MinMaxCurve startSpeed { get => d.startSpeed; set => d.startSpeed = value; }
            public MinMaxCurve startSize { get => d.startSize; set => d.startSize = value; }
            public MinMaxGradient startColor { get => d.startColor; set => d.startColor = value; }
            public int maxParticles { get => d.maxParticles; set => d.maxParticles = Math.Max(0, value); }
        }

        public struct EmissionModule
        {
            private readonly EmissionData d;
            internal EmissionModule(EmissionData data) { d = data; }
            public MinMaxCurve rateOverTime { get => d.rateOverTime; set => d.rateOverTime = value; }
        }

        public struct ShapeModule
        {
            private readonly ShapeData d;
            internal ShapeModule(ShapeData data) { d = data; }
            public ParticleSystemShapeType shapeType { get => d.shapeType; set => d.shapeType = value; }
            public Vector3 scale { get => d.scale; set => d.scale = value; }
        }

        public struct NoiseModule
        {
            private readonly NoiseData d;
            internal NoiseModule(NoiseData data) { d = data; }
            public bool enabled { get => d.enabled; set => d.enabled = value; }
            public MinMaxCurve strength { get => d.strength; set => d.strength = value; }
            public float frequency { get => d.frequency; set => d.frequency = value; }
        }

        public struct ColorOverLifetimeModule
        {
            private readonly ColorOverLifetimeData d;
            internal ColorOverLifetimeModule(ColorOverLifetimeData data) { d = data; }
            public bool enabled { get => d.enabled; set => d.enabled = value; }
            public MinMaxGradient color { get => d.color; set => d.color = value; }
        }

        /// <summary>A constant, or a random value between two constants.</summary>
        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode;
            public float constantMin;
            public float constantMax;

            public MinMaxCurve(float constant)
            {
                mode = ParticleSystemCurveMode.Constant;
                constantMin = constant;
                constantMax = constant;
            }

            public MinMaxCurve(float min, float max)
            {
                mode = ParticleSystemCurveMode.TwoConstants;
                constantMin = min;
                constantMax = max;
            }

            public float constant { get => constantMax; set => constantMax = value; }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        /// <summary>A single colour or a gradient.</summary>
        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode;
            public Color color;
            public Gradient gradient;

            public MinMaxGradient(Color color)
            {
                mode = ParticleSystemGradientMode.Color;
                this.color = color;
                gradient = null;
            }

            public MinMaxGradient(Gradient gradient)
            {
                mode = ParticleSystemGradientMode.Gradient;
                color = Color.white;
                this.gradient = gradient;
            }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }
    }

    public class ParticleSystemRenderer : Renderer { }
}
