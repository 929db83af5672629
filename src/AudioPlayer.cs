using UnityEngine;

/// <summary>
/// Plays a ghost's echo of the sounds recorded in its run, quieter than the original so the live
/// player's own sounds stay in front.
/// </summary>
public class AudioPlayer : MonoBehaviour
{
    [SerializeField] private AudioSource audioSource;
    /// <summary>
    /// Fraction of the recorded volume: 0.4 plays a sound recorded at 1 at 0.4.
    /// </summary>
    [SerializeField] private float muffledVolume = 0.4f;

    private void Awake()
    {
        if (audioSource == null) TryGetComponent(out audioSource);
    }

    public void PlayMuffledSfx(AudioClip clip, float volume, float pitch)
    {
        // A recording loaded from disk may name a clip the catalog no longer has.
        if (audioSource == null || clip == null)
        {
            return;
        }

        audioSource.pitch = pitch;
        audioSource.PlayOneShot(clip, volume * muffledVolume);
    }
}
