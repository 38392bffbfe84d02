// The credits level's letters: CreditParameters' alphabet, one prefab a character in the order that
// getLetterIndex reads it, each a small enemy that flies down the screen and crashes when shot.
using UnityEngine;

public static class CreditLetters
{
	public const string Characters = "./0123456789abcdefghijklmnopqrstuvwxyz∞";

	/// <summary>Fills the credit parameters; the letters fly at that altitude, the player's in the credits level.</summary>
	public static void Fill(CreditParameters credits, float altitude, GameObject[] explosionFX)
	{
		GameObject crashManoeuvre = SceneKit.Manoeuvre("AnimCrash",
			(new Vector3(0, -8, 4), new Vector3(30, 0, 90), 0.5f),
			(new Vector3(0, -30, 8), new Vector3(60, 0, 270), 0.7f));
		credits.colorForSmallFont = new Color(1.0f, 0.8f, 0.2f);
		credits.timeBetwenCreditLine = 1.5f;
		credits.spawnAltitude = altitude;
		credits.scaleForSmallFont = 0.6f;
		credits.alphabet = new GameObject[Characters.Length];
		for (int i = 0; i < Characters.Length; i++)
			credits.alphabet[i] = letter(Characters[i], crashManoeuvre, explosionFX);
	}

	private static GameObject letter(char character, GameObject crashManoeuvre, GameObject[] explosionFX)
	{
		float width = "./1il".IndexOf(character) >= 0 ? 1.0f : ("mw∞".IndexOf(character) >= 0 ? 3.0f : 2.0f);
		GameObject letter = SceneKit.Prefab("Letter " + character);
		letter.tag = "Ennemy";
		ZeroBehavior zero = letter.AddComponent<ZeroBehavior>();
		zero.moveParameters.Speed = new Vector3(0, 5, 8);
		letter.AddComponent<FlyingObject>().ManoeuvreList = new GameObject[] { crashManoeuvre };
		DammageController damage = letter.AddComponent<DammageController>();
		damage.healthPoints = 2;
		damage.explosionFXPrefab = explosionFX;
		damage.colorChangeWithDamage = new Color[] { new Color(1, 0, 0), new Color(1, 0.5f, 0) };
		letter.AddComponent<AudioSource>().clip = SceneKit.Sound("LetterCrash", 1.0f);
		letter.AddComponent<Rigidbody>().useGravity = false;
		BoxCollider box = letter.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.size = new Vector3(width * 0.8f, 2, 2);

		// Named Model so that FlyingObject scales the glyph with the altitude, not the letter and its collider.
		GameObject glyph = SceneKit.Make("Model", letter.transform);
		Mesh quad = new Mesh();
		quad.vertices = new Vector3[] { new Vector3(-width * 0.5f, 0, 1), new Vector3(width * 0.5f, 0, -1), new Vector3(width * 0.5f, 0, 1), new Vector3(-width * 0.5f, 0, -1) };
		glyph.AddComponent<MeshFilter>().sharedMesh = quad;
		glyph.AddComponent<MeshRenderer>();
		glyph.AddComponent<TextMesh>().text = character.ToString();
		return letter;
	}
}
