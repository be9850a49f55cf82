using System.Collections;

/// <summary>
/// Shows a range ring with a downward-facing Projector. Show restarts a coroutine that grows the
/// projector's size and far clip from zero to the range by lerpSpeed per frame, holds for a second,
/// then shrinks to 0.1 at triple speed. At the end it disables both the projector and this
/// component.
/// </summary>
public class RangeIndicator : UnityEngine.MonoBehaviour
{
	public float lerpSpeed = 0.1f;
	
	private UnityEngine.Projector proj;
	
	public void Awake()
	{
		proj = GetComponent<UnityEngine.Projector>();
		enabled = false;
		proj.enabled = false;
	}
	
	private IEnumerator Showing(float range)
	{
		enabled = true;
		proj.enabled = true;
		proj.orthographicSize = 0f;
		proj.farClipPlane = 0f;
		
		float f = proj.orthographicSize;
		while (f != range)
		{
			f = UnityEngine.Mathf.MoveTowards(proj.orthographicSize, range, lerpSpeed);
			
			proj.orthographicSize = f;
			proj.farClipPlane = f;
			
			yield return null;
		}
		
		yield return new UnityEngine.WaitForSeconds(1);
		
		f = proj.orthographicSize;
		while (f != 0.1f)
		{
			f = UnityEngine.Mathf.MoveTowards(proj.orthographicSize, 0.1f, lerpSpeed * 3);
			
			proj.orthographicSize = f;
			proj.farClipPlane = f;
			
			yield return null;
		}
		
		proj.enabled = false;
		enabled = false;
	}
	
	public void Show(float range)
	{
		// Stopping the running coroutine first makes a repeated Show restart from zero, rather
		// than leaving two animations driving one projector.
		StopAllCoroutines();
		StartCoroutine(Showing(range));
	}
	
	public void LateUpdate()
	{
		transform.forward = -UnityEngine.Vector3.up;
	}
}
