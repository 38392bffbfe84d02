/*
 * Describes the play area on the x and z axes plus an altitude band, and deactivates any object
 * whose collider leaves its trigger. The destroy edges come from the object's own position and
 * half its localScale, so moving or scaling the boundary object moves them. Spawn limits lie
 * between the visible edges and the destroy edges, moved inward by a margin. Objects therefore
 * spawn outside the visible area but inside the trigger. BulletManager reads the altitude fields
 * to normalize heights.
 */
using UnityEngine;

public class GameBoundary : MonoBehaviour {

    public float VisibleLeft = 0.0f;
    public float VisibleRight = 0.0f;
    public float VisibleTop = 0.0f;
    public float VisibleBottom = 0.0f;

	public float minFlyableAltitude = 5.0f;
	public float maxFlyableAltitude = 25.0f;
	public float minLandingAltitude = 1.0f;

	public float SpawnHorizontalMargin = 10.0f;
	public float SpawnVerticalMargin = 1.0f;

	public float modelScaleFactorPerMeter = 0.008f;
	public float distanceScaleFactorPerMeter = 0.004f;
	public float planeModelScaleOnGround = 0.7f;

	public Vector3 shadowDirection = Vector3.zero;
	public float shadowMoveFactor = 1.0f;

	/// <summary>
	/// Example: with position x 0, scale x 100 and margin 10, DestroyLimitLeft is -50 and this is
	/// -40. With VisibleLeft at -20, SpawnLimitMaxLeft is -30.
	/// </summary>
	public float SpawnLimitMinLeft {
		get { return DestroyLimitLeft + SpawnHorizontalMargin; }
	}
	
	public float SpawnLimitMaxLeft {
		get { return VisibleLeft - SpawnHorizontalMargin; }
	}
	
	public float SpawnLimitMinRight {
		get { return VisibleRight + SpawnHorizontalMargin; }
	}
	
	public float SpawnLimitMaxRight {
		get { return DestroyLimitRight - SpawnHorizontalMargin; }
	}
	
	/// <summary>
	/// Top and bottom use the z axis, as DestroyLimitTop and DestroyLimitBottom do.
	/// </summary>
	public float SpawnLimitMinTop {
		get { return VisibleTop + SpawnHorizontalMargin; }
	}
	
	public float SpawnLimitMaxTop {
		get { return DestroyLimitTop - SpawnHorizontalMargin; }
	}
	
	public float SpawnLimitMinBottom {
		get { return DestroyLimitBottom + SpawnHorizontalMargin; }
	}
	
	public float SpawnLimitMaxBottom {
		get { return VisibleBottom - SpawnHorizontalMargin; }
	}

	/// <summary>
	/// Spawn heights run from the margin up to maxFlyableAltitude minus the margin, which is 1 to
	/// 24 with the defaults.
	/// </summary>
	public float SpawnLimitMinHeight {
		get { return SpawnVerticalMargin; }
	}
	
	public float SpawnLimitMaxHeight {
		get { return maxFlyableAltitude - SpawnVerticalMargin; }
	}

	public float DestroyLimitLeft {
		get { 
			Vector3 position = transform.position;
			return position.x - transform.localScale.x * 0.5f; }
	}
	
	public float DestroyLimitRight {
		get { 
			Vector3 position = transform.position;
			return position.x + transform.localScale.x * 0.5f; }
	}
	
	public float DestroyLimitTop {
		get { 
			Vector3 position = transform.position;
			return position.z + transform.localScale.z * 0.5f; }
	}
	
	public float DestroyLimitBottom {
		get {
			Vector3 position = transform.position;
			return position.z - transform.localScale.z * 0.5f; }
	}

	void OnTriggerExit (Collider other) 
	{
		// The whole root hierarchy of the leaving collider is deactivated, not only the collider's
		// own object. Deactivation is what makes pooled bullets free again.
		GameObject entity = other.transform.root.gameObject;
		entity.SetActive(false);
	}
}
