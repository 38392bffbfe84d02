/*
 * Plain serializable container for per-level tuning values, edited in the Unity inspector.
 */
using UnityEngine;

[System.Serializable]
public class LevelDifficultySettings {
    public bool shouldStopSpawningWhenAirportArrive = false;
    public float LevelDuration = 120.0f;
    public int pointForSkipLanding = 100;
    public float seaProbability = 0.5f;
    public float clearingProbability = 0.2f;
}
