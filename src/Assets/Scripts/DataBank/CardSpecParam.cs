/*
 * CardSpecParam is a lazily created singleton that holds the string tables and the growth
 * constants. CardSpec turns a card's text fields into enums by their position in those tables,
 * then freezes itself. It derives level-scaled stats, merge exp, and next-level exp/GP from
 * ResourceManager's level list. Param wraps one spell parameter: it strips unit letters to parse
 * the value and adds a unit suffix back for display. Growth constants are read from the singleton
 * at call time, so values set through SetConst apply to later calls.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// カード仕様定数クラス
public class CardSpecParam : IValidater
{
	/// <summary>
	/// Table order must match the matching CardSpec enum, because a match at index i becomes
	/// (enum)i. The trailing empty entry maps an empty field to Unknown, which is the last enum
	/// value.
	/// </summary>
	private string[]	m_rarityTbl		= new string[]{"N","R","SR","UR",string.Empty};
	private string[]	m_cTypeTbl		= new string[]{"ユニット","スペル",string.Empty};
	private string[]	m_uTypeTbl		= new string[]{"歩行","飛行","潜行"};
	/// <summary>
	/// This table has no entry for None, so an unmatched lupParam keeps the None default.
	/// </summary>
	private string[]	m_sParamTbl		= new string[]{"ability1_param0","ability1_param1","ability1_param2"};
	private string[]	m_sSpecTbl		= new string[]{"A","B","C","D","E","F","G","H"};
	/// <summary>
	/// GP multiplier per rarity index, used by GetNextGpCard: N x1, R x2, SR x4, UR x8. The fifth
	/// entry keeps Unknown in range at x1.
	/// </summary>
	private int[]		m_rareGp		= new int[]{1,2,4,8,1};

	/// <summary>
	/// Per-level stat multiplier used by GetSt/GetHp, and exp per level used by GetMergeExp. The
	/// change rate is only exposed and summed here.
	/// </summary>
	private float		m_card_levelup_status_val1	= 1.1f;
	private int			m_card_get_exp_val1			= 10;
	private int			m_lvlup_exp_change			= 2;

	// データチェック
	private DataChecker		m_checker;
	public DataChecker Checker {
		get { return m_checker; }
	}

	// コンストラクタ
	private CardSpecParam()
	{
		// The constructor is private, so the only instance is the one created through Instance.
		InitChecker();
	}

	// データチェック用参照を初期化
	public void InitChecker()
	{
		m_checker=new DataChecker(this,true);
	}

	// データチェック
	public bool IsValid()
	{
		return(Checker.IsValid());
	}

	// データ可変不可
	public void Freeze()
	{
		Checker.Freeze();
	}


	/// <summary>
	/// Only the numeric values are summed; the string tables are not covered.
	/// </summary>
	public uint Sum()
	{
		Checker.Reset();

		for(int i=0;i<m_rareGp.Length;++i)	Checker.Sum(m_rareGp[i]);
		Checker.Sum(m_card_levelup_status_val1);
		Checker.Sum(m_card_get_exp_val1);
		Checker.Sum(m_lvlup_exp_change);

		Checker.Sum((m_card_levelup_status_val1-m_lvlup_exp_change)*m_card_get_exp_val1);
		Checker.Sum((m_card_levelup_status_val1+m_card_get_exp_val1)*m_lvlup_exp_change);

		return(Checker.Total());
	}


	public string[] GetRarity()		{ return(m_rarityTbl); }
	public string[] GetCardTypeJp()	{ return(m_cTypeTbl); }
	public string[] GetUnitType()	{ return(m_uTypeTbl); }
	public string[] GetSpellParam()	{ return(m_sParamTbl); }
	public string[] GetSpellSpec()	{ return(m_sSpecTbl); }
	public int[] GetRareGp()		{ return(m_rareGp); }

	public float GetCardLupSts()	{ return(m_card_levelup_status_val1); }
	public int GetCardExp()			{ return(m_card_get_exp_val1); }
	public int GetChangeRate()		{ return(m_lvlup_exp_change); }


	// 定数を代入
	public void SetConst( float card_levelup_status_val1
						, int   card_get_exp_val1
						, int   lvlup_exp_change )
	{
		m_card_levelup_status_val1	= card_levelup_status_val1;
		m_card_get_exp_val1			= card_get_exp_val1;
		m_lvlup_exp_change			= lvlup_exp_change;

		Freeze();
	}


	// インスタンスを取得
	private static CardSpecParam s_instance=null;
	public static CardSpecParam Instance
	{
		get {
			// The instance is created on first access, and every later access returns that same
			// object.
			if(s_instance==null)	s_instance=new CardSpecParam();
			return(s_instance);
		}
	}
}


// カード仕様クラス
public class CardSpec : IValidater
{
	// レアリティ
	public enum eRarity
	{
		N,
		R,
		SR,
		UR,
		
		/// <summary>
		/// Unknown is 4, which is the index of the empty entry in the rarity table, in s_rarityStr
		/// and in m_rareGp, so lookups by an Unknown rarity stay in bounds.
		/// </summary>
		Unknown
	}

	// カードタイプ
	public enum eCardType
	{
		Unit,
		Spell,
		
		/// <summary>
		/// Unknown is 2, which matches the empty entry of the card type table, so GetCardTypeStr
		/// returns an empty string for it.
		/// </summary>
		Unknown
	}


	// 呪文パラメータ種類
	public enum eSpellParam
	{
		A1Param0,
		A1Param1,
		A1Param2,

		None
	}
	
	// 呪文仕様
	public enum eSpellSpec
	{
		A,
		B,
		C,
		D,
		E,
		F,
		G,
		H,

		/// <summary>
		/// None is 8, one past the spec table, so it is reached only when no string matched.
		/// </summary>
		None
	}


	private string			m_name;
	private int				m_no;
	private int				m_id;  
	private int				m_block;
	private eRarity			m_rarity;
	private int				m_maxLvl;
	private int				m_cost;
	private eCardType		m_cardType;
	private int				m_st;	 
	private int				m_hp;	
	private string			m_unitTypeStr;
	private string			m_mSpeed;
	private string			m_sRadius;
	private string			m_sTargetStr;
	private float			m_aSpeed;
	private string			m_ability;
	private string			m_txt;

	private eSpellParam		m_spellParam;
	private eSpellSpec		m_spellSpec;

	// パラメータ
	public class Param
	{
		private string		m_meaning;
		private float		m_param;
		private bool		m_round;
		private bool		m_valid=false;

		/// <summary>
		/// A parameter is valid when p is non-empty and the meaning is not "-". Every '%', 'm' and
		/// 's' character is removed before parsing with the invariant culture, so "50%" gives 50
		/// and "1.5s" gives 1.5. A null or unparsable p ends in the catch and gives 0. Any nonzero
		/// r makes display round to a whole number.
		/// </summary>
		public Param(string m,string p,int r)
		{
			m_valid=!(string.IsNullOrEmpty(p));
			if(m=="-")	m_valid=false;

			m_meaning=m;

			// 数値側は特殊記号を取る
			try {
				p=p.Replace("%",string.Empty);
				p=p.Replace("m",string.Empty);
				p=p.Replace("s",string.Empty);
				m_param=System.Convert.ToSingle(p,System.Globalization.CultureInfo.InvariantCulture);
			} catch {
				m_param=0.0f;
			}
			m_round=(r==0)? false : true;
		}

		public bool IsValid()
		{
			return(m_valid);
		}

		public string GetMeaning()
		{
			return(m_meaning);
		}

		public bool IsChangeSpeed()
		{
			return(m_meaning=="速度変化[段階]");
		}

		public float GetParam()
		{
			return(m_param);
		}

		/// <summary>
		/// The unit suffix is chosen by meaning, the number is rounded by mode, and it is then
		/// formatted. With rounding on, meaning 継続時間 and v 2.4, the result is "2秒". A speed-change
		/// value of 0 or more gets a leading '+', so 1 becomes "+1".
		/// </summary>
		public string GetParamS(float v)
		{
			string format="{0}";
			if(m_meaning=="継続時間" || m_meaning=="効果開始")		format="{0}秒";
			else if(m_meaning=="回復量")							format="{0}/秒";
			else if(m_meaning=="奪取" || m_meaning=="次順確率" ||
					m_meaning=="攻撃力" || m_meaning=="迎撃力" ||
					m_meaning=="減少率" || m_meaning=="射程")		format="{0}%";

			string r;
			if(m_round)		r=Mathf.Round(v).ToString();
			else			r=PlayerInfo.Round1(v);
			r=string.Format(format,r);

			if(IsChangeSpeed() && v>=0.0f)	r="+"+r;

			return(r);
		}

		public string GetParamS()
		{
			return(GetParamS(m_param));
		}
	}

	/// <summary>
	/// The four parameter slots are indexed by GetParam's idx; any other index throws.
	/// </summary>
	private Param[] m_params=new Param[4];

	// データチェック
	private DataChecker		m_checker;
	public DataChecker Checker {
		get { return m_checker; }
	}

	// コンストラクタ
	public CardSpec(string name,int no,int id,int block,string rarity,int maxLvl,int cost,string cType,int st,int hp,
		string uType,string mSpeed,string sRadius,string sTarget,float aSpeed,string txt,string ability,
		Param p0,Param p1,Param p2,Param p3,string lupParam,string lupSpec)
	{
		InitChecker();

		m_name=name;
		m_no=no;
		m_id=id;
		m_block=block;

		m_rarity=eRarity.Unknown;
		// A rarity with no table match keeps Unknown. Card type, spell param and spell spec below
		// are resolved the same way, with their own defaults.
		string[] rarityTbl=CardSpecParam.Instance.GetRarity();
		for(int i=0;i<rarityTbl.Length;++i)
		{
			if(rarityTbl[i]==rarity)
			{
				m_rarity=(eRarity)i;
				break;
			}
		}
		m_maxLvl=maxLvl;
		m_cost=cost;

		m_cardType=eCardType.Unknown;
		string[] cTypeTbl=CardSpecParam.Instance.GetCardTypeJp();
		for(int i=0;i<cTypeTbl.Length;++i)
		{
			if(cTypeTbl[i]==cType)
			{
				m_cardType=(eCardType)i;
				break;
			}
		}
		m_st=st;
		m_hp=hp;
		m_unitTypeStr=uType;
		m_mSpeed=mSpeed;
		m_sRadius=sRadius;
		m_sTargetStr=sTarget;
		m_aSpeed=aSpeed;
		m_txt=txt;
		m_ability=ability;

		m_params[0]=p0;
		m_params[1]=p1;
		m_params[2]=p2;
		m_params[3]=p3;

		m_spellParam=eSpellParam.None;
		string[] paramTbl=CardSpecParam.Instance.GetSpellParam();
		for(int i=0;i<paramTbl.Length;++i)
		{
			if(paramTbl[i]==lupParam)
			{
				m_spellParam=(eSpellParam)i;
				break;
			}
		}
		m_spellSpec=eSpellSpec.None;
		string[] specTbl=CardSpecParam.Instance.GetSpellSpec();
		for(int i=0;i<specTbl.Length;++i)
		{
			if(specTbl[i]==lupSpec)
			{
				m_spellSpec=(eSpellSpec)i;
				break;
			}
		}

		// Freeze runs last, after every field has been assigned.
		Freeze();
	}

	// データチェック用参照を初期化
	public void InitChecker()
	{
		m_checker=new DataChecker(this,true);
	}

	// データチェック
	public bool IsValid()
	{
		return(Checker.IsValid());
	}

	// データ可変不可
	public void Freeze()
	{
		Checker.Freeze();
	}

	/// <summary>
	/// Enums are summed as their int values, and all four parameter values are included, so each
	/// m_params entry must be non-null. The name and text fields are not summed.
	/// </summary>
	public uint Sum()
	{
		Checker.Reset();

		Checker.Sum(m_no);
		Checker.Sum(m_id);
		Checker.Sum(m_block);
		Checker.Sum((int)m_rarity);
		Checker.Sum(m_maxLvl);
		Checker.Sum(m_cost);
		Checker.Sum((int)m_cardType);
		Checker.Sum(m_st);	  
		Checker.Sum(m_hp);	
		Checker.Sum(m_aSpeed);
		Checker.Sum((int)m_spellParam);
		Checker.Sum((int)m_spellSpec);

		for(int i=0;i<m_params.Length;++i)
		{
			Checker.Sum(m_params[i].GetParam());
		}

		Checker.Sum((m_no-m_id)*m_block);
		Checker.Sum((m_no+m_block)*m_id);
		Checker.Sum(((int)m_rarity-m_maxLvl)*m_cost);
		Checker.Sum(((int)m_rarity+m_cost)*m_maxLvl);
		Checker.Sum(((int)m_cardType-m_st)*m_hp);
		Checker.Sum(((int)m_cardType+m_hp)*m_st);
		Checker.Sum(((int)m_spellParam-(int)m_spellSpec)*m_aSpeed);
		Checker.Sum(((int)m_spellParam+m_aSpeed)*(int)m_spellSpec);

		return(Checker.Total());
	}


	// システム：カード名
	public string GetName()
	{
		return(m_name);
	}

	// システム：カードNo
	public int GetNo()
	{
		return(m_no);
	}

	// ブロック内カードNo
	public int GetId()
	{
		return(m_id);
	}

	// ブロック番号
	public int GetBlock()
	{
		return(m_block);
	}

	// システム：カード最高レベル
	public int GetMaxLevel()
	{
		return(m_maxLvl);
	}

	// システム：Ｒｅｒ
	public eRarity GetRarity()
	{
		return(m_rarity);
	}

	// システム：カードレアリティ表示
	static string[] s_rarityStr=new string[]{"ノーマル","レア","スーパーレア","ウルトラレア",string.Empty};
	public string GetRarityStr()
	{
		return(s_rarityStr[(int)m_rarity]);
	}

	// システム：ＣＯＳＴ
	public int GetCost()
	{
		return(m_cost);
	}

	// システム：送手タイプ
	public eCardType GetCardType()
	{
		return(m_cardType);
	}

	// システム：送手タイプ日本語
	public string GetCardTypeStr()
	{
		return(CardSpecParam.Instance.GetCardTypeJp()[(int)m_cardType]);
	}

	// 城：Ｓｔ
	public float GetSt(int lvl)
	{
		if(lvl<1)	lvl=1;

		float up=CardSpecParam.Instance.GetCardLupSts();
		float r=m_st;
		for(;lvl>1;--lvl)	r*=up;

		return(r);
	}

	// 城：Ｈｐ
	public float GetHp(int lvl)
	{
		if(lvl<1)	lvl=1;

		float up=CardSpecParam.Instance.GetCardLupSts();
		float r=m_hp;
		for(;lvl>1;--lvl)	r*=up;

		return(r);
	}

	// 城：合成時の加算GP
	public static int GetMergeExp(int lvl,int cnt)
	{
		if(lvl<1)	lvl=1;
		return(lvl*CardSpecParam.Instance.GetCardExp()*cnt);
	}

	// 城：次の必要ＥＸＰ
	public static int GetNextExpCard(int lvl)
	{
		SortedList<int,CardLevel> levelList=ResourceManager.Instance.GetCardLevel();
		try {
			CardLevel c=levelList[lvl];
			return(c.GetExp());
		} catch {}
		return(0);
	}

	// 城：次の必要ＧＰ
	public int GetNextGpCard(int lvl)
	{
		SortedList<int,CardLevel> levelList=ResourceManager.Instance.GetCardLevel();
		int base_gp=0;
		try {
			CardLevel c=levelList[lvl];
			base_gp=c.GetGp();
		} catch {
			base_gp=0;
		}
		return(base_gp*CardSpecParam.Instance.GetRareGp()[(int)m_rarity]);
	}

	// Ｓｐｅｃ：ユニットタイプ
	public string GetUnitTypeStr()
	{
		return m_unitTypeStr;
	}
	
	// Ｓｐｅｃ：移動速度
	public string GetSpeed()
	{
		return m_mSpeed;
	}

	// Ｓｐｅｃ：索敵範囲
	public string GetSearchRadius()
	{
		return m_sRadius;
	}

	// Ｓｐｅｃ：索敵対象文字列
	public string GetSearchTargetStr()
	{
		return m_sTargetStr;
	}

	// Ｓｐｅｃ：攻撃速度
	public float GetAttackSpeed()
	{
		return m_aSpeed;
	}

	// Ｓｐｅｃ：効果テキスト
	public string GetCardText()
	{
		return m_txt;
	}

	// Ｓｐｅｃ：特性
	public string GetAbility()
	{
		return m_ability;
	}

	// 呪文：呪文パラメータ文字列.
	public string GetParam(int lvl,int idx,bool newLvl,out string s)
	{
		if(lvl<1)	lvl=1;

		Param p=m_params[idx];

		switch(m_spellParam)
		{
		case eSpellParam.A1Param0:
			if(idx==0)
			{
				float v=p.GetParam();
				switch(m_spellSpec)
				{
				case eSpellSpec.D:
					v+=((float)lvl-1.0f)*0.5f;
					break;
				case eSpellSpec.E:
					v+=((float)lvl-1.0f);
					break;
				case eSpellSpec.F:
					v+=((float)lvl-1.0f)*7.0f;
					break;
				case eSpellSpec.G:
					// Spec G replaces the base value with the level itself.
					v=(float)lvl;
					break;
				case eSpellSpec.H:
					float m=1.0f;
					for(int k=1;k<lvl;++k)
						m*=1.08f;
					v*=m;
					break;
				}
				return(GetParamString(p,v,newLvl,out s));
			}
			return(GetParamString(p,out s));
		case eSpellParam.A1Param1:
			if(idx==1)
			{
				float v=p.GetParam();
				switch(m_spellSpec)
				{
				case eSpellSpec.A:
					float m=1.0f;
					for(int k=1;k<lvl;++k)
						m*=1.08f;
					v*=m;
					break;
				case eSpellSpec.C:
					v+=((float)lvl-1.0f)*0.5f;
					break;
				}
				return(GetParamString(p,v,newLvl,out s));
			}
			return(GetParamString(p,out s));
		case eSpellParam.A1Param2:
			if(idx==2)
			{
				float v=p.GetParam();
				switch(m_spellSpec)
				{
				case eSpellSpec.B:
					// Spec B adds a third per level, so lvl 4 adds 1.
					v+=((float)lvl-1.0f)/3.0f;
					break;
				}
				return(GetParamString(p,v,newLvl,out s));
			}
			return(GetParamString(p,out s));
		case eSpellParam.None:
		default:
			return(GetParamString(p,out s));
		}
	}

	// 呪文：呪文パラメータ文字列.
	private string GetParamString(Param p,out string s)
	{
		if(p.IsValid())
		{
			s=p.GetParamS();
			return(p.GetMeaning());
		}
		s=null;
		return(null);
	}

	// 呪文：呪文パラメータ文字列.
	private string GetParamString(Param p,float v,bool newLvl,out string s)
	{
		s=null;

		if(p.IsValid())
		{
			if(newLvl)
			{
				return(p.GetParamS(v));
			}
			s=p.GetParamS(v);
			return(p.GetMeaning());
		}

		return(null);
	}

	// 呪文：呪文パラメータ成長適用位置
	public int GetParamIdx()
	{
		switch(m_spellParam)
		{
		case eSpellParam.A1Param0:
			return(0);
		case eSpellParam.A1Param1:
			return(1);
		case eSpellParam.A1Param2:
			return(2);

		case eSpellParam.None:
		default:
			break;
		}
		return(-1);
	}
}
