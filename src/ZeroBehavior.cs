/*
 * Steers one enemy plane each frame. Update measures the vector to the player, lets the fly method
 * for the current FlyingStyle write a stick-style fly intention and a yaw, eases both from last
 * frame's values, applies any delayed order from the leader, and starts or stops autofire.
 * FixedUpdate turns the intention into rigidbody velocity, clamps altitude and sets pitch, yaw and
 * roll, but only while no manoeuvre animation is playing. Planes of a squadron share membership
 * through setSquadronTeam, becomeLeader and notifyMyWingmenThatIDied. The fly methods switch
 * styles themselves: attack, chase and wingman go to evade when the player is close, evade goes
 * back to wingman or to a half turn, and death always leads to crashing.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Behavior du personnage.
/// Gere le 'intelligence artificielle' pour suivre le joueur et attaquer.
/// </summary>
public class ZeroBehavior : MonoBehaviour
{
	private Rigidbody mRigidBody;			// Behavior Rigidbody
	// Values given by inspector
	public PlaneMoveParameters moveParameters;
	public PlaneEvadeChaseParameters evadeAndChaseParameters;
	public PlaneHalfTurnParameters halfTurnParamters;
	public PlaneFireParameters fireParameters;
	public PlaneFormationParameters[] formationParameters;

	/// <summary>
	/// Null means the plane never fires, as decideToFire checks.
	/// </summary>
	private Weapon mWeapons;				// Script Weapon sur ce gameObject
	private FlyingObject mFlyingBehavior;	// Script FlyingObject sur ce gameObject
	
	private GameObject mPlayer;				// GameObject Player
	private PlayerController mPlayerController;	// Script PlayerController sur le GamObject Player
	private GameBoundary mBoundary;			// Script GameBoundary sur gameObject tag=Boundary
	private SquadronManager mSquadronManager;// Script SquadronManager sur le levelController
	AudioSource mAudioSource;

	/// <summary>
	/// The other planes of the squadron, without this one. Each plane holds its own copy made in
	/// setSquadronTeam, so removals here never touch the other planes' lists.
	/// </summary>
	ArrayList mWingmen;						// Liste de GameObject, wingman de ce pilote
	/// <summary>
	/// Equals this.gameObject when this plane leads. It is set to null when a leader dies, which
	/// makes IsTheLeader false from then on.
	/// </summary>
	GameObject mLeader;						// GameObject le leader de ce pilote
	/// <summary>
	/// This plane's index in the squadron list, taken before it removed itself. It is used as the
	/// formation slot index.
	/// </summary>
	int mMySquadronMemberNumber;			// Format flight numero du pilote
	/// <summary>
	/// Extra distance, per extra row, placed behind the formation for planes whose index is past
	/// the number of formation slots.
	/// </summary>
	public float formationBehindDistance = 20;
	Vector3[] mCurrentFormation;
	/// <summary>
	/// float.MaxValue means no order is pending, because Time.time never exceeds it.
	/// </summary>
	float mOrderGoTime = float.MaxValue;	// Var d'ordre du style de chasse
	/// <summary>
	/// Style applied by tryToExecuteOrder once mOrderGoTime has passed.
	/// </summary>
	FlyingStyle mFlyingStyleOrder;			// Modif du style de chasse
	
	/// <summary>
	/// Flying style.
	/// </summary>
	public enum FlyingStyle
	{
		STRAIGHT_DOWN,
		STRAIGHT_UP,
		LEADER_ATTACKING,
		LEADER_CHASING,
		WINGMAN,
		EVADE_PLAYER,
		HALF_TURN,
		CRASHING,
		CREDIT_LETTER
	}
	FlyingStyle mFlyingStyle;				// Flying style
	public float YawIntentionInDeg
	{
		get { return mYawIntentionInDeg; }
	}
	public bool IsChasingPlayer
	{
		get { return (mFlyingStyle == FlyingStyle.LEADER_CHASING); }
	}
	public FlyingStyle CurrentFlyingStyle
	{
		get { return mFlyingStyle; }
	}
	public bool IsTheLeader
	{
		get { return (mLeader == this.gameObject); }
	}
	public bool IsAWingman
	{
		get { return (mLeader != this.gameObject); }
	}
	/// <summary>
	/// Distance under which the plane stops attacking and evades. It is MinDistanceToEvade times
	/// the current distance scale.
	/// </summary>
	public float EvadeDistance
	{
		get {return evadeAndChaseParameters.MinDistanceToEvade * mFlyingBehavior.CurrentDistanceScale; }
	}
	/// <summary>
	/// Evade distance plus ChaseDistanceAfterEvadeDistance, both scaled: 10 + 5 with a scale of 2
	/// gives 30.
	/// </summary>
	protected float ChasingDistance
	{
		get {return (evadeAndChaseParameters.MinDistanceToEvade + evadeAndChaseParameters.ChaseDistanceAfterEvadeDistance) * mFlyingBehavior.CurrentDistanceScale; }
	}

	Vector3 mDeltaToPlayer = Vector3.down;	// Delta entre le joueur et ce personnage
	Vector3 mDirectionToPlayer = Vector3.down;// Direction en direction du joueur
	float mPlayerDistance;					// Distance en joueur et ce personnage
	bool mIsFlyingForward = false;			// Vers le joueur?
	/// <summary>
	/// Per-axis stick values, each meant to stay in -1..1. FixedUpdate multiplies them by
	/// moveParameters.Speed.
	/// </summary>
	Vector3 mFlyIntention = Vector3.down;	// Intention de vol
	/// <summary>
	/// Yaw of 0 points toward +z. Yaw of 180 or -180 points toward -z.
	/// </summary>
	float mYawIntentionInDeg = 180;			// Input de direction
	bool mIsHalfTurnManoeuvreStarted = false;// Manoeuvre demi tour commencee
	bool mIsCrashManoeuvrePlayed = false;	// Crash en cours
	
	/// <summary>
	/// Initialise les valeurs
	/// </summary>
	void Awake ()
	{
		// Awake needs objects tagged Boundary, LevelController and Player, and a DammageController
		// on this object; otherwise these lookups throw.
		mBoundary = GameObject.FindWithTag("Boundary").GetComponent<GameBoundary>();
		mSquadronManager = GameObject.FindWithTag("LevelController").GetComponent<SquadronManager>();
		mRigidBody = gameObject.GetComponent<Rigidbody>();
		mWeapons = gameObject.GetComponent<Weapon>();
		mFlyingBehavior = gameObject.GetComponent<FlyingObject>();
		mAudioSource = gameObject.GetComponent<AudioSource>();

		mPlayer = GameObject.FindWithTag("Player");
		mPlayerController = mPlayer.GetComponent<PlayerController>();

		DammageController lDammageController = GetComponent<DammageController>();
		// Registers noHealthPointNotification, so death reaches this script through the damage
		// component.
		lDammageController.addDeadCallbackNotification(noHealthPointNotification);
	}
		
	/// <summary>
	/// Resets all per-life state when the object is enabled, so a reactivated plane starts as a
	/// wingman with no pending order.
	/// </summary>
	void OnEnable()
	{
		computeTargetDistanceAndDirection();
		becomeAWingman();
		mFlyingStyleOrder = FlyingStyle.STRAIGHT_DOWN;
		mOrderGoTime = float.MaxValue;
		mIsFlyingForward = false;
		mIsHalfTurnManoeuvreStarted = false;
		mIsCrashManoeuvrePlayed = false;
		mFlyIntention = new Vector3(transform.forward.x, 0, transform.forward.z);
		// Yaw from the current heading: a forward of (0,0,-1) gives Atan2(0,-1) = 180 degrees.
		mYawIntentionInDeg = Mathf.Atan2(transform.forward.x, transform.forward.z) * Mathf.Rad2Deg;
	}
	
	void OnDisable()
	{
		// The style check stops the wingmen from being notified twice. When
		// noHealthPointNotification deactivates the object, OnDisable runs before CRASHING is set,
		// but by then the wingman list is already cleared and the leader reference is already
		// reset, so the repeat call does nothing.
		if(mFlyingStyle != FlyingStyle.CRASHING)
		{
			notifyMyWingmenThatIDied();
			mFlyingStyle = FlyingStyle.CRASHING;
		}
	}

	/// <summary>
	/// Premier update, calcul des decision, mettre a jour les variables de vol
	/// </summary>
	void Update ()
	{
		computeTargetDistanceAndDirection();

		// True when the nose points toward +z, meaning up the play area.
		mIsFlyingForward = (Vector3.Dot(mRigidBody.transform.forward, Vector3.forward) > 0);

		Vector3 lPreviousFlyIntention = mFlyIntention;
		float lPreviousYawIntention = mYawIntentionInDeg;

		// A false result (half turn, crash, credit letter) keeps the new intention exactly as
		// written, with no easing.
		bool lCanChangeYawAndFlyIntention = decideToFly();
		if(lCanChangeYawAndFlyIntention)
		{
			// On a un changement d'un input. On differerencie l'acceleration de decceleration
			float lAcceleration = moveParameters.inputTranslationChangeSpeed * Time.deltaTime;
			// Limits how far the intention can move per frame. A rate of 2 with a deltaTime of
			// 0.02 allows a step of at most 0.04.
			mFlyIntention = Vector3.MoveTowards(lPreviousFlyIntention, mFlyIntention, lAcceleration);
			
			// On a un changement d'input. On differerencie l'acceleration de decceleration
			lAcceleration = moveParameters.inputYawChangeSpeed * Time.deltaTime;
			// MoveTowardsAngle takes the short way around the 360 degree wrap, so -180 and 180
			// count as the same heading.
			mYawIntentionInDeg = Mathf.MoveTowardsAngle(lPreviousYawIntention, mYawIntentionInDeg, lAcceleration);
		}

		// Runs after the fly decision, so an order that fires now first takes effect on the next
		// frame's decision.
		tryToExecuteOrder();
		decideToFire();
	}

	/// <summary>
	/// Deuxieme update
	/// </summary>
	void FixedUpdate ()
	{
		// While a manoeuvre animation plays, the rigidbody is left alone so the animation controls
		// the plane.
		if(mFlyingBehavior == null || mFlyingBehavior.IsPlayingManoeuvre == false)
		{
			// On applique l'intention de vol via la vitesse souhaitee 
			mRigidBody.velocity = new Vector3(mFlyIntention.x * moveParameters.Speed.x, 
			                                 mFlyIntention.y * moveParameters.Speed.y,
			                                 mFlyIntention.z * moveParameters.Speed.z);
			
			// Crashing planes skip the altitude clamp so they can fall below the minimum altitude.
			// crashManoeuvre waits for y < 0.
			if(mFlyingStyle != FlyingStyle.CRASHING)
			{
				// On ne depasse pas les altitudes min et max de la scene
				mRigidBody.position = new Vector3(mRigidBody.position.x, 
				                                  Mathf.Clamp(mRigidBody.position.y, mBoundary.minFlyableAltitude, mBoundary.maxFlyableAltitude),
				                                  mRigidBody.position.z);
			}

			// Roulis et tangage
			float lPitch = mRigidBody.velocity.y;
			// Pitch has the opposite sign to vertical speed, using separate gains for climbing and
			// diving. A climb of 2 with pitchSpeedUp 5 gives -10 degrees, which lifts the nose in
			// Unity's convention.
			if(lPitch > 0.0f)
			{
				lPitch *= -moveParameters.pitchSpeedUp;
			}
			else
			{
				lPitch *= -moveParameters.pitchSpeedDown;
			}

			//3- Roulis
			// On calcul l'angle du roulis en fonction de la position du personnage a l'ecran.
			// Si le personnage arrive a un coter, on l'incline vers l'autre cote pour qu'il 
			// continue sa route de l'autre cote de l'ecran
			Vector2 lRightAxis = new Vector2(transform.right.x, transform.right.z).normalized;
			Vector2 lHorizontalVelocity = new Vector2(mRigidBody.velocity.x, mRigidBody.velocity.z);
			// lRightAxis is a unit vector and lHorizontalVelocity is the raw horizontal velocity, so
			// roll grows with sideways speed. A sideways speed of 4 along the right axis with
			// rollSpeed 5 gives -20 degrees before clamping to maxRollAngle.
			float lDot = -Vector2.Dot(lRightAxis, lHorizontalVelocity);
			float lRoll = lDot *moveParameters.rollSpeed;
			lRoll = Mathf.Clamp(lRoll, -moveParameters.maxRollAngle, moveParameters.maxRollAngle);
			
			// On place le personnage
			mRigidBody.rotation = Quaternion.Euler(lPitch, mYawIntentionInDeg, lRoll);
		}
	}
	
	/// <summary>
	/// Calcul des distances et des directions souhaitees
	/// </summary>
	protected void computeTargetDistanceAndDirection()
	{
		mDeltaToPlayer = mPlayer.transform.position - transform.position;
		mPlayerDistance = mDeltaToPlayer.magnitude;
		// When the plane sits on the player, the fallback direction avoids a division by zero.
		if(mPlayerDistance > float.Epsilon)
		{
			mDirectionToPlayer = mDeltaToPlayer / mPlayerDistance;
		}
		else
		{
			mDirectionToPlayer = transform.forward;
		}
	}
	
	/// <summary>
	/// Distances que la formation ennemie souhaite adopter
	/// </summary>
	/// <returns>The scaled formation distance.</returns>
	/// <param name="formationPosition"> Distance a la case identifie pas son Id</param>
	protected Vector3 getScaledFormationDistance(Vector3 formationPosition)
	{
		// Only x and z follow the distance scale and y stays as set. (3,1,-4) with a scale of 2
		// becomes (6,1,-8).
		Vector3 retDistance = new Vector3(formationPosition.x * mFlyingBehavior.CurrentDistanceScale, formationPosition.y, formationPosition.z * mFlyingBehavior.CurrentDistanceScale);
		return retDistance;
	}
	
	/// <summary>
	/// Decide si le NPC tire
	/// </summary>
	void decideToFire()
	{
		// Pas d'arme => personnage pacifiste
		if(mWeapons == null)
		{
			return;
		}
		bool lCanFire = false;

		//1-Verif des limites de l'ecran
		if(transform.position.x > mBoundary.VisibleLeft &&
		   transform.position.x < mBoundary.VisibleRight &&
		   transform.position.z > mBoundary.VisibleBottom &&
		   transform.position.z < mBoundary.VisibleTop)
		{
			//2-Verif que le joueur soit devant
			float lDotProductToEnnemy = Vector3.Dot(mDirectionToPlayer, transform.forward);
			// The dot product is the cosine of the angle to the player. A limit of 0.9 allows
			// about 25 degrees off the nose.
			bool lIsPlayedInFrontOf = lDotProductToEnnemy > fireParameters.LimitDotProductToFire;
			
			//3-Verif que le joueur soit a la meme altitude
			bool lhasSameAltitudeAsEnnemy = (Mathf.Abs(mDeltaToPlayer.y) < fireParameters.DiffAltitudeForFiring);
			
			//4-Action en fonction des tests
			lCanFire = lIsPlayedInFrontOf && lhasSameAltitudeAsEnnemy;
		}

		// Autofire is only started or stopped when the decision changes, never restarted every
		// frame.
		if( lCanFire && !mWeapons.IsFiring)
		{
			mWeapons.startAutofire();
		}
		else if(!lCanFire && mWeapons.IsFiring)
		{
			mWeapons.stopAutofire();
		}
	}
	
	/// <summary>
	/// Le pilote n'a plus de vie
	/// </summary>
	public void noHealthPointNotification(bool isExploding)
	{
		// The CRASHING style works as a done flag, so repeated death callbacks are ignored.
		if(mFlyingStyle != FlyingStyle.CRASHING)
		{
			notifyMyWingmenThatIDied();
			if(mFlyingBehavior != null)
			{
				// Stops any running manoeuvre so the crash animation can start on the next update.
				mFlyingBehavior.stopManoeuvre();
			}
			mIsHalfTurnManoeuvreStarted = false;

			// An exploding plane is deactivated at once. Otherwise the CRASHING style makes
			// crashManoeuvre play the fall.
			if(isExploding)
			{
				gameObject.SetActive(false);
			}
			mFlyingStyle = FlyingStyle.CRASHING;
		}
	}
	
	/// <summary>
	/// Retourne la position qu'un allier devrait occuper relative a son leader 
	/// en fonction de l'avion, de la formation de vol, de sa position dans la formation
	/// </summary>
	/// <returns>The wingman relative position.</returns>
	/// <param name="formationId">Formation identifier.</param>
	/// <param name="wingmanId">Wingman identifier.</param>
	/// <param name="isFlyingForward">Si true, le leader prend la derriere => se mettre devant</param>
	public Vector3 getWingmanRelativePosition(int formationId, int wingmanId, bool isFlyingForward)
	{
		Vector3[] lFormation = formationParameters[formationId].DistanceToLeader;
		return getWingmanRelativePosition(lFormation, wingmanId, isFlyingForward);
	}
	
	private Vector3 getWingmanRelativePosition(Vector3[] formation, int wingmanId, bool isFlyingForward)
	{
		// Position dans la formation
		int lPositionInFormationId = wingmanId % formation.Length;
		Vector3 lWingmanPosition = getScaledFormationDistance(formation[lPositionInFormationId]);
		
		// Pilote hors de la formation
		if(wingmanId >= formation.Length)
		{
			// On le met derriere : formationBehindDistance en +
			int lRow = wingmanId / formation.Length;
			lWingmanPosition.z -= lRow * formationBehindDistance;
		}
		
		// Si le leader prend la derniere, mode relatif est inverse
		if(isFlyingForward)
		{
			lWingmanPosition.x = -lWingmanPosition.x;
			lWingmanPosition.z = -lWingmanPosition.z;
		}
		
		return lWingmanPosition;
	}
	
	/// <summary>
	/// Gere l'intelligence artificielle
	/// </summary>
	protected bool decideToFly()
	{
		
		// The returned bool tells Update whether to ease the new intention (true) or keep it
		// exactly as written (false). CREDIT_LETTER falls to the default case.
		switch(mFlyingStyle)
		{
		case FlyingStyle.STRAIGHT_DOWN:
			return flyStraightDown();
		case FlyingStyle.STRAIGHT_UP:
			return flyStraightUp();
		case FlyingStyle.LEADER_ATTACKING:
			return flyLeaderAttackingPlayer();
		case FlyingStyle.LEADER_CHASING:
			return flyLeaderChasingPlayer();
		case FlyingStyle.WINGMAN:
			return flyWingman();
		case FlyingStyle.EVADE_PLAYER:
			return flyEvadePlayer();
		case FlyingStyle.HALF_TURN:
			return halfTurnManoeuvre();
		case FlyingStyle.CRASHING:
			return crashManoeuvre();
		default:
			return flyCreditLetter();
		}
	}

	protected void tryToExecuteOrder()
	{
		// The order is consumed even when the style cannot change (crashing or mid-manoeuvre). It
		// is dropped, not retried.
		if(Time.time > mOrderGoTime) // Si l'ordre peut commencer
		{
			bool lCanChangeStyle = (mFlyingStyle != FlyingStyle.CRASHING);
			lCanChangeStyle = lCanChangeStyle && (mFlyingBehavior.IsPlayingManoeuvre == false);
			if(lCanChangeStyle)
			{
				mFlyingStyle = mFlyingStyleOrder;
			}
			mOrderGoTime = float.MaxValue; // L'ordre peut maintenant etre different
		}
	}
	
	/// <summary>
	/// 1- Voler en ligne droite
	/// On avance en checkant les limites de l'ecran jouable
	/// </summary>
	protected float getXIntentionToFlyStraightOnScreen()
	{
		// Returns a lateral stick of ±1 only when the plane is outside the visible x range,
		// pushing it back in, and 0 otherwise.
		if(transform.position.x < mBoundary.VisibleLeft)
		{
			return 1;
		}
		if(transform.position.x > mBoundary.VisibleRight)
		{
			return -1;
		}
		return 0;
	}
	
	/// <summary>
	/// 1-Descendre
	/// S'aligner avec le joueur en altitude
	/// </summary>
	protected float getAltitudeIntentionToReachPlayer()
	{
		// Proportional control on the height difference. A height gap of 4 with a ratio of 0.1
		// gives 0.4, and a gap of 20 clamps to 1.
		float lRetAltitudeIntention = mDeltaToPlayer.y * evadeAndChaseParameters.MeterToFlyStickRatio;
		lRetAltitudeIntention = Mathf.Clamp(lRetAltitudeIntention, -1.0f, 1.0f);
		return lRetAltitudeIntention;
	}
	
	/// <summary>
	/// Eviter les obstacles en changeant d'altitude
	/// </summary>
	protected void adjustAltitudeIntentionToAvoidCollision(bool shouldIgnoreTeamMembers)
	{
		// Recupere les obstacles proche
		ArrayList lNearbyObstacles = mSquadronManager.getNearbyObstacle(this.gameObject, evadeAndChaseParameters.MinDistanceToEvade);

		// Supprime les allies
		if(shouldIgnoreTeamMembers)
		{
			foreach(GameObject lWingman in mWingmen)
			{
				// Wingman removal depends on mWingmen having been set by setSquadronTeam.
				lNearbyObstacles.Remove(lWingman);
			}
		}
		
		float lTargetAltitude=transform.position.y;
		
		// On evite les obstacles si on en trouve
		bool lCanChangeOthersInput = false;// Interdiction de changer les input des autres
		bool lCanChangeOurInput = false;
		if(lNearbyObstacles.Count > 0)
		{
			// Retrouve les obstacles au dessus et au dessous
			float lClosestUp = evadeAndChaseParameters.MinDistanceToEvade + float.Epsilon;
			float lClosestDown = -lClosestUp;
			GameObject lAbove = null;
			GameObject lBelow = null;
			Vector3 lDeltaVect;
			foreach(GameObject lObstacle in lNearbyObstacles)
			{
				lDeltaVect = lObstacle.transform.position - transform.position;
				if(lDeltaVect.y > 0)
				{
					if(lDeltaVect.y < lClosestUp)
					{
						lClosestUp = lDeltaVect.y;
						lAbove = lObstacle;
					}
				}
				else
				{
					if(lDeltaVect.y > lClosestDown)
					{
						lClosestDown = lDeltaVect.y;
						lBelow = lObstacle;
					}
				}
			}
			if(lAbove != null)
			{
				ZeroBehavior lNPCScriptAbove = lAbove.GetComponent<ZeroBehavior>();
				if(shouldIgnoreTeamMembers && lNPCScriptAbove != null)
				{
					// Between two enemy planes, only the one with the larger vertical stick value
					// moves away. On a tie, neither does.
					lCanChangeOurInput = (Mathf.Abs(mFlyIntention.y) > Mathf.Abs( lNPCScriptAbove.mFlyIntention.y));
				}
				else
				{
					lCanChangeOurInput = true;
				}

				if(lBelow != null)
				{
					// On un obstacle en haut et en bas => on se place au centre
					lTargetAltitude = (lAbove.transform.position.y + lBelow.transform.position.y) * 0.5f;
					lCanChangeOthersInput = true;
				}
				else
				{
					// On un seul obstacle au dessus : on se place en dessous de une safetyAltitude
					lTargetAltitude = lAbove.transform.position.y - evadeAndChaseParameters.SafetyAltitudeToAvoidCollision;
					if(lTargetAltitude < mBoundary.minFlyableAltitude)
					{
						// Keeps the downward escape above the floor of the flyable band.
						lTargetAltitude = mBoundary.minFlyableAltitude + 0.01f; // On evite l'avion 
					}
					lCanChangeOthersInput = false;
				}
			}
			else if(lBelow != null)
			{
				// On un seul obstacle en bas : on se place en dessous de une safetyAltitude
				ZeroBehavior lNPCScriptBelow = lBelow.GetComponent<ZeroBehavior>();
				if(shouldIgnoreTeamMembers && lNPCScriptBelow != null)
				{
					lCanChangeOthersInput = (Mathf.Abs(mFlyIntention.y) > Mathf.Abs( lNPCScriptBelow.mFlyIntention.y));
				}
				else
				{
					lCanChangeOthersInput = true;
				}
				lCanChangeOurInput = false;
				// With an obstacle below, the plane may only raise its stick so it stays a safety
				// margin above it. The target is capped just under the ceiling.
				lTargetAltitude = lBelow.transform.position.y + evadeAndChaseParameters.SafetyAltitudeToAvoidCollision;
				if(lTargetAltitude > mBoundary.maxFlyableAltitude)
				{
					lTargetAltitude = mBoundary.maxFlyableAltitude - 0.01f;// On evite encore l'avion
				}
			}
			
		}
		else if(lTargetAltitude < mBoundary.minFlyableAltitude)
		{
			// On s'assure de ne pas voler au niveau du sol : On force un changment d'altitude
			lTargetAltitude = mBoundary.minFlyableAltitude + 0.01f;
			lCanChangeOurInput = false;
			lCanChangeOthersInput = true;
		}
		
		if(lCanChangeOurInput || lCanChangeOthersInput)
		{
			float lDeltaTargetAltitude = lTargetAltitude - transform.position.y;
			// The altitude gap becomes a stick value in -1..1. A gap of 2 with a ratio of 0.25
			// gives 0.5.
			float lAdjustInputY = Mathf.Clamp(lDeltaTargetAltitude * evadeAndChaseParameters.MeterToFlyStickRatio, -1.0f, 1.0f);
			if(lCanChangeOurInput)
			{
				if(lCanChangeOthersInput || mFlyIntention.y > lAdjustInputY)
				{
					mFlyIntention.y = lAdjustInputY;
				}
			}
			else
			{
				if(mFlyIntention.y < lAdjustInputY)
				{
					mFlyIntention.y = lAdjustInputY;
				}
			}
		}
	}
	
	
	/// <summary>
	/// Check if half turn maneuver should be done
	/// </summary>
	protected void checkForHalfTurn()
	{
		// Ne peut pas decider si un autre est en half turn
		if(mPlayerDistance<=EvadeDistance) return;
		// Only one plane chases at a time. A half turn leads to chasing, so none is started while
		// another plane is chasing.
		if(mSquadronManager.IsSomePlaneChasingPlayer) return;

		float lMaxZPositionToTriggerHT = mBoundary.VisibleBottom + halfTurnParamters.MinDistFromScreenBottom * mFlyingBehavior.CurrentDistanceScale;
		// Trigger band in z, just above the visible bottom. With a bottom of -50,
		// MinDistFromScreenBottom 10, HTAreaSize 5 and a scale of 1, the plane turns while z is
		// between -45 and -40.
		float lMinZPositionToTriggerHT = lMaxZPositionToTriggerHT - halfTurnParamters.HTAreaSize * mFlyingBehavior.CurrentDistanceScale;
		if(transform.position.z < lMaxZPositionToTriggerHT && transform.position.z > lMinZPositionToTriggerHT)
		{
			mFlyingStyle = FlyingStyle.HALF_TURN;

			// Dire à ma panute de le faire aussi
			if(IsTheLeader)
			{
				// Each wingman gets its own delay of OrderInitialDelay plus a random part of
				// OrderMaxAdditionnalDelay, so their turns are staggered.
				oderMyWingmenToChangeFlyingStyle(FlyingStyle.HALF_TURN, halfTurnParamters.OrderInitialDelay, halfTurnParamters.OrderMaxAdditionnalDelay);
			}
		}
	}
	
	/// <summary>
	/// Check if player is dead
	/// </summary>
	protected bool checkForPlayerAlive()
	{
		// When the player cannot take enemies, the plane switches to flying straight along its
		// current heading. The false result tells callers to skip their behaviour this frame,
		// which leaves the previous intention in place.
		if(!mPlayerController.IsReadyToTakeEnnemies)	
		{
			if(Vector3.Dot(transform.forward, Vector3.forward) > 0) 
				mFlyingStyle = FlyingStyle.STRAIGHT_UP;
			else
				mFlyingStyle = FlyingStyle.STRAIGHT_DOWN;
		
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// 1- En ligne droite
	/// </summary>
	protected bool flyStraightDown()
	{
	
		// Application de l'aisance et de la vitesse souhaitee
		mFlyIntention = new Vector3(getXIntentionToFlyStraightOnScreen(), getAltitudeIntentionToReachPlayer(), -1.0f);
		// A leader ignores its own wingmen when avoiding collisions. A non-leader also avoids its
		// teammates.
		adjustAltitudeIntentionToAvoidCollision(IsTheLeader);

		// Yaw
		mYawIntentionInDeg = -180;
		return true;
	}

	/// <summary>
	/// 1- En ligne droite, volant vers le sens oppose
	/// </summary>
	protected bool flyStraightUp()
	{
		
		// Application de l'aisance et de la vitesse souhaitee
		mFlyIntention = new Vector3(getXIntentionToFlyStraightOnScreen(), getAltitudeIntentionToReachPlayer(), 1.0f);
		adjustAltitudeIntentionToAvoidCollision(IsTheLeader);

		// Yaw
		mYawIntentionInDeg = 0;
		return true;
	}
	
	
	/// <summary>
	/// 1- Je vois le player a l'attaque
	/// </summary>
	protected bool flyLeaderAttackingPlayer()
	{
		
		if(checkForPlayerAlive())
		{
			if(mPlayerDistance > EvadeDistance)
			{
				// Application de l'aisance et de la vitesse souhaitee
				mFlyIntention = mDirectionToPlayer;
				mFlyIntention.y = getAltitudeIntentionToReachPlayer();
				adjustAltitudeIntentionToAvoidCollision(true);

				// Yaw
				mYawIntentionInDeg = Mathf.Atan2(mDirectionToPlayer.x, mDirectionToPlayer.z) * Mathf.Rad2Deg;
			}
			else
			{
				// When closer than EvadeDistance, the attack gives way to evasion.
				mFlyingStyle = FlyingStyle.EVADE_PLAYER;
			}
		}
		return true;
	}
	
	protected Vector3 computeFlyIntentionToReachTargetPosition(Vector3 targetPosition)
	{
		// Proportional steering capped at length 1. A gap of (0,0,20) with a ratio of 0.1 gives
		// (0,0,2), normalized to (0,0,1). A gap of (0,0,5) gives 0.5, so the plane slows as it
		// closes in.
		Vector3 lRetIntention = targetPosition - transform.position;
		lRetIntention *= evadeAndChaseParameters.MeterToFlyStickRatio;
		if(lRetIntention.magnitude>1)
		{
			lRetIntention.Normalize();
		}
		return lRetIntention;
	}
	
	/// <summary>
	/// 1- Je vois le player a l'attaque
	/// </summary>
	protected bool flyLeaderChasingPlayer()
	{
		
		if(checkForPlayerAlive())
		{
			float lMaxZPositionToStopChasing =  mBoundary.VisibleBottom + evadeAndChaseParameters.MinDistanceToBottomToStopChasing * mFlyingBehavior.CurrentDistanceScale;
			float lMaxZPositionToStartEvadingAgain = evadeAndChaseParameters.ChaseDistanceAfterEvadeDistance * mFlyingBehavior.CurrentDistanceScale;

			// Si on se rapproche du joueur et qu'il n'y a pas de danger on le rejoint,
			if(mDeltaToPlayer.z > 0 && ( mPlayerDistance > EvadeDistance || transform.position.z > (lMaxZPositionToStopChasing + lMaxZPositionToStartEvadingAgain)))
			{
				// On calcul la position que l'on veut atteindre, afin de ne pas trop s'approcher du joueur
				Vector3 lChaseTargetPosition = mPlayer.transform.position;
				// Aims at a point ChasingDistance behind the player, never below the stop line. A
				// player at z 10 with a ChasingDistance of 15 gives a target z of -5.
				lChaseTargetPosition.z -= ChasingDistance;
				// still in play area?
				if(lChaseTargetPosition.z < lMaxZPositionToStopChasing)
				{
					lChaseTargetPosition.z = lMaxZPositionToStopChasing;
				}
				
				// On va vers la position a atteindre
				mFlyIntention = computeFlyIntentionToReachTargetPosition(lChaseTargetPosition);
				adjustAltitudeIntentionToAvoidCollision(true);
				
				// Yaw
				mYawIntentionInDeg = Mathf.Atan2(mDirectionToPlayer.x, mDirectionToPlayer.z) * Mathf.Rad2Deg;
				// The heading is clamped to ±MaxYawAngleWhenChasing so the chaser never turns
				// fully sideways.
				mYawIntentionInDeg = Mathf.Clamp(mYawIntentionInDeg, -evadeAndChaseParameters.MaxYawAngleWhenChasing, evadeAndChaseParameters.MaxYawAngleWhenChasing);
			}
			else
			{
				mFlyingStyle = FlyingStyle.EVADE_PLAYER;
			}
			
		}
		return true;		
	}
	
	/// <summary>
	/// 1- ON VIENT DE VOIR MON LEAD HURLER
	/// </summary>
	protected bool flyWingman()
	{

		// Leader is in danger, so stay where we are so that we can cover him
		if(mPlayerDistance > EvadeDistance)
		{
			// The slot offset is rotated only by the leader's yaw, so the leader's pitch and roll
			// do not move the slot. It is then added to the leader's position.
			Vector3 lTargetPosition = getWingmanRelativePosition(mCurrentFormation, mMySquadronMemberNumber, mIsFlyingForward);
			Vector3 lLeaderCurrentRotation = mLeader.transform.rotation.eulerAngles;
			Quaternion lIdealPositionRotation = Quaternion.Euler(0, lLeaderCurrentRotation.y, 0);
			Vector3 lAbsolutePosition = mLeader.transform.position + lIdealPositionRotation * lTargetPosition;
			
			mFlyIntention = computeFlyIntentionToReachTargetPosition(lAbsolutePosition);
			adjustAltitudeIntentionToAvoidCollision(false);
			// Copies the leader's yaw intention so the formation turns together.
			mYawIntentionInDeg = mLeader.GetComponent<ZeroBehavior>().YawIntentionInDeg;
		}
		else
		{
			mFlyingStyle = FlyingStyle.EVADE_PLAYER; 
		}
		return true;
	}
	
	/// <summary>
	/// 1- EVADING PLAYER
	/// </summary>
	protected bool flyEvadePlayer()
	{
		
		if(checkForPlayerAlive()) 
		{
			float lIntentionX = getXIntentionToFlyStraightOnScreen();
			float lIntentionAltitude = 0;

			//verifie que le joueur n'est pas trop proche
			if(mPlayerDistance < EvadeDistance)
			{
				// A closer lateral gap gives a stronger sideways stick, pointed away from the
				// player. With an EvadeDistance of 10 and dx = 3, the stick is 0.7, and it becomes
				// -0.7 because the player is to the right. A dx of 0 gives a full +1.
				lIntentionX = 1.0f - Mathf.Clamp01( Mathf.Abs(mDeltaToPlayer.x) / EvadeDistance);
				if(mDeltaToPlayer.x > 0.0f)
				{
					lIntentionX = -lIntentionX;
				}
			}
			else
			{
				// Le joueur est assez loin pour chercher a attaquer
				if(IsTheLeader)
				{
					lIntentionAltitude = getAltitudeIntentionToReachPlayer();
					if(!mIsFlyingForward)
					{
						checkForHalfTurn();
					}
				}
				else
				{
					// A non-leader far enough away goes back to its slot. This frame it still
					// applies the straight evade intention below.
					mFlyingStyle = FlyingStyle.WINGMAN;
				}
			}
	
			
			// Application de l'aisance et de la vitesse souhaitee
			if(mIsFlyingForward)
			{
				mFlyIntention = new Vector3(lIntentionX, lIntentionAltitude, 1.0f);
				mYawIntentionInDeg = 0;
			}
			else
			{
				mFlyIntention = new Vector3(lIntentionX, lIntentionAltitude, -1.0f);
				mYawIntentionInDeg = -180;
			}
			adjustAltitudeIntentionToAvoidCollision(IsTheLeader);
		}
		return true;
	}

	/// <summary>
	/// HALF TURN
	/// </summary>
	protected bool halfTurnManoeuvre()
	{
		
		// 1-lancer l'animation correspondant
		if(mFlyingBehavior.IsPlayingManoeuvre == false)
		{
			if(mIsHalfTurnManoeuvreStarted == false)
			{
				Quaternion lRotationOffsetWhenHalfTurnIsFinished = Quaternion.Euler(new Vector3(0.0f, 180.0f, 0.0f));
				// Above MinHeightForHTDown the plane turns downward; otherwise it turns upward.
				// Both pass a 180 degree yaw offset to startManoeuvre.
				if(transform.position.y > halfTurnParamters.MinHeightForHTDown)
				{
					mFlyingBehavior.startManoeuvre( "AnimHalfTurnDown", true, lRotationOffsetWhenHalfTurnIsFinished);
				}
				else
				{
					mFlyingBehavior.startManoeuvre( "AnimHalfTurnUp", true, lRotationOffsetWhenHalfTurnIsFinished);
				}
				mIsHalfTurnManoeuvreStarted = true;
			}
			else
			{
				//2-Finir la manoeuvre
				if(IsTheLeader)
				{
					// Pas besoin d'attendre le player pour repartir a l'attaque
					if( checkForPlayerAlive())
					{
						// If the player is not ready, checkForPlayerAlive has already set a
						// straight style instead.
						mFlyingStyle = FlyingStyle.LEADER_CHASING;
					}
				}
				else
				{
					mFlyingStyle = FlyingStyle.WINGMAN;
				}
				mIsHalfTurnManoeuvreStarted = false;
			}
		}
		
		// pendant l'animation fixer les params pour decider que je vole en halfturn
		mFlyIntention = Vector3.forward;
		mYawIntentionInDeg = 0;
		return false;
	}

	/// <summary>
	/// CRASH LE pilote a un peu l'air mort non?
	/// </summary>
	protected bool crashManoeuvre()
	{
		
		// 1-lancer l'animation correspondant
		mFlyIntention = Vector3.down;
		// The animation and sound start only once. Every later frame just checks the height.
		if(mIsCrashManoeuvrePlayed == false)
		{
			mFlyingBehavior.startManoeuvre( "AnimCrash", false, Quaternion.identity);
			mAudioSource.Play();
			mIsCrashManoeuvrePlayed = true;
		}

		// Below zero the wreck is handed to the damage component for the explosion. The altitude
		// clamp was skipped so the plane could get this low.
		if(transform.position.y < 0.0f)
		{
			mAudioSource.Stop();
			DammageController lDammageController = GetComponent<DammageController>();
			lDammageController.playCrashExplosionAndDestroyMe();
		}
		return false;
	}
	
	
	/// <summary>
	/// 1- Voler en ligne droite
	/// </summary>
	protected bool flyCreditLetter()
	{
			
		// Application de l'aisance et de la vitesse souhaitee
		mFlyIntention = new Vector3(0, 0, -1);
		mYawIntentionInDeg = -180;
		return false;
	}
	
	/////////////////////
	// ROTATION BEHAVIOR
	
	//
	//   BECOME A NEW CHIEF
	//////////////////////
	/// <summary>
	/// I'm now a simple Wingman
	/// </summary>
	public void becomeAWingman()
	{
		// With no formations defined, the plane flies straight down instead of holding a slot.
		if(formationParameters.Length > 0)
		{
			// Etre en formation
			mFlyingStyle = FlyingStyle.WINGMAN;
		}
		else
		{
			// Pas besoin de formation pour les lettres
			mFlyingStyle = FlyingStyle.STRAIGHT_DOWN;
		}
	}

	/// <summary>
	/// I'm now the leader
	/// </summary>
	public void becomeLeader(FlyingStyle flyingStyle)
	{
		
		// The new leader takes the given style. Wingmen keep their own style and only point to the
		// new leader.
		mFlyingStyle = flyingStyle;
		
		// Changer son state pour chaque pilote
		foreach(GameObject lWingman in mWingmen)
		{
			lWingman.GetComponent<ZeroBehavior>().setYourLeader(this.gameObject);
		}
		
		// Se nommer leader
		setYourLeader(this.gameObject);
	}

	/// <summary>
	/// I'm now a letter
	/// </summary>
	public void becomeALetter()
	{
		mFlyingStyle = FlyingStyle.CREDIT_LETTER;
	}

	/// <summary>
	/// I choose a formation.
	/// </summary>
	public int chooseAFormation(int numberOfPlanesInSquadron)
	{
		// Trouve les formation qui ont exactement le nb de planes
		ArrayList lFormationWithCorrectSizeList = new ArrayList(formationParameters.Length);
		// Collects the indices of formations with exactly as many slots as planes.
		for(int i = 0; i<formationParameters.Length; i++)
		{
			if(formationParameters[i].DistanceToLeader.Length == numberOfPlanesInSquadron)
			{
				lFormationWithCorrectSizeList.Add(i);
			}
		}

		// S'il y en a on prend un random sinon 0 => formation serre
		if(lFormationWithCorrectSizeList.Count > 0)
		{
			int lRandom = Random.Range(0, lFormationWithCorrectSizeList.Count);
			// The ArrayList holds boxed ints, hence the conversion. Random.Range with ints
			// excludes the upper bound, so every index can be chosen.
			return System.Convert.ToInt32(lFormationWithCorrectSizeList[lRandom]);
		}
		else
		{
			// Formation 0 is the fallback when no size matches.
			return 0;
		}
	}
	
	public void setSquadronTeam(ArrayList wingmen, int formationId)
	{
		// I clone the array because the leader will need to remove himself,
		// and as all wingmen have the same array I don't wont the leader to remove himself for all of them
		mWingmen = wingmen.Clone() as ArrayList;
		// The index must be read before this plane removes itself, because it is the plane's
		// formation slot.
		mMySquadronMemberNumber = mWingmen.IndexOf(this.gameObject);

		// Remove myself
		mWingmen.Remove(this.gameObject);

		// Remember my formation position
		mCurrentFormation = formationParameters[formationId].DistanceToLeader;
	}
	
	protected void setYourLeader(GameObject leader)
	{
		mLeader = leader;
	}

	protected void removeAWingman(GameObject wingman)
	{
		mWingmen.Remove(wingman);
	}
		
	protected void notifyMyWingmenThatIDied()
	{
		if(mWingmen != null && mWingmen.Count > 0)
		{
			foreach(GameObject lWingman in mWingmen)
			{
				// Every survivor removes this plane from its own list copy.
				lWingman.GetComponent<ZeroBehavior>().removeAWingman(this.gameObject);
			}

			if(IsTheLeader)
			{
				// Chose a new leader (lother random but ine he wants)
				int lNewLeaderId = Random.Range(0, mWingmen.Count);
				(mWingmen[lNewLeaderId] as GameObject).GetComponent<ZeroBehavior>().becomeLeader(mFlyingStyle);
				setYourLeader(null);
			}

			// Clearing the list makes any later call a no-op, such as the one from OnDisable.
			mWingmen.Clear();
		}
		else if(IsTheLeader)
		{
			setYourLeader(null); // Null to notify that we only have one plane
		}
	}
	
// GESTION DES ORDRES

	/// <summary>
	/// Orders the wingmen to change flying style.
	/// </summary>
	protected void oderMyWingmenToChangeFlyingStyle(FlyingStyle newStyle, float timeDelay, float timeWindow)
	{
		foreach(GameObject lWingman in mWingmen)
		{
			// The time is drawn separately per wingman: a delay of 0.5 with a window of 1 gives
			// times 0.5 to 1.5 seconds from now.
			float lActionTime = Time.time + timeDelay + Random.Range(0.0f, timeWindow);
			lWingman.GetComponent<ZeroBehavior>().changeFlyingStyle(newStyle, lActionTime);
		}
	}

	/// <summary>
	/// I got an order to not fight do something I had a plan for ()
	/// </summary>
	protected void changeFlyingStyle(FlyingStyle newStyle, float goTime)
	{
		// A new order replaces any pending one.
		mFlyingStyleOrder = newStyle;
		mOrderGoTime = goTime;
	}
}
