// Stand-in for UnityEngine.LayerMask (Unity 4): a bit mask of layers (bit n = layer n), and the
// project's table of layer names.
using System;

namespace UnityEngine
{
	public struct LayerMask
	{
		int m_Mask;

		public int value
		{
			get { return m_Mask; }
			set { m_Mask = value; }
		}

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
		public static implicit operator LayerMask(int intVal)
		{
			LayerMask m;
			m.m_Mask = intVal;
			return m;
		}

		// Layer index -> name. 0..7 are the engine's own layers; 8 and up are the ones the game's scripts name.
		static readonly string[] layerNames = MakeNames();
		static string[] MakeNames()
		{
			string[] n = new string[32];
			n[0] = "Default";
			n[1] = "TransparentFX";
			n[2] = "Ignore Raycast";
			n[4] = "Water";
			n[8] = "GROUND";
			n[9] = "PLAYER";
			n[10] = "SEED";
			n[11] = "PICKUP";
			n[12] = "TURRET BASE";
			n[13] = "GUI";
			n[14] = "FLOATING GUI";
			return n;
		}

		// -1 for a name no layer has.
		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName)) return -1;
			for (int i = 0; i < layerNames.Length; i++)
				if (layerNames[i] == layerName) return i;
			return -1;
		}

		// "" for a layer with no name.
		public static string LayerToName(int layer)
		{
			if (layer < 0 || layer >= layerNames.Length) return "";
			return layerNames[layer] ?? "";
		}

		public override string ToString() { return m_Mask.ToString(); }
	}
}
