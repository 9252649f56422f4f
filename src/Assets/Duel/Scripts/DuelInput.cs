/*
 * Holds one input record as four public integers (time, hand position, route and position), filled
 * by the constructor.
 */
using UnityEngine;

/// <summary>
/// 入力データ
/// </summary>
public class DuelInput{
	public int m_time;
	public int m_handPos;
	public int m_route;
	public int m_position;

	/// <summary>
	/// コンストラクタ
	/// </summary>
	public DuelInput(int time, int handPos, int route, int position){
		m_time = time;
		m_handPos = handPos;
		m_route = route;
		m_position = position;
	}
}
