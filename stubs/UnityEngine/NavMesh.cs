// Stand-in for UnityEngine.NavMesh (Unity 4): the flat world is one nav mesh of the Default layer, so a sample
// finds the point itself; nav mesh layer names map to indices (the engine's built-in ones first, then each new
// name the scripts ask for gets the next free index, as the project's navigation layer table would list it).
using System.Collections.Generic;

namespace UnityEngine
{
	public class NavMesh
	{
		internal const int DefaultLayer = 0;
		const int MaxLayers = 32;

		static List<string> layerNames = new List<string> { "Default", "Not Walkable", "Jump" };

		/// <summary>Finds the nav mesh point nearest sourcePosition within maxDistance on the layers in allowedMask.
		/// Everywhere is walkable Default ground, so that is the point itself; when the mask excludes Default
		/// nothing is found and the hit position is infinity.</summary>
		public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int allowedMask)
		{
			hit = new NavMeshHit();
			if ((allowedMask & (1 << DefaultLayer)) == 0 || maxDistance < 0f)
			{
				hit.position = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
				return false;
			}
			hit.position = sourcePosition;
			hit.normal = Vector3.up;
			hit.mask = 1 << DefaultLayer;
			return true;
		}

		/// <summary>The index of the named nav mesh layer, or -1 when the table is full.</summary>
		public static int GetNavMeshLayerFromName(string layerName)
		{
			int i = layerNames.IndexOf(layerName);
			if (i >= 0) return i;
			if (layerNames.Count >= MaxLayers) return -1;
			layerNames.Add(layerName);
			return layerNames.Count - 1;
		}
	}
}
