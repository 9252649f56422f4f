/*
 * Collects replays either from server records or from locally made ReplayData. m_read becomes true
 * on the first accepted Add and false again in Clear, and Count reports zero until then, while
 * GetList always returns the underlying list. Only the local path caps the list at five, dropping
 * the oldest entry.
 */
using System.Collections.Generic;
using UnityEngine;
using NCMB;

public class ReplayDataList
{
    // 読み込んでいない場合はIsValid()がfalseになる
    private bool m_read = false;
    private List<ReplayData> m_list = new List<ReplayData>();

    // constructor
    public ReplayDataList()
    {
    }

    public List<ReplayData> GetList()
    {
        return m_list;
    }

    public bool IsValid()
    {
        return m_read;
    }

    public int Count()
    {
        if (!IsValid())
        {
            return 0;
        }

        return m_list.Count;
    }

    public void Clear()
    {
        m_read = false;
        m_list.Clear();
    }

    // サーバの読み込み結果をリストに追加する
    public void Add(NCMB.NCMBObject obj)
    {
        // バージョンが一致するやつだけ読み込む
        string ver = mBaaSManager.GetString(obj, mBaaSAgent.Instance.m_keyVer);
        // A version mismatch returns before m_read is set, so a batch with no matching records
        // leaves the list invalid.
        if (ver != PhotonManager.Instance.GetReplayVersion())
        {
        	return;
        }

        // With no winner key the left player is taken as the winner, giving a Win result.
        bool leftWin = mBaaSManager.GetBool(obj, mBaaSAgent.Instance.m_keyLeftWin, true);
        
        DuelInfo aInfo = new DuelInfo();
        DuelInfo bInfo = new DuelInfo();
        // Both players share base key names, told apart by the l and r prefixes.
        aInfo.m_name = mBaaSManager.GetString(obj, "l" + mBaaSAgent.Instance.m_keyName);
        aInfo.m_rate = mBaaSManager.GetInt(obj, "l" + mBaaSAgent.Instance.m_keyRate, 0);
        aInfo.m_rank = mBaaSManager.GetInt(obj, "l" + mBaaSAgent.Instance.m_keyRank, 0);
        aInfo.m_lvl = mBaaSManager.GetInt(obj, "l" + mBaaSAgent.Instance.m_keyLvl, 1);
        bInfo.m_name = mBaaSManager.GetString(obj, "r" + mBaaSAgent.Instance.m_keyName);
        bInfo.m_rate = mBaaSManager.GetInt(obj, "r" + mBaaSAgent.Instance.m_keyRate, 0);
        bInfo.m_rank = mBaaSManager.GetInt(obj, "r" + mBaaSAgent.Instance.m_keyRank, 0);
        bInfo.m_lvl = mBaaSManager.GetInt(obj, "r" + mBaaSAgent.Instance.m_keyLvl, 1);


        // Base64文字列からバイト列に変換
        string ansi = mBaaSManager.GetString(obj, mBaaSAgent.Instance.m_keyData);
        // Text that is not valid Base64 makes FromBase64String throw here, before m_read is set or
        // anything is added.
        byte[] bytes = System.Convert.FromBase64String(ansi);


        m_read = true;
        m_list.Add(
            new ReplayData(
                aInfo,
                bInfo,
                bytes,
                leftWin ? PlayerData.eResult.Win : PlayerData.eResult.Lose,
                false,
                false
            )
        );
    }

    public void Add(ReplayData rd)
    {
        m_read = true;
        
        if (m_list.Count >= 5)
        {
        	m_list.RemoveAt(0);
        }

        m_list.Add(rd);
    }

}
