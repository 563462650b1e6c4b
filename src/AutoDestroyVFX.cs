using UnityEngine;

/// <summary>
/// Destroys its GameObject once the particle system and all its children have stopped emitting and
/// have no live particles.
/// </summary>
public class AutoDestroyVFX : MonoBehaviour {
    private ParticleSystem m_ParticleSystem;
	// Use this for initialization
	void Start () 
    {
        m_ParticleSystem = GetComponent<ParticleSystem>();
	}
	
	// Update is called once per frame
	void Update () 
    {
        // Without a ParticleSystem on the same object, this line throws every frame.
        if(m_ParticleSystem.IsAlive(true))
        {
            return;
        }

        Object.Destroy(gameObject);
	}
}
