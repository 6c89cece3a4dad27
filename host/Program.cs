// The start: plays the engine's part. Builds the scenes in code, runs frames, takes typed commands in
// place of a keyboard and a screen, and prints what the screen would show.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Host
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			Game.Start();
			TextReader input = Console.In;
			string line;
			while (!Engine.QuitRequested && (line = input.ReadLine()) != null)
			{
				string result = Game.Command(line);
				if (result == null) break;
				if (result.Length > 0) Console.WriteLine(result);
			}
			Engine.Quit();
			return 0;
		}
	}
}
