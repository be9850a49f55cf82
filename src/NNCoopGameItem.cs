/*
 * Displays one co-op game row as five text labels plus a join control whose enabled state and
 * extra geometry follow a single flag.
 */
using UnityEngine;

public class NNCoopGameItem : MonoBehaviour {

	public UILabel		time;
	public UILabel		ping;
	public UILabel		owner;
	public UILabel		stage;
	public UILabel		nPlayers;
	public UIButton		joinButton;
	public GameObject	joinGeometry;
	
	public delegate void ClickCallback();
	
	public event ClickCallback playAction;
	
	public string coopID;
	
	//------------------------------------------------------------------------------------
	public bool canJoin
	{
	set{
		// This property can only be written; it enables the join button and shows joinGeometry
		// together, so the two never disagree.
		joinButton.isEnabled = value;
		joinGeometry.gameObject.SetActive(value);
		}	
	}
	
	//------------------------------------------------------------------------------------
	public void UpdateItem(string _time, string _ping, string _owner, string _stage, string _nPlayers, bool _canJoin)
	{
		time.text		= _time;
		ping.text		= _ping;
		owner.text		= _owner;
		stage.text		= _stage;
		nPlayers.text	= _nPlayers;
		canJoin			= _canJoin;
	}
	
	//------------------------------------------------------------------------------------
	public void Setup(UIEventListener.VoidDelegate launchThis, string _time, string _ping, string _owner, string _stage, string _nPlayers, bool _canJoin, string _coopID)
	{
		coopID = _coopID;
		// Adds launchThis to the button's click listener rather than replacing it, so each Setup
		// call on the same item stacks another handler.
		UIEventListener.Get(joinButton.gameObject).onClick += launchThis;
		UpdateItem(_time, _ping, _owner, _stage, _nPlayers, _canJoin);
	}


	//------------------------------------------------------------------------------------
	public void OnClickPlay()
	{
		// Raises playAction only when something has subscribed.
		if(playAction != null) playAction();
	}
}
