/*
 * Keeps a bullet's atlas UV corner in step with its height: BulletManager maps the current
 * altitude to a corner id, and only a changed id is pushed to every child AtlasUV.
 */
using UnityEngine;

public class AltitudeBullet : Bullet
{
    private AtlasUV[] mAtlasUV;
    private int mCurrentUVCornerId = -1;

    public void Awake()
    {
        mAtlasUV = GetComponentsInChildren<AtlasUV>();
    }

    public void Update()
    {
        int newCornerId = BulletManager.Instance.GetUVCornerIdFromHeight(bulletType, transform.position.y);

        if (newCornerId != mCurrentUVCornerId)
        {
            mCurrentUVCornerId = newCornerId;
            var newCorner = BulletManager.Instance.GetUVCorner(bulletType, newCornerId);
            foreach (AtlasUV a in mAtlasUV)
            {
                a.Corner = newCorner;
            }
        }
    }
}
