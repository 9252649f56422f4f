/*
 * Sets the width of m_ImageObject's RectTransform to m_ImageWidth times value; for example, 200
 * and 0.5 give 100.
 */
using UnityEngine;

public class ImageBar : MonoBehaviour
{
    public GameObject m_ImageObject;

    public float m_ImageWidth;

    public void SetValue(float value)
    {
        RectTransform trs = m_ImageObject.transform as RectTransform;
        float width = m_ImageWidth * value;
        trs.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
    }
}
