// The start: does the engine's part of booting the game on the engine stand-in. It registers the scenes that
// Application.LoadLevel builds (0, the boot scene with the Loader; 1, the title scene), builds scene 0 and runs
// the frame loop until Application.Quit, printing the game's Debug.Log lines and each NNManager mode change.
// The game data server's stand-in listens meanwhile on the port of Boot.server (127.0.0.1:8089).
using System;
using System.IO;
using UnityEngine;

namespace Host
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			PlayerPrefs.UseFolder(Path.Combine(AppContext.BaseDirectory, "prefs"));
			GameDataServer server = new GameDataServer();
			server.Start(new Uri(Boot.server).Port);
			Boot.Start(m => Console.WriteLine("NNMODE " + m));
			int frames = Boot.RunUntilQuit(100000);
			server.Stop();
			Console.WriteLine("Stopped after " + frames + " frames, " + Time.time.ToString("0.0") + " s of game time");
			return Engine.quitRequested ? 0 : 1;
		}
	}
}
