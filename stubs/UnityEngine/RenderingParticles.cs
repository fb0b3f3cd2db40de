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
    /// Module values. A module here is an object the particle system keeps, so, as in Unity,
    /// `var main = ps.main; main.startSpeed = 1f;` changes the system.
    /// </summary>
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        public MainModule main { get; } = new MainModule();
        public EmissionModule emission { get; } = new EmissionModule();
        public ShapeModule shape { get; } = new ShapeModule();
        public NoiseModule noise { get; } = new NoiseModule();
        public ColorOverLifetimeModule colorOverLifetime { get; } = new ColorOverLifetimeModule();

        public sealed class MainModule
        {
            private int maxParticlesValue = 1000;
            public ParticleSystemSimulationSpace simulationSpace = ParticleSystemSimulationSpace.Local;
            public MinMaxCurve startLifetime = 5f;
            public MinMaxCurve startSpeed = 5f;
            public MinMaxCurve startSize = 1f;
            public MinMaxGradient startColor = Color.white;
            public int maxParticles { get => maxParticlesValue; set => maxParticlesValue = Math.Max(0, value); }
        }

        public sealed class EmissionModule
        {
            public MinMaxCurve rateOverTime = 10f;
        }

        public sealed class ShapeModule
        {
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public Vector3 scale = Vector3.one;
        }

        public sealed class NoiseModule
        {
            public bool enabled;
            public MinMaxCurve strength = 1f;
            public float frequency = 0.5f;
        }

        public sealed class ColorOverLifetimeModule
        {
            public bool enabled;
            public MinMaxGradient color = Color.white;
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
