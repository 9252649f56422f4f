/*
 * A click is passed on only while the toggle is off, so clicking can turn it on but never off.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class HandToggle : Toggle {

	public override void  OnPointerClick(PointerEventData eventData) {
		if ( !isOn ) {
			base.OnPointerClick(eventData);
		}
	}
}
