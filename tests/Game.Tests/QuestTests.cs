using System;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class QuestTests
{
	// the player's PlayerData row as the NCMB stand-in's server holds it
	static JsonNode ServerPlayerData()
	{
		return Assert.Single(Play.ServerRows("PlayerData"));
	}

	// the sprite that a cepter's avatar draws is the first one of a motion
	static void AvatarStarts(int cepter, EvviTor.MotionId motion)
	{
		GameObject avatar = Play.Field<GameObject[]>(Play.Evvi().GetComponent<DuelDisplay>(), "m_CepterObjectList")[cepter].GetComponent<HanimasterObject>().m_AvatarObj;
		SpriteMesh sm = avatar.GetComponent<SpriteMesh>();
		// The motion's anim names its first form, and that form names its first sprite.
		int form = Play.Field<SpriteMesh.Anim[]>(sm, "m_Anim")[(int)motion].m_FormOffset;
		Assert.Equal(Play.Field<SpriteMesh.Form[]>(sm, "m_Form")[form].m_SpriteOffset * 4, avatar.GetComponent<MeshFilter>().sharedMesh.triangles[1]);
	}

	[Fact]
	public void QuestDuelEndsOnTheSavedRewardScreenThenTheUnlockedQuestsAreListedAndPlayable()
	{
		Play.Start();
		Play.SignUp("ハニオ");
		int exp0 = PlayerData.Instance.GetExp();
		int gp0 = PlayerData.Instance.GetGp();

		// the first quest duel, left to the AI, ends and the game goes back to the Quest scene
		Assert.True(Host.Run(12000, () => { Host.Click("EffectStartMessage(Clone)/OkButton"); return Host.SceneName == "Quest"; }) < 12000);
		Host.Run(120);
		Assert.True(Play.Screen("クエスト1"));
		Assert.True(Play.Screen("敗北"));
		int exp = PlayerData.Instance.GetExp();
		Assert.True(exp > exp0);
		// The panel shows the gain; for example, exp 10 before and 25 after gives "+ 15".
		Assert.Equal("+ " + (exp - exp0), Play.TextAt("PlayerPanel/NewExpText"));
		Assert.Equal("+ " + (PlayerData.Instance.GetGp() - gp0), Play.TextAt("GpPanel/NewGpText"));
		Assert.StartsWith("+ ", Play.TextAt("CardPanel/expupText"));
		Assert.Equal(exp.ToString(), ServerPlayerData()["exp"].ToString());
		Assert.Equal(exp.ToString(), Play.TextAt("HeaderPanel/ExpText"));

		// the reward screen closes onto the quest list: the first quest open, the later ones locked
		Assert.True(Host.Click("ExpPanel/NextButton"));
		Host.Run(60);
		Assert.Null(Host.Find("RewardPanel"));
		foreach (string name in new string[] { "はじまりの野原", "土笛の丘", "埴輪の森", "勾玉の川原", "大古墳の門" }) {
			Assert.True(Play.Screen(name));
		}
		Button[] plays = Array.ConvertAll(UnityEngine.Object.FindObjectsOfType<QuestItemController>(), q => q.transform.Find("PlayButton").GetComponent<Button>());
		Assert.Equal(5, plays.Length);
		// A new player can start only the first of the five quests.
		Assert.Single(plays, b => b.interactable);
		Assert.True(Host.Click("QuestItem(Clone)/PlayButton"));
		Assert.True(Host.Run(600, () => Host.SceneName == "Main") < 600);
		Assert.Equal("", Play.Errors());
	}

	[Fact]
	public void AWonQuestGivesTheFirstClearCardSavedThenItsBookMessageLeadsToTheBookAndTheNextQuestOpens()
	{
		Play.Start();
		Play.SignUp("ハニオ");
		// exp one short of level 2 (cepter_grade: 30), so the win levels up
		Assert.Equal(1, PlayerData.Instance.GetLevel());
		Assert.Equal(30, ResourceManager.Instance.GetCepterData(1, out _).GetNextExp());
		// This brings the total to exactly 29; for example, at 12 exp it adds 17.
		Assert.True(Play.Field<PlayerDataBase>(PlayerData.Instance, "m_d").AddExp(29 - PlayerData.Instance.GetExp(), -1));
		int exp0 = PlayerData.Instance.GetExp();
		int gp0 = PlayerData.Instance.GetGp();
		Assert.Equal("EffectWon(Clone)", Play.PlayDuel(true));
		// with the result the cepters turn to their end motions, from the first form: mine to joy, the enemy's to damage
		AvatarStarts(0, EvviTor.MotionId.Joy);
		AvatarStarts(1, EvviTor.MotionId.Damage);
		Assert.True(Host.Run(600, () => Host.SceneName == "Quest") < 600);
		Host.Run(120);
		Assert.True(Play.Screen("クエスト1"));
		Assert.True(Play.Screen("初勝利"));
		int exp = PlayerData.Instance.GetExp();
		int gp = PlayerData.Instance.GetGp();
		Assert.Equal("+ " + (exp - exp0), Play.TextAt("PlayerPanel/NewExpText"));
		Assert.Equal("+ " + (gp - gp0), Play.TextAt("GpPanel/NewGpText"));
		Assert.Equal(exp.ToString(), ServerPlayerData()["exp"].ToString());
		Assert.Equal(gp.ToString(), ServerPlayerData()["gp"].ToString());

		// the first-clear card (ハニワ槍兵)
		Assert.True(Host.Click("ExpPanel/NextButton"));
		Host.Run(60);
		Assert.Equal("ハニワ槍兵", Play.TextAt("CardPanel/RewardCardPanel/CardNameText"));
		// then the level-up (level 2: HP and attack up, saved) and its unlock, the daily quest
		Assert.True(Host.Click("CardPanel/NextButton"));
		Host.Run(60);
		Assert.Equal("レベル2", Play.TextAt("LevelUpPanel/LevelText"));
		// HP goes from 300 to 330 and attack from 10 to 11.
		Assert.Equal("300 330 10 11", string.Join(" ", Array.ConvertAll(new string[] { "HpText", "HpNewText", "AtkText", "AtkNewText" }, t => Play.TextAt("LevelUpPanel/" + t))));
		Assert.Equal("レベル2", Play.TextAt("HeaderPanel/LevelText"));
		Assert.Equal("2", ServerPlayerData()["lvl"].ToString());
		Assert.True(Host.Click("LevelUpPanel/NextButton"));
		Host.Run(60);
		Assert.NotNull(Host.Find("OpenPanel/NewQuestText"));
		Assert.Null(Host.Find("OpenPanel/UnlockCardText"));
		Assert.True(Play.Screen("今日の腕だめし"));
		// the quest's book message leads to the Book scene
		Assert.True(Host.Click("OpenPanel/NextButton"));
		Assert.True(Host.Run(600, () => Host.SceneName == "Book") < 600);
		Host.Run(60);
		Assert.True(Play.Screen("ハニワ槍兵を手に入れました"));
		Host.Click("MessageArea/OkButton");
		Host.Run(60);

		// the second quest and the daily quest are open now (six rows, nothing to scroll): a touch on each one's Play button starts it
		for (int i = 0; i < 3; i++) {
			Play.ToScene(SceneChanger.eScene.Quest);
			Button[] plays = Array.FindAll(Array.ConvertAll(UnityEngine.Object.FindObjectsOfType<QuestItemController>(), q => q.transform.Find("PlayButton").GetComponent<Button>()), b => b.interactable);
			Assert.Equal(3, plays.Length);
			string name = plays[i].transform.parent.Find("NameText").GetComponent<Text>().text;
			// A screen tap, not a button click, drives the Play button here.
			Play.Tap(plays[i].transform);
			Host.Touch();
			Assert.True(Host.Run(600, () => Host.SceneName == "Main") < 600, name);
			// The stage index counts from 0 and quest data from 1; index 0 is quest 1.
			Assert.Equal(name, ResourceManager.Instance.GetQuestData(PlayerData.Instance.GetCurrentStageIdx() + 1, out _).GetName());
		}
		Assert.Equal("", Play.Errors());
	}

	[Fact]
	public void TabsMoveBetweenTheMenuScenesUnderAHeaderOfNameLevelExpAndGp()
	{
		Play.Start();
		Play.SignUp("ハニオ");
		Play.ToScene(SceneChanger.eScene.Book);
		Assert.Equal("ハニオ", Play.TextAt("HeaderPanel/PlayerNameText"));
		Assert.Equal("レベル" + PlayerData.Instance.GetLevel(), Play.TextAt("HeaderPanel/LevelText"));
		Assert.Equal(PlayerData.Instance.GetExp().ToString(), Play.TextAt("HeaderPanel/ExpText"));
		Assert.Equal(PlayerData.Instance.GetGp().ToString(), Play.TextAt("HeaderPanel/GpText"));
		// a new player: Arena and Shop stay locked, the current tab is shown selected
		Assert.Null(Host.Find("TabPanel/DuelButton"));
		// A locked tab shows its disabled image in place of the button.
		Assert.NotNull(Host.Find("TabPanel/duel_disable"));
		Assert.Null(Host.Find("TabPanel/ShopButton"));
		Assert.NotNull(Host.Find("TabPanel/book_select"));
		// badges: the starter cards are NEW, the quests not yet cleared, the news unread
		Assert.NotNull(Host.Find("TabPanel/book_select/deck_new_a"));
		Assert.NotNull(Host.Find("TabPanel/SingleButton/boost"));
		Assert.NotNull(Host.Find("TabPanel/AnnounceButton/NewImage"));

		foreach (string[] hop in new string[][] {
			new string[] { "SingleButton", "Quest" }, new string[] { "AnnounceButton", "Announce" },
			new string[] { "PlayerButton", "Player" }, new string[] { "BookButton", "Book" } }) {
			Assert.True(Host.Click("TabPanel/" + hop[0]), hop[0]);
			Assert.True(Host.Run(600, () => Host.SceneName == hop[1]) < 600, hop[1]);
			Host.Run(60);
		}
		// Visiting Announce on the way cleared the unread mark.
		Assert.Null(Host.Find("TabPanel/AnnounceButton/NewImage"));
		// the arena opened: Arena and Shop tabs move too
		PlayerData.Instance.SetArena();
		Play.ToScene(SceneChanger.eScene.Quest);
		foreach (string[] hop in new string[][] { new string[] { "ShopButton", "Shop" }, new string[] { "DuelButton", "Arena" } }) {
			Assert.True(Host.Click("TabPanel/" + hop[0]), hop[0]);
			Assert.True(Host.Run(600, () => Host.SceneName == hop[1]) < 600, hop[1]);
			Host.Run(60);
		}
		Assert.Equal("", Play.Errors());
	}
}
