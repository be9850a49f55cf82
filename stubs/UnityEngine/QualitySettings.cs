// Stand-in for UnityEngine.QualitySettings (Unity 4): the quality levels by name and the current one, with the
// few settings the game changes, held as values.
namespace UnityEngine
{
	public sealed class QualitySettings
	{
		public static string[] names = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
		static int level = 3;
		public static float lodBias = 1f;
		public static int shadowCascades = 2;
		public static float shadowDistance = 150f;
		public static int vSyncCount = 1;

		public static int GetQualityLevel() { return level; }

		public static void SetQualityLevel(int index)
		{
			if (index < 0) index = 0;
			if (index > names.Length - 1) index = names.Length - 1;
			level = index;
		}

		public static void IncreaseLevel() { SetQualityLevel(level + 1); }

		public static void DecreaseLevel() { SetQualityLevel(level - 1); }
	}
}
