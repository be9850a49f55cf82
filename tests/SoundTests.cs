// Music and sound: Muzak's layers following the level's threat, at the volumes the prefs give.
using UnityEngine;
using Xunit;

public class SoundTests : EngineTest
{
	static GameObject Monster(float size)
	{
		GameObject go = Make("Soldier");
		go.AddComponent<AISoldier>().monsterSize = size;
		return go;
	}

	[Fact]
	public void MusicLayersFollowTheThreatAtThePrefsVolumeSkippingALayerWithNoSource()
	{
		PlayerPrefs.SetFloat("musicVolume", 0.5f);
		PlayerPrefs.SetFloat("masterVolume", 0.8f);
		Muzak muzak = null;
		Scenes.Load(() =>
		{
			muzak = Find<Muzak>();
			muzak.zikCombo = new Muzak.ZikCombo[0];
			muzak.sourceSoft.clip = new AudioClip("soft", 60f);
			muzak.sourceNormal.clip = new AudioClip("normal", 60f);
			muzak.sourceHard = null;
			Monster(2f);
		}, 2, "forest");
		// Layer volume: its base volume x 0.8 (the music's own) x music 0.5 x master 0.8 from the prefs.
		Engine.RunFor(3f);
		Assert.True(muzak.sourceSoft.isPlaying);
		Assert.Equal(0.7f * 0.32f, muzak.sourceSoft.volume, 4);
		Assert.False(muzak.sourceNormal.isPlaying);

		GameObject mid = null, big = null;
		Engine.BuildScene(() => { mid = Monster(1.5f); big = Monster(20f); });
		Engine.RunFor(3f);
		Assert.True(muzak.sourceNormal.isPlaying);
		Assert.Equal(0.8f * 0.32f, muzak.sourceNormal.volume, 4);
		Assert.False(muzak.sourceSoft.isPlaying);

		Tap(KeyCode.Escape);
		Tap(KeyCode.Escape);
		mid.SetActive(false);
		big.SetActive(false);
		Engine.RunFor(3f);
		Assert.True(muzak.sourceSoft.isPlaying);
		Assert.False(muzak.sourceNormal.isPlaying);
		Assert.Empty(Engine.exceptions);
	}
}
