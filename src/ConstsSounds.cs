using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's sound clips and the calls that play them.
/// </summary>
public class ConstsSounds : MonoBehaviour
{
    public AudioClip[] splashSounds;
    public AudioClip pickupSound, explosionSound, cannonSound;

    public static ConstsSounds instance;

    private Dictionary<AudioClip, float> lastPlayed = new Dictionary<AudioClip, float>();

    void Awake()
    {
        instance = this;
    }

    public AudioClip getRandomSplashSound()
    {
        return splashSounds[Random.Range(0, splashSounds.Length)];
    }

    /// <summary>
    /// Skips a clip played less than seconds ago, so many splashes at once make one sound.
    /// </summary>
    public void playBufferedSound(AudioClip clip, Vector3 position, float seconds, float volume)
    {
        float last;
        if (lastPlayed.TryGetValue(clip, out last) && Time.time - last < seconds)
            return;
        lastPlayed[clip] = Time.time;
        AudioSource.PlayClipAtPoint(clip, position, volume);
    }

    public void createPickupSound(Transform parent, float volume)
    {
        AudioSource.PlayClipAtPoint(pickupSound, parent.position, volume);
    }

    public void createExplosionSound(Transform parent, float volume)
    {
        AudioSource.PlayClipAtPoint(explosionSound, parent.position, volume);
    }

    public void createCannonSound(Transform parent)
    {
        AudioSource.PlayClipAtPoint(cannonSound, parent.position, 1);
    }
}
