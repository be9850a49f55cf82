// Stand-in for PUN classic's PhotonStream, what OnPhotonSerializeView writes a view's state to or reads it from:
// a queue of objects, read back in the order written. PUN only serializes views towards other players; none exist
// on this machine, so the stand-in never serializes on its own.
using System.Collections.Generic;

public class PhotonStream
{
	readonly bool write;
	readonly Queue<object> data = new Queue<object>();

	public bool isWriting { get { return write; } }

	public bool isReading { get { return !write; } }

	public void SendNext(object obj)
	{
		if (!write)
		{
			UnityEngine.Debug.LogError("Error: you cannot write/send to a stream that is being read!");
			return;
		}
		data.Enqueue(obj);
	}

	public object ReceiveNext()
	{
		if (write)
		{
			UnityEngine.Debug.LogError("Error: you cannot read this stream that you are writing!");
			return null;
		}
		return data.Count > 0 ? data.Dequeue() : null;
	}
}
