/*
 * Floating number or text that pops up, drifts and fades out, then is handed back to
 * RecycleManager. One of the Set methods configures it. Each Set method stamps the start time,
 * picks a scale and a fade length from the amount, writes the same text into the foreground and
 * background meshes, stores their colours and picks a random sideways direction. Update evaluates
 * the alpha, rise and drift curves at the elapsed time divided by fadeTimeModifier, pushing the
 * colours through MaterialPropertyBlocks instead of editing the materials. LateUpdate keeps the
 * text facing the camera.
 */
using UnityEngine;

public class DamageFloatText : MonoBehaviour 
{
    public AnimationCurve yChange;
    public AnimationCurve xChange;
    public AnimationCurve alphaChange;
	public TextMesh foreground;
	public TextMesh background;
    /// <summary>
    /// Colours are kept between frames so that Update changes only their alpha.
    /// </summary>
    Color fgc;
    Color bgc;
    MaterialPropertyBlock fgMaterialBlock;
    MaterialPropertyBlock bgMaterialBlock;
    int colorPropID;
    /// <summary>
    /// Sideways drift factor in -1..1 that scales xChange.
    /// </summary>
    float dir;
    float awakeTime;
    Camera cam;
	
	public float minScale = 0.1f;
	public float maxScale = 2f;
	public float maxDamage = 50f;
	
	public Color enemyDamageColour = Color.yellow;
	public Color enemyBackgroundColour = Color.black;
	
	public Color friendlyDamageColour = Color.red;
    public Color friendlyBackgroundColour = Color.white;

    public Color healColour = Color.green;

    public Color scoreColour = Color.white;
    public Color scoreBackgroundColour = Color.cyan;

    public Color goldColour = Color.yellow;
    public Color goldBackgroundColour = Color.white;

    public Color resourceColour = Color.blue;
    public Color resourceBackgroundColour = Color.blue;

    /// <summary>
    /// Divides the elapsed time before the curves are evaluated, so a value of 2 plays them at half
    /// speed and the text lasts twice as long.
    /// </summary>
    private float fadeTimeModifier = 1f;
	
    public void SetScore(int amount)
    {
        awakeTime = NetworkManager.time;

        // A score of 500 gives a scale halfway between min and max, 1.05 with the defaults, and
        // the scale stops growing at 1000. The fade stays at 1 up to 1000 and then grows to 10 at
        // 10000.
        float s = Mathf.Lerp(minScale, maxScale, amount / 1000f);
        fadeTimeModifier = Mathf.Clamp(amount / 1000f, 1f, 10f);
        transform.localScale = Vector3.one * s;

        string s2 = "+" + amount;

        background.text = foreground.text = s2;

        fgMaterialBlock.Clear();
        fgMaterialBlock.AddColor(colorPropID, fgc = scoreColour);
        
        bgMaterialBlock.Clear();
        bgMaterialBlock.AddColor(colorPropID, bgc = scoreBackgroundColour);

        // Random.value in 0..1 maps to a drift factor in -1..1.
        dir = 2f * (0.5f - Random.value);
        Face();
    }

    public void SetGold(int amount)
    {
        awakeTime = NetworkManager.time;

        // The scale uses the absolute amount, so -50 and +50 are the same size. The fade uses the
        // signed amount, so any loss fades at the base speed.
        float s = Mathf.Lerp(minScale, maxScale, Mathf.Abs(amount) / 100f);
        transform.localScale = Vector3.one * s;
        fadeTimeModifier = Mathf.Clamp(amount / 100f, 1f, 10f);

        string s2;

        // Negative amounts already carry their minus sign from ToString, and zero shows as 0
        // without a plus.
        if(amount > 0)
        {
            s2 = "+" + amount;
        }
        else
        {
            s2 = amount.ToString();
        }

        background.text = foreground.text = s2;

        fgMaterialBlock.Clear();
        fgMaterialBlock.AddColor(colorPropID, fgc = goldColour);
        
        bgMaterialBlock.Clear();
        bgMaterialBlock.AddColor(colorPropID, bgc = goldBackgroundColour);

        dir = 2f * (0.5f - Random.value);
        Face();
    }

    public void SetResource(int amount)
    {
        awakeTime = NetworkManager.time;

        // Resources saturate at 5, so an amount of 5 or more reaches maxScale.
        float s = Mathf.Lerp(minScale, maxScale, Mathf.Abs(amount) / 5f);
        transform.localScale = Vector3.one * s;
        fadeTimeModifier = Mathf.Clamp(amount / 5f, 1f, 10f);

        string s2;

        if(amount > 0)
        {
            s2 = "+" + amount;
        }
        else
        {
            s2 = amount.ToString();
        }

        background.text = foreground.text = s2;

        fgMaterialBlock.Clear();
        fgMaterialBlock.AddColor(colorPropID, fgc = resourceColour);
        
        bgMaterialBlock.Clear();
        bgMaterialBlock.AddColor(colorPropID, bgc = resourceBackgroundColour);

        dir = 2f * (0.5f - Random.value);
        Face();
    }

    public void SetHeal(float amount)
    {
        awakeTime = NetworkManager.time;

        // With maxDamage at 50, healing 25 gives a scale of 1.05, and the fade only slows beyond
        // 50.
        float s = Mathf.Lerp(minScale, maxScale, amount / maxDamage);
        fadeTimeModifier = Mathf.Clamp(amount / maxDamage, 1f, 10f);
        transform.localScale = Vector3.one * s;

        string s2 = string.Empty;
        // Amounts below 1 show as a dash instead of rounding to 0.
        if(amount < 1)
        {
            s2 = "-";
        }
        else
        {
            s2 = string.Empty + Mathf.RoundToInt(amount);
        }

        background.text = foreground.text = s2;
        
        fgMaterialBlock.Clear();
        fgMaterialBlock.AddColor(colorPropID, fgc = healColour);
        
        bgMaterialBlock.Clear();
        bgMaterialBlock.AddColor(colorPropID, bgc = friendlyBackgroundColour);
        
        dir = 2f * (0.5f - Random.value);
        Face();
    }

    public void SetText(string text, Color col, Color bgcol)
    {
        awakeTime = NetworkManager.time;

        // Free text uses a fixed fifth of the scale range and a fade twice as long.
        float s = Mathf.Lerp(minScale, maxScale, 0.2f);
        fadeTimeModifier = 2f;
        transform.localScale = Vector3.one * s;

        background.text = foreground.text = text;

        fgMaterialBlock.Clear();
        fgMaterialBlock.AddColor(colorPropID, fgc = col);

        bgMaterialBlock.Clear();
        bgMaterialBlock.AddColor(colorPropID, bgc = bgcol);

        dir = 2f * (0.5f - Random.value);
        Face();
    }
	
	public void SetDamage(float amount, Stats stats)
	{
		// The target's enemy flag picks the colour pair, so stats must not be null.
		bool isEnemy = stats.isEnemy;
		float s = Mathf.Lerp(minScale, maxScale, amount / maxDamage);
		fadeTimeModifier = Mathf.Clamp(amount / maxDamage, 1f, 10f);
        transform.localScale = Vector3.one * s;
        awakeTime = NetworkManager.time;
		
		string s2 = string.Empty;
		if(amount < 1)
		{
			s2 = "-";
		}
		else
		{
			s2 = string.Empty + Mathf.RoundToInt(amount);
		}
		
		background.text = foreground.text = s2;

        fgMaterialBlock.Clear();
        fgMaterialBlock.AddColor(colorPropID, fgc = (isEnemy ? enemyDamageColour : friendlyDamageColour));

		bgMaterialBlock.Clear();
        bgMaterialBlock.AddColor(colorPropID, bgc = (isEnemy ? enemyBackgroundColour : friendlyBackgroundColour));
		
		dir = 2f * (0.5f - Random.value);
        Face();
	}
	
	// Update is called once per frame
	void Update() 
    {
        if (!Application.isPlaying)
            return;


        float t = (NetworkManager.time - awakeTime);

        // For example, 3 seconds elapsed with a fadeTimeModifier of 2 evaluates the curves at 1.5.
        t /= fadeTimeModifier;

        float a = alphaChange.Evaluate(t);

        // Once the alpha curve reaches zero the object is recycled, and no movement is applied
        // that frame.
        if (a <= 0)
        {
            RecycleManager.instance.Recycle(gameObject);
        }
        else
        {
            fgc.a = a;
            bgc.a = a;

            fgMaterialBlock.Clear();
            fgMaterialBlock.AddColor(colorPropID, fgc);

            bgMaterialBlock.Clear();
            bgMaterialBlock.AddColor(colorPropID, bgc);
            
            // The blocks are rebuilt and reapplied every frame because the alpha changes.
            foreground.renderer.SetPropertyBlock(fgMaterialBlock);
            background.renderer.SetPropertyBlock(bgMaterialBlock);

            // The curves give speeds that are multiplied by deltaTime, rising along the object's
            // up axis and drifting by dir along its right axis, both of which turn with the
            // camera-facing rotation.
            transform.position += transform.up * yChange.Evaluate(t) * Time.deltaTime + dir * transform.right * xChange.Evaluate(t) * Time.deltaTime;
        }
	}

    void Start()
    {
        cam = Camera.main;
    }

    void Awake()
    {
        fgMaterialBlock = new MaterialPropertyBlock();
        bgMaterialBlock = new MaterialPropertyBlock();
        // The colour property ID is looked up once here and reused by every Set method and by
        // Update.
        colorPropID = Shader.PropertyToID("_Color");
    }

    void LateUpdate()
    {
        Face();
    }

    void Face()
    {
        // The text turns only while the foreground is visible, and the main camera is looked up
        // again if the cached one is gone.
        if (foreground.renderer.isVisible)
        {
            // lets look at the camera
            if (!cam)
            {
                cam = Camera.main;
            }
            if (cam)
            {
                transform.LookAt(cam.transform);
            }
        }
    }
}
