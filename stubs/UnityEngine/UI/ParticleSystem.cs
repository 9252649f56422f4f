// Part of the Unity stand-in (particles): ParticleSystem with its main and shape modules. No particle is
// simulated: the modules are views on values kept in the ParticleSystem (so that setting them sticks, as
// in Unity), and a system is alive from Play (on enable, as with playOnAwake) until its duration plus the
// particles' start lifetime has passed, or Stop. With no effect data, a system lasts 1 s + 1 s and does not loop.

namespace UnityEngine
{
	public enum ParticleSystemShapeType
	{
		Cone = 4
	}

	public class ParticleSystem : Component
	{
		public struct MinMaxCurve
		{
			float m_Constant;
			public MinMaxCurve(float constant) { m_Constant = constant; }
			public float constant { get { return m_Constant; } set { m_Constant = value; } }
			public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
		}

		public struct MainModule
		{
			readonly ParticleSystem m_System;
			internal MainModule(ParticleSystem system) { m_System = system; }

			public MinMaxCurve startLifetime { get { return m_System.m_StartLifetime; } set { m_System.m_StartLifetime = value; } }
			public MinMaxCurve startSpeed { get { return m_System.m_StartSpeed; } set { m_System.m_StartSpeed = value; } }
		}

		public struct ShapeModule
		{
			readonly ParticleSystem m_System;
			internal ShapeModule(ParticleSystem system) { m_System = system; }

			public ParticleSystemShapeType shapeType { get { return m_System.m_ShapeType; } set { m_System.m_ShapeType = value; } }
			public float radius { get { return m_System.m_Radius; } set { m_System.m_Radius = value; } }
			public Vector3 box { get { return m_System.m_Box; } set { m_System.m_Box = value; } }
		}

		float m_Duration = 1f;
		MinMaxCurve m_StartLifetime = 1f;
		MinMaxCurve m_StartSpeed = 5f;
		ParticleSystemShapeType m_ShapeType = ParticleSystemShapeType.Cone;
		float m_Radius = 1f;
		Vector3 m_Box = Vector3.one;
		bool m_Playing;
		float m_StartTime;

		public MainModule main { get { return new MainModule(this); } }
		public ShapeModule shape { get { return new ShapeModule(this); } }

		void OnEnable() { Play(); }
		void OnDisable() { m_Playing = false; }

		public void Play() { m_Playing = true; m_StartTime = Time.time; }

		public bool IsAlive()
		{
			if (!m_Playing) return false;
			return Time.time - m_StartTime < m_Duration + m_StartLifetime.constant;
		}
	}
}
