/*
 * Mirrors a two-sided card duel simulation onto the screen in Unity. Each frame the caller passes
 * an EvviTor.World to UpdateWorld, which updates the time, mana and life HUD, runs the frame's
 * events as effects, and keeps GameObjects for the two cepters, creatures, bullets, enchants, hand
 * buttons and summonable areas in step with the simulation slots. A Phase state machine in Update
 * runs the intro message, the ready effect, the duel, the timeup result and the end effects, then
 * hands off to SceneChanger. Initialize must run before SetReverse, and object arrays are only
 * built on the first UpdateWorld. A reverse scale of -1 mirrors X and swaps cepter indices, so
 * either team can be drawn on the left.
 */
using UnityEngine;
using UnityEngine.UI;

public class DuelDisplay : MonoBehaviour
{
	/// <summary>
	/// Start finds this object by scene path and deactivates it; GameObject.Find only sees active
	/// objects, so it must be active when Start runs.
	/// </summary>
	public static readonly string s_StarObjectName = "Canvas/GameArea/PlayerName0/star0";

    /// <summary>
    /// Depth nudges added to the negated simulation Z when bullets, muzzle flashes, explosions and
    /// hit marks are placed; OperationRouteBorderZ splits touches between route 0 (z at or above 7)
    /// and route 1.
    /// </summary>
    private abstract class Const
    {
        public const float BulletOffsetZ = -0.05f;
        public const float MuzzleOffsetZ = -0.5f;
        public const float ExplosionOffsetZ = -0.05f;
        public const float HitmarkOffsetZ = -0.5f;

        public const float HanimasterStandX = -12f;
        public const float HanimasterStandY = 12f;

        public const float OperationRouteBorderZ = 7f;
    }

	/// <summary>
	/// Integer card ids from the simulation are cast straight to this enum, so member order is the
	/// mapping: 0 is c_0001 and 49 is c_0050.
	/// </summary>
	public enum CardId
	{
		c_0001,
		c_0002,
		c_0003,
		c_0004,
		c_0005,
		c_0006,
		c_0007,
		c_0008,
		c_0009,
		c_0010,
		c_0011,
		c_0012,
		c_0013,
		c_0014,
		c_0015,
		c_0016,
		c_0017,
		c_0018,
		c_0019,
		c_0020,
		c_0021,
		c_0022,
		c_0023,
		c_0024,
		c_0025,
		c_0026,
		c_0027,
		c_0028,
		c_0029,
		c_0030,
		c_0031,
		c_0032,
		c_0033,
		c_0034,
		c_0035,
		c_0036,
		c_0037,
		c_0038,
		c_0039,
		c_0040,
		c_0041,
		c_0042,
		c_0043,
		c_0044,
		c_0045,
		c_0046,
		c_0047,
		c_0048,
		c_0049,
		c_0050,
	}
	/// <summary>
	/// Enchant is used for live enchant slots, Cast and CastCanvas for spell events (id 2), and
	/// Explosion for event id 3.
	/// </summary>
	public enum EffectType
	{
		Cast,
		Enchant,
		CastCanvas,

		Explosion
	}
	/// <summary>
	/// Inspector-set entry; GetEnchantEffect instantiates the first entry whose id and type both
	/// match.
	/// </summary>
	[System.Serializable]public class CardEffect
	{
		public CardId m_CardId;
		public EffectType m_Type;
		public GameObject m_Effect;
	}

	/// <summary>
	/// Member order matters: IsDuelStart compares with &gt;= Duel, so DuelTimeup through End also
	/// count as started.
	/// </summary>
	private enum Phase
	{
		Init,
		Message,
		MessageWait,
		DuelReady,
		DuelReadyWait,
		Duel,
		DuelTimeup,
		DuelResult,
		DuelEnd,
		End,
	}

    /// <summary>
    /// Values are used as indices into m_EffectDuelEnd, so that array needs one prefab per member
    /// that can be chosen.
    /// </summary>
    private enum EndEffectIndex
    {
        Won,
        Lost,
        Drawn,
        Invalid,
    }

	/// <summary>
	/// Index 0 while mana is below ManaMax, 1 once it is full.
	/// </summary>
	private static string[] s_ManaAnimStateList = new string[] { "Idle", "Full" };
	/// <summary>
	/// Both this list and s_ManaSpeedList are indexed by the border count from CountGetborder,
	/// expected to be 0 to 2.
	/// </summary>
	private static string[] s_ManaImageAnimStateList = new string[] { "Speed0", "Speed1", "Speed2" };
	private static string[] s_ManaSpeedList = new string[] { "", "x1.4", "x1.6" };

	/// <summary>
	/// Remaining-second thresholds for the rush effects, used in order: at 60 s prefab 0 spawns, at
	/// 30 s prefab 1, at 3 s prefab 2; the last entry is not reached while the remaining time is
	/// zero or more.
	/// </summary>
	private static int[] s_EffectRushList = new int[] { 60, 30,  3, -100 };

	/// <summary>
	/// Starts at 0, so the first UpdateCameraFOV always sets the field of view.
	/// </summary>
	private float m_Aspect;
	private float m_GameTime;
	/// <summary>
	/// Negative means the ready phase has not been reached; it becomes 0 at DuelReady and also
	/// gates the next-hand preview.
	/// </summary>
	private float m_PrepareTime = -1f;

	private Phase m_Phase;
	private string m_StartMessage;

	public GameObject m_HandPanel;
	public GameObject[] m_AiToggle;
    /// <summary>
    /// Cepter that the left AI toggle controls; SetReverse sets it to 1.
    /// </summary>
    private int m_AiToggle0CepterIndex;

    public GameObject m_OperationSideButton;
    public Text m_OperationSideText;

    /// <summary>
    /// Last selected hand slot, kept so a sound plays only when the selection changes.
    /// </summary>
    private int m_CurrentSelHandPos = -1;
	/// <summary>
	/// Starts at -1 so the UpdateManaSpeed(0) call in Start always applies its text and animation.
	/// </summary>
	private int m_GetborderNum = -1;

	// board
	private int m_BoardIndex;
	public GameObject[] m_BoardPrefab;
	private GameObject m_BoardObject;

	// cepter
	public GameObject m_HanimasterPrefab;
	/// <summary>
	/// Indexed by screen side, not by team: UpdateWorld writes team t into slot t ^ displayIndex.
	/// </summary>
	private GameObject[] m_CepterObjectList;

	// creature
	public CreatureObject m_CreaturePrefab;
	/// <summary>
	/// Laid out team-major, slot = team * CepterUnitMax + unit, like the bullet and enchant lists
	/// below.
	/// </summary>
	private CreatureObject[] m_CreatureObjectList;
	public CreatureInfo m_CreatureInfoPrefab;
	private CreatureInfo[] m_CreatureInfoList;

	// bullet
	public GameObject[] m_BulletPrefab;
	private GameObject[] m_BulletObjectList;

	// Effect
	public GameObject[] m_MuzzleFlashPrefab;

	private GameObject[] m_EnchantObjectList;

	// hand
	public GameObject m_HandPrefab;
	private GameObject[] m_HandButtonList;
	public GameObject m_NextHandObject;

	// summonable area
	public GameObject m_SummonableAreaPrefab;
	private GameObject[] m_SummonableAreaObjectList;
	/// <summary>
	/// Phase in degrees for the pulsing alpha of the summon area, advanced by 1200 per second.
	/// </summary>
	private float m_SummonableAreaCount;

	// canvas
	public Color32[] m_CreatureHpBarColor;

	public DuelDisplayCanvas m_DisplayCanvas;
	/// <summary>
	/// 1 for the normal view, -1 when reversed; multiplies every X and decides which team sits on
	/// the left.
	/// </summary>
	private float m_DisplayReverseScale;

	public Text m_DuelTimeObject;
	/// <summary>
	/// Latch so the timer animator is enabled only once, when 30 seconds or fewer remain.
	/// </summary>
	private bool m_DuelTimeAnim;

	public Text m_ManaObject;
	public GameObject m_ManaMeterObject;
	private int m_ManaAnim;

	public Text m_ManaSpeedObject;
	public GameObject m_ManaImageObject;

	public Text[] m_CepterLifeObject;
	public ImageBar[] m_CepterLifeBarObject;

	public Text[] m_PlayerNameObject;
	public Text[] m_PlayerLevelObject;
	public Text[] m_PlayerRatingObject;
	public GameObject[] m_FirstHideObjectList;

	public GameObject m_EffectDuelReadyPrefab;
	private GameObject m_EffectDuelReady ;

	public GameObject[] m_EffectDuelRushPrefab;
	private GameObject m_EffectDuelRush;
	/// <summary>
	/// Next index into s_EffectRushList and m_EffectDuelRushPrefab.
	/// </summary>
	private int m_EffectDuelRushIndex;

	public GameObject m_EffectDuelResultPrefab;
	private GameObject m_EffectDuelResult;

	public GameObject[] m_EffectDuelEnd;
	public GameObject m_EffectDuelEndWonSide;
	public GameObject m_EffectDuelEndLostSide;
	public GameObject m_EffectReplayEnd;
	private bool m_EffectMyReplay;

	public GameObject m_EffectCreatureDead;
	public GameObject m_EffectCreatureFall;
	public GameObject m_EffectHitBeatings;
	public GameObject m_EffectDamageValue;
	public GameObject m_EffectCritical;
	public GameObject m_EffectResist;

	public GameObject m_EffectUsetargetPrefab;
	public GameObject m_EffectUsetargetPlayerPrefab;
	private GameObject m_EffectUsetarget;
	private GameObject m_EffectUsetarget2;

	public GameObject m_EffectStartMessagePreafab;
	private GameObject m_EffectStartMessage;

	private HandObjectManager m_HandObjectManager = new HandObjectManager();
	private int m_TimeupHp0;
	private int m_TimeupHp1;
	/// <summary>
	/// Stays -1 if DuelEnd gets a result none of its cases handle; the DuelEnd phase then skips all
	/// end effects and waits 1 second.
	/// </summary>
	private int m_DuelEndEffectIndex = -1;

	public GameObject m_EffectBravelyRewardPrefab;
	private bool m_EffectBravelyRewardDone;

	public GameObject m_DebugPrefab;
	public GameObject m_DebugButton;
	public GameObject m_DebugPerfMeter;
	private bool m_DebugUI;
	public GameObject m_DebugHitBoxPrefab;
	public GameObject m_DebugRangePrefab;

	public CardEffect[] m_CardEffectList;

	private void Start()
	{
		// The list is optional; these objects stay hidden until SetStartMessage shows them again.
		if (m_FirstHideObjectList != null)
		{
			foreach(GameObject obj in m_FirstHideObjectList)
			{
				obj.SetActive(false);
			}
		}
		m_NextHandObject.SetActive(false);
		m_ManaObject.text = "0";
		m_DuelTimeObject.gameObject.GetComponent<Animator>().enabled = false;
		GameObject.Find(s_StarObjectName).SetActive(false);
		// With m_GetborderNum at -1 this sets the empty speed text and the Speed0 state; no sound
		// plays because num is 0.
		UpdateManaSpeed(0);

		UpdateDebugUI();

		UpdateCameraFOV();

		// Sorts transparent objects by depth along the camera axis instead of distance from the
		// camera position.
		Camera.main.transparencySortMode = TransparencySortMode.Orthographic;
	}

	/// <summary>
	/// Fills the parallel name, level and rating texts for one slot; level 12 is shown as "Lv12".
	/// </summary>
	public void SetPlayer(int index, string name, int level, int rating)
	{
		m_PlayerNameObject[index].text = name;
		m_PlayerLevelObject[index].text = "Lv" + level;
		m_PlayerRatingObject[index].text = rating.ToString();
	}

	/// <summary>
	/// Update sits idle in Init until this call; a null or empty message skips straight to the
	/// ready effect.
	/// </summary>
	public void SetStartMessage(string message)
	{
		if (string.IsNullOrEmpty(message))
		{
			m_Phase = Phase.DuelReady;
		}
		else
		{
			m_StartMessage = message;
			m_Phase = Phase.Message;
		}

		if (m_FirstHideObjectList != null)
		{
			foreach (GameObject obj in m_FirstHideObjectList)
			{
				obj.SetActive(true);
			}
		}
		SoundManager.BgmPlay( SoundId.Silence );
	}

	/// <summary>
	/// Must run before SetReverse, because it resets the reverse state and cepter toggle mapping.
	/// </summary>
	public void Initialize(bool single, int boardGraphic)
	{
        if (single)
        {
			m_DebugButton.SetActive(false);
            // A negative board index means none was chosen: single play falls back to board 0,
            // other play picks one at random.
            if (boardGraphic < 0)
            {
                boardGraphic = 0;
            }
        }
		else
		{
			m_AiToggle[1].SetActive(false);
            m_OperationSideButton.SetActive(false);
            m_DebugButton.SetActive(false);

            if (boardGraphic < 0)
            {
                int max = m_BoardPrefab.Length;
                // Random.value can return exactly 1, which would give max; the check below turns
                // that into 0. With 3 prefabs and 0.5 the result is board 1.
                boardGraphic = (int)(Random.value * max);
                if (boardGraphic >= max)
                {
                    boardGraphic = 0;
                }
            }
        }

        m_AiToggle0CepterIndex = 0;
        m_DisplayReverseScale = 1f;

        // The resolved index is kept, so GetBoardGraphic never returns the negative argument.
        m_BoardIndex = boardGraphic;
        m_BoardObject = Instantiate(m_BoardPrefab[boardGraphic]);

		// SceneChanger経由でフェードイン
		SceneChanger.Instance.TransitIn();
	}

	public int GetBoardGraphic()
	{
		return m_BoardIndex;
	}

	public void SetMyReplay()
	{
		m_EffectMyReplay = true;
	}

	public void AddReplayUI()
	{
		m_OperationSideButton.SetActive(true);
		m_DebugButton.SetActive(false);
	}

    public void SetReverse()
    {
        m_AiToggle0CepterIndex = 1;
        m_DisplayReverseScale = -1f;
    }

	/// <summary>
	/// Clears the duel objects first, then the board made in Initialize.
	/// </summary>
	private void OnDestroy()
	{
		DestroyObject();

		if (m_BoardObject != null)
		{
			Destroy(m_BoardObject);
			m_BoardObject = null;
		}
	}

	/// <summary>
	/// Called lazily from the first UpdateWorld; each list holds both teams, so sizes are per-team
	/// maxima times 2.
	/// </summary>
	private void CreateObject()
	{
		m_CepterObjectList = new GameObject[2];
		m_CreatureObjectList = new CreatureObject[EvviTor.Base.CepterUnitMax * 2];
		m_CreatureInfoList = new CreatureInfo[EvviTor.Base.CepterUnitMax * 2];
		m_BulletObjectList = new GameObject[EvviTor.Base.CepterBulletMax * 2];
		m_EnchantObjectList = new GameObject[EvviTor.Base.CepterEnchantMax * 2];
		m_HandButtonList = new GameObject[EvviTor.Base.CepterHandsMax];
		m_SummonableAreaObjectList = new GameObject[2];

		for (int i = 0; i < 2; i++)
		{
			m_CepterObjectList[i] = Instantiate(m_HanimasterPrefab);
			m_CepterObjectList[i].GetComponent<HanimasterObject>().StartObject(i);

			var NullPlayerObject =
				GameObject.Find(i == 0 ? "Null_player_a" : "Null_player_b");
			if (NullPlayerObject != null) {
				// First parented without keeping world position, so the prefab's local placement
				// applies under the anchor; then moved under the board part keeping its world
				// position. The DuelEnd phase later enables an Animator on whichever parent it
				// ends with.
				m_CepterObjectList[i].transform.SetParent(NullPlayerObject.transform, false);

				NullPlayerObject = GameObject.Find(i == 0 ? "board__2" : "board__2_1");
				if (NullPlayerObject != null) {
					m_CepterObjectList[i].transform.SetParent(NullPlayerObject.transform, true);
				}
			}
		}

		for (int i = 0; i < 2; i++)
		{
			GameObject obj = Instantiate(m_SummonableAreaPrefab);
			m_SummonableAreaObjectList[i] = obj;
		}
	}

	private void DestroyObject()
	{
		// All lists are built together in CreateObject, so checking one of them guards every loop
		// below.
		if (m_CreatureObjectList != null)
		{
			for (int i = 0; i < 2; i++)
			{
				if (m_CepterObjectList[i] != null)
				{
					Destroy(m_CepterObjectList[i]);
				}
			}
			m_CepterObjectList = null;

			for (int i = 0; i < EvviTor.Base.CepterUnitMax * 2; i++)
			{
				if (m_CreatureObjectList[i] != null)
				{
					Destroy(m_CreatureObjectList[i].gameObject);
				}
				if (m_CreatureInfoList[i] != null)
				{
					Destroy(m_CreatureInfoList[i].gameObject);
				}
			}
			m_CreatureObjectList = null;
			m_CreatureInfoList = null;

			for (int i = 0; i < EvviTor.Base.CepterBulletMax * 2; i++)
			{
				if (m_BulletObjectList[i] != null)
				{
					Destroy(m_BulletObjectList[i].gameObject);
				}
			}
			m_BulletObjectList = null;

			for (int i = 0; i < EvviTor.Base.CepterEnchantMax * 2; i++)
			{
				if (m_EnchantObjectList[i] != null)
				{
					Destroy(m_EnchantObjectList[i].gameObject);
				}
			}
			m_EnchantObjectList = null;

			for (int i = 0; i < EvviTor.Base.CepterHandsMax; i++)
			{
				if (m_HandButtonList[i] != null)
				{
					Destroy(m_HandButtonList[i].gameObject);
				}
			}
			m_HandButtonList = null;

			for (int i = 0; i < 2; i++)
			{
				// Summon area objects are always created in CreateObject, so this loop does not
				// null-check them.
				Destroy(m_SummonableAreaObjectList[i].gameObject);
			}
			m_SummonableAreaObjectList = null;

			if (m_EffectUsetarget != null)
			{
				Destroy(m_EffectUsetarget);
				m_EffectUsetarget = null;
			}

			if (m_EffectUsetarget2 != null)
			{
				Destroy(m_EffectUsetarget2);
				m_EffectUsetarget2 = null;
			}

			if (m_EffectStartMessage != null)
			{
				Destroy(m_EffectStartMessage);
				m_EffectStartMessage = null;
			}

			if (m_EffectDuelReady != null)
			{
				Destroy(m_EffectDuelReady);
				m_EffectDuelReady = null;
			}

			if (m_EffectDuelResult != null)
			{
				Destroy(m_EffectDuelResult);
				m_EffectDuelResult = null;
			}
		}
	}

	/// <summary>
	/// Maps a route to board depth: route 0 gives 18, route 1 gives -18, any negative route gives
	/// 0.
	/// </summary>
	public static float RouteToPositionZ(int route)
	{
		return route >= 0 ? (1 - route) * 36 - 18 : 0;
	}

	public static float GetCreatureOffsetY()
	{
		return 2.5f;
	}
	public static float GetCreatureOffsetZ()
	{
		return -2.5f;
	}

    private float AdjustPositionX(float x)
    {
        return x * m_DisplayReverseScale;
    }

    /// <summary>
    /// Turns a simulation team into its screen side; when reversed, team 0 becomes 1 and team 1
    /// becomes 0.
    /// </summary>
    private int AdjustCepterIndex(int index)
    {
        return m_DisplayReverseScale >= 0f ? index : (1 - index);
    }

	/// <summary>
	/// Without force, the rush effect is only released once it reports it has ended; clearing the
	/// reference lets the next one spawn.
	/// </summary>
	private void EffectDuelRushBye(bool force)
	{
		if (m_EffectDuelRush != null)
		{
			DuelRushEffect effect = m_EffectDuelRush.GetComponent<DuelRushEffect>();
			if (force || effect.IsEnd())
			{
				effect.Bye();
				m_EffectDuelRush = null;
			}
		}
	}

	/// <summary>
	/// Picks the end effect from the result, then either goes to the timeup result screen or ends
	/// at once.
	/// </summary>
	public void DuelEnd(ref EvviTor.World world, PlayerData.eResult result, bool determined)
	{
		int endEffectIndex = -1;
		switch (result)
		{
		case PlayerData.eResult.Win:
			endEffectIndex = (int)EndEffectIndex.Won;
			break;
		case PlayerData.eResult.Lose:
			endEffectIndex = (int)EndEffectIndex.Lost;
			break;
		case PlayerData.eResult.Draw:
			endEffectIndex = (int)EndEffectIndex.Drawn;
			break;
		case PlayerData.eResult.None:
			endEffectIndex = (int)EndEffectIndex.Invalid;
			break;
		}

		m_DuelEndEffectIndex = endEffectIndex;

		// For an undetermined timeup, both HPs are saved in screen order (left team first) for the
		// result effect shown in the DuelTimeup phase.
		if (!determined && world.IsTimeup())
		{
            int index = AdjustCepterIndex(0);
			m_TimeupHp0 = (int)world.m_Cepter[index].m_SelfCreature.m_Hp;
			m_TimeupHp1 = (int)world.m_Cepter[index ^ 1].m_SelfCreature.m_Hp;
			m_Phase = Phase.DuelTimeup;
		}
		else
		{
			EffectDuelRushBye(true);
			SetCreatureInfoActive(false);
			m_Phase = Phase.DuelEnd;
		}
	}

	public bool IsDuelStart()
	{
		return m_Phase >= Phase.Duel;
	}

	/// <summary>
	/// Jumps from any phase to Duel, removing the ready effect if it is still alive.
	/// </summary>
	public void DuelForceStart()
	{
		if (m_EffectDuelReady != null)
		{
			Destroy(m_EffectDuelReady);
			m_EffectDuelReady = null;
		}
		m_Phase = Phase.Duel;
	}

	/// <summary>
	/// Vertical FOV = 2·atan(1 / (8·aspect/1.6)); at aspect 1.6 that is 2·atan(0.125), about 14.25
	/// degrees. The horizontal half-tangent stays 0.2 at every aspect, so the width of the view
	/// stays fixed.
	/// </summary>
	private void UpdateCameraFOV()
	{
		float aspect = Camera.main.aspect;
		if(m_Aspect != aspect)
		{
			m_Aspect = aspect;
			Camera.main.fieldOfView = Mathf.Atan((1f / (8 * (aspect/1.6f)))) * 2f * 180f/ Mathf.PI;
		}
	}

	/// <summary>
	/// Message, DuelReady and DuelEnd each act for one frame and then leave, so their effects are
	/// spawned once.
	/// </summary>
	private void Update()
	{
		UpdateCameraFOV();

		switch(m_Phase)
		{
		case Phase.Init:
			break;

		case Phase.Message:
			m_EffectStartMessage = Instantiate(m_EffectStartMessagePreafab);
			m_EffectStartMessage.GetComponent<DuelStartMessage>().SetMessage(m_StartMessage);
			m_Phase = Phase.MessageWait;
			break;

		case Phase.MessageWait:
			{
				DuelStartMessage effect = m_EffectStartMessage.GetComponent<DuelStartMessage>();
				if(effect.IsEnd())
				{
					effect.Bye();
					m_EffectStartMessage = null;
					m_Phase = Phase.DuelReady;
				}
			}
			break;

		case Phase.DuelReady:
			m_EffectDuelReady = Instantiate(m_EffectDuelReadyPrefab);
			// UpdatePrepareTime starts counting from here.
			m_PrepareTime = 0f;
			m_Phase = Phase.DuelReadyWait;
			break;

		case Phase.DuelReadyWait:
			{
				EffectDuelReady effect = m_EffectDuelReady.GetComponent<EffectDuelReady>();
				if(effect.IsEnd())
				{
					effect.Bye();
					m_EffectDuelReady = null;
					m_Phase = Phase.Duel;
				}
			}
			break;

		case Phase.Duel:
			break;

		// Waits for the current rush effect to finish on its own before hiding the unit bars and
		// showing the remaining-HP result.
		case Phase.DuelTimeup:
			EffectDuelRushBye(false);
			if(m_EffectDuelRush == null)
			{
				SetCreatureInfoActive(false);

				m_EffectDuelResult = Instantiate(m_EffectDuelResultPrefab);
				DuelResultEffect effect = m_EffectDuelResult.GetComponent<DuelResultEffect>();
				effect.SetRemainHp(m_TimeupHp0, m_TimeupHp1);
				m_Phase = Phase.DuelResult;
			}
			break;

		case Phase.DuelResult:
			{
				DuelResultEffect effect = m_EffectDuelResult.GetComponent<DuelResultEffect>();
				if(effect.IsEnd())
				{
					effect.Bye();
					m_EffectDuelResult = null;
					m_Phase = Phase.DuelEnd;
				}
			}
			break;
		case Phase.DuelEnd:
			{
				float wait = 1f;
				bool replay = GameMode.Instance.IsReplay();

				if(m_DuelEndEffectIndex >= 0)
				{
					// Replay of the player's own match: Won and Lost are swapped when the view is
					// reversed, so the effect fits the shown side; Drawn and Invalid are kept.
					if (replay && m_EffectMyReplay)
					{
						if(m_DisplayReverseScale < 0f)
						{
							if(m_DuelEndEffectIndex == (int)EndEffectIndex.Won)
							{
								m_DuelEndEffectIndex = (int)EndEffectIndex.Lost;
							}
							else if(m_DuelEndEffectIndex == (int)EndEffectIndex.Lost)
							{
								m_DuelEndEffectIndex = (int)EndEffectIndex.Won;
							}
						}

						Instantiate(m_EffectDuelEnd[m_DuelEndEffectIndex]);
					}
					else if(replay && m_DuelEndEffectIndex != (int)EndEffectIndex.Drawn && m_DuelEndEffectIndex != (int)EndEffectIndex.Invalid)
					{
						GameObject obj = Instantiate(m_EffectReplayEnd);
						int nameIndex = m_DuelEndEffectIndex == (int)EndEffectIndex.Won ? 0 : 1;
						obj.transform.Find("playername").GetComponent<Text>().text = m_PlayerNameObject[nameIndex].text;

						Instantiate(m_EffectDuelEnd[(int)EndEffectIndex.Won]);
					}
					else
					{
						Instantiate(m_EffectDuelEnd[m_DuelEndEffectIndex]);
					}

					// effect0 and effect1 are +1 for the winning screen slot, -1 for the losing
					// one, and 0 for draw or invalid.
					int effect0 = 0;
					int effect1 = 0;
					int index = -1;

					if(m_DuelEndEffectIndex == (int)EndEffectIndex.Won)
					{
						effect0 = 1;
						effect1 = -1;

						Instantiate(m_EffectDuelEndWonSide);

						GameObject obj = Instantiate(m_EffectDuelEndLostSide);
						index = 1;
						{
							// Mirrors the spawned effect by negating local X and turning the X
							// angle to 180 minus it, so it shows on the side opposite its prefab
							// placement.
							Vector3 p = obj.transform.localPosition;
							p.x = -p.x;
							obj.transform.localPosition = p;

							p = obj.transform.localEulerAngles;
							p.x = 180f - p.x;
							obj.transform.localEulerAngles = p;
						}
					}
					else if(m_DuelEndEffectIndex == (int)EndEffectIndex.Lost)
					{
						effect0 = -1;
						effect1 = 1;

						GameObject obj = Instantiate(m_EffectDuelEndWonSide);
						{
							Vector3 p = obj.transform.localPosition;
							p.x = -p.x;
							obj.transform.localPosition = p;

							p = obj.transform.localEulerAngles;
							p.x = 180f - p.x;
							obj.transform.localEulerAngles = p;
						}
						index = 0;

						Instantiate(m_EffectDuelEndLostSide);
					}


					// index is the losing screen slot; that cepter's parent Animator is enabled
					// when present.
					if(index >= 0)
					{
						Animator animator =
							m_CepterObjectList[index].transform.parent.gameObject.GetComponent<Animator>();

						if (animator != null)
						{
							animator.enabled = true;
						}
					}

					m_CepterObjectList[0].GetComponent<HanimasterObject>().DuelEnd(effect0);
					m_CepterObjectList[1].GetComponent<HanimasterObject>().DuelEnd(effect1);

					// Four seconds before the scene change when end effects play, otherwise the
					// one second above.
					wait = 4f;
				}

				// Goes to Quest or Arena; moving to End makes sure this runs only once.
				SceneChanger.Instance.TransitOut(
					GameMode.Instance.IsQuest() ? SceneChanger.eScene.Quest : SceneChanger.eScene.Arena,
					wait, true);
				m_Phase = Phase.End;
			}
			break;
		case Phase.End:
			break;
		}
	}

	/// <summary>
	/// Returns elapsed ticks at 60 per second from the time built up since world time was 0; after
	/// 0.5 s it returns 30, and at world time 0 it resets and returns 1.
	/// </summary>
	public int UpdateTime(ref EvviTor.World world)
	{
		int time = world.m_Time;

		if(time == 0)
		{
			m_GameTime = 0f;
			return 1;
		}
		
		m_GameTime += Time.deltaTime;
		return (int)(m_GameTime * 60f);
	}

	/// <summary>
	/// Returns 0 until the ready phase begins, then ticks at 60 per second.
	/// </summary>
	public int UpdatePrepareTime()
	{
		if(m_PrepareTime < 0)
		{
			return 0;
		}
		m_PrepareTime += Time.deltaTime;
		return (int)(m_PrepareTime * 60f);
	}

	/// <summary>
	/// Works only when the border count changes; the sound plays only when it goes up to a value
	/// above 0.
	/// </summary>
	private void UpdateManaSpeed(int num)
	{
		if(m_GetborderNum != num)
		{
			if(m_GetborderNum < num && num > 0)
			{
				SoundManager.SePlay( SoundId.SN_border_get );
			}
			m_GetborderNum = num;
			m_ManaSpeedObject.text = s_ManaSpeedList[num];
			m_ManaImageObject.GetComponent<Animator>().CrossFade( s_ManaImageAnimStateList[num]
					, 0.5f);
		}
	}

	/// <summary>
	/// Runs once per frame. CreateObject must come before the events, since ExecEvent reads
	/// m_HandButtonList. m_DisplayCanvas is cleared before creatures add their HP bars.
	/// </summary>
	public void UpdateWorld(ref EvviTor.World world, bool replay)
	{
		EvviTor evviTor = GetComponent<EvviTor>();

		// offense
		int duelTime = (10800 - world.m_Time + 59) / 60;		// 繰り上げ除算
		m_DuelTimeObject.text = string.Format("{0}:{1:00}", duelTime / 60, duelTime % 60);
		if(!m_DuelTimeAnim && duelTime <= 30)
		{
			m_DuelTimeAnim = true;
			m_DuelTimeObject.gameObject.GetComponent<Animator>().enabled = true;
		}

		// First a normal release of a finished rush effect; when a threshold is reached, any rush
		// effect still playing is forced out and the next one spawns.
		EffectDuelRushBye(false);
		int effectRushIndex = m_EffectDuelRushIndex;

		if( ! world.IsGameOver() && duelTime <= s_EffectRushList[effectRushIndex] && m_EffectDuelRushPrefab.Length > effectRushIndex)
		{
			EffectDuelRushBye(true);
			m_EffectDuelRush = Instantiate(m_EffectDuelRushPrefab[effectRushIndex]);
			m_EffectDuelRushIndex = effectRushIndex + 1;
		}

		// offense personal
		uint myCepterIndex = world.m_MyCepterIndex;
		m_ManaObject.text = ((int)world.m_Cepter[myCepterIndex].m_Mana).ToString();
		// The meter gets mana as a fraction of ManaMax.
		m_ManaMeterObject.GetComponent<HorizontalMeter>().UpdateValue(world.m_Cepter[myCepterIndex].m_Mana / EvviTor.Base.ManaMax);
		int manaAnim = world.m_Cepter[myCepterIndex].m_Mana < EvviTor.Base.ManaMax ? 0 : 1;
		if(m_ManaAnim != manaAnim)
		{
			m_ManaAnim = manaAnim;
			m_ManaMeterObject.GetComponent<Animator>().Play(s_ManaAnimStateList[manaAnim], -1);
		}

		UpdateManaSpeed(world.m_Cepter[myCepterIndex].CountGetborder());

		// defence
		int leftIndex = m_DisplayReverseScale >= 0f ? 0 : 1;
		float leftLife = world.m_Cepter[leftIndex].m_SelfCreature.m_Hp;
		float leftBar = leftLife / world.m_Cepter[leftIndex].m_SelfCreature.m_Mhp;
		float rightLife = world.m_Cepter[leftIndex ^ 1].m_SelfCreature.m_Hp;
		float rightBar = rightLife / world.m_Cepter[leftIndex ^ 1].m_SelfCreature.m_Mhp;

		m_CepterLifeObject[0].text = ((int)leftLife).ToString();
		m_CepterLifeObject[1].text = ((int)rightLife).ToString();
		m_CepterLifeBarObject[0].SetValue(leftBar);
		m_CepterLifeBarObject[1].SetValue(rightBar);

		// generate object

		if (m_CreatureObjectList == null)
		{
			CreateObject();
		}

		// event
		for (int i = 0; i < world.m_EventNum; i++)
		{
			ExecEvent(ref world.m_Event[i], evviTor, ref world);
		}

		if(!m_EffectBravelyRewardDone)
		{
			if(evviTor.IsBravelyReward())
			{
				Instantiate(m_EffectBravelyRewardPrefab);
				m_EffectBravelyRewardDone = true;
			}
		}

		// update
		m_DisplayCanvas.Clear();

		int displayIndex = m_DisplayReverseScale >= 0f ? 0 : 1;

		for (int teamIndex = 0; teamIndex < 2; teamIndex++)
		{
			m_CepterObjectList[teamIndex ^ displayIndex].GetComponent<HanimasterObject>()
													.UpdateObject(ref world.m_Cepter[teamIndex].m_SelfCreature);

			// creature
			for (int i = 0; i < EvviTor.Base.CepterUnitMax; i++)
			{
				int creatureIndex = teamIndex * EvviTor.Base.CepterUnitMax + i;
				UpdateCreature(teamIndex, displayIndex, ref m_CreatureObjectList[creatureIndex],
							ref world.m_Cepter[teamIndex].m_Creature[i], ref m_CreatureInfoList[creatureIndex], evviTor);
			}
			// bullet
			for (int i = 0; i < EvviTor.Base.CepterBulletMax; i++)
			{
				int bulletIndex = teamIndex * EvviTor.Base.CepterBulletMax + i;
				GameObject obj = m_BulletObjectList[bulletIndex];
				EvviTor.Bullet bullet = world.m_Cepter[teamIndex].m_Bullet[i];
				// A slot with a card id of 0 or more and no object gets one; m_Graphic is 1-based,
				// and 0 or less uses prefab 0.
				if (obj == null && bullet.m_CardId >= 0)
				{
					// create
					int graphic = bullet.m_Graphic - 1;
					if (graphic < 0)
					{
						graphic = 0;
					}
					obj = Instantiate(m_BulletPrefab[graphic]);
					m_BulletObjectList[bulletIndex] = obj;
				}
				// A negative card id frees the slot; obj is cleared so the position update below
				// is skipped.
				if (obj != null && bullet.m_CardId < 0)
				{
					// destroy
					Destroy(obj);
					m_BulletObjectList[bulletIndex] = null;


					obj = null;
				}
				if (obj != null)
				{
					// position update
                    Vector3 p;
					p.x = AdjustPositionX(bullet.m_PositionX);
					p.y = bullet.m_PositionY + GetCreatureOffsetY();
					p.z = -bullet.m_PositionZ + GetCreatureOffsetZ() + Const.BulletOffsetZ;
					obj.GetComponent<Transform>().localPosition = p;

					// Angle comes from velocity with mirrored X: velocity (1, 1) gives 45 degrees
					// normally and 135 when reversed.
					float r = Mathf.Atan2(bullet.m_VelocityY, AdjustPositionX(bullet.m_VelocityX)) * Mathf.Rad2Deg;
					obj.transform.localEulerAngles = new Vector3(0f, 0f, r);
				}
			}

			// enchant
			for (int i = 0; i < EvviTor.Base.CepterEnchantMax; i++)
			{
				int enchantIndex = teamIndex * EvviTor.Base.CepterEnchantMax + i;
				GameObject obj = m_EnchantObjectList[enchantIndex];
				EvviTor.Enchant enchant = world.m_Cepter[teamIndex].m_Enchant[i];
				if (obj == null && enchant.m_CardId >= 0)
				{
					// create
					obj = GetEnchantEffect((CardId)enchant.m_CardId, EffectType.Enchant, AdjustCepterIndex(teamIndex));
					m_EnchantObjectList[enchantIndex] = obj;
				}
				if (obj != null && enchant.m_CardId < 0)
				{
					// destroy
					AutoDestroyCommand command = obj.AddComponent(typeof(AutoDestroyCommand)) as AutoDestroyCommand;
					command.SetAlphaOut(1f);

					m_EnchantObjectList[enchantIndex] = null;
					obj = null;
				}
				if (obj != null)
				{
					// position update
                    Vector3 p;
					p.x = AdjustPositionX(enchant.m_PositionX);
					p.y = enchant.m_PositionY;
					// Depth comes from the route, not from a simulation Z.
					p.z = RouteToPositionZ(enchant.m_Route);
					obj.transform.position = p;
				}
			}
		}

		// hand
		float handStride, handX;
		RectTransform handRectTransform = m_HandPanel.transform as RectTransform;
		// Four columns across the panel: width 400 gives stride 100 and centres at -150, -50, 50,
		// 150; column 4 is used only by the next-hand preview.
		handStride = handRectTransform.rect.width / 4f;
		handX = -handRectTransform.rect.width / 2f + handStride / 2f;

		// Frees tracking records that no button used last frame, before this frame's GetPositionX
		// calls.
		m_HandObjectManager.Refresh();

		int selectPosition = -1;
		for (int i = 0; i < EvviTor.Base.CepterHandsMax; i++)
		{
			GameObject obj = m_HandButtonList[i];
			if (obj == null)
			{
				obj = Instantiate(m_HandPrefab);
				m_HandButtonList[i] = obj;
				obj.transform.SetParent(m_HandPanel.transform, false);

				// 観戦時はボタン操作不可
				if (replay)
				{
					obj.GetComponent<Image>().raycastTarget = false;
				}
			}

			int cardId = world.m_Cepter[myCepterIndex].m_Hand[i].m_BaseId;
			int state = world.m_MenuItemState[i];

			Toggle toggle = obj.GetComponent<Toggle>();

			// State 0 shows a usable card at full colour, state 1 a dimmed one at 0.4; any other
			// state or an out-of-range id hides the slot.
			if (state <= 1 && cardId >=0 && cardId < EvviTor.Base.CardMax)
			{
				obj.SetActive(true);

				toggle.group = m_HandPanel.GetComponent<ToggleGroup>();
				Image toggleImage = obj.GetComponent<Image>();
                toggleImage.sprite = ResourceManager.Instance.GetCardImageIdx(cardId);

                Vector3 pos = obj.transform.localPosition;

				// Tracking by card serial lets a card slide smoothly into its new column when the
				// cards before it are used.
				int index = world.m_Cepter[myCepterIndex].m_Hand[i].m_Serial;
				pos.x = m_HandObjectManager.GetPositionX(handX + i * handStride, index, handStride);

				// A selected card is raised by 25.
				pos.y = toggle.isOn ? 25 : 0;
				pos.z = 0f;
				obj.transform.localPosition = pos;

				Color col;
				if (state ==0)
				{
					col.a = 1f;
					col.r = 1f;
					col.g = 1f;
					col.b = 1f;
				}
				else
				{
					col.a = 1f;
					col.r = 0.4f;
					col.g = 0.4f;
					col.b = 0.4f;
				}
				ColorBlock colors = toggle.colors;
				colors.normalColor = col;
				colors.highlightedColor = col;
				toggle.colors = colors;

				GameObject child = obj.transform.FindChild("Image").gameObject;
				child.GetComponent<Image>().sprite = ResourceManager.Instance.GetManaImage(evviTor.m_CardData[cardId].m_Cost);


				if(toggle.isOn)
				{
					selectPosition = i;
				}
			}
			else
			{
				// A hidden slot is unselected so it cannot count as the selection here or in
				// GetMenuHandPos.
				toggle.isOn = false;
				obj.SetActive(false);
			}
		}

		// Plays push when a card becomes selected and cancel when the selection is cleared.
		if(m_CurrentSelHandPos != selectPosition)
		{
			m_CurrentSelHandPos = selectPosition;
			SoundManager.SePlay( (selectPosition>=0)?
					SoundId.SN_Button_Push: SoundId.SN_Button_CardCansel );
		}

		// creatuer area
		for (int i = 0; i < 2; i++)
		{
            Vector3 min, max;
      		// Front line for each route, clamped to 0 or more, as the depth of the summon area
      		// from the player's edge.
      		float summonPosition = world.m_Cepter[myCepterIndex].m_SummonFrontline[i];
			if (summonPosition < 0f)
			{
				summonPosition = 0f;
			}
			min.x = AdjustPositionX(myCepterIndex == 0 ? -55f : 55f);
			min.y = 0;
			min.z = RouteToPositionZ(i) - 5f;
			max.x = AdjustPositionX(myCepterIndex == 0 ? -50f + summonPosition : 50f - summonPosition);
			max.y = 0;
			max.z = min.z + 10;

			// color
			Material mat = m_SummonableAreaObjectList[i].GetComponent<Renderer>().material;
			Color c = mat.GetColor("_Color");
			// When the front line equals RouteHalfLength, alpha pulses as 0.5 ± 0.25 with a period
			// of 360/1200 = 0.3 s.
			if( summonPosition == EvviTor.Base.RouteHalfLength ) {
				c.a = 0.5f + Mathf.Sin(m_SummonableAreaCount * Mathf.Deg2Rad) * 0.25f;
			}
			else {
				c.a = 0.5f;
			}
			mat.SetColor( "_Color", c );

			// set
			m_SummonableAreaObjectList[i].GetComponent<BoxFillEdgeMesh>().SetBox(ref min, ref max);
		}

		m_SummonableAreaCount += 1200f * Time.deltaTime;

		if(m_PrepareTime >= 0f)
		{
			GameObject nextHandObject = m_NextHandObject;
			uint handNum = world.m_Cepter[myCepterIndex].m_HandNum;
			if(handNum < 4u)
			{
				nextHandObject.SetActive(true);

				Vector3 pos = nextHandObject.transform.localPosition;
				// frame is m_Drawtime/18. The card is at column 4 when frame is 0 and at column
				// handNum when frame is 1; with handNum 3 it ends in the free fourth slot.
				float frame = world.m_Cepter[myCepterIndex].m_Drawtime / 18f;
				pos.x = handX + (4f * handStride) - ((4u - handNum) * handStride * frame);
				pos.y = 0f;
				pos.z = 0f;
				nextHandObject.transform.localPosition = pos;

				Vector3 scale;
				// Size is 0.7 at both ends and 1.0 halfway; scale.x goes from -0.7 through 0 to
				// 0.7, and a negative value shows the card back and hides the cost image.
				float zi = 0.7f + Mathf.Sin(frame * 180f * Mathf.Deg2Rad) * 0.3f;
				scale.x = zi * (frame * 2 - 1);
				scale.y = zi;
				scale.z = zi;
				nextHandObject.transform.localScale = scale;

				GameObject child = nextHandObject.transform.FindChild("Image").gameObject;

				if (scale.x < 0f)
				{
					nextHandObject.GetComponent<Image>().sprite = ResourceManager.Instance.GetCardImage(-1);
					child.SetActive(false);
				}
				else
				{
					int nextHandNum = world.m_Cepter[myCepterIndex].m_NextHand.m_BaseId;
					nextHandObject.GetComponent<Image>().sprite = ResourceManager.Instance.GetCardImageIdx(nextHandNum);
					child.SetActive(true);
					child.GetComponent<Image>().sprite = ResourceManager.Instance.GetManaImage(evviTor.m_CardData[nextHandNum].m_Cost);
				}
			}
			else 
			{
				nextHandObject.SetActive(false);
			}
		}
	}

	private void UpdateDebugUI()
	{
		bool flag = m_DebugUI;
		m_AiToggle[0].SetActive(flag);
		m_AiToggle[1].SetActive(flag);
		m_OperationSideButton.SetActive(flag);
	}

	/// <summary>
	/// Plays the visual for one simulation event by id; ids without a case, and 0, do nothing.
	/// </summary>
	private void ExecEvent(ref EvviTor.Event evt, EvviTor pellevio, ref EvviTor.World world)
	{
		switch(evt.m_EventId)
		{
		case 0:
			break;
		case 1:
			{	// ダメージ
				Vector3 pos = new Vector3(AdjustPositionX(evt.m_PositionX), evt.m_PositionY + GetCreatureOffsetY(), -evt.m_PositionZ + GetCreatureOffsetZ() + Const.HitmarkOffsetZ);

                // Bit 0 of m_Arg0 is the critical flag and the rest is the damage: 21 gives damage
                // 10, critical. Damage 0 shows the resist effect.
                int value = evt.m_Arg0 >> 1;

                GameObject prefab;
                if(value == 0)
                {
                    prefab = m_EffectResist;
                }
                else
                {
                    prefab = (evt.m_Arg0 & 1) != 0 ? m_EffectCritical : m_EffectHitBeatings;
                }

				Instantiate(prefab, pos, Quaternion.identity);
				GameObject numObject = Instantiate(m_EffectDamageValue, pos, Quaternion.identity);

				numObject.transform.FindChild("Value").GetComponent<TextMesh>().text = value.ToString();
			}
			break;
		case 2:
			{	// スペル効果
				// The low 16 bits are the card id; for c_0050 the bits above hold the hand serial.
				// m_Arg1 is the caster's simulation index.
				int cardId = evt.m_Arg0 & 0xffff;
                int cepterIndex = AdjustCepterIndex((int)evt.m_Arg1);
				GameObject obj = GetEnchantEffect((CardId)cardId, EffectType.Cast, cepterIndex);
				// Without a matching Cast entry, neither the world effect nor the hand-canvas
				// effect is shown.
				if (obj)
				{
					{
						Vector3 pos;
						pos.x = AdjustPositionX( evt.m_PositionX );
						pos.y = evt.m_PositionY;
						pos.z = -evt.m_PositionZ;
						obj.transform.position = pos;
					}

					if(evt.m_Arg1 == world.m_MyCepterIndex)
					{	// 自分のスペルなら手札にエフェクト
						if((CardId)cardId != CardId.c_0050)
						{
							GetEnchantEffect((CardId)cardId, EffectType.CastCanvas, 0);
						}
						else
						{	// 逆転は手札の位置にエフェクト
							int pos = world.m_Cepter[evt.m_Arg1].HandSerialToPos((uint)(evt.m_Arg0 >> 16));
							GameObject handObject = m_HandButtonList[pos];
							if(handObject)
							{
								obj = GetEnchantEffect((CardId)cardId, EffectType.CastCanvas, 0);
								if(obj)
								{
									// Places the effect on the hand button by adding the button's
									// local position to the hand panel's local position.
									obj.transform.localPosition = handObject.transform.localPosition + handObject.transform.parent.localPosition;
								}
							}
						}
					}
				}
			}
			break;

        case 3:
            {
                // 練気進化時の爆発
                Vector3 pos;
                pos.x = AdjustPositionX( evt.m_PositionX );
                pos.y = evt.m_PositionY + GetCreatureOffsetY();
                pos.z = -evt.m_PositionZ + GetCreatureOffsetZ() + Const.ExplosionOffsetZ;

                // m_Arg1 carries the card id and m_Arg0 the range passed to the effect's range
                // editor.
                CardId cardId = (CardId)evt.m_Arg1;
                GameObject obj = GetEnchantEffect(cardId, EffectType.Explosion, 0);
                if (obj)
                {
                    obj.transform.position = pos;

                    EffectRangeEdit editer = obj.GetComponent<EffectRangeEdit>();
                    if (editer)
                    {
                        editer.SetRange(evt.m_Arg0);
                    }
                }
            }
            break;

		case 4:
			{	// 死亡
				// m_Arg0 0 spawns the death effect, 2 the fall effect; other values spawn nothing.
				if(evt.m_Arg0 == 0)
				{
					Vector3 pos;
					pos.x = AdjustPositionX( evt.m_PositionX );
					pos.y = evt.m_PositionY;
					pos.z = -evt.m_PositionZ;

					Instantiate(m_EffectCreatureDead, pos, Quaternion.identity);
				}
                else if(evt.m_Arg0 == 2)
                {
					Vector3 pos;
					pos.x = AdjustPositionX( evt.m_PositionX );
					pos.y = evt.m_PositionY;
					pos.z = -evt.m_PositionZ;

					Instantiate(m_EffectCreatureFall, pos, Quaternion.identity);
                }
			}
			break;
		case 5:
			{	// 底砲
				if(evt.m_Arg0 > 0)
				{
					Vector3 pos;
					pos.x = AdjustPositionX( evt.m_PositionX );
					pos.y = evt.m_PositionY + GetCreatureOffsetY();
					pos.z = -evt.m_PositionZ + GetCreatureOffsetZ() + Const.MuzzleOffsetZ;

					// m_Arg0 is a 1-based muzzle-flash prefab index; 0 or less spawns nothing.
					GameObject obj = m_MuzzleFlashPrefab[evt.m_Arg0 - 1];
					if(obj != null)
					{
						Instantiate(obj, pos, Quaternion.identity);
					}
				}
			}
			break;
		}
	}

	/// <summary>
	/// Hides or shows the HP-bar canvas and every creature info object; UpdateCreature skips info
	/// updates while the canvas is inactive, so hidden info stays hidden.
	/// </summary>
	private void SetCreatureInfoActive(bool active)
	{
		// ユニットバーの表示と非表示
		m_DisplayCanvas.gameObject.SetActive(active);
		for (int teamIndex = 0; teamIndex < 2; teamIndex++)
		{
			for (int i = 0; i < EvviTor.Base.CepterUnitMax; i++)
			{
				int creatureIndex = teamIndex * EvviTor.Base.CepterUnitMax + i;

				if (m_CreatureInfoList[creatureIndex] != null)
				{
					m_CreatureInfoList[creatureIndex].gameObject.SetActive(active);
				}
			}
		}
	}

	/// <summary>
	/// Creates the object and its info together, destroys both when the card id goes negative, and
	/// otherwise syncs them; a new creature is updated in the same call because its id is 0 or
	/// more.
	/// </summary>
	private void UpdateCreature(int owner, int leftIndex, ref CreatureObject creObj,
			ref EvviTor.Creature cre, ref CreatureInfo creInfo, EvviTor pellevio)
	{
		// generate or destroy
		if (creObj == null && cre.m_CardId >= 0)
		{
			// create
			creObj = Instantiate(m_CreaturePrefab);
			creObj.StartCreature( ref cre, owner, ref pellevio.m_CardData[ ( int )cre.m_CardId ], m_DisplayReverseScale );

			creInfo = Instantiate(m_CreatureInfoPrefab);
		}
		if (cre.m_CardId < 0)
		{
			// destroy
			if (creObj != null)
			{
				Destroy(creObj.gameObject);
				creObj = null;

				Destroy(creInfo.gameObject);
				creInfo = null;
			}
		}
		else
		{
			bool alive =  creObj.UpdateCreature(ref cre, owner, ref pellevio.m_CardData[ ( int )cre.m_CardId ], m_DisplayReverseScale );

			// 詳細情報の表示更新
            Vector3 pos;
            pos.x = AdjustPositionX(cre.m_PositionX);
            // Heights below ground are clamped to 0 before the card's unit-bar offset is added, so
            // bars do not sink.
            pos.y	  = (cre.m_PositionY < 0f ? 0f : cre.m_PositionY) 
					+ GetCreatureOffsetY()
                    + pellevio.m_CardData[ ( int )cre.m_CardId ].m_UnitBarPositionY;
            pos.z = -cre.m_PositionZ + GetCreatureOffsetZ();

            // Converted to viewport coordinates (0 to 1) for the HP bar and the creature info.
            pos = Camera.main.WorldToViewportPoint(pos);

			if (alive && cre.m_Hp < cre.m_Mhp)
			{
				// Bars show only for living, damaged creatures; colour is chosen by screen side,
				// owner ^ leftIndex.
				m_DisplayCanvas.AddHpBar(pos.x, pos.y, cre.m_Hp / cre.m_Mhp, m_CreatureHpBarColor[owner ^ leftIndex]);
			}

			if(m_DisplayCanvas.gameObject.activeSelf)
			{
            		creInfo.UpdateCreature(ref pos, cre.m_CardLevel, alive);
			}
		}
	}

	/// <summary>
	/// Linear scan for the first entry matching id and type; a nonzero reverse replaces the scale
	/// with (-1, 1, 1). Returns null when nothing matches.
	/// </summary>
	private GameObject GetEnchantEffect(CardId cardId, EffectType type, int reverse)
	{
		foreach (CardEffect cardEffect in m_CardEffectList)
		{
			if (cardEffect.m_CardId == cardId && cardEffect.m_Type == type)
			{
				GameObject obj;
				obj = Instantiate(cardEffect.m_Effect);

				if (reverse != 0) {
					Vector3 scale;
					scale.x = -1;
					scale.y = 1f;
					scale.z = 1f;
					obj.transform.localScale = scale;
				}

				return obj;
			}
		}
		return null;
	}

	/// <summary>
	/// Unlike the display loop, only state 0 counts here, so a selected dimmed card gives -1.
	/// </summary>
	public int GetMenuHandPos(ref EvviTor.World world)
	{
		int position = -1;
		uint myCepterIndex = world.m_MyCepterIndex;
		for (int i = 0; i < EvviTor.Base.CepterHandsMax; i++)
		{
			GameObject obj = m_HandButtonList[i];
			if (obj != null)
			{
				int cardId = world.m_Cepter[myCepterIndex].m_Hand[i].m_BaseId;
				int state = world.m_MenuItemState[i];

				if (state <= 1 && cardId >= 0 && cardId < EvviTor.Base.CardMax)
				{
					Toggle toggle = obj.GetComponent<Toggle>();
					if (toggle.isOn && state == 0)
					{
						position = i;
						break;
					}
				}
			}
		}
		return position;
	}

	public void ClearMenu()
	{
		for (int i = 0; i < EvviTor.Base.CepterHandsMax; i++)
		{
			GameObject obj = m_HandButtonList[i];
			if (obj != null)
			{
				obj.GetComponent<Toggle>().isOn = false;
			}
		}

		// Resetting this as well means the next UpdateWorld plays no cancel sound for the cleared
		// selection.
		m_CurrentSelHandPos = -1;
	}

	/// <summary>
	/// A negative route removes both markers. The marker kind (player or route) is fixed when it is
	/// created and kept until a negative-route call removes it.
	/// </summary>
	public void SetUsetargetEffect(int route, float position = 0f, int spellTarget = 0, float range = 0f, uint myIndex = 0)
	{
		if (route < 0)
		{
			if (m_EffectUsetarget != null)
			{
				Destroy(m_EffectUsetarget);
				m_EffectUsetarget = null;
			}

			if (m_EffectUsetarget2 != null)
			{
				Destroy(m_EffectUsetarget2);
				m_EffectUsetarget2 = null;
			}
		}
		else
		{
			if (m_EffectUsetarget == null)
			{
				if (spellTarget == (int)EvviTor.SpellTarget.Enemy ||
					spellTarget == (int)EvviTor.SpellTarget.Self)
				{
					m_EffectUsetarget = Instantiate(m_EffectUsetargetPlayerPrefab);
				}
				else
				{
					m_EffectUsetarget = Instantiate(m_EffectUsetargetPrefab);
				}
			}
			// Twin targets get a second marker placed on the other route, 1 - route.
			if (spellTarget == (int)EvviTor.SpellTarget.Twin)
			{
				if (m_EffectUsetarget2 == null)
				{

					m_EffectUsetarget2 = Instantiate(m_EffectUsetargetPrefab);
				}
			}
			else
			{
				if (m_EffectUsetarget2 != null)
				{
					Destroy(m_EffectUsetarget2);
					m_EffectUsetarget2 = null;
				}
			}

			Vector3 pos;
            // Range is at least 10.
            float range2 = range > 10f ? range : 10f;
            float height = 10f;
            float scaleX = 1f;

            // Enemy targets use the Self placement mirrored, and a nonzero myIndex mirrors again:
            // Self with myIndex 0 gives x -62, Enemy gives 62, and Enemy with myIndex 1 gives -62
            // (before AdjustPositionX).
            if(spellTarget == (int)EvviTor.SpellTarget.Enemy)
            {
                spellTarget = (int)EvviTor.SpellTarget.Self;
                scaleX = -scaleX;
            }

            if(myIndex != 0)
            {
                scaleX = -scaleX;
            }

			if (spellTarget == (int)EvviTor.SpellTarget.Self)
			{
                pos.x = AdjustPositionX(-62f * scaleX);
				pos.y = 12f;
				pos.z = 0f;
			}
            else if(spellTarget == (int)EvviTor.SpellTarget.InsideWhole)
            {
                pos.x = AdjustPositionX(-25f * scaleX);
				pos.y = 0f;
				pos.z = 0f;

                height = 46f;
            }
			else
			{
				pos.x = AdjustPositionX( position );
				pos.y = 0f;
				pos.z = RouteToPositionZ(route);
			}
			m_EffectUsetarget.transform.localPosition = pos;
			m_EffectUsetarget.GetComponent<DuelUsetarget>().SetRange(range2, height);

			if (m_EffectUsetarget2 != null)
			{
				// Route 0 puts the twin marker at z -18 and route 1 at 18.
				pos.z = RouteToPositionZ(1 - route);
				m_EffectUsetarget2.transform.localPosition = pos;
				m_EffectUsetarget2.GetComponent<DuelUsetarget>().SetRange(range2, height);
			}
		}
	}

	/// <summary>
	/// Uses the first touch that hits the stage, and returns true only when that touch has just
	/// ended; route and position are filled even when it returns false.
	/// </summary>
	public bool GetSummonPosition(out int route, out float position)
	{
		foreach (Touch t in Input.touches)
		{
            RaycastHit hit;
            int result = GetSummonPositionCore(t.position, out position, out hit);
    		if(result >= 0)
    		{
                route = result;
                return t.phase == TouchPhase.Ended;
            }
		}

		route = -1;
		position = 0;
		return false;
    }

	/// <summary>
	/// Raycasts against colliders and accepts hits with z within ±36: z 10 gives route 0, z 0 gives
	/// route 1, z 40 gives -1. X is mirrored back, since AdjustPositionX is its own inverse.
	/// </summary>
	private int GetSummonPositionCore(Vector3 tpos, out float position, out RaycastHit hit)
	{
		Ray ray = Camera.main.ScreenPointToRay(tpos);
		if (Physics.Raycast(ray, out hit))
		{
            float stageHalfWidth = 36f;
            float touchPositionZ = hit.point.z;

            if(touchPositionZ >= -stageHalfWidth && touchPositionZ <= stageHalfWidth)
            {
                position = AdjustPositionX(hit.point.x);
                return touchPositionZ >= Const.OperationRouteBorderZ ? 0 : 1;
            }
		}

		position = 0f;
		return -1;
	}

	public void OnAiLeft(bool value)
	{
		SoundManager.SePlay( SoundId.SN_SYS_ButtonOK );
		// The left toggle drives m_AiToggle0CepterIndex and the right toggle the other cepter, so
		// the toggles follow screen sides when reversed.
		GetComponent<EvviTor>().SetCepterAi(m_AiToggle0CepterIndex, value);
	}

	public void OnAiRight(bool value)
	{
		SoundManager.SePlay( SoundId.SN_SYS_ButtonOK );
		GetComponent<EvviTor>().SetCepterAi(m_AiToggle0CepterIndex ^ 1, value);
	}

	public void OnOperationSide()
	{
		// A negative result means no switch; otherwise the hand tracking is reset, because serials
		// from the other cepter's hand would match stale records.
		int side = GetComponent<EvviTor>().SwitchMyCepter();
        if(side >= 0)
        {
			SoundManager.SePlay( SoundId.SN_SYS_ButtonOK );
            m_HandObjectManager.Init();
            m_OperationSideText.text = Language.GetText(side == 0 ? "DuelOperationSide_ButtonText2" : "DuelOperationSide_ButtonText1");
        }
	}

	public void OnDebugHand()
	{
	}

	/// <summary>
	/// Smooths hand-card X positions across frames. Up to five records are keyed by card serial;
	/// Refresh frees records not used since the last Refresh, and GetPositionX either moves a known
	/// serial toward its target or claims a free record.
	/// </summary>
	private class HandObjectManager
	{
		private struct HandObj
		{
			public int m_Serial;
			public float m_PosX;
			public bool m_Touch;
		}

		private HandObj[] m_HandObj;

		public HandObjectManager()
		{
			m_HandObj = new HandObj[5];
			Init();
		}

		public void Init()
		{
			for(uint i = 0; i < m_HandObj.Length; ++i)
			{
				m_HandObj[i].m_Serial = -1;
				m_HandObj[i].m_Touch = false;
			}
		}

		public void Refresh()
		{
			for(uint i = 0; i < m_HandObj.Length; ++i)
			{
				if(! m_HandObj[i].m_Touch)
				{
					m_HandObj[i].m_Serial = -1;
				}
				// Cleared so each record has to be used again before the next Refresh to stay
				// alive.
				m_HandObj[i].m_Touch = false;
			}
		}

		public float GetPositionX(float x, int serial, float stride)
		{
			for(uint i = 0; i < m_HandObj.Length; ++i)
			{
				// Skipping records already used this frame stops two buttons with the same serial
				// from sharing one record.
				if( ! m_HandObj[i].m_Touch && serial == m_HandObj[i].m_Serial)
				{
					// Moves at most one stride per 0.3 s: with stride 100 and a 0.016 s frame,
					// that is about 5.3 units per frame.
					float speed = stride * Time.deltaTime / 0.3f;
					float move = Mathf.Clamp(x - m_HandObj[i].m_PosX, -speed, speed);
					m_HandObj[i].m_PosX += move;
					m_HandObj[i].m_Touch = true;
					return m_HandObj[i].m_PosX;
				}
			}

			for(uint i = 0; i < m_HandObj.Length; ++i)
			{
				if(m_HandObj[i].m_Serial < 0)
				{
					m_HandObj[i].m_Serial = serial;
					m_HandObj[i].m_PosX = x;
					m_HandObj[i].m_Touch = true;
					return m_HandObj[i].m_PosX;
				}
			}

			// With every record taken, the target is returned unsmoothed.
			return x;
		}
	}
}
