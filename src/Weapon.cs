using UnityEngine;

public class Weapon : MonoBehaviour
{
	#region Public Attributes
	/// <summary>
	/// Need in seconds to fire a bullet or what ever we have as bullet
	/// </summary>
	public float fireRateDelay;

	/// <summary>
	/// Speed of bullet
	/// </summary>
	public float bulletSpeed = 50;

	public Bullet.BulletType bulletType;

	/// <summary>
	/// Position in weapon unit space where are the shooting nozzles
	/// </summary>
	public GameObject[] weaponNozzleList;

	/// <summary>
	/// Fire on the horizontal plane only, ignoring the pitch of the nozzle
	/// </summary>
	public bool DoesFireHorizontal = true;
	#endregion

	#region Private Attributes
	private bool  mIsFiring;
	private float mLastFireTime;
	private float mGapBetweenBullet;
	private Rigidbody mRigidBody;
	private float mDistanceMadeByWeaponSinceLastShoot;

	/// <summary>
	/// Optionnals sounds when shooting
	/// </summary>
	public AudioSource weaponAudioSource;
	public AudioClip   GunLoop;
	public AudioClip   GunStop;

	#endregion

	#region MonoBehaviour
	public bool IsFiring { get { return mIsFiring; } }

	void Awake()
	{
		mRigidBody = gameObject.GetComponent<Rigidbody>();
		mGapBetweenBullet = bulletSpeed * fireRateDelay;
	}

	void OnDisable()
	{
		stopAutofire();
	}

	void Update()
	{
		if (mIsFiring)
		{
			//Get the velocity of our weapon platform
			float lPlatformSpeed = 1;
			if (mRigidBody != null)
			{
				lPlatformSpeed = Vector3.Dot(mRigidBody.velocity, transform.forward);
			}
			mDistanceMadeByWeaponSinceLastShoot += lPlatformSpeed * Time.deltaTime;
			float lDistanceTotalBulletSinceLastShoot = bulletSpeed * (Time.time - mLastFireTime);

			if (lDistanceTotalBulletSinceLastShoot - mDistanceMadeByWeaponSinceLastShoot > mGapBetweenBullet)
			{
				mLastFireTime = Time.time;
				mDistanceMadeByWeaponSinceLastShoot = 0;

				foreach(GameObject weaponNozzle in weaponNozzleList)
				{
					fire(weaponNozzle);
				}
			}	
		}
	}
	#endregion

	#region Public Methods
	//Start firing as soon as the bullet can
	public void startAutofire()
	{
		mIsFiring = true;
		mLastFireTime = 0;
		mDistanceMadeByWeaponSinceLastShoot = 0;
		if (weaponAudioSource != null && GunLoop != null)
		{
			weaponAudioSource.Stop();
			weaponAudioSource.clip = GunLoop;
			weaponAudioSource.loop = true;
			weaponAudioSource.Play();
		}
	}

	//Stop directly
	public void stopAutofire()
	{
		mIsFiring = false;
		mLastFireTime = 0;
		mDistanceMadeByWeaponSinceLastShoot = 0;
		if (weaponAudioSource != null && GunStop != null)
		{
			weaponAudioSource.Stop();
			weaponAudioSource.clip = GunStop;
			weaponAudioSource.loop = false;
			weaponAudioSource.Play();
		}
	}
	#endregion

	#region Private Methods
	/// <summary>
	/// From the rotation of the weapon nozzle, the methods instantiate a bullet, put it on the nozzle and starts it by applying a speed
	/// It also instantiate particle on the muzzle list
	/// </summary>
	/// <param name="weaponNozzle">the weapon nozzle we want to fire from</param>
	void fire(GameObject weaponNozzle)
	{
		//We need to get rid of the Z and X to fire on plane Xz only
		var lBulletOrientation = Quaternion.Euler(0, weaponNozzle.transform.rotation.eulerAngles.y, 0);
		Vector3 lDirection;
		if (DoesFireHorizontal)
		{
			lDirection = lBulletOrientation * Vector3.forward;
		}
		else
		{
			lDirection = weaponNozzle.transform.forward;
			lBulletOrientation = weaponNozzle.transform.rotation;
		}

		GameObject lNewBullet = BulletManager.Instance.SpawnBullet(bulletType, weaponNozzle.transform.position, lBulletOrientation);
		if (lNewBullet != null)
		{
			Rigidbody lRigi = lNewBullet.GetComponent<Rigidbody>();
			lRigi.velocity = lDirection * bulletSpeed;
		}
	}
	#endregion
}
