/*
 * Copies the text of a source label into the UILabel on the same GameObject whenever this
 * component is enabled or given a new source, and restarts an optional fade tween each time.
 */
using UnityEngine;

/// <summary>
///	Used to make a copy of the text from one label to another. 
/// </summary>
public class NNCopyMessage : MonoBehaviour 
{
	public UILabel 	source;
		
	UILabel 	destination;
	
	[Comment("the tween that makes this thing go transparent after a while")]
	public UITweener transparencyTween;

	//------------------------------------------------------------------------------------
	void Awake()
	{
		// Until Awake runs, destination is null and UpdateText does nothing.
		destination = GetComponent<UILabel>();
	}
	
	//------------------------------------------------------------------------------------
	void OnEnable()
	{
		UpdateText();
	}
	
	//------------------------------------------------------------------------------------
	public void SetSource( UILabel s )
	{
		source = s;
		UpdateText();
	}
	
	//------------------------------------------------------------------------------------
	public void UpdateText()
	{
		if( destination )
		{
			if( source )
			{
				destination.text = source.text;
			}
			else
			{
				// A missing source blanks the copy instead of leaving stale text.
				destination.text = string.Empty;
			}
			
			if( transparencyTween != null )
			{
				// Resetting before playing forward makes every new copy start the fade from the
				// beginning.
				transparencyTween.Reset();
				transparencyTween.Play(true);
			}
		}
	}
}
