/*
 * Plays sounds set up in the Inspector, each as music or as an effect, through SoundManager.
 * Entries with no delay fire in Start, and the others fire once their delay, counted down in
 * Update, runs out.
 */
using UnityEngine;
using UnityEngine.Audio;

public class SoundPlay : MonoBehaviour
{
	[System.Serializable]
	public class Sound
	{
        public SoundId  m_SoundId;
		public float    m_DelaySec;
		public bool     m_Bgm;

		public void Play()
		{
			if ( m_Bgm )
				SoundManager.BgmPlay(m_SoundId);
			else
				SoundManager.SePlay(m_SoundId);
		}
	}

	public Sound[] m_SoundList;

	// Use this for initialization
	void Start()
	{
		foreach (Sound s in m_SoundList)
		{
			if ( s.m_DelaySec == 0.0f )
				s.Play();
		}
	}

	// Update is called once per frame
	void Update ()
	{
		foreach (Sound s in m_SoundList)
		{
			float d = s.m_DelaySec;
			if ( d > 0.0f )
			{
				d -= Time.deltaTime;
				if ( d <= 0.0f )
				{
					s.Play();
					d = 0.0f;
				}

				// The remaining delay is written back, so each entry fires once and then stays at
				// 0.
				s.m_DelaySec = d;
			}
		}
	}
}
