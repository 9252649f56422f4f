/*
 * Photon RPC bridge for network and AI duels. In other modes it destroys itself. Awake registers
 * it with PhotonManager, and Start allocates the incoming book and starts matchmaking. Each Send
 * method calls the matching RPC on other clients, and each RPC forwards what it receives to
 * PhotonManager. The book is sent as a header followed by one RPC per card. When the last card
 * arrives, the receiver stores the book, sends ready and sends its commands.
 */
using UnityEngine;

public class PMAgent : Photon.MonoBehaviour {
	private EvviTor m_clib;
	private EvviTor.PlayerBook m_book;
	private int m_cardCnt;

	void Awake() {
		if(GameMode.Instance.IsNet() || GameMode.Instance.IsAiDuel()) {
			m_clib = GameObject.Find("Main Camera").GetComponent<EvviTor>();
			PhotonManager.Instance.SetCuldLib(m_clib);
			PhotonManager.Instance.SetAgent(this);
			PhotonManager.Instance.SetWhitePanel(GameObject.Find("WhitePanel").GetComponent<WhitePanel>());
		} else {
			Destroy(gameObject);
		}
	}


	void Start() {
		InitBook();
		PhotonManager.Instance.StartMatchMake(true);
	}

	void Update () {

	}

	void OnDestroy() {
		PhotonManager.Instance.LeaveRoom();
		PhotonManager.Instance.SetWhitePanel(null);
	}

	public void SendSeed(uint seed) {
		// The uint is cast to int for the RPC and cast back on receipt, keeping its bits:
		// 4000000000 travels as -294967296.
		photonView.RPC("RPCSendSeed", PhotonTargets.Others, (int)seed);
	}

	[PunRPC]
	public void RPCSendSeed(int seed) {
		PhotonManager.Instance.SetSeed((uint)seed);
	}

	public void SendDuelInfo(DuelInfo info) {
		DataProtector dp = DataProtector.Instance;
		// Rate, rank and level go through DataProtector.Mask, and the receiver passes them on
		// unchanged.
		photonView.RPC("RPCSendDuelInfo", PhotonTargets.Others, info.m_name, dp.Mask(info.m_rate), dp.Mask(info.m_rank), dp.Mask(info.m_lvl), info.m_id);
	}

	[PunRPC]
	public void RPCSendDuelInfo(string name, int rate, int rank, int lvl, string id) {
		PhotonManager.Instance.SetDuelInfo(name, rate, rank, lvl, id);
	}

	private void InitBook() {
		PhotonManager.AllocateBook(ref m_book);
	}

	public void SendBook(ref EvviTor.PlayerBook book) {
		// Relies on Photon RPCs from one view arriving in order, so the header resets the count
		// before the cards arrive.
		photonView.RPC("RPCSendBookHeader", PhotonTargets.Others, book.m_CardNum);
		for(int i=0; i<book.m_CardNum; i++) {
			photonView.RPC("RPCSendCard", PhotonTargets.Others, book.m_CardList[i].m_BaseId, book.m_CardList[i].m_Level);
		}
	}

	[PunRPC]
	public void RPCSendBookHeader(int num) {
		m_book.m_CardNum = num;
		m_cardCnt = 0;
	}

	[PunRPC]
	public void RPCSendCard(short id, short level) {
		// m_cardCnt, reset by the header, is the write position in the allocated list.
		m_book.m_CardList[m_cardCnt].m_BaseId = id;
		m_book.m_CardList[m_cardCnt].m_Level = level;
		m_cardCnt ++;
		if(m_cardCnt >= m_book.m_CardNum) {
			PhotonManager.Instance.SetBook(ref m_book);
			SendReady();
			PhotonManager.Instance.SendCommands();
		}
	}

	private void SendReady() {
		photonView.RPC("RPCReady", PhotonTargets.Others);
	}

	[PunRPC]
	public void RPCReady() {
		PhotonManager.Instance.Ready();
	}

	public void SendWish(bool b) {
		photonView.RPC("RPCWish", PhotonTargets.Others, b);
	}

	[PunRPC]
	public void RPCWish(bool b) {
		PhotonManager.Instance.ReceiveWish(b);
	}

	public void Send(int time, int handPos, int route, int position) {
		photonView.RPC("RPCSend", PhotonTargets.Others, time, handPos, route, position);
	}

	[PunRPC]
	public void RPCSend(int time, int handPos, int route, int position) {
		PhotonManager.Instance.AddInput(new DuelInput(time, handPos, route, position));
	}

	public void SendTime(int time) {
		photonView.RPC("RPCTime", PhotonTargets.Others, time);
	}

	[PunRPC]
	public void RPCTime(int time) {
		PhotonManager.Instance.EnemyTime(time);
	}

	public void SendGameOver(DuelResult myResult, DuelResult enemyResult) {
		// The sender's own result goes first; the receiver's parameter order swaps the pair so
		// that it becomes the enemy result.
		photonView.RPC("RPCSendGameOver", PhotonTargets.Others, myResult.m_time, (int)myResult.m_result, enemyResult.m_time, (int)enemyResult.m_result);
	}

	[PunRPC]
	public void RPCSendGameOver(int enemyTime, int enemyResult, int myTime, int myResult) {
		PhotonManager.Instance.SetGameOver(myTime, (PlayerData.eResult)myResult, enemyTime, (PlayerData.eResult)enemyResult);
	}


}
