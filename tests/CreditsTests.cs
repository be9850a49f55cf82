// Credits: the pause menu's credits with their music, and the credits scene's Play Again going back to
// the level select.
using UnityEngine;
using Xunit;

public class CreditsTests : EngineTest
{
	[Fact]
	public void MenuCreditsPlayTheirMusicAndTheCreditSceneRestartsTheGame()
	{
		GameGUIManager gui = Scenes.Load();
		Muzak muzak = Muzak.instance;
		Tap(KeyCode.Escape);
		Press("CREDITS");
		Assert.True(gui.showCredits);
		// The game is paused: its clock stands still, the music fades on real time.
		Engine.Run(150);
		Assert.True(muzak.creditSource.isPlaying);
		// Escape closes the credits, not the menu.
		Tap(KeyCode.Escape);
		Assert.False(gui.showCredits);
		Assert.True(gui.paused);
		Engine.Run(150);
		Assert.False(muzak.creditSource.isPlaying);
		Press("BACK");

		Engine.AddScene(3, "outro", () =>
		{
			Scenes.Build();
			Make("Credits").AddComponent<CreditScene>().title = new Texture2D(256, 64);
			Make("LevelSpecifics").AddComponent<LevelSpecifics>();
		});
		// The last level's continue loads its outro scene, the credits.
		LevelManager.instance.LoadLevel("outro", true);
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "outro", 500));
		// Play Again shows three seconds after the level loads.
		Press("Play Again");
		Assert.Equal("outro", Application.loadedLevelName);
		Engine.RunFor(3f);
		Press("Play Again");
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == Scenes.levelSelect, 500));
		Assert.Empty(Engine.exceptions);
	}
}
