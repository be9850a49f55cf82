using System;
using System.Runtime.InteropServices;
using UnityEngine;

public static class Utils {

	/// <summary>
	/// A byte array pinned in place for a native call: pointer is its first byte and length its
	/// size. The pin is released when the DataPointer is collected, so it lives as long as the
	/// caller holds it.
	/// </summary>
	public class DataPointer {
		public IntPtr	pointer;
		public uint		length;

		GCHandle handle;

		public DataPointer(byte[] data) {
			handle = GCHandle.Alloc(data, GCHandleType.Pinned);
			pointer = handle.AddrOfPinnedObject();
			length = (uint)data.Length;
		}

		~DataPointer() {
			if(handle.IsAllocated) handle.Free();
		}
	}

	public static DataPointer GetDataPointer(byte[] data) {
		return new DataPointer(data);
	}

	/// <summary>
	/// Sets the layer of t's GameObject and of everything below it.
	/// </summary>
	public static void SetLayerRecursively(Transform t, int layer) {
		t.gameObject.layer = layer;
		for(int i = 0; i < t.childCount; i++) {
			SetLayerRecursively(t.GetChild(i), layer);
		}
	}

	/// <summary>
	/// The names from the scene root down to t, joined by '/', e.g. "Turret/Gun/Trigger".
	/// </summary>
	public static string GetFullPath(this Transform t) {
		string path = t.name;
		while(t.parent) {
			t = t.parent;
			path = t.name + "/" + path;
		}
		return path;
	}
}
