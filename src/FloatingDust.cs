/*
 * In Start, attaches a particle system to the main camera that emits slow, faint dust specks from
 * a 20×10×20 box. The emitter follows the camera, while emitted specks stay where they are in
 * world space. Camera.main must exist when Start runs.
 */
using UnityEngine;

/// <summary>
/// Создаёт возле камеры систему частиц - пылинки, медленно дрейфующие в воздухе.
/// </summary>
public class FloatingDust : MonoBehaviour
{
    private void Start()
    {
        var dustGo = new GameObject("Dust");
        dustGo.transform.SetParent(Camera.main.transform, false);

        var ps = dustGo.AddComponent<ParticleSystem>();

        var main = ps.main;
        // World simulation keeps the specks in place when the camera moves or turns. Only the
        // spawn box travels with the camera.
        main.simulationSpace = ParticleSystemSimulationSpace.World;
        main.startLifetime = new ParticleSystem.MinMaxCurve(8f, 14f);
        main.startSpeed = 0.1f;
        main.startSize = new ParticleSystem.MinMaxCurve(0.02f, 0.06f);
        main.startColor = new Color(1f, 1f, 0.9f, 0.35f);
        // At 15 per second with lifetimes of 8–14 s, about 120–210 specks would be alive. The cap
        // of 200 limits the upper end.
        main.maxParticles = 200;

        var emission = ps.emission;
        emission.rateOverTime = 15f;

        var shape = ps.shape;
        shape.shapeType = ParticleSystemShapeType.Box;
        shape.scale = new Vector3(20f, 10f, 20f);

        var noise = ps.noise;
        noise.enabled = true;
        noise.strength = 0.3f;
        noise.frequency = 0.2f;

        var colorOverLifetime = ps.colorOverLifetime;
        colorOverLifetime.enabled = true;
        var gradient = new Gradient();
        // Alpha rises from 0 over the first 20% of a speck's life and falls back to 0 over the
        // last 20%, so specks neither pop in nor vanish abruptly.
        gradient.SetKeys(
            new GradientColorKey[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
            new GradientAlphaKey[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.2f), new GradientAlphaKey(1f, 0.8f), new GradientAlphaKey(0f, 1f) }
        );
        colorOverLifetime.color = gradient;

        // The material is built from the URP unlit particle shader, looked up by name.
        ps.GetComponent<ParticleSystemRenderer>().material = new Material(Shader.Find("Universal Render Pipeline/Particles/Unlit"));
    }
}
