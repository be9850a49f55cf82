using UnityEngine;

/// <summary>
/// Reports a level win once every object in destroyMeToWin is gone.
/// </summary>
public class DestroySomethingWinCondition : MonoBehaviour
{

	bool	triggered;
	public	GameObject[] destroyMeToWin;
	
	// Update is called once per frame
	public void Update()
	{

		if(!triggered)
		{
			bool	allDestroyed =	true;
			
			for( int index = 0; index < destroyMeToWin.Length; index++ )
				if( destroyMeToWin[index] && !RecycleManager.instance.IsRecycled( destroyMeToWin[index] ) )
					allDestroyed =	false;
			
			// Destroyed Unity objects compare false and a unit that died is recycled, so an empty
			// array or all entries gone or recycled counts as a win. Nothing here sets triggered, so
			// this fires every frame once true.
			if( allDestroyed )
				Level.instance.WinConditionAchieved();
			
		}

	}
}
