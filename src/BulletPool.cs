/*
 * Builds a fixed array of inactive prefab instances up front and hands out free ones instead of
 * instantiating at spawn time. InstantiatePool must run before GetBullet. A bullet goes back to
 * the pool by being deactivated, for example by GameBoundary.OnTriggerExit.
 */
using UnityEngine;

[System.Serializable]
public class BulletPool
{
	public GameObject bulletPrefab;
	public int poolSize = 500;
	public void InstantiatePool ()
	{
		mBulletPool = new GameObject[poolSize];
		for(int i =0; i < poolSize; i++) {
			mBulletPool[i] = (GameObject)Object.Instantiate(bulletPrefab);
			mBulletPool[i].SetActive(false);
		}
	}
	
	/// <summary>
	/// Gets an inactive Bullet from the pool and syncrohnises it with parameter values.
	/// </summary>
	/// <returns>
	/// The bullet or null if non available
	/// </returns>
	public GameObject GetBullet (Vector3 position, Quaternion orientation)
	{
		for (int i = 0; i < poolSize; i++) {
			// The scan is circular and starts after the last bullet handed out. Example: with
			// poolSize 500 and mIndex 498, it tests 498, 499, 0 and so on.
			int lTestedIndex = (mIndex + i) % poolSize;

			if (!mBulletPool [lTestedIndex].activeSelf) {
				mIndex = (lTestedIndex + 1) % poolSize;
				GameObject reuseBullet = mBulletPool [lTestedIndex];
				Rigidbody reuseRigidbody = reuseBullet.GetComponent<Rigidbody>();

				// Both the Transform and the Rigidbody get the new pose while the body is
				// kinematic. Physics is turned back on before the bullet is activated.
				reuseRigidbody.isKinematic = true;
				reuseBullet.transform.position = position;
				reuseBullet.transform.rotation = orientation;
				reuseRigidbody.position = position;
				reuseRigidbody.rotation = orientation;
				reuseRigidbody.isKinematic = false;
				reuseBullet.SetActive (true);

				return reuseBullet;
			}
		}
		// Returned when all poolSize bullets are active.
		return null;
	}

	private int mIndex = 0;
	private GameObject[] mBulletPool;
}
