/*
 * Runs an endless coroutine from Start that waits a random interval between minInterval and
 * maxInterval. It then rolls each clip against its own percent chance and plays one of the clips
 * that passed, picked uniformly, as a one-shot at this object's position. If no clip passes,
 * nothing plays until the next interval.
 */
using UnityEngine;
using System.Collections;

public class RandomSoundPlayer : MonoBehaviour
{
    [Header("Sounds")]
    [SerializeField] private RandomSound[] sounds;

    [Header("Settings")]
    [SerializeField] private float minInterval = 3f;
    [SerializeField] private float maxInterval = 10f;

    [System.Serializable]
    public class RandomSound
    {
        public AudioClip clip;
        [Range(0f, 100f)]
        public float chance = 50f;
    }

    private void Start()
    {
        StartCoroutine(PlayRandomSounds());
    }

    private IEnumerator PlayRandomSounds()
    {
        while (true)
        {
            float waitTime = Random.Range(minInterval, maxInterval);
            yield return new WaitForSeconds(waitTime);

            System.Collections.Generic.List<AudioClip> validSounds = new System.Collections.Generic.List<AudioClip>();

            foreach (RandomSound soundData in sounds)
            {
                // Entries without a clip are skipped before their roll.
                if (soundData.clip == null) continue;

                float randomValue = Random.Range(0f, 100f);
                // A clip with chance 100 always passes; a clip with chance 50 passes about half
                // the time.
                if (randomValue <= soundData.chance)
                {
                    validSounds.Add(soundData.clip);
                }
            }

            if (validSounds.Count > 0)
            {
                int randomIndex = Random.Range(0, validSounds.Count);
                AudioClip chosenClip = validSounds[randomIndex];

                AudioSource.PlayClipAtPoint(chosenClip, transform.position);
            }
        }
    }
}
