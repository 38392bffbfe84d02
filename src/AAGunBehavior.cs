using UnityEngine;

public class AAGunBehavior : MonoBehaviour 
{
    public GameObject rotatingSupport;
    public GameObject weaponNozzle;

    private Weapon mWeapons;
    private GameObject mPlayer;
    private PlayerController mPlayerController;

    void Awake()
    {
        mWeapons = gameObject.GetComponent<Weapon>();

        // Look for player
        mPlayer = GameObject.FindWithTag("Player");
        mPlayerController = mPlayer.GetComponent<PlayerController>();

        DammageController dammageController = this.GetComponent<DammageController>();
        dammageController.addDeadCallbackNotification(noHealthPointNotification);
    }

    void OnEnable()
    {
        mWeapons.startAutofire();
    }

    void Update()
    {
        if (checkForPlayerAlive())
        {
            rotateGunTowardPlayer();
        }
    }

    /// <summary>
    /// Handle the orientation of the two part of the gun : The support horizontal axis,
    /// and the weapon nozzle vertical axis.
    /// </summary>
    protected void rotateGunTowardPlayer()
    {
        Vector3 playerDirectionRelativeToRotatingSupport = mPlayer.transform.position - rotatingSupport.transform.position;

        Vector3 horizontalDirectionOnXAxis = new Vector3(
                playerDirectionRelativeToRotatingSupport.x, 0.0f, playerDirectionRelativeToRotatingSupport.z);
        if (horizontalDirectionOnXAxis.sqrMagnitude > 1.0f)
        {
            rotatingSupport.transform.rotation = Quaternion.LookRotation(horizontalDirectionOnXAxis);
        }

        Vector3 playerDirectionRelativeToWeaponNozzle = mPlayer.transform.position - weaponNozzle.transform.position;

        float distanceToPlayer = playerDirectionRelativeToWeaponNozzle.magnitude;
        if (distanceToPlayer > 1.0f)
        {
            float weaponOrientationRadians = Mathf.Asin(playerDirectionRelativeToWeaponNozzle.y / distanceToPlayer);
            weaponNozzle.transform.localRotation = Quaternion.Euler(-weaponOrientationRadians * Mathf.Rad2Deg, 0.0f, 0.0f);
        }
    }

    /// <summary>
    /// Check if the player is not dead to start or stop the firing when the player go away in cloud.
    /// </summary>
    /// <returns>Player is targettable</returns>
    protected bool checkForPlayerAlive()
    {
        bool isPlayerAlive = mPlayerController.IsReadyToTakeEnnemies;

        if (isPlayerAlive && !mWeapons.IsFiring)
        {
            mWeapons.startAutofire();
        }
        else if (!isPlayerAlive && mWeapons.IsFiring)
        {
            mWeapons.stopAutofire();
        }

        return isPlayerAlive;
    }

    public void noHealthPointNotification(bool isExploding)
    {
        gameObject.SetActive(false);
    }
}
