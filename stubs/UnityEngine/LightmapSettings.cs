// Stand-in for UnityEngine.LightmapSettings and LightProbes (Unity 4): the scene's light probes, kept as data
// (none unless a scene or test sets them).
namespace UnityEngine
{
	public class LightProbes : Object
	{
		float[] values = new float[0];

		// A copy of the probes' coefficients; assigning stores a copy.
		public float[] coefficients
		{
			get { return (float[])values.Clone(); }
			set { values = value == null ? new float[0] : (float[])value.Clone(); }
		}
	}

	public sealed class LightmapSettings
	{
		public static LightProbes lightProbes;
	}
}
