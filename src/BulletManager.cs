/*
 * Acts as the one scene-wide access point for bullets. Awake registers the instance, fills one
 * pool per bullet type and derives an altitude normalizer from the boundary's flyable range.
 * SpawnBullet sends each request to the pool for that type, and any other type goes to the ZERO
 * pool. GetUVCornerIdFromHeight and GetUVCorner work as a pair: the first maps a bullet's vertical
 * distance from the player to an index, and the second looks that index up in the UV table for the
 * bullet's shape. The player is found in Start, so index lookups need Start to have run.
 */
using UnityEngine;

public class BulletManager : MonoBehaviour {

	/// <summary>
	/// Set in Awake, so it points at whichever BulletManager ran Awake last.
	/// </summary>
	static private BulletManager sInstance;

	public BulletPool playerBulletPool;
	public BulletPool zeroBulletPool;
	public BulletPool aagunBulletPool;

	public Vector2[] altitudeUVCornerLongBullet;
	public Vector2[] altitudeUVCornerRoundBullet;

	private GameObject mPlayer;
	/// <summary>
	/// This is the inverse of the flyable altitude span. With the boundary defaults of 5 and 25 it
	/// becomes 1/20 = 0.05.
	/// </summary>
	private float mAltitudeNormalizer = 1.0f;

	public static BulletManager Instance {
		get {
			return sInstance;
		}
	}

	void Awake () {
		sInstance = this;
		playerBulletPool.InstantiatePool();
		zeroBulletPool.InstantiatePool();
		aagunBulletPool.InstantiatePool();

		GameBoundary lGameBoundary = GameObject.FindWithTag("Boundary").GetComponent<GameBoundary>();
		mAltitudeNormalizer = 1.0f / (lGameBoundary.maxFlyableAltitude - lGameBoundary.minFlyableAltitude);
	}

	void Start () {
		mPlayer = GameObject.FindWithTag("Player");
	}
	
	/// <summary>
	/// This returns null when every bullet in the chosen pool is already active.
	/// </summary>
	public GameObject SpawnBullet (Bullet.BulletType type, Vector3 position, Quaternion orientation)
	{
		switch(type) {
		case Bullet.BulletType.PLAYER:
			return playerBulletPool.GetBullet (position, orientation);
		case Bullet.BulletType.ZERO:
			return zeroBulletPool.GetBullet (position, orientation);
		case Bullet.BulletType.AAGUN:
			return aagunBulletPool.GetBullet (position, orientation);
		default:
			return zeroBulletPool.GetBullet (position, orientation);
		}
	}

	public int GetUVCornerIdFromHeight (Bullet.BulletType bulletType, float height) {
		// Example: with 8 round corners, the player at y 10, a bullet at 14 and a normalizer of
		// 0.05, position is 0.2 and the id is (int)(8 * 0.2) = 1.
		float position = Mathf.Abs(height - mPlayer.transform.position.y) * mAltitudeNormalizer;

		// ZERO bullets use the long table and all other types use the round table. GetUVCorner
		// applies the same rule, so ids stay in range.
		int altitudeUVCornersLength = bulletType == Bullet.BulletType.ZERO ? altitudeUVCornerLongBullet.Length : altitudeUVCornerRoundBullet.Length;
		int altitudeCornerId = (int) (altitudeUVCornersLength * position);
		// Distances at or beyond the full span would index past the end, so they are clamped to
		// the last corner.
		if(altitudeCornerId >= altitudeUVCornersLength) {
			altitudeCornerId = altitudeUVCornersLength - 1;
		}

		return altitudeCornerId;
	}

	public Vector2 GetUVCorner (Bullet.BulletType bulletType, int cornerId) {
		if(bulletType == Bullet.BulletType.ZERO) {
			return altitudeUVCornerLongBullet[cornerId];
		} else {
			return altitudeUVCornerRoundBullet[cornerId];
		}
	}
}
