/*
 * Animates a king's avatar sprite from the Creature snapshot. StartObject loads the walk motion
 * and mirrors the sprite for any side but 0. UpdateObject follows the simulation's motion id and
 * frame each frame and flashes white for 0.1 s whenever HP drops. After DuelEnd it plays a win,
 * lose or neutral motion timed by local frame time instead.
 */
using UnityEngine;

/// <summary>
/// ハニマスターのクリーチャー：管理クラス
/// </summary>
public class HanimasterObject : MonoBehaviour {

	public GameObject m_AvatarObj; //3Dﾓﾃﾞﾙを生成するプレイヤアバター

	private int		m_MotionId;	    //モーションID
	private float	m_Hp;		    //HP
	private float	m_FlashCount;   //フラッシュしている残り時間

	private bool	m_DuelEnd;	//勝負あった！
	private float	m_MotionTime;	//モーションの経過時間（ラグによるズレの無い時間))

	//------------------------------------------------------------------------[]
	//生成直後に一度だけ読み出される
	public void StartObject(int index)
	{
		//モーションを初期化
		m_MotionId = (int)EvviTor.MotionId.Walk;
		m_AvatarObj.GetComponent<SpriteMesh>().Load( ~index, m_MotionId);

		//左右反転
		Vector3 scale = new Vector3((index == 0 ? 1f : -1f), 1f, 1f);
		m_AvatarObj.transform.localScale = scale;

		// Starting HP at 0 means the first update only flashes if the reported HP is below zero.
		m_Hp			= 0f;
		m_FlashCount	= 0f;
	}
	
	//------------------------------------------------------------------------[]
	//デュエル終了時に呼ばれる
	public void DuelEnd(int result)
	{
		m_DuelEnd = true;
		m_MotionTime = 0;
		
		//モーション内容決定
		EvviTor.MotionId motionId = EvviTor.MotionId.Walk;
		// A positive result plays Joy, a negative one Damage, and zero keeps Walk.
		if (result > 0)
		{//勝ち
			motionId = EvviTor.MotionId.Joy;
		}
		else if (result < 0)
		{//負け
			motionId = EvviTor.MotionId.Damage;
		}
		m_MotionId = (int)motionId;
		
		//アニメ開始
		SpriteMesh body = m_AvatarObj.GetComponent<SpriteMesh>();
		body.SetAnim(m_MotionId);
	}

	//------------------------------------------------------------------------[]
	//毎フレーム読み込まれる
	public void UpdateObject (ref EvviTor.Creature creature)
	{
		SpriteMesh body = m_AvatarObj.GetComponent<SpriteMesh>();

		if (m_DuelEnd)
		{//終了
			m_MotionTime += Time.deltaTime;
			// Converts seconds to 60-per-second frames; 0.5 s becomes frame 30.
			body.SetTime((int)(m_MotionTime * 60f));
		}
		else
		{
			//更新
			if (m_MotionId != creature.m_MotionId)
			{
				m_MotionId = creature.m_MotionId;
				body.SetAnim (m_MotionId);
			}
			body.SetTime(creature.m_MotionTime);	//モーションタイムをプレイヤークラスの値で更新
		}

		//フラッシュ
		float fCnt = m_FlashCount;
		// Any HP drop restarts the 0.1 s timer, and the filter is cleared once it runs out.
		if (m_Hp > creature.m_Hp)
		{
			body.SetFilterColor(Color.white);
			fCnt = 0.1f;
		}
		else if (fCnt > 0f)
		{
			fCnt -= Time.deltaTime;
			if (fCnt <= 0f)
			{
				fCnt = 0f;
				body.SetFilterColor(Color.clear);
			}
		}
		
		m_FlashCount	= fCnt;
		m_Hp			= creature.m_Hp;
	}
}
