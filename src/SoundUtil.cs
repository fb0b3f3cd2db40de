using UnityEngine;

/// <summary>
/// Общие помощники для рандомизированных звуков. Просто класс (не компонент).
/// </summary>
public static class SoundUtil
{
    /// <summary>Создаёт под parent дочерний объект с AudioSource.</summary>
    public static AudioSource CreateSource(Transform parent, string name, bool loop = false, float volume = 1f)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        var source = go.AddComponent<AudioSource>();
        source.playOnAwake = false;
        source.loop = loop;
        source.spatialBlend = 0f;   // 2D: одинаково слышно из любой точки сцены
        source.volume = volume;
        return source;
    }

    /// <summary>
    /// Проигрывает случайный клип из массива. Следит, чтобы не повторялся тот же самый,
    /// и слегка варьирует тон - так короткие клипы не звучат механически.
    /// lastIndex держите отдельной переменной для каждого типа звуков (шаги, прыжки...).
    /// Возвращает true, если что-то проиграло.
    /// </summary>
    public static bool PlayRandom(AudioSource source, AudioClip[] clips, ref int lastIndex, float volume = 1f, float pitchMin = 1f, float pitchMax = 1f)
    {
        if (source == null || clips == null || clips.Length == 0) return false;

        int index = Random.Range(0, clips.Length);
        // Once a valid last index exists, the pick skips it: the offset 1..Length-1 from lastIndex
        // never lands back on it. With 4 clips and lastIndex 2 the result is 3, 0 or 1.
        if (clips.Length > 1 && lastIndex >= 0 && lastIndex < clips.Length)
            index = (lastIndex + 1 + Random.Range(0, clips.Length - 1)) % clips.Length;

        var clip = clips[index];
        // A null slot returns false without updating lastIndex, so the next call still avoids the
        // previous clip.
        if (clip == null) return false;

        lastIndex = index;
        // Pitch stays on the source and also applies to other one-shots already playing on it.
        source.pitch = Random.Range(pitchMin, pitchMax);
        source.PlayOneShot(clip, volume);
        return true;
    }
}
