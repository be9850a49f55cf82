/*
 * In play mode, copies the scene's light probes on awake and scales every coefficient by 1.6.
 * SetNightLightprobes instead dims coefficients and sets a dark blue ambient light.
 */
using UnityEngine;

public class LightProbeSetup : MonoBehaviour {

	private void Awake() {
		DoubleLightProbes();
	}
	
	private void DoubleLightProbes() {
		if(!Application.isPlaying) return;
		if(LightmapSettings.lightProbes!=null) {
			// Works on a copy, so the stored probe asset is left unchanged.
			LightmapSettings.lightProbes = Instantiate(LightmapSettings.lightProbes) as LightProbes;
			float[] vals = LightmapSettings.lightProbes.coefficients;
			for(int i=0; i<vals.Length; i++) {
				vals[i]*=1.6f;
			}
			LightmapSettings.lightProbes.coefficients = vals;
		}
	}
	
	public static void SetNightLightprobes() {
		if(!Application.isPlaying) return;
		LightmapSettings.lightProbes = Instantiate(LightmapSettings.lightProbes) as LightProbes;
		float[] vals = LightmapSettings.lightProbes.coefficients;
		for(int i=0; i<vals.Length; i++) {
			// Indices 0, 1, 3 and 4 are scaled by 0.3; 2 and 5 keep their value.
			if(i%3!=2) {
				vals[i]*=0.3f;
			}
		}
		LightmapSettings.lightProbes.coefficients = vals;
		
		RenderSettings.ambientLight = new Color(0.1f,0.1f,0.3f,1);
	}
}
