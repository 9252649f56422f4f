/*
 * Recolours a Toggle's ColorBlock from two inspector colours whenever its value changes, deriving
 * half-alpha disabled tints and restarting the GameObject so the change shows.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ToggleColor : MonoBehaviour
{
    [SerializeField] private Color m_selectColor;
    [SerializeField] private Color m_normalColor;

    private Toggle m_tgl;
    private Color m_sdColor = new Color();
    private Color m_ndColor = new Color();
    
    void Awake() {
        m_tgl = base.gameObject.GetComponent<Toggle>();
        m_tgl.onValueChanged.AddListener(( a) => OnToggle());
        // Disabled tints keep the RGB of the chosen colour with alpha 0.5, so (1,0,0,1) becomes
        // (1,0,0,0.5).
        m_sdColor = m_selectColor;
        m_sdColor.a = 0.5f;
        m_ndColor = m_normalColor;
        m_ndColor.a = 0.5f;

        OnToggle();
    }

    public void OnToggle() {
        // 領域が更新されないのでGameObjectを再起動する
        var active = m_tgl.gameObject.activeSelf;
        var interact = m_tgl.interactable;    // activeにするとinteractionがtrueになる
        m_tgl.gameObject.SetActive( false);
        m_tgl.gameObject.SetActive( true);
        m_tgl.interactable = true;

        ColorBlock col = m_tgl.colors;
        // When on, every state uses the select colour. When off, only pressed uses it, so pressing
        // previews the selected look.
        if( m_tgl.isOn == true) {
            col.normalColor = m_selectColor;
            col.pressedColor = m_selectColor;
            col.highlightedColor = m_selectColor;
            col.disabledColor = m_sdColor;
        } else {
            col.normalColor = m_normalColor;
            col.pressedColor = m_selectColor;
            col.highlightedColor = m_normalColor;
            col.disabledColor = m_ndColor;
        }
        m_tgl.colors = col;

        // ColorBlockを反映(参照型で無いため)させ再度enabled、なぜかinteractableをOnにしないと反映されない
        m_tgl.interactable = interact;
        m_tgl.gameObject.SetActive( active);
    }
}
