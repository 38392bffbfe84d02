// Scene 1, the level, built in code as the scene file would hold it. The world is seen from above:
// x across the screen, z up the screen, y the altitude; the terrain scrolls down under the player.
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the level scene at load. Build first creates the shared meshes and materials, then the
/// HUD, the play-area boundaries, the music, the bullet pools, the player and finally one "Level
/// Controller" object that carries LevelController, SquadronManager and TerrainManager together.
/// The only shared state is BombCount, which sizes both the player's bomb rack and the HUD's row of
/// bomb images, and the notification texts, which each build copies. The order of calls matters:
/// LevelPrefabs.MakeAssets must come before any prefab builder, and the HUD must exist before the
/// level starts hiding it.
/// </summary>
public static class LevelScene
{
	/// <summary>The sixteen notification texts, in LocalizedTexts.NotificationsID's order.</summary>
	private static readonly string[] sNotifications = {
		"Landing skipped",
		"+% bonus points",
		"Crash landing!",
		"% damage points",
		"Level complete",
		"Accuracy %",
		"Good hunt!",
		"Slide up to climb, slide down to dive",
		"Slide down to climb, slide up to dive",
		"Volume keys to climb and dive",
		"Tutorial complete",
		"Tilt the phone to move",
		"Tap to drop a bomb",
		"Credits cleared!",
		"Hidden reward found",
		"Ads come less often",
	};

	/// <summary>
	/// One constant for the rack's bomb count and the HUD's Bomb0 to Bomb4 images, so the two stay
	/// the same length.
	/// </summary>
	public const int BombCount = 5;

	public static void Build()
	{
		// Must come first: the tile, bullet and letter builders read the quad mesh and materials
		// this assigns, and each Build call makes a fresh set.
		LevelPrefabs.MakeAssets();

		// The HUD comes first so that its UIShowHide scripts start before the level hides them.
		buildHUD();

		// With a unit collider scaled to 170 by 290, the trigger reaches x from -85 to 85 and z
		// from 10-145=-135 to 10+145=155, well around the visible area.
		GameObject boundaryObject = SceneKit.Make("Boundary", null, new Vector3(0, 20, 10));
		boundaryObject.tag = "Boundary";
		boundaryObject.transform.localScale = new Vector3(170, 80, 290);
		GameBoundary boundary = boundaryObject.AddComponent<GameBoundary>();
		// ConsoleStart.showRunway compares the runway limits with VisibleTop and VisibleBottom to
		// decide whether the runway is on screen.
		boundary.VisibleLeft = -45;
		boundary.VisibleRight = 45;
		boundary.VisibleTop = 80;
		boundary.VisibleBottom = -80;
		// The credit letters are spawned at altitude 25 (see the CreditLetters.Fill call below),
		// the top of this flyable band.
		boundary.minFlyableAltitude = 5;
		boundary.maxFlyableAltitude = 25;
		boundary.minLandingAltitude = 1;
		boundary.SpawnHorizontalMargin = 10;
		boundary.SpawnVerticalMargin = 6;
		boundary.shadowDirection = new Vector3(2, -5, -2);
		boundary.shadowMoveFactor = 4;
		boundaryObject.AddComponent<BoxCollider>().isTrigger = true;

		// Its 90 by 160 box, centred on the origin, matches the ±45 and ±80 visible limits set on
		// the GameBoundary above.
		GameObject visibleObject = SceneKit.Make("Visible Boundary", null, new Vector3(0, 20, 0));
		visibleObject.tag = "VisibleBoundary";
		visibleObject.AddComponent<VisibleBoundary>();
		BoxCollider visibleBox = visibleObject.AddComponent<BoxCollider>();
		visibleBox.isTrigger = true;
		visibleBox.size = new Vector3(90, 80, 160);

		GameObject music = SceneKit.Make("Background Music", null);
		music.tag = "BackgroundMusic";
		AudioSource musicSource = music.AddComponent<AudioSource>();
		musicSource.clip = SceneKit.Sound("LevelMusic", 90);
		musicSource.loop = true;
		musicSource.Play();

		BulletManager bullets = SceneKit.Make("Bullet Manager", null).AddComponent<BulletManager>();
		// Player bullets carry the PlayerBullet tag and deal 2; both enemy pools share the
		// EnnemyBullet tag, deal 1 and use AltitudeBullet.
		bullets.playerBulletPool = LevelPrefabs.BulletPool("PlayerBullet", "PlayerBullet", Bullet.BulletType.PLAYER, 2, false, 50);
		bullets.zeroBulletPool = LevelPrefabs.BulletPool("ZeroBullet", "EnnemyBullet", Bullet.BulletType.ZERO, 1, true, 50);
		bullets.aagunBulletPool = LevelPrefabs.BulletPool("AAGunBullet", "EnnemyBullet", Bullet.BulletType.AAGUN, 1, true, 40);
		// Four corners per bullet shape, stepping 0.25 across the atlas: long bullets on row 0.75,
		// round ones on row 0.5; the bullet quad's own corner cell(0, 3) equals the first
		// long-bullet entry.
		bullets.altitudeUVCornerLongBullet = new Vector2[] { new Vector2(0, 0.75f), new Vector2(0.25f, 0.75f), new Vector2(0.5f, 0.75f), new Vector2(0.75f, 0.75f) };
		bullets.altitudeUVCornerRoundBullet = new Vector2[] { new Vector2(0, 0.5f), new Vector2(0.25f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.75f, 0.5f) };

		buildPlayer();
		buildLevelController();
	}

	private static void buildPlayer()
	{
		GameObject player = SceneKit.Make("Player", null);
		player.tag = "Player";
		player.AddComponent<Rigidbody>().useGravity = false;
		AudioSource engineSource = player.AddComponent<AudioSource>();
		LevelPrefabs.Model(player.transform);

		PlayerController controller = player.AddComponent<PlayerController>();
		// The player's limits, x -40 to 40 and z -65 to 55, sit inside the visible ±45 by ±80, so
		// the plane stays on screen.
		controller.moveParameters = new PlaneMoveParameters { Speed = new Vector3(25, 8, 20), rollSpeed = 2, maxRollAngle = 60, pitchSpeedDown = 1.5f, pitchSpeedUp = 1.5f };
		controller.boundaries = new PlayerBoundaries { xMin = -40, xMax = 40, zMin = -65, zMax = 55, marginToStopPitchRoll = 1.25f };
		controller.TakeOffOnAirport = new TakeOffParameters { TakeOffAcceleration = 10, RollingTimeBeforeTakeOff = 1.5f, TakeOffElevationSpeed = 3, LandingDecceleration = 6, LandingElevationSpeed = 2 };
		// Carrier take-off is left at its defaults; only the airport parameters are filled.
		controller.TakeOffOnCarrier = new TakeOffParameters();

		Weapon weapon = player.AddComponent<Weapon>();
		weapon.bulletType = Bullet.BulletType.PLAYER;
		weapon.fireRateDelay = 0.1f;
		weapon.bulletSpeed = 60;
		weapon.weaponNozzleList = LevelPrefabs.Nozzles(player.transform);
		weapon.weaponAudioSource = SceneKit.Make("Guns", player.transform).AddComponent<AudioSource>();
		weapon.GunLoop = SceneKit.Sound("GunLoop", 0.5f);
		weapon.GunStop = SceneKit.Sound("GunStop", 0.3f);

		BombRack rack = player.AddComponent<BombRack>();
		rack.bombPrefab = LevelPrefabs.Bomb();
		rack.bombCount = BombCount;

		DammageController damage = player.AddComponent<DammageController>();
		damage.healthPoints = 150;
		damage.scorePointsForDestroying = 0;
		damage.damageForBodyCollision = 50;
		damage.damageForMainWingCollision = 25;
		damage.damageForBackWingCollision = 10;
		damage.explosionFXPrefab = new GameObject[] { LevelPrefabs.FX("PlayerExplosion", 1.5f, false, SceneKit.Sound("PlayerExplosion", 2)) };
		damage.smokeFXPrefab = LevelPrefabs.Smokes("Player");

		EngineSoundFX engine = player.AddComponent<EngineSoundFX>();
		engine.EngineAudioSource = engineSource;
		engine.TakeOffFromAirport = SceneKit.Sound("EngineTakeOff", 2);
		engine.EngineLoop = SceneKit.Sound("EngineLoop", 1);
		engine.LandingOnAirport = SceneKit.Sound("EngineLanding", 2);

		// Unlike the Zero and the letters, the player's FlyingObject gets no manoeuvre list here.
		player.AddComponent<FlyingObject>();
		LevelPrefabs.PlaneColliders(player);

		GameObject shadow = SceneKit.Make("Shadow", player.transform);
		shadow.AddComponent<MeshRenderer>();
		ShadowController shadowController = player.AddComponent<ShadowController>();
		shadowController.planeTransform = player.transform;
		shadowController.shadowTransform = shadow.transform;
	}

	private static void buildLevelController()
	{
		GameObject levelObject = SceneKit.Make("Level Controller", null);
		levelObject.tag = "LevelController";

		LevelController level = levelObject.AddComponent<LevelController>();
		// Four entries, as many as the SquadronManager's EnnemyDifficulty list below.
		level.LevelDifficulty = new LevelDifficultySettings[] {
			new LevelDifficultySettings { LevelDuration = 30, pointForSkipLanding = 100, seaProbability = 0.3f, clearingProbability = 0.15f, shouldStopSpawningWhenAirportArrive = true },
			new LevelDifficultySettings { LevelDuration = 40, pointForSkipLanding = 150, seaProbability = 0.35f, clearingProbability = 0.2f, shouldStopSpawningWhenAirportArrive = true },
			new LevelDifficultySettings { LevelDuration = 50, pointForSkipLanding = 200, seaProbability = 0.4f, clearingProbability = 0.25f, shouldStopSpawningWhenAirportArrive = false },
			new LevelDifficultySettings { LevelDuration = 60, pointForSkipLanding = 300, seaProbability = 0.45f, clearingProbability = 0.3f, shouldStopSpawningWhenAirportArrive = false },
		};
		// A clone, so that anything written into level.messages leaves the static array intact for
		// the next build.
		level.messages = new LocalizedTexts { Notifications = (string[])sNotifications.Clone() };
		level.MoveDistanceToClearTutorial = 10;
		level.MoveAltitudeToClearTutorial = 8;

		// Built once and shared by every enemy difficulty entry that uses them.
		GameObject zero = LevelPrefabs.Zero();
		GameObject gun = LevelPrefabs.AAGun();
		SquadronManager squadrons = levelObject.AddComponent<SquadronManager>();
		squadrons.sideMarginForPlayerRatioProba = 10;
		squadrons.topMarginForPlayerRatioProba = 20;
		squadrons.bottomMarginForPlayerRatioProba = 20;
		// The first difficulty, which the credits level flies too, has no ground guns: they would stand among the letters.
		squadrons.EnnemyDifficulty = new EnnemyDifficultySettings[] {
			enemies(4, 10, 2, 0.3f, 0.1f, zero, null),
			enemies(6, 6, 3, 0.3f, 0.2f, zero, gun),
			enemies(8, 5, 3, 0.35f, 0.2f, zero, gun),
			enemies(10, 4, 4, 0.4f, 0.25f, zero, gun),
		};
		squadrons.creditParameters = new CreditParameters();
		// The letters' explosions are a separate set of six, named with the "Letter" prefix.
		CreditLetters.Fill(squadrons.creditParameters, 25, LevelPrefabs.Explosions("Letter"));

		TerrainManager terrain = levelObject.AddComponent<TerrainManager>();
		terrain.terrainLibrary = LevelPrefabs.Terrain();
		// 5 columns by 9 rows of 30-unit tiles cover 150 across and 270 along the scroll.
		terrain.GridWidth = 5;
		terrain.GridHeight = 9;
		terrain.ScrollingSpeed = 20;
	}

	/// <summary>
	/// A null gun yields an empty land-unit list rather than a list holding a null prefab.
	/// </summary>
	private static EnnemyDifficultySettings enemies(int maxOnScreen, float timeBetweenWaves, int perSquadron, float side, float behind, GameObject plane, GameObject gun)
	{
		return new EnnemyDifficultySettings {
			MaxEnnemyCountOnScreen = maxOnScreen,
			TimeBetweenWaves = timeBetweenWaves,
			NumberOfPlanePerSquadron = perSquadron,
			spawnProbability = new SpawnProbability { spawnOnSideProba = side, spawnBehindProba = behind },
			PlanePrefabList = new GameObject[] { plane },
			landUnitPrefabList = gun == null ? new GameObject[0] : new GameObject[] { gun },
		};
	}

	// ---------------------------------------------------------------- HUD

	/// <summary>A HUD element that LevelController shows and hides, with the animation it plays when shown.</summary>
	private static UIShowHide showHide(GameObject element, AnimationClip enableClip, bool hidesItself)
	{
		// Without a clip no Animator is added and EnableAnim stays unset, so hidesItself only
		// takes effect when a clip is given.
		UIShowHide script = element.AddComponent<UIShowHide>();
		if (enableClip != null)
		{
			// The clip is registered under its own name, and EnableAnim names it the same way so
			// the script can find it.
			element.AddComponent<Animator>().AddClip(enableClip, enableClip.name);
			script.EnableAnim = enableClip.name;
			script.ResetStateWhenAnimFinished = hidesItself;
		}
		return script;
	}

	private static Text hint(Transform parent, string name, string text, AnimationClip enableClip, bool hidesItself)
	{
		Text label = SceneKit.Label(parent, name, text);
		showHide(label.gameObject, enableClip, hidesItself);
		return label;
	}

	private static AnimationClip blink()
	{
		return SceneKit.Clip("HintTextBlink", 1, true, null);
	}

	private static void buildHUD()
	{
		// Every HUD element is a child of this object, so ConsoleStart.Show lists them under paths
		// starting with "HUD/".
		Transform hud = SceneKit.Make("HUD", null).transform;

		GameObject scoreBackground = SceneKit.Make("Score Background", hud);
		scoreBackground.AddComponent<Image>();
		showHide(scoreBackground, null, false);
		SceneKit.Label(scoreBackground.transform, "Score", "0");

		Slider life = SceneKit.Slider(hud, "Life Slider", "Life", 0, 1, null);
		life.value = 1;
		SceneKit.Make("Fill Area", life.transform).AddComponent<Image>();
		// Only the life and progression sliders check the display-HUD option; the score background
		// does not.
		showHide(life.gameObject, null, false).CheckDisplayHUDInOption = true;

		Slider progression = SceneKit.Slider(hud, "Progression Slider", "Progression", 0, 1, null);
		showHide(progression.gameObject, null, false).CheckDisplayHUDInOption = true;

		Transform bombs = SceneKit.Make("Bombs", hud).transform;
		// Plain images named Bomb0 to Bomb4, one per bomb in the rack.
		for (int i = 0; i < BombCount; i++)
			SceneKit.Make("Bomb" + i, bombs).AddComponent<Image>();

		Transform top = SceneKit.Make("TopHint", hud).transform;
		hint(top, "TapToTakeOff", "Tap to take off", blink(), false);
		// The clips with a finishing message are the ones marked hidesItself, so those hints reset
		// once their animation ends; blink() clips loop instead.
		hint(top, "LevelNumber", "Level 1", SceneKit.Clip("HintShowAndHide", 3, false, "onDisableAnimFinished"), true);
		hint(top, "TutorialHint", "", null, false);
		// A hint for beginners: on the first levels and the easier difficulties only.
		hint(top, "LandToRepair", "Land on the runway to repair", blink(), false).GetComponent<UIShowHide>().MaxDifficultyToBeDisplayed = 1;
		hint(top, "ShortLanding", "Short landing!", SceneKit.Clip("HintShowAndHide", 3, false, "onDisableAnimFinished"), true);
		hint(top, "GameOver", "Game over\nScore: %", null, false);
		hint(top, "TapToContinue", "Tap to continue", blink(), false);

		Transform notifications = SceneKit.Make("SlideNotification", hud).transform;
		// Four empty slots, good and bad on each side; their text is filled in later.
		foreach (string name in new string[] { "GoodNotifLeft", "GoodNotifRight", "BadNotifLeft", "BadNotifRight" })
			hint(notifications, name, "", SceneKit.Clip("NotificationSlide", 2.5f, false, "onDisableAnimFinished"), true);

		Transform highScore = SceneKit.Make("HighScore", hud).transform;
		// This group has its own TapToContinue, the same name as the one under TopHint, so the two
		// differ only by their parent path.
		hint(highScore, "HighScore", "High scores", null, false);
		hint(highScore, "TapToContinue", "Tap to continue", blink(), false);
		// Ten score lines, none with a show clip; each gets its own blink Animator under the name
		// HintTextBlink.
		for (int i = 0; i < 10; i++)
		{
			Text line = hint(highScore, "Score" + i, "", null, false);
			line.gameObject.AddComponent<Animator>().AddClip(blink(), "HintTextBlink");
		}
	}
}
