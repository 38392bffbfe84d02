/*
 * Scrolls a grid of pooled tiles downward, one queue entry per row. Once the lowest row passes a
 * bottom border it is recycled, and a new row is generated above the highest. initTerrain has to
 * run before the first Update, because moveTerrain and getTerrainTypeAt read the queue and pool it
 * creates. Each new row is chosen tile by tile through TerrainLibrary, using the row below and the
 * tile to the west, with extra masks while a five-row airport is being laid out. startMoving and
 * stopMoving ramp the speed, and the runway tile recorded during generation anchors the landing
 * properties.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// Define the general shape of the terrain that will be shown on screen.
public class TerrainManager : MonoBehaviour {
	
	// Define a presentation to initialize the library in the editor.
	public TerrainLibrary terrainLibrary;
	
	// The band size of terrain.
	public int GridWidth = 5;
	public int GridHeight = 9;
	
	public float ScrollingSpeed = 10f; 

	private GameBoundary mBoundary = null; 
	private LevelController mLevelController = null;
	private SquadronManager mSquadronManager = null;
	
	/// <summary>
	/// Side length of one square tile in world units, read in Awake from the default prefab's
	/// Geometry scale.
	/// </summary>
	private float mTileSize = 1f;
	/// <summary>
	/// A fixed set of tile objects reused for every row. mTilePoolIndex marks where the next search
	/// for an inactive tile starts.
	/// </summary>
	private List<GameObject> mTilePool = null;
	private int mTilePoolIndex = 0;	
	/// <summary>
	/// Rows in scroll order: the head is the lowest row, the tail the newest and highest. Each
	/// entry is a GameObject[] of GridWidth tiles.
	/// </summary>
	private Queue mTerrain = null;
	private float mTerrainLeftBorder = 0f;
	private float mTerrainBottomBorder = 0f;
	
	private float mCurrentSpeed = 0f;
	private float mCurrentAcceleration = 0f;
	private float mTimeForReachingTargetSpeed = 0;
	
	/// <summary>
	/// 4 means no airport is in progress. startGeneratingAnAirport sets it to -1 and each generated
	/// row advances it, so airport rows are built at steps -1, 0, 1, 2 and 3. mAirportPosition is
	/// the airport column and mAirportTowerPosition the step whose row gets the tower.
	/// </summary>
	private int mAirportGenerationStep = 4;
	private int mAirportPosition = 100;
	private int mAirportTowerPosition = 1;
	/// <summary>
	/// Pooled tile in the airport column of the step-0 row. It is cleared when that row is
	/// recycled, after which the runway properties fall back to fixed values.
	/// </summary>
	private GameObject mStartingRunWayTile = null;
	private float mTimeForAiportToAppear = 2f;
	private float mTimeForAiportToArriveInCenter = 5f;
	private float mTimeForAiportToReachBotom = 10f;
	
	/// <summary>
	/// Set when an airport starts generating, and cleared at the end of initTerrain and by
	/// notifyAirportWasSkipped. While it is clear, canWeLandAt returns false.
	/// </summary>
	private bool mIsAirportLandable = false;
	
	public float TimeForAiportToAppear {
		get{ return mTimeForAiportToAppear; }
	}
	
	public float TimeForAiportToArriveInCenter {
		get{ return mTimeForAiportToArriveInCenter; }
	}
	
	public float TimeForAiportToReachBotom {
		get{ return mTimeForAiportToReachBotom; }
	}

	public float TimeForReachingTargetSpeed {
		get { return mTimeForReachingTargetSpeed; }
	}
	
	private const float TARMAC_START_X_RATIO = -0.19f;
	private const float TARMAC_START_Z_RATIO = 0.38f;
	public Vector3 PlayerStartingPosition {
		get {
			if (mStartingRunWayTile != null) {
				Vector3 runWayPosition = mStartingRunWayTile.transform.position;
				// Offsets scale with tile size: a runway tile at x = 0, z = 8 with size 1 gives
				// (-0.19, minLandingAltitude, 8.38).
				return new Vector3(runWayPosition.x + TARMAC_START_X_RATIO * mTileSize, mBoundary.minLandingAltitude, mStartingRunWayTile.transform.position.z + TARMAC_START_Z_RATIO * mTileSize);
			} else {
				return new Vector3(0, mBoundary.minLandingAltitude, 0);
			}
		}
	}
	
	public float LandingAxis {
		get{
			if (mStartingRunWayTile != null) {
				// Matches the x used by PlayerStartingPosition.
				return mStartingRunWayTile.transform.position.x + TARMAC_START_X_RATIO * mTileSize;
			}
			else {
				return 0f;
			}
		}
	}
	
	public float RunwayBeginLimit {
		get{
			if (mStartingRunWayTile != null) {
				// Half a tile below the runway tile's centre, which is its southern edge.
				return mStartingRunWayTile.transform.position.z - mTileSize * 0.5f;
			}
			else {
				return mBoundary.VisibleBottom - mTileSize;
			}
		}
	}
	
	public float RunwayStopPoint {
		get{
			if (mStartingRunWayTile != null) {
				// With a runway tile at z = 8 and size 1, the stop point is 10.8 and the end limit
				// 11.05.
				return mStartingRunWayTile.transform.position.z + mTileSize * 2.8f;
			}
			else {
				// Without a runway tile, this and the end limit become distances from the origin
				// instead of from a tile.
				return mTileSize * 2.6f;
			}
		}
	}
	
	public float RunwayEndLimit {
		get{
			if (mStartingRunWayTile != null) {
				return mStartingRunWayTile.transform.position.z + mTileSize * 3.05f;
			}
			else {
				return mTileSize * 3.05f;
			}
		}
	}
	
	public float CurrentSpeed {
		get{ return mCurrentSpeed; }
	}
	
	public float CurrentAcceleration {
		get{ return mCurrentAcceleration; }
	}

	void Awake () {
		mBoundary = GameObject.FindWithTag("Boundary").GetComponent<GameBoundary>();
		mLevelController = GetComponent<LevelController>();
		mSquadronManager = GetComponent<SquadronManager>();
		// Every tile is taken to have the default prefab's size. The borders centre the grid
		// horizontally and shift it up by 10 units.
		mTileSize = terrainLibrary.TilePrefabList[0].transform.FindChild("Geometry").localScale.x;
		// With size 1, width 5 and height 9, the left border is -2.5, giving column centres -2 to
		// 2, and the bottom border is 5.5.
		mTerrainLeftBorder = -(mTileSize * GridWidth * 0.5f);
		mTerrainBottomBorder = -(mTileSize * GridHeight * 0.5f) + 10f;
		// Each time is a distance over ScrollingSpeed. With size 1, height 9 and speed 10, these
		// come to 0.7 s, 0.9 s and 0.2 s.
		mTimeForAiportToArriveInCenter = (0.5f * mTileSize) * (GridHeight + 5) / ScrollingSpeed;
		mTimeForAiportToReachBotom = mTileSize * GridHeight / ScrollingSpeed;
		mTimeForAiportToAppear = (2f * mTileSize) / ScrollingSpeed;
	}
	
	void Update() {
		// Manage acceleration
		if (mCurrentAcceleration != 0) {
			// Speed is integrated every frame and clamped to ScrollingSpeed when accelerating or
			// to 0 when braking. Acceleration is then reset so the ramp ends.
			mCurrentSpeed += mCurrentAcceleration * Time.deltaTime;
			
			if (mCurrentAcceleration > 0) {
				if (mCurrentSpeed > ScrollingSpeed) {
					mCurrentSpeed = ScrollingSpeed;
					mCurrentAcceleration = 0f;
						
				}
			} else {
				if (mCurrentSpeed < 0f) {
					mCurrentSpeed = 0f;
					mCurrentAcceleration = 0f;
				}
			}
		}
		
		moveTerrain();
	}

	public void startMoving(float acceleration) {
		if (acceleration == 0.0f) {
			mCurrentSpeed = ScrollingSpeed;
			mTimeForReachingTargetSpeed = 0f;
		} else {
			mCurrentAcceleration = acceleration;
			// Measured from standstill, not from the current speed: ScrollingSpeed 10 with
			// acceleration 5 gives 2 s.
			mTimeForReachingTargetSpeed = ScrollingSpeed / acceleration;
		}
	}
	
	public void stopMoving(float deceleration) {
		if (deceleration == 0.0f) {
			mCurrentSpeed = 0f;
			mTimeForReachingTargetSpeed = 0f;
		} else {
			// The sign is ignored. Time to stop is the current speed divided by the deceleration.
			deceleration = Mathf.Abs(deceleration);
			mCurrentAcceleration = -deceleration;
			mTimeForReachingTargetSpeed = mCurrentSpeed / deceleration;
		}
	}
	
	public TileBehavior.GlobalType getTerrainTypeAt(Vector3 position, bool splitBeach, out TileBehavior tileAtThisPosition) {
		float halfTileSize = mTileSize * 0.5f;
		// Rows are visited from the lowest up, and the first row whose top edge reaches position.z
		// is taken. Within that row, the first tile whose right edge reaches position.x is used. A
		// point below the bottom row or left of column 0 therefore maps to an edge tile.
		foreach (GameObject[] tileLine in mTerrain) {
			float lineZCoordinate = tileLine[0].transform.position.z;
			if (position.z > lineZCoordinate + halfTileSize) continue;
			foreach (GameObject tile in tileLine) {
				if (position.x > tile.transform.position.x + halfTileSize) continue;
				tileAtThisPosition = tile.GetComponent<TileBehavior>();
				if (splitBeach && tileAtThisPosition.TileType == TileBehavior.GlobalType.BEACH) {
					// Beach are procedurals, we need to rely on the pixel color to know whether we are overlapping sea or forest.
					Color pixelColor = tileAtThisPosition.GetPixelAt(position.x, position.z, halfTileSize);
					// A blue-dominant pixel counts as sea; any other colour counts as forest.
					if (pixelColor.b > pixelColor.g && pixelColor.b > pixelColor.r) {
						return TileBehavior.GlobalType.SEA;
					} else {
						return TileBehavior.GlobalType.FOREST;
					}
				} else {
					return tileAtThisPosition.TileType;
				}
			}
		}
		// Reached only when nothing matched, such as a point above the top row.
		tileAtThisPosition = null;
		return TileBehavior.GlobalType.NONE;
	}
	
	public TileBehavior.GlobalType getTerrainTypeAt(Vector3 position) {
		TileBehavior temp = null;
		return getTerrainTypeAt(position, false, out temp);
	}
	
	public bool canWeLandAt(Vector3 position) {
		if (mIsAirportLandable) {
			// Tests the point one tile further north than the given position.
			Vector3 runWayPosition = new Vector3(position.x, position.y, position.z + mTileSize);
			return (getTerrainTypeAt(runWayPosition) == TileBehavior.GlobalType.AIRPORT);
		}
		return false;
	}
	
	public void notifyAirportWasSkipped() {
		mIsAirportLandable = false;
	}
	
	public void startGeneratingAnAirport() {
		// Ignored while an airport is in progress. Integer Random.Range excludes its maximum, so
		// the tower step is 1 or 2. With width 5 the column is 1 to 3, which keeps both
		// neighbouring columns inside the grid.
		if (mAirportGenerationStep >= 4) {
			mIsAirportLandable = true;
			mAirportGenerationStep = -1;
			mAirportTowerPosition = Random.Range(1,3);
			mAirportPosition = Random.Range(1, GridWidth - 1);
		}
	}
	
	public void startGeneratingAnAirport(int position) {
		startGeneratingAnAirport();
		// The column is overwritten even when the call above did nothing.
		mAirportPosition = position;
	}
	
	public void initTerrain(bool generateAirport) {
		// Initialize the pool of tiles
		int tilePoolSize = GridWidth * (GridHeight + 2);
		mTilePool = new List<GameObject>(tilePoolSize);
		for (int i = 0; i < tilePoolSize; ++i) {
			// Every pooled object is an instance of the default prefab. getTileFromPool later
			// copies the chosen prefab's data onto it.
			GameObject tile = GameObject.Instantiate(terrainLibrary.TilePrefabList[0]) as GameObject;
			tile.SetActive(false);
			mTilePool.Add(tile);
		}
		
		// Initialize terrain
		mTerrain = new Queue(GridHeight);
		for (int i = 0; i < GridHeight; ++i) {
			// Starting at the second row puts the step-0 row third, in column 2.
			if (generateAirport && i == 1) {
				startGeneratingAnAirport(2);
			}
			// Row centres step one tile up from the bottom border.
			mTerrain.Enqueue(generateALineOfTerrain((0.5f + i) * mTileSize + mTerrainBottomBorder));
		}

		// The airport built during initialisation is not landable.
		mIsAirportLandable = false;
	}
	
	private GameObject getTileFromPool(GameObject tilePrefab, Vector3 position) {
		for (int i = 0; i < mTilePool.Count; ++i) {
			// Round-robin search that resumes after the last tile handed out. It returns null when
			// every pooled tile is active.
			int index = (mTilePoolIndex + i) % mTilePool.Count;
			if (!(mTilePool[index].activeSelf)) {
				mTilePoolIndex = (index + 1) % mTilePool.Count;
				GameObject tile = mTilePool[index];
				TileBehavior tileBehavior = tile.GetComponent<TileBehavior>();
				// Only type, connections and atlas corner are copied, so one object can show any
				// prefab.
				tileBehavior.copyFrom(tilePrefab.GetComponent<TileBehavior>());
				tile.transform.position = position;
				tile.SetActive(true);
				return tile;
			}
		}
		return null;
	}
	
	private void returnTileToPool(GameObject tile) {
		// A DammageController under a clearing tile is detached and deactivated, so it does not
		// stay under the tile when the tile is reused.
		if (tile.GetComponent<TileBehavior>().TileType == TileBehavior.GlobalType.CLEARING) {
			DammageController dammageController = tile.GetComponentInChildren<DammageController>();
			if (dammageController != null) {
				dammageController.transform.SetParent(null);
				dammageController.gameObject.SetActive(false);
			}
		}
		tile.SetActive(false);
	}
	
	private GameObject[] generateALineOfTerrain(float linePosition) {
		// The newest row is the south neighbour. It is null for the very first row, which leaves
		// that row unconstrained from below.
		GameObject[] lastLine = getLastTerrainLine();
		GameObject[] newLine = new GameObject[GridWidth];
		GameObject tileToGenerate = null;
		// Fixed for the whole row, because the step only advances after the row is built.
		bool isAirportGeneration = mAirportGenerationStep < 4;
		
		GameObject previousTile = null;
		GameObject tileInTheSouth = null;
		GameObject tileInTheSouthWest = null;
		
		for (int i = 0; i < GridWidth; ++i) {
			// Fill tiles in the south, we will need to idenfity where that tile comes from.
			if (lastLine != null) {
				tileInTheSouth = lastLine[i];
				// Handle the first mementum where the last line is empty.
				if (i > 0) {
					// tileInTheSouthWest stays null in column 0.
					tileInTheSouthWest = lastLine[i - 1];
				}
			}
			
			// Initialize constraints with some normal values.
			TileBehavior.ConnectionType northConstraint = TileBehavior.ConnectionType.ALL;
			TileBehavior.ConnectionType eastConstraint = TileBehavior.ConnectionType.ALL;
			bool useAeroportTileSet = false;
			
			// Handle airport generation.
			if (isAirportGeneration) {
				// The column left of the airport gets east masks that move from forest-to-sea
				// through forest to sea-to-forest. The airport column needs airport to the north
				// on steps 0 to 2 and sea or forest on steps -1 and 3. On the tower step its east
				// edge is airport.
				if (i == mAirportPosition - 1) {
					if (mAirportGenerationStep == 0) {
						eastConstraint = TileBehavior.ConnectionType.FOREST_SEA | TileBehavior.ConnectionType.FOREST;
					} else if (mAirportGenerationStep > 0 && mAirportGenerationStep < 3) {
						eastConstraint = TileBehavior.ConnectionType.FOREST;
					} else if (mAirportGenerationStep == 3) {
						eastConstraint = TileBehavior.ConnectionType.SEA_FOREST | TileBehavior.ConnectionType.FOREST;
					}
				} else if (i == mAirportPosition) {
					if (mAirportGenerationStep == -1) {
						northConstraint = TileBehavior.ConnectionType.SEA | TileBehavior.ConnectionType.FOREST;
					} else if (mAirportGenerationStep < 3) {
						northConstraint = TileBehavior.ConnectionType.AIRPORT;
						if (mAirportGenerationStep == mAirportTowerPosition) {
							eastConstraint = TileBehavior.ConnectionType.AIRPORT;
						} else if (mAirportGenerationStep > 0) {
							eastConstraint = TileBehavior.ConnectionType.FOREST;
						} 
					} else if (mAirportGenerationStep == 3) {
						northConstraint = TileBehavior.ConnectionType.SEA | TileBehavior.ConnectionType.FOREST;
					}
				} else if (i == mAirportPosition + 1) {
					// On the row below the tower row, the tile right of the airport must have
					// forest to the north.
					if (mAirportGenerationStep == mAirportTowerPosition - 1) {
						northConstraint = TileBehavior.ConnectionType.FOREST;
					}
				}
				
				// Airport prefabs serve the airport column on steps 0 to 3 and the tile right of
				// it on the tower step. Step -1 only applies masks to the normal set.
				useAeroportTileSet = ((i == mAirportPosition) && (mAirportGenerationStep >= 0) && (mAirportGenerationStep < 4))
					|| ((i == (mAirportPosition + 1)) && (mAirportGenerationStep == mAirportTowerPosition));
			}
			
			// Fetch all tiles that would fit.
			GameObject[] compatibleTile = null;
			if (useAeroportTileSet) {
				// previousTile is the prefab chosen for the column to the west, null in column 0.
				compatibleTile = terrainLibrary.getCompatibleAirportTile(previousTile, tileInTheSouth, tileInTheSouthWest, northConstraint, eastConstraint);
			} else {
				compatibleTile = terrainLibrary.getCompatibleTile(previousTile, tileInTheSouth, tileInTheSouthWest, northConstraint, eastConstraint);
			}
			
			// Elect randomly one of them. In this particular case, if there is a set of Clearing and a set of sea, we need to weight their probabilities.
			if (compatibleTile.Length > 0) {
				int startIndex = 0;
				int endIndex = compatibleTile.Length;
				TileBehavior lastTileBehavior = compatibleTile[compatibleTile.Length - 1].GetComponent<TileBehavior>();
				TileBehavior.GlobalType tileType = lastTileBehavior.TileType;
				bool isSeaTile = (tileType == TileBehavior.GlobalType.SEA);
				bool isClearingTile = (tileType == TileBehavior.GlobalType.CLEARING);
				// This relies on tiles of the weighted type being grouped at the end of the list.
				// Example: with 6 candidates whose last two are sea and a probability of 0.3,
				// there is a 30% chance the pick comes from indices 4 to 5, otherwise from 0 to 3.
				if (isSeaTile || isClearingTile) {
					// Find the first sea/clearing tile in the list.
					int tileOfTypePosition = compatibleTile.Length - 1;
					for (int n = 0; n < endIndex; ++n) {
						TileBehavior tileBehavior = compatibleTile[n].GetComponent<TileBehavior>();
						if (tileBehavior.TileType == tileType) {
							tileOfTypePosition = n;
							break;
						}
					}
					
					// Elect to include or not the sea/clearing tiles.
					float probability = isSeaTile ? mLevelController.SeaGenerationProbability : mLevelController.ClearingGenerationProbability;
					if (UnityEngine.Random.value < probability) {
						startIndex = tileOfTypePosition;
					} else {
						endIndex = tileOfTypePosition;
					}
				}
				
				// Elect randomly a tile.
				int electedTile = Random.Range(startIndex, endIndex);
				tileToGenerate = compatibleTile[electedTile];
			} else {
				// We didn't find any compatible tile, take the default one.
				tileToGenerate = terrainLibrary.TilePrefabList[0];
			}
			
			// scroll between our tile for constraints.
			previousTile = tileToGenerate;
			
			// Create a new tile.
			Vector3 spawnPosition = new Vector3((0.5f + i) * mTileSize + mTerrainLeftBorder, 0f, linePosition);
			newLine[i] = getTileFromPool(tileToGenerate, spawnPosition);
			
			if (tileToGenerate.GetComponent<TileBehavior>().TileType == TileBehavior.GlobalType.CLEARING) {
				// Hands the pooled clearing tile to the squadron manager.
				mSquadronManager.spawnLandUnit(newLine[i]);
			}
			
			// record the last line airport position.
			if (i == mAirportPosition && mAirportGenerationStep == 0) {
				// This tile anchors the runway properties.
				mStartingRunWayTile = newLine[i];
			}
		}
		
		if (isAirportGeneration) {
			// Reaches 4 after the step-3 row, which ends the airport.
			mAirportGenerationStep += 1;
		}
		
		return newLine;
	}
	
	private void moveTerrain() {
		float distance = Time.deltaTime * mCurrentSpeed;
		// These end up as the lowest and the highest row z, so the starting values of ±1000 only
		// work while rows stay inside that range.
		float youngestZ = 1000f;
		float oldestZ = -1000f;
		foreach(GameObject[] tileLine in mTerrain) {
			// All tiles in a row share the z of its first tile.
			float zPosition = tileLine[0].transform.position.z - distance;
			if (zPosition < youngestZ) {
				youngestZ = zPosition;
			}
			if (zPosition > oldestZ) {
				oldestZ = zPosition;
			}
			foreach (GameObject tile in tileLine) {
				tile.transform.position = new Vector3(tile.transform.position.x, tile.transform.position.y, zPosition);
			}
		}
		
		// At most one row is recycled per frame. The head is the lowest row because rows are
		// enqueued in rising z.
		if (youngestZ < mTerrainBottomBorder) {
			GameObject[] toRecycle = mTerrain.Dequeue() as GameObject[];
			foreach(GameObject tile in toRecycle) {
				if (tile == mStartingRunWayTile) {
					mStartingRunWayTile = null;
				}
				returnTileToPool(tile);
			}
			// With size 1 and the top row at 14.2, the new row is placed at 15.2.
			mTerrain.Enqueue(generateALineOfTerrain(oldestZ + mTileSize));
		}
	}
	
	private GameObject[] getLastTerrainLine() {
		if (mTerrain.Count > 0) {
			// ToArray copies from head to tail, so the last element is the newest row.
			object[] lines = mTerrain.ToArray();
			return lines[mTerrain.Count - 1] as GameObject[];
		}
		return null;
	}
}
