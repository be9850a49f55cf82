// The tests' shared start: each test begins on a fresh engine stand-in, with PlayerPrefs in a folder of its own,
// XPlayerPrefs emptied (its Steam provider keeps them in memory), Photon disconnected and the language reset; the
// tests run one at a time because the engine is static.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class EngineTest : IDisposable
{
	protected readonly string folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

	protected EngineTest()
	{
		PhotonNetwork.Disconnect();
		PhotonNetwork.isMessageQueueRunning = true;
		Engine.Reset();
		PlayerPrefs.UseFolder(folder);
		PlayerPrefs.DeleteAll();
		XPlayerPrefs.DeleteAll();
	}

	public virtual void Dispose()
	{
		PhotonNetwork.Disconnect();
		Engine.Reset();
		try { Directory.Delete(folder, true); } catch (IOException) { }
	}

	/// <summary>A GameObject of the scene being built, under a parent when one is given.</summary>
	protected static GameObject Make(string name, Transform parent = null)
	{
		GameObject go = new GameObject(name);
		if (parent != null) go.transform.parent = parent;
		return go;
	}

	/// <summary>A click as the UI camera sends it.</summary>
	protected static void Click(GameObject button)
	{
		button.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
	}
}
