// Part of the Unity stand-in (animation): Animator. No clips exist, so every state lasts 1 s: after Play
// the state's normalizedTime grows by speed per second of Time.time from where it started (past 1,
// as in Unity), and it stands still while the Animator is disabled; an object made inactive goes back
// to the default state, as Unity rebinds it.

namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		internal float m_NormalizedTime;
		internal float m_Length;

		public float normalizedTime { get { return m_NormalizedTime; } }
		public float length { get { return m_Length; } }
	}

	public class Animator : Behaviour
	{
		const float StateLength = 1f;

		int m_State;                     // hash of the current state (0 = the default state)
		float m_StateTime;               // seconds into the current state when m_Since was taken
		float m_Since;                   // Time.time from which the state runs on (while enabled)
		bool m_Running;
		float m_Speed = 1f;

		public static int StringToHash(string name)
		{
			// a stable string hash (FNV-1a); Unity's own is a CRC, only equality matters to callers
			unchecked
			{
				uint h = 2166136261;
				foreach (char c in name ?? "") { h ^= c; h *= 16777619; }
				return (int)h;
			}
		}

		float CurrentTime()
		{
			return m_Running ? m_StateTime + (Time.time - m_Since) * m_Speed : m_StateTime;
		}

		void Freeze() { m_StateTime = CurrentTime(); m_Running = false; }
		void Thaw() { m_Since = Time.time; m_Running = isActiveAndEnabled; }

		void OnEnable() { m_Since = Time.time; m_Running = true; }
		void OnDisable()
		{
			Freeze();
			if (!gameObject.activeInHierarchy) { m_State = 0; m_StateTime = 0f; }
		}

		public void Play(string stateName, int layer) { Play(StringToHash(stateName), layer, float.NegativeInfinity); }
		public void Play(string stateName, int layer, float normalizedTime) { Play(StringToHash(stateName), layer, normalizedTime); }

		/// <summary>Hash 0 means the current state; a normalizedTime of -infinity restarts another state
		/// from 0 and leaves the current one running.</summary>
		public void Play(int stateNameHash, int layer, float normalizedTime)
		{
			int state = stateNameHash == 0 ? m_State : stateNameHash;
			if (float.IsNegativeInfinity(normalizedTime))
			{
				if (state == m_State) return;
				normalizedTime = 0f;
			}
			m_State = state;
			m_StateTime = normalizedTime * StateLength;
			Thaw();
		}

		public void CrossFade(string stateName, float transitionDuration) { CrossFade(StringToHash(stateName), transitionDuration, -1, float.NegativeInfinity); }

		/// <summary>No blending here: the new state starts at once.</summary>
		public void CrossFade(int stateNameHash, float transitionDuration, int layer, float normalizedTime)
		{
			Play(stateNameHash, layer, normalizedTime);
		}

		/// <summary>
		/// layerIndex is ignored here, unlike Unity, where each layer has its own state.
		/// </summary>
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			AnimatorStateInfo info;
			info.m_Length = StateLength;
			info.m_NormalizedTime = CurrentTime() / StateLength;
			return info;
		}
	}
}
