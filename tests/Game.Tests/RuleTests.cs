// The first-commit rules that the jobs rest on: the master-data loading rules, the saved player data read back,
// card level-up, the player's level by the grade table and the day change.
using System;
using System.IO;
using NCMB;
using UnityEngine;
using Xunit;

public class RuleTests
{
	// behind the device check, the tables loaded and the server time taken: PlayerData has its starting data
	static void Ready()
	{
		Play.Start();
		Play.BehindDeviceCheck();
		Assert.True(Host.Run(600, () => PlayerData.Instance.IsInitialized()) < 600);
	}

	static PlayerDataBase Base()
	{
		return Play.Field<PlayerDataBase>(PlayerData.Instance, "m_d");
	}

	// starts the game on a copy of the tables with some altered; answers whether ResourceManager is initialized
	static bool LoadsWith(params (string table, Func<string, string> alter)[] changes)
	{
		// The tables are copied to a unique temp folder, so the changes never touch the real
		// StreamingAssets.
		string assets = Path.Combine(Path.GetTempPath(), "haniworld-assets-" + Guid.NewGuid().ToString("N"));
		string src = Application.dataPath;
		Directory.CreateDirectory(Path.Combine(assets, "StreamingAssets"));
		foreach (string f in Directory.GetFiles(Path.Combine(src, "StreamingAssets"))) {
			File.Copy(f, Path.Combine(assets, "StreamingAssets", Path.GetFileName(f)));
		}
		foreach (var change in changes) {
			// Each table is read from "<table>New.bytes".
			string file = Path.Combine(assets, "StreamingAssets", change.table + "New.bytes");
			File.WriteAllText(file, change.alter(File.ReadAllText(file)));
		}
		// dataPath must be swapped before Start. The finally block puts it back, even when an
		// assert throws, so later tests read the real tables.
		Application.dataPath = assets;
		try {
			Play.Start();
			// The test relies on m_per reaching 1 when loading ends, whether it succeeded or not.
			// One more frame follows before IsInitialized is read.
			Assert.True(Host.Run(300, () => Play.Field<float>(ResourceManager.Instance, "m_per") >= 1f) < 300);
			Host.Run(1);
			return ResourceManager.Instance.IsInitialized();
		} finally {
			Application.dataPath = src;
			Directory.Delete(assets, true);
		}
	}

	static string Drop(string text, string line)
	{
		// The line must be present, so a Drop that removes nothing cannot let a test pass.
		Assert.Contains(line + "\n", text);
		return text.Replace(line + "\n", "");
	}

	[Fact]
	public void ABadMasterTableLeavesTheTablesUnloadedAndCommentRowsAreSkipped()
	{
		// Index 50 is card 50, after the header row at index 0. The first column, cmd, is empty on
		// data rows.
		string card50 = File.ReadAllLines(Path.Combine(Application.dataPath, "StreamingAssets", "cardNew.bytes"))[50];
		Assert.StartsWith(",50,", card50);
		// the card table must hold exactly the ids 1..50 in order
		Assert.False(LoadsWith(("card", t => Drop(t, card50))));
		// Changing id 2 to 102 breaks the 1..50 sequence.
		Assert.False(LoadsWith(("card", t => t.Replace("\n,2,", "\n,102,"))));
		// the grades must run 1, 2, 3 ... without a gap; a table without a needed column is refused
		Assert.False(LoadsWith(("cepter_grade", t => Drop(t, ",3,160,2,2,1,1,1"))));
		Assert.False(LoadsWith(("game_const", t => t.Replace("cmd,label,value", "cmd,label,val"))));
		// a commented row is skipped: a 51st card behind ";" and a grade row with a cmd
		Assert.True(LoadsWith(("card", t => t + ";" + card50.Replace(",50,", ",51,") + "\n"),
			("cepter_grade", t => t + "x,11,5000,5,5,5,5,5\n")));
		// The count is 10 grades: the "x,11" row has a cmd and is skipped.
		Assert.Equal(10, CepterCount());
	}

	static int CepterCount()
	{
		int n = 0;
		bool cheat;
		// Grades are numbered from 1; the count stops at the first grade with no data.
		while (ResourceManager.Instance.GetCepterData(n + 1, out cheat) != null) {
			n++;
		}
		return n;
	}

	[Fact]
	public void CardLevelUpCostsTheLevelTablesExpAndGpByRarityAndExpTradesForGp()
	{
		Ready();
		PlayerData pd = PlayerData.Instance;
		bool cheat, max, enough;
		Card n = pd.GetCard(1), r = pd.GetCard(6);
		Assert.Equal(1, n.GetLevel());
		Assert.Equal(0, pd.GetGp());
		// level 1 → 2 needs 20 exp and 100 GP × the rarity's factor (N 1, R 2)
		Assert.True(n.SetExp(19));
		Assert.False(pd.CanLevelUp(n, out cheat, out max, false, -1, out enough));
		Assert.False(enough);
		Assert.True(n.SetExp(25));
		Assert.False(pd.CanLevelUp(n, out cheat, out max, false, -1, out enough));
		Assert.True(enough);
		// After the level-up: 250 - 100 = 150 GP left, and 25 - 20 = 5 exp kept.
		Assert.True(Base().AddGp(250));
		Assert.True(pd.CanLevelUp(n, out cheat, out max, false, -1, out enough));
		Assert.True(pd.CardLevelUp(n));
		Assert.Equal(2, n.GetLevel());
		Assert.Equal(5, n.GetExp());
		Assert.Equal(150, pd.GetGp());
		// An R card at level 1 costs 100 × 2 = 200 GP; level 2 needs 40 exp.
		Assert.Equal(200, r.GetNextGp());
		Assert.Equal(40, n.GetNextExp());
		// at the card's max level no more
		Assert.True(n.SetLevel(10, false, false));
		Assert.True(n.SetExp(999));
		Assert.False(pd.CanLevelUp(n, out cheat, out max, true, -1, out enough));
		Assert.True(max);
		Assert.False(cheat);
		// exp traded for GP at 2 GP each
		int gp;
		Assert.True(pd.ChangeGp(n, out gp));
		// 999 exp × 2 = 1998 GP, and 150 + 1998 = 2148 in all.
		Assert.Equal(1998, gp);
		Assert.Equal(0, n.GetExp());
		Assert.Equal(2148, pd.GetGp());
		Assert.True(n.IsValid() && r.IsValid() && Base().IsValid());
	}

	[Fact]
	public void PlayerLevelAndNewCardsFollowTheGradeTable()
	{
		Ready();
		PlayerData pd = PlayerData.Instance;
		bool cheat, isNew;
		// grade 1 needs 30 exp in all, grade 2 80
		Assert.True(Base().AddExp(29, 0));
		Assert.False(pd.CheckLevelUp(out cheat));
		Assert.True(Base().AddExp(1, 0));
		Assert.True(pd.CheckLevelUp(out cheat));
		Assert.True(pd.LevelUp());
		Assert.Equal(2, pd.GetLevel());
		Assert.False(pd.CheckLevelUp(out cheat));
		// at grade 3 the cards of block 2 come unlocked
		Assert.True(Base().AddExp(50, 0));
		Assert.True(pd.CheckLevelUp(out cheat));
		Assert.True(pd.LevelUp());
		Assert.True(pd.CheckNewCard(out cheat));
		Assert.Contains(pd.GetUnlockCards(out cheat), c => c.GetId() == 9);
		Assert.DoesNotContain(pd.GetUnlockCards(out cheat), c => c.GetBlock() != 2);
		// a card got anew comes at the grade's level for its rarity (grade 5: R 2); one owned gains level × 10 × n exp
		while (pd.GetLevel() < 5) {
			Assert.True(pd.LevelUp());
		}
		Card r = pd.GetCard(16);
		Assert.True(r.Merge(pd.GetLevel(), 1, out isNew));
		Assert.True(isNew);
		Assert.Equal(2, r.GetLevel());
		// The owned card gains 3 × 10 × 2 = 60 exp.
		Assert.True(r.Merge(3, 2, out isNew));
		Assert.False(isNew);
		Assert.Equal(60, r.GetExp());
		// no level past 10, however much exp; exp stops at 999999
		while (pd.GetLevel() < 10) {
			Assert.True(pd.LevelUp());
		}
		// Two million exp is clamped at 999999.
		Assert.True(Base().AddExp(2000000, 0));
		Assert.Equal(999999, pd.GetExp());
		Assert.False(pd.CheckLevelUp(out cheat));
		Assert.False(cheat);
	}

	// what the player's data says: base values, then every card and every book
	static string Snapshot(PlayerData pd)
	{
		var sb = new System.Text.StringBuilder();
		// The flags are joined with no space between them, for example "TrueFalse".
		sb.Append(pd.GetGp() + " " + pd.GetGpB() + " " + pd.GetLevel() + " " + pd.GetExp() + " " + pd.GetCurrentBookNo() + " "
			+ pd.IsClearStage(0) + pd.IsClearStage(1) + " " + pd.HasItem(7) + pd.HasItem(8) + " " + pd.GetCreateDate().ToString("o") + "\n");
		foreach (Card c in pd.GetCards()) {
			sb.Append(c.GetId() + ":" + c.Unlocked() + "," + c.GetLevel() + "," + c.GetExp() + " ");
		}
		for (int i = 0; i < Const.BookMax; i++) {
			sb.Append("\n");
			for (int j = 0; j < Const.CardMaxInBook; j++) {
				sb.Append(pd.GetBook(i).GetId(j) + " ");
			}
		}
		return sb.ToString();
	}

	// the player's data saved as a new row on the NCMB stand-in's server and read back from there
	static NCMBObject SavedAndFetched(PlayerData pd)
	{
		bool cheat, done = false;
		NCMBObject obj = new NCMBObject("PlayerData");
		Assert.True(pd.Get(obj, out cheat));
		// done turns true only on a null error, so a failed save times out the wait and fails the
		// assert.
		obj.SaveAsync(e => { done = e == null; });
		Assert.True(Host.Run(300, () => done) < 300);
		NCMBObject back = new NCMBObject("PlayerData");
		// A fresh object is fetched by ObjectId, so the values really come from the server.
		back.ObjectId = obj.ObjectId;
		done = false;
		back.FetchAsync(e => { done = e == null; });
		Assert.True(Host.Run(300, () => done) < 300);
		return back;
	}

	[Fact]
	public void PlayerDataSavedToTheServerReadsBackEqual()
	{
		Ready();
		PlayerData pd = PlayerData.Instance;
		bool isNew;
		Assert.True(Base().AddGp(1234) && Base().AddGpB(300) && Base().AddExp(95, 0) && pd.LevelUp());
		Assert.True(Base().ClearStage() && Base().BuyItem(7) && pd.SetCurrentBook(1));
		Assert.True(pd.GetCard(1).SetExp(17) && pd.GetCard(16).Merge(pd.GetLevel(), 1, out isNew));
		Assert.True(pd.GetBook(1).SetId(7, 16, false));
		string saved = Snapshot(pd);

		NCMBObject back = SavedAndFetched(pd);

		// Reset first, so the equality after Set shows the restore came from the fetched row.
		pd.InitData(string.Empty);
		Assert.NotEqual(saved, Snapshot(pd));
		pd.Set(back);
		Assert.Equal(saved, Snapshot(pd));
		Assert.Equal(16, pd.GetBook(1).GetId(7));
		Assert.True(pd.GetCard(16).Unlocked());
		Assert.True(Base().IsValid());
		foreach (Card c in pd.GetCards()) {
			Assert.True(c.IsValid());
		}
		Assert.True(pd.GetBook(1).IsValid());
	}

	[Fact]
	public void TheFirstLogInOfADayResetsTheDailyQuestAndTheRetries()
	{
		Ready();
		PlayerData pd = PlayerData.Instance;
		bool first, newBlock;
		Assert.True(pd.SetLoginTime(out first, out newBlock));
		Assert.True(first);
		Assert.True(pd.UpdateLastLoginTime());
		Assert.True(pd.SetLoginTime(out first, out newBlock));
		Assert.False(first);

		// quest 1 and the daily quest (6) cleared, two retries, the last log-in on the day before (the day turns at 4:00)
		Assert.True(Base().ClearStage() && pd.SetCurrentStageIdx(5) && Base().ClearStage() && pd.IncQuestRetry() && pd.IncQuestRetry());
		DateTime day = SystemTimer.Instance.Now().ToUniversalTime().AddHours(-4).Date;
		NCMBObject obj = SavedAndFetched(pd);
		obj["loginTimeS"] = day.ToString("yyyy M d") + " 0 0 0 0 1";
		pd.Set(obj);
		Assert.True(pd.SetLoginTime(out first, out newBlock));
		Assert.False(first);
		Assert.True(pd.IsClearStage(5));
		// A minute earlier must count as a different day. The daily quest (6, index 5) and the
		// retries reset, while quest 1 stays cleared.
		obj["loginTimeS"] = day.AddMinutes(-1).ToString("yyyy M d H m") + " 0 0 1";
		pd.Set(obj);
		Assert.True(pd.SetLoginTime(out first, out newBlock));
		Assert.True(first);
		Assert.False(pd.IsClearStage(5));
		Assert.True(pd.IsClearStage(0));
		Assert.Equal(0, pd.GetQuestRetry());
		Assert.True(Base().IsValid());
	}
}
