/*
 * Every frame, reads a float parameter from an Animator and compares it with a threshold: at or
 * above it, the normal effects are enabled and their particle systems played, while the inverse
 * lists get the opposite state. Play and Stop are called only when a system's playing state
 * differs from the target, so running systems are not restarted each frame.
 */
using UnityEngine;

public class MeshVFX : MonoBehaviour
{
    [SerializeField]
    private GameObject[] m_effects = null;

    [SerializeField]
    private ParticleSystem[] m_particles = null;

    [SerializeField]
    private GameObject[] m_inverseEffects = null;

    [SerializeField]
    private ParticleSystem[] m_inverseParticles = null;

    [SerializeField]
    private float m_threshold = 0.0f;

    [SerializeField]
    private string m_parameterName = null;

    [SerializeField]
    private Animator m_animator = null;
    
    private void Update()
    {
        float animatorParameter = m_animator.GetFloat(m_parameterName);
        // For example, with a threshold of 0.5, a parameter value of 0.5 counts as active and 0.49
        // as inactive.
        bool active = animatorParameter >= m_threshold;

        for (int i = 0; i < m_effects.Length; i++)
        {
            m_effects[i].SetActive(active);
        }

        for (int i = 0; i < m_particles.Length; i++)
        {
            if (active && !m_particles[i].isPlaying)
            {
                m_particles[i].Play();
            }
            else if (!active && m_particles[i].isPlaying)
            {
                m_particles[i].Stop();
            }
        }

        for (int i = 0; i < m_inverseEffects.Length; i++)
        {
            m_inverseEffects[i].SetActive(!active);
        }

        for (int i = 0; i < m_inverseParticles.Length; i++)
        {
            if (!active && !m_inverseParticles[i].isPlaying)
            {
                m_inverseParticles[i].Play();
            }
            else if (active && m_inverseParticles[i].isPlaying)
            {
                m_inverseParticles[i].Stop();
            }
        }
    }
}
