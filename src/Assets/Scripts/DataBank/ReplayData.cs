/*
 * Holds one stored replay: both duelists' info, the raw replay bytes, the result, and flags for
 * whether it is the player's own replay and whether sides are swapped. The win accessors read the
 * result from the left side's view.
 */
using UnityEngine;

// リプレイデータ
public class ReplayData
{
	private DuelInfo	m_left;
	private DuelInfo	m_right;
	private byte[]		m_data;
	private PlayerData.eResult	m_result;
	private bool		m_mine;
	private bool		m_reverse;

	public ReplayData(DuelInfo left,DuelInfo right,byte[] data,PlayerData.eResult res,bool mine,bool rev)
	{
		m_left=left;
		m_right=right;
		m_data=data;
		m_result=res;
		m_mine=mine;
		m_reverse=rev;
	}

	public DuelInfo GetLeft()
	{
		return(m_left);
	}

	public DuelInfo GetRight()
	{
		return(m_right);
	}

	public byte[] GetData()
	{
		return(m_data);
	}

	public PlayerData.eResult GetResult()
	{
		return(m_result);
	}

	public bool IsLeftWin()
	{
		// Win means the left side won and Lose means the right side won; any other result makes
		// both accessors false.
		return(m_result==PlayerData.eResult.Win);
	}

	public bool IsRightWin()
	{
		return(m_result==PlayerData.eResult.Lose);
	}

	public bool IsMine()
	{
		return(m_mine);
	}

	public bool IsRight()
	{
		// True only for the player's own replay with sides reversed.
		return(m_mine && m_reverse);
	}
}
