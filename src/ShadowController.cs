/*
 * Places a shadow along the boundary's shadowDirection at a distance scaled by the plane's
 * altitude, with Awake precomputing both normalizers.
 */
using UnityEngine;

public class ShadowController : MonoBehaviour
{
	GameBoundary mBoundary;
	public Transform planeTransform;
	public Transform shadowTransform;
	// Computing in Awake this variable for optimisation purpose
	private float mFlyingAltitudeNormalizer = 1;
	private float mLandingAltitudeNormalizer = 1;

	// Use this for initialization
	void Awake ()
	{
		mBoundary = GameObject.FindWithTag("Boundary").GetComponent<GameBoundary>();
		mFlyingAltitudeNormalizer = mBoundary.shadowMoveFactor / (mBoundary.maxFlyableAltitude - mBoundary.minFlyableAltitude);
		mLandingAltitudeNormalizer = 1.0f / (mBoundary.minFlyableAltitude - mBoundary.minLandingAltitude);

	}
	
	// Update is called once per frame
	void Update ()
	{
		if (planeTransform.position.y > mBoundary.minFlyableAltitude)
		{
			updateFlyingShadow();
		}
		else
		{
			updateTakeoffShadow();
		}
	}

	/// <summary>
	/// Above minFlyableAltitude the offset factor rises from 1 to 1 + shadowMoveFactor at
	/// maxFlyableAltitude: range 5..15, factor 0.5 and y 10 give 1.25.
	/// </summary>
	void updateFlyingShadow()
	{
		float lShadowPosCoef = 1 + (planeTransform.position.y - mBoundary.minFlyableAltitude) * mFlyingAltitudeNormalizer;
		shadowTransform.position = planeTransform.position + mBoundary.shadowDirection * lShadowPosCoef;
		shadowTransform.localScale = Vector3.one;
	}
		
	/// <summary>
	/// Below it the factor runs from 0 at minLandingAltitude to 1 at minFlyableAltitude, so the
	/// shadow meets the plane on the ground, and it copies the plane's scale.
	/// </summary>
	void updateTakeoffShadow()
	{
		float lShadowPosCoef = (planeTransform.position.y - mBoundary.minLandingAltitude) * mLandingAltitudeNormalizer;
		shadowTransform.position = planeTransform.position + mBoundary.shadowDirection * lShadowPosCoef;
		shadowTransform.localScale = planeTransform.localScale;
	}
}
