/*
 * Draws a UI meter of m_RulerNum equal segments separated by m_DivWidth gaps, filled according to
 * the value passed to UpdateValue. OnPopulateMesh draws the whole segments in the graphic's color,
 * then one partial segment split into m_OddColor and m_InactiveColor, then the remaining segments
 * as inactive. The vertex array is created in Start; until then UpdateValue only stores the value
 * and OnPopulateMesh produces an empty mesh.
 */
using UnityEngine;
using UnityEngine.UI;

public class HorizontalMeter : Graphic
{
    float m_Value = 0;

    [SerializeField]
    Color32 m_OddColor = Color.gray;

    [SerializeField]
    Color32 m_InactiveColor = Color.gray;

    [SerializeField]
    int m_RulerNum = 10;

    [SerializeField]
    float m_DivWidth = 1;

    UIVertex[] m_VertexList;

    protected override void Start()
    {
        m_VertexList = new UIVertex[]
        {
            UIVertex.simpleVert,
            UIVertex.simpleVert,
            UIVertex.simpleVert,
            UIVertex.simpleVert,
        };
    }

    public void UpdateValue(float value)
    {
        if (m_Value != value)
        {
            m_Value = value;
            if (m_VertexList != null)
            {
                SetVerticesDirty();
            }
        }
    }

    /// <summary>
    /// Fills the shared four-vertex array as a rectangle, starting top-left and going clockwise,
    /// and adds it as a quad. UIVertex is a struct, so the values are copied and the array can be
    /// reused for the next box.
    /// </summary>
    void DrawBox(VertexHelper vh, float x, float y, float w, float h, Color32 col)
    {
        float z = 0.0f;
        m_VertexList[3].position.x = x;
        m_VertexList[3].position.y = y;
        m_VertexList[3].position.z = z;
        m_VertexList[3].color = col;
        m_VertexList[2].position.x = x + w;
        m_VertexList[2].position.y = y;
        m_VertexList[2].position.z = z;
        m_VertexList[2].color = col;
        m_VertexList[1].position.x = x + w;
        m_VertexList[1].position.y = y + h;
        m_VertexList[1].position.z = z;
        m_VertexList[1].color = col;
        m_VertexList[0].position.x = x;
        m_VertexList[0].position.y = y + h;
        m_VertexList[0].position.z = z;
        m_VertexList[0].color = col;
        vh.AddUIVertexQuad(m_VertexList);
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();

        if (m_VertexList == null)
        {
            return;
        }

        float width = rectTransform.rect.width / m_RulerNum;
        float x = rectTransform.rect.x;
        float y = rectTransform.rect.y;
        float height = rectTransform.rect.height;

        float div = m_DivWidth;
        // Example: rect width 100, 10 segments, gap 1 and value 0.35 give three full boxes 9 wide.
        // Then odd = 35 - 30 = 5 gives a 5-wide odd box and a 4-wide inactive box, followed by six
        // inactive segments. A value of 0 draws a zero-width odd box first.
        int num = (int)(m_Value * m_RulerNum);
        for (int i = 0; i < num; i++)
        {
            DrawBox(vh, x, y, width - div, height, color);
            x += width;
        }

        if (num < m_RulerNum)
        {
            float odd = m_Value * rectTransform.rect.width -
                (x - rectTransform.rect.x);
            DrawBox(vh, x, y, Mathf.Min(odd, width - div), height, m_OddColor);
            if (odd < width - div)
            {
                DrawBox(vh, x + odd, y, width - div - odd, height,
                    m_InactiveColor);
            }
            x += width;
            ++num;
        }

        num = m_RulerNum - num;
        for (int i = 0; i < num; i++)
        {
            DrawBox(vh, x, y, width - div, height, m_InactiveColor);
            x += width;
        }
    }
}
