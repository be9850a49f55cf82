// Input modes and gamepad: XInput switching between mouse and gamepad from the input, the pause menu's
// XGUI controls and the gamepad hints following it.
using UnityEngine;
using Xunit;

public class InputTests : EngineTest
{
	static void Push(string axis, float value)
	{
		Input.SetAxis(axis, value);
		Engine.Step();
		Input.SetAxis(axis, 0f);
		Engine.Step();
	}

	[Fact]
	public void GamepadTakesOverTheMenuUntilTheMouseMoves()
	{
		GameObject hint = null;
		GameGUIManager gui = Scenes.Load(() =>
		{
			Make("Interaction").AddComponent<Interaction>();
			NNGamepad gamepad = Make("Gamepad Hint").AddComponent<NNGamepad>();
			hint = gamepad.contents = Make("Press A");
			hint.transform.parent = gamepad.transform;
		});
		Tap(KeyCode.Escape);
		Assert.Equal(XInput.InputType.MOUSE, XInput.inputType);
		Assert.False(hint.activeSelf);

		Tap("Gamepad Wake Up");
		Assert.Equal(XInput.InputType.GAMEPAD, XInput.inputType);
		Engine.Step();
		Assert.True(hint.activeSelf);

		// BACK, DISPLAY OPTIONS, AUDIO OPTIONS: two pushes down, then select.
		Push("Menu Vertical", -1f);
		Push("Menu Vertical", -1f);
		Tap("Menu Select");
		// In the audio options, pushing down past the last slider stays on it (effects volume); left lowers it a tenth.
		for (int i = 0; i < 8; i++) Push("Menu Vertical", -1f);
		Push("Menu Horizontal", -1f);
		Assert.Equal(0.9f, PlayerPrefs.GetFloat("effectsVolume", 0f), 4);
		Assert.Equal(1f, PlayerPrefs.GetFloat("masterVolume", 1f));

		Push("Horizontal", 1f);
		Assert.Equal(XInput.InputType.MOUSE, XInput.inputType);
		Engine.Step();
		Assert.False(hint.activeSelf);
		Assert.Equal(-1f, XGUI.selectIndex);
		Assert.Empty(Engine.exceptions);
	}
}
