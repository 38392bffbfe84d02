// The console start: plays the engine's player for the game. It registers the scenes, loads the
// main menu, and turns each command line into device input, frames of game time or a look at the screen.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public static class ConsoleStart
{
	private const string VolumeButtonsCall = "setSendVolumeButtonEvents";

	/// <summary>Clears the world, points the data folder, loads the main menu and plays its first frame.</summary>
	public static void Boot(string dataFolder)
	{
		Engine.Reset();
		Application.persistentDataPath = dataFolder;
		Engine.RegisterScene(0, MainMenuScene.Build);
		Engine.RegisterScene(1, LevelScene.Build);
		Engine.LoadLevelNow(0);
		Engine.RunFrame();
	}

	public static void Execute(string line)
	{
		string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0)
			return;
		try
		{
			execute(words);
		}
		catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
		{
			Console.WriteLine("cannot read: " + line);
		}
	}

	private static float number(string word)
	{
		return float.Parse(word, CultureInfo.InvariantCulture);
	}

	private static void execute(string[] words)
	{
		switch (words[0])
		{
		case "wait":
			Engine.Run(number(words[1]));
			break;
		case "touch":
			Input.SetTouch(new Vector2(number(words[1]), number(words[2])));
			break;
		case "release":
			Input.ReleaseTouch();
			break;
		case "tap":
			Input.SetTouch(words.Length > 2 ? new Vector2(number(words[1]), number(words[2])) : new Vector2(Screen.width / 2, Screen.height / 2));
			Engine.RunFrame();
			Input.ReleaseTouch();
			Engine.RunFrame();
			break;
		case "tilt":
			Input.acceleration = new Vector3(number(words[1]), number(words[2]), number(words[3]));
			break;
		case "volume":
			volume(words[1], words[2]);
			break;
		case "back":
			Input.SetButton("Cancel", true);
			Engine.RunFrame();
			Input.SetButton("Cancel", false);
			Engine.RunFrame();
			break;
		case "click":
			click(words[1]);
			break;
		case "set":
			set(words[1], words[2]);
			break;
		case "show":
			Console.Write(Show());
			break;
		default:
			Console.WriteLine("unknown command: " + words[0]);
			break;
		}
	}

	/// <summary>
	/// The phone's volume keys: as the game's Android activity does, they reach the object named
	/// GameController only while the game last asked for them.
	/// </summary>
	private static void volume(string key, string action)
	{
		if ((key != "up" && key != "down") || (action != "press" && action != "release"))
		{
			Console.WriteLine("volume takes up|down press|release");
			return;
		}
		object[] last = AndroidJavaClass.LastArguments(VolumeButtonsCall);
		GameObject controller = GameObject.Find("GameController");
		if (last == null || !(bool)last[0] || controller == null)
		{
			Console.WriteLine("volume " + key + ": the phone's volume, not the game");
			return;
		}
		string method = "onButtonVolume" + (key == "up" ? "Up" : "Down") + (action == "press" ? "Pressed" : "Released");
		controller.SendMessage(method, "");
	}

	private static T find<T>(string path) where T : Component
	{
		GameObject go = GameObject.Find(path);
		T component = go == null ? null : go.GetComponent<T>();
		if (component == null)
			Console.WriteLine("nothing active at " + path + " to " + (typeof(T) == typeof(Button) ? "click" : "set"));
		return component;
	}

	private static void click(string path)
	{
		Button button = find<Button>(path);
		if (button != null)
			button.onClick.Invoke();
	}

	private static void set(string path, string value)
	{
		GameObject go = GameObject.Find(path);
		if (go != null && go.GetComponent<Slider>() != null)
			go.GetComponent<Slider>().value = number(value);
		else if (go != null && go.GetComponent<Toggle>() != null)
			go.GetComponent<Toggle>().isOn = value == "on" || value == "true";
		else if (go != null && go.GetComponent<Dropdown>() != null)
			go.GetComponent<Dropdown>().value = int.Parse(value, CultureInfo.InvariantCulture);
		else
			Console.WriteLine("nothing active at " + path + " to set");
	}

	/// <summary>The screen as text: active UI elements with what they show, then the planes, then the runway.</summary>
	public static string Show()
	{
		StringBuilder screen = new StringBuilder();
		foreach (GameObject go in Engine.SceneObjects())
		{
			if (go.transform.parent == null && go.activeSelf)
				showUI(go.transform, go.name, screen);
		}
		foreach (GameObject go in Engine.SceneObjects())
		{
			if ((go.tag == "Player" || go.tag == "Ennemy") && go.activeInHierarchy)
				screen.AppendLine(go.name + " (" + go.tag + ") at " + go.transform.position);
		}
		showRunway(screen);
		return screen.ToString();
	}

	/// <summary>The runway's axis and span while it is on screen, so that a landing can be aimed.</summary>
	private static void showRunway(StringBuilder screen)
	{
		GameObject controller = GameObject.Find("Level Controller");
		GameObject boundaryObject = GameObject.FindWithTag("Boundary");
		if (controller == null || boundaryObject == null)
			return;
		TerrainManager terrain = controller.GetComponent<TerrainManager>();
		GameBoundary boundary = boundaryObject.GetComponent<GameBoundary>();
		// Once its first tile has scrolled off, the game gives stand-in limits for a runway that is gone.
		bool runwayTileOnGround = false;
		foreach (GameObject go in Engine.SceneObjects())
		{
			TileBehavior tile = go.GetComponent<TileBehavior>();
			if (tile != null && go.activeInHierarchy && tile.TileType == TileBehavior.GlobalType.AIRPORT
				&& Mathf.Abs(go.transform.position.z - LevelPrefabs.TileSize * 0.5f - terrain.RunwayBeginLimit) < 0.01f)
				runwayTileOnGround = true;
		}
		if (runwayTileOnGround && terrain.RunwayBeginLimit < boundary.VisibleTop && terrain.RunwayEndLimit > boundary.VisibleBottom)
			screen.AppendLine(string.Format(CultureInfo.InvariantCulture, "Runway at x {0:0.0}, z {1:0.0} to {2:0.0}",
				terrain.LandingAxis, terrain.RunwayBeginLimit, terrain.RunwayEndLimit));
	}

	private static void showUI(Transform t, string path, StringBuilder screen)
	{
		string shown = null;
		if (t.GetComponent<Text>() != null)
			shown = "\"" + t.GetComponent<Text>().text + "\"";
		else if (t.GetComponent<Slider>() != null)
			shown = "slider " + t.GetComponent<Slider>().value.ToString("0.00", CultureInfo.InvariantCulture);
		else if (t.GetComponent<Toggle>() != null)
			shown = "toggle " + (t.GetComponent<Toggle>().isOn ? "on" : "off");
		else if (t.GetComponent<Dropdown>() != null)
		{
			Dropdown dropdown = t.GetComponent<Dropdown>();
			shown = "dropdown \"" + (dropdown.value < dropdown.options.Count ? dropdown.options[dropdown.value].text : "") + "\"";
		}
		else if (t.GetComponent<Button>() != null)
			shown = "button";
		else if (t.GetComponent<Image>() != null)
			shown = "image";
		if (shown != null)
			screen.AppendLine(path + ": " + shown);
		for (int i = 0; i < t.childCount; i++)
		{
			Transform child = t.GetChild(i);
			if (child.gameObject.activeSelf)
				showUI(child, path + "/" + child.name, screen);
		}
	}
}
