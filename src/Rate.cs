/// <summary>
/// Singleton kept across scene loads that hides its rating prompt at Start and then destroys
/// itself. OnDestroy puts timeScale back to 1 and unhides the game GUI. While the object lives,
/// Update nearly freezes time and shows the prompt once the level has run past timeBeforeRateMe
/// seconds.
/// </summary>
public class Rate : UnityEngine.MonoBehaviour
{
	public UnityEngine.GameObject rateUI;
	public float timeBeforeRateMe = 10f;
	private static Rate _instance;
	
	public static Rate instance
	{
		get
		{
			if (_instance == null)
				_instance = UnityEngine.Object.FindObjectOfType(typeof(Rate)) as Rate;
			
			return _instance;
		}
	}
	
	private void Awake()
	{
		if (_instance && _instance != this)
		{
			Destroy(gameObject);
			return;
		}
		_instance = this;
		transform.parent = null;
		DontDestroyOnLoad(gameObject);
	}
	
	private void Start()
	{
		rateUI.SetActive(false);
		
		// nice try
		Destroy(gameObject);
	}
	
	private void Update()
	{
		if (UnityEngine.Time.timeSinceLevelLoad > timeBeforeRateMe)
		{
			UnityEngine.Time.timeScale = 0.001f;
			GameGUIManager.instance.hideGUI = true;
			rateUI.SetActive(true);
		}
	}
	
	private void OnDestroy()
	{
		UnityEngine.Time.timeScale = 1f;
		if (GameGUIManager.instance)
		{
			GameGUIManager.instance.hideGUI = false;
		}
	}
}
