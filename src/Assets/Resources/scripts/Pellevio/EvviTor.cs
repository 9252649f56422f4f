/*
 * Connects a native duel simulation library to Unity. It declares sequential-layout structs that
 * mirror the library's memory layouts and imports its entry points. Each component drives one duel
 * object through a fixed cycle. Start copies the card table and creates the duel; replay and
 * single-player quest duels are set up there, while network and AI duels are set up later through
 * the public SetupDuel or SetupAiDuel. Each UpdateEx starts the duel once the display allows it,
 * feeds card uses from the local player, the AI or remote inputs, advances the simulation to a
 * target time and pulls the World snapshot that Update hands to the display. The static
 * s_Initialize flag records whether LibInitialize succeeded, and CleanUpInstance deletes the
 * current duel and finalizes the library.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;

public class EvviTor : MonoBehaviour
{
	/// <summary>
	/// Shared by all instances. It becomes true only when LibInitialize returns true and is cleared
	/// by CleanUpInstance, so repeated InitInstance calls skip loading while the library is up.
	/// </summary>
	private static bool s_Initialize = false;
	
	/// <summary>
	/// These constants size the marshalled arrays through SizeConst, so changing one changes the
	/// struct layout the native library is expected to fill.
	/// </summary>
	public abstract class Base
	{
		public const int GameTime = 180;				//ゲーム時間
		public const int CardMax = 50;					//カード数
		public const int CardLevelMax = 10;				//カード最大レベル
		public const int CepterHandsMax = 4;			//ターゲット王の手札数
		public const int CepterUnitMax = 30;            //王に属するクリーチャー数
		public const int CepterBulletMax = 50;          //王に属する弾数
		public const int CepterEnchantMax = 10;			//エンチャント数
		/// <summary>
		/// A lane runs from -50 to +50 in world Z, and this value converts between centered
		/// coordinates and distance from a side's own end. A summon frontline equal to it counts as
		/// reaching the far end in CountGetborder.
		/// </summary>
		public const float RouteHalfLength = 50f;		//レーン半分の長さ
		public const int BookCardMax = 8;				//デッキ内カード数
		public const float ManaMax = 10f;				//マナ上限
		public const int RouteShiftZ = 18;				//２レーン制の時、右のレーンのZ座標を０にするためのシフト数値
		public const string DllName = "pellevio";			//Dllのファイル名
	}

	/// <summary>
	/// Values are compared against the byte CardData.m_SpellTarget. UpdateUsetargetDisplay also
	/// chooses Twin for creature cards flagged as twin.
	/// </summary>
	public enum SpellTarget
	{
		Normal,
		Inside,
		InsideWhole,
		Self,
		Enemy,
		Twin,
	};

	//モーションid
	public enum MotionId
	{
		Walk		= 0,		//歩き
		Attack		= 1,		//攻撃
		Damage		= 2,		//被ダメージ
		Wait		= 3,		//待機
		Joy			= 4,		//喜び
	};

	//------------------------------------------------------------------------[]
	public struct CardData
	{
		/// <summary>
		/// Managed copy of one CardDataCore entry, filled by InitCardData. The fixed name buffer
		/// becomes a trimmed string and the twin byte becomes a bool.
		/// </summary>
		public string		m_Name;				//カード名（学名）
		public int			m_Cost;				//カードのコスト
		public float		m_UnitLength;		//クリーチャーの長さ（幅）
		public float		m_UnitHeight;		//クリーチャーの高さ
		public short		m_UnitSize;			//クリーチャーの大きが小さい時の効果を受けるか
		public byte			m_SpellTarget;		//魔法の場合の効果対象
		public byte			m_Type;				//種別
		public int			m_UseRadius;		//使用者から発生する影響半径
		public short		m_UseDistanceMin;	//クリーチャーの場合に配置が可能な最前線からの距離（魔法の場合は使用者から発生する時の使用可能距離の最小値）
		public short		m_UseDistanceMax;	//魔法の場合に使用者から発生する時の使用可能距離の最大値
		public short		m_UnitBarPositionY;	//クリーチャーの場合にHPバーを表示する高さ
		public bool			m_Twin;				//双子配置であるか
		public sbyte		m_DefeatCry;		//撃破台詞位置(0..なし、1..行け、2..倒せ)
		public float		m_UnitSearchRadius;	//クリーチャーが発生する時の敵視認範囲（サーチ半径）
		public float		m_UnitSearchMinDistWalk;	//クリーチャーが発生する時の最小サーチ距離地上
		public float		m_UnitSearchMinDistFly;		//クリーチャーが発生する時の最小サーチ距離空中

		/// <summary>
		/// カードがクリーチャーであるか
		/// </summary>
		/// <returns>true:クリーチャー.</returns>
		public bool IsCreature(){return (m_Type == 0);}
	};
	
	//アイテムCore
	[StructLayout(LayoutKind.Sequential)]
	private struct CardDataCore
	{
		/// <summary>
		/// Field order and widths must match the native record because this struct is marshalled
		/// inside CardDataCoreList. The 32-byte name is decoded as UTF-8.
		/// </summary>
		[MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray , SizeConst = 32)] public byte[] m_Name;				//アイテム名(学名)
		public int m_Cost;																										//アイテムのコスト
		public float m_UnitLength;																								//クリーチャーの長さ（幅）
		public float m_UnitHeight;																								//クリーチャーの高さ
		public short m_UnitSize;																								//クリーチャーの大きが小さい時の効果を受けるか
		public byte m_SpellTarget;																								//魔法の場合の効果対象
		public byte m_Type;																										//種別
		public int m_UseRadius;																									//使用者から発生する影響半径
		public short m_UseDistanceMin;																							//クリーチャーの場合に配置が可能な最前線からの距離（魔法の場合は使用者から発生する時の使用可能距離の最小値）
		public short m_UseDistanceMax;																							//魔法の場合に使用者から発生する時の使用可能距離の最大値
		public short m_UnitBarPositionY;																						//クリーチャーの場合にHPバーを表示する高さ
		/// <summary>
		/// Kept as a byte for marshalling; InitCardData maps any nonzero value to true.
		/// </summary>
		public byte m_Twin;																										//双子配置であるか
		public sbyte m_DefeatCry;																								//撃破台詞位置(0..なし、1..行け、2..倒せ)
		public float m_UnitSearchRadius;																						//クリーチャーが発生する時の敵視認範囲（サーチ半径）
		public float m_UnitSearchMinDistWalk;																					//クリーチャーが発生する時の最小サーチ距離地上
		public float m_UnitSearchMinDistFly;																					//クリーチャーが発生する時の最小サーチ距離空中
	};

	//------------------------------------------------------------------------[]
	public enum DisplayState
	{
		Empty,												//表示なし
		Init,												//発生
		Normal,                   							//通常
	};

	/// <summary>
	/// Bit flags combined in Creature.m_EffectBit. PowerUp is Assault|RageSt, which is 0x01|0x02 =
	/// 0x03.
	/// </summary>
	public enum DisplayEffectBit
	{
		Assault     = 0x01,				                	//強襲
		RageSt      = 0x02,				               		//激高
		Regenerate  = 0x04,			                		//繁殖
		Paralyze    = 0x08,			               	     	//麻痺
		Damaged     = 0x10,				               		//被弾
		Support     = 0x20,				                	//補助
		Invisible   = 0x40,			                		//不可視
		NoDisplay   = 0x80,				               		//非表示
		PowerUp     = Assault | RageSt,	           			//アップ効果
	};

	public struct DuelCard
	{
		public short m_BaseId;
		public short m_Level;
	};

	/// <summary>
	/// Marshalled inside Cepter and World, so the field order and widths must stay in step with the
	/// native layout.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct Creature
	{
		public short m_CardId;				//カードid
		public short m_CardLevel;			//カードレベル
		public short m_Route;				//登録レーン（0or1）
		public short m_DisplayState;		//表示状態
		public float m_PositionX;			//位置X
		public float m_PositionY;			//位置Y
		public float m_PositionZ;			//位置Z
		public float m_Hp;					//HP
		public float m_Mhp;					//最大HP
		public sbyte m_Lockon;				//ロックオンの有無
											//-1:なし、1:ロックオン
		public sbyte m_WarpType;            //ワープ種別 
											//  0:空へ移動中、1:空、 2:地上へ移動中、3:地上
		public short m_WarpTime;            //ワープフレーム  ワープ開始から数えるフレーム表示用
		public byte m_EffectBit;            //効果ビット情報
		public sbyte m_MotionId;            //モーションID
		public short m_MotionTime;          //モーションタイム
	};

	[StructLayout(LayoutKind.Sequential)]
	public struct Bullet
	{
		public short m_CardId;			//カードid
		public short m_Graphic;			//弾アニメタイプ(ボール系かストーン系)
		public short m_Route;			//登録レーン（0or1）
		public short m_DisplayState;	//表示状態
		public float m_PositionX;		//位置X
		public float m_PositionY;		//位置Y
		public float m_PositionZ;		//位置Z
		public float m_VelocityX;		//速度X
		public float m_VelocityY;		//速度Y
		public float m_VelocityZ;		//速度Z
	};

	[StructLayout(LayoutKind.Sequential)]
	public struct Enchant
	{
		public int m_CardId;			//カードid
		public short m_Route;			//登録レーン（0or1）
		public short m_DisplayState;	//表示状態
		public float m_PositionX;		//位置X
		public float m_PositionY;		//位置Y
		public float m_Range;			//効果範囲
	};

	[StructLayout(LayoutKind.Sequential)]
	public struct Hand
	{
		public short m_BaseId;			//ベースのid
		public short m_Level;			//レベル
		public ushort m_Serial;			//ハンド連番
	};

	/// <summary>
	/// Per-side state copied out by GetWorld. Every array has the fixed length given by its
	/// SizeConst, but HandSerialToPos only searches the first m_HandNum hand slots.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct Cepter
	{               
		public float m_Mana;						//マナ
		public int   m_Drawtime;					//ドロー時間
		[MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray , SizeConst = 2)] 
		public float[]  m_SummonFrontline;  	    //発生最前線（レーンID）
		[MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray , SizeConst = 2)] 
		public int[] m_CreatureNum;					//クリーチャーの数
		[MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray , SizeConst = Base.CepterHandsMax)] 
		public Hand[] m_Hand;				   		//手札
		public uint m_HandNum;						//手札の数
		public DuelCard m_NextHand;					//次の手札

		//--------------------------------------------------------------------
		public Creature m_SelfCreature;														//デュエルの王自身のクリーチャー
		[MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray , SizeConst = Base.CepterUnitMax)] 
		public Creature[] m_Creature;						//クリーチャー
		[MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray , SizeConst = Base.CepterBulletMax)] 
		public Bullet[] m_Bullet;							//バレット
		[MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray , SizeConst = Base.CepterEnchantMax)] 
		public Enchant[] m_Enchant;							//エンチャント

		/// <summary>
		/// A negative value means the AI chose no card this step; every reader checks for &gt;= 0
		/// before calling UseCard.
		/// </summary>
		public int m_AiDecisionHandPos;         //AIの思考結果手札位置 
		public int m_AiDecisionRoute;           //AIの思考結果レーンid
		public int m_AiDecisionPosition;        //AIの思考結果位置


		/// <summary>
		/// 何点ダメージを受けているか
		/// </summary>
		/// <returns>ダメージ値.</returns>
		public int GetDamage(){return (int)(m_SelfCreature.m_Mhp - m_SelfCreature.m_Hp);}

		/// <summary>
		/// 攻城状態のクリーチャーの数
		/// </summary>
		/// <returns>クリーチャーの数.</returns>
		public int CountGetborder()
		{
			// Counts lanes whose frontline equals RouteHalfLength exactly, giving 0 to 2. For
			// example, frontlines {50, 12} give 1.
			int count = 0;
			if(m_SummonFrontline[0] == Base.RouteHalfLength){ count++; }	//左レーンが１ｐから見て敵陣
			if(m_SummonFrontline[1] == Base.RouteHalfLength){ count++; }	//右レーンが１ｐから見て敵陣
			return count;
		}

		/// <summary>
		/// ハンドの連番から実際の位置に変換する
		/// </summary>
		/// <returns>位置.</returns>
		/// <param name="serial">連番.</param>
		public int HandSerialToPos(uint serial)
		{
			// Scans only the first m_HandNum slots. If no serial matches, or the hand is empty, it
			// returns 0, which is the same as the first slot.
			int num = (int)m_HandNum;
			for(int i = 0; i < num; i++)
			{
				if(m_Hand[i].m_Serial == serial){ return i; }
			}
			return 0;
		}
	};

	[StructLayout(LayoutKind.Sequential)]
	public struct World
	{
		public int		m_Time;					//ゲームの経過時間
		public sbyte 	m_GameResult; 			//勝敗		-1:進行中、0:1p勝ち、1:2p勝ち、2:引き分け
		public byte 	m_Timeup; 				//ゲーム時間切れ(0:そうでない 1:そう)
		/// <summary>
		/// Padding: the int, sbyte, byte and this short take 8 bytes, which places m_MyCepterIndex
		/// at offset 8.
		/// </summary>
		public short 	Reserved_; 				//アライメント
		/// <summary>
		/// XOR with 1 gives the opposing side's index, as used in GetEnemyDamage and UpdateEx.
		/// </summary>
		public uint   	m_MyCepterIndex;		//操作できる王		自身のインデックス (0 か 1)
		[MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray , SizeConst = 4)]
		public int[] 	m_MenuItemState;		//バトルメニューの選択肢		選択肢は最大４枚 CardSet.MenuItemStateの値
		[MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray , SizeConst = 2)]
		public Cepter[] 	m_Cepter;           //王		左レーンの王と右レーンの王
		public int 		m_EventNum;				//イベント数
		[MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray , SizeConst = 20)]
		public Event[] 	m_Event;				//イベントリスト

		/// <summary>
		/// ゲームが終了しているか
		/// </summary>
		/// <returns>true:終了.</returns>
		public bool IsGameOver(){return (m_GameResult >= 0);}

		/// <summary>
		/// ゲーム時間が終了しているか
		/// </summary>
		/// <returns>true:終了.</returns>
		public bool IsTimeup(){return (m_Timeup != 0);}

		/// <summary>
		/// 敵が受けた損害
		/// </summary>
		/// <returns>ダメージ数値.</returns>
		public int GetEnemyDamage(){ return m_Cepter[m_MyCepterIndex ^ 1].GetDamage(); }
	};

	//イベントid
	public enum EventId
	{
		CreatureInit	= 0,	//クリーチャー発生
		CreatureDamage	= 1,	//クリーチャー被ダメージ
		SpellCast		= 2,	//魔法詠唱
		Explosion		= 3,	//爆発
		CreatureDead	= 4,	//クリーチャー死亡
		BulletInit		= 5,	//バレット発射
	};

	//死亡の種類
	public enum DeadType
	{
		Normal,					//通常死亡
		Explosion,				//爆発死亡
		Fall,					//落下で死亡
	};
	
	//勝敗取得
	public enum GameResult
	{
		Progress	= -1,		//進行中
		LeftWon		= 0,		//左王が勝った
		RightWon	= 1,		//右王が勝った
		Drawn		= 2,		//引き分け(スクラッチゲーム)
	};
	
	public struct Event
	{
		public int m_EventId;			//イベントの種類
		public float m_PositionX;		//イベント発生場所X
		public float m_PositionY;		//イベント発生場所Y
		public float m_PositionZ;		//イベント発生場所Z
		public int m_Arg0;				//イベント引数０           キャストの場合カード番号表示
		public int m_Arg1;				//イベント引数１
	};

	//------------------------------------------------------------------------[C++cal]
	[StructLayout(LayoutKind.Sequential)]
	public struct PlayerBook
	{
		[MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray , SizeConst = 32)]
		public byte[] m_Name;												//プレイヤー名
		public int m_CardNum;                                               //カード数
		public uint m_Flag;													//キャラ、フィールド、etc...
		[MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray , SizeConst = Base.BookCardMax)]
		public DuelCard[] m_CardList;										//カードリスト
	};

	//アイテムCore取得用Struct
	[StructLayout(LayoutKind.Sequential)]
	private struct CardDataCoreList
	{
		/// <summary>
		/// Holds CardMax+1 = 51 entries. GetCardData is asked for the same count, and InitCardData
		/// reads indices 0 through 50.
		/// </summary>
		[MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray , SizeConst = Base.CardMax + 1)] public CardDataCore[] m_Data;	//アイテムList
	};

	//ハンドリング：ライブラリ初期化
	[DllImport (Base.DllName, EntryPoint = "LibInitialize")]
	private static extern bool LibInitialize([MarshalAs(UnmanagedType.LPStr)] string path); 
	//ハンドリング：ライブラリ終了処理
	[DllImport (Base.DllName, EntryPoint = "LibFinalize")]
	private static extern bool LibFinalize();
	//使用中ライブラリのバージョン取得
	[DllImport (Base.DllName, EntryPoint = "GetVersion")]
	private static extern uint GetVersion();
	//CPU情報取得
	[DllImport (Base.DllName, EntryPoint = "GetCpuInfo")]
	private static extern void GetCpuInfo(System.Text.StringBuilder s, int n);
	//アイテムDataの取得
	[DllImport (Base.DllName, EntryPoint = "GetCardData")]
	private static extern bool GetCardData(out CardDataCoreList data, int n); 
	//DeckDataの取得
	[DllImport (Base.DllName, EntryPoint = "GetBookData")]
	private static extern bool GetBookData(uint id, out PlayerBook book); 
	//DuelObjectの生成
	[DllImport (Base.DllName, EntryPoint = "NewDuel")]
	private static extern System.IntPtr NewDuel(); 
	//DuelObjectの取得
	[DllImport (Base.DllName, EntryPoint = "GetCurrentDuel")]
	private static extern System.IntPtr GetCurrentDuel(); 
	//DuelObjectの削除
	[DllImport (Base.DllName, EntryPoint = "DeleteDuel")]
	private static extern void DeleteDuel(System.IntPtr instance);
	//Duelの事前設定２:Ai特殊パラメータの取得
	[DllImport (Base.DllName, EntryPoint = "PrepareSetupAiParam")]
	private static extern void PrepareSetupAiParam(System.IntPtr instance, int index, int aiParamId);
	//Duelの事前設定
	[DllImport (Base.DllName, EntryPoint = "SetupDuel")]
	private static extern void SetupDuel(System.IntPtr instance, int levelA, ref PlayerBook bookA, int mhpA, int levelB, ref PlayerBook bookB, int mhpB, uint seed, int boardGraphic, bool enemyAi);
	//リプレイ設定
	[DllImport (Base.DllName, EntryPoint = "SetupReplay")]
	private static extern int SetupReplay(System.IntPtr instance, [In] byte[] data, int size);
	//Duel開始事前設定
	[DllImport (Base.DllName, EntryPoint = "PrepareDuel")]
	private static extern void PrepareDuel(System.IntPtr instance, int time);
	//Duel開始
	[DllImport (Base.DllName, EntryPoint = "StartDuel")]
	private static extern void StartDuel(System.IntPtr instance);
	//Duel更新
	[DllImport (Base.DllName, EntryPoint = "ProceedDuel")]
	private static extern int ProceedDuel(System.IntPtr instance, int time);
	//カードイベント発行
	[DllImport (Base.DllName, EntryPoint = "UseCard")]
	private static extern bool UseCard(System.IntPtr instance, int index, int time, int handPos, int route, int position);
	//カードがプレイ可能か
	[DllImport (Base.DllName, EntryPoint = "IsUsableCard")]
	private static extern bool IsUsableCard(System.IntPtr instance, int index, int handPos, int route);
	//王の思考許可
	[DllImport (Base.DllName, EntryPoint = "SetCepterAi")]
	private static extern void SetCepterAi(System.IntPtr instance, int index, bool ai);
	//ユーザーが自由に手札を設定して一手指す
	[DllImport (Base.DllName, EntryPoint = "SetMyCepterHandCard")]
	private static extern void SetMyCepterHandCard(System.IntPtr instance, int handPos, int cardId, int cardLevel);
	//プレイヤーが操作できる王を入れ替える
	[DllImport (Base.DllName, EntryPoint = "SwitchMyCepter")]
	private static extern int SwitchMyCepter(System.IntPtr instance);
	//ゲームワールドの取得
	[DllImport (Base.DllName, EntryPoint = "GetWorld")]
	private static extern void GetWorld(System.IntPtr instance, out World world);
	//リプレイデータの取得
	[DllImport (Base.DllName, EntryPoint = "GetReplayData")]
	private static extern int GetReplayData(System.IntPtr instance, [Out] byte[] data, int size);

	//------------------------------------------------------------------------[C#cal]
	IntPtr m_Duel = IntPtr.Zero;
	/// <summary>
	/// Latest snapshot from the library. It is refreshed on StartDuel and at the end of every
	/// UpdateEx, and read by the display, IsGameOver, GetResult and the input helpers.
	/// </summary>
	World m_World;
	/// <summary>
	/// Stays false until the first UpdateEx, so Update does not hand an unfilled World to the
	/// display.
	/// </summary>
	bool m_DisplayUpdate	= false;
	/// <summary>
	/// Set by whichever setup path succeeds. UpdateEx will not start the duel until it is true.
	/// </summary>
	bool m_DuelSetup		= false;
	/// <summary>
	/// True after StartDuel. It gates card input, ProceedDuel and IsBravelyReward.
	/// </summary>
	bool m_Dueling			= false;
	/// <summary>
	/// Makes the end-of-game handling in UpdateEx run only once.
	/// </summary>
	bool m_DuelEnd			= false;
	bool m_Replay			= false;
	/// <summary>
	/// Minimum enemy damage for IsBravelyReward. Zero or less disables it, and both setup paths in
	/// Start set 0.
	/// </summary>
	int m_BravelyRewardThreshold	= 0;
	/// <summary>
	/// Set when PlayerData yields no AI opponent. Update then stops driving the duel.
	/// </summary>
	bool m_cheat			= false;
	
	/// <summary>
	/// True outside network mode, and also set by SetupAiDuel. It selects AI input for the opponent
	/// and display-driven time.
	/// </summary>
	bool m_single			= false;

	//アイテムData
	public CardData[] m_CardData;	//アイテムData配列

	private DuelDisplay m_Display;

	//リプレイＵＩ
	public GameObject m_ReplayUIPrefab;
	private DuelReplay m_DuelReplay;
	
	//----------------------------------------------------------------
	//ライブラリ初期化
	public static bool IsInitialize()
	{
		return s_Initialize;
	}

	public static void InitInstance()
	{
		// A failed LibInitialize leaves the flag false, so a later call tries again.
		if (!s_Initialize)
		{			
			string path = string.Empty;
			
			if (LibInitialize(path))
			{
				s_Initialize = true;
			}
		}
	}
	//ライブラリ終了処理
	public static void CleanUpInstance()
	{
		if (s_Initialize)
		{
			// Deletes whatever duel the library reports as current, not a duel held by a
			// component, before finalizing.
			IntPtr duel = GetCurrentDuel();
			if (duel != IntPtr.Zero) {
				DeleteDuel(duel);
			}
			LibFinalize();
			s_Initialize = false;
		}
	}

	//アイテムデータ初期化：ライブラリからスクリプトに値を移す
	private void InitCardData()
	{
		//アイテムのパラメータを取る
		CardDataCoreList cardDataCore;
		// The returned bool is not checked; the whole list of 51 records is copied into the out
		// struct.
		GetCardData(out cardDataCore, EvviTor.Base.CardMax + 1);

		//管理用インスタンスに値を移す
		m_CardData = new EvviTor.CardData[EvviTor.Base.CardMax + 1];
		// The inclusive bound covers all CardMax+1 entries, matching the array length.
		for(int i = 0; i <= EvviTor.Base.CardMax; i++)
		{
			// Removes the zero padding of the fixed buffer; "abc" followed by 29 zero bytes
			// becomes "abc".
			m_CardData[i].m_Name				= Encoding.UTF8.GetString(cardDataCore.m_Data[i].m_Name).TrimEnd('\0');
			m_CardData[i].m_Cost				= cardDataCore.m_Data[i].m_Cost;
			m_CardData[i].m_UnitLength			= cardDataCore.m_Data[i].m_UnitLength;
			m_CardData[i].m_UnitHeight			= cardDataCore.m_Data[i].m_UnitHeight;
			m_CardData[i].m_UnitSize			= cardDataCore.m_Data[i].m_UnitSize;
			m_CardData[i].m_SpellTarget			= cardDataCore.m_Data[i].m_SpellTarget;
			m_CardData[i].m_Type				= cardDataCore.m_Data[i].m_Type;
			m_CardData[i].m_UseRadius			= cardDataCore.m_Data[i].m_UseRadius;
			m_CardData[i].m_UseDistanceMin		= cardDataCore.m_Data[i].m_UseDistanceMin;
			m_CardData[i].m_UseDistanceMax		= cardDataCore.m_Data[i].m_UseDistanceMax;
			m_CardData[i].m_UnitBarPositionY	= cardDataCore.m_Data[i].m_UnitBarPositionY;
			m_CardData[i].m_Twin				= (cardDataCore.m_Data[i].m_Twin == 0 ? false : true);
			m_CardData[i].m_DefeatCry			= cardDataCore.m_Data[i].m_DefeatCry;
			m_CardData[i].m_UnitSearchRadius    = cardDataCore.m_Data[i].m_UnitSearchRadius;
			m_CardData[i].m_UnitSearchMinDistWalk   = cardDataCore.m_Data[i].m_UnitSearchMinDistWalk;
			m_CardData[i].m_UnitSearchMinDistFly	= cardDataCore.m_Data[i].m_UnitSearchMinDistFly;
		}
	}


	//リプレイデータを渡す
	static byte[] TakeReplayData(IntPtr duel)
	{
		// Two-call pattern: the first call with a null buffer and size 0 returns the required
		// size, and a negative size means no data, giving null. The second call fills a buffer of
		// exactly that size, and its return value is not checked.
		int rsize = GetReplayData(duel, null, 0);
		if(rsize < 0)
		{
			return null;
		}
		else
		{
			byte[] data = new byte[rsize];
			GetReplayData(duel, data, data.Length);
			return data;
		}
	}

	//デバッグ用のAI同士のバトルデータからリプレイデータを作成
	public static byte[] DebugMakeReplayData()
	{
		// Runs a full AI-against-AI duel synchronously, with no display, advancing one time step
		// per loop iteration.
		IntPtr duel = NewDuel();

		//デュエルの初期化
		PlayerBook book;
		GetBookData(0, out book);
		PlayerBook book2;
		GetBookData(1, out book2);
		// Books 0 and 1 at level 1 with mhp 0 on both sides; the last argument enables the enemy
		// AI, and the next call enables the left side's AI too.
		SetupDuel(duel, 1, ref book, 0, 1, ref book2, 0, GetDuelSeed(), 3/*boardGraphic*/, true);
			
		//AI同士でデュエルを行う
		//左側のプレイヤーも思考許可する
		SetCepterAi(duel, 0, true);
		EvviTor.World world;
		//デュエル開始
		StartDuel(duel);
		
		// The loop ends only when the library reports a result. Each pass submits both sides' AI
		// decisions at the current time and then advances to m_Time+1.
		while(true)
		{
			//ワールドの取得
			GetWorld(duel, out world);

			//デュエル終了か
			if (world.IsGameOver()) { break; }
			
			//デュエルの進行
			for (uint index = 0; index < 2; index++)
			{			
				//AIの行動の決定
				int handPos = world.m_Cepter[index].m_AiDecisionHandPos;
				if(handPos < 0) continue;
				int route = world.m_Cepter[index].m_AiDecisionRoute;
				int position = world.m_Cepter[index].m_AiDecisionPosition;
					
				//AIのカード使用
				UseCard(duel, (int)index, world.m_Time, handPos, route, position);
			}

			//デュエルを進める
			ProceedDuel(duel, world.m_Time + 1);
		}
		
		//デュエルが終了したのでデュエルデータを保存する
		byte[] saveData = TakeReplayData(duel);
		DeleteDuel(duel);
		return saveData;
	}

	public static uint GetDuelSeed()
	{
		// Builds a 32-bit seed from two 16-bit halves, each Random.value times 0xffff truncated.
		// For example, 0.5 and 0.25 give 32767 and 16383, so the seed is 0x7FFF3FFF.
		return ((uint)(UnityEngine.Random.value * 0x0000ffff) << 16) | ((uint)(UnityEngine.Random.value * 0x0000ffff));
	}

	//------------------------------------------------------------------------[]
	void Start ()
	{
		//ゲームモードの指定
		SetGameMode();

		//表示コンポーネントの取得
		m_Display = this.GetComponent<DuelDisplay>();

		//アイテムデータ初期化
		InitCardData();

		//リプレイバトルフラグ
		m_Replay = GameMode.Instance.IsReplay();
		byte[] replayData = null;
		if (m_Replay)
		{
			replayData = GameMode.Instance.GetReplay().GetData();
		}

		//クリエイト
		int state = -1;
		// The duel is created before branching. In network mode neither branch runs, state stays
		// -1, and setup is left to the public SetupDuel or SetupAiDuel.
		m_Duel = NewDuel();
		if(m_Replay)
		{
			SetBravelyReward(0);
			// The value returned by SetupReplay is passed on to the display's Initialize.
			state = SetupReplay(m_Duel, replayData, replayData.Length);

			//リプレイＵＩ
			m_DuelReplay = Instantiate(m_ReplayUIPrefab).GetComponent<DuelReplay>();

			//画面下部ＵＩ
			m_Display.AddReplayUI();
			m_Display.SetStartMessage(null);
			m_DuelSetup = true;

			//見た目更新
			m_Display.Initialize (m_single, state);

			//プレイヤー情報の取得
			SetupReplayPlayer();
			// Returns early because Initialize has already run in this branch; SetupReplayPlayer
			// needs the initialized display and may switch sides.
			return;
		}
		else if(m_single)
		{
			//対戦型クエストのシングル対戦
			int aiParam, lvl, mhp, rate;
			string name, message;
			EvviTor.PlayerBook book;

			// The AI's special parameter is applied to side 1 before SetupDuel. The local player
			// takes side 0 with mhp 0, and the quest AI takes side 1 with its own level and mhp.
			if (PlayerData.Instance.GetQuestAi(out aiParam, out lvl, out mhp, out name, out rate, out message, out book))
			{
				SetBravelyReward(0);
				//Aiの特殊能力設定のidを指定
				PrepareSetupAiParam(m_Duel, 1, aiParam);

				//デュエルの初期化
				EvviTor.PlayerBook mybook;
				PlayerData.Instance.GetBook(out mybook);
								
				//デュエルランダムシードの取得
				UInt32 seed = GetDuelSeed();
				SetupDuel(m_Duel, PlayerData.Instance.GetLevel(), ref mybook, 0, lvl, ref book, mhp, seed, 0/*boardGraphic*/, true);

				//見た目更新
				m_Display.SetPlayer( 0, PlayerData.Instance.GetDisplayName(), PlayerData.Instance.GetLevel(), PlayerData.Instance.GetRate());
				m_Display.SetPlayer( 1, name, lvl, rate);
				m_Display.SetStartMessage(message);
				m_DuelSetup = true;
			}
			else
			{
				// Without a quest opponent the component flags itself and requests a quit, so
				// Update never calls UpdateEx.
				m_cheat = true;
				GameMode.Instance.SetQuit(GameMode.eQuit.Pre);
			}
		}

		//見た目更新
		m_Display.Initialize (m_single, state);
	}
	
	//------------------------------------------------------------------------[]
	/// <summary>
	/// ゲームモードを送信用のデータから設定する
	/// </summary>
	private void SetGameMode()
	{
		m_single = !GameMode.Instance.IsNet();
	}	

	public bool IsCheat(){return m_cheat;}

	/// <summary>
	/// Network setup: both sides get mhp 0 and the enemy AI is off. When owner is false the local
	/// player controls the right side, so SwitchMyCepter flips the controlled index and the display
	/// is mirrored; display slot 0 always shows the local player.
	/// </summary>
	public void SetupDuel(int lvlA, ref PlayerBook bookA, int lvlB, ref PlayerBook bookB, uint seed, bool owner, int elvl, int erate, string name)
	{
		//デュエルパラメータの初期化
		SetupDuel(m_Duel, lvlA, ref bookA, 0, lvlB, ref bookB, 0, seed, m_Display.GetBoardGraphic(), false);

		//王の反転
		if(owner == false)
		{
			SwitchMyCepter(m_Duel);
			m_Display.SetReverse();
		}

		//見た目更新
		m_Display.SetPlayer( 0,  PlayerData.Instance.GetDisplayName(), PlayerData.Instance.GetLevel(), PlayerData.Instance.GetRate());
		m_Display.SetPlayer( 1, name, elvl, erate);
		m_Display.SetStartMessage(null);
		m_DuelSetup = true;
	}

	/// <summary>
	/// Matches the single quest setup, but takes the board graphic from the display and sets
	/// m_single so that Update drives the duel. The returned name is whatever GetDuelAi assigned to
	/// its out parameter, even on failure.
	/// </summary>
	public string SetupAiDuel()
	{
		int aiParam, lvl, mhp, rate;
		string name;
		EvviTor.PlayerBook book;

		if (PlayerData.Instance.GetDuelAi(out aiParam, out lvl, out mhp, out name, out rate, out book))
		{
			//Aiの特殊能力設定のidを指定
			PrepareSetupAiParam(m_Duel, 1, aiParam);

			//デュエルの初期化
			EvviTor.PlayerBook mybook;
			PlayerData.Instance.GetBook(out mybook);
							
			//デュエルランダムシードの取得
			UInt32 seed = GetDuelSeed();
			SetupDuel(m_Duel, PlayerData.Instance.GetLevel(), ref mybook, 0, lvl, ref book, mhp, seed,
			                       m_Display.GetBoardGraphic(), true);

			//見た目更新
			m_Display.SetPlayer( 0, PlayerData.Instance.GetDisplayName(), PlayerData.Instance.GetLevel(), PlayerData.Instance.GetRate());
			m_Display.SetPlayer( 1, name, lvl, rate);
			m_Display.SetStartMessage(null);
			m_DuelSetup = true;

			//設定完了
			m_single = true;
		}
		else
		{
			m_cheat = true;
			GameMode.Instance.SetQuit(GameMode.eQuit.Pre);
		}
		return name;
	}

	/// <summary>
	/// Left-side info goes to display slot idx and right-side info to idx^1. When the replay is the
	/// local player's own and they played on the right, the sides are switched and mirrored so that
	/// their info lands in slot 1, as the reversed layout expects.
	/// </summary>
	private void SetupReplayPlayer()
	{
		ReplayData rd = GameMode.Instance.GetReplay();
		DuelInfo info = rd.GetLeft();
		int idx = 0;

		//マイデータ
		if(rd.IsMine())
		{
			m_Display.SetMyReplay();

			//右がマイデータ
			if(rd.IsRight())
			{
				//王の反転
				SwitchMyCepter(m_Duel);
				m_Display.SetReverse();
				idx = 1;
			}
		}

		//左情報更新
		m_Display.SetPlayer(idx, info.m_name, info.m_lvl, info.m_rate);

		//右情報更新
		info = rd.GetRight();
		m_Display.SetPlayer(idx ^ 1, info.m_name, info.m_lvl, info.m_rate);
	}

	public void SetBravelyReward(int threshold)
	{
		m_BravelyRewardThreshold = threshold;
	}
	public bool IsBravelyReward()
	{
		// True only during a duel, with a positive threshold and enemy damage at least that high.
		// For example, threshold 300 and enemy Mhp 1000 with Hp 650 gives damage 350, so the
		// result is true.
		if (m_Dueling == false) return false;
		int threshold = m_BravelyRewardThreshold;
		if (threshold <= 0) return false;
		if (m_World.GetEnemyDamage() < threshold) return false;
		return true;
	}

	
	//------------------------------------------------------------------------[]
	void OnDestroy ()
	{
		// Deletes the library's current duel rather than relying on the m_Duel field, then clears
		// the field.
		m_Duel = GetCurrentDuel();
		if (m_Duel != IntPtr.Zero) {
			DeleteDuel(m_Duel);
			m_Duel = IntPtr.Zero;
		}
	}

	//------------------------------------------------------------------------[]
	void Update ()
	{
		//処理を行う
		if(m_single && IsCheat() == false)
		{
			// Only single-player duels are driven here; in network play UpdateEx is called from
			// outside with a time argument.
			UpdateEx (0);
		}

		//ディスプレイ更新
		if (m_DisplayUpdate)
		{
			m_Display.UpdateWorld (ref m_World, m_Replay);
		}
	}

	//------------------------------------------------------------------------[]
	//時間を引数で渡すバージョン
	public void UpdateEx(int utime)
	{
		// The utime argument matters only in network play; replay and single modes replace it
		// below.
		if (m_Duel == IntPtr.Zero) { return; }

		//デュエル開始処理
		if (m_Dueling == false && m_DuelSetup == true)
		{
			//シングル？
			if(m_single == false)
			{
				//相手の情報が来ていたらネット対戦でも強制開始
				List<DuelInput> inputs = PhotonManager.Instance.GetInput();
				// Any remote input that arrives before the start forces the display to start, so
				// both peers begin.
				if(inputs.Count > 0)
				{
					m_Display.DuelForceStart();
				}
			}
			
			// Until the display reports the start, PrepareDuel receives the display's prepare time
			// each frame.
			if (m_Display.IsDuelStart())
			{
				StartDuel(m_Duel);
				GetWorld(m_Duel, out m_World);
				m_Dueling = true;
			}
			else
			{
				PrepareDuel(m_Duel, m_Display.UpdatePrepareTime());
			}
		}

		//デュエル中
		if (m_Dueling)
		{
			//リプレイデータからの入力
			if(m_Replay == true)
			{
				//リプレイコントローラーによって入力された経過時間
				utime = m_DuelReplay.UpdateTime();
			}
			//シングル
			else if(m_single == true)
			{
				//表示時間を利用する
				utime = m_Display.UpdateTime(ref m_World);
			}
			else
			{
				//ネット対戦
				//経過時間の安全上限は現在の経過時間+10
				int max = m_World.m_Time + 10;
				//指定されたものが安全上限を越えていないか
				if(utime > max){ utime = max; }
			}

			// The local operation is gathered before remote inputs so that it can be inserted
			// among them in time order.
			int myPosTime;
			int myPosHandPos;
			int myPosRoute;
			int myPosPos;
			bool hasMyPos = GetMyOperation(out myPosTime, out myPosHandPos, out myPosRoute, out myPosPos);

			//相手の王
			uint cepterIndex = m_World.m_MyCepterIndex ^ 1;

			//ＡＩ入力(ＡＩが思考した結果が自動で入る)
			if(m_single)
			{
				// The opponent's AI decision is applied at the current world time.
				int handPos = m_World.m_Cepter[cepterIndex].m_AiDecisionHandPos;
				if(handPos >= 0)
				{
					//AIの行動の決定
					int route = m_World.m_Cepter[cepterIndex].m_AiDecisionRoute;
					int position = m_World.m_Cepter[cepterIndex].m_AiDecisionPosition;

					//AIのカード使用
					UseCard(m_Duel, (int)cepterIndex, m_World.m_Time, handPos, route, position);
				}
			}
			//人間入力:シングルではないので
			else
			{
				// Remote inputs are applied in list order. The pending local operation is inserted
				// before the first input timed after it; local at 101 with remote 100 and 102
				// gives 100, 101, 102.
				List<DuelInput> inputs = PhotonManager.Instance.GetInput();
				//人間入力(相手の王のみ)
				for(int i = 0; i < inputs.Count; i++)
				{
					DuelInput input = inputs[i];
					//時を待つ必要があるか
					if(hasMyPos && myPosTime < input.m_time)
					{
						//自分の操作を入れる
						ExecMyOperation(myPosTime, myPosHandPos, myPosRoute, myPosPos);
						hasMyPos = false;
					}
					//入力
					UseCard(m_Duel, (int)cepterIndex, input.m_time, input.m_handPos, input.m_route, input.m_position);
				}
			}

			//データが残っているなら入れる
			if(hasMyPos)
			{
				// The local operation is applied here when no later remote input came first, which
				// is always the case in single mode.
				ExecMyOperation(myPosTime, myPosHandPos, myPosRoute, myPosPos);
			}

			//デュエル進行
			ProceedDuel(m_Duel, utime);
		}
		
		//最新ワールドを取得
		GetWorld(m_Duel, out m_World);


		//ゲーム終了時の後処理
		if(!GameMode.Instance.IsNet() && m_DuelEnd == false)
		{
			// End handling runs only outside network mode and only once per duel.
			if (m_World.IsGameOver())
			{
				if(m_Replay)
				{
					m_DuelReplay.End();
				}
				
				PlayerData.eResult playerResult = PhotonManager.Instance.GetGameResult(GetResult());

				//このデュエルの結果を個人データに反映する
				if (!GameMode.Instance.IsReplay() && !PlayerData.Instance.SetGameResult(playerResult, PhotonManager.Instance.GetEnemyRate(), GameMode.Instance.GetMode(), IsBravelyReward()))
				{
					// If PlayerData rejects the result, the component quits and returns before
					// m_DuelEnd and m_DisplayUpdate are set.
					GameMode.Instance.SetQuit(GameMode.eQuit.Pre);
					return;
				}
				

				DuelEnd(playerResult, false);
				m_DuelEnd = true;
			}
		}

		//ディスプレイ更新開始
		m_DisplayUpdate = true;
	}

	public bool IsGameOver()
	{
		return(m_World.IsGameOver());
	}

	//------------------------------------------------------------------------[]
	public GameResult GetResult()
	{
		// Casts the raw sbyte, so -1 maps to Progress and 0 to 2 map to the other members.
		return ((GameResult)m_World.m_GameResult);
	}

	//------------------------------------------------------------------------[]
	public void DuelEnd(PlayerData.eResult result, bool determined)
	{
		//リプレイはリプレイの保存は行わない
		if(!m_Replay)
		{
			//クエストでないなら結果保存
			if (!GameMode.Instance.IsQuest())
			{
				// Replay data is saved only when the duel is not itself a replay and is not a
				// quest.
				PlayerData.Instance.SetMyReplay(TakeReplayData(), PhotonManager.Instance.GetGameResult(GetResult()));
			}
		}

		m_Display.DuelEnd (ref m_World, result, determined);
	}

	/// <summary>
	/// リプレイの取得
	/// </summary>
	/// <returns>リプレイデータ.</returns>
	public byte[] TakeReplayData()
	{
		return TakeReplayData(m_Duel);
	}
	
	/// <summary>
	/// Picks a local card use. A valid menu selection wins; otherwise the AI decision for the
	/// player's own side is used, which applies when that side's AI is allowed. The time is always
	/// the next step, m_Time+1, and it returns false after game over even though the out values are
	/// filled.
	/// </summary>
	private bool GetMyOperation(out int outTime, out int outHandPos, out int outRoute, out int outPosition)
	{
		//操作可能な王
		uint cepterIndex = m_World.m_MyCepterIndex;
		
		bool hasPos = false;
		
		//仮データ
		int handPos = -1;
		int route = -1;
		float position = 0;

		//手札を選択しているなら
		if(!m_Replay) handPos = m_Display.GetMenuHandPos(ref m_World);
		// Without a menu selection, or during a replay, handPos stays -1 and route stays -1, which
		// also clears the target highlight.
		if(handPos >= 0)
		{
			//召喚位置
			bool hasSummonPosition = m_Display.GetSummonPosition(out route, out position);

			//入力位置を自陣からの距離に変換
			if(cepterIndex != 0)
			{
				// Converts a centered lane Z into distance from the player's own end. Side 0 at
				// z=-30 gives 20; side 1 negates first, so z=-30 gives 80.
				position = -position;
			}
			position += Base.RouteHalfLength;

			// Both a summon position and the library's approval for this hand slot and lane are
			// required.
			if(hasSummonPosition && IsUsableCard(m_Duel, (int)cepterIndex, handPos, route))
			{
				hasPos = true;
			}
		}

		//有効ターゲット表示
		UpdateUsetargetDisplay(handPos, route, position);
		
		//AIの思考結果があれば入れる
		if(!hasPos)
		{
			//操作を入れる
			handPos = m_World.m_Cepter[cepterIndex].m_AiDecisionHandPos;
			if(handPos >= 0)
			{
				//AIの行動の決定
				route = m_World.m_Cepter[cepterIndex].m_AiDecisionRoute;
				position = m_World.m_Cepter[cepterIndex].m_AiDecisionPosition;
				hasPos = true;
			}
		}

		//イベント入力データ
		outTime = m_World.m_Time + 1;
		outHandPos = handPos;
		outRoute = route;
		// The distance is truncated to an int, so 20.7 becomes 20.
		outPosition = (int)position;

		//勝負の決着がついているなら操作しない
		if(m_World.IsGameOver())
		{
			return false;
		}
		
		return hasPos;
	}
	
	/// <summary>
	/// アイテム選択からの有効ターゲット表示のために使用効果ハイライト表示関数の呼び出し
	/// </summary>
	/// <param name="handPos"></param>
	/// <param name="route"></param>
	/// <param name="position"></param>
	private void UpdateUsetargetDisplay(int handPos, int route, float position)
	{
		// Needs both a hand slot and a lane; otherwise route -1 clears the effect.
		if (handPos >= 0 && route >= 0)
		{
			uint cepterIndex = m_World.m_MyCepterIndex;

			//このハンドのベースid番号
			int cardId = m_World.m_Cepter[cepterIndex].m_Hand[handPos].m_BaseId;

			//アイテムのターゲット対象
			int target;

			//アイテムの有効範囲の上限
			float max;
			
			//アイテムの有効範囲の下限
			float min = m_CardData[cardId].m_UseDistanceMin;
			
			if(m_CardData[cardId].IsCreature())
			{//クリーチャーなら
				// Ordinary creatures use -1 as the target; twin creatures override it with Twin.
				target = -1;
				//出現位置の上限は最前線の位置
				max = m_World.m_Cepter[cepterIndex].m_SummonFrontline[route];
				// The upper bound is raised to the minimum when the frontline lies behind it, so
				// Clamp always gets a valid range. Min 10 with frontline 5 gives the range [10,
				// 10].
				if(max < min)
				{
					max = min;
				}
				//双子配置
				if(m_CardData[cardId].m_Twin)
				{
					target = (int)SpellTarget.Twin;
				}
			}
			else
			{
				target = m_CardData[cardId].m_SpellTarget;
				max = m_CardData[cardId].m_UseDistanceMax;
			}
			
			//アイテムの選択によって色をつける対象
			float destinationPositionZ = Mathf.Clamp(position, min, max);

			// Converts a distance from the player's own end back to world Z. A distance of 20
			// becomes -30 for side 0 and 30 for side 1.
			if(cepterIndex == 0)
			{
				destinationPositionZ = -Base.RouteHalfLength + destinationPositionZ;
			}
			else
			{
				destinationPositionZ = Base.RouteHalfLength - destinationPositionZ;
			}

			// The effect is given a diameter, twice the card's use radius.
			m_Display.SetUsetargetEffect(route,
			                             destinationPositionZ,
			                             target,
			                             m_CardData[cardId].m_UseRadius * 2,
			                             cepterIndex);
		}
		else
		{
			m_Display.SetUsetargetEffect(-1, 0, 0, 0, 0);
		}
	}
	
	/// <summary>
	/// 自分の操作を入れる
	/// </summary>
	private void ExecMyOperation(int time, int handPos, int route, int position)
	{
		//入力
		UseCard(m_Duel, (int)m_World.m_MyCepterIndex, time, handPos, route, position);
		
		//送信
		if(!m_single)
		{
			// In network play the operation is sent to the peer only after it has been applied
			// locally.
			PhotonManager.Instance.Send(time, handPos, route, position);
		}
		
		//メニューを初期化
		m_Display.ClearMenu();
	}
	
	/// <summary>
	/// 王の思考の許可
	/// </summary>
	/// <param name="index">王の番号（0..左レーン、１..右レーン）.</param>
	/// <param name="ai">true:思考を許可する.</param>
	public void SetCepterAi(int index, bool ai)
	{
		if (m_Duel != IntPtr.Zero)
		{
			SetCepterAi(m_Duel, index, ai);
		}
	}

	/// <summary>
	/// プレイヤーが自由に手札を設定して行動を起こす
	/// </summary>
	/// <param name="handPos">手札の位置.</param>
	/// <param name="cardId">カードid.</param>
	/// <param name="cardLevel">カードレベル.</param>
	public void SetMyCepterHandCard(int handPos, int cardId, int cardLevel)
	{
		if (m_Duel != IntPtr.Zero)
		{
			SetMyCepterHandCard(m_Duel, handPos, cardId, cardLevel);
		}
	}

	/// <summary>
	/// プレイヤーが操作できる王を入れ替える
	/// 右の王が操作可能になる
	/// </summary>
	/// <returns>プレイヤーが操作できる王.</returns>
	public int SwitchMyCepter()
	{
		if (m_Duel != IntPtr.Zero)
		{
			return SwitchMyCepter(m_Duel);
		}
		// Returns -1 when no duel exists.
		return -1;
	}
}
