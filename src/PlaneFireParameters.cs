/*
 * Serializable pair of firing limits: a dot-product threshold and altitude gap.
 */
using UnityEngine;

[System.Serializable]
public class PlaneFireParameters
{
	public float LimitDotProductToFire = 0.92f;
	public float DiffAltitudeForFiring = 4f;
}
