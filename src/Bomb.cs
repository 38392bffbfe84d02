/*
 * Pooled bomb that falls under physics from a drop point, tracks the damageable objects it
 * overlaps, and on reaching sea level damages them and plays a terrain explosion. BombRack
 * positions and activates it through drop; the next FixedUpdate switches physics on with
 * initialVelocity, Update detects y <= 0, and explose deals damage, shows the effect and
 * deactivates the bomb so it can be dropped again.
 */
using UnityEngine;
using System.Collections.Generic;

public class Bomb : MonoBehaviour
{
    public GameObject explosionFXPrefab;
    public int damagePoints = 50;

    public Vector3 initialVelocity = Vector3.zero;

    private TerrainManager mTerrainManager;
    private Rigidbody mRigigBody;
    private GameObject mExplosionFXInstance;

    /// <summary>
    /// Gets one entry per trigger entry, so an object with several colliders can be listed more
    /// than once; OnTriggerExit removes one entry at a time.
    /// </summary>
    private List<DammageController> mImpactedGameObjectList = new List<DammageController>();

    void Awake()
    {
        mTerrainManager = GameObject.Find("Level Controller").GetComponent<TerrainManager>();
        mRigigBody = GetComponent<Rigidbody>();

        if (explosionFXPrefab != null)
        {
            mExplosionFXInstance = (GameObject)Instantiate(explosionFXPrefab);
        }
    }

    void OnEnable()
    {
        // Cleared on each activation so objects overlapped during an earlier drop are not hit by
        // this one.
        mImpactedGameObjectList.Clear();
    }

    private void OnTriggerEnter(Collider other)
    {
        // DamageController can be inside a child of the root object 
        // (e.g. for planes with seperated damage controllers for body and wings)
        GameObject otherGameObject = other.transform.root.gameObject;
        // Objects whose root is tagged Player are never recorded, so the bomb never damages them.
        if (otherGameObject.tag != "Player")
        {
            DammageController otherDammageController = otherGameObject.GetComponentInChildren<DammageController>();
            if (otherDammageController != null)
            {
                mImpactedGameObjectList.Add(otherDammageController);
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        // DamageController can be inside a child of the root object 
        // (e.g. for planes with seperated damage controllers for body and wings)
        GameObject otherGameObject = other.transform.root.gameObject;
        if (otherGameObject.tag != "Player")
        {
            DammageController otherDammageController = otherGameObject.GetComponentInChildren<DammageController>();
            if (otherDammageController != null)
            {
                mImpactedGameObjectList.Remove(otherDammageController);
            }
        }
    }

    void FixedUpdate()
    {
        // drop leaves the body kinematic; the first physics step after it releases the bomb and
        // applies initialVelocity as an instant velocity change that ignores mass.
        if (mRigigBody.isKinematic)
        {
            // Activate physics
            mRigigBody.isKinematic = false;
            mRigigBody.AddForce(initialVelocity, ForceMode.VelocityChange);
        }
    }

    void Update()
    {
        // Reaching height 0 or below ends the fall.
        if (transform.position.y <= 0)
        {
            explose();
        }
    }

    public void drop(Vector3 position)
    {
		mRigigBody.isKinematic = true;
        transform.position = position;
        transform.rotation = Quaternion.identity;
        mRigigBody.position = position;
        mRigigBody.rotation = Quaternion.identity;
        mRigigBody.velocity = Vector3.zero;
        gameObject.SetActive(true);
    }

    private void explose()
    {
        // Copying into a HashSet makes each controller take damage once, even if several of its
        // colliders were recorded.
        foreach (DammageController hit in new HashSet<DammageController>(mImpactedGameObjectList))
        {
            hit.takeDamage(damagePoints, true, true);
        }
        mImpactedGameObjectList.Clear();

        if (mExplosionFXInstance != null)
        {
            TileBehavior impactedTile;
            TileBehavior.GlobalType impactedTileType = mTerrainManager.getTerrainTypeAt(transform.position,
                true, out impactedTile);
            // The effect is only shown over terrain other than sea, placed at height 0 and
            // parented to the hit tile.
            if (impactedTileType != TileBehavior.GlobalType.SEA && impactedTile != null)
            {
                Vector3 topOfOcean = new Vector3(transform.position.x, 0, transform.position.z);
                VFXLifeController vfxController = mExplosionFXInstance.GetComponent<VFXLifeController>();
                vfxController.startFx(topOfOcean, Quaternion.identity, impactedTile.transform);
                vfxController.liveYourOwnLife(false, false);
            }
        }

        gameObject.SetActive(false);
    }
}
