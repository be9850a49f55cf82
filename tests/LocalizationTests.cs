// Localization: texts in the loaded language, a missing key kept as it is, the language switched from
// the pause menu's flags.
using UnityEngine;
using Xunit;

public class LocalizationTests : EngineTest
{
	static TextMesh Text(string key)
	{
		TextMesh text = Make(key).AddComponent<TextmeshLocalize>().GetComponent<TextMesh>();
		text.text = key;
		return text;
	}

	[Fact]
	public void TextsFollowTheLanguageChosenInTheMenuAndAMissingKeyStaysAsItIs()
	{
		TextMesh play = null, scores = null;
		Localization.LanguageFile french = Scenes.Language("Francais", "PLAY = Jouer");
		french.activated = false;
		GameGUIManager gui = Scenes.Load(() =>
		{
			Scenes.Languages(Scenes.Language("English", "PLAY = Play"), Scenes.Language("Deutsch", "// menu\nPLAY = Spielen"), french);
			play = Text("PLAY");
			scores = Text("HIGH SCORES");
		});
		Assert.Equal("Play", play.text);
		Assert.Equal("HIGH SCORES", scores.text);

		Tap(KeyCode.Escape);
		Press("Deutsch flag");
		Assert.Equal("Spielen", play.text);
		Assert.Equal("HIGH SCORES", scores.text);
		Assert.Equal("Deutsch", PlayerPrefs.GetString("Language", ""));

		// A language that is not offered has no flag in the menu.
		Press("Francais flag");
		Assert.Equal("Spielen", play.text);

		Press("English flag");
		Assert.Equal("Play", play.text);
		Press("BACK");
		Assert.False(gui.paused);
		Assert.Empty(Engine.exceptions);
	}
}
