/*
 * Draws a small frame-timing chart as a UI Graphic. Two Measure objects each keep a current value,
 * a peak and a rolling average. The first is fed Time.deltaTime in Update, and the second the real
 * time from the previous frame's end to this frame's LateUpdate. LateUpdate marks the vertices
 * dirty every frame, so OnPopulateMesh rebuilds the quads from those values. Awake moves the
 * object under the Canvas, or under its GameArea child when present.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class PerformanceMeter : Graphic
{
	[SerializeField]
	float			 m_Z;
	[SerializeField]
    Color32 m_RulerColor   = Color.white;
	[SerializeField]
    Color32 m_PeakColor    = Color.red;
	[SerializeField]
    Color32 m_AverageColor = Color.green;

    class Measure
    {
        /// <summary>
        /// Peak and average restart every 60 samples, which is once per second at 60 fps.
        /// </summary>
        static int m_PeakResetInterval = 60;
        static int m_AverageResetInterval = 60;

        float m_Value;

        float m_Peak;
        int m_PeakCount;

        float m_Average;
        int m_AverageCount;

        public Measure()
        {
            m_Value = 0f;

            m_Peak = 0f;
            // Counters start at the interval, so the first Update restarts both the peak and the
            // average from that sample.
            m_PeakCount = m_PeakResetInterval;

            m_Average = 0f;
            m_AverageCount = m_AverageResetInterval;
        }

        public float GetValue()
        {
            return m_Value;
        }

        public float GetPeak()
        {
            return m_Peak;
        }

        public float GetAverage()
        {
			// m_Average holds a running sum, and dividing by the count gives the mean since the
			// last reset. The count is at least 1 here, because Update increments it right after
			// resetting it.
			return m_Average / m_AverageCount;
        }

        public void Update(float value)
        {
			// Samples are clamped to 1/15 s, four 60 fps frames, so bars never run past the fourth
			// ruler step (4 × width/4).
			if (value > 1f / 15f)
				value = 1f / 15f;

            m_Value = value;

            // A larger sample replaces the peak, and so does any sample once 60 have passed, so an
            // old spike ages out.
            if (m_Peak < value || m_PeakCount >= m_PeakResetInterval)
            {
                m_Peak = value;
                m_PeakCount = 0;
            }
            ++m_PeakCount;

            if (m_AverageCount >= m_AverageResetInterval)
            {
                m_AverageCount = 0;
                m_Average = 0f;
            }

            ++m_AverageCount;
            m_Average += value;
        }
    }

    Measure[] m_Measure;

    protected override void Awake()
    {
        // The scene must contain an object named Canvas; otherwise .transform is read from null.
        Transform parent = GameObject.Find("Canvas").transform;
        Transform gameArea = parent.Find("GameArea");
        if (gameArea != null)
        {
            parent = gameArea;
        }
        // Passing false keeps the local position and scale, so the meter is laid out relative to
        // its new parent.
        transform.SetParent(parent, false);
    }
	
	protected override void Start ()
	{
        m_VertexList = new UIVertex[4]
        {
            UIVertex.simpleVert,
            UIVertex.simpleVert,
            UIVertex.simpleVert,
            UIVertex.simpleVert
        };

        m_Measure = new Measure[2];
        for (int i = 0; i < m_Measure.Length; ++i)
        {
            m_Measure[i] = new Measure();
        }

        StartCoroutine(WaitEndFrame());
	}

    float m_FrameBeginTime;

    IEnumerator WaitEndFrame()
    {
        for (;;)
        {
            // This runs right after WaitForEndOfFrame resumes, that is, at the end of the previous
            // frame. LateUpdate's difference therefore spans from there to this frame's
            // LateUpdate.
            m_FrameBeginTime = Time.realtimeSinceStartup;
            yield return new WaitForEndOfFrame();
        }
    }

	void Update ()
    {
        if (m_Measure != null)
            m_Measure[0].Update(Time.deltaTime);
	}

    void LateUpdate()
    {
        if (m_Measure != null)
        {
            m_Measure[1].Update(Time.realtimeSinceStartup - m_FrameBeginTime);

            SetVerticesDirty();
		}
    }

    UIVertex[] m_VertexList;
    /// <summary>
    /// Adds one quad whose top-left corner is (x, y), extending right by w and down by h. Vertices
    /// go bottom-left, bottom-right, top-right, top-left into the reused array.
    /// </summary>
    void DrawBox(VertexHelper vh, float x, float y, float w, float h, Color32 col)
    {
        m_VertexList[3].position.x = x;
        m_VertexList[3].position.y = y;
        m_VertexList[3].position.z = m_Z;
        m_VertexList[3].color = col;

        m_VertexList[2].position.x = x + w;
        m_VertexList[2].position.y = y;
        m_VertexList[2].position.z = m_Z;
        m_VertexList[2].color = col;

        m_VertexList[1].position.x = x + w;
        m_VertexList[1].position.y = y - h;
        m_VertexList[1].position.z = m_Z;
        m_VertexList[1].color = col;

        m_VertexList[0].position.x = x;
        m_VertexList[0].position.y = y - h;
        m_VertexList[0].position.z = m_Z;
        m_VertexList[0].color = col;

        vh.AddUIVertexQuad(m_VertexList);
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();

        if (m_Measure == null)
            return;

        float baseX = 0;
        float baseY = 0;

        // One step is a quarter of the rect width and stands for one 1/60 s frame, since values
        // are multiplied by 60 below. For example, a 0.025 s sample spans 1.5 steps.
        float rH = rectTransform.rect.width / 4f;

        int barH = 60 / 10;

        float x = baseX;

        // Draw rulers.
        float ridgeH = m_Measure.Length * barH - 2;
        // The rulers mark 0, 1, 2 and 3 frames. Each runs 2 × 6 - 2 = 10 units down, covering both
        // 6-unit rows.
        for (int i = 0; i < 4; ++i)
        {
            DrawBox(vh, x, baseY, 2, ridgeH, m_RulerColor);
            x += rH;
        }

        // Draw measured bars.
        for (int i = 0; i < m_Measure.Length; i++)
        {
            float value = m_Measure[i].GetValue() * 60;
            // The value is a strip 2 units tall starting 2 below the row top, in the Graphic's own
            // color. Peak and average are 2-unit-wide ticks of full row height.
            DrawBox(vh, baseX, baseY - 2, rH * value, 2, color);

            float peak = m_Measure[i].GetPeak() * 60;
            DrawBox(vh, baseX + rH * peak, baseY, 2, barH, m_PeakColor);

            float average = m_Measure[i].GetAverage() * 60;
            DrawBox(vh, baseX + rH * average, baseY, 2, barH, m_AverageColor);

            // The next measure's row starts 6 units lower.
            baseY -= barH;
        }
    }
}
