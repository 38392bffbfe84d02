using System;
using System.IO;
using UnityEngine;

public static class Program
{
	/// <summary>Starts the game on the data folder given (default: the current one), then reads commands, one a line.</summary>
	public static int Main(string[] args)
	{
		string dataFolder = args.Length > 0 ? args[0] : Directory.GetCurrentDirectory();
		// The engine's player always hands the game a data folder that exists.
		Directory.CreateDirectory(dataFolder);
		ConsoleStart.Boot(dataFolder);
		string line;
		while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
			ConsoleStart.Execute(line);
		return 0;
	}
}
