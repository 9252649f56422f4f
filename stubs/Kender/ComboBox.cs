// Stand-in for the third-party combo box Kender.uGUI.ComboBox (a uGUI drop-down list from the Asset Store,
// not served by any registry): only the members that EditBook calls. A button ("ComboButton") opens the
// overlay ("Overlay") that holds one button per item; picking an item (or setting SelectedIndex) selects it,
// closes the overlay and raises OnSelectionChanged with the new index.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Kender.uGUI
{
	public class ComboBox : MonoBehaviour
	{
		public Action<int> OnSelectionChanged;

		private readonly List<object> m_items = new List<object>();
		private readonly List<GameObject> m_itemObjects = new List<GameObject>();
		private int m_selectedIndex = -1;
		private bool m_interactable = true;
		private int m_itemsToDisplay = 4;
		private Button m_comboButton;
		private Text m_comboText;
		private GameObject m_overlay;
		private Transform m_itemsRoot;
		private bool m_init;

		public bool Interactable
		{
			get { return m_interactable; }
			set
			{
				Init();
				m_interactable = value;
				m_comboButton.interactable = value;
				if (!value) {
					m_overlay.SetActive(false);
				}
			}
		}

		// rows shown at once in the overlay (the list scrolls beyond that)
		public int ItemsToDisplay
		{
			get { return m_itemsToDisplay; }
			set { m_itemsToDisplay = Math.Max(1, value); }
		}

		public int SelectedIndex
		{
			get { return m_selectedIndex; }
			set { Select(value); }
		}

		void Awake()
		{
			Init();
		}

		private void Init()
		{
			if (m_init) {
				return;
			}
			m_init = true;
			m_comboButton = transform.Find("ComboButton").GetComponent<Button>();
			m_comboText = transform.Find("ComboButton/Text").GetComponent<Text>();
			m_overlay = transform.Find("Overlay").gameObject;
			m_itemsRoot = transform.Find("Overlay/Items");
			m_overlay.SetActive(false);
			m_comboButton.onClick.AddListener(ToggleOverlay);
		}

		public bool IsOverlay()
		{
			Init();
			return m_overlay.activeSelf;
		}

		public void ClearItems()
		{
			Init();
			m_items.Clear();
			foreach (GameObject go in m_itemObjects) {
				Destroy(go);
			}
			m_itemObjects.Clear();
			m_selectedIndex = -1;
			m_comboText.text = string.Empty;
		}

		public void AddItems(params object[] list)
		{
			Init();
			if (list == null) {
				return;
			}
			foreach (object item in list) {
				int idx = m_items.Count;
				m_items.Add(item);

				GameObject go = new GameObject("Item" + idx, typeof(RectTransform));
				go.transform.SetParent(m_itemsRoot, false);
				Text text = go.AddComponent<Text>();
				text.text = item == null ? string.Empty : item.ToString();
				Button button = go.AddComponent<Button>();
				button.onClick.AddListener(() => OnItemClicked(idx));
				m_itemObjects.Add(go);
			}
		}

		private void ToggleOverlay()
		{
			if (!m_interactable) {
				return;
			}
			m_overlay.SetActive(!m_overlay.activeSelf);
		}

		private void OnItemClicked(int index)
		{
			m_overlay.SetActive(false);
			Select(index);
		}

		private void Select(int index)
		{
			Init();
			if (index < 0 || index >= m_items.Count || index == m_selectedIndex) {
				return;
			}
			m_selectedIndex = index;
			object item = m_items[index];
			m_comboText.text = item == null ? string.Empty : item.ToString();
			if (OnSelectionChanged != null) {
				OnSelectionChanged(index);
			}
		}
	}
}
