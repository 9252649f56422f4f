/*
 * Fades the _Color alpha of every child renderer to zero over m_Sec seconds, after an optional
 * m_DelaySec wait, and then destroys the GameObject. Update resets each renderer's property-block
 * color to opaque white, and LateUpdate then scales the alpha by the remaining fraction, so both
 * must run each frame in that order. A negative m_Sec, which is the default, leaves the object
 * alone until SetAlphaOut starts a fade.
 */
using System.Collections.Generic;
using UnityEngine;

public class AutoDestroyCommand : MonoBehaviour
{
    List<Renderer> m_RendererList;

    /// <summary>
    /// A negative value turns off both fading and destruction. Zero destroys the object in the
    /// first LateUpdate after the delay, so no division runs.
    /// </summary>
    [SerializeField]
    float m_Sec = -1.0f;

    [SerializeField]
    float m_DelaySec = 0.0f;

    float m_Time = 0.0f;

    int m_ColorPropertyId;//"_Color".Hash()

    MaterialPropertyBlock m_PropertyBlock;

    void Start()
    {
        m_ColorPropertyId = Shader.PropertyToID("_Color");
        m_PropertyBlock = new MaterialPropertyBlock();

        m_RendererList = new List<Renderer>();
        // Renderers are gathered only once, so children added after Start are not faded.
        Renderer[] rendererArray = GetComponentsInChildren<Renderer>(); 
        foreach (Renderer renderer in rendererArray)
        {
          m_RendererList.Add(renderer);
        }
    }

    // Update is called once per frame
    void Update()
    {
        m_DelaySec -= Time.deltaTime;
        if (m_DelaySec > 0.0f)
        {
            return;
        }
        if (m_Sec >= 0.0f)
        {
            foreach (Renderer renderer in m_RendererList)
            {
                renderer.GetPropertyBlock(m_PropertyBlock);
                Color color;
                color.r = color.g = color.b = color.a = 1.0f;
                m_PropertyBlock.SetColor(m_ColorPropertyId, color);
                renderer.SetPropertyBlock(m_PropertyBlock);
            }
        }
    }

    void LateUpdate()
    {
        if (m_DelaySec > 0.0f)
        {
            return;
        }
        if (m_Sec >= 0.0f)
        {
            m_Time += Time.deltaTime;
            if (m_Time >= m_Sec)
            {
                Destroy(gameObject);
            }
            else
            {
                foreach (Renderer renderer in m_RendererList)
                {
                    renderer.GetPropertyBlock(m_PropertyBlock);
                    Vector4 color = m_PropertyBlock.GetVector(m_ColorPropertyId);
                    // Alpha becomes (m_Sec - m_Time) / m_Sec of the white set in Update. For
                    // example, m_Sec 2 and m_Time 0.5 give 0.75, and the RGB stays forced to
                    // white.
                    color.w *= (m_Sec - m_Time) / m_Sec;
                    m_PropertyBlock.SetColor(m_ColorPropertyId, color);
                    renderer.SetPropertyBlock(m_PropertyBlock);
                }
            }
        }
    }

    public void SetAlphaOut(float sec)
    {
        m_Time = 0f;
        m_Sec = sec;
    }
}
