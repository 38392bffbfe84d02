using UnityEngine;

[System.Serializable]
public class PlaneEvadeChaseParameters
{
	/// <summary>
	/// This is the Z Distance from the player where we would like to evade
	/// </summary>
	public float MinDistanceToEvade = 19f;

	/// <summary>
	/// Plane would try to keep a safety altitude so they can avoid the risk of a collision
	/// </summary>
	public float SafetyAltitudeToAvoidCollision = 5f;

	/// <summary>
	/// Once our plane are out of the Distance, they must still chase a bit before returning into formation
	/// </summary>
	public float ChaseDistanceAfterEvadeDistance = 20f;

	/// <summary>
	/// One important part of evading is to chase when the player is not here anymore
	/// </summary>
	public float MinDistanceToBottomToStopChasing = 8f;

	/// <summary>
	/// Compared to the value of the dot product, we clamp the angle if needed
	/// </summary>
	public float MaxYawAngleWhenChasing = 5f;

	/// <summary>
	/// From the Distance in unit, we can determine the factor of flyStick
	/// </summary>
	public float MeterToFlyStickRatio = 0.1f;
}
