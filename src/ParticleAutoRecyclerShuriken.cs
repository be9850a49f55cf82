using UnityEngine;

public class ParticleAutoRecyclerShuriken : MonoBehaviour {
    ParticleSystem[] systems;
    float lifeTime = 0;

    void Start() {
        systems = GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem system in systems) {
            // Lifetime is the longest duration plus start lifetime plus delay of any child system,
            // so every particle has expired before recycling.
            float l = system.duration + system.startLifetime + system.startDelay;
            if (l > lifeTime) {
                lifeTime = l;
            }
        }

        Invoke("Recycle", lifeTime);
    }

    void Recycle() {
        RecycleManager.instance.Recycle(gameObject);
    }

    // Always called by RecycleManager - Use this for hiding objects
    void OnRecycling() {
        transform.parent = null;
        // Parks the recycled object far below the world so it cannot be seen.
        transform.position = Vector3.up * -1000f;
        foreach (ParticleSystem system in systems) {
            system.enableEmission = false;
            system.gameObject.SetActive(false);
        }
    }

    // Called ONLY if the object is revived - Use this for starting the object again 
    void OnReviveRecycled() {
        // Every revival schedules its own recycle after the same lifetime.
        Invoke("Recycle", lifeTime);

        foreach (ParticleSystem system in systems) {
            system.enableEmission = true;
            system.gameObject.SetActive(true);
            system.Clear();
            system.Play();
        }
    }

}
