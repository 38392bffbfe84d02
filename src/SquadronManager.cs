/*
 * Spawns and tracks enemies for a level. EnnemyPool pre-instantiates inactive enemy objects, sized
 * from the difficulty settings, and hands them out by reactivating them. Once initLevel has built
 * the pools and startSpawn has set it running, SquadronManager spawns plane squadrons on a timer
 * in GAME levels. In CREDIT levels it instead spawns the credit text one line at a time as letter
 * objects. SpawnProbability and CreditParameters hold inspector data whose derived values must be
 * computed before use. Spawn and shoot-down counters feed PlayerRate and IsPerfectLevel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

[Serializable]
public class SpawnProbability
{
	public float spawnOnSideProba = 0.4f;
	public float spawnBehindProba = 0.2f;
	//spawnFrontProba is not editable in the Inspector, it's the complement of the remaining sides
	protected float mSpawnFrontProba;

	public float spawnFrontProba { get { return mSpawnFrontProba; } }

	public void computeFrontSpawnProba()
	{
		// The front chance is whatever the side and behind chances leave, clamped to 0..1: the
		// defaults 0.4 and 0.2 give 0.4, and side plus behind above 1 gives 0.
		mSpawnFrontProba = Mathf.Clamp01(1.0f - spawnOnSideProba - spawnBehindProba);
	}
}

[Serializable]
public class EnnemyDifficultySettings 
{
	public int MaxEnnemyCountOnScreen = 10;
	public float TimeBetweenWaves = 3.0f;
	public int NumberOfPlanePerSquadron = 3;

	public SpawnProbability spawnProbability;
	public GameObject[] PlanePrefabList;
	public GameObject[] landUnitPrefabList;
}

[Serializable]
public class CreditParameters
{
	public Color colorForSmallFont;
	public float timeBetwenCreditLine = 1f;
	public float spawnAltitude = 50.0f;
	public float scaleForSmallFont = 0.6f;
	public GameObject[] alphabet;

	private float[] mLetterWidth;

	private int getLetterIndex(char letter)
	{
		// Maps a character to its alphabet slot. The twelve characters '.' through '9' fill slots
		// 0 to 11, and 'a' onward starts at 12, so 'c' is 14. '∞' takes the last slot and space
		// gives -1. Only lowercase letters land in the letter range, which is why SpawnCreditLine
		// lowers the text first.
		if (letter == ' ') //space
			return -1;
		else if (letter == '∞') //infinity
			return alphabet.Length - 1;
		else if (letter >= '.' && letter <= '9')
			return letter - '.';
		else
			return letter - 'a' + 12;
	}

	public GameObject getLetterGameObject(char letter)
	{
		int index = getLetterIndex(letter);
		// Negative indexes have no glyph and return null, which callers treat as a gap.
		return (index < 0)? null : alphabet[index];
	}

	public float getLetterWidth(char letter)
	{
		int index = getLetterIndex(letter);
		// Line breaks take no width, and a space is given the width of the first glyph in the
		// alphabet. This requires computeLetterWidth to have run.
		if (letter == '\r' || letter == '\n')
			return 0;
		else
		{
			if (index < 0)
				index = 0;  // Just give the width of the first char in the list
			return mLetterWidth[index];
		}
	}

	public void computeLetterWidth()
	{
		// Widths are measured by instantiating each prefab, reading the x size of its first
		// child's MeshRenderer bounds and destroying the copy, so every alphabet prefab needs a
		// mesh on child 0.
		mLetterWidth = new float[alphabet.Length];
		for (int i = 0; i < alphabet.Length; i++)
		{
			GameObject letter = (GameObject)UnityEngine.Object.Instantiate(alphabet[i]);
			mLetterWidth[i] = letter.transform.GetChild(0).GetComponent<MeshRenderer>().bounds.size.x;
			UnityEngine.Object.Destroy(letter);
		}
	}
}

/// <summary>
/// A fixed set of pre-built enemies for one prefab list: an object is free while inactive and in
/// use while active, and nothing is added after initPool.
/// </summary>
public class EnnemyPool 
{
	public enum PrefabList {PLANE, LAND_UNIT, SEA_UNIT}

	private List<GameObject> mPool;
	private List<GameObject> mPoolPrefabs;
	/// <summary>
	/// The slot where the next search starts, so lookups rotate through the pool instead of always
	/// reusing the first free object.
	/// </summary>
	private int mPoolIndex = 0;

	// To be called by a Monobehaviour.
	public void initPool(EnnemyDifficultySettings[] difficultySettingList, PrefabList prefabListToUse, 
		GameBoundary gameBoundary) 
	{
		// A pool is built only once, so later calls, such as a second initLevel, keep the existing
		// objects.
		if (mPool != null)
			return;

		//count the number of plane model and the maximum number of each model type
		Dictionary<GameObject, int> prefabToMaxCount = new Dictionary<GameObject, int>();

		foreach (EnnemyDifficultySettings difficulty in difficultySettingList) 
		{
			//Choose the prefab list
			GameObject[] prefabList = null;
			switch (prefabListToUse) 
			{
			case PrefabList.PLANE:
				prefabList = difficulty.PlanePrefabList;
				break;
			case PrefabList.LAND_UNIT:
				prefabList = difficulty.landUnitPrefabList;
				break;
			case PrefabList.SEA_UNIT:
				prefabList = difficulty.landUnitPrefabList;
				break;
			}

			// Each prefab keeps the largest MaxEnnemyCountOnScreen among the difficulties that
			// list it. A prefab listed at max 10 and at max 15 gets 15 instances, enough for any
			// single difficulty.
			foreach (GameObject currPrefab in prefabList) 
			{
				int storedCount = 0;
				bool alreadyExisting = prefabToMaxCount.TryGetValue(currPrefab, out storedCount);
				if (difficulty.MaxEnnemyCountOnScreen > storedCount) 
				{
					if (alreadyExisting)
						prefabToMaxCount.Remove(currPrefab);
					prefabToMaxCount.Add(currPrefab, difficulty.MaxEnnemyCountOnScreen);
				}
			}
		}

		// Instantiate all ennemies at the end of the zone
		int totalPlaneCount = 0;
		foreach (var modelToMaxCount in prefabToMaxCount) 
			totalPlaneCount += modelToMaxCount.Value;

		mPool = new List<GameObject>(totalPlaneCount);
		mPoolPrefabs = new List<GameObject>(totalPlaneCount);
		// Instances are created inactive at the far edge of the spawn zone and are only placed
		// when taken from the pool.
		Vector3 spawnPosition = new Vector3(0, gameBoundary.SpawnLimitMinHeight, gameBoundary.SpawnLimitMaxTop);
		foreach (var prefabToCount in prefabToMaxCount) 
		{
			for (int i = 0; i < prefabToCount.Value; i++) 
			{
				GameObject currentPlane = UnityEngine.Object.Instantiate(prefabToCount.Key, spawnPosition, Quaternion.identity) as GameObject;

				currentPlane.SetActive(false);
				mPool.Add(currentPlane);
				mPoolPrefabs.Add(prefabToCount.Key);
			}
		}
	}

	public GameObject getEnnemyFromPool(GameObject prefab, Vector3 position, Quaternion orientation) 
	{
		if (mPool != null) 
		{
			for (int i = 0; i < mPool.Count; i++) 
			{
				// The scan wraps around from the remembered slot: with 5 entries and mPoolIndex 3
				// it visits 3, 4, 0, 1, 2, and taking slot 4 makes the next search start at 0. It
				// returns null when the pool is unbuilt or no inactive instance of the prefab
				// remains.
				int poolIndex = (mPoolIndex + i) % mPool.Count;
				if (!mPool[poolIndex].activeSelf && mPoolPrefabs[poolIndex] == prefab) 
				{ 
					mPoolIndex = (poolIndex + 1) % mPool.Count; //memoize for the next call
					GameObject ennemy = mPool[poolIndex];
					ennemy.GetComponent<DammageController>().teleport(position, orientation);
					ennemy.SetActive(true);
					return ennemy;
				}
			}
		}
		return null;
	}
    
	public List<GameObject> getAllAliveEnnemies() 
	{
		// Requires initPool to have run. A fresh list sized for the whole pool is built on each
		// call.
		List<GameObject> aliveEnnemiesList = new List<GameObject>(mPool.Count); //worst case
		foreach (GameObject ennemy in mPool) 
		{
			if (ennemy.activeSelf) 
				aliveEnnemiesList.Add(ennemy);
		}
		return aliveEnnemiesList;
	}
}

public partial class SquadronManager : MonoBehaviour 
{
	public enum LevelType {GAME, CREDIT}
	public float sideMarginForPlayerRatioProba = 10.0f;
	public float topMarginForPlayerRatioProba;
	public float bottomMarginForPlayerRatioProba = 20.0f;

	public EnnemyDifficultySettings[] EnnemyDifficulty;
	public CreditParameters creditParameters;

	//buffer for roundtrip    
	private EnnemyPool mPlanePool = new EnnemyPool();
	private EnnemyPool mAAGunPool = new EnnemyPool();

	private GameBoundary mBoundary;
	private GameObject mPlayer;
	private PlayerController mPlayerBehavior;

	private LevelType mCurrentLevel;
	private int mDifficultyLevel;

	//Engine helper
	private bool mIsRunning;
	/// <summary>
	/// The earliest Time.time for the next squadron in GAME levels or the next credit line in
	/// CREDIT levels.
	/// </summary>
	private float mNextWaveMinTime;
	private bool mIsSomePlaneChasingPlayer;

	//Credits specific
	private String[] mCredits;
	private int mCurrentCreditLine;

	//Area where "SpawnEnnemyPlane" has its source position drafted.
	private float mLeftBorderForPlayerProba;
	private float mWidthForPlayerProba;
	private float mBottomBorderForPlayerProba;
	private float mHeightForPlayerProba;
	/// <summary>
	/// Counts planes, letters and land units spawned, set against mShotDownEnnemy for PlayerRate
	/// and IsPerfectLevel.
	/// </summary>
	private int mTotalEnnemySpawn = 0;
	private int mShotDownEnnemy = 0;

//--------------------- Access to inner vars. ------------------------------

	public bool IsSomePlaneChasingPlayer { get { return mIsSomePlaneChasingPlayer; } }
	public bool AreAllCreditsSpawn { get { return mCurrentCreditLine >= mCredits.Length; } }
	public float PlayerRate 
	{ 
		get 
		{
			// The share of spawned enemies shot down, for example 3 of 4 gives 0.75. With nothing
			// spawned, the rate counts as a perfect 1.
			if (mTotalEnnemySpawn > 0)
				return mShotDownEnnemy / (float)mTotalEnnemySpawn;
			else
				return 1.0f;
		}
	}
	public bool IsPerfectLevel { get { return mShotDownEnnemy == mTotalEnnemySpawn; } }


//--------------------- Initialisation ------------------------------

	void Awake() 
	{
		mBoundary = GameObject.FindWithTag("Boundary").GetComponent<GameBoundary>();
		mPlayer = GameObject.FindWithTag("Player");
		mPlayerBehavior = mPlayer.GetComponent<PlayerController>();

		foreach (EnnemyDifficultySettings difficulty in EnnemyDifficulty)
			difficulty.spawnProbability.computeFrontSpawnProba();
	}

	public void initLevel(LevelType levelType, int difficulty) 
	{
		//Generate and place a bunch of ennemy
		mPlanePool.initPool(EnnemyDifficulty, EnnemyPool.PrefabList.PLANE, mBoundary);
		mAAGunPool.initPool(EnnemyDifficulty, EnnemyPool.PrefabList.LAND_UNIT, mBoundary);

		// An out-of-range difficulty is ignored, and the previous level, initially 0, is kept.
		if (difficulty < EnnemyDifficulty.Length)
			mDifficultyLevel = difficulty;

		mCurrentLevel = levelType;

		if (levelType == LevelType.CREDIT) 
		{
			creditParameters.computeLetterWidth();
			// Credits come from the credit TextAsset in Resources, one entry per newline. A line
			// ending in a carriage return keeps it, which adds no width and spawns nothing.
			TextAsset textFile = Resources.Load("credit") as TextAsset;
			mCredits = textFile.text.Split('\n');
			mCurrentCreditLine = 0;
		}

		mTotalEnnemySpawn = 0;
		mShotDownEnnemy = 0;
	}
		
	void Start() 
	{
		// Shrinks the player's boundary rectangle by the margins: with xMin -50, xMax 50 and a
		// side margin of 10, the area starts at x -40 with width 80.
		mLeftBorderForPlayerProba = mPlayerBehavior.boundaries.xMin + sideMarginForPlayerRatioProba;
		mWidthForPlayerProba = (mPlayerBehavior.boundaries.xMax - sideMarginForPlayerRatioProba) - mLeftBorderForPlayerProba;
		mBottomBorderForPlayerProba = mPlayerBehavior.boundaries.zMin + bottomMarginForPlayerRatioProba;
		mHeightForPlayerProba = (mPlayerBehavior.boundaries.zMax - topMarginForPlayerRatioProba) - mBottomBorderForPlayerProba;
	}

//--------------------- UPDATE ------------------------------

	private void Update() 
	{
		if (mIsRunning) 
		{
            if (mCurrentLevel == LevelType.GAME)
				updateGame();
			else 
				updateCredit();
        }
	}

	public void startSpawn() 
	{
		mIsRunning = true;
	}

	public void stopSpawn() 
	{
		mIsRunning = false;
	}

	protected void updateGame() 
	{
		List<GameObject> planeList = mPlanePool.getAllAliveEnnemies();

		// Update SquadronManager data
		if (mPlayerBehavior.IsAlive && Time.time > mNextWaveMinTime 
			&& planeList.Count + EnnemyDifficulty[mDifficultyLevel].NumberOfPlanePerSquadron 
			<= EnnemyDifficulty[mDifficultyLevel].MaxEnnemyCountOnScreen) 
		{
			mNextWaveMinTime = Time.time + EnnemyDifficulty[mDifficultyLevel].TimeBetweenWaves;
			SpawnEnnemySquadron();
		}

		// The chase flag is rebuilt after the spawn decision, so SpawnEnnemySquadron sees the
		// value from the previous frame.
		mIsSomePlaneChasingPlayer = false;
		foreach (var ennemy in planeList) 
		{
			ZeroBehavior Ai = ennemy.GetComponent<ZeroBehavior>();
			if (Ai != null)
				if (Ai.IsChasingPlayer) 
					mIsSomePlaneChasingPlayer = true;
		}
	}

	protected void updateCredit() 
	{
		if (mCurrentCreditLine < mCredits.Length && Time.time > mNextWaveMinTime) 
		{
			SpawnCreditLine(mCredits[mCurrentCreditLine]);
			mCurrentCreditLine++;
			mNextWaveMinTime = Time.time + creditParameters.timeBetwenCreditLine;
		}
	}

//--------------------- PUBLIC FUNCTION. ------------------------------
        
    /** Used by plane to execute avoidance mechanism. */
	public ArrayList getNearbyObstacle(GameObject requester, float safetyDistance) 
	{
		GameObject[] others = GameObject.FindGameObjectsWithTag("Ennemy");

        //Replace requester plane by player plane: decision rule relies on player distance only.
        int i;
		for (i = 0; i < others.Length; i++) 
		{
			// Swapping the requester for the player keeps the requester out of its own result and
			// brings the player into the distance test. If the requester is not in the tagged
			// list, the player is left out.
			if (others[i] == requester) 
			{
				others[i] = mPlayer;
				break;
            }
        }

		// Squared distances avoid a square root per object. The comparison is strict, so an object
		// exactly at the safety distance is excluded.
		float sqrSafetyDistance = safetyDistance * safetyDistance;
		Vector3 reqPos = requester.transform.position;

		//Return Gameobjects that are closer in the list.
		ArrayList neighbourhood = new ArrayList();
		foreach (GameObject plane in others) 
		{
			if ((plane.transform.position - reqPos).sqrMagnitude < sqrSafetyDistance) 
				neighbourhood.Add(plane);
		}

		return neighbourhood;
	}

	public void notifyOneEnnemyDownByPlayer()
	{
		mShotDownEnnemy++;
	}

	public void notifyOneEnnemyKillHimself()
	{
		// Only GAME levels uncount a self-destroyed enemy, so it does not lower PlayerRate.
		if (mCurrentLevel == LevelType.GAME)
			mTotalEnnemySpawn--;
	}

	/** Private function */
	protected void SpawnEnnemySquadron() 
	{
		EnnemyDifficultySettings difficulty = EnnemyDifficulty[mDifficultyLevel];

		ArrayList squadronPlanes = new ArrayList(difficulty.NumberOfPlanePerSquadron);

		// All planes of a squadron share one prefab picked at random from the current difficulty.
		int index = UnityEngine.Random.Range(0, difficulty.PlanePrefabList.Length);
		GameObject currentPrefab = difficulty.PlanePrefabList[index];

		//Squadron leader position and orientation
		Vector3 initialPosition;
		Quaternion initialOrientation;
		bool leaderIsOnSide = computeLeaderSpawnPosition(difficulty.spawnProbability, out initialPosition, out initialOrientation);

		GameObject leaderPlane = mPlanePool.getEnnemyFromPool(currentPrefab, initialPosition, initialOrientation);
		// If even the leader cannot be taken from the pool, the wave is skipped and nothing is
		// counted, though updateGame has already advanced mNextWaveMinTime.
		if (leaderPlane == null)
			return;
		squadronPlanes.Add(leaderPlane);

		ZeroBehavior leaderBehavior = leaderPlane.GetComponent<ZeroBehavior>();

		int chosenFormation = leaderBehavior.chooseAFormation(difficulty.NumberOfPlanePerSquadron);
		for (int i = 1; i < difficulty.NumberOfPlanePerSquadron; i++) 
		{
			//... and the other plane are self positioned relatively (must be instantiated to be computed)
			Vector3 newRelativePosition = leaderBehavior.getWingmanRelativePosition(chosenFormation, i, leaderIsOnSide);
			// Wingman offsets come in the leader's local space and are turned into world positions
			// from its transform. The first pool miss ends the squadron short.
			newRelativePosition = leaderPlane.transform.TransformPoint(newRelativePosition);
			GameObject plane = mPlanePool.getEnnemyFromPool(currentPrefab, newRelativePosition, initialOrientation);
			if (plane == null)
				break;
			squadronPlanes.Add(plane);
		}

		mTotalEnnemySpawn += squadronPlanes.Count;

		//Assign all well instantiated members to their leader task.
		foreach (GameObject element in squadronPlanes) 
		{
			ZeroBehavior behaviorToUpdate = element.GetComponent<ZeroBehavior>();
			behaviorToUpdate.setSquadronTeam(squadronPlanes, chosenFormation);
		}

		//Assign leader tasks
		ZeroBehavior.FlyingStyle leaderStyle = ZeroBehavior.FlyingStyle.LEADER_ATTACKING;
		// When no plane is chasing, the leader chases if the z gap between the player and the
		// larger of its spawn z and the visible bottom plus margin exceeds EvadeDistance.
		// Otherwise it attacks.
		if (!IsSomePlaneChasingPlayer) 
		{
			float up, bottom;
			Vector3 spawnPos = leaderPlane.transform.position;
			up = Mathf.Max(spawnPos.z, mBoundary.VisibleBottom + mBoundary.SpawnHorizontalMargin);
			bottom = mPlayer.transform.position.z;
			float playerDist = bottom - up;
			if (playerDist > leaderBehavior.EvadeDistance)
				leaderStyle = ZeroBehavior.FlyingStyle.LEADER_CHASING;
		}
		leaderBehavior.becomeLeader(leaderStyle);
	}

	/** Private credit-specific function */
	protected void SpawnCreditLine(string line) 
	{
		//The first char of a line is a marker (a '-' means small font); a line without text spawns nothing.
		if (line.Length <= 1) 
			return;

		//Criteria for small font
		line = line.ToLower();
		// The line is lowered so letters match the alphabet index range. The first character is
		// only a marker and is skipped by both loops.
		bool isSmallFont = (line[0] == '-');

		float scale = isSmallFont? creditParameters.scaleForSmallFont : 1;
		float stringLength = 0;
		for (int i = 1; i < line.Length; i++) 
			stringLength += creditParameters.getLetterWidth(line[i]) * scale;
		
		//Half spacing between letter + half letter
		float letterSpacing = 0;
		// Letters are centered on x = 0: the walk starts at minus half the total width, and each
		// step adds the previous half width plus the current one. Widths 2 and 4 give a total of
		// 6, a start of -3 and centers at -2 then 1.
		float currentHorizontalPosition = stringLength * -0.5f;
		//Build the string down the screen. currentHorizontalPosition holds the position of the center of the next letter to be spawned.
		for (int i = 1; i < line.Length; i++) 
		{
			float currentWidth = creditParameters.getLetterWidth(line[i]) * scale;
			float letterWidthHalf = currentWidth * 0.5f;
			currentHorizontalPosition += letterSpacing + letterWidthHalf;

			GameObject letterPrefab = creditParameters.getLetterGameObject(line[i]);
			// Glyphless characters such as spaces still advance the position, but they spawn
			// nothing and are not counted.
			if (letterPrefab != null) 
			{
				GameObject letter = (GameObject)Instantiate(letterPrefab, new Vector3(currentHorizontalPosition, 
					creditParameters.spawnAltitude, mBoundary.SpawnLimitMinTop), 
					Quaternion.Euler(0, 180, 0)); //Letter flipped
				if (isSmallFont) 
				{
					TextMesh t = letter.GetComponentInChildren<TextMesh>();
					t.color = creditParameters.colorForSmallFont;
					letter.transform.localScale = new Vector3(scale, scale, scale);
				}
				letter.GetComponent<ZeroBehavior>().becomeALetter();

				// Each letter counts as a spawned enemy, so shooting letters feeds PlayerRate.
				mTotalEnnemySpawn++;
			}

			letterSpacing = letterWidthHalf;
		}
	}

	public void spawnLandUnit(GameObject landTile) 
	{
		EnnemyDifficultySettings difficulty = EnnemyDifficulty[mDifficultyLevel];

		if (difficulty.landUnitPrefabList.Length > 0) 
		{
			int index = UnityEngine.Random.Range(0, difficulty.landUnitPrefabList.Length);
			GameObject currentPrefab = difficulty.landUnitPrefabList[index];

			GameObject landUnit = mAAGunPool.getEnnemyFromPool(currentPrefab, landTile.transform.position, Quaternion.identity);
			if (landUnit != null) 
			{	
				mTotalEnnemySpawn++;

				// The unit is parented to the tile with zero local offset, so it sits on the tile
				// and follows it.
				landUnit.transform.SetParent(landTile.transform);
				landUnit.transform.localPosition = Vector3.zero;
			}
		}
	}
}
