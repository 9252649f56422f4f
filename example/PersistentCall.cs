// An inspector-wired event handler (Unity's persistent listener), as a scene or prefab file holds it: on Awake
// the call is added to the Button (onClick) or Toggle (onValueChanged) on the same object. Instantiate copies
// this component with its target remapped into the copy, as Unity does with persistent listeners.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public class PersistentCall : MonoBehaviour
{
	public MonoBehaviour m_Target;
	public string m_Method;
	public bool m_HasArg;	// an int argument (e.g. DuelReplay.OnReplaySpeed(-1))
	public int m_Arg;

	void Awake()
	{
		Button b;
		Toggle t;
		if (TryGetComponent<Button>(out b)) {
			b.onClick.AddListener(() => Call(m_HasArg ? (object)m_Arg : null));
		} else if (TryGetComponent<Toggle>(out t)) {
			t.onValueChanged.AddListener(v => Call(v));
		}
	}

	void Call(object arg)
	{
		if (m_Target == null) {
			return;
		}
		foreach (MethodInfo m in m_Target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)) {
			if (m.Name != m_Method) {
				continue;
			}
			ParameterInfo[] ps = m.GetParameters();
			if (arg == null && ps.Length == 0) {
				m.Invoke(m_Target, null);
				return;
			}
			if (arg != null && ps.Length == 1 && ps[0].ParameterType == arg.GetType()) {
				m.Invoke(m_Target, new object[] { arg });
				return;
			}
		}
		Debug.LogError("PersistentCall: " + m_Target.GetType().Name + " has no " + m_Method);
	}

	// wires a Button or Toggle on go to target.method (an int argument when arg is given)
	public static PersistentCall Wire(GameObject go, MonoBehaviour target, string method, int? arg = null)
	{
		PersistentCall p = go.AddComponent<PersistentCall>();
		p.m_Target = target;
		p.m_Method = method;
		p.m_HasArg = arg.HasValue;
		p.m_Arg = arg.HasValue ? arg.Value : 0;
		return p;
	}
}
