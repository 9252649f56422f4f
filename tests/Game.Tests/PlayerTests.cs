/*
 * Drives the game through the Host and Play helpers to test the player and settings screens and
 * account transfer. The first test signs up a player, checks the player and settings panels, turns
 * all three toggles off and opens the ID-in-kana message. It then starts again on the same folder
 * to see the settings kept. The second test sets a transfer password and checks the sign-in file
 * stored on the server. It then starts a second folder as another device, which takes the first
 * player over by ID and password.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PlayerTests
{
	// the ID spelled in kana: digits, then letters (either case)
	static readonly string[] s_digits = { "ゼロ", "イチ", "ニ", "サン", "ヨン", "ゴ", "ロク", "ナナ", "ハチ", "キュウ" };
	static readonly string[] s_letters = { "エイ", "ビー", "シー", "ディー", "イー", "エフ", "ジー", "エイチ", "アイ", "ジェイ", "ケイ", "エル", "エム",
		"エヌ", "オー", "ピー", "キュー", "アール", "エス", "ティー", "ユー", "ブイ", "ダブリュー", "エックス", "ワイ", "ゼット" };

	/// <summary>
	/// Maps each character of the ID to a kana word and joins the words with "・". A digit indexes
	/// s_digits by c - '0'. A letter is upper-cased and indexes s_letters by its distance from 'A'.
	/// For example, "a1" gives "エイ・イチ". Any character other than an ASCII digit or letter falls
	/// outside both arrays.
	/// </summary>
	static string Kana(string id)
	{
		var parts = new List<string>();
		foreach (char c in id) {
			parts.Add(char.IsDigit(c) ? s_digits[c - '0'] : s_letters[char.ToUpperInvariant(c) - 'A']);
		}
		return string.Join("・", parts);
	}

	static string NoColor(string s)
	{
		// Removes opening and closing color tags but keeps the text between them, so
		// "<color=red>AB</color>" becomes "AB".
		return Regex.Replace(s, "</?color[^>]*>", "");
	}

	static void SetToggle(string path, bool on)
	{
		Host.Find(path).GetComponent<Toggle>().isOn = on;
		// Runs the game on briefly so the toggle's change reaches the on-screen labels before the
		// next check.
		Host.Run(2);
	}

	// behind the checks again, a stored player logs in and the saved scene opens
	static void LogInAgain()
	{
		Play.BehindChecks();
		Play.LogInToTheGame();
	}

	static void ToSettings()
	{
		Play.ToScene(SceneChanger.eScene.Player);
		Assert.True(Host.Click("PlayerPanel/SettingButton"));
		Host.Run(10);
	}

	[Fact]
	public void PlayerInfoAndSettingsKeptAcrossAStartWithTheIdInKana()
	{
		string dir = Play.Start();
		Play.SignUp("ハニオ");
		Play.ToScene(SceneChanger.eScene.Player);
		Assert.Equal("ハニオ", Play.TextAt("PlayerPanel/NameText"));
		Assert.Equal("Lv.1", Play.TextAt("PlayerPanel/LevelText"));
		Assert.Equal("素焼き", Play.TextAt("PlayerPanel/RankText"));
		Assert.True(Host.Click("PlayerPanel/SettingButton"));
		Host.Run(10);
		// Opening the settings replaces the player panel, so the player panel is gone.
		Assert.Null(Host.Find("PlayerPanel"));
		string id = mBaaSManager.Instance.GetUserID();
		Assert.Equal(16, id.Length);
		// The ID is shown inside color markup, so it is compared only after NoColor.
		Assert.Equal(id, NoColor(Play.TextAt("SettingPanel/ItemId2Text")));
		Assert.True(Play.Screen("SE     ON") && Play.Screen("BGM    ON") && Play.Screen("アリーナAI  ON") && Play.Screen("Version 1.0.0"));

		SetToggle("SettingPanel/SeToggle", false);
		SetToggle("SettingPanel/BgmToggle", false);
		SetToggle("SettingPanel/AiToggle", false);
		Assert.True(Play.Screen("SE    OFF") && Play.Screen("BGM   OFF") && Play.Screen("アリーナAI OFF"));

		Assert.True(Host.Click("SettingPanel/KanaButton"));
		Host.Run(30);
		string msg = Host.Find("MessageArea").GetComponentInChildren<Text>().text;
		// The message is the ID, a blank line, then the kana. The shown kana may wrap after a "・",
		// so "・\n" is folded back to "・" before comparing.
		Assert.Equal(id + "\n\n" + Kana(id), NoColor(msg).Replace("・\n", "・"));
		Host.Click("MessageArea/OkButton");
		Host.Run(30);
		Assert.True(Host.Click("SettingPanel/ReturnButton"));
		Host.Run(10);
		Assert.True(Play.Screen("ハニオ") && Host.Find("SettingPanel") == null);
		Assert.Equal("", Play.Errors());

		// the next start finds the settings as they were left
		Play.Start(dir);
		LogInAgain();
		ToSettings();
		Assert.True(Play.Screen("SE    OFF") && Play.Screen("BGM   OFF") && Play.Screen("アリーナAI OFF"));
		// Checks the managers' own state as well as the labels.
		Assert.False(SoundManager.IsSeActive() || SoundManager.IsBgmActive() || Preferences.Instance.IsEnableAi());
		Assert.Equal("", Play.Errors());
	}

	[Fact]
	public void TransferPasswordSetAndAnotherDeviceTakesThePlayerOver()
	{
		string dir = Play.Start();
		Play.SignUp("ハニオ");
		ToSettings();
		Assert.True(Host.Click("SettingPanel/AccountButton"));
		Host.Run(10);
		Assert.True(Host.Click("AccountPanel/FromButton"));
		Host.Run(10);
		Host.Type("AccountInputPanel/PassInputField", "haniwa12");
		Host.Type("AccountInputPanel/Pass2InputField", "haniwa12");
		Assert.True(Host.Click("AccountInputPanel/OkButton"));
		// The run returns before its 300-step limit only if the success text appears.
		Assert.True(Host.Run(300, () => Play.Screen("このプレイヤーを使えるようになりました")) < 300);
		Host.Click("MessageArea/OkButton");
		Host.Run(30);
		Assert.NotNull(Host.Find("SettingPanel"));

		// the sign-in file on the server, named from the ID and the password
		string id = mBaaSManager.Instance.GetUserID();
		string signIn = PlayerData.Instance.GetSignIn();
		// Reads the server's data file. Its "files" entry under the player's ID-file name holds
		// base64 data that decodes to the sign-in string.
		JsonNode store = JsonNode.Parse(File.ReadAllText(NCMB.Internal.NCMBServer.DataFile));
		JsonNode file = store["files"][PlayerData.Instance.GetIdFile()];
		Assert.Equal(signIn, Encoding.ASCII.GetString(Convert.FromBase64String((string)file["data"])));
		Assert.Equal("", Play.Errors());

		// another device (a folder of its own): its own player at first, on the same server
		Play.Start(Path.Combine(Path.GetDirectoryName(dir), "B"));
		Play.SignUp("ニバン");
		Assert.NotEqual(id, mBaaSManager.Instance.GetUserID());
		Assert.Equal(2, Play.ServerRows("user").Count);
		ToSettings();
		Host.Click("SettingPanel/AccountButton");
		Host.Run(10);
		Assert.True(Host.Click("AccountPanel/ToButton"));
		Host.Run(10);

		// a wrong password finds no file
		Host.Type("AccountInputPanel2/IdInputField", id);
		// This is a different password from the "haniwa12" that was set, so no sign-in file
		// matches.
		Host.Type("AccountInputPanel2/PassInputField", "haniwa13");
		Assert.True(Host.Click("AccountInputPanel2/OkButton"));
		Assert.True(Host.Run(300, () => Play.Screen("データが見つかりません")) < 300);
		Host.Click("MessageArea/OkButton");
		Host.Run(30);

		Host.Type("AccountInputPanel2/PassInputField", "haniwa12");
		Assert.True(Host.Click("AccountInputPanel2/OkButton"));
		Assert.True(Host.Run(300, () => Play.Screen("別のデバイスとの連携が完了しました")) < 300);
		Host.Click("MessageArea/OkButton");
		Assert.True(Host.Run(600, () => Host.SceneName == "Login") < 600);
		Host.Run(30);
		// The first player's sign-in is now kept on this device, so LogInAgain logs in as that
		// player.
		Assert.Equal(signIn, Preferences.Instance.GetSignIn());
		LogInAgain();
		Assert.NotEqual("Login", Host.SceneName);
		Assert.Equal(id, mBaaSManager.Instance.GetUserID());
		Assert.Equal("ハニオ", PlayerData.Instance.GetDisplayName());
		Assert.Equal("", Play.Errors());
	}
}
