/*
 * Keeps an overlay hidden from start. On shows it once and moves it to the last index under
 * GameArea, or under Canvas if GameArea is missing.
 */
using UnityEngine;
using UnityEngine.UI;

public class WhitePanel : MonoBehaviour
{
	RectTransform	m_canvas;	// canvasよりhierarchy階層が一つ下がる
	RectTransform	m_rt;

	void Start
	(
	)
	{
		m_rt = transform as RectTransform;
		m_canvas = GameObject.Find( "Canvas").transform as RectTransform;
		var part = m_canvas.transform.Find( "GameArea");
		if( part != null) {
			m_canvas = part as RectTransform;
		}
		
		// 起動時は非表示にしておく
		Off();
	}
	
	public void Off()
	{
		gameObject.SetActive( false);
	}
	
	public void On()
	{
		if( gameObject.activeSelf)
		{
			return;
		}
		
		gameObject.SetActive( true);
		
		// A late sibling index draws over earlier siblings.
		m_rt.SetSiblingIndex( m_canvas.childCount - 1);
	}
}
