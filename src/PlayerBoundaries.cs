using UnityEngine;

[System.Serializable]
public class PlayerBoundaries
{
    public float xMin = -45.0f, xMax = 45.0f;	// x boundaries
    public float zMin = -62.0f, zMax = 60.0f;	// z boundaries
    public float marginToStopPitchRoll = 1.25f; // boundary margin distance to stop roll and pitch angle changes

    public PlayerBoundaries()
    {
    }
}
