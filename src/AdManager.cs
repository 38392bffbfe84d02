using UnityEngine;
using UnityEngine.Advertisements;

public class AdManager : MonoBehaviour {

    private GameController mGameController;

	public delegate void AdFinishedCallback ();
	private AdFinishedCallback mAdFinishedCallback;

	public bool WillDisplayAd {
		get {
            return mGameController.ShouldDisplayAd && (mGameController.NextAdCounter <= 1);
		}
	}

    void Awake() {
        GameObject gameControllerGo = GameObject.FindGameObjectWithTag("GameController");
        mGameController = gameControllerGo.GetComponent<GameController>();
    }

	// Use this for initialization
	void Start () {
		string gameId = "YOUR_UNITY_ADS_GAME_ID"; // android
		
		if (!Advertisement.isInitialized) {
			Advertisement.Initialize (gameId);
		}
	}
	
	/// <summary>
	/// Displays advert if we need it, and re-calculate the display every time we do it
	/// Takes a callback witch is called after the ad has been watched
	/// Return true if Add will be displayed
	/// </summary>
	public bool ShowRewardedAd (AdFinishedCallback callback) {
		if(! mGameController.ShouldDisplayAd) return false;
		mGameController.NextAdCounter = mGameController.NextAdCounter - 1;
		if(mGameController.NextAdCounter > 0) return false;
		
		mAdFinishedCallback = callback;
		
		if (Advertisement.IsReady("rewardedVideo")) {
			var options = new ShowOptions { resultCallback = HandleShowResult };
            Advertisement.Show("rewardedVideo", options);
			
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Handles the show result.
	/// </summary>
	/// <param name="result">Result.</param>
	private void HandleShowResult (UnityEngine.Advertisements.ShowResult result) {
		switch (result) {
		case ShowResult.Finished:
			mGameController.NextAdCounter = 6;
			break;
		case ShowResult.Skipped:
			mGameController.NextAdCounter = 1;
			break;
		case ShowResult.Failed:
			mGameController.NextAdCounter = 3;
			break;
		}
		
		if(mGameController.IsCreditLevelCleared) {
			mGameController.NextAdCounter = mGameController.NextAdCounter + 5;
		}

		if (mAdFinishedCallback != null) {
			mAdFinishedCallback();
		}
	}
}
