/*
 * Keeps a 200 × 200 grid of one-unit cells, covering world x and z from -100 to 100, that records
 * whether each cell is positively, negatively or neutrally boosted. Boosters register here, and
 * RecalculateBoost draws each active booster's circle into the grid together with the baseBliss
 * level. It runs either directly or from rectangles queued with QueueRecalculateBoost and merged
 * once per Update. Each recalculation widens a dirty region, and UpdateBlissTexture eases the
 * cells there toward their new value. It writes them into a global alpha texture for shaders and
 * spawns or hides foliage and corruption effects per cell.
 */
using UnityEngine;
using System.Collections.Generic;

public class BlissManager : MonoBehaviour
{

    private const int halfGridSize = 100;
    public static BlissManager _instance;
    /// <summary>
    /// If no instance has been assigned, for example when queried before Awake, the getter searches
    /// the scene.
    /// </summary>
    public static BlissManager instance
    {
        get
        {
            if (!_instance)
            {
                _instance = FindObjectOfType(typeof(BlissManager)) as BlissManager;
            }
            return _instance;
        }
    }

    /// <summary>
    /// Both arrays hold 200 × 200 bit sets in BoostCoord layout, where 1 means positive and 2 means
    /// negative. blissmap holds booster coverage only, and grid adds baseBliss to it.
    /// </summary>
    private int[] blissmap;
    private int[] grid;

    public int baseBliss;

    List<Booster> boosters = new List<Booster>();
    public float boostEffectMultiplier = 2;

    private const int blissRange = 1;

    /// <summary>
    /// lastMap holds each cell's eased value (0 negative, 0.5 neutral, 1 positive), and newMap
    /// holds the colours uploaded to tex. Both are indexed u + v × 200 in texture space.
    /// </summary>
    float[] lastMap;
    Color[] newMap;

    bool blissChange;
    /// <summary>
    /// These bound the dirty region in texture coordinates (0 to 200, max exclusive) that
    /// UpdateBlissTexture walks. An empty region is min 200 and max 0.
    /// </summary>
    int changeUMin;
    int changeUMax;
    int changeVMin;
    int changeVMax;

    public float blissChangeSpeed = 0.5f;

    Texture2D tex;

    List<Rect> recalculate = new List<Rect>();

    /// <summary>
    /// One entry per texture cell, created on first use, caching the ground raycast and the effects
    /// spawned there.
    /// </summary>
    BeautyGrid[,] beautyGrid = new BeautyGrid[200,200];

    public GameObject beautifyBliss;
    public ParticleSystem beautyNeutral;
    public ParticleSystem beautyCorrupted;

    public LayerMask beautyLayer;

    public float corruptionParticleEmissionRate = 10f;

    public void RegisterBooster(Booster b)
    {
        boosters.Add(b);
    }

    public void RemoveBooster(Booster b)
    {
        boosters.Remove(b);
    }

    /// <summary>
    /// Returns boostEffectMultiplier only where the cell's sign matches: a positive cell when
    /// negative is false, a negative cell when it is true. Everywhere else it returns 1.
    /// </summary>
    public float GetBoostMultiplier(Vector3 pos,bool negative)
    {
        int boost = GetBoost(pos);
        if (negative)
            boost = -boost;

        if (boost <= 0)
            return 1f;

        return boostEffectMultiplier;
    }

    /// <summary>
    /// Queued rectangles are merged and applied in the next Update that runs unpaused.
    /// </summary>
    public void QueueRecalculateBoost(Rect r)
    {
        recalculate.Add(r);
    }

    public void RecalculateBoost()
    {
        // This rectangle covers the whole grid, -100 to 100 on both axes.
        RecalculateBoost(new Rect(-100, -100, 200, 200));
    }

    public void RecalculateBoost(Rect r)
    {
        if(grid == null)
            grid = new int[40000];

        if(blissmap == null)
            blissmap = new int[40000];
        else
        {
            // The whole coverage map is cleared, but only cells inside r are copied into grid
            // below, so cells outside r keep their previous values.
            for (int i = 0; i < blissmap.Length; i++)
            {
                blissmap[i] = 0;
            }
        }

        int minV = (int)r.yMin;
        int maxV = (int)r.yMax;
        int minU = (int)r.xMin;
        int maxU = (int)r.xMax;

        if (minU < -100)
            minU = -100;

        if (maxU > halfGridSize)
            maxU = halfGridSize;

        if (minV < -100)
            minV = -100;

        if (maxV > halfGridSize)
            maxV = halfGridSize;

        foreach (Booster b in boosters)
        {
            if (!b)
                continue;

            if (!b.gameObject.activeInHierarchy)
                continue;

            if (!b.boostEnabled)
                continue;

            // This is the bounding box of the booster's circle, padded by one below and two above
            // because the upper bounds are exclusive. Boxes entirely outside r are skipped, and
            // the others are clipped to r.
            int sqrRange = b.range * b.range;

            Vector3 boostPos = b.GetIntPosition();

            int placeU = (int)boostPos.x;

            int uMax = placeU + b.range + 2;
            int uMin = placeU - b.range - 1;

            int placeV = (int)boostPos.z;
            int vMax = placeV + b.range + 2;
            int vMin = placeV - b.range - 1;

            if (uMax < minU || vMax < minV || uMin > maxU || vMin > maxV)
                continue;


            if (vMin < minV)
                vMin = minV;

            if (uMin < minU)
                uMin = minU;

            if (vMax > maxV)
                vMax = maxV;

            if (uMax > maxU)
                uMax = maxU;

            for (int v = vMin; v < vMax; v++)
            {
                for (int u = uMin; u < uMax; u++)
                {

                    // Cells strictly inside the circle are marked. Example: range 3 at (10, 5)
                    // gives sqrRange 9. Cell (12, 7) has 4 + 4 = 8 and is marked; cell (13, 5) has
                    // 9 and is not.
                    int range = ((u - placeU) * (u - placeU)) + ((v - placeV) * (v - placeV));

                    if (range < sqrRange)
                    {
                        // OR-ing the sign bits means a cell covered by both a positive and a
                        // negative booster ends up as 3, which GetBoost reads as neutral. A zero
                        // boostAmount adds nothing.
                        int boost = 0;

                        if (b.boostAmount > 0)
                            boost = 1;

                        if (b.boostAmount < 0)
                            boost = 2;

                        blissmap[BoostCoord(u, v)] = blissmap[BoostCoord(u, v)] | boost;
                    }
                }
            }
        }

        for (int u = minU; u < maxU; u++)
        {
            for (int v = minV; v < maxV; v++)
            {
                int c = 0;

                if (baseBliss > 0)
                    c = 1;

                if (baseBliss < 0)
                    c = 2;

                // baseBliss adds a sign bit to every cell in r, so a positive base and a negative
                // booster also combine to 3 and cancel out.
                grid[BoostCoord(u, v)] = c | blissmap[BoostCoord(u, v)];
            }
        }

        // Shifts r into texture space by adding 100 and grows the dirty region to include it.
        if (changeUMin > halfGridSize + minU)
            changeUMin = halfGridSize + minU;

        if (changeVMin > halfGridSize + minV)
            changeVMin = halfGridSize + minV;

        if (changeUMax < halfGridSize + maxU)
            changeUMax = halfGridSize + maxU;

        if (changeVMax < halfGridSize + maxV)
            changeVMax = halfGridSize + maxV;

        blissChange = true;
    }

    /// <summary>
    /// Maps a world cell to an index in the 200 × 200 arrays after clamping both axes to -99..99.
    /// Example: (3, -2) becomes 103 + 98 × 200 = 19703.
    /// </summary>
    int BoostCoord(int x, int z)
    {
        if (x > 99)
            x = 99;

        if (z > 99)
            z = 99;

        if (x < -99)
            x = -99;

        if (z < -99)
            z = -99;

        int gs = (halfGridSize * 2);

        return (x + halfGridSize) + ((z + halfGridSize) * gs);
    }

    public int GetBoost(Vector3 pos)
    {
        // The small offset absorbs float error, so a position like 2.9995 floors to 3 rather than
        // 2.
        int posU = Mathf.FloorToInt(pos.x + 0.001f);
        int posV = Mathf.FloorToInt(pos.z + 0.001f);

        return GetBoost(posU, posV);
    }

    public int GetBoost(int coord)
    {
        // coord must already be a valid texture-space index; unlike the (x, z) overload, there is
        // no null check or clamping.
        int value = grid[coord];

        if (value == 1)
            return 1;

        if (value == 2)
            return -1;

        return 0;
    }
    
    public int GetBoost(int x, int z)
    {
        // Returns neutral until the first recalculation has allocated the grid.
        if (grid == null) return 0;
        int value = grid[BoostCoord(x, z)];

        if (value == 1)
            return 1;

        if (value == 2)
            return -1;

        return 0;
    }

    public void UpdateBlissTexture(bool force = false)
    {
        int size = 200;

        blissChange = false;

        // This is the most a cell's value moves per call; for example, smoothDeltaTime 0.02 and
        // speed 0.5 give 0.01.
        float speed = Time.smoothDeltaTime * blissChangeSpeed;

        for (int u = changeUMin; u < changeUMax; u++)
        {
            for (int v = changeVMin; v < changeVMax; v++)
            {
                int c = u + (v * size);
                int raw = GetBoost(c);

                // Maps the sign -1, 0, 1 to 0, 0.5, 1, matching the neutral 0.5 the texture starts
                // from.
                float raw2 = Mathf.Clamp(raw, -1, 1);

                raw2 = (raw2 + 1) / 2;

                float blissValue = raw2;
                float lastValue = lastMap[c];

                blissValue = Mathf.MoveTowards(lastValue, raw2, speed);
                
                // A cell still more than 0.01 from its target keeps the region dirty and updates
                // its effects; otherwise it snaps to the target. force runs Beautify for every
                // cell in the region.
                if (raw2 - blissValue > 0.01f || raw2 - blissValue < -0.01f || force)
                {
                    blissChange = true;
                    Beautify(u, v, blissValue);
                }
                else
                {
                    blissValue = raw2;
                }

                lastMap[c] = blissValue;

                newMap[c].a = blissValue;

            }
        }

        tex.SetPixels(newMap);
        tex.Apply(false);
        Shader.SetGlobalTexture("_BlissMap", tex);
        Shader.SetGlobalFloat("_BlissMapSize", size);

        // When every cell has settled, the dirty region is reset to empty so later recalculations
        // grow it afresh.
        if (!blissChange)
        {
            changeUMin = size;
            changeUMax = 0;
            changeVMin = size;
            changeVMax = 0;
        }
    }
    public void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireCube(Vector3.zero, new Vector3(200, 1, 200));
    }

    public void Update()
    {
        // While the game is paused or nearly so, nothing is recalculated or eased, and queued
        // rectangles wait.
        if (NetworkManager.timeScale > 0.1f)
        {
            if (recalculate.Count > 0)
            {
                // All queued rectangles are merged into their bounding rectangle and recalculated
                // in one pass, then the queue is replaced with an empty list.
                Rect r = recalculate[0];

                for (int i = 1; i < recalculate.Count; i++)
                {
                    Rect r2 = recalculate[i];
                    r.xMin = Mathf.Min(r.xMin, r2.xMin);
                    r.xMax = Mathf.Max(r.xMax, r2.xMax);
                    r.yMin = Mathf.Min(r.yMin, r2.yMin);
                    r.yMax = Mathf.Max(r.yMax, r2.yMax);

                }

                RecalculateBoost(r);
                recalculate = new List<Rect>();
            }


            // Easing continues each frame until UpdateBlissTexture finds no cell still changing.
            if (blissChange)
            {
                UpdateBlissTexture();
            }
        }
    }

    public void Awake()
    {
        // The instance is assigned only in play mode; otherwise the getter's scene search finds
        // it.
        if (Application.isPlaying)
            _instance = this;

        int size = 200;
        newMap = new Color[size * size * 4];
        lastMap = new float[size * size * 4];

        for (int i = 0; i < lastMap.Length; i++)
        {
            // Every cell starts at neutral 0.5, so the first easing moves from neutral.
            lastMap[i] = 0.5f;
        }

        tex = new Texture2D(size, size, TextureFormat.Alpha8, false);

        Color mapDefault = new Color(0.5f, 0.5f, 0.5f, 0.5f);

        for (int i = 0; i < newMap.Length; i++)
        {
            newMap[i] = mapDefault;
        }

        tex.SetPixels(newMap);
        tex.Apply(false);

        Shader.SetGlobalTexture("_BlissMap", tex);
    }

    public void Start()
    {
        // With the minimums still at zero, this marks the whole grid dirty, so the first texture
        // update covers every cell.
        changeVMax = 200;
        changeUMax = 200;
        RecalculateBoost();
    }

    /// <summary>
    /// Foliage effects are shown only when effects are enabled and the foliage option is on.
    /// </summary>
    public bool beautify
    {
        get
        {
            return !PerformanceManager.effectsDisabled && GameGUIManager.instance.enableFoliage;
        }
    }

    /// <summary>
    /// Reused by every Beautify raycast.
    /// </summary>
    RaycastHit hit = new RaycastHit();

    class BeautyGrid {
        public bool reached;
        public Vector3 position;
        public Vector3 normal;
        public GameObject blissObject;
        public ParticleSystem corruptionParticle;
    }

    /// <summary>
    /// A full recalculation followed by a forced update runs Beautify on every cell, so each cell's
    /// effects match beautify.
    /// </summary>
    public void UpdateFoliage()
    {
        RecalculateBoost();
        UpdateBlissTexture(true);
    }

    void Beautify(int u, int v, float bliss)
    {
        // With effects off, existing objects are only hidden or stopped, not destroyed, so later
        // calls can show them again.
        if (!beautify)
        {
            if (beautyGrid[u, v] != null)
            {
                if (beautyGrid[u, v].blissObject)
                    beautyGrid[u, v].blissObject.SetActive(false);

                if (beautyGrid[u, v].corruptionParticle)
                    beautyGrid[u, v].corruptionParticle.enableEmission = false;
            }

            return;
        }

        if (beautyGrid[u, v] == null)
        {
            beautyGrid[u, v] = new BeautyGrid();
            // The ground is probed only once per cell, straight down from height 30 at the cell
            // centre over 40 units. A miss leaves reached false, and that cell never gets effects.
            if (Physics.Raycast(new Vector3(u - halfGridSize + 0.5f, 30, v - halfGridSize + 0.5f), -Vector3.up, out hit, 40, beautyLayer))
            {
                beautyGrid[u, v].reached = true;
                beautyGrid[u, v].position = hit.point;
                beautyGrid[u, v].normal = hit.normal;
            }
        }


        if(beautyGrid[u,v].reached)
        {
            // Bliss objects appear at 0.7 and above, scaled by 2 × (bliss - 0.5): 0.4 at 0.7 and 1
            // at full bliss.
            if (bliss >= 0.7f)
            {
                if (!beautyGrid[u, v].blissObject)
                {
                    Vector3 n = beautyGrid[u, v].normal;
                    // A random spin about the surface normal and a random sideways offset of at
                    // most 0.3 vary each object's placement.
                    Quaternion rot2 = Quaternion.AngleAxis(Random.value * 360f, n);
                    Vector3 randomPerp = Vector3.Cross(n, Random.insideUnitSphere);

                    GameObject go = Instantiate(beautifyBliss, beautyGrid[u, v].position + (randomPerp * 0.3f), rot2) as GameObject;
                    go.transform.parent = transform;
                    beautyGrid[u, v].blissObject = go;
                }

                beautyGrid[u, v].blissObject.SetActive(true);
                beautyGrid[u, v].blissObject.transform.localScale = 2 * (bliss - 0.5f) * Vector3.one;
            }
            else if (beautyGrid[u, v].blissObject)
            {
                beautyGrid[u, v].blissObject.SetActive(false);
            }

            // Corruption particles run at 0.3 and below, so a cell between 0.3 and 0.7 shows
            // neither effect.
            if (bliss <= 0.3f)
            {
                if (!beautyGrid[u, v].corruptionParticle)
                {
                    beautyGrid[u, v].corruptionParticle = (Instantiate(beautyCorrupted.gameObject, beautyGrid[u, v].position, Quaternion.identity) as GameObject).particleSystem;
                    beautyGrid[u, v].corruptionParticle.transform.parent = transform;
                }

                beautyGrid[u, v].corruptionParticle.enableEmission = true;
            }
            else if (beautyGrid[u, v].corruptionParticle)
            {
                beautyGrid[u, v].corruptionParticle.enableEmission = false;
                beautyGrid[u, v].corruptionParticle.Clear();
            }
        }
    }
}
