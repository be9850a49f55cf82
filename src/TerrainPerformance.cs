/*
 * Applies per-quality-level terrain settings to all active terrains, checking every five seconds
 * and reapplying only when the quality level has changed.
 */
using UnityEngine;
using System;

public class TerrainPerformance : MonoBehaviour
{
	[System.Serializable]
	public class QualitySetting
	{
		public string qualityLevel = "Low";
		public int heightmapPixelError = 8;
		public bool castShadow = true;
		public float detailDensity = 1;
	}
	
	public QualitySetting[] qualitySettings;
	
	int oldQualitySetting = -1;
	
	Terrain[] ts;
	
	void Start()
	{
		// Runs the load handler for the scene already open at start.
		OnLevelWasLoaded(0);
	}
	
	void OnLevelWasLoaded(int level)
	{
		ts = Terrain.activeTerrains;
		
		if (ts.Length > 0)
		{
			oldQualitySetting = -1;
			InvokeRepeating("UpdatePerformance", 5, 5);
		}
	}
	
	void UpdatePerformance()
	{
		if (oldQualitySetting != QualitySettings.GetQualityLevel())
		{
			oldQualitySetting = QualitySettings.GetQualityLevel();
			
			foreach (Terrain t in ts)
			{			
				// qualitySettings is indexed by quality level number, so it needs an entry for
				// each level.
				t.heightmapPixelError = qualitySettings[oldQualitySetting].heightmapPixelError ;
				t.castShadows = qualitySettings[oldQualitySetting].castShadow;
				t.detailObjectDensity = qualitySettings[oldQualitySetting].detailDensity;
			}
		}
	}
}
