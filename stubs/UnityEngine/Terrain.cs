// Stand-in for UnityEngine.Terrain (Unity 4): data only; holds its detail settings. activeTerrains are the enabled
// terrains on active objects.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Terrain : Behaviour
	{
		public bool castShadows = true;
		public float detailObjectDensity = 1f;
		public float heightmapPixelError = 5f;

		public static Terrain[] activeTerrains
		{
			get
			{
				List<Terrain> found = new List<Terrain>();
				foreach (Object o in FindObjectsOfType(typeof(Terrain)))
				{
					Terrain t = (Terrain)o;
					if (t != null && t.enabled && t.gameObject != null && t.gameObject.activeInHierarchy) found.Add(t);
				}
				return found.ToArray();
			}
		}
	}
}
