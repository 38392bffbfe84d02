/*
 * Shows and hides its own GameObject, optionally through Animator states, while tracking whether
 * it counts as enabled. Start decides once whether it may be shown, based on the HUD option and
 * the level difficulty. initEnableState sets the state without animation. showHide ignores
 * requests that match the current state. A hide with DisableAnim leaves the object active until
 * onDisableAnimFinished runs.
 */
using UnityEngine;

public class UIShowHide : MonoBehaviour {

	/// <summary>
	/// A value of -1 skips the difficulty check. Otherwise the object shows only when the level
	/// difficulty is at most this value, so 2 keeps it hidden at difficulty 3.
	/// </summary>
	public int MaxDifficultyToBeDisplayed = -1;
	public bool CheckDisplayHUDInOption;
	public string EnableAnim = string.Empty;
	public string DisableAnim = string.Empty;
	public bool ResetStateWhenAnimFinished;

	private bool mCanBeEnabled = true;
	private bool mIsEnabled;

	// Use this for initialization
	public void Start () {
		
		if(CheckDisplayHUDInOption) {
			GameObject lGameObject = GameObject.FindGameObjectWithTag("GameController");
			// If no GameController is found, the HUD option leaves mCanBeEnabled true.
			if(lGameObject != null) {
				GameController lGameController = lGameObject.GetComponent<GameController>(); 
				if(lGameController != null) {
					mCanBeEnabled = lGameController.IsHUDVisible;
				} else {
					mCanBeEnabled = true;
				}
			}
		}
		
		if(MaxDifficultyToBeDisplayed >= 0) {
			LevelController lLevelController = GameObject.Find("Level Controller").GetComponent<LevelController>();
            mCanBeEnabled = mCanBeEnabled && ! (lLevelController.DifficultyLevel > MaxDifficultyToBeDisplayed);
		}
	}
	
	public void initEnableState(bool enable) {
		mIsEnabled = enable;
		gameObject.SetActive(enable);
	}

	public void showHide(bool enable) {
		if(enable) {
			if(mIsEnabled) {
				return;
			}

			if(mCanBeEnabled) {
				mIsEnabled = true;
				gameObject.SetActive(true);
				if(EnableAnim != string.Empty) {
					Animator lAnimator = gameObject.GetComponent<Animator>();
					lAnimator.enabled = true;
					lAnimator.Play(EnableAnim);
				}
			} else {
				mIsEnabled = false;
				gameObject.SetActive(false);
			}
		} else {
			if(! mIsEnabled) {
				return;
			}

			mIsEnabled = false;
			if(DisableAnim != string.Empty) {
				Animator lAnimator = gameObject.GetComponent<Animator>();
				lAnimator.enabled = true;
				lAnimator.Play(DisableAnim);
			} else {
				gameObject.SetActive(false);
			}
		}
	}

	public void onDisableAnimFinished () {
		if(ResetStateWhenAnimFinished) {
			mIsEnabled = false;
		}
		// Deactivating at the end of the animation completes a hide that showHide started.
		gameObject.SetActive(false);
	}
}
