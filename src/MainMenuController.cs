/*
 * Runs the main menu. Awake finds scene objects by tag and hierarchy path, and Start copies the
 * GameController settings into the option widgets. A button click only plays a sound, starts an
 * animation and records the button. Update performs the real action (load scene 1, show an ad,
 * quit) once the matching animation has finished. Option widgets write straight into
 * GameController, which is saved when leaving the options panel.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using System.Collections.Generic;

public class MainMenuController : MonoBehaviour 
{
	public enum Button { NONE, PLAY, OPTIONS, CREDITS, EXIT, OPTIONS_BACK }

	public AudioClip buttonSound;
	public AudioClip sliderSound;
	public AudioClip checkboxSound;

	private GameController mGameController;
	private AdManager mAdManager;

	private GameObject mMainMenuPanel;
	private Animation mMainMenuAnimator;
	private Animation mOptionMenuAnimator;

	private UIShowHide mWatchAdText;
	private UIShowHide mLoadingText;

	private Slider mDifficultySlider;
	private Slider mMusicSlider;
	private Slider mSFXSlider;
	private Slider mSensitivitySlider;
	private Dropdown mAltitudeControlDropdown;
	private Toggle mShowHUDToggle;

	private AudioSource mAudioSource; 
	private MainMenuCorsairController mCorsairController;

	/// <summary>
	/// Acts as a one-click lock: onButtonClicked accepts a new button only while this is NONE, and
	/// Update resets it when the pending action runs.
	/// </summary>
	private Button mClickedButton = Button.NONE;


//--------------------- Initialization ------------------------------

	void Awake() 
	{
		// Every lookup here goes by tag or hierarchy path, so renaming or moving these scene
		// objects leaves a null reference in Awake.
		GameObject gameController = GameObject.FindGameObjectWithTag("GameController");
		mGameController = gameController.GetComponent<GameController>();
		mAdManager = gameController.GetComponent<AdManager>();

		mCorsairController = GameObject.Find("Corsair").GetComponent<MainMenuCorsairController>();

		mMainMenuPanel = GameObject.Find("UI/MainMenuPanel");
		mMainMenuAnimator = mMainMenuPanel.GetComponent<Animation>();
		mOptionMenuAnimator = GameObject.Find("UI/OptionMenuPanel").GetComponent<Animation>();

		mWatchAdText = GameObject.Find("UI/MainMenuPanel/WatchAd").GetComponent<UIShowHide>();
		mLoadingText = GameObject.Find("UI/Loading").GetComponent<UIShowHide>();

		mDifficultySlider = GameObject.Find("UI/OptionMenuPanel/DifficultySlider").GetComponent<Slider>();
		mMusicSlider = GameObject.Find("UI/OptionMenuPanel/MusicSlider").GetComponent<Slider>();
		mSFXSlider = GameObject.Find("UI/OptionMenuPanel/SFXSlider").GetComponent<Slider>();
		mSensitivitySlider = GameObject.Find("UI/OptionMenuPanel/SensitivitySlider").GetComponent<Slider>();
		mAltitudeControlDropdown = GameObject.Find("UI/OptionMenuPanel/AltitudeControl").GetComponent<Dropdown>();
		mShowHUDToggle = GameObject.Find("UI/OptionMenuPanel/ShowHUD").GetComponent<Toggle>();

		mAudioSource = gameObject.GetComponent<AudioSource>();
	}

	void Start() 
	{
		// The dropdown index is the integer value of the enum, so the dropdown's option order has
		// to follow the AltitudeControlInput order.
		mDifficultySlider.value = mGameController.DifficultyLevel;
		mMusicSlider.value = mGameController.MusicVolume;
		mSFXSlider.value = mGameController.SFXVolume;
		mSensitivitySlider.value = mGameController.ControlSensitivity;
		mAltitudeControlDropdown.value = (int)mGameController.AltitudeInputMode;
		mShowHUDToggle.isOn = mGameController.IsHUDVisible;

		mMainMenuAnimator.gameObject.SetActive(true);
		mOptionMenuAnimator.gameObject.SetActive(false);
		mMainMenuPanel.SetActive(true);

		// Both texts start hidden, then the watch-ad notice is shown only if AdManager reports
		// that an ad will display.
		mLoadingText.initEnableState(false);
		mWatchAdText.initEnableState(false);
		mWatchAdText.showHide(mAdManager.WillDisplayAd);

		Screen.sleepTimeout = SleepTimeout.SystemSetting;
	}


//--------------------- UPDATE ------------------------------

	void Update() 
	{
		// Cancel closes the options panel when it is open and otherwise quits the application.
		if (Input.GetButton("Cancel")) 
		{
			if (mOptionMenuAnimator.gameObject.activeSelf) 
				OnClickBack();
			else
				Application.Quit();
		}

		if (mClickedButton != Button.NONE && isButtonAnimFinished()) 
		{
			// The pending button is copied and cleared before acting, so clicks are accepted again
			// afterwards. OPTIONS and OPTIONS_BACK fall to default because their work was done at
			// click time and only the slide had to finish.
			Button buttonClicked = mClickedButton;
			mClickedButton = Button.NONE;

			switch (buttonClicked) 
			{
			case Button.PLAY:
				mMainMenuPanel.SetActive(false);
				mGameController.ShouldPlayTheCredits = false;
				//Either play a random ads if one is ready that could helps preload scene's asset or load the play scene
				if (!mAdManager.ShowRewardedAd(adFinishedNotification))
					Application.LoadLevel(1);
				break;
			case Button.CREDITS:
				mGameController.ShouldPlayTheCredits = true;
				Application.LoadLevel(1);
				break;
			case Button.EXIT:
				Application.Quit();	
				break;
			default:
				break;
			}
		}
	}
		
	private void adFinishedNotification()
	{
		Application.LoadLevel(1);
	}

	/// <summary>
	/// PLAY, CREDITS and EXIT wait for the Corsair barrel animation. Option transitions wait until
	/// the option panel animation stops, and NONE is ready at once.
	/// </summary>
	private bool isButtonAnimFinished() 
	{
		switch (mClickedButton) 
		{
		case Button.PLAY:
		case Button.CREDITS:
		case Button.EXIT:
			return mCorsairController.IsBarrelAnimFinished;
		case Button.OPTIONS:
		case Button.OPTIONS_BACK:
			return !mOptionMenuAnimator.isPlaying;
		default:
			return true;
		}
	}


//--------------------- SOUND ------------------------------

	private void playSound(AudioClip clip, bool cancelPreviousSound) 
	{
		// With cancelPreviousSound false, a clip plays only if nothing else is playing, so
		// dragging a slider across many values does not restart the sound at every step.
		if (cancelPreviousSound || !mAudioSource.isPlaying) 
		{
			mAudioSource.Stop();
			mAudioSource.clip = clip;
			mAudioSource.Play();
		}
	}

//--------------------- EVENTS ------------------------------

	public void onVolumeChange(bool isUp) 
	{
		// The first volume press opens the options panel. Later presses step the music slider by
		// 0.1 once the slide has finished (0.5 becomes 0.6), and no step is taken when the value
		// already sits at the limit.
		if (!mOptionMenuAnimator.gameObject.activeSelf) 
			OnClickOptions();
		else 
		{
			if (isButtonAnimFinished()) 
			{
				Slider slider = mOptionMenuAnimator.transform.Find("MusicSlider").GetComponent<Slider>();
				if (isUp) 
				{
					if (slider.value < slider.maxValue) 
						slider.value += 0.1f;
				} 
				else 
				{
					if (slider.value > slider.minValue) 
						slider.value -= 0.1f;
				}
			}
		}
	}

	private void onButtonClicked(Button button) 
	{
		if (mClickedButton == Button.NONE)
		{
			playSound(buttonSound, true);
			mClickedButton = button;

			if (mClickedButton == Button.OPTIONS) 
			{
				mMainMenuAnimator.Play("MainMenuSlideOutAnim");
				mOptionMenuAnimator.gameObject.SetActive(true);
				mOptionMenuAnimator.Play("OptionMenuSlideInAnim");
			} else if (mClickedButton == Button.OPTIONS_BACK) 
			{
				// On the way back, the main panel is reactivated and the watch-ad notice is hidden
				// again, then shown only if an ad will display. The current settings are then sent
				// as an analytics event.
				mMainMenuAnimator.gameObject.SetActive(true);
				mMainMenuAnimator.Play("MainMenuSlideInAnim");
				mOptionMenuAnimator.Play("OptionMenuSlideOutAnim");
				mWatchAdText.initEnableState(false);
				mWatchAdText.showHide(mAdManager.WillDisplayAd);

				string eventName = "options";
				Dictionary<string, object> eventParam = new Dictionary<string, object>();
				eventParam.Add( "diffiuclty", mGameController.DifficultyLevel);
				eventParam.Add( "musicVolume", mGameController.MusicVolume);
				eventParam.Add( "soundVolume", mGameController.SFXVolume);
				eventParam.Add( "sensitivity", mGameController.ControlSensitivity);
				eventParam.Add("altitudeInput", mGameController.AltitudeInputMode.ToString());
				eventParam.Add("showHud", mGameController.IsHUDVisible);
				Analytics.CustomEvent(eventName, eventParam);
			}
			else if (mClickedButton == Button.EXIT)
			{
				string eventName = "exit";
				Dictionary<string, object> eventParam = new Dictionary<string, object>();
				// Time.time is the number of seconds since startup, sent as the played time.
				eventParam.Add( "playedTime", Time.time);
				Analytics.CustomEvent(eventName, eventParam);
              
				mCorsairController.playBarrelAnim();
			} else 
			{
				// PLAY and CREDITS reach this branch: the loading text appears while the barrel
				// animation plays, and Update loads the scene after it ends.
				mLoadingText.showHide(true);
				mCorsairController.playBarrelAnim();
			}
		}
	}

	public void OnClickPlay() 
	{
		onButtonClicked(Button.PLAY);
	}

	public void OnClickOptions() 
	{
		onButtonClicked(Button.OPTIONS);
	}

	public void OnClickCredits() 
	{
		onButtonClicked(Button.CREDITS);
	}
		
	public void OnClickExit() 
	{	
		onButtonClicked(Button.EXIT);
	}

	public void OnClickBack() 
	{
		onButtonClicked(Button.OPTIONS_BACK);
		// Settings changed by the widgets below live only in GameController until this save.
		mGameController.saveData();
	}

	public void OnDifficultySliderChange() 
	{
		playSound(sliderSound, false);
		mGameController.DifficultyLevel = mDifficultySlider.value;
	}

	public void OnMusicSliderChange() 
	{
		playSound(sliderSound, false);
		mGameController.MusicVolume = mMusicSlider.value;
	}

	public void OnSoundSliderChange() 
	{
		playSound(sliderSound, false);
		mGameController.SFXVolume = mSFXSlider.value;
	}

	public void OnSensitivitySliderChange() 
	{
		playSound(sliderSound, false);
		mGameController.ControlSensitivity = mSensitivitySlider.value;
	}

	public void OnAltitudeInputChange() 
	{
		playSound(checkboxSound, true);
		mGameController.AltitudeInputMode =(GameController.AltitudeControlInput)mAltitudeControlDropdown.value;
	}

	public void OnShowHUDChange() 
	{
		playSound(checkboxSound, true);
		mGameController.IsHUDVisible = mShowHUDToggle.isOn;
	}
}
