/*
 * Keeps a single instance alive across scene loads that owns player settings, high scores and the
 * ad counter. It stores all of these except the ad counter in a binary file, and turns touch or
 * volume-button input into an altitude value for the player. Awake keeps the first instance and
 * loads the file. Each later scene load finds the player and menu handler again, then saves if any
 * setter marked the data as changed. Update sends altitude input to the player when one exists,
 * and otherwise passes held volume buttons to the menu. AdManager reads ShouldDisplayAd and
 * NextAdCounter and writes NextAdCounter.
 */
using UnityEngine;
using System.IO;

[System.Serializable]
public class HighScoreReccord {
	public string name;
	public ulong score;
}

public class GameController : MonoBehaviour {

    public enum AltitudeControlInput
    {
        TOUCH_SCREEN = 0,
        TOUCH_SCREEN_INVERSED,
        VOLUME_BUTTON,
        VOLUME_BUTTON_INVERSED,
    }

	/// <summary>
	/// Holds the surviving GameObject, which Awake compares against later copies.
	/// </summary>
	static private GameObject sInstance = null;

    public UnityEngine.Audio.AudioMixer masterAudioMixer;

    public bool drawDebug = false;

    public float AltitudeInputChangeSpeed = 1.0f;

	[SerializeField]
	public HighScoreReccord[] HighScore;

    private bool mShouldPlayTheCredits;
    private float mDifficultyLevel;

    private float mMusicVolume = 0.87f;
    private float mSFXVolume = 1.0f;
    private float mControlSensitivity = 0.21f;
    private AltitudeControlInput mAltitudeInputMode = AltitudeControlInput.TOUCH_SCREEN_INVERSED;
    private bool mIsHUDVisible = true;
    private bool mShouldDisplayAd = true;

    private bool mShouldDisplayTutorial = true;

    private bool mIsCreditLevelCleared = false;
    private int mCreditLevelPlayedNumTimes = 0;

    /// <summary>
    /// saveData does not write this, so it starts at 0 on every launch.
    /// </summary>
    private int mNextAdCounter;
    
	private string mDataFileName;
	/// <summary>
	/// Set by most setters, by insertHighScore and by incrementCreditLevelPlayedNumTimes. It is
	/// cleared by saveData and by a complete loadData, and checked on each scene load.
	/// </summary>
	private bool mDoesNeedToSaveData = false;

	private PlayerController mPlayerController;
    private MainMenuController mMainMenuController;

    private float mVolumeUpInput = 0.0f;
    private float mVolumeDownInput = 0.0f;

    /// <summary>
    /// This is -1 for the inverted modes and +1 otherwise. The default of -1 matches the default
    /// mode, TOUCH_SCREEN_INVERSED.
    /// </summary>
    private float mAltitudeInputInverserModifier = -1;
    private float mCurrentAltitudeInput = 0.0f;

    private Vector2 mStartTouchPosition = Vector2.zero;

    /// <summary>
    /// Start sets this so that a drag of half the screen height maps to 1. Example: on a 1920 px
    /// tall screen the ratio is 1/960, so a 480 px drag gives 0.5 before the sign is applied.
    /// </summary>
    private float mRatioToNormalizeAltitudeTouch = 1f; // 1 / (Screen.height * 0.5f)

    public bool ShouldPlayTheCredits
    {
        get
        {
            return mShouldPlayTheCredits;
        }
        set
        {
            mShouldPlayTheCredits = value;
        }
    }

    public float DifficultyLevel
    {
        get
        {
            return mDifficultyLevel;
        }
        set
        {
            mDifficultyLevel = value;
            mDoesNeedToSaveData = true;
        }
    }

	/// <summary>
	/// Maps a 0..1 fraction to decibels on the exposed mixer parameter: 1 gives 0 dB, 0.5 gives -40
	/// dB and 0 gives -80 dB.
	/// </summary>
	private void setVolumeToMixer(string volumeName, float percentValue) {
		float maxVolume = 80.0f;
		float volume = maxVolume * (percentValue - 1.0f);
		
		masterAudioMixer.SetFloat(volumeName, volume);
	}

    public float MusicVolume {
        get { 
			return mMusicVolume;
        }
		set
		{
			mMusicVolume = value;
			mDoesNeedToSaveData = true;
			
			setVolumeToMixer("MusicVolume", value);
		}
    }
    
    public float SFXVolume {
		get { 
			return mSFXVolume;
        }
		set
        {
			mSFXVolume = value;
			mDoesNeedToSaveData = true;
			
			setVolumeToMixer("SFXVolume", value);
        }
    }

	public float ControlSensitivity {
		get { 
			return mControlSensitivity;
        }
		set 
		{ 
			mControlSensitivity = value;
			mDoesNeedToSaveData = true;
        }
    }

	public bool IsHUDVisible {
		get { 
			return mIsHUDVisible;
        }
		set {
			mIsHUDVisible = value;
			mDoesNeedToSaveData = true;
        }
	}
    
	public AltitudeControlInput AltitudeInputMode {		
		get {
			return mAltitudeInputMode;
        }		
		set {
            mAltitudeInputMode = value;
			mDoesNeedToSaveData = true;
			
            // Inverted modes flip the sign of touch drags and of volume-button directions.
            if(value == AltitudeControlInput.TOUCH_SCREEN_INVERSED || value == AltitudeControlInput.VOLUME_BUTTON_INVERSED) {
				mAltitudeInputInverserModifier = -1;
			} else {
				mAltitudeInputInverserModifier = 1;
			}
			
			// Tells the Android activity whether to deliver volume button events to the game. This
			// runs on every assignment, including the one in loadData.
			bool volumeButtonsIntercept = value == AltitudeControlInput.VOLUME_BUTTON || value == AltitudeControlInput.VOLUME_BUTTON_INVERSED;
			// Send the right volume Button state to the android OS
            AndroidJavaClass jc = new AndroidJavaClass("com.sylalio.corsair.CorsairUnityPlayerActivity");
			jc.CallStatic("setSendVolumeButtonEvents",  (volumeButtonsIntercept));
        }		
	}

    public bool ShouldDisplayTutorial {
        get
        {
            return mShouldDisplayTutorial;
        }
		set
        {
            mShouldDisplayTutorial = value;
			mDoesNeedToSaveData = true;
        }
    }

    public bool ShouldDisplayAd {
		get { 
			return mShouldDisplayAd;
        }
		set {
			mShouldDisplayAd = value;
			mDoesNeedToSaveData = true;
			
			// Every assignment sends an analytics event with the top ten scores, even when the
			// value is unchanged, so HighScore needs at least ten entries. loadData writes the
			// field directly, so loading sends no event.
			string eventName = "adDisabled";
			var eventParam = new System.Collections.Generic.Dictionary<string,object>();
			eventParam.Add("score1", HighScore[0].score);
			eventParam.Add("score2", HighScore[1].score);
			eventParam.Add("score3", HighScore[2].score);
			eventParam.Add("score4", HighScore[3].score);
			eventParam.Add("score5", HighScore[4].score);
			eventParam.Add("score6", HighScore[5].score);
			eventParam.Add("score7", HighScore[6].score);
			eventParam.Add("score8", HighScore[7].score);
			eventParam.Add("score9", HighScore[8].score);
			eventParam.Add("score10", HighScore[9].score);
			
			UnityEngine.Analytics.Analytics.CustomEvent(eventName, eventParam);
        }
		
    }

    public bool IsCreditLevelCleared {
        get
        {
            return mIsCreditLevelCleared;
        }
		set
        {
            mIsCreditLevelCleared = value;
			mDoesNeedToSaveData = true;
			
			// loadData also writes this field directly, so the event is sent only on assignments
			// made during play.
			string eventName = "creditCleared";
			var eventParam = new System.Collections.Generic.Dictionary<string,object>();
			eventParam.Add("creditPlayedTimes", mCreditLevelPlayedNumTimes);
			
			UnityEngine.Analytics.Analytics.CustomEvent(eventName, eventParam);
        }
    }   

    public int NextAdCounter {
        get { 
			return mNextAdCounter;
        }
		set {
			mNextAdCounter = value;
        }
    }

    /// <summary>
    /// This assumes HighScore is sorted from highest to lowest, as insertHighScore keeps it. An
    /// empty array would throw.
    /// </summary>
    public ulong LowestHighScore {
		get { 
			return HighScore[HighScore.Length -1].score;
        }
    }

	void Awake () {
		// Only the first instance survives scene loads, and a later copy destroys its own
		// GameObject. Settings are therefore loaded only once.
		if(sInstance == null)
		{
			DontDestroyOnLoad(gameObject);
			sInstance = gameObject;
			
			mDataFileName = Application.persistentDataPath + "/corsair.cfg";
			loadData ();
		}
		else if(gameObject != sInstance)
		{
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// References from the previous scene are gone, so they are found again. Pending changes are
	/// then written at the scene change.
	/// </summary>
	void OnLevelWasLoaded(int level) {
		initReferences();

		if(mDoesNeedToSaveData) {
			saveData();
		}
	}

	/// <summary>
	/// A reference is null when its object is absent. Update treats a missing player as being in
	/// the menu.
	/// </summary>
	private void initReferences() {
		GameObject lPlayerGameObject = GameObject.FindWithTag("Player");
		if(lPlayerGameObject != null) {
			mPlayerController = lPlayerGameObject.GetComponent<PlayerController>();
		} else {
			mPlayerController = null;
		}

		GameObject lMainMenuControllerGameObject = GameObject.Find("Event Handler");
		if(lMainMenuControllerGameObject != null) {
			mMainMenuController = lMainMenuControllerGameObject.GetComponent<MainMenuController>();
		} else {
			mMainMenuController = null;
		}
	}

	// Use this for initialization
	void Start () {
		mRatioToNormalizeAltitudeTouch = 1.0f / (Screen.height * 0.5f);

		initReferences();
	}
	
	// Update is called once per frame
	void Update () {
		if(mPlayerController != null) {
			computeAndSetAltitudeInput();
		} else {
			// In a scene without a player, onVolumeChange is called every frame a button is held,
			// with true for up and false for down.
			if(mVolumeUpInput > 0.0f) {
				mMainMenuController.onVolumeChange(true);
			}

			if(mVolumeDownInput > 0.0f) {
				mMainMenuController.onVolumeChange(false);
			}
		}
	}

	/// <summary>
	/// Counts plays of the credit level, marks the data for saving, and reports the count together
	/// with the easter-egg flag.
	/// </summary>
	public void incrementCreditLevelPlayedNumTimes(bool hasPlayerFoundEasterEgg) {
		mCreditLevelPlayedNumTimes ++;
		mDoesNeedToSaveData = true;
		
		string eventName = "creditPlayed";
		var eventParam = new System.Collections.Generic.Dictionary<string,object>();
		eventParam.Add("creditPlayedTimes", mCreditLevelPlayedNumTimes);
		eventParam.Add("hasPlayerFoundEasterEgg", hasPlayerFoundEasterEgg);
		
		UnityEngine.Analytics.Analytics.CustomEvent(eventName, eventParam);
	}

    private void computeAndSetAltitudeInput() {
		// In touch modes the input is the first finger's vertical offset from where it began, and
		// it drops to 0 as soon as no finger is down.
		if(mAltitudeInputMode == AltitudeControlInput.TOUCH_SCREEN || mAltitudeInputMode == AltitudeControlInput.TOUCH_SCREEN_INVERSED) {
			mCurrentAltitudeInput = 0.0f;
			if(Input.touchCount > 0) {
				Touch lTouch = Input.touches[0];
				if(lTouch.phase == TouchPhase.Began) {
					mStartTouchPosition = lTouch.position;
				}

				// Normalize to a -1 => +1 range
				mCurrentAltitudeInput = (lTouch.position.y - mStartTouchPosition.y ) * mAltitudeInputInverserModifier * mRatioToNormalizeAltitudeTouch;
			}
		} else {
			// Each held button adds plus or minus the modifier, so holding both gives 0.
			// MoveTowards changes the value by at most AltitudeInputChangeSpeed per second; at
			// speed 1, going from 0 to 1 takes one second.
			float lTargetInput = (mVolumeUpInput * mAltitudeInputInverserModifier) + (mVolumeDownInput * -mAltitudeInputInverserModifier);
			mCurrentAltitudeInput = Mathf.MoveTowards(mCurrentAltitudeInput, lTargetInput, AltitudeInputChangeSpeed * Time.deltaTime);
		}

		mPlayerController.onAltitudeInput(mCurrentAltitudeInput);
    }

	/// <summary>
	/// Walks up from the last row, moving each row down one place, until the score is not below the
	/// row above. The last row is always replaced, even by a lower score. Example: inserting 45
	/// into [50,40,30] first gives [50,40,40], then [50,45,40], and returns 1. Equal scores are
	/// placed above existing ones.
	/// </summary>
	public int insertHighScore (ulong score)
	{
		int insertionIndex = HighScore.Length - 1;
		int returnValue = insertionIndex;
		for(int i = insertionIndex;i >= 0; i--) {
			if(i < insertionIndex) {
				HighScore[i + 1].name = HighScore[i].name;
				HighScore[i + 1].score = HighScore[i].score;
			}

			if(i == 0 || score < HighScore[i-1].score) {
				HighScore[i].name = "> YOU <";
				HighScore[i].score = score;
				returnValue = i;
				break;
			}
		}
		
		mDoesNeedToSaveData = true;
		return returnValue;
	}

	/// <summary>
	/// There is no bounds check, so an index outside HighScore throws.
	/// </summary>
	public HighScoreReccord getHighScoreReccord (int index) {
		return HighScore [index];
	}

	/// <summary>
	/// Reads fields in exactly the order saveData writes them, so a change to one method must be
	/// matched in the other. The leading version int is read and ignored. Volumes and the input
	/// mode go through their setters so the mixer and Android side are updated, which sets the
	/// dirty flag; the flag is cleared at the end. The saved array length replaces the inspector's
	/// HighScore length.
	/// </summary>
	private void loadData () {	
		if(File.Exists(mDataFileName)) {
			FileStream lSaveFile = File.OpenRead(mDataFileName);
			BinaryReader lBinReader = new BinaryReader(lSaveFile);
			try {
				// Read data from file:
				// int version
				lBinReader.ReadInt32();
				mDifficultyLevel = lBinReader.ReadSingle();
				MusicVolume = lBinReader.ReadSingle();
				SFXVolume = lBinReader.ReadSingle();
				mControlSensitivity = lBinReader.ReadSingle();
				AltitudeInputMode = (AltitudeControlInput)lBinReader.ReadInt32();
				mIsHUDVisible = lBinReader.ReadBoolean();
				mShouldDisplayTutorial = lBinReader.ReadBoolean();
				mShouldDisplayAd = lBinReader.ReadBoolean();
				mIsCreditLevelCleared = lBinReader.ReadBoolean();
                mCreditLevelPlayedNumTimes = lBinReader.ReadInt32();

				int reccordLength = lBinReader.ReadInt32();
				HighScoreReccord[] lHighScore = new HighScoreReccord[reccordLength];
				for(int i = 0; i < reccordLength; i++) {
					lHighScore[i] = new HighScoreReccord();
					lHighScore[i].name = lBinReader.ReadString();
					lHighScore[i].score = lBinReader.ReadUInt64();
				}
				HighScore = lHighScore;
				
				mDoesNeedToSaveData = false;
			} catch(IOException) {
				// A truncated or damaged file: what was read stays, the rest keeps its default
			} finally {
				lBinReader.Close();
			}
		}
	}
	
	/// <summary>
	/// No real data to save here, encryption not required
	/// </summary>
	public void saveData () {
		// The layout is: int version 1, difficulty, music, SFX and sensitivity floats, the mode as
		// an int, four bools, the credit play count, the row count, then one length-prefixed
		// string and one ulong per row.
		FileStream lSaveFile = null;
		if(File.Exists(mDataFileName)) {
			lSaveFile = File.OpenWrite(mDataFileName);
		} else {
			lSaveFile = File.Create(mDataFileName);
		}
		
		BinaryWriter lBinWriter = new BinaryWriter(lSaveFile);
		
		// Add Version, for potential future data version changes
		lBinWriter.Write(1);
		lBinWriter.Write(mDifficultyLevel);

		lBinWriter.Write(mMusicVolume);
		lBinWriter.Write(mSFXVolume);
		lBinWriter.Write(mControlSensitivity);
		lBinWriter.Write((int)mAltitudeInputMode);
		lBinWriter.Write(mIsHUDVisible);

		lBinWriter.Write(mShouldDisplayTutorial);
		lBinWriter.Write(mShouldDisplayAd);
		lBinWriter.Write(mIsCreditLevelCleared);
        lBinWriter.Write(mCreditLevelPlayedNumTimes);

		lBinWriter.Write(HighScore.Length);
		foreach( HighScoreReccord reccord in HighScore) {
			lBinWriter.Write(reccord.name);
			lBinWriter.Write(reccord.score);
		}
		
		lBinWriter.Flush();
		lBinWriter.Close();
		mDoesNeedToSaveData = false;
	}

    /// <summary>
    /// These handlers only set flags that Update and computeAndSetAltitudeInput read. Their string
    /// parameter is unused.
    /// </summary>
    public void onButtonVolumeUpPressed(string parameter)
    {
        mVolumeUpInput = 1.0f;
    }

    public void onButtonVolumeUpReleased(string parameter)
    {
        mVolumeUpInput = 0.0f;
    }

    public void onButtonVolumeDownPressed(string parameter)
    {
        mVolumeDownInput = 1.0f;
    }

    public void onButtonVolumeDownReleased(string parameter)
    {
        mVolumeDownInput = 0.0f;
    }
}
