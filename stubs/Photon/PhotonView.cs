// Stand-in for PUN classic's PhotonView: the network identity of a GameObject (viewID; the owner is viewID /
// PhotonNetwork.MAX_VIEW_IDS, 0 for a scene view) and the way to call [RPC] methods on it.
//
// RPC here: every RPC runs on this machine, at once, on the [RPC] methods of this GameObject's MonoBehaviours
// (matched by name and by the arguments' count and types; a trailing PhotonMessageInfo parameter gets one naming the
// local player as sender). Who is reached:
//  - AllBuffered and MasterClient reach the local player. In a room the local player is the master client (no one
//    else is ever in it); offline and in the lobby the local player has the master's part too, as
//    NetworkManager.isMaster treats single-player, so these run locally then as well (as PUN's offline mode does).
//    The game sends to MasterClient only from non-master co-op paths, so single-player never reaches them.
//  - Others reach nobody: no other player exists. The game sends almost all of its RPCs to Others, often in
//    single-player too, and these do nothing, as the real one does with nobody else in the room.
//  - A PhotonPlayer: reached only when it is the local player.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

public class PhotonView : UnityEngine.MonoBehaviour
{
	[SerializeField]
	int viewIdField;

	/// <summary>The component whose OnPhotonSerializeView this view would send to other players.</summary>
	public Component observed;

	public ViewSynchronization synchronization;

	/// <summary>Set by the game on views whose scene view ID it allocated at run time; only the game reads it.</summary>
	public bool runtimeSceneView;

	/// <summary>The view ID of the PhotonNetwork.Instantiate call that made this view; nothing here does such a call.</summary>
	public int instantiationId;

	/// <summary>The level prefix the view was made with; nothing here sets one.</summary>
	public int prefix;

	static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();

	public int viewID
	{
		get { return viewIdField; }
		set
		{
			Unregister();
			viewIdField = value;
			Register();
		}
	}

	public int ownerId
	{
		get { return viewIdField / PhotonNetwork.MAX_VIEW_IDS; }
	}

	/// <summary>The player who owns this view, or null for a scene view or an owner who is not here.</summary>
	public PhotonPlayer owner
	{
		get { return PhotonPlayer.Find(ownerId); }
	}

	public bool isSceneView
	{
		get { return ownerId == 0; }
	}

	/// <summary>
	/// The local player's view: its ID is in the local player's range, or it is a scene view and the local player
	/// is the master client (or offline/in the lobby, where the local player has the master's part).
	/// </summary>
	public bool isMine
	{
		get
		{
			if (ownerId == PhotonNetwork.player.ID) return true;
			return isSceneView && (PhotonNetwork.room == null || PhotonNetwork.isMasterClient);
		}
	}

	void Awake()
	{
		Register();
	}

	void OnDestroy()
	{
		Unregister();
		PhotonNetwork.UnAllocateViewID(viewIdField);
	}

	void Register()
	{
		if (viewIdField != 0) views[viewIdField] = this;
	}

	void Unregister()
	{
		PhotonView v;
		if (views.TryGetValue(viewIdField, out v) && ReferenceEquals(v, this)) views.Remove(viewIdField);
	}

	/// <summary>True while a live view has this ID.</summary>
	internal static bool InUse(int id)
	{
		return Find(id) != null;
	}

	/// <summary>The live views, for PhotonNetwork.DestroyPlayerObjects.</summary>
	internal static List<PhotonView> All()
	{
		List<PhotonView> list = new List<PhotonView>();
		foreach (PhotonView v in new List<PhotonView>(views.Values))
			if (v) list.Add(v);
		return list;
	}

	/// <summary>The view with this ID (also on an inactive GameObject once its ID was set), or null.</summary>
	public static PhotonView Find(int viewID)
	{
		if (viewID == 0) return null;
		PhotonView v;
		if (views.TryGetValue(viewID, out v))
		{
			if (v && v.viewIdField == viewID) return v;
			views.Remove(viewID);
		}
		// A view whose ID came with its object (a copy, or a scene object not yet awake) registers when found.
		foreach (UnityEngine.Object o in FindObjectsOfType(typeof(PhotonView)))
		{
			PhotonView found = (PhotonView)o;
			if (found.viewIdField == viewID)
			{
				views[viewID] = found;
				return found;
			}
		}
		return null;
	}

	public void RPC(string methodName, PhotonTargets target, params object[] parameters)
	{
		bool local;
		switch (target)
		{
			case PhotonTargets.AllBuffered:
				local = true;
				break;
			case PhotonTargets.MasterClient:
				local = PhotonNetwork.room == null || PhotonNetwork.isMasterClient;
				break;
			default:
				local = false;	// Others: nobody else is here.
				break;
		}
		if (local) ExecuteRpc(methodName, parameters);
	}

	public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
	{
		if (targetPlayer == null)
		{
			Debug.LogError("RPC " + methodName + " can't be sent to target PhotonPlayer being null!");
			return;
		}
		if (targetPlayer.isLocal) ExecuteRpc(methodName, parameters);
	}

	void ExecuteRpc(string methodName, object[] args)
	{
		if (!this)
		{
			Debug.LogError("RPC " + methodName + " was sent through a destroyed PhotonView.");
			return;
		}
		if (args == null) args = new object[0];
		bool found = false;
		foreach (UnityEngine.MonoBehaviour mb in GetComponents<UnityEngine.MonoBehaviour>())
		{
			if (!mb) continue;
			bool wantsInfo;
			MethodInfo m = FindRpcMethod(mb.GetType(), methodName, args, out wantsInfo);
			if (m == null) continue;
			found = true;
			object[] callArgs = args;
			if (wantsInfo)
			{
				callArgs = new object[args.Length + 1];
				Array.Copy(args, callArgs, args.Length);
				callArgs[args.Length] = new PhotonMessageInfo(PhotonNetwork.player);
			}
			try
			{
				m.Invoke(mb, callArgs);
			}
			catch (TargetInvocationException e)
			{
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
			}
		}
		if (!found)
			Debug.LogError("PhotonView with ID " + viewIdField + " has no method \"" + methodName + "\" marked with the [RPC] attribute taking "
				+ args.Length + " argument(s) of these types. (" + name + ")");
	}

	static readonly Dictionary<string, List<MethodInfo>> rpcMethods = new Dictionary<string, List<MethodInfo>>();

	/// <summary>The [RPC] method of this name whose parameters take these arguments (with or without a trailing PhotonMessageInfo).</summary>
	static MethodInfo FindRpcMethod(Type type, string methodName, object[] args, out bool wantsInfo)
	{
		wantsInfo = false;
		foreach (MethodInfo m in RpcMethods(type, methodName))
		{
			ParameterInfo[] ps = m.GetParameters();
			int n = ps.Length;
			bool info = n == args.Length + 1 && ps[n - 1].ParameterType == typeof(PhotonMessageInfo);
			if (n != args.Length && !info) continue;
			bool ok = true;
			for (int i = 0; i < args.Length && ok; i++)
			{
				Type pt = ps[i].ParameterType;
				ok = args[i] == null ? (!pt.IsValueType || Nullable.GetUnderlyingType(pt) != null) : pt.IsInstanceOfType(args[i]);
			}
			if (!ok) continue;
			wantsInfo = info;
			return m;
		}
		return null;
	}

	static List<MethodInfo> RpcMethods(Type type, string methodName)
	{
		string key = type.AssemblyQualifiedName + ":" + methodName;
		List<MethodInfo> list;
		if (rpcMethods.TryGetValue(key, out list)) return list;
		list = new List<MethodInfo>();
		HashSet<MethodInfo> overridden = new HashSet<MethodInfo>();
		for (Type t = type; t != null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
		{
			foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (m.Name != methodName || !IsRpc(m)) continue;
				// An override stands for the virtual method it overrides; calling it dispatches to the derived one.
				if (m.IsVirtual && !overridden.Add(m.GetBaseDefinition())) continue;
				list.Add(m);
			}
		}
		rpcMethods[key] = list;
		return list;
	}

	static bool IsRpc(MethodInfo m)
	{
		foreach (object a in m.GetCustomAttributes(true))
			if (a.GetType().Name == "RPC") return true;
		return false;
	}
}
