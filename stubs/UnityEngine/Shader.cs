// Stand-in for UnityEngine.Shader (Unity 4): a named shader asset plus the global shader values and property ids
// (kept in tables; nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		static Dictionary<string, int> propertyIDs = new Dictionary<string, int>();
		internal static Dictionary<string, Texture> globalTextures = new Dictionary<string, Texture>();
		internal static Dictionary<string, float> globalFloats = new Dictionary<string, float>();

		public static int PropertyToID(string name)
		{
			int id;
			if (!propertyIDs.TryGetValue(name, out id))
			{
				id = propertyIDs.Count + 1;
				propertyIDs[name] = id;
			}
			return id;
		}

		public static void SetGlobalTexture(string propertyName, Texture tex) { globalTextures[propertyName] = tex; }

		public static void SetGlobalFloat(string propertyName, float value) { globalFloats[propertyName] = value; }
	}
}
