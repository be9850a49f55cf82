// Stand-in for NGUI's NGUITools (NGUI 2.x): helpers to add children, destroy, find a component in the parents and switch objects on and off.
using UnityEngine;

static public class NGUITools
{
	/// <summary>
	/// Instantiates the prefab as a child of parent, with an identity local transform and the parent's layer.
	/// </summary>
	static public GameObject AddChild (GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab) as GameObject;
		if (go != null && parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	/// <summary>
	/// Destroys the object; a GameObject is first taken out of its parent, so it is gone from the
	/// parent's children (and from a grid's next Reposition) at once.
	/// </summary>
	static public void Destroy (Object obj)
	{
		if (obj == null) return;
		GameObject go = obj as GameObject;
		if (go != null) go.transform.parent = null;
		Object.Destroy(obj);
	}

	/// <summary>
	/// The first T on the object or one of its parents, or null.
	/// </summary>
	static public T FindInParents<T> (GameObject go) where T : Component
	{
		if (go == null) return null;
		Transform t = go.transform;
		while (t != null)
		{
			T comp = t.GetComponent<T>();
			if (comp != null) return comp;
			t = t.parent;
		}
		return null;
	}

	static public void SetActive (GameObject go, bool state)
	{
		if (go != null) go.SetActive(state);
	}
}
