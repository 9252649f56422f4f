// Part of the Unity stand-in (UI): Selectable, ColorBlock, Button, Toggle, ToggleGroup, InputField and Scrollbar.
// Values are kept; a button is clicked by code with onClick.Invoke() or OnPointerClick; a toggle's isOn
// setter fires onValueChanged and switches the other toggles of its group off; InputField.text runs
// onValidateInput on each character, as Unity's setter does.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public struct ColorBlock
	{
		public Color normalColor;
		public Color highlightedColor;
		public Color pressedColor;
		public Color disabledColor;

		public static ColorBlock defaultColorBlock
		{
			get
			{
				ColorBlock c;
				c.normalColor = new Color32(255, 255, 255, 255);
				c.highlightedColor = new Color32(245, 245, 245, 255);
				c.pressedColor = new Color32(200, 200, 200, 255);
				c.disabledColor = new Color32(200, 200, 200, 128);
				return c;
			}
		}
	}

	public class Selectable : UIBehaviour
	{
		bool m_Interactable = true;
		ColorBlock m_Colors = ColorBlock.defaultColorBlock;

		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
		public ColorBlock colors { get { return m_Colors; } set { m_Colors = value; } }

		/// <summary>
		/// This returns only the flag; Unity's version also returns false when a parent CanvasGroup
		/// blocks interaction.
		/// </summary>
		public virtual bool IsInteractable() { return m_Interactable; }
	}

	public class Button : Selectable, IPointerClickHandler
	{
		public class ButtonClickedEvent : UnityEvent { }

		ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;
			if (!IsActive() || !IsInteractable()) return;
			m_OnClick.Invoke();
		}
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		public class ToggleEvent : UnityEvent<bool> { }

		bool m_IsOn;
		ToggleGroup m_Group;
		ToggleEvent m_OnValueChanged = new ToggleEvent();

		public ToggleEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		public bool isOn
		{
			get { return m_IsOn; }
			set { Set(value, true); }
		}

		public ToggleGroup group
		{
			get { return m_Group; }
			set { SetToggleGroup(value, true); }
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			SetToggleGroup(m_Group, false);
		}

		protected override void OnDisable()
		{
			SetToggleGroup(null, false);
			base.OnDisable();
		}

		void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
		{
			ToggleGroup oldGroup = m_Group;
			if (m_Group != null) m_Group.UnregisterToggle(this);
			if (setMemberValue) m_Group = newGroup;
			if (newGroup != null && IsActive()) newGroup.RegisterToggle(this);
			if (newGroup != null && newGroup != oldGroup && m_IsOn && IsActive()) newGroup.NotifyToggleOn(this);
		}

		void Set(bool value, bool sendCallback)
		{
			if (m_IsOn == value) return;
			m_IsOn = value;
			if (m_Group != null && IsActive())
			{
				// in a group that may not be switched off, the last toggle on stays on
				if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
				{
					m_IsOn = true;
					m_Group.NotifyToggleOn(this);
				}
			}
			if (sendCallback) m_OnValueChanged.Invoke(m_IsOn);
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;
			if (!IsActive() || !IsInteractable()) return;
			isOn = !isOn;
		}
	}

	public class ToggleGroup : UIBehaviour
	{
		bool m_AllowSwitchOff;
		List<Toggle> m_Toggles = new List<Toggle>();

		public bool allowSwitchOff { get { return m_AllowSwitchOff; } set { m_AllowSwitchOff = value; } }

		public void RegisterToggle(Toggle toggle)
		{
			if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle);
		}

		public void UnregisterToggle(Toggle toggle) { m_Toggles.Remove(toggle); }

		/// <summary>
		/// There is no membership check here; Unity's NotifyToggleOn throws an ArgumentException
		/// for a toggle that is not in the group.
		/// </summary>
		public void NotifyToggleOn(Toggle toggle)
		{
			foreach (Toggle t in m_Toggles.ToArray())
				if (t != toggle) t.isOn = false;
		}

		public bool AnyTogglesOn()
		{
			foreach (Toggle t in m_Toggles) if (t.isOn) return true;
			return false;
		}

		public IEnumerable<Toggle> ActiveToggles()
		{
			List<Toggle> on = new List<Toggle>();
			foreach (Toggle t in m_Toggles) if (t.isOn) on.Add(t);
			return on;
		}
	}

	public class InputField : Selectable
	{
		public delegate char OnValidateInput(string text, int charIndex, char addedChar);

		string m_Text = "";
		OnValidateInput m_OnValidateInput;

		public OnValidateInput onValidateInput { get { return m_OnValidateInput; } set { m_OnValidateInput = value; } }

		/// <summary>As Unity's setter on a single-line field: line breaks dropped, each character passed through
		/// onValidateInput (a '\0' answer drops it).</summary>
		public string text
		{
			get { return m_Text; }
			set
			{
				// Unity's setter also raises onValueChanged and refreshes the shown text; this one
				// only stores the result.
				if (m_Text == value) return;
				string val = (value ?? "").Replace("\0", string.Empty);
				val = val.Replace("\n", "").Replace("\t", "");
				if (m_OnValidateInput != null)
				{
					string result = "";
					for (int i = 0; i < val.Length; i++)
					{
						char c = m_OnValidateInput(result, result.Length, val[i]);
						if (c != 0) result += c;
					}
					m_Text = result;
				}
				else m_Text = val;
			}
		}
	}

	public class Scrollbar : Selectable
	{
		float m_Value;
		float m_Size = 0.2f;

		public float size { get { return m_Size; } set { m_Size = Mathf.Clamp01(value); } }
		/// <summary>
		/// Setting the value fires no event here; Unity's Scrollbar raises onValueChanged when the
		/// value changes.
		/// </summary>
		public float value { get { return m_Value; } set { m_Value = Mathf.Clamp01(value); } }
	}
}
