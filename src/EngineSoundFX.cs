/*
 * Drives one engine audio source through take-off, loop and landing clips, and while flying bends
 * the loop's pitch with the plane's nose angle. startEngineTakeOffSound plays the take-off clip
 * once, then Invoke switches to the loop at tarmac pitch when the clip ends; OnTakeOff or
 * startEngineLoopSound(true) clears the waiting flag so Update starts adjusting pitch.
 */
using UnityEngine;

public class EngineSoundFX : MonoBehaviour
{
    public AudioSource EngineAudioSource;

    public AudioClip TakeOffFromAirport;
    public AudioClip EngineLoop;
    public AudioClip LandingOnAirport;

    public float pitchFactorWhenDiving = 2.0f;
    public float pitchFactorWhenGoingUp = 0.5f;

    public float pitchLerpAltitude = 1.3f;
    public float pitchWhenWaitingOnTarmac = 0.6f;
    public float pitchLerpTakeOff = 1.3f;

    private Rigidbody mRigidBody;
    private float mCurrentLerpFactor = 1.0f;
    private bool mIsWaitingOnTarmac = true;

    void Awake()
    {
        mRigidBody = gameObject.GetComponent<Rigidbody>();
    }

    void Update()
    {
        if (mIsWaitingOnTarmac)
        {
            return;
        }

        float pitch = 1.0f;

        // Euler x is reported in 0..360; values over 180 are shifted down, e.g. 350 becomes -10,
        // giving a signed angle around level flight.
        float forwardAngle = mRigidBody.rotation.eulerAngles.x;
        if (forwardAngle > 180.0f) forwardAngle -= 360.0f;
        // A positive x rotation tips the nose down, so it uses the diving factor: 10 degrees with
        // factor 2 targets pitch 1 + 0.1745 * 2, about 1.35.
        if (forwardAngle > float.Epsilon)
        {
            mCurrentLerpFactor = pitchLerpAltitude;
            pitch = pitch + (forwardAngle * Mathf.Deg2Rad * pitchFactorWhenDiving);
        }
        else if (forwardAngle < float.Epsilon)
        {
            mCurrentLerpFactor = pitchLerpAltitude;
            pitch = pitch + (forwardAngle * Mathf.Deg2Rad * pitchFactorWhenGoingUp);
        }

        // The pitch eases toward its target at a rate of lerp factor times frame time instead of
        // jumping to it.
        EngineAudioSource.pitch = Mathf.Lerp(EngineAudioSource.pitch, pitch, mCurrentLerpFactor * Time.deltaTime);
    }

    public void startEngineTakeOffSound()
    {
        mIsWaitingOnTarmac = true;

        EngineAudioSource.Stop();
        EngineAudioSource.loop = false;
        EngineAudioSource.clip = TakeOffFromAirport;
        EngineAudioSource.pitch = 1.0f;
        EngineAudioSource.Play();
        Invoke("onTakeOffSoundFinished", TakeOffFromAirport.length);
    }

    void onTakeOffSoundFinished()
    {
        startEngineLoopSound(false);
    }

    public void startEngineLoopSound(bool shouldStartFullEngine)
    {
        EngineAudioSource.Stop();
        EngineAudioSource.loop = true;
        EngineAudioSource.clip = EngineLoop;
        if (shouldStartFullEngine)
        {
            EngineAudioSource.pitch = 1.0f;
            mIsWaitingOnTarmac = false;
        }
        else
        {
            EngineAudioSource.pitch = pitchWhenWaitingOnTarmac;
        }
        EngineAudioSource.Play();
    }

    public void startEngineLandingSound()
    {
        EngineAudioSource.Stop();
        EngineAudioSource.loop = false;
        EngineAudioSource.clip = LandingOnAirport;
        EngineAudioSource.Play();
    }

    public void stopEngineSound()
    {
        EngineAudioSource.Stop();
    }

    public void OnTakeOff()
    {
        mIsWaitingOnTarmac = false;
        mCurrentLerpFactor = pitchLerpTakeOff;
    }
}
