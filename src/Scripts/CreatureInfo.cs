/*
 * Hides the marker when display is false; otherwise shows it, places it by a normalized point
 * scaled by its own rect, and sets the sprite for level + 1.
 */
using UnityEngine;

public class CreatureInfo : MonoBehaviour {
	public UnityEngine.UI.Image m_Level;
	
	void Start
	(
	) {
	}

	void Update()
	{
	}

	public void UpdateCreature( ref Vector3 pos, int level, bool display)
	{
		if( display == false) {
			if( gameObject.activeSelf == true) {
				gameObject.SetActive( false);
			}
			return;
		}

		if( gameObject.activeSelf == false) {
			gameObject.SetActive( true);
		}
		var rt = transform as RectTransform;
		Vector3		v;
		// Maps 0..1 to a centred offset: width 200 and pos.x 0.75 give 150 - 100 = 50.
		v.x = pos.x * rt.rect.width - rt.rect.width / 2;
		v.y = pos.y * rt.rect.height - rt.rect.height / 2;
		v.z = 0;
		
		transform.localPosition = v;
		
		m_Level.sprite = ResourceManager.Instance.GetLevelImage( level + 1);
	}
}
