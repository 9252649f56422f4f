using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ArenaTests
{
	// A new player plays the first quest duel to its end (the tutorial's OK pressed), passes the quest
	// reward and goes to the Arena scene by the tab bar.
	static void ToArena(string name = "テスト")
	{
		Play.Start();
		Play.SignUp(name);
		// Host.Run returns the frames it ran, so a count below the limit means the condition came
		// true. OK is clicked every frame until the tutorial gives way to the Quest scene.
		Assert.True(Host.Run(20000, () => { Host.Click("OkButton"); return Host.SceneName == "Quest"; }) < 20000);
		// The condition is always false, so all 600 frames run. Next and OK are clicked on each
		// frame to get through the reward screens.
		Host.Run(600, () => { Host.Click("NextButton"); Host.Click("MessageArea/OkButton"); return false; });
		Play.ToScene(SceneChanger.eScene.Arena);
	}

	static string State()
	{
		// Used as an assertion message. Lines starting with "[Log]" are left out so that only
		// warnings and errors follow the screen texts.
		return "pm " + PmPhase() + " mode " + GameMode.Instance.GetMode() + " scene " + Host.SceneName + " t " + Time.realtimeSinceStartup + " " + string.Join("|", Host.ScreenTexts()) + "\n" + string.Join("\n", Host.Log.FindAll(l => !l.StartsWith("[Log]")));
	}

	static string PmPhase()
	{
		return Play.Field<object>(PhotonManager.Instance, "m_phase").ToString();
	}

	static string RankClass(int month)
	{
		// Month 7, block 4 gives "Rank" + 1 + "0" + 4 = "Rank104", the same class that PutRank
		// writes for that month and block.
		return "Rank" + (month % 3) + "0" + PlayerData.Instance.GetRankBlock();
	}

	// goes to the duel by an arena button and waits there for the AI fallback duel to end and the Arena to return
	static void DuelAgainstAiFallback(string button, string mode)
	{
		Assert.True(Host.Click(button));
		Assert.True(Host.Run(600, () => Host.SceneName == "Main") < 600);
		// Photon: matchmaking finds no one, so the player's own room waits
		Assert.True(Host.Run(600, () => PmPhase() == "MatchMakeWait" && PhotonNetwork.inRoom) < 600);
		// A few frames so the waiting text is on screen before it is checked.
		Host.Run(10);
		Assert.True(Play.Screen("対戦相手を探しています"));
		// then the AI fallback duel, played to its result, and back to the Arena
		Assert.True(Host.Run(12000, () => GameMode.Instance.GetMode().ToString() == mode) < 12000, State());
		Assert.False(Play.Screen("対戦相手を探しています"));
		Assert.True(Host.Run(12000, () => Host.SceneName == "Arena") < 12000);
		// Lets the Arena draw its result before the callers read the screen.
		Host.Run(60);
	}

	[Fact]
	public void ArenaDuelFallsBackToTheAiAndShowsTheReward()
	{
		ToArena();
		// The normal power starts at 6, and the one duel below brings it to 5.
		Assert.Equal("6", Play.TextAt("panel_l/PowerText_n"));
		Assert.True(PhotonManager.Instance.IsConnected());

		DuelAgainstAiFallback("NormalButton", "AiDuel");
		Assert.True(Play.Screen("ノーマルアリーナAI対戦"));
		Assert.Equal("5", Play.TextAt("panel_l/PowerText_n"));
		Assert.Equal(5, PlayerData.Instance.GetNormalPower());
		Assert.Equal("", Play.Errors());
	}

	[Fact]
	public void RankingDuelSpendsPowerCountsRankingPointsAndSavesTheRankRow()
	{
		ToArena();
		Assert.Equal("3", Play.TextAt("panel_r/PowerText"));
		int rate = PlayerData.Instance.GetRate();
		int points = PlayerData.Instance.GetRankPoint();

		DuelAgainstAiFallback("RankingButton", "AiRankingDuel");
		Assert.True(Play.Screen("ランキングアリーナAI対戦"));
		// The ranking power shown as 3 at the start drops by one for the duel.
		Assert.Equal(2, PlayerData.Instance.GetPower());
		OldNewData od = PlayerData.Instance.GetOldNewData();
		// OldNewData keeps the points and rating from before the duel beside the points after it.
		Assert.Equal(points, od.m_oldRanking);
		Assert.Equal(PlayerData.Instance.GetRankPoint(), od.m_newRanking);
		Assert.Equal(rate, od.m_oldRating);

		// the Rank row of this month and block holds the player's points
		Host.Run(300);
		JsonNode row = Assert.Single(Play.ServerRows(RankClass(PlayerData.Instance.GetMonth())));
		Assert.Equal("テスト", (string)row["name"]);
		Assert.Equal(PlayerData.Instance.GetRankPoint(), (int)row["score"]);
		Assert.Equal(PlayerData.Instance.GetRate(), (int)row["rate"]);
		Assert.Equal("", Play.Errors());
	}

	[Fact]
	public void RankingDuelWithNoPowerLeftAsksToSpendATicketAndStartsOnlyOnConfirmation()
	{
		ToArena();
		// The ranking power starts at 3, so three calls empty it, and each of them must succeed.
		for (int i = 0; i < 3; i++) {
			Assert.True(PlayerData.Instance.UsePower());
		}
		// no power and no ticket: the button does nothing
		Assert.True(Host.Click("RankingButton"));
		Host.Run(120);
		// No confirmation dialog was opened.
		Assert.Null(Host.Find("MessageArea/OkButton"));
		Assert.Equal("Arena", Host.SceneName);
		// one ticket (as the shop credits it): asked first; cancel keeps it, OK spends it and match-making starts
		Assert.True(PlayerData.Instance.GetItem(-1, 2, 1, false, out _));
		Host.Run(30);
		// The ticket alone does not refill the power; it is spent only after the player confirms.
		Assert.Equal("0", Play.TextAt("panel_r/PowerText"));
		Assert.True(Host.Click("RankingButton"));
		Host.Run(30);
		Assert.True(Play.Screen("回復薬を使用してパワーを回復しますか？"));
		Assert.True(Host.Click("MessageArea/CancelButton"));
		Host.Run(120);
		Assert.Equal(1, PlayerData.Instance.GetTicket());
		Assert.Equal("Arena", Host.SceneName);
		Assert.True(Host.Click("RankingButton"));
		Host.Run(30);
		// Match-making starts only after this OK, which spends the ticket.
		Assert.True(Host.Click("MessageArea/OkButton"));
		Assert.True(Host.Run(600, () => Host.SceneName == "Main") < 600);
		Assert.True(Host.Run(600, () => PmPhase() == "MatchMakeWait" && PhotonNetwork.inRoom) < 600);
		Assert.Equal(GameMode.eMode.RankingDuel, GameMode.Instance.GetMode());
		// the ticket refilled the power (the duel, once it starts, spends one as in the power path)
		Assert.Equal(0, PlayerData.Instance.GetTicket());
		// The refill gives the full 3. The duel has not started yet, so none has been spent.
		Assert.Equal(3, PlayerData.Instance.GetPower());
		Assert.Equal("", Play.Errors());
	}

	static object Call(object o, string method, params object[] args)
	{
		// Reaches non-public instance methods too. A misspelt name makes GetMethod return null and
		// the call throw. Exceptions from the method arrive wrapped in a
		// TargetInvocationException.
		return o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(o, args);
	}

	// Two players in one room. The Photon stand-in has no second client, so this player is the room's owner (A)
	// and the second player's (B's) messages arrive as the server would deliver them: the join notice, then
	// B's RPCs on PMAgent's handlers; what A sends goes out through the same calls (to no one here).
	[Fact]
	public void OnlineDuelExchangesSetupAndInputsAndAgreesOnTheResult()
	{
		ToArena("エー");
		Assert.True(Host.Click("RankingButton"));
		Assert.True(Host.Run(1200, () => PmPhase() == "MatchMakeWait" && PhotonNetwork.inRoom) < 1200);
		PhotonManager pm = PhotonManager.Instance;
		PMAgent agent = UnityEngine.Object.FindObjectOfType<PMAgent>();

		// B joins: the room closes, A sends its seed, its player and its book
		object b = Activator.CreateInstance(typeof(PhotonPlayer), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { 2, false }, null);
		Call(pm, "OnPhotonPlayerConnected", b);
		// With two players in, the room is closed so that no third can join.
		Assert.False(PhotonNetwork.room.IsOpen);
		Assert.Equal("Ready", PmPhase());
		Assert.NotEqual(0u, Play.Field<uint>(pm, "m_seed"));
		Assert.Equal("エー", Play.Field<DuelInfo>(pm, "m_myInfo").m_name);

		// B's player and book (the same cards as A's), then B has A's book: ready; A wishes to play, B too
		EvviTor.PlayerBook book = Play.Field<EvviTor.PlayerBook>(pm, "m_myBook");
		agent.RPCSendDuelInfo("ビー", 100, 0, 1, "rival-user-id");
		// The card count goes first, then each card in book order, one RPC each. The count has to
		// match the cards that follow.
		agent.RPCSendBookHeader(book.m_CardNum);
		for (int i = 0; i < book.m_CardNum; i++) {
			agent.RPCSendCard(book.m_CardList[i].m_BaseId, book.m_CardList[i].m_Level);
		}
		agent.RPCReady();
		Assert.True(Host.Run(60, () => PmPhase() == "Wish") < 60);
		agent.RPCWish(true);
		Assert.True(Host.Run(600, () => PmPhase() == "Play") < 600);
		Assert.True(Play.Screen("ビー"));
		// The power is spent when play starts: 3 becomes 2.
		Assert.Equal(2, PlayerData.Instance.GetPower());

		// inputs both ways: B plays a card at a frame to come; A's own plays (its debug AI toggle) are sent as they are made
		Host.Run(600);
		EvviTor.World w = Play.World();
		// FindIndex gives -1 when B's hand holds no such card, and the unit check below then fails
		// with the index in its message.
		int hand = Array.FindIndex(w.m_Cepter[1].m_Hand, h => h.m_BaseId <= 30);	// a creature card
		// Scheduled 30 frames past A's current time, so the card lands inside the following
		// 120-frame run.
		agent.RPCSend(w.m_Time + 30, hand, 0, 0);
		Host.Run(120);
		w = Play.World();
		Assert.True(w.m_Cepter[1].m_CreatureNum[0] > 0, "B's creature " + hand + " " + w.m_Time + " mana " + w.m_Cepter[1].m_Mana);
		// A's debug AI plays A's side for the rest of the duel so that it reaches its end.
		UnityEngine.Object.FindObjectOfType<DuelDisplay>().m_AiToggle[0].GetComponent<Toggle>().isOn = true;

		// A's engine ends: A sends its result and waits for B's; B answers with its own and the echo of A's
		Assert.True(Host.Run(12000, () => Play.Field<object>(pm, "m_gameOverPhase").ToString() == "MyResult") < 12000, State());
		DuelResult mine = Play.Field<DuelResult>(pm, "m_myResult");
		Assert.Equal(PlayerData.eResult.Win, mine.m_result);
		// B's time and Lose, then A's own time and Win echoed back. The echo has to match
		// m_myResult for both sides to agree.
		agent.RPCSendGameOver(mine.m_time, (int)PlayerData.eResult.Lose, mine.m_time, (int)PlayerData.eResult.Win);
		Assert.True(Host.Run(1200, () => Host.SceneName == "Arena") < 1200, State());
		Host.Run(60);
		Assert.True(Play.Screen("ランキングアリーナ"));
		Assert.True(Play.Screen("勝利"));

		// the won replay is uploaded for the block, A (the owner) on the left
		Host.Run(300);
		// Block 4 gives "Replay04".
		JsonNode replay = Assert.Single(Play.ServerRows(string.Format("Replay{0:00}", PlayerData.Instance.GetRankBlock())));
		Assert.Equal("エー", (string)replay["lname"]);
		Assert.Equal("ビー", (string)replay["rname"]);
		Assert.True((bool)replay["leftWin"]);
		Assert.True(Play.Errors() == "", Play.Errors());
	}

	static void PutRank(int month, int block, string name, int score)
	{
		// Month 7, block 4 gives "Rank104". The rate is 100 + score, for example 600 for 500
		// points.
		NCMB.Internal.NCMBServer.PutAdminObject(string.Format("Rank{0}{1:00}", month % 3, block), null, new Dictionary<string, object> {
			{ "name", name }, { "score", score }, { "lvl", 3 }, { "rate", 100 + score }, { "id", "id-" + name } });
	}

	[Fact]
	public void RankingListCountsMyRankAndShowsTheTopOfEachBlockAndSeason()
	{
		ToArena();
		int block = PlayerData.Instance.GetRankBlock();
		int month = PlayerData.Instance.GetMonth();
		// January's last season is December.
		int last = month == 1 ? 12 : month - 1;
		PutRank(month, block, "ツヨイ", 500);
		PutRank(month, block, "ソコソコ", 300);
		PutRank(month, block + 1, "ウエノヒト", 900);
		PutRank(last, block, "センパイ", 700);

		Assert.True(Host.Click("arena_footer/ranking_Button"));
		Assert.True(Host.Run(600, () => Play.Screen("ツヨイ")) < 600);
		// the blocks by their class names, mine (this season) with my rank counted on the server: two have more points
		Assert.Equal(ResourceManager.Instance.GetRankingData(block, out bool cheat).GetShortName(), Play.TextAt("Rank" + (10 - block) + "/Rank" + (10 - block) + "Button/Text"));
		// Counted on the server: ツヨイ (500) and ソコソコ (300) are ahead of the new player, so the rank
		// is 3.
		Assert.Equal(3, PlayerData.Instance.GetRank());
		Assert.Equal("3位", Play.TextAt("RankHeaderPanel/RankText"));
		List<string> texts = Host.ScreenTexts();
		Assert.True(texts.IndexOf("ツヨイ") < texts.IndexOf("ソコソコ"));
		Assert.False(Play.Screen("センパイ"));

		// last season of the same block, then another block
		Assert.True(Host.Run(600, () => Host.Click("RankHeaderPanel/MonthChangeButton")) < 600, State());
		Assert.True(Host.Run(600, () => Play.Screen("センパイ")) < 600);
		Assert.False(Play.Screen("ツヨイ"));
		Assert.True(Play.Screen("今シーズンへ"));
		Assert.True(Host.Run(600, () => Host.Click("RankHeaderPanel/MonthChangeButton")) < 600, State());
		Assert.True(Host.Run(600, () => Play.Screen("ツヨイ")) < 600);
		// 9 - block is the button of block + 1, which holds ウエノヒト.
		Assert.True(Host.Run(600, () => Host.Click("Rank" + (9 - block) + "/Rank" + (9 - block) + "Button")) < 600);
		Assert.True(Host.Run(600, () => Play.Screen("ウエノヒト")) < 600);
		Assert.False(Play.Screen("ツヨイ"));
		Assert.True(Play.Errors() == "", Play.Errors());
	}

	[Fact]
	public void ReplaysOfABlockAndMyOwnAreListedAndOnePlaysBackToItsEnd()
	{
		ToArena();
		DuelAgainstAiFallback("NormalButton", "AiDuel");
		// Clicks through the result screens; all 600 frames run.
		Host.Run(600, () => { Host.Click("NextButton"); Host.Click("MessageArea/OkButton"); return false; });
		List<ReplayData> mine = ResourceManager.Instance.GetMyReplayList().GetList();
		Assert.Single(mine);
		// The player's own replay bytes, base64-encoded and stamped with the game's replay
		// version, are stored as a block replay under other names.
		NCMB.Internal.NCMBServer.PutAdminObject(string.Format("Replay{0:00}", PlayerData.Instance.GetRankBlock()), null, new Dictionary<string, object> {
			{ "ver", PhotonManager.Instance.GetReplayVersion() }, { "leftWin", true }, { "data", Convert.ToBase64String(mine[0].GetData()) },
			{ "lname", "ヒダリ" }, { "lrate", 100 }, { "lrank", 10 }, { "llvl", 2 },
			{ "rname", "ミギ" }, { "rrate", 90 }, { "rrank", 5 }, { "rlvl", 1 } });

		// the replays of my block from the server: one played back to its end, then back to the block's replays
		Assert.True(Host.Run(600, () => Host.Click("arena_footer/ReplayButton")) < 600);
		Assert.True(Host.Run(600, () => Play.Screen("ヒダリ") && Play.Screen("ミギ")) < 600, State());
		// Whichever of the two paths exists is clicked.
		Assert.True(Host.Run(60, () => Host.Click("ReplayItem(Clone)/PlayButton") || Host.Click("PlayButton")) < 60);
		Assert.True(Host.Run(600, () => Host.SceneName == "Main") < 600);
		Assert.True(GameMode.Instance.IsReplay());
		bool ended = false;
		Assert.True(Host.Run(20000, () => {
			EvviTor ev = Play.Evvi();
			// Accumulated with |=, because the game-over state may last only a few frames before
			// the scene changes.
			ended |= ev != null && ev.IsGameOver();
			return Host.SceneName == "Arena";
		}) < 20000, State());
		Assert.True(ended);
		Host.Run(60);
		Assert.True(Play.Screen("ヒダリ") && Play.Screen("ミギ"), State());
		// then my own
		Assert.True(Host.Run(600, () => Host.Click("GameObject/ReplayButton")) < 600);
		Assert.True(Host.Run(600, () => Play.Screen("テスト") && !Play.Screen("ヒダリ")) < 600, State());
		Assert.True(Play.Errors() == "", Play.Errors());
	}
}
