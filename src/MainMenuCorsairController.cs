/*
 * Loops a waiting maneuver on the menu plane, restarting it whenever a run ends, until
 * playBarrelAnim switches to a one-off barrel roll; once that roll stops playing,
 * IsBarrelAnimFinished becomes true and stays true.
 */
using UnityEngine;

public class MainMenuCorsairController : MonoBehaviour
{

    private FlyingObject mFlyingBehavior;

    private bool mIsBarrelAnimFinished;
    private bool mShouldPlayWaitAnim = true;

    public bool IsBarrelAnimFinished
    {
        get { return mIsBarrelAnimFinished; }
    }

    void Awake()
    {
        mFlyingBehavior = gameObject.GetComponent<FlyingObject>();
        mShouldPlayWaitAnim = true;
        mIsBarrelAnimFinished = false;
    }

    void Update()
    {
        if (mShouldPlayWaitAnim)
        {
            if (!mFlyingBehavior.IsPlayingManoeuvre)
            {
                mFlyingBehavior.startManoeuvre("AnimCoolFly", false, Quaternion.identity);
            }
        }
        else
        {
            if (!mFlyingBehavior.IsPlayingManoeuvre)
            {
                mIsBarrelAnimFinished = true;
            }
        }
    }

    public void playBarrelAnim()
    {
        mFlyingBehavior.stopManoeuvre();
        // Cleared before starting the roll so Update stops restarting the waiting maneuver and
        // instead watches for the roll's end.
        mShouldPlayWaitAnim = false;
        mFlyingBehavior.startManoeuvre("AnimBarrelRight", false, Quaternion.identity);
    }

}
