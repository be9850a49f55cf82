/*
 * Relays game events from one central object to every registered GameEventListener. Components
 * register through AddListener, and each public On... method then calls the method of the same
 * name on each listener, in the order they were added, passing its arguments through unchanged.
 * Dispatch walks a snapshot of the list, skips null entries and catches exceptions per listener.
 * Each exception is logged with Debug.LogError, so one failing listener does not stop the others
 * from being notified. Callers reach the object through the static instance property, which is set
 * in Awake or found in the scene on first use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Must sit as a component on a GameObject in the scene, since both Awake and the scene search in
/// instance rely on Unity having created it.
/// </summary>
public class GameEventManager : MonoBehaviour
{
	/// <summary>
	/// Shared by every caller through instance; it holds whichever manager ran Awake last, or the
	/// one found in the scene while it was still null.
	/// </summary>
	private static GameEventManager _instance;

	/// <summary>
	/// Listeners in registration order, which is also the order events reach them; the list accepts
	/// duplicates and null entries.
	/// </summary>
	private List<GameEventListener> listeners = new List<GameEventListener>();
	
	/// <summary>
	/// Returns the cached manager and searches the scene only when the cache is empty. Unity's
	/// overloaded == treats a destroyed object as null, so after the cached manager is destroyed
	/// the next access searches again. If no active manager exists the result is null, and callers
	/// must check it.
	/// </summary>
	public static GameEventManager instance
	{
		get
		{
			if( _instance == null)
			{
				// FindObjectOfType returns null when no active GameEventManager is loaded, so the
				// cache stays null and the search repeats on every access until one appears.
				_instance = GameObject.FindObjectOfType( typeof( GameEventManager)) as GameEventManager;
			}
			
			return _instance;
		}
	}

	private void Awake()
	{
		// Overwrites any earlier cached instance, so with two managers in the scene instance
		// returns the one whose Awake ran last. Listeners already added to the other manager stay
		// with that object and miss events sent through instance.
		_instance = this;
	}

    /// <summary>
    /// No duplicate check is made: a listener added twice is called twice per event, once per
    /// entry. A null argument is stored as well and is skipped at dispatch time.
    /// </summary>
    public void AddListener( GameEventListener listener)
    {
        listeners.Add( listener);
    }

	public void OnResearched(Research r)
	{
		// The loop walks a copy of the list, so a listener added from inside a callback does not
		// disturb it; that new listener receives later events only.
		foreach (GameEventListener g in listeners.ToArray())
		{
		    // Each listener gets its own try block, so if listener 2 of 3 throws, the error is
		    // logged and listener 3 is still called. The exception is not rethrown, so the caller
		    // of OnResearched never sees it.
		    try
		    {
                // Null entries are skipped rather than removed, so they stay in the list and are
                // checked again on every later event.
                if (g != null) g.OnResearched(r);
		    }
		    catch (Exception e)
		    {
		        Debug.LogError(e);
		    }
		}
	}

	/// <summary>
	/// Follows the same pattern as OnResearched: snapshot, null skip, and per-listener catch and
	/// log. Every dispatcher below repeats it.
	/// </summary>
	public void OnPurchase(Shop.Purchaseable p)
	{
		foreach (GameEventListener g in listeners.ToArray())
		{
		    try
		    {
                if (g != null) g.OnPurchase(p);
		        
		    }
		    catch (Exception e)
		    {
		        Debug.LogError(e);
		    }
		}
	}

	public void OnMount(TurretBase tbase, TurretAI turret)
	{
		foreach (GameEventListener g in listeners.ToArray())
		{
		    try
		    {
                if (g != null) g.OnMount(tbase, turret);
		        
		    }
		    catch (Exception e)
		    {
		        Debug.LogError(e);
		    }
		}
	}

    /// <summary>
    /// The only virtual dispatcher, so a subclass can change how enable notifications are sent.
    /// Unlike the other methods, its log message names the listener and the object as well as the
    /// exception.
    /// </summary>
    public virtual void OnEnableThis( GameObject o)
    {
        foreach( GameEventListener el in listeners.ToArray())
        {
            try
            {
                if( el != null) el.OnEnableThis( o);
            }
            catch( Exception ex)
            {
                // String concatenation turns a null listener or object into an empty string here,
                // so the message still builds when o is null.
                Debug.LogError( "Error calling OnEnableThis on Listener: " + el + " for object " + o + ":\n" + ex);
            }
        }
    }

	public void OnUnmount(TurretBase tbase, TurretAI turret)
	{
		foreach (GameEventListener g in listeners.ToArray())
		{
		    try
		    {
                if (g != null) g.OnUnmount(tbase, turret);
		        
		    }
		    catch (Exception e)
		    {
		        Debug.LogError(e);
		    }
		}
	}

	public void OnUpgrade(Item oldTurret, Item newTurret)
	{
		foreach (GameEventListener g in listeners.ToArray())
		{
		    try
		    {
                if (g != null) g.OnUpgrade(oldTurret, newTurret);
		        
		    }
		    catch (Exception e)
		    {
		        Debug.LogError(e);
		    }
		}
	}

	public void OnPause()
	{
		foreach (GameEventListener g in listeners.ToArray())
		{
		    try
		    {
                if (g != null) g.OnPause();
		        
		    }
		    catch (Exception e)
		    {
		        Debug.LogError(e);
		    }
		}
	}

	public void OnUnPause()
	{
		foreach (GameEventListener g in listeners.ToArray())
		{
		    try
		    {
                if (g != null) g.OnUnPause();
		        
		    }
		    catch (Exception e)
		    {
		        Debug.LogError(e);
		    }
		}
	}
	
	public void OnKill(Item item)
	{
		foreach (GameEventListener g in listeners.ToArray())
		{
		    try
		    {
                if (g != null) g.OnKill(item);
		        
		    }
		    catch (Exception e)
		    {
		        Debug.LogError(e);
		    }
		}
	}

	public void OnSpawn(Item item)
	{
		foreach (GameEventListener g in listeners.ToArray())
		{
		    try
		    {
                if (g != null) g.OnSpawn(item);
		        
		    }
		    catch (Exception e)
		    {
		        Debug.LogError(e);
		    }
		}
	}

	public void OnPlant(Field f, Plant plant)
	{
		foreach (GameEventListener g in listeners.ToArray())
		{
		    try
		    {
                if (g != null)  g.OnPlant(f, plant);
		        
		    }
		    catch (Exception e)
		    {
		        Debug.LogError(e);
		    }
		}
	}

	public void OnSpawnFruit(Item item)
	{
		foreach (GameEventListener g in listeners.ToArray())
		{
		    try
		    {
                if (g != null) g.OnSpawnFruit(item);
		        
		    }
		    catch (Exception e)
		    {
		        Debug.LogError(e);
		    }
		}
	}

	public void OnPlantMutated(Field f, Plant oldPlant, Plant newPlant)
	{
		foreach (GameEventListener g in listeners.ToArray())
		{
		    try
		    {
                if (g != null) g.OnPlantMutated(f, oldPlant, newPlant);
		        
		    }
		    catch (Exception e)
		    {
		        Debug.LogError(e);
		    }
		}
	}
	
	public void OnEat(Item eater, Item food)
	{
		foreach (GameEventListener g in listeners.ToArray())
		{
		    try
		    {
                if (g != null) g.OnEat(eater, food);
		        
		    }
		    catch (Exception e)
		    {
		        Debug.LogError(e);
		    }
		}
	}

	public void OnMutate(Item itemFrom, Item itemTo)
	{
		foreach (GameEventListener g in listeners.ToArray())
		{
		    try
		    {
                if (g != null) g.OnMutate(itemFrom, itemTo);
		        
		    }
		    catch (Exception e)
		    {
		        Debug.LogError(e);
		    }
		}
	}
	
	public void OnPickup(Player player, TurretAI turret)
	{
		foreach (GameEventListener g in listeners.ToArray())
		{
		    try
		    {
                if (g != null) g.OnPickup(player, turret);
		        
		    }
		    catch (Exception e)
		    {
		        Debug.LogError(e);
		    }
		}
	}
	
	public void OnDrop(Player player, TurretAI turret)
	{
		foreach (GameEventListener g in listeners.ToArray())
		{
		    try
		    {
                if (g != null) g.OnDrop(player, turret);
		        
		    }
		    catch (Exception e)
		    {
		        Debug.LogError(e);
		    }
		}
	}

	public void OnDeploy(Player player, Deployable deployable)
	{
		foreach (GameEventListener g in listeners.ToArray())
		{
		    try
		    {
                if (g != null) g.OnDeploy(player, deployable);
		        
		    }
		    catch (Exception e)
		    {
		        Debug.LogError(e);
		    }
		}
	}

	/// <summary>
	/// Both numbers are passed exactly as given; nothing here checks how current relates to total,
	/// so listeners see whatever the caller sends.
	/// </summary>
	public void OnWaveStarted(int current, int total)
	{
		foreach (GameEventListener g in listeners.ToArray())
		{
		    try
		    {
                if (g != null) g.OnWaveStarted(current, total);
		        
		    }
		    catch (Exception e)
		    {
		        Debug.LogError(e);
		    }
		}
	}
	
	public void OnWaveCompleted(int current, int total)
	{
		foreach (GameEventListener g in listeners.ToArray())
		{
		    try
		    {
                if (g != null) g.OnWaveCompleted(current, total);
		        
		    }
		    catch (Exception e)
		    {
		        Debug.LogError(e);
		    }
		}
	}

	public void OnChestOpen(Item chest)
	{
		foreach (GameEventListener g in listeners.ToArray())
		{
		    try
		    {
                if (g != null) g.OnChestOpen(chest);
		        
		    }
		    catch (Exception e)
		    {
		        Debug.LogError(e);
		    }
		}
	}
	
	public void OnPlayerCollect(Item collected, Transform collector)
	{
		foreach (GameEventListener g in listeners.ToArray())
		{
		    try
		    {
                if (g != null) g.OnPlayerCollect(collected, collector);
		       
		    }
		    catch (Exception e)
		    {
		        Debug.LogError(e);
		    }
		}
	}
	
	public void OnShuttleCollect(Item collected, Transform collector)
	{
		foreach (GameEventListener g in listeners.ToArray())
		{
		    try
		    {
                if (g != null) g.OnShuttleCollect(collected, collector);
		        
		    }
		    catch (Exception e)
		    {
		        Debug.LogError(e);
		    }
		}
	}
	
	/// <summary>
	/// The player argument goes to every listener as given, including null; no check is made here.
	/// </summary>
	public void OnPlayerChange( Player player)
	{
		foreach (GameEventListener g in listeners.ToArray())
		{
		    try
		    {
                if (g != null) g.OnPlayerChange(player);
		    }
		    catch (Exception e)
		    {
		        Debug.LogError(e);
		    }
		}
	}

	public void OnNetworkPlayerDisconnected(Player player)
	{
		foreach (GameEventListener g in listeners.ToArray())
		{
		    try
		    {
                if (g != null) g.OnNetworkPlayerDisconnected(player);
		        
		    }
		    catch (Exception e)
		    {
		        Debug.LogError(e);
		    }
		}
	}

	public void OnShuttleChange( Shuttle shuttle)
	{
		foreach (GameEventListener g in listeners.ToArray())
		{
		    try
		    {
                if (g != null) g.OnShuttleChange(shuttle);
		        
		    }
		    catch (Exception e)
		    {
		        Debug.LogError(e);
		    }
		}
	}
	
	/// <summary>
	/// A generic event that carries only a name. Every listener receives every name, including null
	/// or empty ones, and each listener decides for itself which names it reacts to.
	/// </summary>
	public void OnEvent( string eventName)
	{
		foreach (GameEventListener g in listeners.ToArray())
		{
		    try
		    {
                if (g != null) g.OnEvent(eventName);
		        
		    }
		    catch (Exception e)
		    {
		        Debug.LogError(e);
		    }
		}
	}

    public void OnLevelStartScriptFinished()
    {
        foreach( GameEventListener l in listeners.ToArray())
        {
            try
            {
                if (l != null) l.OnLevelStartScriptFinished();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }
    }

    public void OnSpawnResource(Pickup p)
    {
        foreach( GameEventListener l in listeners.ToArray())
        {
            try
            {
                if (l != null) l.OnSpawnResource(p);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }
    }

	#region SP Level Events

	/// <summary>
	/// The win condition, the win and the loss are separate calls. OnLevelWinCondition does not
	/// raise OnLevelWin itself, so callers must send each event they need.
	/// </summary>
	public void OnLevelWinCondition()
	{
		foreach (GameEventListener g in listeners.ToArray())
		{
		    try
		    {
                if (g != null) g.OnLevelWinCondition();
		        
		    }
		    catch (Exception e)
		    {
		        Debug.LogError(e);
		    }
		}
	}

	public void OnLevelWin()
	{
		foreach (GameEventListener g in listeners.ToArray())
		{
		    try
		    {
                if (g != null) g.OnLevelWin();
		        
		    }
		    catch (Exception e)
		    {
		        Debug.LogError(e);
		    }
		}
	}

	public void OnLevelLose()
	{
		foreach (GameEventListener g in listeners.ToArray())
		{
		    try
		    {
                if (g != null) g.OnLevelLose();
		        
		    }
		    catch (Exception e)
		    {
		        Debug.LogError(e);
		    }
		}
	}

	#endregion
	
	/// <summary>
	/// Takes no arguments, so listeners get no old or new amount from this call and learn only that
	/// a change happened.
	/// </summary>
	public void OnGoldChange()
	{
		foreach (GameEventListener g in listeners.ToArray())
		{
		    try
		    {
                if (g != null) g.OnGoldChange();
		        
		    }
		    catch (Exception e)
		    {
		        Debug.LogError(e);
		    }
		}
	}

    public void OnNewSpeciesEncountered( Item item)
    {
        foreach (GameEventListener g in listeners.ToArray())
        {
            try
            {
                if (g != null) g.OnNewSpeciesEncountered(item);

            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }
    }
	
	public void OnCrystalize()
	{
		foreach (GameEventListener g in listeners.ToArray())
		{
		    try
		    {
                if (g != null) g.OnCrystalize();
		        
		    }
		    catch (Exception e)
		    {
		        Debug.LogError(e);
		    }
		}
	}

    public void OnBlissChanged()
    {
    }
}
