using UnityEngine;

/// <summary>
/// Plays the AudioSource of its gameObject at a random pitch, so that repeated FX don't sound the same.
/// </summary>
public class RandomSoundPitcher : MonoBehaviour
{
	public float minPitch = 0.8f;
	public float maxPitch = 1.2f;

	private AudioSource mAudioSource;

	void Awake()
	{
		mAudioSource = gameObject.GetComponent<AudioSource>();
	}

	public void playSound()
	{
		mAudioSource.pitch = Random.Range(minPitch, maxPitch);
		mAudioSource.Play();
	}
}
