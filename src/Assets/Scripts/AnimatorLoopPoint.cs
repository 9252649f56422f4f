/*
 * Keeps its own play clock for the Animator's layer-0 state that is current at Start. When the
 * clock passes that state's length, playback jumps back to m_LoopStartSec plus the overshoot, so
 * only the part after the loop start repeats.
 */
using UnityEngine;

public class AnimatorLoopPoint : MonoBehaviour
{
    [SerializeField]
    GameObject m_Object = null;

    [SerializeField]
    float m_LoopStartSec = 0.0f;

    float m_Time = 0.0f;

    Animator m_Animator = null;

    float m_Length = 1.0f;

    // Use this for initialization
    void Start()
    {
        m_Time = 0.0f;
        GameObject obj = m_Object;
        if (obj == null)
        {
            obj = gameObject;
        }
        m_Animator = obj.GetComponent<Animator>();
        m_Length = m_Animator.
            GetCurrentAnimatorStateInfo(0).length;
    }

    // Update is called once per frame
    void Update()
    {
        float nowTime = m_Time + Time.deltaTime;
        float length = m_Length;
        if (nowTime > length)
        {
            // Example: length 2, loop start 0.5, clock 1.9 and delta 0.2 give 2.1, which wraps to
            // 0.6 and plays at normalized time 0.3.
            nowTime = m_LoopStartSec + (nowTime - length);
            m_Animator.Play(0, -1, nowTime / length);
        }
        m_Time = nowTime;
    }
}
