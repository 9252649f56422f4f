// Part of the Unity stand-in (audio): AudioSource, AudioClip and the UnityEngine.Audio namespace.
// Nothing is heard: a source keeps its clip, volume and pitch; Play, Stop and PlayOneShot have nothing to do.

namespace UnityEngine
{
	public class AudioClip : Object { }

	public class AudioSource : Behaviour
	{
		AudioClip m_Clip;
		float m_Volume = 1f;
		float m_Pitch = 1f;

		public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
		public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
		public float pitch { get { return m_Pitch; } set { m_Pitch = value; } }

		public void Play() { }
		public void Stop() { }
		public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
	}
}

namespace UnityEngine.Audio
{
	/// <summary>Named by a `using` in the game; no mixer is used.</summary>
	public class AudioMixer : Object { }
}
