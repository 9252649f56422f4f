/*
 * Plays music and effects through two AudioSources on one persistent instance, picking clips by
 * using the SoundId as an index into m_AudioClipList. BgmPlay only records the requested track
 * while music plays. Update then fades the current track down over s_FadeTime, and BgmPlayExec
 * switches to the new clip. Whenever the requested and current tracks match but the music volume
 * is below m_Volume, Update ramps it back up. SavePrefs and LoadPrefs keep the on/off switches and
 * the volume in PlayerPrefs.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    private static SoundManager m_Instance;
    
    private AudioSource m_AudioSource;
    private AudioSource m_AudioSourceSE;

    [SerializeField]
    private AudioClip[] m_AudioClipList;

    /// <summary>
    /// Fade length in seconds. m_NextTime counts down from this value, and UpdateBgmVolume maps it
    /// linearly to volume.
    /// </summary>
    static float s_FadeTime = 0.5f;
    float m_NextTime;

    bool m_BgmActive = true;
    bool m_SeActive = true;
    float m_Volume = 1;

    /// <summary>
    /// m_BgmId is the requested track and m_BgmCurrent the one loaded; they differ while a fade-out
    /// is pending.
    /// </summary>
    SoundId m_BgmId = SoundId.Silence;
    SoundId m_BgmCurrent = SoundId.Silence;

	// Use this for initialization
	void Awake ()
    {
        if (m_Instance)
        {
            Destroy(gameObject);
            return;
        }

        m_Instance = this;
        DontDestroyOnLoad(gameObject);

        // Needs at least two AudioSource components on this GameObject: the first plays music and
        // the second plays effects.
        AudioSource[] audios = GetComponents<AudioSource>();
        m_AudioSource = audios[0];
        m_AudioSourceSE = audios[1];
    }

    public static void SavePrefs()
    {
        PlayerPrefs.SetInt("BgmActive", m_Instance.m_BgmActive ? 1 : 0);
        PlayerPrefs.SetInt("SeActive", m_Instance.m_SeActive ? 1 : 0);
        PlayerPrefs.SetFloat("Volume", m_Instance.m_Volume);
    }

    public static void LoadPrefs()
    {
        // Missing keys default to on and full volume. The setters also apply the values to the
        // sources.
        SetBgmActive(PlayerPrefs.GetInt("BgmActive", 1) == 1);
        SetSeActive(PlayerPrefs.GetInt("SeActive", 1) == 1);
        SetVolume(PlayerPrefs.GetFloat("Volume", 1.0f));
    }

    // Update is called once per frame
    void Update ()
    {
        SoundId bgmId = m_BgmId;

        if (m_BgmCurrent != bgmId)
        {
            // Counting down lowers the volume, and at zero the new track starts.
            m_NextTime -= Time.deltaTime;
            if (m_NextTime <= 0.0f)
            {
                BgmPlayExec();
            }
            else
            {
                UpdateBgmVolume();
            }
        }
        else
        {
            // Ramps m_NextTime back up so the volume climbs, for example when a request returns to
            // the current track midway through its fade-out.
            if (m_AudioSource.volume < m_Volume)
            {
                m_NextTime += Time.deltaTime;
                UpdateBgmVolume();
            }
        }
    }

    void UpdateBgmVolume()
    {
        // Example: with m_Volume 0.8 and m_NextTime 0.2, the volume becomes 0.8 × 0.2 / 0.5 =
        // 0.32.
        float f = Mathf.Clamp(m_NextTime, 0.0f, s_FadeTime);
        m_AudioSource.volume = (m_Volume * f) / s_FadeTime;
    }

    void BgmPlayExec()
    {
        SoundId id = m_BgmId;
        m_BgmCurrent = id;

        if (id != SoundId.Silence)
        {
            // Restores full volume after the fade-out, so the new track starts at m_Volume without
            // fading in.
            m_AudioSource.volume = m_Volume;

            AudioClip clip = m_AudioClipList[(int)id];
            if (clip != null)
            {
                m_AudioSource.clip = clip;
		        BgmPlayCore();
            }
        }
        else
        {
            // For Silence the volume stays where the fade-out left it, and Update's else branch
            // then ramps it up on the stopped source.
            m_AudioSource.Stop();
        }
    }

    public static SoundId BgmPlay(SoundId id)
    {
        // Returns the previously requested track, not necessarily the one now audible.
        SoundId bgm = m_Instance.m_BgmId;
        if (bgm != id)
        {
            m_Instance.m_BgmId = id;
            if (m_Instance.m_BgmCurrent == SoundId.Silence)
            {
                // Start playing without waiting.
                m_Instance.BgmPlayExec();
            }
            else
            {
                // Starting at s_FadeTime makes Update fade the old track from full volume to zero
                // over 0.5 s before switching.
                m_Instance.m_NextTime = s_FadeTime;
            }
        }

        return bgm;
    }

    public static void SePlay(SoundId id)
    {
        if (m_Instance.m_SeActive)
        {
            // Effects share the clip list and SoundId indices with the music.
            AudioClip clip = m_Instance.m_AudioClipList[(int)id];
            if (clip != null)
            {
		    	m_Instance.m_AudioSourceSE.PlayOneShot(clip);
			}
        }
    }

    public static bool IsBgmActive()
    {
        return m_Instance.m_BgmActive;
    }

    public static void SetBgmActive(bool active)
    {
        if (m_Instance.m_BgmActive != active)
        {
            m_Instance.m_BgmActive = active;

            // Play starts the current clip again from its beginning; it does not resume from where
            // Stop halted it.
            m_Instance.BgmPlayCore();
        }
    }

    public static bool IsSeActive()
    {
        return m_Instance.m_SeActive;
    }

    public static void SetSeActive(bool active)
    {
        // Only gates later SePlay calls; effects already playing keep sounding.
        m_Instance.m_SeActive = active;
    }

    public static float GetVolume()
	{
        return m_Instance.m_Volume;
    }

    public static void SetVolume(float volume)
    {
        m_Instance.m_Volume = volume;

        // During a fade, the next Update overwrites this music volume.
        m_Instance.m_AudioSource.volume = volume;
        m_Instance.m_AudioSourceSE.volume = volume;
	}

    public static void SetBgmPitch(float pitch)
    {
        m_Instance.m_AudioSource.pitch = pitch;
    }

    void BgmPlayCore()
    {
        if (m_BgmActive)
            m_AudioSource.Play();
        else
            m_AudioSource.Stop();
    }
}
