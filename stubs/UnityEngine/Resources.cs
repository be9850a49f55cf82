// Stand-in for UnityEngine.Resources (Unity 4): Load answers the asset stored under that path, or null where
// no asset exists (the game's art is not here); the start or a test stores assets with Add.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Resources
	{
		static Dictionary<string, Object> assets = new Dictionary<string, Object>();

		public static void Add(string path, Object asset) { assets[path] = asset; }

		public static Object Load(string path)
		{
			Object asset;
			return assets.TryGetValue(path, out asset) ? asset : null;
		}
	}
}
