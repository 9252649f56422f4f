/*
 * Signs up a new player, opens the news scene and checks its three rows and their NEW marks, then
 * leaves for the player scene, which saves the read state to the server's PlayerData row. Coming
 * back, the rows show without marks and in a new order, read through NewsOnScreen.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class NewsTests
{
	// the news rows on screen, top to bottom: title and whether its NEW mark shows
	static List<string> NewsOnScreen()
	{
		var list = new List<string>();
		foreach (NewsItemController c in Object.FindObjectsOfType<NewsItemController>()) {
			if (c.gameObject.activeInHierarchy) {
				string title = c.transform.Find("TitleText").GetComponent<Text>().text;
				// Each row becomes one string with "NEW " in front only while its NewImage is
				// active, so one list comparison checks both the order and the marks.
				list.Add((c.transform.Find("NewImage").gameObject.activeSelf ? "NEW " : "") + title);
			}
		}
		return list;
	}

	[Fact]
	public void NewsListedNewestFirstWithNewMarksClearedOnLeaving()
	{
		Play.Start();
		Play.SignUp();
		Play.ToScene(SceneChanger.eScene.Announce);
		Assert.NotNull(Host.Find("TabPanel/announce_select/NewImage"));
		Assert.Equal(new List<string> { "NEW はじめての方へ", "NEW ランキングアリーナ開催中", "NEW サービス開始" }, NewsOnScreen());
		Assert.True(Play.Screen("毎月のランキングアリーナで上位を目指しましょう"));

		Host.Click("TabPanel/PlayerButton");
		Assert.True(Host.Run(600, () => Host.SceneName == "Player") < 600);
		// These frames let the save made on leaving finish before the player flag and the server
		// row are read.
		Host.Run(120);
		Assert.False(PlayerData.Instance.HasNewAnnounce());
		Assert.Null(Host.Find("TabPanel/AnnounceButton/NewImage"));
		JsonNode row = Assert.Single(Play.ServerRows("PlayerData"));
		Assert.Equal(2, (int)row["announce"]);
		Assert.Equal(1, (int)row["nannounce"]);

		Host.Click("TabPanel/AnnounceButton");
		Assert.True(Host.Run(600, () => Host.SceneName == "Announce") < 600);
		Host.Run(60);
		// read: no NEW marks, and the newcomers' note goes below the others
		Assert.Equal(new List<string> { "ランキングアリーナ開催中", "サービス開始", "はじめての方へ" }, NewsOnScreen());
		Assert.Equal("", Play.Errors());
	}
}
