using UnityEngine;

/// <summary>
/// Simple class that tells this bullet is allied or enemy.
/// Used for damage detection.
/// </summary>
public class Bullet : MonoBehaviour
{
    [System.Serializable]
    public enum BulletType
    {
        PLAYER,
        ZERO,
        AAGUN
    }
    public BulletType bulletType;

    public int bulletDamage = 1;
}
