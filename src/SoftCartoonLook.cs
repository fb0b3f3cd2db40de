using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Мягкий "мультяшный" вид без сторонних ассетов: слегка выше насыщенность,
/// мягкий bloom, лёгкая виньетка на URP.
/// Висит на любом объекте сцены.
/// </summary>
public class SoftCartoonLook : MonoBehaviour
{
    void Start()
    {
        // На камере должен быть включён Post Processing.
        var cam = Camera.main.GetUniversalAdditionalCameraData();
        // Without post-processing enabled on the main camera the volume below has no visible
        // effect.
        cam.renderPostProcessing = true;

        // Builds a global Volume at runtime, so each Start adds one more PostFX object and
        // profile.
        var postVolume = new GameObject("PostFX").AddComponent<Volume>();
        postVolume.isGlobal = true;
        var profile = ScriptableObject.CreateInstance<VolumeProfile>();
        postVolume.profile = profile;

        var bloom = profile.Add<Bloom>(true);
        bloom.threshold.Override(0.9f);
        bloom.intensity.Override(0.7f);
        bloom.scatter.Override(0.75f);

        var color = profile.Add<ColorAdjustments>(true);
        // Saturation and contrast are offsets on a -100..100 scale, so 25 and -8 are mild shifts.
        color.saturation.Override(25f);
        color.contrast.Override(-8f);
        color.postExposure.Override(0.2f);

        var vignette = profile.Add<Vignette>(true);
        vignette.intensity.Override(0.25f);
        vignette.smoothness.Override(0.6f);
    }
}
