// Stand-in for UnityEngine.Time (Unity 4): a game clock that the Engine loop advances by a fixed step, scaled
// by timeScale; realtimeSinceStartup advances by the unscaled step.
namespace UnityEngine
{
	public static class Time
	{
		static float gameTime, delta, realTime, levelLoadTime, smoothDelta;
		static int frames;
		public static float timeScale = 1f;

		public static float time { get { return gameTime; } }
		public static float deltaTime { get { return delta; } }
		public static float smoothDeltaTime { get { return smoothDelta; } }
		public static float realtimeSinceStartup { get { return realTime; } }
		public static int frameCount { get { return frames; } }
		public static float timeSinceLevelLoad { get { return gameTime - levelLoadTime; } }

		internal static void Advance(float realStep)
		{
			frames++;
			realTime += realStep;
			delta = realStep * timeScale;
			smoothDelta = frames == 1 ? delta : smoothDelta + (delta - smoothDelta) * 0.2f;
			gameTime += delta;
		}

		internal static void LevelLoaded() { levelLoadTime = gameTime; }

		internal static void Reset()
		{
			gameTime = delta = realTime = levelLoadTime = smoothDelta = 0f;
			frames = 0;
			timeScale = 1f;
		}
	}
}
