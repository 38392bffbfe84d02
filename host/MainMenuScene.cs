// Scene 0, the main menu, built in code as the scene file would hold it.
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

/// <summary>
/// Lays out the menu scene: a tagged game controller holding the default high-score table, an
/// event-handler object whose MainMenuController receives every UI callback, the player's plane
/// with two demo manoeuvres, and a UI root holding the main panel, the option panel and a loading
/// label.
/// </summary>
public static class MainMenuScene
{
	private static readonly string[] sHighScoreNames = { "ACE", "MAVERICK", "BARON", "SKY", "FALCON", "EAGLE", "HAWK", "OWL", "SPARROW", "ROOKIE" };

	public static void Build()
	{
		GameObject controllerObject = SceneKit.Make("GameController", null);
		controllerObject.tag = "GameController";
		GameController gameController = controllerObject.AddComponent<GameController>();
		gameController.masterAudioMixer = new AudioMixer();
		gameController.HighScore = new HighScoreReccord[sHighScoreNames.Length];
		// The table is sized from the name list, so the loop fills every slot; entry i scores 1000
		// - 100 * i, from 1000 for the first name down to 100 for the tenth.
		for (int i = 0; i < sHighScoreNames.Length; i++)
			gameController.HighScore[i] = new HighScoreReccord { name = sHighScoreNames[i], score = (ulong)(1000 - 100 * i) };
		controllerObject.AddComponent<AdManager>();

		GameObject eventHandler = SceneKit.Make("Event Handler", null);
		MainMenuController menu = eventHandler.AddComponent<MainMenuController>();
		// These are blank clips from SceneKit.Sound, and the second argument is each clip's length
		// in seconds, not a volume.
		menu.buttonSound = SceneKit.Sound("ButtonSound", 0.3f);
		menu.sliderSound = SceneKit.Sound("SliderSound", 0.2f);
		menu.checkboxSound = SceneKit.Sound("CheckboxSound", 0.2f);
		eventHandler.AddComponent<AudioSource>();

		GameObject corsair = SceneKit.Make("Corsair", null, new Vector3(0, 10, 0));
		corsair.tag = "Player";
		FlyingObject flying = corsair.AddComponent<FlyingObject>();
		// Each manoeuvre is a prefab whose children are key frames, with each child's x scale
		// holding that frame's duration. AnimCoolFly drifts right while rolling to -15 degrees,
		// then forward, then left while rolling to +15, then back to its origin, taking 1 s per
		// frame and 4 s in all. AnimBarrelRight rolls in quarter turns down to -360 degrees in
		// 0.25 s steps, moving one unit right and forward each step.
		flying.ManoeuvreList = new GameObject[] {
			SceneKit.Manoeuvre("AnimCoolFly",
				(new Vector3(2, 0, 1), new Vector3(0, 0, -15), 1.0f),
				(new Vector3(0, 0, 2), new Vector3(0, 0, 0), 1.0f),
				(new Vector3(-2, 0, 1), new Vector3(0, 0, 15), 1.0f),
				(Vector3.zero, Vector3.zero, 1.0f)),
			SceneKit.Manoeuvre("AnimBarrelRight",
				(new Vector3(1, 0, 1), new Vector3(0, 0, -90), 0.25f),
				(new Vector3(2, 0, 2), new Vector3(0, 0, -180), 0.25f),
				(new Vector3(3, 0, 3), new Vector3(0, 0, -270), 0.25f),
				(new Vector3(4, 0, 4), new Vector3(0, 0, -360), 0.25f)),
		};
		corsair.AddComponent<MainMenuCorsairController>();
		// Gravity is off, so the plane keeps its starting height of 10 unless a script moves it.
		corsair.AddComponent<Rigidbody>().useGravity = false;

		Transform ui = SceneKit.Make("UI", null).transform;

		GameObject mainPanel = SceneKit.Make("MainMenuPanel", ui);
		Animation mainAnimation = mainPanel.AddComponent<Animation>();
		// Only the slide-out clips carry an end event: at 0.5 s, onSlideAnimationFinished goes to
		// the panel's scripts, so sliding in triggers nothing.
		mainAnimation.AddClip(SceneKit.Clip("MainMenuSlideOutAnim", 0.5f, false, "onSlideAnimationFinished"), "MainMenuSlideOutAnim");
		mainAnimation.AddClip(SceneKit.Clip("MainMenuSlideInAnim", 0.5f, false, null), "MainMenuSlideInAnim");
		mainPanel.AddComponent<DeactivateSlideMenu>();
		SceneKit.Button(mainPanel.transform, "Play", "Play", menu.OnClickPlay);
		SceneKit.Button(mainPanel.transform, "Options", "Options", menu.OnClickOptions);
		SceneKit.Button(mainPanel.transform, "Credits", "Credits", menu.OnClickCredits);
		SceneKit.Button(mainPanel.transform, "Exit", "Exit", menu.OnClickExit);
		SceneKit.Label(mainPanel.transform, "WatchAd", "An ad plays before the next flight: it keeps the game free").gameObject.AddComponent<UIShowHide>();

		GameObject optionPanel = SceneKit.Make("OptionMenuPanel", ui);
		Animation optionAnimation = optionPanel.AddComponent<Animation>();
		optionAnimation.AddClip(SceneKit.Clip("OptionMenuSlideInAnim", 0.5f, false, null), "OptionMenuSlideInAnim");
		optionAnimation.AddClip(SceneKit.Clip("OptionMenuSlideOutAnim", 0.5f, false, "onSlideAnimationFinished"), "OptionMenuSlideOutAnim");
		optionPanel.AddComponent<DeactivateSlideMenu>();
		// SceneKit.Slider drops the new value, so each handler is called without it; only the
		// tilt-sensitivity slider spans 0.01 to 0.6 instead of 0 to 1.
		SceneKit.Slider(optionPanel.transform, "DifficultySlider", "Difficulty", 0, 1, menu.OnDifficultySliderChange);
		SceneKit.Slider(optionPanel.transform, "MusicSlider", "Music", 0, 1, menu.OnMusicSliderChange);
		SceneKit.Slider(optionPanel.transform, "SFXSlider", "Sound effects", 0, 1, menu.OnSoundSliderChange);
		SceneKit.Slider(optionPanel.transform, "SensitivitySlider", "Tilt sensitivity", 0.01f, 0.6f, menu.OnSensitivitySliderChange);

		Dropdown altitude = SceneKit.Make("AltitudeControl", optionPanel.transform).AddComponent<Dropdown>();
		// The order of these adds sets the dropdown values 0 to 3, and the listener below ignores
		// that value too.
		altitude.options.Add(new Dropdown.OptionData("Altitude: slide up to climb"));
		altitude.options.Add(new Dropdown.OptionData("Altitude: slide down to climb"));
		altitude.options.Add(new Dropdown.OptionData("Altitude: volume up to climb"));
		altitude.options.Add(new Dropdown.OptionData("Altitude: volume down to climb"));
		altitude.onValueChanged.AddListener(value => menu.OnAltitudeInputChange());

		Toggle showHUD = SceneKit.Make("ShowHUD", optionPanel.transform).AddComponent<Toggle>();
		SceneKit.Label(showHUD.transform, "Label", "Show HUD");
		showHUD.onValueChanged.AddListener(value => menu.OnShowHUDChange());

		SceneKit.Button(optionPanel.transform, "Back", "Back", menu.OnClickBack);

		SceneKit.Label(ui, "Loading", "Loading...").gameObject.AddComponent<UIShowHide>();
	}
}
