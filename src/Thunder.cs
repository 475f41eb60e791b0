/*
 * Plays a thunder clip once on this GameObject, then destroys the object after playback stops.
 */
using UnityEngine;

public class Thunder : MonoBehaviour {
    private AudioSource audioSource;

    public void SetSound(TimeWeatherManager.ThunderSound thunderSound, int dist, int side) {
        // Volume and the next argument both scale by 1-0.25*(dist-Dist), so a distance 2 beyond
        // the base gives 0.5; pan shifts 0.25 per side step.
        audioSource = Useful.AddSoundEffect(gameObject, thunderSound.Clip,
            false,
            thunderSound.Volume * (1f - 0.25f * (dist - thunderSound.Dist)),
            1f - 0.25f * (dist - thunderSound.Dist),
            false,
            0.25f * (side - thunderSound.Side),
            99f, 1f, 500f);

        audioSource.Play();
    }

    void Update () {
        // Polls each frame; once playback has ended, the source is removed and the object
        // destroyed.
        if (audioSource != null && !audioSource.isPlaying) {
            Useful.RemoveSoundSource(audioSource, null);
			Destroy(gameObject);
		}
	}
}
