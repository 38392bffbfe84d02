/*
 * Scales a plane's model and movement with altitude and plays keyframed maneuvers on its physics
 * body. Every FixedUpdate derives a model scale and a distance scale from the altitude against
 * GameBoundary's limits; while a maneuver is set, it zeroes physics velocities and places the
 * rigidbody by interpolating between keyframes, relative to a helper transform captured in
 * startManoeuvre. A maneuver ends after its last keyframe or through stopManoeuvre, and the helper
 * transform is destroyed on enable, disable and destroy.
 */
using UnityEngine;

/// <summary>
/// The aim of this class is to manage the plane movements including:
/// - scale of the model and of the distances in function of the altitude
/// - spline based maneuvers
///
/// Maneuvers are set in ManoeuvreList as game objects whose children are the key frames.
/// The local position and rotation of each child give the key frame,
/// and its local scale on the x axis gives the duration of the key frame in seconds.
///
/// A maneuver is looked up by the name of its game object (e.g. AnimBarrelRight).
/// </summary>
public class FlyingObject : MonoBehaviour
{
    public GameObject[] ManoeuvreList;

    private GameBoundary mBoundary;
    private Rigidbody mRigidBody;
    private Transform mGeometryTransform;

    #region Manoeuvres
    private float mCurrentModelScale = 1.0f;
    private float mCurrentDistanceScale = 1.0f;

    private GameObject mCurrentManoeuvre;
    private int mCurrentKeyFrameId = 0;
    private float mCurrentKeyFrameTime = 0;
    private float mCurrentAnimTime = 0;

    /// <summary>
    /// Separate scene object holding the pose at maneuver start, so it must be destroyed
    /// explicitly.
    /// </summary>
    private Transform mStartingTransform;

    private bool mShouldLerpStartingRotation;
    private Quaternion mTargetStartingRotation;

    /// <summary>
    /// Sum of all keyframe durations, used only to pace the optional starting-rotation lerp.
    /// </summary>
    private float mCurrentAnimDuration = 1.0f;
    #endregion

    public float CurrentModelScale
    {
        get { return mCurrentModelScale; }
    }

    public float CurrentDistanceScale
    {
        get { return mCurrentDistanceScale; }
    }

    public bool IsPlayingManoeuvre
    {
        get { return (mCurrentManoeuvre != null); }
    }

    #region MonoBehaviour
    void Awake()
    {
        // Without a Boundary-tagged object the altitude scaling is skipped and both scales stay at
        // 1.
        GameObject boundary = GameObject.FindWithTag("Boundary");
        if (boundary != null)
        {
            mBoundary = boundary.GetComponent<GameBoundary>();
        }

        mRigidBody = gameObject.GetComponent<Rigidbody>();
        mGeometryTransform = transform.Find("Model");
        if (mGeometryTransform == null)
        {
            mGeometryTransform = transform;
        }
    }

    void OnEnable()
    {
        mCurrentModelScale = 1.0f;
        mCurrentDistanceScale = 1.0f;
        mCurrentManoeuvre = null;
        mCurrentKeyFrameId = 0;
        mCurrentKeyFrameTime = 0;
        mCurrentAnimTime = 0.0f;
        mCurrentAnimDuration = 1.0f;
        destroyStartingTransform();
        mShouldLerpStartingRotation = false;
    }

    void FixedUpdate()
    {
        if (mBoundary != null)
        {
            if (mRigidBody.position.y >= mBoundary.minFlyableAltitude)
            {
                // Above the flyable altitude both scales grow linearly with the height over it: 10
                // m above with a factor of 0.05 gives 1.5.
                float currentAltitudeDelta = (mRigidBody.position.y - mBoundary.minFlyableAltitude);
                mCurrentModelScale = 1.0f + (currentAltitudeDelta * mBoundary.modelScaleFactorPerMeter);
                mCurrentDistanceScale = 1.0f + (currentAltitudeDelta * mBoundary.distanceScaleFactorPerMeter);
            }
            else
            {
                // Below it, minLandingAltitude..minFlyableAltitude maps to 0..1 and blends the
                // model scale from planeModelScaleOnGround up to 1; halfway with a ground scale of
                // 0.6 gives 0.8.
                float positionOnTarmac = (mRigidBody.position.y - mBoundary.minLandingAltitude) / (mBoundary.minFlyableAltitude - mBoundary.minLandingAltitude);
                mCurrentModelScale = mBoundary.planeModelScaleOnGround + ((1.0f - mBoundary.planeModelScaleOnGround)*positionOnTarmac);
                mCurrentDistanceScale = mCurrentModelScale;
            }

            mGeometryTransform.localScale = new Vector3(mCurrentModelScale, mCurrentModelScale, mCurrentModelScale);
        }

        if (mCurrentManoeuvre != null)
        {
            // Velocities are zeroed every step so physics does not fight the maneuver's placement.
            mRigidBody.velocity = Vector3.zero;
            mRigidBody.angularVelocity = Vector3.zero;

            bool isCurrentManoeuvrePlayOver = false;

            mCurrentAnimTime += Time.deltaTime;
            mCurrentKeyFrameTime += Time.deltaTime;

            Transform nextKeyFrameTransform = mCurrentManoeuvre.transform.GetChild(mCurrentKeyFrameId);
            float currentKeyFrameDuration = nextKeyFrameTransform.localScale.x;

            Vector3 previousKeyFramePosition = Vector3.zero;
            Quaternion previousKeyFrameRotation = Quaternion.identity;
            // The first keyframe starts from the origin and identity rotation of the starting
            // transform, which is the pose the plane had at maneuver start.
            if (mCurrentKeyFrameId > 0)
            {
                Transform previousKeyFrameTransform = mCurrentManoeuvre.transform.GetChild(mCurrentKeyFrameId - 1);
                previousKeyFramePosition = previousKeyFrameTransform.localPosition;
                previousKeyFrameRotation = previousKeyFrameTransform.localRotation;
            }

            // A loop, not a single check, so one long step can pass several short keyframes and
            // carry the leftover: durations 0.1, 0.1 and time 0.25 advance two keyframes with 0.05
            // left.
            while (mCurrentKeyFrameTime > currentKeyFrameDuration && !isCurrentManoeuvrePlayOver)
            {
                mCurrentKeyFrameId += 1;
                mCurrentKeyFrameTime -= currentKeyFrameDuration;

                // Maneuver ended
                if (mCurrentKeyFrameId >= mCurrentManoeuvre.transform.childCount)
                {
                    // Past the last keyframe the time is pinned to its duration, so animLerp is 1
                    // and the final keyframe pose is applied before the maneuver is cleared.
                    mCurrentKeyFrameTime = currentKeyFrameDuration;
                    isCurrentManoeuvrePlayOver = true;
                }
                else
                {
                    previousKeyFramePosition = nextKeyFrameTransform.localPosition;
                    previousKeyFrameRotation = nextKeyFrameTransform.localRotation;
                    nextKeyFrameTransform = mCurrentManoeuvre.transform.GetChild(mCurrentKeyFrameId);
                    currentKeyFrameDuration = nextKeyFrameTransform.localScale.x;
                }
            }

            if (mShouldLerpStartingRotation)
            {
                // The factor rises to 1 over the maneuver's total duration, so the starting
                // rotation reaches the target by the end.
                float lerpFactor = mCurrentAnimTime / mCurrentAnimDuration;
                mStartingTransform.rotation = Quaternion.Lerp(mStartingTransform.rotation, mTargetStartingRotation, lerpFactor);
            }

            // Keyframe poses are local to the starting transform, so the maneuver plays relative
            // to the plane's position and heading when it started.
            float animLerp = mCurrentKeyFrameTime / currentKeyFrameDuration;
            mRigidBody.position = mStartingTransform.TransformPoint(Vector3.Lerp(previousKeyFramePosition, nextKeyFrameTransform.localPosition, animLerp));
            mRigidBody.rotation = mStartingTransform.rotation * Quaternion.Lerp(previousKeyFrameRotation, nextKeyFrameTransform.localRotation, animLerp); ;

            if (isCurrentManoeuvrePlayOver)
            {
                mCurrentManoeuvre = null;
            }
        }
    }

    private void destroyStartingTransform()
    {
        if (mStartingTransform != null)
        {
            Destroy(mStartingTransform.gameObject);
            mStartingTransform = null;
        }
    }

    void OnDisable()
    {
        destroyStartingTransform();
    }

    void OnDestroy()
    {
        destroyStartingTransform();
    }
    #endregion

    public void startManoeuvre(string name, bool shouldLerpStartingRotation, Quaternion targetStartingRotation)
    {
        // Cleared first so an unknown name leaves no maneuver playing.
        mCurrentManoeuvre = null;
        mCurrentKeyFrameId = 0;
        mCurrentKeyFrameTime = 0;
        mCurrentAnimTime = 0.0f;

        mShouldLerpStartingRotation = shouldLerpStartingRotation;
        mTargetStartingRotation = targetStartingRotation;

        if (mStartingTransform == null)
        {
            mStartingTransform = (new GameObject("AnimStartTransform")).transform;
        }
        mStartingTransform.position = mRigidBody.position;
        mStartingTransform.rotation = mRigidBody.rotation;
        // Copying the scale makes TransformPoint scale keyframe offsets like the plane itself.
        mStartingTransform.localScale = mRigidBody.transform.localScale;

        foreach (GameObject manoeuvreObject in ManoeuvreList)
        {
            // The first maneuver with an exact name match is used.
            if (manoeuvreObject.name.Equals(name))
            {
                mCurrentManoeuvre = manoeuvreObject;
                break;
            }
        }

        if (mCurrentManoeuvre != null)
        {
            mCurrentAnimDuration = 0.0f;
            for (int i = 0; i < mCurrentManoeuvre.transform.childCount; ++i)
            {
                Transform child = mCurrentManoeuvre.transform.GetChild(i);
                mCurrentAnimDuration += child.localScale.x;
            }
        }
        else
        {
            mCurrentAnimDuration = 1.0f;
        }
    }

    public void stopManoeuvre()
    {
        mCurrentManoeuvre = null;
    }
}
