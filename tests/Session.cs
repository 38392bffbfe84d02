using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One run of the console start on a fresh data folder, driven by the same commands a user types.
/// </summary>
public sealed class Session : IDisposable
{
	public readonly string DataFolder;

	public Session() : this(Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")))
	{
	}

	public Session(string dataFolder)
	{
		DataFolder = dataFolder;
		Directory.CreateDirectory(DataFolder);
		UnityEngine.Random.InitState(1);
		ConsoleStart.Boot(DataFolder);
	}

	/// <summary>Runs the commands, one a line, and returns what the start printed.</summary>
	public string Run(params string[] commands)
	{
		TextWriter console = Console.Out;
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		try
		{
			foreach (string command in commands)
				ConsoleStart.Execute(command);
		}
		finally
		{
			Console.SetOut(console);
		}
		return output.ToString();
	}

	public string Screen()
	{
		return Run("show");
	}

	/// <summary>Starts again on the same data folder, as a new start of the game would.</summary>
	public Session Restart()
	{
		return new Session(DataFolder);
	}

	public static T Find<T>(string name) where T : Component
	{
		return GameObject.Find(name).GetComponent<T>();
	}

	public void Dispose()
	{
		if (Directory.Exists(DataFolder))
			Directory.Delete(DataFolder, true);
	}
}
