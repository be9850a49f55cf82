// Stand-in for UnityEngine.RPC (Unity 4's attribute that PUN classic uses to mark the methods PhotonView.RPC may
// call). The game writes both [RPC] (with using UnityEngine) and [UnityEngine.RPC]. PhotonView finds methods by an
// attribute of this name.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class RPC : Attribute
	{
	}
}
