using UnityEngine;

[System.Serializable]
public class PlaneFormationParameters
{
	/// <summary>
	/// Distance for the plane to keep from their leader, walking unit (x) not screen unit size (height/width)
	/// </summary>
	public Vector3[] DistanceToLeader;
}
