// Stand-in for PUN classic's PhotonHandler: the hidden MonoBehaviour that hands the server's answers to the game.
// Here PhotonNetwork's operations take effect at once, and the callbacks the real server's answer would cause
// (OnJoinedLobby, OnCreatedRoom, OnJoinedRoom, OnLeftRoom ...) wait in a queue that this behaviour's Update sends on
// the next frame, while PhotonNetwork.isMessageQueueRunning is true (the game pauses it while a level loads).
// lastErrorMessage keeps the last connection or room error (a failed create or join, an operation while offline).
using System;
using System.Collections.Generic;
using UnityEngine;

public class PhotonHandler : UnityEngine.MonoBehaviour
{
	public static string lastErrorMessage = string.Empty;

	static readonly List<Action> pending = new List<Action>();

	/// <summary>Queues a callback for the next frame, making sure a handler object exists to send it.</summary>
	internal static void Enqueue(Action callback)
	{
		if (UnityEngine.Object.FindObjectOfType(typeof(PhotonHandler)) == null)
		{
			// No handler in the scene: none made yet, or the engine was reset, and the callbacks queued for the old
			// objects go with it.
			pending.Clear();
			GameObject go = new GameObject("PhotonMono");
			go.AddComponent<PhotonHandler>();
			UnityEngine.Object.DontDestroyOnLoad(go);
		}
		pending.Add(callback);
	}

	/// <summary>Sends a message to every GameObject that has an active MonoBehaviour, once each, as PUN does.</summary>
	internal static void SendMonoMessage(string methodName, params object[] args)
	{
		HashSet<GameObject> sent = new HashSet<GameObject>();
		foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(typeof(UnityEngine.MonoBehaviour)))
		{
			UnityEngine.MonoBehaviour mb = (UnityEngine.MonoBehaviour)o;
			if (!mb || !sent.Add(mb.gameObject)) continue;
			if (args != null && args.Length > 0)
				mb.gameObject.SendMessage(methodName, args[0], SendMessageOptions.DontRequireReceiver);
			else
				mb.gameObject.SendMessage(methodName, SendMessageOptions.DontRequireReceiver);
		}
	}

	internal static void ReportError(string message)
	{
		lastErrorMessage = message;
		Debug.LogError(message);
	}

	void Update()
	{
		// Only the callbacks queued before this frame go out now; one queued by a callback waits for the next frame.
		int count = pending.Count;
		while (count-- > 0 && pending.Count > 0 && PhotonNetwork.isMessageQueueRunning)
		{
			Action callback = pending[0];
			pending.RemoveAt(0);
			callback();
		}
	}
}
