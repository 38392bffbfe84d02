/*
 * Serializable group of half-turn tuning values: height, screen-bottom distance, area size and
 * order delays.
 */
using UnityEngine;

[System.Serializable]
public class PlaneHalfTurnParameters
{
	public float MinHeightForHTDown = 15f;
	public float MinDistFromScreenBottom = 30f;
	public float HTAreaSize = 20f;
	public float OrderInitialDelay = 0.4f;
	public float OrderMaxAdditionnalDelay = 0.5f;
}
