using UnityEngine;

[System.Serializable]
public class TakeOffParameters
{
    public float TakeOffAcceleration = 3.0f; // acceleration at takoff constant factor (m/s)
    public float RollingTimeBeforeTakeOff = 3.0f; // time before engine before take off (s)
    public float TakeOffElevationSpeed = 1.5f; // initial climb at constant factor (m/s)
    public float LandingDecceleration = 1.8f; // decceleration at landing constant factor (m/s)
    public float LandingElevationSpeed = 2.0f; // landing descent at constant factor (m/s)
}
