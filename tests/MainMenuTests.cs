/*
 * Drives the main menu through Session, which boots the console start on a fresh temporary data
 * folder, replays typed commands, and captures what is printed. Each test reads state from the
 * text screen dump, the printed analytics and ad lines, and components found by object name.
 * Options persist through a settings file that a second Session on the same folder reads back.
 * Waits are in seconds, so several asserts depend on timing.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MainMenuTests
{
	/// <summary>
	/// Method name whose most recent arguments show whether the game asked Android to deliver
	/// volume-button events.
	/// </summary>
	private const string VolumeButtonsCall = "setSendVolumeButtonEvents";

	[Fact]
	public void StartShowsTheMenuAndTheCorsairLoopsItsManoeuvre()
	{
		using Session session = new Session();
		// Each screen line has the form "object path: kind value", which is what the Contains
		// checks match against.
		string screen = session.Screen();
		foreach (string button in new[] { "Play", "Options", "Credits", "Exit" })
			Assert.Contains("UI/MainMenuPanel/" + button + ": button", screen);
		// WatchAd is checked only for presence, with no kind after the colon, unlike the four real
		// buttons.
		Assert.Contains("UI/MainMenuPanel/WatchAd:", screen);
		Assert.DoesNotContain("UI/OptionMenuPanel", screen);
		Assert.DoesNotContain("UI/Loading", screen);

		FlyingObject corsair = Session.Find<FlyingObject>("Corsair");
		Vector3 start = corsair.transform.position;
		session.Run("wait 1");
		Assert.NotEqual(start, corsair.transform.position);
		// At 4.5 seconds after start the corsair has moved on from flying and is playing its
		// manoeuvre.
		session.Run("wait 3.5");
		Assert.True(corsair.IsPlayingManoeuvre);
	}

	[Fact]
	public void OptionsChangeEachSettingAndBackSavesThemForTheNextStart()
	{
		using Session session = new Session();
		GameController game = Session.Find<GameController>("GameController");
		AudioSource sound = Session.Find<AudioSource>("Event Handler");
		// The one-second wait lets the panel switch finish before the screen is read.
		session.Run("click UI/MainMenuPanel/Options", "wait 1");
		string screen = session.Screen();
		Assert.DoesNotContain("UI/MainMenuPanel", screen);
		Assert.Contains("UI/OptionMenuPanel/MusicSlider: slider 0.87", screen);
		Assert.Contains("UI/OptionMenuPanel/AltitudeControl: dropdown \"Altitude: slide down to climb\"", screen);
		Assert.Contains("UI/OptionMenuPanel/ShowHUD: toggle on", screen);

		// The three asserted slider-to-decibel pairs (0.5 to -40, 0.25 to -60, and later 0.3 to
		// -56) all fit -80 + 80 × value.
		session.Run("set UI/OptionMenuPanel/MusicSlider 0.5");
		Assert.Equal(0.5f, game.MusicVolume);
		Assert.True(game.masterAudioMixer.GetFloat("MusicVolume", out float music));
		Assert.Equal(-40f, music, 3);
		// Slider changes play SliderSound, and toggles later play CheckboxSound.
		Assert.True(sound.isPlaying);
		Assert.Equal("SliderSound", sound.clip.name);
		session.Run("set UI/OptionMenuPanel/SFXSlider 0.25", "set UI/OptionMenuPanel/DifficultySlider 0.6",
			"set UI/OptionMenuPanel/SensitivitySlider 0.3", "set UI/OptionMenuPanel/ShowHUD off");
		game.masterAudioMixer.GetFloat("SFXVolume", out float sfx);
		Assert.Equal(-60f, sfx, 3);
		Assert.Equal(0.6f, game.DifficultyLevel);
		Assert.Equal(0.3f, game.ControlSensitivity);
		Assert.False(game.IsHUDVisible);
		Assert.Equal("CheckboxSound", sound.clip.name);
		session.Run("set UI/OptionMenuPanel/AltitudeControl 3");
		Assert.Equal(GameController.AltitudeControlInput.VOLUME_BUTTON_INVERSED, game.AltitudeInputMode);
		// Dropdown index 3 selects the inverted volume-button mode, which asks Android for
		// volume-button events with true.
		Assert.True((bool)AndroidJavaClass.LastArguments(VolumeButtonsCall)[0]);
		session.Run("set UI/OptionMenuPanel/AltitudeControl 0");
		Assert.False((bool)AndroidJavaClass.LastArguments(VolumeButtonsCall)[0]);
		// The score is inserted before Back so it is written with the settings and found after the
		// restart.
		game.insertHighScore(5000);

		// Back both prints the options analytics line and writes corsair.cfg into the data folder.
		string output = session.Run("click UI/OptionMenuPanel/Back", "wait 1");
		Assert.Contains("analytics: options diffiuclty=0.6 musicVolume=0.5 soundVolume=0.25 sensitivity=0.3 altitudeInput=TOUCH_SCREEN showHud=False", output);
		screen = session.Screen();
		Assert.Contains("UI/MainMenuPanel/Play: button", screen);
		Assert.DoesNotContain("UI/OptionMenuPanel", screen);
		Assert.True(File.Exists(Path.Combine(session.DataFolder, "corsair.cfg")));

		using Session again = session.Restart();
		again.Run("click UI/MainMenuPanel/Options", "wait 1");
		screen = again.Screen();
		Assert.Contains("UI/OptionMenuPanel/MusicSlider: slider 0.50", screen);
		Assert.Contains("UI/OptionMenuPanel/DifficultySlider: slider 0.60", screen);
		// Index 0 was saved. The analytics line reports it as TOUCH_SCREEN, shown here as "slide
		// up to climb".
		Assert.Contains("UI/OptionMenuPanel/AltitudeControl: dropdown \"Altitude: slide up to climb\"", screen);
		Assert.Contains("UI/OptionMenuPanel/ShowHUD: toggle off", screen);
		GameController loaded = Session.Find<GameController>("GameController");
		Assert.Equal("> YOU <", loaded.HighScore[0].name);
		Assert.Equal(5000UL, loaded.HighScore[0].score);
		Assert.Equal(10, loaded.HighScore.Length);
	}

	[Fact]
	public void VolumeKeysOpenOptionsThenMoveTheMusicSlider()
	{
		using Session session = new Session();
		// Index 2 picks a volume-button mode, so the keys below reach the game instead of the
		// phone.
		session.Run("click UI/MainMenuPanel/Options", "wait 1", "set UI/OptionMenuPanel/AltitudeControl 2", "click UI/OptionMenuPanel/Back", "wait 1");
		GameController game = Session.Find<GameController>("GameController");

		// The first press on the main menu opens Options rather than changing the volume.
		session.Run("volume down press", "wait 0.1");
		Assert.Contains("UI/OptionMenuPanel/MusicSlider", session.Screen());
		// Holding down for two seconds drives music to the bottom of its range.
		session.Run("wait 2", "volume down release");
		Assert.Equal(0f, game.MusicVolume, 3);
		// A 0.06-second tap from 0 raises music to 0.3, which maps to -56 dB.
		session.Run("volume up press", "wait 0.06", "volume up release", "wait 0.1");
		Assert.Equal(0.3f, game.MusicVolume, 3);
		game.masterAudioMixer.GetFloat("MusicVolume", out float music);
		Assert.Equal(-56f, music, 2);
	}

	[Fact]
	public void VolumeKeysLeaveTheGameAloneInATouchMode()
	{
		using Session session = new Session();
		// In the default touch mode, the game only prints a note and leaves the menu as it is.
		string output = session.Run("volume up press", "wait 0.5");
		Assert.Contains("the phone's volume, not the game", output);
		Assert.DoesNotContain("UI/OptionMenuPanel", session.Screen());
	}

	[Fact]
	public void PlayRollsShowsLoadingThenTheDueAdAndTheLevel()
	{
		using Session session = new Session();
		MainMenuCorsairController corsair = Session.Find<MainMenuCorsairController>("Corsair");
		// At 0.2 seconds, Loading shows while the barrel roll is still running, and no ad has
		// played yet.
		string output = session.Run("click UI/MainMenuPanel/Play", "wait 0.2");
		Assert.Contains("UI/Loading: \"Loading...\"", session.Screen());
		Assert.False(corsair.IsBarrelAnimFinished);
		Assert.DoesNotContain("ad:", output);

		output = session.Run("wait 2");
		Assert.Contains("ad: rewardedVideo shown", output);
		GameController game = Session.Find<GameController>("GameController");
		Assert.Equal(6, game.NextAdCounter);
		Assert.False(game.ShouldPlayTheCredits);
		Assert.NotNull(GameObject.Find("Level Controller"));
		// The menu's Event Handler no longer exists once the level has loaded.
		Assert.Null(GameObject.Find("Event Handler"));
	}

	[Fact]
	public void TheAdShowsOnceEverySixPlaysWhileAdsAreOn()
	{
		using Session session = new Session();
		AdManager ads = Session.Find<AdManager>("GameController");
		GameController game = Session.Find<GameController>("GameController");
		int finished = 0;
		bool[] shown = new bool[7];
		for (int i = 0; i < shown.Length; i++)
			shown[i] = ads.ShowRewardedAd(() => finished++);
		// Calls 1 and 7 show an ad, six calls apart. Finished is 2, so the callback runs only when
		// an ad is shown.
		Assert.Equal(new[] { true, false, false, false, false, false, true }, shown);
		Assert.Equal(2, finished);
		Assert.False(ads.WillDisplayAd);

		// With ads switched off, none of six more calls shows one, even one that would be due.
		game.ShouldDisplayAd = false;
		for (int i = 0; i < 6; i++)
			Assert.False(ads.ShowRewardedAd(() => finished++));
	}

	[Fact]
	public void CreditsRollsThenLoadsTheLevelForTheCredits()
	{
		using Session session = new Session();
		string output = session.Run("click UI/MainMenuPanel/Credits", "wait 2");
		Assert.DoesNotContain("ad:", output);
		Assert.True(Session.Find<GameController>("GameController").ShouldPlayTheCredits);
		Assert.NotNull(GameObject.Find("Level Controller"));
	}

	[Fact]
	public void ExitSendsThePlayedTimeRollsAndEnds()
	{
		using Session session = new Session();
		// The one-second wait is what the exit analytics reports as playedTime=1.
		string output = session.Run("wait 1", "click UI/MainMenuPanel/Exit");
		Assert.Contains("analytics: exit playedTime=1", output);
		// The quit is delayed. It has not happened at 0.5 seconds but has by 1.5 seconds.
		session.Run("wait 0.5");
		Assert.False(Engine.QuitRequested);
		session.Run("wait 1");
		Assert.True(Engine.QuitRequested);
	}

	[Fact]
	public void BackKeyLeavesOptionsThenEndsTheGame()
	{
		using Session session = new Session();
		// Back from Options returns to the menu with options analytics, and a second Back on the
		// menu quits at once.
		string output = session.Run("click UI/MainMenuPanel/Options", "wait 1", "back", "wait 1");
		Assert.Contains("analytics: options", output);
		Assert.Contains("UI/MainMenuPanel/Play: button", session.Screen());
		Assert.False(Engine.QuitRequested);
		session.Run("back");
		Assert.True(Engine.QuitRequested);
	}
}
