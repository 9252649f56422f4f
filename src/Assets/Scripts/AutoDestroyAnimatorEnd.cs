/*
 * Destroys its own GameObject once the scaled time since Start exceeds the length of the layer-0
 * state that was current at Start. That state is read from m_Object's Animator, or from this
 * object's Animator when m_Object is unset.
 */
using UnityEngine;

public class AutoDestroyAnimatorEnd : MonoBehaviour
{
    [SerializeField]
    GameObject m_Object = null;

    float m_Time = 0.0f;

    float m_Length = 0.0f;

    // Use this for initialization
    void Start()
    {
        m_Time = 0.0f;
        GameObject obj = m_Object;
        if (obj == null)
        {
            obj = gameObject;
        }
        m_Length = obj.GetComponent<Animator>().
            GetCurrentAnimatorStateInfo(0).length;
    }

    // Update is called once per frame
    void Update()
    {
        m_Time += Time.deltaTime;
        if (m_Time > m_Length)
        {
            Destroy(gameObject);
        }
    }
}
