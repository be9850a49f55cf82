// Dialogue, tutorials, hints and level intros: the dialogue file parsed and said line by line, a
// one-time hint dialogue played once; a level intro marked as seen.
using UnityEngine;
using Xunit;

public class DialogueTests : EngineTest
{
	/// <summary>
	/// Two dialogues: "//" lines are comments and "DIALOGUE:" opens a dialogue by its id. The
	/// SHUTTLE line holds a literal backslash-n, which the test expects on screen as a line break,
	/// and it ends in "\r\n", which the test expects the label not to show.
	/// </summary>
	const string dialogueFile =
		"// the forest level\n" +
		"DIALOGUE: Welcome\n" +
		"MCDROID: Hello there.\n" +
		"ALIEN: Nobody knows me.\n" +
		"// SHUTTLE: a line left out\n" +
		"SHUTTLE: Systems online.\\nReady.\r\n" +
		"DIALOGUE: Upgrade laser mk1 first time\n" +
		"MCDROID: Twice the laser!\n";

	/// <summary>
	/// Each call builds a new Mk1 whose upgrade prefab is a Mk2 item, so the test's two calls give
	/// two separate turrets of the same kind.
	/// </summary>
	static UpgradeItem LaserMk1()
	{
		GameObject mk2 = Make("Laser Mk2");
		mk2.AddComponent<Item>().baseName = "Laser Turret Mk2";
		UpgradeItem mk1 = Make("Laser Mk1").AddComponent<UpgradeItem>();
		mk1.baseName = "Laser Turret Mk1";
		mk1.upgrade = Engine.Prefab(mk2);
		return mk1;
	}

	[Fact]
	public void DialogueFileLinesAreSaidOnceAndTheFirstUpgradeHintPlaysOnlyOnce()
	{
		AudioClip voice = new AudioClip("welcome-3-shuttle", 0.5f);
		Resources.Add("welcome-3-shuttle", voice);
		Dialogue welcome = null;
		UpgradeItem first = null, second = null;
		Scenes.Load(() =>
		{
			Scenes.Languages(Scenes.Language("English", null, dialogueFile));
			Scenes.Researchable(Scenes.Research("laser mk2", "", 10));
			Make("RecycleManager").AddComponent<RecycleManager>();
			Make("Tutorials").AddComponent<GlobalGameEventListener>();
			welcome = Make("Welcome").AddComponent<Dialogue>();
			// The id differs in case from "Welcome" in the file, yet the test expects it to play,
			// so the lookup must ignore case.
			welcome.dialogueID = "WELCOME";
			first = LaserMk1();
			second = LaserMk1();
		}, 2, "forest");
		NNDialogue panel = NNDialogue.instance;
		UILabel droid = panel.personages[(int)DialoguePersonage.McDROID].dialogueLabel;
		UILabel shuttle = panel.personages[(int)DialoguePersonage.SHUTTLE].dialogueLabel;

		welcome.gameObject.SetActive(true);
		Assert.True(Engine.RunUntil(() => shuttle.text == "Systems online.\nReady.", 1000));
		Assert.Equal("Hello there.", droid.text);
		// Voices are found by dialogue, line number (each speaker line counts, an unknown speaker's too; comments do not) and speaker.
		Assert.Same(voice, panel.personages[(int)DialoguePersonage.SHUTTLE].audio.clip);
		// Waits for the end so the check below sees a played dialogue that is idle, not one still
		// running.
		Assert.True(Engine.RunUntil(() => !DialogueManager.instance.playing, 1000));

		// Enabled again, a dialogue already played is not said again.
		welcome.gameObject.SetActive(false);
		welcome.gameObject.SetActive(true);
		Assert.False(DialogueManager.instance.playing);

		// The first upgrade of a Laser Mk1 brings on the file's second dialogue.
		first.ContinueUpgrade(10f, false);
		Assert.True(Engine.RunUntil(() => droid.text == "Twice the laser!", 1000));
		Assert.True(Engine.RunUntil(() => !DialogueManager.instance.playing, 1000));
		second.ContinueUpgrade(10f, false);
		// One frame lets the second upgrade make any dialogue of its own before they are counted.
		Engine.Step();
		Assert.Single(System.Array.FindAll(Object.FindObjectsOfType(typeof(Dialogue)), d => d.name == "Laser react Dialogue"));
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void TwoDialoguesEnabledInOneFrameAreSaidOneAfterTheOther()
	{
		Dialogue welcome = null, hint = null;
		Scenes.Load(() =>
		{
			Scenes.Languages(Scenes.Language("English", null, dialogueFile));
			welcome = Make("Welcome").AddComponent<Dialogue>();
			welcome.dialogueID = "WELCOME";
			hint = Make("Hint").AddComponent<Dialogue>();
			hint.dialogueID = "Upgrade laser mk1 first time";
		}, 2, "forest");
		NNDialogue panel = NNDialogue.instance;
		UILabel droid = panel.personages[(int)DialoguePersonage.McDROID].dialogueLabel;
		UILabel shuttle = panel.personages[(int)DialoguePersonage.SHUTTLE].dialogueLabel;

		welcome.gameObject.SetActive(true);
		// Enabled in the same frame as the welcome; once the hint's line shows, the shuttle label
		// still holds the welcome's last line, so the welcome was said in full first.
		hint.gameObject.SetActive(true);
		Assert.True(Engine.RunUntil(() => droid.text == "Twice the laser!", 1000));
		Assert.Equal("Systems online.\nReady.", shuttle.text);
		Assert.True(Engine.RunUntil(() => !DialogueManager.instance.playing, 1000));
		Assert.Empty(Engine.exceptions);
	}

	/// <summary>
	/// A flight above zero gives the camera an Animation clip lasting that many seconds; zero gives
	/// it none.
	/// </summary>
	static Camera Camera(string name, float flight = 0f)
	{
		GameObject go = Make(name);
		if (flight > 0f) go.AddComponent<Animation>().clip = new AnimationClip("fly in", flight);
		return go.AddComponent<Camera>();
	}

	[Fact]
	public void ALevelIntroWatchedToItsEndIsMarkedSeenAndJumpWhilePausedDoesNotSkipIt()
	{
		LevelStartScriptChallengeNightmare intro = null;
		LevelScene.Load(s =>
		{
			intro = s.specifics.gameObject.AddComponent<LevelStartScriptChallengeNightmare>();
			// A 2-second fly-in, which the 3 seconds run below outlast.
			intro.cameraIntro = Camera("Intro Camera", 2f);
			intro.cameraMAIN = Camera("Game Camera");
			intro.cameraVictory = Camera("Victory Camera");
			Scenes.Music();
			s.shuttle.GetComponent<ShuttleStats>().voiceAudio = s.shuttle.gameObject.AddComponent<AudioSource>();
			s.shuttle.gameObject.AddComponent<Booster>();
			s.shuttle.anim = LevelScene.Anim(s.shuttle.gameObject, "close");
			s.shuttle.dummySpider = Make("Dummy Spider");
			s.shuttle.staticShuttle = Make("Static Shuttle");
			s.shuttle.animatedPlacidDrive = Make("Placid Drive");
		});
		Assert.True(intro.cameraIntro.gameObject.activeSelf);

		// Escape pauses, Jump is pressed while paused, and Escape resumes; each Tap takes two
		// frames.
		Tap(KeyCode.Escape);
		Tap("Jump");
		Tap(KeyCode.Escape);
		Engine.RunFor(3f);
		Assert.True(intro.cameraMAIN.gameObject.activeSelf);
		Assert.False(intro.cameraIntro.gameObject.activeSelf);
		// The intro is marked seen under "levelintro-" plus the level's name, set to 1.
		Assert.Equal(1, XPlayerPrefs.GetInt("levelintro-" + LevelScene.levelName, 0));
		Assert.Empty(Engine.exceptions);
	}
}
