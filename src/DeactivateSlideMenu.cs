/*
 * Hides the menu by deactivating its GameObject when the slide animation's end event calls
 * onSlideAnimationFinished.
 */
using UnityEngine;

/// <summary>
/// Quand le menu est invisible, il desactive le gameObject pour ne pas perturber les inputs.
/// </summary>
public class DeactivateSlideMenu : MonoBehaviour
{
	/// <summary>
	/// Parent called by an animation event at the end of the slide animation
	/// </summary>
	public void onSlideAnimationFinished()
	{
		gameObject.SetActive(false);
	}
}
