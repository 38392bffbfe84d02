/*
 * Shows and spins a propeller mesh: the renderer is enabled when alwaysVisible is set or the
 * object's world pitch exceeds minPitchToDisplay degrees either way, and while visible its local z
 * angle advances by rotationSpeed degrees per second.
 */
using UnityEngine;

public class PropellerAnimator : MonoBehaviour
{
	public bool alwaysVisible;
	public float minPitchToDisplay = 10f;
	private MeshRenderer mMeshRenderer;
	public float rotationSpeed = 3f;

	// Use this for initialization
	void Awake ()
	{
		mMeshRenderer = GetComponent<MeshRenderer>();
		mMeshRenderer.enabled = alwaysVisible;
	}
	
	// Update is called once per frame
	void Update ()
	{
		bool lIsVisible = alwaysVisible ? true : Mathf.Abs(Mathf.DeltaAngle(0, transform.rotation.eulerAngles.x)) > minPitchToDisplay;
		mMeshRenderer.enabled = lIsVisible;

		if (lIsVisible)
		{
			var euler = transform.localRotation.eulerAngles;
			transform.localRotation = Quaternion.Euler(euler.x, euler.y, euler.z + rotationSpeed * Time.deltaTime);
		}
	}
}
