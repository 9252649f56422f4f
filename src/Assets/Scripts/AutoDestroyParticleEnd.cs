/*
 * Each frame, destroys the GameObject once none of the listed particle systems is alive. With an
 * empty list the object is destroyed on the first Update.
 */
using UnityEngine;

public class AutoDestroyParticleEnd : MonoBehaviour
{
    [SerializeField]
    ParticleSystem[] m_ParticleList;

    // Update is called once per frame
    void Update()
    {
        foreach (ParticleSystem particle in m_ParticleList)
        {
            if (particle.IsAlive())
            {
                return;
            }
        }
        Destroy(gameObject);
    }
}
