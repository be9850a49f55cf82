// Screenshots: ScreenShots capturing PNG files into the player's pictures folder (here a folder of the
// test's own, with a Pictures folder), at the window's size or supersized, with the GUI hidden for one frame.
using System.IO;
using UnityEngine;
using Xunit;

public class ScreenshotTests : EngineTest
{
	public ScreenshotTests() { Home("Pictures"); }

	// The Screenshot button pressed (with these keys held) for one frame, then let go.
	static void Capture(params KeyCode[] held)
	{
		foreach (KeyCode k in held) Input.SetKey(k, true);
		Input.SetButton("Screenshot", true);
		Engine.Step();
		foreach (KeyCode k in held) Input.SetKey(k, false);
		Input.SetButton("Screenshot", false);
	}

	static void Release()
	{
		Engine.Step();
	}

	// The PNG's width and height, from its header.
	static int[] Size(string file)
	{
		byte[] b = File.ReadAllBytes(file);
		return new int[] { b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19], b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23] };
	}

	[Fact]
	public void ScreenshotsAreSavedAsPngsAtTheirSizeAndTheGuiComesBackUnlessThePlayerHidIt()
	{
		GameGUIManager gui = Scenes.Load(() => Make("Screenshots").AddComponent<ScreenShots>());
		gui.screenshotSound = new AudioClip("shutter", 0.3f);
		string pictures = Path.Combine(folder, "Pictures", "McDROID Screenshots");

		Capture();
		string[] files = Directory.GetFiles(pictures, "Screenshot L1 on *.png");
		Assert.Equal(new int[] { 1280, 720 }, Size(Assert.Single(files)));
		Release();

		// Ctrl supersizes to at least 1080 rows; Alt hides the GUI for the capture's frame.
		Capture(KeyCode.LeftControl, KeyCode.LeftAlt);
		Assert.True(gui.hideGUI);
		Assert.Equal(new int[] { 2560, 1440 }, Size(Assert.Single(Directory.GetFiles(pictures, "Screenshot HRG L1 on *.png"))));
		Release();
		Assert.False(gui.hideGUI);

		// A GUI the player hid stays hidden after the capture.
		gui.hideGUI = true;
		Capture(KeyCode.LeftControl);
		Release();
		Assert.True(gui.hideGUI);
		Assert.Single(Directory.GetFiles(pictures, "Screenshot HR L1 on *.png"));
		Assert.Empty(Engine.exceptions);
	}
}
