using UnityEngine;

/// <summary>
/// This script implement the idea that our fx will launch itself and will emit particles before he dies
/// It has some potential dependances of audio sources and pitch system
/// </summary>
public class VFXLifeController : MonoBehaviour
{
	private ParticleSystem[] mParticleSystemList;
	private RandomSoundPitcher mRandomSoundPitcher;
	private AudioSource mAudioSource;
	private bool mShouldCurrentlyCheckIfDead;

	public bool shouldCheckIfDead = true;

	#region MonoBehaviour
	private void Awake()
	{
		mRandomSoundPitcher = gameObject.GetComponent<RandomSoundPitcher>();
		mAudioSource        = gameObject.GetComponent<AudioSource>();

		if (transform.childCount > 0)
		{
			mParticleSystemList = GetComponentsInChildren<ParticleSystem>();
		}
		else
		{
			mParticleSystemList = GetComponents<ParticleSystem>();
		}
		mShouldCurrentlyCheckIfDead = shouldCheckIfDead;
	}

	// Destroy manually all particles attach to separeted gameobject
	// Particles stopped by themselves during their looping, don't need to
	private void OnDisable()
	{
		if (mParticleSystemList != null)
		{
			foreach(ParticleSystem lParticleSystem in mParticleSystemList)
			{
				lParticleSystem.Clear();
			}
		}
	}

	// Disable the FX Gameobject when we detect it is dead
	void Update()
	{
		if (mShouldCurrentlyCheckIfDead && doesINeedToDie())
		{
			mShouldCurrentlyCheckIfDead = shouldCheckIfDead;
			gameObject.SetActive(false);
		}
	}
	#endregion

	/// <summary>
	/// Check all particles to know if they are still emitting new particles or if they are still alive
	/// Check also the audio source to check that it is not still playing
	/// </summary>
	/// <returns>true if we need to die</returns>
	private bool doesINeedToDie()
	{
		if (mAudioSource != null && mAudioSource.isPlaying)
		{
			return false;
		}

		if (mParticleSystemList != null)
		{
			foreach(ParticleSystem lParticleSystem in mParticleSystemList)
			{
				if (lParticleSystem.particleCount != 0)
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Launch the effect
	/// </summary>
	/// <param name="position">Position of the shoot effect, world space</param>
	/// <param name="orientation">Orientation of the weapon nozzle</param>
	/// <param name="attachToThisTransform">Link it or not to the projectile</param>
	public void startFx(Vector3 position, Quaternion orientation, Transform attachToThisTransform)
	{
		//Put the effect in the correct space to ease attachToThisTransform
		transform.SetParent(null);
		transform.position = position;
		transform.rotation = orientation;

		//If needed attach it to our moving object
		if (attachToThisTransform != null)
		{
			transform.SetParent(attachToThisTransform);
		}

		//We dont want to rely on potential Awake beahaviours so we are explicit
		gameObject.SetActive(true);

		//Launch our effect by WarmingUp all the particles
		if (mParticleSystemList != null)
		{
			foreach(ParticleSystem lParticleSystem in mParticleSystemList)
			{
				lParticleSystem.enableEmission = true;
				lParticleSystem.Emit(1);
				lParticleSystem.Play();
			}
		}

		// Or the audio source
		if (mRandomSoundPitcher != null)
		{
			mRandomSoundPitcher.playSound();
		}
		else if (mAudioSource != null)
		{
			mAudioSource.Play();
		}
	}

	/// <summary>
	/// Chase that the effect is dead
	/// </summary>
	/// <param name="shouldStopEmission">Should we stop new emissions ?</param>
	/// <param name="shouldDetachFromParent">Should we first detach the container from his parent ?</param>
	public void liveYourOwnLife(bool shouldStopEmission, bool shouldDetachFromParent)
	{
		mShouldCurrentlyCheckIfDead = true;
		if (shouldStopEmission && mParticleSystemList != null)
		{
			foreach(ParticleSystem lParticleSystem in mParticleSystemList)
			{
				lParticleSystem.enableEmission = false;
			}
		}

		if (shouldDetachFromParent)
		{
			transform.SetParent(null);
		}
	}
}
