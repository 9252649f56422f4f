/*
 * Persistent singleton that carries out scene changes requested through TransitOut. TransitOut
 * only records the request and freezes GameMode. Update picks the request up and asks PlayerData
 * to accept any scene other than Main or Login. Once the scene is accepted, the TransitTo
 * coroutine waits out the delay, spawns a fade-out or background object, loads the scene by name
 * and sets the Photon connection and reward state for the new scene. TransitIn spawns the fade-in
 * and destroys any background object left by TransitTo.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class SceneChanger : MonoBehaviour {
	[SerializeField] private GameObject m_start;
	[SerializeField] private GameObject m_transitIn;
	[SerializeField] private GameObject m_transitOut;
	[SerializeField] private GameObject m_bg;

	public enum eScene {
		None = 0,
		Login,
		Main,
		Quest,
		Arena,
		Book,
		Announce,
		Player,
		Shop,
	}
	/// <summary>
	/// Indexed by (int)eScene, so its order must match the enum; None maps to an empty name.
	/// </summary>
	private string[] m_scenes = {
		string.Empty,
		"Login",
		"Main",
		"Quest",
		"Arena",
		"Book",
		"Announce",
		"Player",
		"Shop",
	};

	private eScene m_currentScene = eScene.Login;
	/// <summary>
	/// Updated in Update as soon as a request is accepted, whereas m_currentScene changes only
	/// after LoadScene.
	/// </summary>
	private eScene m_currentSceneX = eScene.Login;

	private bool m_fade = true;
	private string m_msg;
	private float m_delay;
	private eScene m_scene;
	private eScene m_lastScene;
	private GameObject m_bgObj;
	// Singleton instance.
	private static SceneChanger s_instance;

	public static SceneChanger Instance
	{
		get { return s_instance; }
	}

	void Awake() {
		// The first instance survives scene loads; any later copy destroys itself.
		if (s_instance == null){
						s_instance = this;
						DontDestroyOnLoad(gameObject);
				}else{
						Destroy(gameObject);
				}
	}
	// Use this for initialization
	void Start () {
		SoundManager.BgmPlay(SoundId.M_menu);

		Instantiate(m_start);
	}
	
	// Update is called once per frame
	void Update () {
		if (m_scene != eScene.None) {
			m_currentSceneX = m_scene;
			// When PlayerData rejects the scene, the method returns before m_scene is cleared, so
			// the same request is checked again next frame.
			if (m_currentSceneX != eScene.Main && 
			    m_currentSceneX != eScene.Login && 
			    ! PlayerData.Instance.SetScene(m_currentSceneX)) {
					GameMode.Instance.SetQuit(GameMode.eQuit.Pre);
					return;
			} else {
				StartCoroutine(TransitTo(m_scene));
			}
			m_scene = eScene.None;			
		}
	}

	public void SetMessage(string m) {
		m_msg = m;
	}
	/// <summary>
	/// One-shot read: the message is cleared once it is returned.
	/// </summary>
	public string GetMessage() {
		string ret = m_msg;
		m_msg = string.Empty;
		return ret;
	}
	IEnumerator TransitTo(eScene sc) {
		m_bgObj = null;
		if (m_delay > 0.0f) {
			yield return new WaitForSeconds(m_delay);
		}
		if (m_fade) {
			// Leaving the Arena spawns the background object instead of the fade-out; it is kept
			// so TransitIn can destroy it.
			if (m_lastScene == eScene.Arena) {
				m_bgObj = Instantiate(m_bg);
			} else {
				Instantiate(m_transitOut);
			}
		}
		// A short wait of about 0.067 s before loading.
		yield return new WaitForSeconds(1.0f / 15.0f);
		SceneManager.LoadScene(m_scenes[(int)sc]);
		m_currentScene = sc;
		// Quest drops the Photon connection, Main and Arena keep both the connection and the
		// reward state, and every other scene clears the reward state and disconnects.
		switch (m_currentScene) {
		case eScene.Quest:
						PhotonManager.Instance.Disconnect();
						break;
				case eScene.Main:
				case eScene.Arena:
						break;
				default:
			GameMode.Instance.SetReward(false);
			PhotonManager.Instance.Disconnect();
						break;
				}
		if (m_lastScene == eScene.Main) {
			SoundManager.BgmPlay(SoundId.M_menu);
		}
	}
	public eScene LastScene() {
		return m_lastScene;
	}
	public eScene CurrentScene() {
		return m_currentScene;
	}
	public eScene CurrentSceneX() {
		return m_currentSceneX;
	}
	public void TransitOut(eScene sc, float delay = 0.0f, bool fade=true) {
		GameMode.Instance.SetFreeze(true);
		// The last scene is the current scene at the time of the request, not at the time of the
		// load.
		m_lastScene = m_currentScene;
		m_scene = sc;
		m_fade = fade;
		m_delay = delay;
	}

	public void TransitIn() {
		Instantiate(m_transitIn);
		if (m_bgObj != null) {
			Destroy(m_bgObj);
			m_bgObj = null;
		}
	}
}
