/*
 * Draws HP bars as one UI mesh. Callers run Clear and then AddHpBar once per bar, giving a
 * position as a fraction of the rect and a fill rate. Only Clear calls SetVerticesDirty, so bars
 * added after it show up only at the next rebuild that Unity schedules. OnPopulateMesh turns each
 * stored bar into an outline quad in the Graphic's color and, on top of it, a fill quad in the
 * bar's own color.
 */
using UnityEngine;
using UnityEngine.UI;

public class DuelDisplayCanvas : Graphic {
	public Vector2		m_Offset;

	private struct Bar {
		public float	m_PositionX;
		public float	m_PositionY;
		public float	m_Rate;
		public Color32	m_Color;
	}

	public void Clear() {
		m_BarNum = 0;
		SetVerticesDirty();
	}

	/// <summary>
	/// Maps x and y from 0..1 to a range centered on zero. Example: rect width 800, x 0.5 and
	/// m_Width 40 give 400 - 400 - 20 = -20, so the bar is centered on that point.
	/// </summary>
	public void  AddHpBar(float x, float y, float rate, Color32 color) {
		RectTransform rt = transform as RectTransform;
		m_BarList[m_BarNum].m_PositionX = x * rt.rect.width - rt.rect.width / 2.0f - m_Width / 2.0f;
		m_BarList[m_BarNum].m_PositionY = y * rt.rect.height - rt.rect.height / 2.0f;
		m_BarList[m_BarNum].m_Rate = rate;
		m_BarList[m_BarNum].m_Color = color;
		++m_BarNum;
	}

	public float	m_Width = 40.0f;
	public float	m_Height = 4.0f;
	public float	m_Edge = 1.0f;

	/// <summary>
	/// Fills the first four vertices with the corners (sx,ey), (ex,ey), (ex,sy), (sx,sy) and adds
	/// them as one quad.
	/// </summary>
	private void DrawBox(VertexHelper vh, float sx, float sy, float ex, float ey, Color32 col) {
		float	z = 0;
		m_VertexList[3].position.x = sx;	m_VertexList[3].position.y = sy;m_VertexList[3].position.z = z;m_VertexList[3].color = col;
		m_VertexList[2].position.x = ex;	m_VertexList[2].position.y = sy;m_VertexList[2].position.z = z;m_VertexList[2].color = col;
		m_VertexList[1].position.x = ex;	m_VertexList[1].position.y = ey;m_VertexList[1].position.z = z;m_VertexList[1].color = col;
		m_VertexList[0].position.x = sx;	m_VertexList[0].position.y = ey;m_VertexList[0].position.z = z;m_VertexList[0].color = col;
		vh.AddUIVertexQuad(m_VertexList);
	}
	
	protected override void OnPopulateMesh(VertexHelper vh) {
		vh.Clear();
		if (m_VertexList == null) {
			return;
		}
		// Reads m_BarNum once into i and then walks the stored bars in order.
		for (uint i = m_BarNum, j = 0; j < i; ++j) {
			float	ax = m_BarList[j].m_PositionX + m_Offset.x;
			float	ay = m_BarList[j].m_PositionY + m_Offset.y;
			float	cx = ax + m_Width;
			float	cy = ay + m_Height;
			float	edge = m_Edge;
			// The outline box reaches m_Edge past the bar on every side, so the defaults 40x4 with
			// edge 1 draw a 42x6 box.
			DrawBox(vh, ax - edge, ay - edge, cx + edge, cy + edge, color);
			// The fill width is rate times m_Width, with rate used as given. Rate 0.5 fills 20 of
			// 40 units.
			float	border = ax + m_Width * m_BarList[j].m_Rate;
			DrawBox(vh, ax, ay, border, cy, m_BarList[j].m_Color);
		}
	}
	
	private uint m_BarNum;

	private Bar[] m_BarList = new Bar[60];
	private UIVertex[] m_VertexList = new UIVertex[240];
}
