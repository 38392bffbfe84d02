/*
 * Runs one play session of a scrolling bomber game as a per-frame state machine. Awake gathers the
 * player, managers, boundary and every HUD element, and Start picks either the credit level or
 * level 1. Each frame Update calls the handler for the current State. Game levels go take-off,
 * optional tutorial, flying, airport approach, then landing or skipping, and loop to the next
 * level at a higher difficulty; death leads to game over, the high-score table and a reload of
 * scene 0. The state timers, the accuracy-notification status and the HUD visibility flag are
 * shared across these handlers, and several handlers wait on values that another one sets.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Analytics;

public class LevelController : MonoBehaviour
{
	/// <summary>
	/// Number of rows in the high-score table; it sizes mAllHighScoreTexts and is also used as a
	/// "no row" value for mPlayerRank.
	/// </summary>
	private const int                 HIGH_SCORE_COUNT          = 10;

	/// <summary>
	/// Per-difficulty settings, indexed by mDifficultyLevel, which is kept between 0 and Length -
	/// 1.
	/// </summary>
	public LevelDifficultySettings[]  LevelDifficulty           = null;
	public LocalizedTexts             messages                  = null;

	private GameController            mGameController           = null;

	private PlayerController          mPlayerController         = null;
	private DammageController         mPlayerDamageController   = null;
	private BombRack                  mPlayerBombRack           = null;

	private SquadronManager           mSquadronManager          = null;
	private TerrainManager            mTerrainManager           = null;
	private GameBoundary              mBoundary                 = null;
	
	private State                     mCurrentState             = State.WAIT_FOR_TAKE_OFF;
	private int                       mLevelNumber              = 1;
	private int                       mDifficultyLevel          = 0;
	private float                     mStateStartTime           = 0.0f;
	private float                     mStateFinishTime          = 0.0f;
	private float                     mLevelFinishTime          = 0.0f;
	
	/// <summary>
	/// Row index returned by insertHighScore; it starts at HIGH_SCORE_COUNT so that no displayed
	/// row matches until a score is inserted.
	/// </summary>
	private int                       mPlayerRank               = HIGH_SCORE_COUNT;

	private Vector3                   mPlayerStartPosition      = Vector3.zero;

	private float                     mCurrentPlayerAccuracy    = 0.0f;
	private float                     mTargetPlayerAccuracy     = 0.0f;
	
	public float                      waitTimeBeforeUnloadCredits = 2.0f;
	public float                      waitTimeBeforeUnloadCreditsWhenCleared = 2.0f;
	
	public float                      DisplayAccuracyPointPerSecond   = 50.0f;
	public float                      MoveDistanceToClearTutorial     = 20.0f;
	public float                      MoveAltitudeToClearTutorial     = 20.0f;

	private PlayerAccuracyStatus      mPlayerAccuracyDisplayStatus    = PlayerAccuracyStatus.NOT_DISPLAYED_YET;

	private int                       mCurrentRankDisplayed         = 0;
	/// <summary>
	/// Starts at -1, which no bomb count can equal, so the first OnGUI call always draws the bomb
	/// icons.
	/// </summary>
	private int                       mCurrentBombNumDisplayedInHUD = -1;
	
	private bool                      mHasPlayerFoundEasterEggInCreditLevel = false;


	/// <summary>
	/// Index into LevelDifficulty that the squadron manager receives on each level init.
	/// </summary>
	public int DifficultyLevel
	{
		get { return mDifficultyLevel; }
	}


	/// <summary>
	/// Read from the current difficulty entry, so the value changes when initFollowingGameLevel
	/// raises the difficulty.
	/// </summary>
	public float SeaGenerationProbability
	{
		get { return LevelDifficulty[mDifficultyLevel].seaProbability; }
	}


	public float ClearingGenerationProbability
	{
		get { return LevelDifficulty[mDifficultyLevel].clearingProbability; }
	}


	/// <summary>
	/// Resolves every reference that the state handlers use. The GameController may be missing, and
	/// the code checks for that throughout, but the Boundary, the Player and the HUD children are
	/// dereferenced directly. Difficulty is computed last because it reads mGameController.
	/// </summary>
	private void Awake()
	{
		// ---
		GameObject gameControllerObject = GameObject.FindGameObjectWithTag("GameController");
		if(gameControllerObject != null)
		{
			mGameController = gameControllerObject.GetComponent<GameController>();
		}
		
		// ---
		mBoundary = GameObject.FindWithTag("Boundary").GetComponent<GameBoundary>();
	
		// ---
		GameObject playerObject = GameObject.FindWithTag ("Player");
		mPlayerController       = playerObject.GetComponent<PlayerController> ();
		mPlayerDamageController = playerObject.GetComponent<DammageController> ();
		mPlayerBombRack         = playerObject.GetComponent<BombRack> ();
		
		// ---
		mSquadronManager = gameObject.GetComponent<SquadronManager> ();
		mTerrainManager  = gameObject.GetComponent<TerrainManager> ();

		// --- HUD
		GameObject hudObject  = GameObject.Find("HUD");
		
		mScoreText            = hudObject.transform.Find("Score Background/Score")                  .GetComponent<Text>();
		mLifeSlider           = hudObject.transform.Find("Life Slider")                             .GetComponent<Slider>();
		mProgressionSlider    = hudObject.transform.Find("Progression Slider")                      .GetComponent<Slider>();
		
		// Bomb icons are collected in child order, and OnGUI shows the first CurrentBombCount of
		// them.
		Transform bombsTransform = hudObject.transform.FindChild("Bombs");
		int bombImageCount = bombsTransform.childCount;
		mBombImages = new GameObject[bombImageCount];
		for(int i=0; i<bombImageCount; ++i)
		{
			mBombImages[i] = bombsTransform.GetChild(i).gameObject;
		}
		
		mTapToTakeOffText     = hudObject.transform.Find("TopHint/TapToTakeOff")                    .GetComponent<Text>();
		mLevelNumberText      = hudObject.transform.Find("TopHint/LevelNumber")                     .GetComponent<Text>();
		mTutorialHintText     = hudObject.transform.Find("TopHint/TutorialHint")                    .GetComponent<Text>();
		mLandToRepairText     = hudObject.transform.Find("TopHint/LandToRepair")                    .GetComponent<Text>();
		mShortLandingText     = hudObject.transform.Find("TopHint/ShortLanding")                    .GetComponent<Text>();
		mGameOverText         = hudObject.transform.Find("TopHint/GameOver")                        .GetComponent<Text>();
		mTapToContinueText    = hudObject.transform.Find("TopHint/TapToContinue")                   .GetComponent<Text>();

		mGoodNotifLeft        = hudObject.transform.Find("SlideNotification/GoodNotifLeft")         .GetComponent<Text>();
		mGoodNotifRight       = hudObject.transform.Find("SlideNotification/GoodNotifRight")        .GetComponent<Text>();
		mBadNotifLeft         = hudObject.transform.Find("SlideNotification/BadNotifLeft")          .GetComponent<Text>();
		mBadNotifRight        = hudObject.transform.Find("SlideNotification/BadNotifRight")         .GetComponent<Text>();
		
		mHighScoreText        = hudObject.transform.Find("HighScore/HighScore")                     .GetComponent<Text>();
		mTapToContinueHighScoreText = hudObject.transform.Find("HighScore/TapToContinue")          .GetComponent<Text>();
		
		// Rows are found by name, Score0 through Score9, and index i matches the rank index used
		// by the high-score display.
		for(int i=0; i<HIGH_SCORE_COUNT; ++i)
		{
			mAllHighScoreTexts[i] = hudObject.transform.Find("HighScore/Score" + i)                 .GetComponent<Text>();
		}
		
		computeStartingDifficultyLevel();
	}




	/// <summary>
	/// With no GameController, the scene always starts as a normal game at level 1.
	/// </summary>
	private void Start()
	{
		if(mGameController != null)
		{
			if(mGameController.ShouldPlayTheCredits)
			{
				initCreditLevel();
			}
			else
			{
				initFirstGameLevel();
			}
		}
		else
		{
			initFirstGameLevel();
		}
	}
	
	/// <summary>
	/// Scales the controller's difficulty value to an index. For example, 0.5 with four settings
	/// gives (int)(2.0) = 2, and 1.0 gives 4, which is clamped to 3. Without a controller the
	/// easiest entry, 0, is used.
	/// </summary>
	private void computeStartingDifficultyLevel()
	{
		if(mGameController != null)
		{
			mDifficultyLevel = (int)(mGameController.DifficultyLevel * LevelDifficulty.Length);
			if(mDifficultyLevel >= LevelDifficulty.Length)
			{
				mDifficultyLevel = LevelDifficulty.Length - 1;
			}
		}
		else
		{
			mDifficultyLevel = 0;
		}
	}
	
	private bool mIsHUDVisible = false;

	// ---
	private void initAllHUDElement(bool enableLife)
	{
		enableUIElement(mScoreText, true, true);
		enableUIElement(mLifeSlider, enableLife, true);
		
		enableUIElement(mProgressionSlider, false, true);
		
		enableUIElement(mTapToTakeOffText, false, true);
		enableUIElement(mLevelNumberText, false, true);
		enableUIElement(mTutorialHintText, false, true);
		enableUIElement(mLandToRepairText, false, true);
		enableUIElement(mShortLandingText, false, true);
		enableUIElement(mGameOverText, false, true);
		enableUIElement(mTapToContinueText, false, true);
		
		enableUIElement(mGoodNotifLeft, false, true);
		enableUIElement(mGoodNotifRight, false, true);
		enableUIElement(mBadNotifLeft, false, true);
		enableUIElement(mBadNotifRight, false, true);
		
		enableUIElement(mHighScoreText, false, true);
		enableUIElement(mTapToContinueHighScoreText, false, true);
		
		for(int i=0; i<HIGH_SCORE_COUNT; ++i)
		{
			enableUIElement(mAllHighScoreTexts[i], false, true);
		}
	}
	
	
	
	
	/// <summary>
	/// Only the three tutorial states set text; any other state leaves the hint unchanged. For the
	/// altitude step the wording follows the controller's altitude input mode, so this needs a
	/// non-null mGameController. updateTakingOff only enters the tutorial when one exists.
	/// </summary>
	private void setTutorialText(State tutorialState)
	{
		switch(tutorialState)
		{
			case State.TUTORIAL_MOVE:
				mTutorialHintText.text = messages.getText(LocalizedTexts.NotificationsID.TUTORIAL_MOVE);
				break;
			
			case State.TUTORIAL_ALTITUDE:
				switch(mGameController.AltitudeInputMode)
				{
					case GameController.AltitudeControlInput.TOUCH_SCREEN:
						mTutorialHintText.text = messages.getText(LocalizedTexts.NotificationsID.TUTORIAL_SLIDE_UP);
						break;
					
					case GameController.AltitudeControlInput.TOUCH_SCREEN_INVERSED:
						mTutorialHintText.text = messages.getText(LocalizedTexts.NotificationsID.TUTORIAL_SLIDE_DOWN);
						break;
						
					default:
						mTutorialHintText.text = messages.getText(LocalizedTexts.NotificationsID.TUTORIAL_USE_VOLUME_BUTTON);
						break;
				}
				break;
		
			case State.TUTORIAL_DROP_BOMB:
				mTutorialHintText.text = messages.getText(LocalizedTexts.NotificationsID.TUTORIAL_DROP_BOMB);
				break;
		}
	}
	
	
	
	// ---
	private void initCreditLevel()
	{
		// Credit level: no HUD apart from the score, difficulty 0, and float.MaxValue in
		// mStateFinishTime as a marker that no end time has been chosen yet.
		mCurrentState = State.FLYING_WITH_CREDITS;
		mStateFinishTime = float.MaxValue;
		mIsHUDVisible = false;
		mDifficultyLevel = 0;

		initAllHUDElement(false);
		
		// -1 is the value of SleepTimeout.NeverSleep.
		Screen.sleepTimeout = -1;
		
		mTerrainManager.initTerrain(false);
		mTerrainManager.startMoving(0.0f);
		mSquadronManager.initLevel(SquadronManager.LevelType.CREDIT, mDifficultyLevel);
		mSquadronManager.startSpawn();
		// The player starts in the air at height 25 here, unlike the game level, which uses the
		// terrain's starting position.
		mPlayerController.init(new Vector3(0, 25, 0), true);
	}
	
	
	// ---
	private void initFirstGameLevel()
	{
		// Resets the level counter and waits for a tap. HUD visibility comes from the controller's
		// setting, and defaults to shown without a controller.
		mCurrentState = State.WAIT_FOR_TAKE_OFF;
		mLevelNumber = 1;
		
		if(mGameController != null)
		{
			mIsHUDVisible = mGameController.IsHUDVisible;
		}
		else
		{
			mIsHUDVisible = true;
		}

		initAllHUDElement(mIsHUDVisible);
		
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
		mPlayerAccuracyDisplayStatus = PlayerAccuracyStatus.NOT_DISPLAYED_YET;
		
		mTerrainManager.initTerrain(true);
		mSquadronManager.initLevel(SquadronManager.LevelType.GAME, mDifficultyLevel);
		mPlayerController.init(mTerrainManager.PlayerStartingPosition, false);
		
		// Runs a full garbage collection during setup, before the player takes off.
		System.GC.Collect();
	}
	
	
	// ---
	private void initFollowingGameLevel()
	{
		// Resets the HUD and raises the difficulty by one step, capped at the last entry. Terrain
		// and player are not re-initialised, so play continues from where the previous level
		// ended.
		initAllHUDElement(mIsHUDVisible);

		if(mDifficultyLevel < LevelDifficulty.Length - 1)
		{
			mDifficultyLevel ++;
		}
		
		mSquadronManager.initLevel(SquadronManager.LevelType.GAME, mDifficultyLevel);
		
		mLevelNumber++;
		mLevelNumberText.text = "Level " + mLevelNumber;
		enableUIElement(mLevelNumberText, true);
	}
	
	// ---
	private void unloadLevel()
	{
		// Before reloading scene 0, a credit run is counted, passing whether the player fired
		// during it.
		if(mGameController != null && mGameController.ShouldPlayTheCredits)
		{
			mGameController.incrementCreditLevelPlayedNumTimes(mHasPlayerFoundEasterEggInCreditLevel);
		}
		Application.LoadLevel(0);
	}
	

		
	// ---
	private void Update()
	{
		// The Cancel button leaves the level from any state.
		if(Input.GetButton("Cancel"))
		{
			unloadLevel();
        }
		
		switch(mCurrentState)
		{
			case State.WAIT_FOR_TAKE_OFF:
				updateWaitForTakeOff();
				break;
			
			case State.TAKING_OFF:
				updateTakingOff();
				break;
			
			case State.TUTORIAL_MOVE:
				updateTutorialMove();
				break;
			
			case State.TUTORIAL_ALTITUDE:
				updateTutorialAltitude();
				break;
				
			case State.TUTORIAL_DROP_BOMB:
				updateTutorialDropBomb();
				break;
			
			case State.FLYING:
				updateFlying();
				break;
			
			case State.WAIT_FOR_LANDING:
				updateWaitForLanding();
				break;
			
			case State.LANDING:
				updateLanding();
				break;
			
			case State.PLAYER_HAS_LANDED:
				updatePlayerHasLanded();
				break;
			
			case State.PLAYER_DESTROYED:
				updatePlayerDestroyed();
				break;
			
			case State.HIGH_SCORE:
				updateHighScore();
				break;
			
			case State.FLYING_WITH_CREDITS:
				updateFlyingWithCredits();
				break;
		}
	}
	
	/// <summary>
	/// Refreshes HUD values. The score updates even when the HUD is hidden; the sliders and bomb
	/// icons update only when it is visible.
	/// </summary>
	private void OnGUI()
	{
		mScoreText.text = mPlayerController.Score.ToString();

		if(mIsHUDVisible)
		{
			if(mCurrentState == State.FLYING || mCurrentState == State.WAIT_FOR_LANDING)
			{
				// Progress spans the level duration plus the airport's travel time. For example,
				// with duration 60, airport time 10 and a level finishing at t=100, at t=65
				// timeLeft is 35/70 = 0.5, so the slider shows 0.5.
				float totalTime = LevelDifficulty[mDifficultyLevel].LevelDuration + mTerrainManager.TimeForAiportToArriveInCenter;
				float timeLeft  = (mLevelFinishTime - Time.time) / totalTime;
				mProgressionSlider.value = 1.0f - Mathf.Clamp01(timeLeft);
			}
			
			mLifeSlider.value = mPlayerDamageController.LifePercentage;
			
			// At zero life the fill area is deactivated so no sliver of fill remains visible.
			if(mLifeSlider.value == 0)
			{
				mLifeSlider.transform.Find ("Fill Area").gameObject.SetActive(false);
			}
			
			int currentBombCount = mPlayerBombRack.CurrentBombCount;
			// Icons are toggled only when the count changes; icon i is active when i < count.
			if(currentBombCount != mCurrentBombNumDisplayedInHUD)
			{
				mCurrentBombNumDisplayedInHUD = currentBombCount;
				for(int i=0; i<mBombImages.Length; ++i)
				{
					mBombImages[i].gameObject.SetActive (i < mCurrentBombNumDisplayedInHUD);
				}
			}
		}
	}
	
	/// <summary>
	/// Shows or hides a HUD element through its UIShowHide component. With initState true the state
	/// is applied through initEnableState, otherwise through showHide. The score text is handled
	/// through its parent, the score background, so both are shown or hidden together.
	/// </summary>
	private void enableUIElement(MonoBehaviour uiElement, bool enable, bool initState)
	{
		GameObject go = uiElement.gameObject;
		
		if(uiElement == mScoreText)
		{
			go = mScoreText.transform.parent.gameObject;
		}

		if(initState)
		{
			go.GetComponent<UIShowHide>().initEnableState(enable);
		}
		else
		{
			go.GetComponent<UIShowHide>().showHide(enable);
		}
	}
	
	private void enableUIElement(MonoBehaviour uiElement, bool enable)
	{
		enableUIElement(uiElement, enable, false);
	}
	
	
	/// <summary>
	/// True only when the first touch reports a tap count above zero; with no touches it is false.
	/// </summary>
	private bool hasPlayerTap()
	{
		return Input.touchCount > 0 && Input.GetTouch (0).tapCount > 0;
	}


	/// <summary>
	/// Called at the end of each gameplay handler. On death it stops the music, sends a "gameOver"
	/// analytics event with score, level and difficulty, and switches to PLAYER_DESTROYED. The
	/// destroyed, high-score and credit handlers don't call it, so the event is sent once per
	/// death.
	/// </summary>
	private void checkIfPlayerIsDestroyedAndSwitchState()
	{
		if(!mPlayerController.IsAlive)
		{
			AudioSource		source		= GameObject.FindWithTag("BackgroundMusic").GetComponent<AudioSource> ();
			source . Stop();
			
			string			triggerName = "gameOver";
			Dictionary<string, object>
							paramsMap	= new Dictionary<string, object>();
							paramsMap. Add("score", mPlayerController.Score);
							paramsMap. Add("level", mLevelNumber);
							paramsMap. Add("difficulty", mDifficultyLevel);

			Analytics 		. CustomEvent(triggerName, paramsMap);
			
			mCurrentState = State.PLAYER_DESTROYED;
		}
	}
	
	private void updateWaitForTakeOff()
	{
		enableUIElement(mTapToTakeOffText, true);
		
		if(hasPlayerTap())
		{
			enableUIElement(mTapToTakeOffText, false);
			mPlayerController.goForTakeOff();
			// The screen is kept awake from take-off until the level ends or the game is over.
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
			mCurrentState = State.TAKING_OFF;
		}

		checkIfPlayerIsDestroyedAndSwitchState();
	}
	
	
	
	/// <summary>
	/// Once the player can face enemies, the tutorial runs only on level 1 when the controller asks
	/// for it; otherwise spawning starts at once.
	/// </summary>
	private void updateTakingOff()
	{
		if(mPlayerController.IsReadyToTakeEnnemies)
		{
			if(mLevelNumber == 1 && mGameController != null && mGameController.ShouldDisplayTutorial)
			{
				setTutorialText(State.TUTORIAL_MOVE);
				enableUIElement(mTutorialHintText, true);
				
				// Records the start position used by both the move and altitude tutorial
				// thresholds. Bombs stay locked until the altitude step is cleared.
				mPlayerStartPosition = mPlayerController.transform.position;
				mPlayerController.LockBombDrop(true);
				mCurrentState = State.TUTORIAL_MOVE;
			}
			else
			{
				initFlying();
			}
		}
		
		checkIfPlayerIsDestroyedAndSwitchState();
	}
	
	// ---
	private void updateTutorialMove()
	{
		enableUIElement(mTutorialHintText, true);
		
		Vector3 playerMovement = mPlayerStartPosition - mPlayerController.transform.position;
		// The move step clears when x or z moves more than MoveDistanceToClearTutorial from the
		// recorded start, in either direction.
		if(Mathf.Abs(playerMovement.x) > MoveDistanceToClearTutorial || Mathf.Abs(playerMovement.z) > MoveDistanceToClearTutorial)
		{
			// Hides the hint instantly through initEnableState before giving it the next text and
			// showing it again.
			enableUIElement(mTutorialHintText, false, true);
			
			setTutorialText(State.TUTORIAL_ALTITUDE);
			enableUIElement(mTutorialHintText, true);
			
			mStateFinishTime = float.MaxValue;
			mCurrentState = State.TUTORIAL_ALTITUDE;
		}

		checkIfPlayerIsDestroyedAndSwitchState();
	}
	
	// ---
	private void updateTutorialAltitude()
	{
		enableUIElement(mTutorialHintText, true);
		
		// Only the vertical distance from the recorded start counts here.
		if(Mathf.Abs(mPlayerStartPosition.y - mPlayerController.transform.position.y) > MoveAltitudeToClearTutorial)
		{
			enableUIElement(mTutorialHintText, false, true);

			setTutorialText(State.TUTORIAL_DROP_BOMB);
			enableUIElement(mTutorialHintText, true);

			mPlayerController.LockBombDrop(false);
			mStateFinishTime = float.MaxValue;
			mCurrentState = State.TUTORIAL_DROP_BOMB;
		}

		checkIfPlayerIsDestroyedAndSwitchState();
	}
	
	// ---
	private void updateTutorialDropBomb()
	{
		// float.MaxValue marks the first phase, which waits for a bomb to be dropped. A finite
		// value marks the three-second pause after success, and once that pause ends flying
		// begins.
		if(mStateFinishTime == float.MaxValue)
		{
			enableUIElement(mTutorialHintText, true);
			
			// A bomb count below the rack size means at least one bomb was dropped; the rack is
			// refilled so play starts fully armed.
			if(mPlayerBombRack.CurrentBombCount < mPlayerBombRack.bombCount)
			{
				mPlayerBombRack.rearm();

				enableUIElement(mTutorialHintText, false);
			
				mGoodNotifLeft.text  = messages.getText(LocalizedTexts.NotificationsID.TUTORIAL_COMPLETE);
				mGoodNotifRight.text = messages.getText(LocalizedTexts.NotificationsID.GOOD_HUNT);
				enableUIElement(mGoodNotifLeft, true);
				enableUIElement(mGoodNotifRight, true);
				
				if(mGameController != null)
				{
					mGameController.ShouldDisplayTutorial = false;
				}
				
				mStateFinishTime = Time.time + 3.0f;
			}
		}
		else if(Time.time > mStateFinishTime)
		{
			initFlying();
		}

		checkIfPlayerIsDestroyedAndSwitchState();
	}

	// ---
	private void initFlying()
	{
		mSquadronManager.startSpawn();
		mStateFinishTime = Time.time + LevelDifficulty[mDifficultyLevel].LevelDuration;
		mLevelFinishTime = mStateFinishTime + mTerrainManager.TimeForAiportToArriveInCenter;
		
		enableUIElement(mProgressionSlider, mIsHUDVisible);
		mCurrentState = State.FLYING;
	}
	
	// ---
	private void updateFlying()
	{
		// Passing true resets the accuracy status to NOT_DISPLAYED_YET once the notification ends,
		// so it can be shown again after the next level.
		updatePlayerStatisticsNotification(true);
		
		if(Time.time > mStateFinishTime)
		{
			mTerrainManager.startGeneratingAnAirport();
			
			if(LevelDifficulty[mDifficultyLevel].shouldStopSpawningWhenAirportArrive)
			{
				mSquadronManager.stopSpawn();
			}
			
			// mStateStartTime marks when the airport began, used for the landing hint.
			// mStateFinishTime becomes the time the airport reaches the bottom of the screen.
			mStateStartTime = Time.time;
			mStateFinishTime = Time.time + mTerrainManager.TimeForAiportToReachBotom;
			mCurrentState = State.WAIT_FOR_LANDING;
		}

		checkIfPlayerIsDestroyedAndSwitchState();
	}
	
	// ---
	private void updateWaitForLanding()
	{
		updatePlayerStatisticsNotification(true);

		// The "land to repair" hint appears only on levels 1 and 2, after the airport has had time
		// to appear.
		if(mLevelNumber <= 2 && Time.time > mStateStartTime + mTerrainManager.TimeForAiportToAppear)
		{
			enableUIElement(mLandToRepairText, true);
		}
		if(Time.time > mLevelFinishTime)
		{
			enableUIElement(mProgressionSlider, false);
		}
		if(mPlayerController.DoesAShortLanding)
		{
			enableUIElement(mShortLandingText, true);
		}

		if(mPlayerController.IsLanding)
		{
			enableUIElement(mProgressionSlider, false);

			// After a normal landing the accuracy shows right away. After a short landing it waits
			// until updateLanding, so it follows the crash notification.
			if(!mPlayerController.DoesAShortLanding)
			{
				mPlayerAccuracyDisplayStatus = PlayerAccuracyStatus.DISPLAY_ASAP;
			}
			
			mTargetPlayerAccuracy = mSquadronManager.PlayerRate * 100.0f;
			
			mSquadronManager.stopSpawn();
			mCurrentState = State.LANDING;
		}
		else if(!mPlayerController.IsApproaching && Time.time > mStateFinishTime && mTerrainManager.RunwayBeginLimit < mBoundary.VisibleBottom)
		{
			mTargetPlayerAccuracy = mSquadronManager.PlayerRate * 100.0f;
			initFollowingGameLevel();
			
			// This is read after initFollowingGameLevel has raised the difficulty, so the bonus
			// comes from the new level's settings.
			int bonusPointsForSkippingLanding = LevelDifficulty[mDifficultyLevel].pointForSkipLanding;
			mPlayerController.addScore(bonusPointsForSkippingLanding);
			
			
			mGoodNotifLeft.text  = messages.getText(LocalizedTexts.NotificationsID.LANDING_SKIPPED);
			mGoodNotifRight.text = messages.getText(LocalizedTexts.NotificationsID.X_BONUS_POINTS, bonusPointsForSkippingLanding);
			enableUIElement(mGoodNotifLeft, true);
			enableUIElement(mGoodNotifRight, true);
			
			mPlayerAccuracyDisplayStatus = PlayerAccuracyStatus.DISPLAY_ASAP;
			mTerrainManager.notifyAirportWasSkipped();
			
			mStateFinishTime = Time.time;
			// The player is still airborne, so TAKING_OFF moves straight to initFlying; the
			// tutorial can't repeat because the level number is now at least 2.
			mCurrentState = State.TAKING_OFF;
		}
		
		checkIfPlayerIsDestroyedAndSwitchState();
	}
	
	
	// ---
	private void updatePlayerStatisticsNotification(bool resetAfter)
	{
		switch(mPlayerAccuracyDisplayStatus)
		{
		case PlayerAccuracyStatus.DISPLAY_ASAP:
			
			if(!mGoodNotifLeft.IsActive() && !mBadNotifLeft.IsActive())
			{
				mGoodNotifLeft.text  = messages.getText(LocalizedTexts.NotificationsID.LEVEL_COMPLETE);
				mGoodNotifRight.text = messages.getText(LocalizedTexts.NotificationsID.ACCURACY_X, 0);
			
				enableUIElement(mGoodNotifLeft, true);
				enableUIElement(mGoodNotifRight, true);
			
				mCurrentPlayerAccuracy = 0.0f;
				mPlayerAccuracyDisplayStatus = PlayerAccuracyStatus.IS_DISPLAYING;
			}

			break;
		
		
		case PlayerAccuracyStatus.IS_DISPLAYING:
			
			bool roundToOneHundred = mTargetPlayerAccuracy >= 100.0f;
			// The shown value moves toward the target at DisplayAccuracyPointPerSecond. For
			// example, a player rate of 0.8 gives a target of 80, reached after 80/50 = 1.6 s at
			// the default speed.
			mCurrentPlayerAccuracy = Mathf.MoveTowards(mCurrentPlayerAccuracy, mTargetPlayerAccuracy, Time.deltaTime * DisplayAccuracyPointPerSecond);

			mGoodNotifRight.text = messages.getText(LocalizedTexts.NotificationsID.ACCURACY_X, (int)mCurrentPlayerAccuracy, roundToOneHundred);

			if(!mGoodNotifLeft.IsActive())
			{
				if(resetAfter)
				{
					mPlayerAccuracyDisplayStatus = PlayerAccuracyStatus.NOT_DISPLAYED_YET;
				}
				else
				{
					mPlayerAccuracyDisplayStatus = PlayerAccuracyStatus.ALREADY_DISPLAYED;
				}
			}
			
			break;
		}
	}
	
	// ---
	private void updateLanding()
	{
		updatePlayerStatisticsNotification(false);

		// On touchdown any crash damage is announced first. An accuracy not yet queued, as after a
		// short landing, is then set to DISPLAY_ASAP, so it appears once the crash notification
		// has gone.
		if(mPlayerController.HasLanded)
		{
			int crashLandingDamage = mPlayerController.CrashLandDamagePoint;
			if(crashLandingDamage > 0)
			{
				mBadNotifLeft.text  = messages.getText(LocalizedTexts.NotificationsID.CRASH_LANDING);
				mBadNotifRight.text = messages.getText(LocalizedTexts.NotificationsID.X_DAMAGE_POINTS, crashLandingDamage);
				enableUIElement(mBadNotifLeft, true);
				enableUIElement(mBadNotifRight, true);
			}

			if(mPlayerAccuracyDisplayStatus == PlayerAccuracyStatus.NOT_DISPLAYED_YET)
			{
				mPlayerAccuracyDisplayStatus = PlayerAccuracyStatus.DISPLAY_ASAP;
			}
			
			mCurrentState = State.PLAYER_HAS_LANDED;
		}

		checkIfPlayerIsDestroyedAndSwitchState();
	}
	
	// ---
	private void updatePlayerHasLanded()
	{
		updatePlayerStatisticsNotification(false);

		// The next level starts only after the accuracy notification has finished. The player then
		// waits on the ground for another tap to take off.
		if(mPlayerAccuracyDisplayStatus == PlayerAccuracyStatus.ALREADY_DISPLAYED)
		{
			initFollowingGameLevel();
			
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
			mPlayerAccuracyDisplayStatus = PlayerAccuracyStatus.NOT_DISPLAYED_YET;
			System.GC.Collect();
			
			mCurrentState = State.WAIT_FOR_TAKE_OFF;
		}
		
		checkIfPlayerIsDestroyedAndSwitchState();
	}
	
	// ---
	private void updatePlayerDestroyed()
	{
		updatePlayerStatisticsNotification(false);
		enableUIElement(mTapToTakeOffText, false);
		
		if(!mGoodNotifLeft.IsActive() && !mBadNotifLeft.IsActive() && !mGameOverText.IsActive())
		{
			mGameOverText.text = mGameOverText.text.Replace("%", mPlayerController.Score.ToString());
			enableUIElement(mGameOverText, true);
			mStateFinishTime = Time.time + 1.5f;
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
		}
		
		if(mGameOverText.IsActive() && Time.time > mStateFinishTime)
		{
			enableUIElement(mTapToContinueText, true);
			if(hasPlayerTap())
			{
				if(mGameController != null && mPlayerController.Score > mGameController.LowestHighScore)
				{
					enableUIElement(mGameOverText, false);
					enableUIElement(mTapToContinueText, false);
				
					mPlayerRank = mGameController.insertHighScore(mPlayerController.Score);
					// A rank of 1 or less turns off ads in the controller.
					if(mPlayerRank <= 1)
					{
						mGameController.ShouldDisplayAd = false;
					}
					
					mCurrentRankDisplayed = 0;
					mStateFinishTime = Time.time + 0.6f;
					mCurrentState = State.HIGH_SCORE;
				}
				else
				{
					unloadLevel();
				}
			}
		}
	}
	
	// ---
	private void updateHighScore()
	{
		enableUIElement(mHighScoreText, true);
		
		if(Time.time > mStateFinishTime && mCurrentRankDisplayed < HIGH_SCORE_COUNT)
		{
			HighScoreReccord scoreReccord = mGameController.getHighScoreReccord(mCurrentRankDisplayed);
			mAllHighScoreTexts[mCurrentRankDisplayed].text = constructScoreLine(scoreReccord);
			
			enableUIElement(mAllHighScoreTexts[mCurrentRankDisplayed], true);
			
			if(mPlayerRank == mCurrentRankDisplayed)
			{
				mStateStartTime = Time.time + 1.4f;
			}
			
			mCurrentRankDisplayed ++;
			mStateFinishTime = Time.time + 0.1f;
		}
		
		if(Time.time > mStateFinishTime && mCurrentRankDisplayed == HIGH_SCORE_COUNT)
		{
			if(Time.time > mStateStartTime - 0.3f)
			{
				enableUIElement(mTapToContinueHighScoreText, true);
			}
			if(Time.time > mStateStartTime)
			{
				mAllHighScoreTexts[mPlayerRank].GetComponent<Animator>().Play("HintTextBlink");
				// Moving the time to float.MaxValue makes the blink animation start only once.
				mStateStartTime = float.MaxValue;
			}
			
			if(hasPlayerTap())
			{
				unloadLevel();
			}
		}
	}
	
	/// <summary>
	/// Pads the name to 11 characters and appends the score as seven digits. For example, "BOB"
	/// with 1234 gives "BOB" plus 8 spaces plus "0001234". Longer names get no padding, because the
	/// space count is negative.
	/// </summary>
	private string constructScoreLine(HighScoreReccord scoreReccord)
	{
		string line = scoreReccord.name;
		
		int spaceCount = 11 - scoreReccord.name.Length;
		for(int i=0; i<spaceCount; ++i)
		{
			line += " ";
		}
		line += scoreReccord.score.ToString("D7");
		
		return line;
	}
	
	// ---
	private void updateFlyingWithCredits()
	{
		// Firing during the credits sets a flag that unloadLevel reports to the controller.
		if(mPlayerController.IsShooting)
		{
			mHasPlayerFoundEasterEggInCreditLevel = true;
		}
		// After all credits have spawned, an end time is chosen only once, while it is still
		// float.MaxValue. Clearing every enemy perfectly while alive marks the credit level
		// cleared and uses the "cleared" wait. Otherwise the normal wait begins, either when no
		// enemies remain or when none is within 20 units above the visible bottom.
		if(mStateFinishTime == float.MaxValue && mSquadronManager.AreAllCreditsSpawn)
		{
			GameObject[] ennemies = GameObject.FindGameObjectsWithTag("Ennemy");
			if(ennemies.Length == 0)
			{
				// Credit level was cleared
				if(mSquadronManager.IsPerfectLevel && mPlayerController.IsAlive)
				{
					mGameController.IsCreditLevelCleared = true;
					
					mLevelNumberText.text = messages.getText(LocalizedTexts.NotificationsID.CREDIT_CLEARED);
					enableUIElement(mLevelNumberText, true);
					
					mGoodNotifLeft.text  = messages.getText(LocalizedTexts.NotificationsID.HIDDEN_REWARD);
					mGoodNotifRight.text = messages.getText(LocalizedTexts.NotificationsID.AD_LESS_OFTEN);
					
					enableUIElement(mGoodNotifLeft, true);
					enableUIElement(mGoodNotifRight, true);

					mStateFinishTime = Time.time + waitTimeBeforeUnloadCreditsWhenCleared;
				}
				else
				{
					mStateFinishTime = Time.time + waitTimeBeforeUnloadCredits;
				}
			}
			else
			{
				bool oneEnnemyIsStillVisible = false;
				foreach(GameObject ennemy in ennemies)
				{
					if(ennemy.transform.position.z + 20 > mBoundary.VisibleBottom)
					{
						oneEnnemyIsStillVisible = true;
						break;
					}
				}
				
				if(!oneEnnemyIsStillVisible)
				{
					mStateFinishTime = Time.time + waitTimeBeforeUnloadCredits;
				}
			}
		}
		
		if(Time.time > mStateFinishTime)
		{
			unloadLevel();
		}
	}

	
	/**********************************************/
	/**********************************************/
	enum State
	{
		WAIT_FOR_TAKE_OFF,
		TAKING_OFF,
		
		TUTORIAL_MOVE,
		TUTORIAL_ALTITUDE,
		TUTORIAL_DROP_BOMB,
		
		FLYING,
		WAIT_FOR_LANDING,
		LANDING,
		
		PLAYER_HAS_LANDED,
		PLAYER_DESTROYED,
		
		HIGH_SCORE,
		
		FLYING_WITH_CREDITS
	};
	
	
	/**********************************************/
	enum PlayerAccuracyStatus
	{
		NOT_DISPLAYED_YET,
		DISPLAY_ASAP,
		IS_DISPLAYING,
		ALREADY_DISPLAYED
	}
	
	
	
	/**********************************************/
	/**********************************************/
	/**********************************************/
	/**********************************************/
	private Text       mScoreText;
	private Slider     mLifeSlider;
	private Slider     mProgressionSlider;
	
	private GameObject[] mBombImages;
	
	private Text       mTapToTakeOffText;
	private Text       mLevelNumberText;
	private Text       mTutorialHintText;
	private Text       mLandToRepairText;
	private Text       mShortLandingText;
	private Text       mGameOverText;
	
	private Text       mTapToContinueText;
	
	private Text       mGoodNotifLeft;
	private Text       mGoodNotifRight;
	private Text       mBadNotifLeft;
	private Text       mBadNotifRight;
	
	private Text       mHighScoreText;
	/// <summary>
	/// One text per high-score row, filled in Awake from Score0 to Score9.
	/// </summary>
	private Text[]     mAllHighScoreTexts = new Text[HIGH_SCORE_COUNT];
	private Text       mTapToContinueHighScoreText;
}
