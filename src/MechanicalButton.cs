/*
 * Implements a clickable on/off button with hover and on effects, animations, sounds, and a
 * SendMessage callback to a target object. Its XOnMouseEnter, XOnMouseExit and XOnMouseDown
 * handlers are sent by MechanicalGUIManager's raycast. ToggleOn and ToggleOff are the user-driven
 * paths: they play sounds and notify the target. ForceOn and ForceOff only change the state and
 * visuals. Show and Hide switch both the collider and the geometry, so a hidden button can be
 * neither seen nor hit.
 */
using UnityEngine;

public class MechanicalButton : MonoBehaviour {
#region UnityInspector variables
	public bool on;
	public Renderer[] geometry;
	public Renderer overEffect;
	public bool allowRepeatClick=false;
	public bool canClickOff=false;
	public Renderer onEffect;
	public string onAnimationName = "down";
	public string offAnimationName = "up";
	public string pressAnimationName = "down";
	public Animation anim;
	public Collider buttonCollider;	
	
	/// <summary>
	/// _on holds the real state, and the public on field is reassigned to match it whenever the
	/// state changes.
	/// </summary>
	private bool _on=false;
	private bool _over=false;
	private float flickerStartTime;
	internal float lastClickTime;
	
	public AudioClip pressSound;
	public AudioClip activateSound;
	public AudioClip deactivateSound;
	
	public string callback;
	public string callbackParameterString;
	public GameObject target;
	
	internal object callbackParameter;

	private bool mute;
	private bool _showing=true;

	void Start()
	{
		// _on is set to the opposite of the wanted state so the Force call's guard passes, and
		// mute keeps the start-up state change silent.
		mute=true;
		if(on) {
			_on=false;
			ForceOn();		
		} 
		else {
			_on=true;
			ForceOff();
		}
		mute=false;
		
		// The sound paths play through the component's audio, so an AudioSource is added when any
		// clip is assigned.
		if( pressSound!=null || activateSound!=null || deactivateSound!=null )
		{
			if( audio==null )
				gameObject.AddComponent<AudioSource>();
		}
	}

	public void Show()
	{
		if( !_showing )
		{
			_showing = true;
			buttonCollider.enabled = true;
			for( int i=0; i<geometry.Length; i++ )
				geometry[i].enabled = true;
		}
	}

	public void Hide()
	{
		if( _showing )
		{
			_showing = false;
			buttonCollider.enabled = false;
			for( int i=0; i<geometry.Length; i++ )
				geometry[i].enabled = false;
		}
	}

	/// <summary>
	/// Unlike ToggleOn, this path neither plays the press sound nor sends the callback.
	/// </summary>
	public void ForceOn()
	{
		if (!_on) {
			if (!mute && deactivateSound) {
				audio.clip=deactivateSound;
				audio.Play();
			}
			if(onEffect) onEffect.enabled = true;
			on = _on = true;
			if( anim ) anim.Play(onAnimationName);
		}
	}
	
	public void ForceOff()
	{
		if(_on) {
			if (!mute && activateSound) {
				audio.clip=activateSound;
				audio.Play();
			}
			
			if(onEffect) onEffect.enabled = false;
			on = _on = false;
			if( anim ) anim.Play(offAnimationName);
		}
	}
		
	public void ToggleOn() {
		if( !_showing )
			return;
		
		lastClickTime = NetworkManager.time;
		// With allowRepeatClick, clicking a button that is already on replays the press sound and
		// animation and sends the callback again.
		if ((!_on) || allowRepeatClick) {
			if (pressSound) {
				audio.clip=pressSound;
				audio.Play();
			}
			
			if(onEffect) onEffect.enabled = true;
			on = _on = true;
			if(target) {
				target.SendMessage(callback,this);
			}
			if( anim ) anim.Play(pressAnimationName);
		}
	}
	
	public void ToggleOff() {
		// Unlike ToggleOn, this records the click time even while the button is hidden.
		lastClickTime = NetworkManager.time;
		if(_on) {
			if(onEffect) onEffect.enabled = false;
			on = _on = false;
			if(target) {
				target.SendMessage(callback,this);
			}
			if( anim ) anim.Play(offAnimationName);
		}
	}
	
	public void XOnMouseEnter() {
		ToggleOver();
	}
	
	public void XOnMouseExit() {
		ToggleOut();
	}
	
	/// <summary>
	/// When the button is on and both allowRepeatClick and canClickOff are set, one click runs
	/// ToggleOn and then ToggleOff, so the target receives two callbacks.
	/// </summary>
	public void XOnMouseDown() {
		if(_on) {
			if(allowRepeatClick) ToggleOn();
			if(canClickOff) ToggleOff();
		}
		else {
			ToggleOn();
		}
	}	
	
	public void ToggleOver() {
		if(overEffect && !_over) {
			_over=true;
			overEffect.enabled = true;
		}
	}
	
	public void ToggleOut() {
		if(overEffect && _over) {
			_over=false;
			overEffect.enabled = false;
		}
	}
#endregion
}
