/*
 * The tests drive the credits level through Session commands (clicks, waits, the back key). They
 * then check the screen dump, the analytics lines printed to the console, and scene objects found
 * by tag or name. The credits helper can point Resources.folder at a new temporary folder holding
 * the test's own credit.txt before the click. It sets the folder back once the level controller
 * exists. until gathers console output in half-second waits until an expected line shows up.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The credits level played through the start, then the rules of the letters.</summary>
public class CreditsTests
{
	/// <summary>
	/// The count check against the letters of a line shows that each letter on screen is one object
	/// tagged "Ennemy".
	/// </summary>
	private static GameObject[] letters => GameObject.FindGameObjectsWithTag("Ennemy");
	private static CreditParameters parametersOfTheLevel => GameObject.Find("Level Controller").GetComponent<SquadronManager>().creditParameters;

	/// <summary>Starts the credits level, on a credit text of the test's own when one is given.</summary>
	private static Session credits(string text)
	{
		return credits(new Session(), text);
	}

	private static Session credits(Session session, string text)
	{
		if (text != null)
		{
			// A new GUID per call keeps two runs from sharing or overwriting the same credit.txt.
			string folder = Path.Combine(Path.GetTempPath(), "game-credits-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, "credit.txt"), text);
			Resources.folder = folder;
		}
		session.Run("click UI/MainMenuPanel/Credits");
		// Waits in 0.02 s steps until the scene has a "Level Controller". The extra wait then
		// gives the level one more step before the tests look at it.
		while (GameObject.Find("Level Controller") == null)
			session.Run("wait 0.02");
		session.Run("wait 0.02");
		// The folder is put back only after the level exists, so the level's start has already
		// seen the test's text.
		Resources.folder = Path.Combine(AppContext.BaseDirectory, "Resources");
		return session;
	}

	/// <summary>
	/// All output is kept, not just the last wait's. With seconds 120 it runs at most 240 waits of
	/// 0.5 s and stops early once expected appears.
	/// </summary>
	private static string until(Session session, string expected, float seconds)
	{
		string output = "";
		for (float t = 0; t < seconds && !output.Contains(expected); t += 0.5f)
			output += session.Run("wait 0.5");
		return output;
	}

	[Fact]
	public void LinesSpawnCentredAsLettersThatFlyDown()
	{
		using Session session = credits(null);
		string screen = session.Screen();
		Assert.DoesNotContain("Life Slider", screen);
		Assert.DoesNotContain("Progression Slider", screen);
		Assert.Contains("Player (Player) at (0.0, 25.0, 0.0)", screen);

		GameObject[] line = letters;
		// char.IsLetter leaves out the hyphen and the spaces, so sixteen letter objects are
		// expected.
		Assert.Equal("-thanks for playing".Count(char.IsLetter), line.Length);
		// The line is centred: the leftmost x equals the negative of the rightmost, to three
		// decimals.
		Assert.Equal(-line.Min(l => l.transform.position.x), line.Max(l => l.transform.position.x), 3);
		Assert.All(line, l => Assert.Equal(0.6f, l.transform.localScale.x));
		Assert.All(line, l => Assert.Equal(parametersOfTheLevel.colorForSmallFont, l.GetComponentInChildren<TextMesh>().color));
		float z = line[0].transform.position.z;

		// After 1.6 s the seven letters of the second line have spawned at full scale, and the
		// first line has moved more than 10 units down in z.
		session.Run("wait 1.6");
		GameObject[] second = letters.Except(line).ToArray();
		Assert.Equal("thegame".Length, second.Length);
		Assert.All(second, l => Assert.Equal(1f, l.transform.localScale.x));
		Assert.True(line[0].transform.position.z < z - 10);
	}

	[Fact]
	public void ThePlayerShootsTheLettersAheadWhichCrash()
	{
		using Session session = credits(null);
		PlayerController player = GameObject.FindWithTag("Player").GetComponent<PlayerController>();
		ZeroBehavior hit = null;
		// Up to 750 steps of 0.02 s, which is 15 s of game time, waiting for any letter to switch
		// to the CRASHING style.
		for (int i = 0; i < 750 && hit == null; i++)
		{
			session.Run("wait 0.02");
			hit = letters.Select(l => l.GetComponent<ZeroBehavior>()).FirstOrDefault(l => l.CurrentFlyingStyle == ZeroBehavior.FlyingStyle.CRASHING);
		}
		Assert.NotNull(hit);
		Assert.True(player.IsShooting);
		Assert.True(player.Score >= 10);
		// The score is positive and a whole multiple of 10.
		Assert.Equal(0UL, player.Score % 10);
	}

	[Fact]
	public void AfterTheLastLineTheMenuComesBackAndThePlayCountIsSaved()
	{
		using Session session = credits(null);
		// 120 s is allowed for the whole default credit text to play out.
		string output = until(session, "analytics: creditPlayed", 120);
		Assert.Contains("analytics: creditPlayed creditPlayedTimes=1 hasPlayerFoundEasterEgg=True", output);
		Assert.DoesNotContain("creditCleared", output);
		Assert.Contains("UI/MainMenuPanel/Play: button", session.Screen());

		using Session again = credits(session.Restart(), " 1\n");
		output = until(again, "analytics: creditPlayed", 60);
		Assert.Contains("analytics: creditPlayed creditPlayedTimes=2", output);
	}

	[Fact]
	public void APerfectClearShowsTheRewardAndAdsComeLessOften()
	{
		using Session session = credits(" m\n");
		string output = until(session, "analytics: creditCleared", 20);
		Assert.Contains("analytics: creditCleared creditPlayedTimes=0", output);
		string screen = session.Screen();
		Assert.Contains("HUD/TopHint/LevelNumber: \"Credits cleared!\"", screen);
		Assert.Contains("GoodNotifLeft: \"Hidden reward found\"", screen);
		Assert.Contains("GoodNotifRight: \"Ads come less often\"", screen);

		output = until(session, "analytics: creditPlayed", 10);
		Assert.Contains("creditPlayedTimes=1", output);
		GameController game = GameObject.FindWithTag("GameController").GetComponent<GameController>();
		Assert.True(game.IsCreditLevelCleared);
		// After the clear, starting a normal game must leave NextAdCounter at 11.
		session.Run("wait 1", "click UI/MainMenuPanel/Play", "wait 2");
		Assert.Equal(11, game.NextAdCounter);
	}

	[Fact]
	public void TheBackKeyReturnsToTheMenu()
	{
		using Session session = credits(null);
		// Leaving with the back key still counts as one play of the credits.
		string output = session.Run("wait 1", "back", "wait 0.1");
		Assert.Contains("analytics: creditPlayed creditPlayedTimes=1", output);
		Assert.Contains("UI/MainMenuPanel/Play: button", session.Screen());
	}

	[Fact]
	public void LettersAreFoundByIndexAndMeasuredByWidth()
	{
		using Session session = credits(null);
		CreditParameters parameters = parametersOfTheLevel;
		// The alphabet has 39 glyphs: '.' at 0, '0' at 2, 'a' at 12, '∞' at 38. A space or '#' has
		// no object but takes the width of '.', and line breaks take no width.
		Assert.Equal(39, parameters.alphabet.Length);
		Assert.Same(parameters.alphabet[0], parameters.getLetterGameObject('.'));
		Assert.Same(parameters.alphabet[2], parameters.getLetterGameObject('0'));
		Assert.Same(parameters.alphabet[12], parameters.getLetterGameObject('a'));
		Assert.Same(parameters.alphabet[38], parameters.getLetterGameObject('∞'));
		Assert.Null(parameters.getLetterGameObject(' '));
		Assert.Null(parameters.getLetterGameObject('#'));
		Assert.Equal(3f, parameters.getLetterWidth('m'), 3);
		Assert.Equal(parameters.getLetterWidth('.'), parameters.getLetterWidth(' '));
		Assert.Equal(parameters.getLetterWidth('.'), parameters.getLetterWidth('#'));
		Assert.Equal(0f, parameters.getLetterWidth('\n'));
		Assert.Equal(0f, parameters.getLetterWidth('\r'));
	}
}
