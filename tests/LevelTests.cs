/*
 * The tests play the level scene through Session commands (menu clicks and option settings, then
 * tap, tilt, touch and release, volume keys and back). They check either the screen dump text or
 * components reached through the player's tag and the "Level Controller". The helpers poll the
 * game in 0.1 s steps, steer by tilting, read the runway's x from its screen line and filter
 * active scene objects. The later tests call game methods directly to check high score insertion,
 * tile compatibility, beach lookup, damage, the weapon's spacing and the short landing.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using C = TileBehavior.ConnectionType;

/// <summary>The level (scene 1) played through the start, then the rules it rests on.</summary>
public class LevelTests
{
	/// <summary>Take-off, then each tutorial step: tilt to move, slide down to climb, then a short tap (the slide's release) drops the bomb.</summary>
	private static readonly string[] sTakeOffAndTutorial = { "tap", "wait 3", "tilt 0.3 0 -0.95", "wait 0.5", "tilt 0 0 -1", "touch 540 1200", "wait 0.1", "touch 540 700", "wait 2", "release", "wait 4" };

	/// <summary>
	/// The commands in before run on the menu, such as option changes, and Play then gets 3 s to
	/// bring the level up.
	/// </summary>
	private static Session play(params string[] before)
	{
		Session session = new Session();
		session.Run(before);
		session.Run("click UI/MainMenuPanel/Play", "wait 3");
		return session;
	}

	/// <summary>
	/// These properties search the scene on every access, so after a restart they find the new
	/// session's objects.
	/// </summary>
	private static GameObject player => GameObject.FindWithTag("Player");
	private static PlayerController pilot => player.GetComponent<PlayerController>();
	private static DammageController armour => player.GetComponent<DammageController>();
	private static TerrainManager terrain => GameObject.Find("Level Controller").GetComponent<TerrainManager>();

	/// <summary>Runs the game by steps until the condition holds; false when it never did.</summary>
	private static bool until(Session session, Func<bool> condition, float seconds)
	{
		// The condition is checked before each 0.1 s wait and once more after the last one, so it
		// also gets a chance at the full time. With seconds 5 that is about 50 waits.
		for (float t = 0; t < seconds; t += 0.1f)
		{
			if (condition())
				return true;
			session.Run("wait 0.1");
		}
		return condition();
	}

	/// <summary>Tilts left or right until the player is over that x.</summary>
	private static void steerTo(Session session, float x)
	{
		// Each try tilts 0.1 toward the target for 0.02 s. The loop stops within 1.5 units of x or
		// after 200 tries (4 s), and the phone is then levelled.
		for (int i = 0; i < 200 && Mathf.Abs(x - player.transform.position.x) > 1.5f; i++)
			session.Run(x > player.transform.position.x ? "tilt 0.1 0 -1" : "tilt -0.1 0 -1", "wait 0.02");
		session.Run("tilt 0 0 -1");
	}

	/// <summary>The runway's x from its line on the screen, once the airport is there.</summary>
	private static float runwayX(Session session)
	{
		Assert.True(until(session, () => session.Screen().Contains("Runway at"), 5));
		// Group 1 is the runway's x, with an optional minus sign; the two z values are matched but
		// not used here.
		Match line = Regex.Match(session.Screen(), @"Runway at x (-?[0-9.]+), z (-?[0-9.]+) to (-?[0-9.]+)");
		Assert.True(line.Success);
		// InvariantCulture is used because the screen writes decimals with a dot.
		return float.Parse(line.Groups[1].Value, CultureInfo.InvariantCulture);
	}

	private static GameObject[] active(Func<GameObject, bool> which)
	{
		// Objects switched off are left out, so only what is in play is counted.
		return Engine.SceneObjects().Where(go => go.activeInHierarchy && which(go)).ToArray();
	}

	private static ZeroBehavior[] zeros => active(go => go.GetComponent<ZeroBehavior>() != null).Select(go => go.GetComponent<ZeroBehavior>()).ToArray();

	private static void dieIdle(Session session)
	{
		session.Run(sTakeOffAndTutorial);
		// After the tutorial no more input is given, and up to 120 s is allowed for the run to end
		// on TapToContinue.
		Assert.True(until(session, () => session.Screen().Contains("TapToContinue"), 120));
	}

	// ---------------------------------------------------------------- played through the start

	[Fact]
	public void TheLevelOpensOnARunwayReadyForTakeOff()
	{
		using Session session = play();
		string screen = session.Screen();
		Assert.Contains("HUD/Score Background/Score: \"0\"", screen);
		Assert.Contains("HUD/Life Slider: slider 1.00", screen);
		Assert.Contains("HUD/Bombs/Bomb4: image", screen);
		Assert.Contains("HUD/TopHint/TapToTakeOff: \"Tap to take off\"", screen);
		Vector3 position = player.transform.position;
		Assert.Equal(terrain.PlayerStartingPosition, position);
		// The start tile and the next three, each LevelPrefabs.TileSize further in z, are all
		// airport.
		for (int i = 0; i < 4; i++)
			Assert.Equal(TileBehavior.GlobalType.AIRPORT, terrain.getTerrainTypeAt(position + new Vector3(0, 0, i * LevelPrefabs.TileSize)));
	}

	[Fact]
	public void ATapRollsThenTakesOff()
	{
		using Session session = play();
		AudioSource engine = player.GetComponent<EngineSoundFX>().EngineAudioSource;
		// The speed is read twice, half a second apart. Being above zero and still rising shows
		// the plane rolling, while y stays at 1 on the runway.
		session.Run("tap", "wait 0.5");
		float rolling = terrain.CurrentSpeed;
		session.Run("wait 0.5");
		Assert.True(terrain.CurrentSpeed > rolling && rolling > 0);
		Assert.Equal(1, player.transform.position.y, 3);
		Assert.True(engine.isPlaying);
		session.Run("wait 3");
		Assert.True(pilot.IsReadyToTakeEnnemies);
		Assert.True(player.transform.position.y > 5);
		// Once airborne the speed has reached the terrain's ScrollingSpeed.
		Assert.Equal(terrain.ScrollingSpeed, terrain.CurrentSpeed);
		// The engine labours a little when climbing and revs up when diving.
		session.Run("touch 540 1200", "wait 0.1", "touch 540 700", "wait 1");
		Assert.InRange(engine.pitch, 0.5f, 0.99f);
		session.Run("touch 540 1700", "wait 1");
		Assert.InRange(engine.pitch, 1.01f, 3);
	}

	[Fact]
	public void TheTutorialTeachesMoveAltitudeAndBombThenIsSavedAsDone()
	{
		using Session session = play();
		session.Run("tap", "wait 3");
		Assert.Contains("TutorialHint: \"Tilt the phone to move\"", session.Screen());
		session.Run("tilt 0.3 0 -0.95", "wait 0.5", "tilt 0 0 -1");
		Assert.Contains("TutorialHint: \"Slide down to climb, slide up to dive\"", session.Screen());
		session.Run("touch 540 1200", "wait 0.1", "touch 540 700", "wait 2");
		Assert.Contains("TutorialHint: \"Tap to drop a bomb\"", session.Screen());
		string screen = session.Run("release", "wait 0.1", "show");
		Assert.Contains("GoodNotifLeft: \"Tutorial complete\"", screen);
		Assert.DoesNotContain("TutorialHint", screen);
		Assert.False(GameObject.FindWithTag("GameController").GetComponent<GameController>().ShouldDisplayTutorial);

		// Back leaves the level after the tutorial is done. The restarted session then shows no
		// hint, and the progression bar appears right after take-off.
		session.Run("back", "wait 0.1");
		using Session again = session.Restart();
		again.Run("click UI/MainMenuPanel/Play", "wait 3", "tap", "wait 4");
		screen = again.Screen();
		Assert.DoesNotContain("TutorialHint", screen);
		Assert.Contains("HUD/Progression Slider", screen);
	}

	[Fact]
	public void FlyingSteersDropsBombsAndFillsTheProgression()
	{
		using Session session = play();
		session.Run(sTakeOffAndTutorial);
		float x = player.transform.position.x;
		float progression = Session.Find<UnityEngine.UI.Slider>("HUD/Progression Slider").value;
		// Half a second of left tilt must move the player more than 5 units toward negative x.
		session.Run("tilt -0.3 0 -0.95", "wait 0.5", "tilt 0 0 -1");
		Assert.True(player.transform.position.x < x - 5);
		string screen = session.Run("tap", "wait 0.1", "show");
		Assert.Equal(LevelScene.BombCount - 1, player.GetComponent<BombRack>().CurrentBombCount);
		// One bomb is used, and the HUD loses the icon with the highest number, Bomb4, while Bomb3
		// stays.
		Assert.DoesNotContain("Bomb4", screen);
		Assert.Contains("Bomb3: image", screen);
		session.Run("wait 5");
		Assert.True(Session.Find<UnityEngine.UI.Slider>("HUD/Progression Slider").value > progression);
	}

	[Fact]
	public void VolumeKeysChangeTheAltitudeAndTheBarsStayHiddenWithoutHUD()
	{
		using Session session = play("click UI/MainMenuPanel/Options", "wait 1", "set UI/OptionMenuPanel/AltitudeControl 2", "set UI/OptionMenuPanel/ShowHUD off", "click UI/OptionMenuPanel/Back", "wait 1");
		session.Run("tap", "wait 3", "tilt 0.3 0 -0.95", "wait 0.5", "tilt 0 0 -1");
		Assert.Contains("TutorialHint: \"Volume keys to climb and dive\"", session.Screen());
		float y = player.transform.position.y;
		// Holding volume up for 2 s must climb more than 8 units.
		session.Run("volume up press", "wait 2", "volume up release");
		Assert.True(player.transform.position.y > y + 8);
		string screen = session.Run("tap", "wait 4", "show");
		Assert.True(pilot.IsReadyToTakeEnnemies);
		Assert.DoesNotContain("Life Slider", screen);
		Assert.DoesNotContain("Progression Slider", screen);
	}

	[Fact]
	public void SquadronsComeAttackAndAreShotDown()
	{
		using Session session = play();
		session.Run(sTakeOffAndTutorial);
		// Up to 30 s for the first pair of Zeros, with exactly one leader.
		Assert.True(until(session, () => zeros.Length == 2, 30));
		ZeroBehavior[] squadron = zeros;
		Assert.Equal(2, squadron.Length);
		Assert.Single(squadron, plane => plane.IsTheLeader);
		// Waits until the player has scored and lost more than a third of its life.
		Assert.True(until(session, () => pilot.Score > 0 && armour.LifePercentage < 0.66f, 60));
		// Kills here are worth 25 each, as the leader kill in the damage test shows, so the score
		// is a multiple of 25.
		Assert.Equal(0UL, pilot.Score % 25);
		Assert.NotEmpty(active(go => go.name == "PlayerLightSmoke(Clone)" || go.name == "PlayerHeavySmoke(Clone)"));
		Assert.True(zeros.Length <= 4);

		// A squadron flies the model it asked the pool for.
		GameObject gun = LevelPrefabs.AAGun();
		// A separate pool, allowed one plane on screen, is given two models. Asking for the gun
		// model must return a clone of that model, not the Zero.
		EnnemyPool pool = new EnnemyPool();
		pool.initPool(new[] { new EnnemyDifficultySettings { MaxEnnemyCountOnScreen = 1, PlanePrefabList = new[] { LevelPrefabs.Zero(), gun } } },
			EnnemyPool.PrefabList.PLANE, GameObject.FindWithTag("Boundary").GetComponent<GameBoundary>());
		Assert.Equal("AAGun(Clone)", pool.getEnnemyFromPool(gun, Vector3.zero, Quaternion.identity).name);

		// A propeller shows only when its plane pitches steeply, and not a few degrees nose down.
		GameObject propeller = new GameObject("Propeller");
		propeller.AddComponent<MeshRenderer>();
		propeller.AddComponent<PropellerAnimator>();
		propeller.transform.rotation = Quaternion.Euler(-3, 0, 0);
		// Each rotation is followed by a 0.1 s wait so PropellerAnimator's update can run before
		// the renderer is checked.
		session.Run("wait 0.1");
		Assert.False(propeller.GetComponent<MeshRenderer>().enabled);
		propeller.transform.rotation = Quaternion.Euler(-15, 0, 0);
		session.Run("wait 0.1");
		Assert.True(propeller.GetComponent<MeshRenderer>().enabled);
	}

	[Fact]
	public void ABombOnAGroundGunDestroysIt()
	{
		using Session session = play("click UI/MainMenuPanel/Options", "wait 1", "set UI/OptionMenuPanel/DifficultySlider 0.3", "click UI/OptionMenuPanel/Back", "wait 1");
		session.Run(sTakeOffAndTutorial);
		// The fall time assumes a bomb leaving at 4 units/s downward under 9.81 gravity, solving y
		// = 4t + 4.905t² for t. For y = 10: sqrt(212.2) ≈ 14.57, so t ≈ 10.57 / 9.81 ≈ 1.08 s, and
		// lead is ScrollingSpeed times that.
		float fall = (-4 + Mathf.Sqrt(16 + 19.62f * player.transform.position.y)) / 9.81f;
		float lead = terrain.ScrollingSpeed * fall;
		GameObject gun = null;
		// Only a gun more than lead + 40 ahead of the player is picked, leaving time to steer over
		// it before the drop point.
		Assert.True(until(session, () => (gun = active(go => go.GetComponent<AAGunBehavior>() != null && go.transform.position.z > player.transform.position.z + lead + 40).FirstOrDefault()) != null, 30));
		steerTo(session, gun.transform.position.x);
		// The bomb is dropped once the gun is less than lead + 1 units ahead.
		Assert.True(until(session, () => gun.transform.position.z - player.transform.position.z < lead + 1, 10));
		ulong score = pilot.Score;
		session.Run("tap", "wait 1.5");
		Assert.False(gun.activeInHierarchy);
		// A destroyed ground gun is worth exactly 50 points.
		Assert.Equal(score + 50, pilot.Score);
		Assert.NotEmpty(active(go => go.name == "BombExplosion(Clone)"));
	}

	[Fact]
	public void TheAirportComesAndALandingRepairsAndStartsLevelTwo()
	{
		using Session session = play();
		session.Run(sTakeOffAndTutorial);
		Assert.True(until(session, () => session.Screen().Contains("LandToRepair"), 40));
		steerTo(session, runwayX(session));
		// The slide is the reverse of the tutorial's climb, and it is held until the landing
		// starts.
		session.Run("touch 540 700", "wait 0.1", "touch 540 1200");
		Assert.True(until(session, () => pilot.IsLanding, 15));
		session.Run("release");
		Assert.True(until(session, () => session.Screen().Contains("Accuracy"), 10));
		Assert.True(until(session, () => session.Screen().Contains("TapToTakeOff"), 10));
		// After the landing the player sits on the runway's x, within 0.1.
		Assert.Equal(player.transform.position.x, runwayX(session), 0.1);
		Assert.Equal(1, armour.LifePercentage);
		Assert.Equal(LevelScene.BombCount, player.GetComponent<BombRack>().CurrentBombCount);
		Assert.Equal(1, GameObject.Find("Level Controller").GetComponent<LevelController>().DifficultyLevel);
		Assert.Contains("LevelNumber: \"Level 2\"", session.Screen());
		session.Run("tap", "wait 4");
		Assert.True(pilot.IsReadyToTakeEnnemies);
	}

	[Fact]
	public void FlyingPastTheAirportGivesTheSkipBonus()
	{
		using Session session = play();
		session.Run(sTakeOffAndTutorial);
		// The hit points are raised before flying on past the airport.
		armour.healthPoints = 1000;
		armour.repair(0);
		Assert.True(until(session, () => session.Screen().Contains("LandToRepair"), 40));
		ulong score = pilot.Score;
		// Without steering to the runway the landing is skipped, which brings the bonus and level
		// 2.
		Assert.True(until(session, () => session.Screen().Contains("Landing skipped"), 20));
		string screen = session.Screen();
		Assert.Contains("GoodNotifRight: \"+150 bonus points\"", screen);
		Assert.Contains("LevelNumber: \"Level 2\"", screen);
		Assert.True(pilot.Score >= score + 150);
		Assert.True(pilot.IsReadyToTakeEnnemies);
		// The runway line must then leave the screen within 10 s.
		Assert.True(until(session, () => !session.Screen().Contains("Runway at"), 10));
	}

	[Fact]
	public void GameOverWithAHighScoreShowsTheTableAndKeepsIt()
	{
		using Session session = play();
		session.Run(sTakeOffAndTutorial);
		// 500 extra points lift the score above the lower entries of the default table.
		pilot.addScore(500);
		// 70 s without input ends the game.
		string events = session.Run("wait 70");
		Assert.False(pilot.IsAlive);
		Assert.Contains("analytics: gameOver score=", events);
		Assert.False(GameObject.FindWithTag("BackgroundMusic").GetComponent<AudioSource>().isPlaying);
		string score = pilot.Score.ToString();
		Assert.Contains("GameOver: \"Game over\nScore: " + score + "\"", session.Screen());
		session.Run("tap", "wait 3");
		string table = session.Screen();
		// Searches rows Score0 to Score9 for "> YOU <", four spaces and the score padded to seven
		// digits (512 shows as 0000512).
		int rank = Array.FindIndex(Enumerable.Range(0, 10).ToArray(), i => table.Contains("Score" + i + ": \"> YOU <    " + pilot.Score.ToString("D7")));
		Assert.True(rank > 1);
		Assert.True(GameObject.Find("HUD/HighScore/Score" + rank).GetComponent<Animator>().isPlaying);
		Assert.Contains("HighScore/TapToContinue", table);
		session.Run("tap", "wait 0.1");
		Assert.Contains("UI/MainMenuPanel/Play", session.Screen());
		// The table is written to corsair.cfg in the session's data folder, and the restarted
		// session reads the same name back at that rank.
		Assert.True(File.Exists(Path.Combine(session.DataFolder, "corsair.cfg")));
		using Session again = session.Restart();
		Assert.Equal("> YOU <", GameObject.FindWithTag("GameController").GetComponent<GameController>().getHighScoreReccord(rank).name);
	}

	[Fact]
	public void GameOverWithTheBestScoreTurnsAdsOff()
	{
		using Session session = play();
		GameController game = GameObject.FindWithTag("GameController").GetComponent<GameController>();
		// Every entry is set to 1, so the idle run takes rank 0, and that turns ads off.
		foreach (HighScoreReccord reccord in game.HighScore)
			reccord.score = 1;
		dieIdle(session);
		string events = session.Run("tap", "wait 0.1");
		Assert.Contains("analytics: adDisabled", events);
		Assert.False(game.ShouldDisplayAd);
		Assert.Equal("> YOU <", game.getHighScoreReccord(0).name);
	}

	[Fact]
	public void GameOverWithoutAHighScoreReturnsToTheMenuAtOnce()
	{
		using Session session = play();
		GameController game = GameObject.FindWithTag("GameController").GetComponent<GameController>();
		// Every entry is set to 100000, so the run gets no place and a tap goes straight back to
		// the menu.
		foreach (HighScoreReccord reccord in game.HighScore)
			reccord.score = 100000;
		dieIdle(session);
		session.Run("tap", "wait 0.1");
		Assert.Contains("UI/MainMenuPanel/Play", session.Screen());
		Assert.DoesNotContain("> YOU <", game.HighScore.Select(r => r.name));
	}

	[Fact]
	public void TheBackKeyReturnsToTheMenuAndPlayWorksAgain()
	{
		using Session session = play();
		session.Run("tap", "wait 2", "back", "wait 0.1");
		Assert.Contains("UI/MainMenuPanel/Play", session.Screen());
		session.Run("click UI/MainMenuPanel/Play", "wait 3");
		Assert.Contains("TapToTakeOff", session.Screen());
		// The level reached a second time must not add another GameController.
		Assert.Single(GameObject.FindGameObjectsWithTag("GameController"));
	}

	// ---------------------------------------------------------------- rules

	[Fact]
	public void HighScoresInsertByRankAndDropTheLast()
	{
		using Session session = new Session();
		GameController game = GameObject.FindWithTag("GameController").GetComponent<GameController>();
		// insertHighScore returns the rank. 950 goes in at 1, below the default top of 1000, and
		// 2000 at 0. The table stays ten long, so the lowest defaults drop off and 300 becomes the
		// lowest.
		Assert.Equal(1, game.insertHighScore(950));
		Assert.Equal(0, game.insertHighScore(2000));
		Assert.Equal(new ulong[] { 2000, 1000, 950, 900, 800, 700, 600, 500, 400, 300 }, game.HighScore.Select(r => r.score));
		// Rank 1 now holds the default 1000 entry, which keeps its name.
		Assert.Equal("ACE", game.getHighScoreReccord(1).name);
		Assert.Equal(300UL, game.LowestHighScore);
	}

	[Fact]
	public void TilesConnectAndEachAirportStepHasOneRunwayTile()
	{
		// The tile library is kept after the session is disposed, and only its own lookups are
		// used afterwards.
		TerrainLibrary library;
		using (Session session = play())
			library = terrain.terrainLibrary;
		// Looks up tiles by name in both the normal and the airport prefab lists.
		GameObject byName(string name) => library.TilePrefabList.Concat(library.AirportTilePrefabList).First(t => t.name == name);
		string[] names(GameObject[] tiles) => tiles.Select(t => t.name).ToArray();
		// A coast with sea to the north is followed by sea, and a sea row by sea.
		Assert.Equal(new[] { "Sea" }, names(library.getCompatibleTile(null, byName("BeachSeaNorth"), null, C.ALL, C.ALL)));
		Assert.Equal(new[] { "Sea" }, names(library.getCompatibleTile(byName("Sea"), byName("Sea"), null, C.ALL, C.ALL)));
		Assert.Equal(new[] { "Forest", "Clearing" }, names(library.getCompatibleTile(byName("Forest"), byName("Forest"), null, C.ALL, C.ALL)));
		// The airport's steps: start (below it forest or sea, beside it forest or a coast), runway, runway by the tower, tower, end.
		foreach (string west in new[] { "Forest", "BeachSeaSouth" })
			foreach (string south in new[] { "Forest", "Sea" })
				Assert.Single(library.getCompatibleAirportTile(byName(west), byName(south), null, C.AIRPORT, C.ALL));
		Assert.Equal(new[] { "Runway" }, names(library.getCompatibleAirportTile(byName("Forest"), byName("RunwayStart"), null, C.AIRPORT, C.FOREST)));
		Assert.Equal(new[] { "RunwayBesideTower" }, names(library.getCompatibleAirportTile(byName("Forest"), byName("Runway"), null, C.AIRPORT, C.AIRPORT)));
		Assert.Equal(new[] { "Tower" }, names(library.getCompatibleAirportTile(byName("RunwayBesideTower"), byName("BeachSeaSouth"), null, C.ALL, C.ALL)));
		// The same query gives a different end tile when the first tile is a northern coast
		// instead of forest.
		Assert.Equal(new[] { "RunwayEnd" }, names(library.getCompatibleAirportTile(byName("Forest"), byName("Runway"), null, C.SEA | C.FOREST, C.ALL)));
		Assert.Equal(new[] { "RunwayEndShore" }, names(library.getCompatibleAirportTile(byName("BeachSeaNorth"), byName("Runway"), null, C.SEA | C.FOREST, C.ALL)));
	}

	[Fact]
	public void ABeachIsSeaOrForestByItsPixels()
	{
		using Session session = play();
		// Picks an active beach tile whose north connection is forest.
		TileBehavior beach = active(go => go.GetComponent<TileBehavior>() != null && go.GetComponent<TileBehavior>().TileType == TileBehavior.GlobalType.BEACH
			&& go.GetComponent<TileBehavior>().NorthConnection == C.FOREST).Select(go => go.GetComponent<TileBehavior>()).First();
		Vector3 center = beach.transform.position;
		// Eight units north of the centre, the detailed lookup reports forest and the same tile.
		// Eight units south it reports sea, while the plain lookup calls the whole tile BEACH.
		Assert.Equal(TileBehavior.GlobalType.FOREST, terrain.getTerrainTypeAt(center + new Vector3(0, 0, 8), true, out TileBehavior found));
		Assert.Same(beach, found);
		Assert.Equal(TileBehavior.GlobalType.SEA, terrain.getTerrainTypeAt(center - new Vector3(0, 0, 8), true, out found));
		Assert.Equal(TileBehavior.GlobalType.BEACH, terrain.getTerrainTypeAt(center));
	}

	[Fact]
	public void DamageKillsByExplosionOrCrashAndHandsTheLeadOver()
	{
		using Session session = play();
		session.Run(sTakeOffAndTutorial);
		// Waits for a settled pair (two Zeros, one leader, neither crashing) so the hand-over can
		// be seen.
		Assert.True(until(session, () => zeros.Length == 2 && zeros.Count(z => z.IsTheLeader) == 1 && zeros.All(z => z.CurrentFlyingStyle != ZeroBehavior.FlyingStyle.CRASHING), 30));
		ZeroBehavior leader = zeros.Single(z => z.IsTheLeader);
		ZeroBehavior wingman = zeros.Single(z => !z.IsTheLeader);
		ulong score = pilot.Score;
		DammageController leaderDamage = leader.GetComponent<DammageController>();
		// The explosion share is set to -1, so this kill takes the crash path, as the CRASHING
		// check after it shows.
		leaderDamage.deathByBulletExplosionPercentage = -1;
		leaderDamage.takeDamage(1000, false, true);
		Assert.Equal(ZeroBehavior.FlyingStyle.CRASHING, leader.CurrentFlyingStyle);
		Assert.True(wingman.IsTheLeader);
		// The leader's kill passes the lead to the wingman and scores 25.
		Assert.Equal(score + 25, pilot.Score);
		session.Run("wait 0.1");
		// The crashing plane plays a manoeuvre and is switched off within 10 s.
		Assert.True(leader.GetComponent<FlyingObject>().IsPlayingManoeuvre);
		Assert.True(until(session, () => !leader.gameObject.activeSelf, 10));

		score = pilot.Score;
		// With these flags the wingman is switched off at once and the score does not change.
		wingman.GetComponent<DammageController>().takeDamage(1000, true, false);
		Assert.False(wingman.gameObject.activeSelf);
		Assert.Equal(score, pilot.Score);

		armour.takeDamage(1000, true, false);
		Assert.False(pilot.IsAlive);
	}

	[Fact]
	public void TheWeaponFiresOneBulletAGapApart()
	{
		using Session session = play();
		Weapon guns = player.GetComponent<Weapon>();
		guns.startAutofire();
		session.Run("wait 0.5");
		// Only bullets left of the player's x are measured, sorted by z.
		float[] z = active(go => go.tag == "PlayerBullet" && go.transform.position.x < player.transform.position.x).Select(go => go.transform.position.z).OrderBy(v => v).ToArray();
		Assert.True(z.Length >= 4);
		for (int i = 1; i < z.Length; i++)
			Assert.InRange(z[i] - z[i - 1], guns.bulletSpeed * guns.fireRateDelay, guns.bulletSpeed * (guns.fireRateDelay + Engine.FrameTime) + 0.01f);
	}

	[Fact]
	public void ALateDescentIsAShortLandingOnTheRunway()
	{
		using Session session = play();
		session.Run(sTakeOffAndTutorial);
		Assert.True(until(session, () => session.Screen().Contains("LandToRepair"), 40));
		// The plane first descends for 2.5 s, then steers to the runway.
		session.Run("touch 540 700", "wait 0.1", "touch 540 1200", "wait 2.5", "release");
		steerTo(session, runwayX(session));
		// The approach starts only once the runway's start is more than 30 units behind the
		// player, which makes it a late descent.
		Assert.True(until(session, () => terrain.RunwayBeginLimit < player.transform.position.z - 30, 15));
		session.Run("touch 540 700", "wait 0.1", "touch 540 1200");
		Assert.True(until(session, () => pilot.IsApproaching, 5));
		session.Run("release");
		Assert.True(pilot.DoesAShortLanding);
		Assert.True(until(session, () => session.Screen().Contains("Short landing!"), 1));
		Assert.True(until(session, () => pilot.IsLanding, 5));
		Assert.True(until(session, () => session.Screen().Contains("TapToTakeOff"), 10));
		// A short landing does no crash damage, repairs fully and puts the player back at the
		// starting position.
		Assert.Equal(0, pilot.CrashLandDamagePoint);
		Assert.Equal(1, armour.LifePercentage);
		Assert.Equal(terrain.PlayerStartingPosition, player.transform.position);
	}
}
