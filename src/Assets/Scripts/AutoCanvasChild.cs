/*
 * In Awake, reparents this object under the active object named "Canvas", or under its child
 * "GameArea" if that exists, keeping the local transform values.
 */
using UnityEngine;
using UnityEngine.UI;

public class AutoCanvasChild : MonoBehaviour
{
    // Use this for initialization
    void Awake()
    {
        Transform canvas = GameObject.Find("Canvas").transform;
        Transform gameArea = canvas.Find("GameArea");
        if (gameArea != null)
        {
            canvas = gameArea;
        }
        transform.SetParent(canvas, false);
    }
}
