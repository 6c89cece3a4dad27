using System;
using System.IO;
using Host;
using UnityEngine;

/// <summary>A fresh run of the start program on its own prefs file, driven by typed commands.</summary>
public sealed class Session : IDisposable
{
	readonly string dir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

	public Session(string firstScene = "Splash", Action<Session> before = null)
	{
		Directory.CreateDirectory(dir);
		Environment.SetEnvironmentVariable("GAME_PREFS", Path.Combine(dir, "prefs.txt"));
		PlayerPrefs.Reload();
		if (before != null) before(this);
		Game.Start(firstScene);
	}

	/// <summary>Runs commands as typed at the start program; returns what the last one printed.</summary>
	public string Do(params string[] commands)
	{
		string last = "";
		foreach (string c in commands) last = Game.Command(c) ?? "";
		return last;
	}

	public string Screen() { return Game.Screen(); }

	public string Scene { get { return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name; } }

	/// <summary>Runs body with HOME on a fresh folder, its Desktop holding test_room.xml when a text is given; HOME is put back after.</summary>
	public static void OnDesktop(string testRoom, Action<string> body)
	{
		string home = Environment.GetEnvironmentVariable("HOME"), dir = Path.Combine(Path.GetTempPath(), "game-home-" + Guid.NewGuid().ToString("N"));
		string desktop = Path.Combine(dir, "Desktop");
		Directory.CreateDirectory(desktop);
		if (testRoom != null) File.WriteAllText(Path.Combine(desktop, "test_room.xml"), testRoom);
		Environment.SetEnvironmentVariable("HOME", dir);
		try { body(desktop); }
		finally { Environment.SetEnvironmentVariable("HOME", home); Directory.Delete(dir, true); }
	}

	public void Dispose()
	{
		try { Directory.Delete(dir, true); } catch (IOException) { }
	}
}
