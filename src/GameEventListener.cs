/*
 * Base class for components that react to game events. Every handler is an empty virtual default,
 * so subclasses override only the events they need. Field's plant setter, for example, raises
 * OnPlant through GameEventManager. Awake adds the component to GameEventManager's listeners and
 * then calls AwakeListener.
 */
using UnityEngine;

public class GameEventListener : MonoBehaviour
{
	public virtual void OnResearched(Research r)
	{
	}

	public virtual void OnPurchase(Shop.Purchaseable p)
	{
	}

	public virtual void OnMount(TurretBase tbase, TurretAI turret)
	{
	}

	public virtual void OnEnableThis(GameObject o)
	{
	}

	public virtual void OnPause()
	{
	}

	public virtual void OnUnPause()
	{
	}

	public virtual void OnUnmount(TurretBase tbase, TurretAI turret)
	{
	}

	public virtual void OnUpgrade(Item oldTurret, Item newTurret)
	{
	}

	public virtual void OnKill(Item item)
	{
	}

	public virtual void OnSpawn(Item item)
	{
	}

	public virtual void OnPlant(Field field, Plant plant)
	{
	}

	public virtual void OnSpawnFruit(Item item)
	{
	}

	public virtual void OnPlantMutated(Field field, Plant oldPlant, Plant newPlant)
	{
	}

	public virtual void OnMutate(Item itemFrom, Item itemTo)
	{
	}

	public virtual void OnEat(Item eater, Item food)
	{
	}

	public virtual void OnPickup(Player player, TurretAI turret)
	{
	}

	public virtual void OnDrop(Player player, TurretAI turret)
	{
	}

	public virtual void OnDeploy(Player player, Deployable deployed)
	{
	}

	public virtual void OnWaveStarted(int current, int total)
	{
	}

	public virtual void OnWaveCompleted(int current, int total)
	{
	}

	public virtual void OnChestOpen(Item chest)
	{
	}

	public virtual void OnPlayerCollect(Item collected, Transform collector)
	{
	}

	public virtual void OnShuttleCollect(Item collected, Transform collector)
	{
	}

	public virtual void OnStatsChange(Stats s)
	{
	}

	public virtual void OnPlayerChange(Player player)
	{
	}

	public virtual void OnNetworkPlayerDisconnected(Player player)
	{
	}

	public virtual void OnShuttleChange(Shuttle shuttle)
	{
	}

	public virtual void OnEvent(string eventName)
	{
	}

	public virtual void OnLevelStartScriptFinished()
	{
	}

	public virtual void OnSpawnResource(Pickup p)
	{
	}

	public virtual void OnLevelWinCondition()
	{
	}

	public virtual void OnLevelWin()
	{
	}

	public virtual void OnLevelLose()
	{
	}

	public virtual void OnGoldChange()
	{
	}

	public virtual void OnNewSpeciesEncountered(Item item)
	{
	}

	public virtual void OnCrystalize()
	{
	}

	/// <summary>
	/// Subclasses put their start-up work here rather than overriding Awake. It runs right after
	/// registration, so the listener is already added when it runs.
	/// </summary>
	public virtual void AwakeListener()
	{
	}

	/// <summary>
	/// An override of Awake that doesn't call the base leaves the listener unregistered, and
	/// AwakeListener is then not called.
	/// </summary>
	public virtual void Awake()
	{
		GameEventManager.instance.AddListener(this);
		AwakeListener();
	}
}
