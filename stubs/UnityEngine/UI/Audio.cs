// Part of the Unity stand-in (audio): AudioSource, AudioClip and the UnityEngine.Audio namespace.
// Nothing is heard: a source keeps its clip, volume, pitch and loop, and is playing from Play until Stop,
// Pause, or (when not looping) the clip's length in Time.time has passed.

namespace UnityEngine
{
	public class AudioClip : Object
	{
		/// <summary>Seconds; a blank clip holds no samples.</summary>
		public float length { get { return 0f; } }
	}

	public class AudioSource : Behaviour
	{
		AudioClip m_Clip;
		float m_Volume = 1f;
		float m_Pitch = 1f;
		bool m_Playing;
		float m_StartTime;

		public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
		public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
		public float pitch { get { return m_Pitch; } set { m_Pitch = value; } }
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;

		public bool isPlaying
		{
			get
			{
				if (!m_Playing || m_Clip == null) return false;
				if (loop) return true;
				return (Time.time - m_StartTime) * Mathf.Abs(m_Pitch) < m_Clip.length;
			}
		}

		void OnEnable() { if (playOnAwake && m_Clip != null) Play(); }
		void OnDisable() { m_Playing = false; }

		public void Play() { m_Playing = true; m_StartTime = Time.time; }
		public void Stop() { m_Playing = false; }
		public void Pause() { m_Playing = false; }
		public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
	}
}

namespace UnityEngine.Audio
{
	/// <summary>Named by a `using` in the game; no mixer is used.</summary>
	public class AudioMixer : Object { }
}
