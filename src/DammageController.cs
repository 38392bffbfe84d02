using UnityEngine;

/// <summary>
/// The aim of this class is to manage dammage on planes and other dynamics gameObjects :
/// - Player's planes
/// - Ennemy planes
/// - Ennemy Ships
/// - Ennemy AA Gunes
///
/// A new dammage controller instance has to be set for each lethal part of the model controller.e.g.
/// => In a plane, half body and two half wings.
///
/// It works in two way : Bullet damage and collision damage.
/// In this two case, the distinction is made between ennemies and player planes.
///
/// Attention :
/// 1) A particular attention  must be paid to the tag of the gameObjects : Player, Ennemy, Boundary, VisibleBoundary
/// 2) A particular attention has to be paid to the tag of the bullet game objects 
///    The tag has to be PlayerBullet for the player fire.
///                      EnnemyBullet for the ennemy fire.
/// 3) A particular attention has to be paid to wing participation to the collision.
///    To avoid to make the distinction between the two wings (axis H + axis V),
///    the collision is categorized with capsule colliders :
///    - A capsule along the Z axis represents the body.
///    - Otherwise a capsule radius higher than 1 represents a main wing, else a back wing.
/// </summary>
public class DammageController : MonoBehaviour
{
    public delegate void NoHealthPointNotification(bool isExploding);
    
    public GameObject sparkFXPrefab;
    public GameObject[] explosionFXPrefab;
    public GameObject[] smokeFXPrefab;

    public Color[] colorChangeWithDamage;

    private SquadronManager mSquadronManager;
    private TerrainManager mTerrainManager;

    #region SCORE
    public int scorePointsForDestroying = 10;
    private PlayerController mPlayerController;
    #endregion

    #region HP
    public int healthPoints = 100;
    public int damageForBodyCollision = 100;
    public int damageForMainWingCollision = 25;
    public int damageForBackWingCollision = 10;

    public float deathByBulletExplosionPercentage = 0.5f;

    private int mCurrentHealthPoints = 100;
    private int mCurrentDamageLevel = 0; // 0 = top, n = max
    private int mMaxDamageLevel;         // n
    private NoHealthPointNotification mDeadCallback;

    public float LifePercentage
    {
        get { return (float)mCurrentHealthPoints / healthPoints; }
    }
    #endregion

    #region FX
    private Transform mEngineTransform;

    private GameObject mCurrentSmokeFX;
    private GameObject mCurrentExplosionFX;
    /// The FX has to be instantiated by unity and then re-used. 
		private GameObject mSparkFXInstance;
    private System.Collections.Generic.Dictionary<GameObject, GameObject> mExplosionAndSmokeFXPool = new System.Collections.Generic.Dictionary<GameObject, GameObject>();
    #endregion

    #region MonoBehaviour
    void Awake()
    {
        mSquadronManager = GameObject.FindWithTag("LevelController").GetComponent<SquadronManager>();
        mTerrainManager = GameObject.Find("Level Controller").GetComponent<TerrainManager>();
        mPlayerController = GameObject.FindWithTag("Player").GetComponent<PlayerController>();
        if (sparkFXPrefab != null)
        {
            mSparkFXInstance = (GameObject)Instantiate(sparkFXPrefab);
        }
        
        #region FX
        mEngineTransform = transform.Find("Model/Engine");
        if (mEngineTransform == null)
        {
            mEngineTransform = transform;
        }

        if (smokeFXPrefab.Length > 0)
            mMaxDamageLevel = smokeFXPrefab.Length + 1;
        else
            mMaxDamageLevel = colorChangeWithDamage.Length + 1;
        #endregion
    }

    void OnEnable()
    {
        mCurrentHealthPoints = healthPoints;
        mCurrentDamageLevel = mMaxDamageLevel;
    }

    void OnDisable()
    {
        letDieAllCurrentFx();
        teleport(new Vector3(0f, 0f, 1000.0f), Quaternion.identity);
    }
    #endregion

    /// <summary>
    /// Stops the current FX when the gameObject leaves the visible area.
    /// </summary>
    public void onLeaveVisibleArea()
    {
        letDieAllCurrentFx();
    }
		
    public void teleport(Vector3 position, Quaternion orientation)
    {
        Rigidbody linkedRigigBody = GetComponent<Rigidbody>();

        // Force of change is performed only on kynematic Rigidbodies...
        if (linkedRigigBody != null)
        {
            linkedRigigBody.isKinematic = true;
        }

        transform.position = position;
        transform.rotation = orientation;

				
        if (linkedRigigBody != null)
        {
            linkedRigigBody.position = position;
            linkedRigigBody.rotation = orientation;

            linkedRigigBody.isKinematic = false;
        }
    }

    #region DAMAGE
    public void addDeadCallbackNotification(NoHealthPointNotification callback)
    {
        mDeadCallback = callback;
    }

    public void removeDeadCallbackNotification(NoHealthPointNotification callback)
    {
        mDeadCallback = null;
    }

    void OnTriggerEnter(Collider otherCollider)
    {
        // Get the other collider's name //
        GameObject other = otherCollider.transform.root.gameObject;
        if (other.tag == "Boundary" || other.tag == "VisibleBoundary")
            return;

        // Bullet versus Plane Collision //
        if ((gameObject.tag == "Ennemy" && other.tag == "PlayerBullet") ||
           (gameObject.tag == "Player" && other.tag == "EnnemyBullet"))
        {
            Bullet bullet = other.GetComponent<Bullet>();
            takeDamage(bullet.bulletDamage, false, other.tag == "PlayerBullet");
            spwanSparksFX(other.transform);
            other.SetActive(false);
        }

        // Plane versus Plance Collision //
        else if (other.tag == "Player" || other.tag == "Ennemy")
        {
            DammageController otherDammageController = other.GetComponent<DammageController>();
            int collisionDammage = computeCollisionDamageForOther(otherDammageController, otherCollider, true);
            otherDammageController.takeDamage(collisionDammage, true, (gameObject.tag == "Player"));
        }
    }

        
    /// <summary>
    /// Notify that the dammage controller's gameObject has to blow up in a massive explosion.
    /// e.g. Because of persistant damage level top.
    /// </summary>
    public void playCrashExplosionAndDestroyMe()
    {
        letDieAllCurrentFx();

        TileBehavior impactedTile;
        TileBehavior.GlobalType impactedTileType = mTerrainManager.getTerrainTypeAt(transform.position,
            true, out impactedTile);
        if (impactedTile != null)
        {
            int fxId = Mathf.Clamp((int)impactedTileType, 0, explosionFXPrefab.Length - 1);
            mCurrentExplosionFX = createFX(explosionFXPrefab[fxId], impactedTile.transform);
            letDieAllCurrentFx();
        }

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Compute dammage in the case that the other collider is a plane:
    /// - If its a body collider : damageForBodyCollision
    /// - Else if a main wing collider : damageForMainWingCollision
    /// - Else a back wing collider : damageForBackWingCollision
    /// </summary>
    /// <param name="otherDammageController">a dammage controller on the other gameObject</param>
    /// <param name="otherCollider">Collider Hit</param>
    /// <returns></returns>
    protected int computeCollisionDamageForOther(DammageController otherDammageController, Collider otherCollider, bool isAPlane)
    {
        if (isAPlane)
        {
            CapsuleCollider capsule = otherCollider as CapsuleCollider;
            if (capsule != null)
            {
                if (capsule.direction == 2)
                {
                    // Body
                    return otherDammageController.damageForBodyCollision;
                }
                else
                {
                    // If radius of the capsule if higher than 1 it is the main wing
                    // Else, it is considered as a back wing.
                    if (capsule.radius > 1)
                        return otherDammageController.damageForMainWingCollision;
                    else
                        return otherDammageController.damageForBackWingCollision;
                }
            }
            else
            {
                return otherDammageController.damageForBodyCollision;
            }
        }
        else
        {
            return otherDammageController.damageForBodyCollision;
        }
    }

    /// <summary>
    /// Affect the current health point with the damage point in attribute.
    /// The current body FX are updated and an explosion may appears depending on the parameters.
    /// If current health points are down to 0 then:
    /// - Plane has to be destroyed
    /// - A squadron may appears
    /// - Score can be added to the player.
    /// </summary>
    /// <param name="damagePoint">amount of damage to apply on the current health point</param>
    /// <param name="isACollision">if its a by-collision damage the is more chance to produce an explosion</param>
    /// <param name="shouldPlayerScoreForThisDamage">Should the player take credit for killing enemies</param>
    public void takeDamage(int damagePoint, bool isACollision, bool shouldPlayerScoreForThisDamage)
    {
        // dead plane doesn't anymore take dammage
        if (mCurrentHealthPoints == 0)
            return;

        mCurrentHealthPoints -= damagePoint;
        if (mCurrentHealthPoints < 0)
        {
            mCurrentHealthPoints = 0;
        }

        bool shouldPlayExplosionFXWhenDead = (isACollision || (UnityEngine.Random.value <= deathByBulletExplosionPercentage));
        updateDamageFXAccordingToCurrentLevel(shouldPlayExplosionFXWhenDead);

        if (mCurrentHealthPoints == 0)
        {
            if (gameObject.tag == "Ennemy")
            {
                if (mDeadCallback != null)
                {
                    mDeadCallback(shouldPlayExplosionFXWhenDead);
                }

                if (shouldPlayerScoreForThisDamage)
                {
                    mPlayerController.addScore(scorePointsForDestroying);
                    mSquadronManager.notifyOneEnnemyDownByPlayer();
                }
                else
                {
                    mSquadronManager.notifyOneEnnemyKillHimself();
                }
            }
            else if (gameObject.tag == "Player")
            {
                PlayerController playerController = gameObject.GetComponent<PlayerController>();
                playerController.noHealthPointNotification(isACollision);
            }
        }
    }

    public void repair(int repairPoint)
    {
        if (repairPoint == 0)
        {
            repairPoint = healthPoints;
        }

        mCurrentHealthPoints += repairPoint;
        if (mCurrentHealthPoints > healthPoints)
            mCurrentHealthPoints = healthPoints;

        updateDamageFXAccordingToCurrentLevel(false);
    }
    #endregion

    #region FX
    protected void updateDamageFXAccordingToCurrentLevel(bool shouldPlayExplosionFXIfDead)
    {
        if (mCurrentHealthPoints == 0 && shouldPlayExplosionFXIfDead == true)
        {
            mCurrentExplosionFX = createFX(explosionFXPrefab[0], null);
            letDieAllCurrentFx();
        }
        else
        {
            int level = mMaxDamageLevel * mCurrentHealthPoints / healthPoints;
            if (level != mCurrentDamageLevel)
            {
                mCurrentDamageLevel = level;
                createDamageFXAccordingToLevel(level);
            }
        }
    }

    protected void createDamageFXAccordingToLevel(int level)
    {
        if (mCurrentSmokeFX != null)
        {
            letDieAllCurrentFx();
        }

        if (level < smokeFXPrefab.Length)
        {
            mCurrentSmokeFX = createFX(smokeFXPrefab[level], mEngineTransform);
        }
        else if (level < colorChangeWithDamage.Length)
        {
            TextMesh textMesh = gameObject.GetComponentInChildren<TextMesh>();
            if (textMesh != null)
            {
                textMesh.color = colorChangeWithDamage[level];
            }
        }
    }

    protected GameObject createFX(GameObject prefab, Transform attachToThisTransform)
    {
        GameObject FXInstance = null;
        if (prefab != null)
        {
            Vector3 position = mEngineTransform.transform.position;
            Quaternion rotation = Quaternion.identity;

            if (attachToThisTransform != mEngineTransform && attachToThisTransform != null && position.y < 0)
            {
                position.y = 0;
            }

            if (false == mExplosionAndSmokeFXPool.TryGetValue(prefab, out FXInstance))
            {
                FXInstance = Instantiate(prefab, position, rotation) as GameObject;
                mExplosionAndSmokeFXPool.Add(prefab, FXInstance);
            }

            VFXLifeController vfxController = FXInstance.GetComponent<VFXLifeController>();
            vfxController.startFx(position, rotation, attachToThisTransform);
        }

        return FXInstance;
    }

    /// <summary>
    /// Handles the creation of the sparks when the bullets hit the target
    /// The razor sparks generator follows the sparks path with its child emitter object trail
    /// </summary>
    /// <param name="bulletTransform">current bullet transform</param>
    protected void spwanSparksFX(Transform bulletTransform)
    {
        if (mSparkFXInstance != null && mCurrentHealthPoints > 0)
        {
            VFXLifeController vfxController = mSparkFXInstance.GetComponent<VFXLifeController>();
            vfxController.startFx(bulletTransform.transform.position, bulletTransform.transform.rotation, this.transform);
        }
    }

    protected void letDieAllCurrentFx()
    {
        if (mCurrentSmokeFX != null)
        {
            VFXLifeController vfxController = mCurrentSmokeFX.GetComponent<VFXLifeController>();
            vfxController.liveYourOwnLife(true, true);
            mCurrentSmokeFX = null;
        }

        if (mCurrentExplosionFX != null)
        {
            VFXLifeController vfxController = mCurrentExplosionFX.GetComponent<VFXLifeController>();
            vfxController.liveYourOwnLife(false, false);
            mCurrentExplosionFX = null;
        }
    }
    #endregion
}
