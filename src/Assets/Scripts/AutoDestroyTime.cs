using UnityEngine;

public class AutoDestroyTime : MonoBehaviour
{
    [SerializeField]
    float m_Sec;

    // Use this for initialization
    void Start()
    {
        // m_Sec is read once here; later changes don't move the deadline.
        Destroy(gameObject, m_Sec);
    }
}
