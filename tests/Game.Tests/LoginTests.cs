using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;
using NCMB.Internal;
using UnityEngine;
using Xunit;

public class LoginTests
{
	const string MaintenanceId = "MtMvgqNDNbn7dL0N";

	static void PutMaintenance(params object[] keyValues)
	{
		var fields = new Dictionary<string, object>();
		// Arguments come in key/value pairs. An odd count throws when the missing value is read.
		for (int i = 0; i < keyValues.Length; i += 2) {
			fields[(string)keyValues[i]] = keyValues[i + 1];
		}
		// Every call writes to the one Maintenance object that has this id.
		NCMBServer.PutAdminObject("Maintenance", MaintenanceId, fields);
	}

	[Fact]
	public void MaintenanceStopsTheLogInAndIsCheckedAgainInMenuScenes()
	{
		// the server time is taken; a maintenance under way shows its message and OK quits
		Play.ServerClock(new DateTime(2030, 6, 10, 12, 0, 0));
		Play.Start();
		// The maintenance date lies before the server time, so the maintenance is under way.
		PutMaintenance("mainte", 1, "date", new DateTime(2030, 6, 10, 2, 0, 0, DateTimeKind.Utc));
		Login login = Play.BehindDeviceCheck();
		Assert.True(Host.Run(600, () => Play.Phase(login) == "Maintenance") < 600);
		Assert.True(SystemTimer.Instance.IsReady());
		// The game's clock follows the server's to within a minute.
		Assert.True(Math.Abs((SystemTimer.Instance.Now() - new DateTime(2030, 6, 10, 12, 0, 0)).TotalMinutes) < 1);
		Assert.True(Play.Screen("現在、メンテナンスを行っています"));
		Host.Click("MessageArea/OkButton");
		Host.Run(60);
		Assert.True(Host.IsQuit);

		// no maintenance: log-in goes on; a maintenance set later is found in a menu scene, after a lost
		// connection there that the player retried
		Play.Start();
		Play.SignUp();
		Application.internetReachability = NetworkReachability.NotReachable;
		Play.ToScene(SceneChanger.eScene.Quest);
		Assert.True(Play.Screen("通信環境を整えてください"));
		// The network comes back before the retry, and Cancel is the retry button here.
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		Host.Click("MessageArea/CancelButton");
		PutMaintenance("mainte", 1, "date", new DateTime(2030, 6, 10, 2, 0, 0, DateTimeKind.Utc));
		// The result of Run is not asserted; the next line checks the message.
		Host.Run(600, () => Play.Screen("メンテナンスが始まります"));
		Assert.True(Play.Screen("メンテナンスが始まります"));
		Host.Click("MessageArea/OkButton");
		Host.Run(60);
		Assert.True(Host.IsQuit);
	}

	[Fact]
	public void ANewerRequiredVersionOrAComingMaintenanceDecideTheLogIn()
	{
		Play.ServerClock(new DateTime(2030, 6, 10, 12, 0, 0));
		// a newer version required since verDate: the update message with the store link, OK quits
		Play.Start();
		// A verDate of 1 June, before the server's 10 June, makes ver2 required now.
		PutMaintenance("verDate", new DateTime(2030, 6, 1, 0, 0, 0, DateTimeKind.Utc), "ver1", "1.0.0", "ver2", "1.0.1");
		Login login = Play.BehindDeviceCheck();
		Assert.True(Host.Run(600, () => Play.Phase(login) == "Maintenance") < 600);
		Assert.True(Play.Screen("アプリの最新バージョンが公開されました"));
		Host.Click("MessageArea/OkButton");
		Host.Run(60);
		Assert.True(Host.IsQuit);

		// the newer version only from a later verDate, and a maintenance still to come: log-in goes on
		Play.Start();
		// A verDate of 1 July is still ahead, so 1.0.0 is accepted.
		PutMaintenance("verDate", new DateTime(2030, 7, 1, 0, 0, 0, DateTimeKind.Utc), "ver1", "1.0.0", "ver2", "1.0.1");
		// 11 June is after the server time, so this maintenance has not begun.
		PutMaintenance("mainte", 1, "date", new DateTime(2030, 6, 11, 0, 0, 0, DateTimeKind.Utc));
		login = Play.BehindDeviceCheck();
		Assert.True(Host.Run(600, () => Play.Phase(login) == "InitLogin") < 600);
		Assert.False(Play.Screen("メンテナンス"));
	}

	[Fact]
	public void WithNoNetworkRetryTriesAgainAndAbortQuits()
	{
		foreach (bool retry in new[] { true, false }) {
			Play.Start();
			Application.internetReachability = NetworkReachability.NotReachable;
			Login login = Play.BehindDeviceCheck();
			Host.Run(60);
			Assert.True(Play.Screen("サーバーとの通信ができません"));
			Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			// Cancel retries and OK quits.
			Host.Click(retry ? "MessageArea/CancelButton" : "MessageArea/OkButton");
			Host.Run(600, () => Play.Phase(login) == "InitLogin");
			Assert.Equal(retry, Play.Phase(login) == "InitLogin");
			Assert.Equal(!retry, Host.IsQuit);
		}
	}

	[Fact]
	public void WhenTheServerFailsTheLogInTriesAgain()
	{
		// the server fails every request while a file stands where its folder should be (its data can't be written)
		string down = typeof(LoginTests).Assembly.Location;

		// the time can't be taken: the retry message; retried once the server answers, log-in goes on
		Play.Start();
		string up = NCMBServer.Folder;
		NCMBServer.Folder = down;
		Login login = Play.BehindDeviceCheck();
		Assert.True(Host.Run(600, () => Play.Phase(login) == "TimerError") < 600);
		Assert.True(Play.Screen("サーバーと通信できません"));
		// Restored before the retry, so the retry reaches a working server.
		NCMBServer.Folder = up;
		Host.Click("MessageArea/CancelButton");
		Assert.True(Host.Run(600, () => Play.Phase(login) == "CheckMaintenance") < 600);
		Assert.False(Host.IsQuit);

		// one failed query of the maintenance or the log-in setup is asked again with no message
		foreach (string phase in new[] { "WaitMaintenance", "WaitLogin" }) {
			Assert.True(Host.Run(600, () => Play.Phase(login) == phase) < 600);
			NCMBServer.Folder = down;
			// Runs until the phase leaves the wait after one failure, then restores the server.
			Host.Run(600, () => Play.Phase(login) != phase);
			NCMBServer.Folder = up;
			// The failed query goes back to the phase that asks it again.
			Assert.Equal(phase == "WaitLogin" ? "InitLogin" : "CheckMaintenance", Play.Phase(login));
			Assert.False(Play.Screen("エラー"));
		}

		// the third failure in a row shows the error
		Play.Start();
		login = Play.BehindDeviceCheck();
		Assert.True(Host.Run(600, () => Play.Phase(login) == "WaitMaintenance") < 600);
		NCMBServer.Folder = down;
		// The server stays down, so the failures repeat until the third one shows the error.
		Assert.True(Host.Run(600, () => Play.Phase(login) == "MaintenanceError") < 600);
		Assert.True(Play.Screen("システムエラーが発生しました"));
	}

	[Fact]
	public void NewPlayerSignsUpAndTheFirstQuestDuelStarts()
	{
		Play.Start();
		Login login = Play.BehindChecks();
		Assert.True(Host.Run(600, () => Play.Phase(login) == "Announce") < 600);
		Assert.True(Play.Screen("無料で最後まで遊べます"));
		Host.Click("MessageArea/OkButton");
		Assert.True(Host.Run(600, () => Host.Find("InputNamePanel") != null) < 600);

		// an empty name is not taken
		Host.Type("InputNamePanel/NameInputField", "  ");
		Host.Click("InputNamePanel/OkButton");
		Host.Run(60);
		Assert.Equal("InputName", Play.Phase(login));
		Assert.NotNull(Host.Find("InputNamePanel"));

		Host.Type("InputNamePanel/NameInputField", "ハニオ");
		Host.Click("InputNamePanel/OkButton");
		// today's login bonus, then the present
		Assert.True(Host.Run(600, () => Host.Find("PresentPanel") != null) < 600);
		Assert.True(Play.Screen("ログインボーナス"));
		Host.Click("PresentPanel/OkButton");
		Assert.True(Play.Screen("サービス開始記念のGPです"));
		Host.Click("PresentPanel/OkButton");
		Assert.True(Host.Run(600, () => Host.SceneName == "Main") < 600);
		Host.Run(60);

		// the first quest duel
		Assert.Equal(GameMode.eMode.Single, GameMode.Instance.GetMode());
		Assert.Equal(0, PlayerData.Instance.GetCurrentStageIdx());

		// the player: name, GP from the bonus and the present, the news with NEW, the starter books
		PlayerData pd = PlayerData.Instance;
		Assert.Equal("ハニオ", pd.GetDisplayName());
		// 200 GP from the login bonus and the present together.
		Assert.Equal(200, pd.GetGp());
		Assert.Equal(3, ResourceManager.Instance.GetNewsList().Count);
		Assert.True(pd.HasNewAnnounce());
		bool cheat;
		BookData begin = ResourceManager.Instance.GetBookData("book_begin", out cheat);
		for (int b = 0; b < 3; b++) {
			for (int i = 0; i < begin.Count(); i++) {
				Assert.Equal(begin.GetCard(i).m_id, pd.GetBook(b).GetId(i));
			}
		}

		// on the server: the user and its PlayerData row, saved as the player holds it
		JsonObject user = (JsonObject)Assert.Single(Play.ServerRows("user"));
		JsonObject row = (JsonObject)Assert.Single(Play.ServerRows("PlayerData"));
		Assert.Equal("ハニオ", (string)user["displayname"]);
		Assert.Equal((string)row["objectId"], (string)user["playerData"]);
		Assert.Equal((string)user["objectId"], (string)row["id"]);
		Assert.Equal("ハニオ", (string)row["displayname"]);
		Assert.Equal(200, (int)row["gp"]);
		Assert.Equal(pd.GetJsonString(pd.GetBook(0)), (string)row["book1"]);
		Assert.Equal(pd.GetJsonString(pd.GetBook(2)), (string)row["book3"]);

		// Preferences: the user's name and password kept, the log-in enabled
		Assert.Equal((string)user["userName"], Preferences.Instance.GetName());
		Assert.Equal(Preferences.Instance.GetSignIn(), (string)row["memory"]);
		Assert.Equal(1, PlayerPrefs.GetInt("PrefsEnable", 0));
		Assert.Equal("", Play.Errors());
	}

	[Fact]
	public void ReturningPlayerLogsInTheNextDayToTheSavedScene()
	{
		Play.ServerClock(new DateTime(2030, 6, 9, 12, 0, 0));
		string dir = Play.Start();
		Play.SignUp("ハニオ");
		// the news read (saved on leaving), then read again on the way to the player info: nothing but the
		// scene has changed, and it is saved on leaving the news
		Play.ToScene(SceneChanger.eScene.Announce);
		Play.ToScene(SceneChanger.eScene.Quest);
		Play.ToScene(SceneChanger.eScene.Announce);
		Play.ToScene(SceneChanger.eScene.Player);
		// Waits until no request is running, so every save has reached the server.
		Assert.True(Host.Run(600, () => !mBaaSAgent.Instance.IsExecuting()) < 600);
		Assert.Equal(200, PlayerData.Instance.GetGp());

		// the next day: ranking exp doubled by the admin
		NCMBServer.PutAdminObject("Exp6", null, new Dictionary<string, object> { { "day", 10 }, { "times", 2 } });
		Play.ServerClock(new DateTime(2030, 6, 10, 12, 0, 0));
		Play.Start(dir);
		Play.BehindChecks();
		var seen = new List<string>();
		Play.LogInToTheGame(seen);

		Assert.Equal("Player", Host.SceneName);
		PlayerData pd = PlayerData.Instance;
		Assert.Equal("ハニオ", pd.GetDisplayName());
		Assert.Contains("ログインボーナス", seen);
		Assert.DoesNotContain("サービス開始記念のGPです", seen);
		// The day's login bonus adds 100: 200 becomes 300.
		Assert.Equal(300, pd.GetGp());
		Assert.Equal(2, pd.GetRankingExp());
		Assert.Equal(1, pd.GetRank());
		Assert.Equal(3, ResourceManager.Instance.GetNewsList().Count);
		Assert.False(pd.HasNewAnnounce());

		// saved, and the day's backup (PlayerData{day%5}) written
		Assert.Equal(300, (int)Assert.Single(Play.ServerRows("PlayerData"))["gp"]);
		// The backup row for day 10: 10 % 5 = 0, so PlayerData0.
		JsonObject backup = (JsonObject)Assert.Single(Play.ServerRows("PlayerData0"));
		Assert.Equal("ハニオ", (string)backup["displayname"]);
		Assert.Equal("", Play.Errors());
	}

	[Fact]
	public void AtTheDailyResetTheGameLogsInAgainAndClearsTheRanking()
	{
		// a new player shortly before the reset (04:00 JST), still on the 9th
		Play.ServerClock(new DateTime(2030, 6, 10, 3, 59, 0));
		Play.Start();
		Play.SignUp();
		Assert.Equal(9, PlayerData.Instance.GetDay());
		Assert.Equal(200, PlayerData.Instance.GetGp());
		Assert.False(PlayerData.Instance.IsClearedRanking());

		// the player stays in the menu (the player info) past the reset; the game checks every 600 s and from
		// 04:00 + PlayerNo%15 minutes on clears the ranking and logs in again (the server's clock runs with the game's)
		Play.ToScene(SceneChanger.eScene.Player);
		Assert.True(Host.Run(75000, () => GameMode.Instance.GetQuit() == GameMode.eQuit.Login) < 75000);
		Assert.True(Play.Screen("データ更新のため再接続します"));
		Assert.True(PlayerData.Instance.IsClearedRanking());
		Host.Click("MessageArea/OkButton");
		Assert.True(Host.Run(600, () => Host.SceneName == "Login") < 600);
		Host.Run(3);
		Play.BehindChecks();
		var seen = new List<string>();
		Play.LogInToTheGame(seen);
		Assert.Equal(PlayerData.Instance.GetScene().ToString(), Host.SceneName);
		Assert.Equal(10, PlayerData.Instance.GetDay());
		Assert.Contains("ログインボーナス", seen);
		Assert.Equal(300, PlayerData.Instance.GetGp());
		// the next check (600 s on) finds the same day: no second re-login
		Assert.Equal(37000, Host.Run(37000, () => GameMode.Instance.GetQuit() == GameMode.eQuit.Login));
		Assert.Equal("", Play.Errors());
	}

	[Fact]
	public void LinksAreUsableAgainOnTheWayBackAndANightAwayEndsInTheDayChange()
	{
		Play.ServerClock(new DateTime(2030, 6, 10, 3, 50, 0));
		Play.Start();
		Play.SignUp();
		Play.ToScene(SceneChanger.eScene.Player);
		Assert.True(Host.Click("PlayerPanel/SettingButton"));
		Host.Run(10);
		// each link leaves for the browser; back in the game it can be pressed again
		foreach (string link in new[] { "HomeButton", "HomeButton", "HelpButton", "HelpButton" }) {
			Assert.True(Host.Click("SettingPanel/" + link));
			Host.Run(30);
		}
		Assert.Equal(2, Host.Log.FindAll(l => l == "[Log] Application.OpenURL: https://www.game.example/").Count);
		Assert.Equal(2, Host.Log.FindAll(l => l == "[Log] Application.OpenURL: https://www.game.example/help/").Count);

		// away from 03:50 to 04:30: the time is taken again on the way back, and the new day logs in again
		Host.Pause(2400f);
		Assert.True(Host.Run(600, () => GameMode.Instance.GetQuit() == GameMode.eQuit.Login) < 600);
		Assert.True(Play.Screen("データ更新のため再接続します"));
		Assert.Equal("", Play.Errors());
	}
}
