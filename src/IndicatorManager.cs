/*
 * Draws bliss indications and burn decals as hand-placed particles in two particle systems, and
 * caps how many goop and scorch-mark objects are kept alive. Bliss indications last one frame:
 * callers add them through ShowBlissIndicator, and Update turns each one into a particle at its
 * anchor's position and then clears the list. Burn decals are stored relative to their anchor.
 * Update redraws them every frame, fading them out, until they expire or their anchor is gone or
 * inactive. The static instance accessor finds the scene's IndicatorManager on first use.
 */
using UnityEngine;
using System.Collections.Generic;

public class IndicatorManager : MonoBehaviour 
{
	/// <summary>
	/// Filled in by the instance getter when it is empty or its object has been destroyed.
	/// </summary>
	public static IndicatorManager _instance;
    public AnimationCurve blissScaleCurveIncrease;
    public AnimationCurve blissScaleCurveDecrease;
    public AnimationCurve closestScaleCurveIncrease;
    public AnimationCurve closestScaleCurveDecrease;

    [Comment("scale = 1+blissAddScale*bliss")]
    public float blissAddScale = .2f;
    [Comment("scale = 1 + blissAddScale*bliss + closeAddScale*close")]
    public float closeAddScale = .05f;

    public float blissScaleDuration = 1f;
    public float closestScaleDuration = 1f;

    public ParticleSystem blissParticleSystem;
    public Color blissColor;
    public Color creepColor;

    public Color burnDecalColour;
    public float burnDecalSize;
    public ParticleSystem burnParticleSystem;
    /// <summary>
    /// Lifetime in the same units as NetworkManager.time; it is also the divisor for the decal fade
    /// in Update.
    /// </summary>
    private float burnDecalLifetime = 12;

    public ParticleSystem butterflies;
    public void EmitButterFly(Vector3 position) {
        // The integer overload of Random.Range excludes its upper bound, so the lifetime is 5 or
        // 6, while the size is a float from 0.3 to 0.8.
        butterflies.Emit(position, 2 * Vector3.up, Random.Range(.3f, .8f), Random.Range(5, 7), Color.white);
    }
    /// <summary>
    /// Multiplies indication sizes, so an indication of size 2 becomes a particle of size 0.4.
    /// </summary>
    public float scaleFudge = .2f;
    [System.Serializable]
    public class BurnDecal
    {
        /// <summary>
        /// Local to the anchor, so the decal follows the anchor as it moves.
        /// </summary>
        public Vector3 position; // parent=anchor
        public Quaternion rotation;
        /// <summary>
        /// Absolute time after which Update drops the decal.
        /// </summary>
        public float expires;
        public Transform anchor;
        public float size;
    }
    List<BurnDecal> decals = new List<BurnDecal>();

	List<GameObject> scorchMarks = new List<GameObject>();
    List<GameObject> goops = new List<GameObject>();

	public static IndicatorManager instance
	{
		get
		{
			// Unity's bool check is also false for a destroyed object, so the lookup runs again
			// after a destroy; the result is null if no instance exists.
			if(!_instance)
			{
				// check if an IndicatorManager is already available in the scene graph
				_instance = FindObjectOfType(typeof(IndicatorManager)) as IndicatorManager;
			}
			return _instance;
		}
	}

    [System.Serializable]
    public class Indication
    {
        public float size = 1;
        public Transform anchor;
        public Color color;
        public Indication(float _size, Transform _anchor, Color _color) {
            size = _size;
            anchor = _anchor;
            color = _color;
        }
    }
    public List<Indication> indications = new List<Indication>();

    /// <summary>
    /// Must be called every frame to stay visible, because Update clears the list after drawing it.
    /// </summary>
    public void ShowBlissIndicator(float size, Transform anchor, bool positiveBliss) {
        indications.Add(new Indication(size, anchor, positiveBliss?blissColor:creepColor));
    }

    public void AddBurnDecal(Transform t, Vector3 pos, Quaternion rot, float size) {
        BurnDecal decal = new BurnDecal();
        decal.rotation = rot;
        decal.anchor = t;
		// With no anchor the position stays zero, but Update discards anchorless decals, so such a
		// decal is never drawn.
		if (t) {
			decal.position = t.InverseTransformPoint(pos);
		}
        decal.size = size;
        // For example, a time of 100 gives an expiry of 112.
        decal.expires = NetworkManager.time + burnDecalLifetime;
        decals.Add(decal);
    }

	// goops and scorch marks:
	public void AddScorchMark(GameObject ob, bool isGoop){

        // Objects that carry a Stats component are never tracked or recycled here.
        if (ob.GetComponent<Stats>())
        {
            return;
        }
        List<GameObject> l = isGoop ? goops : scorchMarks;
		l.Add(ob);
		// First in, first out: with a limit of 3, adding a fourth object removes the first one,
		// which is recycled only if it still exists and is active.
		if (l.Count > (isGoop ? PerformanceManager.instance.maxGoops : PerformanceManager.instance.maxScorchMarks)) {
			GameObject oldest = l[0];
			l.RemoveAt(0);
			if (oldest && oldest.activeInHierarchy) {
				RecycleManager.instance.Recycle(oldest);
            }
		}
	}
	
	void Update () {
        List<ParticleSystem.Particle> particles = new List<ParticleSystem.Particle>();
        for (int i = 0; i < indications.Count; i++)
        {
            ParticleSystem.Particle particle;
            particle = new ParticleSystem.Particle();
            // Indications with destroyed anchors make no particle but are still cleared below.
            if (indications[i].anchor)
            {
                particle.position = (indications[i].anchor.position);
                particle.color = (Color32)indications[i].color;
                particle.size = indications[i].size * scaleFudge;
                particle.lifetime = 1;
                particle.startLifetime = 1;
                particles.Add(particle);

            }
        }
        blissParticleSystem.SetParticles(particles.ToArray(), particles.Count + 1);
        indications.Clear();

        // burn decals:
        particles = new List<ParticleSystem.Particle>();
        List<BurnDecal> nextFrame = new List<BurnDecal>();
        for (int i = 0; i < decals.Count;i++) {
            if (decals[i].anchor != null && decals[i].anchor.gameObject.activeInHierarchy && decals[i].expires > NetworkManager.time)
            {
                nextFrame.Add(decals[i]);
                ParticleSystem.Particle particle;
                particle = new ParticleSystem.Particle();
                particle.position = (decals[i].anchor.TransformPoint(decals[i].position));
                Color col = burnDecalColour;
                // Alpha scales with the remaining share of the lifetime, so 6 of 12 left halves
                // it; the clamp keeps the value between 0 and 1.
                col.a *= Mathf.Clamp((decals[i].expires - NetworkManager.time) / burnDecalLifetime,0,1);
                particle.color = (Color32)col;
                particle.size = burnDecalSize * decals[i].size;
                particle.lifetime = 1;
                particle.startLifetime = 1;
                particles.Add(particle);

            }
        }
        burnParticleSystem.SetParticles(particles.ToArray(), particles.Count + 1);
        // Only decals that passed the check above survive into the next frame.
        decals = nextFrame;
	}
}
