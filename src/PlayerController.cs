/*
 * Drives the player plane as a state machine: init starts it either flying or waiting on the
 * runway, goForTakeOff begins the roll, and each Update runs the handler for the current state,
 * which only computes mFlyStick, a velocity vector. FixedUpdate then clamps the rigidbody inside
 * the boundaries, applies mFlyStick as its velocity and derives pitch and roll from it. Landing
 * runs FLYING, APPROACH_RUNWAY, LANDING, LANDED and back to WAITING_FOR_TAKE_OFF, while the
 * handlers start and brake the scrolling terrain through TerrainManager. A zero-health
 * notification moves it to DESTROYED and hides it.
 */
using UnityEngine;

public class PlayerController : MonoBehaviour
{
	/// <summary>
	/// WAITING_FOR_TAKE_OFF and DESTROYED have no branch in Update, so in those states only
	/// FixedUpdate runs.
	/// </summary>
	private enum State
	{
		WAITING_FOR_TAKE_OFF,
		TAKE_OFF,
		FLYING,
		APPROACH_RUNWAY,
		LANDING,
		LANDED,
		DESTROYED
	}

	public PlaneMoveParameters moveParameters;
	public PlayerBoundaries boundaries;

	public TakeOffParameters TakeOffOnAirport;
	public TakeOffParameters TakeOffOnCarrier;

	private GameBoundary mBoundary;
	private TerrainManager mTerrainManager;
	private DammageController mDamageController;
	private Rigidbody mRigidBody;
	private Weapon mWeapons;
	private BombRack mBombRack;
	private EngineSoundFX mEngineSoundFX;

	private State mCurrentState;

	//Takeoff vars
	private float mRunWayRollingTime;
	public bool mIsAutoFireEnabled = true;

	//Landing vars
	private bool mDoesAShortLanding;
	private int  mCrashLandDamagePoint;
	private float mApproachElevationSpeed;
	private float mLandingDeceleration;
	/// <summary>
	/// init sets this to isCreditLevel, so only the credit level requires an enemy within one unit
	/// of altitude before firing.
	/// </summary>
	private bool mShouldTestAltitudeForFire = true;

	//Flying vars
	private Vector3 mFlyStick;
	private float mAltitudeInput;
	/// <summary>
	/// Divisor of the take-off ramp in updateTakeOff; kept positive so that ramp never divides by
	/// zero.
	/// </summary>
	private float mRemainingRollingDuration = 1.0f;

	private float mTouchTotalTime;
	private float mTouchTotalMove;

	/// <summary>
	/// Sensitivity scales tilt degrees into the -1..1 stick range; the lerp value smooths the
	/// horizontal and forward stick.
	/// </summary>
	private float mAccelerometerSensitivity = 1.0f;
	private float mAccelerometerLerpValue = 0.6f;
	private Vector3 mInitialAccelerometer = Vector3.zero;

	private bool mIsForbiddenToDropBomb;

	private ulong mScore;

	public bool IsAlive
	{
		get { return mCurrentState != State.DESTROYED; }
	}
	public bool IsShooting
	{
		get { return mWeapons.IsFiring; }
	}
	public bool IsReadyToTakeEnnemies
	{
		get { return mCurrentState == State.FLYING; }
	}
	public bool IsApproaching
	{
		get { return mCurrentState == State.APPROACH_RUNWAY; }
	}
	public bool IsLanding
	{
		get { return mCurrentState == State.LANDING; }
	}
	public bool DoesAShortLanding
	{
		get { return mDoesAShortLanding; }
	}

	public int CrashLandDamagePoint
	{
		get { return mCrashLandDamagePoint; }
	}
	public bool HasLanded
	{
		get { return mCurrentState == State.LANDED; }
	}
	public ulong Score
	{
		get { return mScore; }
	}
	/// <summary>
	/// Forward distance scrolled while descending from minFlyableAltitude to minLandingAltitude: a
	/// 4-unit drop at speed 2 takes 2 s, which at scroll speed 10 is 20 units.
	/// </summary>
	public float NormalApproachDistance
	{
		get {
			float heightToLeave = mBoundary.minFlyableAltitude - mBoundary.minLandingAltitude;
			float lTimeToLeaveTerrain = heightToLeave / TakeOffOnAirport.LandingElevationSpeed;

			//Return the distance needed
			return mTerrainManager.ScrollingSpeed  * lTimeToLeaveTerrain;
		}
	}

	/// <summary>
	/// Braking distance v²/(2a) from full scroll speed: speed 10 and LandingDecceleration 5 give
	/// 100/10 = 10 units.
	/// </summary>
	public float NormalDistanceToStopOnRunway
	{
		get {
			return (mTerrainManager.ScrollingSpeed  * mTerrainManager.ScrollingSpeed) / (2.0f * TakeOffOnAirport.LandingDecceleration);
		}
	}

	public void LockBombDrop(bool isLocked)
	{
		mIsForbiddenToDropBomb = isLocked;
	}

	// **************************************************************************
	// Monobehaviour
	// **************************************************************************
	void Awake ()
	{
		mBoundary = GameObject.FindWithTag("Boundary").GetComponent<GameBoundary>();
		mTerrainManager = GameObject.Find("Level Controller").GetComponent<TerrainManager>();
		mRigidBody = gameObject.GetComponent<Rigidbody>();
		mWeapons = gameObject.GetComponent<Weapon>();
		mBombRack = gameObject.GetComponent <BombRack>();
		mDamageController = gameObject.GetComponent<DammageController>();
		mEngineSoundFX = gameObject.GetComponent<EngineSoundFX>();

		GameObject gameControllerObject = GameObject.FindWithTag("GameController");
		if (gameControllerObject != null)
		{
			mAccelerometerSensitivity = gameControllerObject.GetComponent<GameController>().ControlSensitivity;
			// Higher sensitivity gives a smaller lerp factor, so the stick follows tilt more
			// slowly; sensitivity 0.5 gives 0.2.
			mAccelerometerLerpValue = 0.7f - mAccelerometerSensitivity;
		}
	}

	/// <summary>
	/// Credit levels start already flying with the terrain started; other levels wait for
	/// goForTakeOff. Either way the plane is made visible and the score restarts at zero.
	/// </summary>
	public void init(Vector3 startingPosition, bool isCreditLevel)
	{
		transform.position = startingPosition;

		mShouldTestAltitudeForFire = isCreditLevel;
		if (isCreditLevel)
		{
			mTerrainManager.startMoving(0);

			mInitialAccelerometer = Input.acceleration;
			mEngineSoundFX.startEngineLoopSound(true);
			mCurrentState = State.FLYING;
		}
		else
		{
			mEngineSoundFX.startEngineTakeOffSound();
			mCurrentState = State.WAITING_FOR_TAKE_OFF;
		}
		activate(true);
		mScore = 0;
	}

	public void goForTakeOff()
	{
		mTerrainManager.startMoving(TakeOffOnAirport.TakeOffAcceleration);
		mRunWayRollingTime = Time.time + TakeOffOnAirport.RollingTimeBeforeTakeOff;
		mRemainingRollingDuration = TakeOffOnAirport.RollingTimeBeforeTakeOff;
		mDoesAShortLanding = false;
		mCrashLandDamagePoint = 0;
		mInitialAccelerometer = Input.acceleration;
		mEngineSoundFX.OnTakeOff();
		mCurrentState = State.TAKE_OFF;
	}

	void Update ()
	{
		switch(mCurrentState)
		{
		case State.TAKE_OFF:
			updateTakeOff();
			break;
		case State.FLYING:
			updateFlying();
			break;
		case State.APPROACH_RUNWAY:
			updateApproachRunway();
			break;
		case State.LANDING:
			updateLanding();
			break;
		case State.LANDED:
			updateLanded();
			break;
		}
	}

	void updateTakeOff()
	{
		//The plane cannot fly by itself, it must first roll
		//Before minFlyableAltitude it is considered rolling on runway
		if (Time.time > mRunWayRollingTime)
		{
			//Max Pitch when altitude is 0, no pitch when altitude is minFlyable
			float lValueForPitch = (mBoundary.minFlyableAltitude - transform.position.y) / mBoundary.minFlyableAltitude;
			// Past the roll deadline the plane climbs while forward push fades with height:
			// minFlyableAltitude 4 and y 1 give a factor of 0.75.
			mFlyStick = new Vector3(0, TakeOffOnAirport.TakeOffElevationSpeed, lValueForPitch * TakeOffOnAirport.TakeOffAcceleration);
		}
		else if (mTerrainManager.CurrentAcceleration == 0)
		{
			// Forward push ramps from 0 to full by the deadline, since mRemainingRollingDuration
			// holds the time left when this phase began: with 2 s left, one second later the
			// factor is 0.5.
			float lValueForPitch = 1 - (mRunWayRollingTime - Time.time) / mRemainingRollingDuration;
			mFlyStick = new Vector3(0, 0, lValueForPitch * TakeOffOnAirport.TakeOffAcceleration);
		}
		else
		{
			mFlyStick = Vector3.zero;
			// While the terrain reports acceleration the plane stays put and the time left is
			// recorded for the ramp above.
			mRemainingRollingDuration = mRunWayRollingTime - Time.time;
			if (mRemainingRollingDuration <= 0)
			{
				mRemainingRollingDuration = 1.0f;
			}
		}

		// Leaving TAKE_OFF raises FixedUpdate's altitude floor to minFlyableAltitude.
		if (transform.position.y > mBoundary.minFlyableAltitude)
		{
			mCurrentState = State.FLYING;
		}
	}

	void updateFlying()
	{
		computeFlyStickFromInput();
		checkDropBomb();

		bool needsToFire = false;

		// Any enemy ahead in z and below VisibleTop triggers fire; the first match ends the scan.
		GameObject[] lEnemies = GameObject.FindGameObjectsWithTag("Ennemy");
		foreach(GameObject lEnemy in lEnemies)
		{
			float lZ = lEnemy.transform.position.z;
			if (lZ > transform.position.z && lZ < mBoundary.VisibleTop)
			{
				if (mShouldTestAltitudeForFire)
				{
					float lDiffY = lEnemy.transform.position.y - transform.position.y;
					if (lDiffY > -1 && lDiffY < 1)
					{
						needsToFire = true;
						break;
					}
				}
				else
				{
					needsToFire = true;
					break;
				}
			}
		}
		// Autofire starts only on the transition, so its timer is not reset every frame.
		if (needsToFire && !mWeapons.IsFiring && mIsAutoFireEnabled)
		{
			mWeapons.startAutofire();
		}
		else if (!needsToFire && mWeapons.IsFiring)
		{
			mWeapons.stopAutofire();
		}

		// Landing starts within one unit of minFlyableAltitude, with a downward stick, over a
		// position canWeLandAt accepts, and only when the runway start lies above VisibleBottom.
		if (mRigidBody.position.y < mBoundary.minFlyableAltitude + 1 && mFlyStick.y < 0 && mTerrainManager.canWeLandAt(transform.position))
		{
			float lHToGetForLanding = mTerrainManager.RunwayBeginLimit - mBoundary.VisibleBottom;
			if (lHToGetForLanding > 0)
			{
				mCurrentState = State.APPROACH_RUNWAY;
				mFlyStick = Vector3.zero;
				mWeapons.stopAutofire();

				//Compute Approach Elevation Speed
				float lZPlayerPos = mTerrainManager.PlayerStartingPosition.z - transform.position.z;
				// Descent slows in proportion when the plane is farther behind its starting z than
				// the normal approach distance: normal 20 and actual 40 halve the speed.
				float lZMinApprochDistance = NormalApproachDistance;
				float lZApproachDistance = Mathf.Max(lZPlayerPos, lZMinApprochDistance);
				float lZTotalDistance = lZApproachDistance + NormalDistanceToStopOnRunway;
				float lZRunwayStop = mTerrainManager.RunwayStopPoint - transform.position.z;
				mApproachElevationSpeed = -TakeOffOnAirport.LandingElevationSpeed;
				if (lZPlayerPos > lZMinApprochDistance)
				{
					mApproachElevationSpeed *= lZMinApprochDistance / lZPlayerPos;
				}

				//Compute Breaking Factor
				mDoesAShortLanding = lZRunwayStop < lZTotalDistance;
				// If the runway start is nearer than approach plus stopping distance, the terrain
				// brakes at v²/(2d) to stop there: speed 10 and d 25 give 2.
				if (lHToGetForLanding < lZTotalDistance)
				{
					float lBreakingFactorArgent = (mTerrainManager.ScrollingSpeed * mTerrainManager.ScrollingSpeed) / (2.0f * lHToGetForLanding);
					mTerrainManager.stopMoving(lBreakingFactorArgent);
				}
			}
		}
	}

	void updateApproachRunway()
	{
		if (transform.position.y > mBoundary.minLandingAltitude)
		{
			// Lateral correction uses a gain of 2.5, so 2 units off the axis gives 5; the forward
			// stick adds back the scroll speed the terrain has lost.
			float lNecessaryX = (mTerrainManager.LandingAxis - transform.position.x) * 2.5f;
			float lNecessarySpeed = mTerrainManager.ScrollingSpeed - mTerrainManager.CurrentSpeed;
			mFlyStick = new Vector3(lNecessaryX, mApproachElevationSpeed, lNecessarySpeed);
		}
		else
		{
			mFlyStick = new Vector3(0, 0, mFlyStick.z);
			mCurrentState = State.LANDING;
			mEngineSoundFX.startEngineLandingSound();

			//Compute PlayerDeceleration
			float lRemainingDistanceForStopping = mTerrainManager.RunwayStopPoint - transform.position.z;
			// Deceleration to stop at RunwayStopPoint, kept between LandingDecceleration and twice
			// it: speed 10 with 20 units left gives 2.5.
			mLandingDeceleration = (mTerrainManager.ScrollingSpeed  * mTerrainManager.ScrollingSpeed) / (2.0f * lRemainingDistanceForStopping);
			mLandingDeceleration = Mathf.Clamp(mLandingDeceleration, TakeOffOnAirport.LandingDecceleration, 2 * TakeOffOnAirport.LandingDecceleration);

			// At full terrain speed the terrain brakes itself and the plane stops pushing;
			// otherwise the plane keeps its forward stick, which updateLanding bleeds off.
			if (mTerrainManager.CurrentSpeed >= mTerrainManager.ScrollingSpeed - float.Epsilon)
			{
				mTerrainManager.stopMoving(mLandingDeceleration);
				mFlyStick = Vector3.zero;
			}
		}
	}

	void updateLanding()
	{
		//Deceleration when we take contact with the runway
		float lBeforeUpdateSpeed = mTerrainManager.CurrentSpeed + mFlyStick.z;
		// Ground speed is terrain speed plus the plane's own forward speed; the plane's share
		// drops by the landing deceleration, plus the terrain's CurrentAcceleration while it
		// moves, never below 0.
		if (mFlyStick.z > 0)
		{
			//The terrain is also breaking when we are in contact
			if (mTerrainManager.CurrentSpeed == 0)
			{
				mFlyStick.z -= mLandingDeceleration * Time.deltaTime;
			}
			else
			{
				float lFullDeceleration = mLandingDeceleration + mTerrainManager.CurrentAcceleration;
				mFlyStick.z -= lFullDeceleration * Time.deltaTime;
			}
			if (mFlyStick.z < 0)
			{
				mFlyStick.z = 0;
			}
		}

		//We are on the ground for real, we consider that we just flew through the place I considered where is must be on the ground
		if (transform.position.z > mTerrainManager.RunwayEndLimit)
		{
			// Passing RunwayEndLimit ends the landing with damage equal to health times the
			// ground-to-scroll speed ratio, truncated: 100 health at 3 of 10 costs 30; stopping
			// earlier costs nothing.
			mCurrentState = State.LANDED;
			mTerrainManager.stopMoving(0);
			mFlyStick = Vector3.zero;

			//Deal a little damage tp the player if we have landed too fast
			//(ratio TheoricalSpeed / ActualSpeedOnGround) PercentOfDamageDealt
			mCrashLandDamagePoint = (int)(mDamageController.healthPoints * (lBeforeUpdateSpeed / mTerrainManager.ScrollingSpeed));
			if (mCrashLandDamagePoint > 0)
			{
				mDamageController.takeDamage(mCrashLandDamagePoint, true, false);
			}
		}
		else
		{
			mCrashLandDamagePoint = 0;
			if (lBeforeUpdateSpeed == 0 || lBeforeUpdateSpeed <= Mathf.Epsilon)
			{
				mCurrentState = State.LANDED;
				mFlyStick = Vector3.zero;
			}
		}
	}

	/// <summary>
	/// Runs for a single frame: repairs, rearms, returns to the starting position and waits for the
	/// next take-off.
	/// </summary>
	void updateLanded()
	{
		mDamageController.repair(0);
		mBombRack.rearm();

		mRigidBody.position = mTerrainManager.PlayerStartingPosition;
		mEngineSoundFX.startEngineTakeOffSound();
		mCurrentState = State.WAITING_FOR_TAKE_OFF;
	}

	void FixedUpdate ()
	{
		//If we are landing we dont take the same boundaries
		float lProgAltitude = mBoundary.minFlyableAltitude;
		// Only FLYING uses minFlyableAltitude as the floor; other states may go down to
		// minLandingAltitude.
		if (mCurrentState != State.FLYING)
		{
			lProgAltitude = mBoundary.minLandingAltitude;
		}		

		if (mRigidBody.position.y <= lProgAltitude + float.Epsilon)
		{
			// At the floor a downward stick becomes 0 while upward values pass unchanged.
			mFlyStick.y = Mathf.Clamp(mFlyStick.y, 0, mFlyStick.y);
		}

		// Clamping before applying the stick undoes any overshoot from the previous physics step.
		mRigidBody.position = new Vector3 (Mathf.Clamp(mRigidBody.position.x, boundaries.xMin, boundaries.xMax), 
								Mathf.Clamp(mRigidBody.position.y, lProgAltitude, mBoundary.maxFlyableAltitude),
								Mathf.Clamp(mRigidBody.position.z, boundaries.zMin, boundaries.zMax));
		mRigidBody.velocity = mFlyStick;

		//Bring the pitch back to neutral near the altitude limits
		float lPitch;
		// Within marginToStopPitchRoll of either altitude limit pitch eases 10% per step toward
		// level; elsewhere it follows vertical speed with separate climb and dive factors.
		if (mRigidBody.position.y < mBoundary.minFlyableAltitude + boundaries.marginToStopPitchRoll ||
		    mRigidBody.position.y > mBoundary.maxFlyableAltitude - boundaries.marginToStopPitchRoll)
		{
			var lCurrentEulerAngles = mRigidBody.rotation.eulerAngles;
			lPitch = Mathf.LerpAngle(lCurrentEulerAngles.x, 0, 0.1f);
		}
		else if (mRigidBody.velocity.y > 0)
		{
			lPitch = -mRigidBody.velocity.y * moveParameters.pitchSpeedUp;
		}
		else
		{
			lPitch = -mRigidBody.velocity.y * moveParameters.pitchSpeedDown;
		}

		//Bring the roll back to neutral near the side limits
		float lRoll;
		if (mRigidBody.position.x < boundaries.xMin + boundaries.marginToStopPitchRoll ||
		    mRigidBody.position.x > boundaries.xMax - boundaries.marginToStopPitchRoll)
		{
			var lCurrentEulerAngles = mRigidBody.rotation.eulerAngles;
			lRoll = Mathf.LerpAngle(lCurrentEulerAngles.z, 0, 0.1f);
		}
		else
		{
			lRoll = -mRigidBody.velocity.x * moveParameters.rollSpeed;
		}

		mRigidBody.rotation = Quaternion.Euler(lPitch, 0, lRoll);
	}

	void computeFlyStickFromInput()
	{
		// Tilt is the rotation from the reference reading to the current one; its y angle drives
		// sideways motion and its x angle forward motion.
		Quaternion lRotationFromOriginalAccelerometre = Quaternion.FromToRotation(mInitialAccelerometer, Input.acceleration);

		float x = lRotationFromOriginalAccelerometre.eulerAngles.y;
		float y = lRotationFromOriginalAccelerometre.eulerAngles.x;
		// Euler angles come in 0..360, so values above 180 map to negative tilts.
		if (x > 180) {x -= 360;}
		if (y > 180) {y -= 360;}

		x = Mathf.Clamp(-x * mAccelerometerSensitivity, -1, 1);
		y = Mathf.Clamp(y * mAccelerometerSensitivity, -1, 1);

		// Squaring while keeping the sign softens small tilts: 0.5 becomes 0.25 of full speed.
		mFlyStick.x = Mathf.Lerp(mFlyStick.x, x * Mathf.Abs(x) * moveParameters.Speed.x, mAccelerometerLerpValue);
		mFlyStick.y = mAltitudeInput * moveParameters.Speed.y;
		mFlyStick.z = Mathf.Lerp(mFlyStick.z, y * Mathf.Abs(y) * moveParameters.Speed.z, mAccelerometerLerpValue);
	}

	/// <summary>
	/// Check if the player wants to drop a bomb during this cycle
	/// </summary>
	void checkDropBomb()
	{
		if (mBombRack.IsEmpty || mIsForbiddenToDropBomb)
		{
			return;
		}

		bool lDropBomb = false;

		if (Input.touchCount > 0)
		{
			Touch lTouch = Input.touches[0];
			switch(lTouch.phase)
			{
			case TouchPhase.Began:
				mTouchTotalTime = 0;
				mTouchTotalMove = 0;
				break;
			case TouchPhase.Stationary:
			case TouchPhase.Moved:
				mTouchTotalTime += Time.deltaTime;
				mTouchTotalMove += lTouch.deltaPosition.magnitude;
				break;
			case TouchPhase.Canceled:
			case TouchPhase.Ended:
				// A tap drops a bomb when, at its end or cancel, under 0.4 s of stationary or
				// moving frames and under 10 units of movement were accumulated.
				lDropBomb = mTouchTotalTime < 0.4f && mTouchTotalMove < 10;
				break;
			}
		}

		if (lDropBomb)
		{
			mBombRack.dropABomb();
		}
	}

	public void onAltitudeInput(float inputValue)
	{
		mAltitudeInput = inputValue;
	}

	public void noHealthPointNotification(bool wasDestroyedByCollision)
	{
		mEngineSoundFX.stopEngineSound();
		mCurrentState = State.DESTROYED;
		activate(false);
	}

	private void activate(bool isActive)
	{
		mIsAutoFireEnabled = isActive;
		mWeapons.stopAutofire();
		setVisible(isActive);
	}

	/// <summary>
	/// Toggles every Renderer and CapsuleCollider on this object and its children; other collider
	/// types stay as they are.
	/// </summary>
	private void setVisible(bool isVisible)
	{
		Renderer[] lRenderers = gameObject.GetComponentsInChildren<Renderer>();
		foreach (Renderer lRender in lRenderers)
		{
			lRender.enabled = isVisible;
		}

		CapsuleCollider[] lColliders = GetComponentsInChildren<CapsuleCollider>();
		foreach(CapsuleCollider lCollider in lColliders)
		{
			lCollider.enabled = isVisible;
		}
	}

	public void addScore(int scoreToAdd)
	{
		mScore += (ulong) scoreToAdd;
	}
}
