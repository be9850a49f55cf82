// Stand-in for UnityEngine.Application (Unity 4): level loading through Engine's scene registry, Quit ending the
// loop (after OnApplicationQuit, which may CancelQuit), OpenURL logged, CaptureScreenshot writing a blank PNG.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { WindowsPlayer, LinuxPlayer }

	public static class Application
	{
		/// <summary>The folder the game reads as its data folder; the start or a test may point it elsewhere.</summary>
		public static string dataPath = Path.Combine(Directory.GetCurrentDirectory(), "Data");
		public static bool runInBackground;
		public static int targetFrameRate = -1;

		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static int loadedLevel { get { return Engine.loadedLevel; } }
		public static string loadedLevelName { get { return Engine.loadedLevelName; } }
		public static bool isLoadingLevel { get { return Engine.isLoadingLevel; } }

		public static void LoadLevel(int index) { Engine.RequestLoad(index, null, false); }
		public static void LoadLevel(string name) { Engine.RequestLoad(-1, name, false); }
		public static AsyncOperation LoadLevelAsync(int index) { return Engine.RequestLoad(index, null, true); }
		public static AsyncOperation LoadLevelAsync(string name) { return Engine.RequestLoad(-1, name, true); }
		public static bool CanStreamedLevelBeLoaded(int index) { return Engine.CanLoad(index); }
		public static bool CanStreamedLevelBeLoaded(string name) { return Engine.CanLoad(name); }

		public static void Quit()
		{
			Engine.quitCancelled = false;
			Engine.SendToAll("OnApplicationQuit");
			// Cancelled, or quit already by a handler that quit again in its place.
			if (Engine.quitCancelled || Engine.quitRequested) return;
			PlayerPrefs.Save();
			Engine.quitRequested = true;
			Debug.Log("Application.Quit");
		}

		public static void CancelQuit() { Engine.quitCancelled = true; }

		public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }

		public static void CaptureScreenshot(string filename) { CaptureScreenshot(filename, 1); }

		public static void CaptureScreenshot(string filename, int superSize)
		{
			int size = Math.Max(1, superSize);
			File.WriteAllBytes(filename, new Texture2D(Screen.width * size, Screen.height * size).EncodeToPNG());
		}
	}
}
