/*
 * Multiplies the radius of each listed cone-shaped particle system by range times m_Scale. Calls
 * compound: m_Scale 0.5 and range 4 turn radius 3 into 6, then into 12 on a second call.
 */
using UnityEngine;

public class EffectRangeEdit : MonoBehaviour
{
    [SerializeField]
    ParticleSystem[] m_ParticleList;

    [SerializeField]
    float m_Scale;

    public void SetRange(float range)
    {
        range *= m_Scale;
        foreach (ParticleSystem particle in m_ParticleList)
        {
            var shape = particle.shape;
            if (shape.shapeType == ParticleSystemShapeType.Cone)
            {
                shape.radius = shape.radius * range;
            }
        }
    }
}
