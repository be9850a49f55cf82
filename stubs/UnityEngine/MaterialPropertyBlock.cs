// Stand-in for UnityEngine.MaterialPropertyBlock (Unity 4): the per-renderer values given with AddColor/AddFloat,
// kept by property id.
using System.Collections.Generic;

namespace UnityEngine
{
	public class MaterialPropertyBlock
	{
		internal Dictionary<int, Color> colors = new Dictionary<int, Color>();
		internal Dictionary<int, float> floats = new Dictionary<int, float>();

		public void AddColor(int nameID, Color value) { colors[nameID] = value; }

		public void AddFloat(string name, float value) { floats[Shader.PropertyToID(name)] = value; }

		public void Clear()
		{
			colors.Clear();
			floats.Clear();
		}
	}
}
