using UnityEngine;

[System.Serializable]
public class PlaneMoveParameters
{
    public Vector3 Speed; //  horizontal max speed m/s
    public float rollSpeed; // speed multiplier for the plane roll angle
    public float maxRollAngle = 70.0f;  // maximum roll angle in degrees
    public float pitchSpeedDown = 0.5f; // speed multiplier for the plane pitch angle when going up
    public float pitchSpeedUp = 0.4f    ; // speed multiplier for the plane pitch angle when going down
    public float inputYawChangeSpeed = 20.0f; // speed multiplier for the plane yaw angle
    public float inputTranslationChangeSpeed = 2.0f; // change smoothness of horizontal translation
}
