using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BookTests
{
	// the card ids of the editor's list, in list order
	static List<int> ListIds()
	{
		var ids = new List<int>();
		foreach (CardItemController ci in Object.FindObjectsOfType<CardItemController>()) {
			ids.Add(ci.GetCard().GetId());
		}
		return ids;
	}

	static CardItemController ListItem(int id)
	{
		foreach (CardItemController ci in Object.FindObjectsOfType<CardItemController>()) {
			if (ci.GetCard().GetId() == id) {
				return ci;
			}
		}
		// null when no item in the list has that id.
		return null;
	}

	// the deck card in a slot of the book panel
	static CardInBook Slot(int idx)
	{
		foreach (CardInBook c in Host.Find("BookEdit/BookPanel").GetComponentsInChildren<CardInBook>()) {
			if (c.GetIndex() == idx) {
				return c;
			}
		}
		// null when no slot has that index.
		return null;
	}

	static void Click(Transform item, string path)
	{
		Button b = item.Find(path).GetComponent<Button>();
		Assert.True(b.isActiveAndEnabled && b.interactable, path);
		b.onClick.Invoke();
		// Five frames so the click takes effect before the next check.
		Host.Run(5);
	}

	[Fact]
	public void BookIsChosenEditedSortedAndItsCardsLevelledAndSaved()
	{
		// on a device whose locale writes decimals with a comma (the tables write them with a point)
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		Play.Start();
		Play.SignUp();
		// a player who has played a while (credited through the game's own item path and card data):
		// card 7 owned beside the starter book, card 2 at level 9 with 450 exp, 3000 Gp more
		PlayerData pd = PlayerData.Instance;
		bool isNew;
		Assert.True(pd.GetItem(0, 106, 1, false, out isNew));
		Assert.True(pd.GetCard(2).SetLevel(9, false, false));
		Assert.True(pd.GetCard(2).SetExp(450));
		Assert.True(pd.GetItem(0, 5, 3000, false, out isNew));
		Play.ToScene(SceneChanger.eScene.Book);
		// The starter book, in slot order.
		Assert.Equal(new List<int> { 1, 2, 3, 4, 5, 6, 32, 33 }, new List<int> { Slot(0).GetCard().GetId(), Slot(1).GetCard().GetId(), Slot(2).GetCard().GetId(), Slot(3).GetCard().GetId(), Slot(4).GetCard().GetId(), Slot(5).GetCard().GetId(), Slot(6).GetCard().GetId(), Slot(7).GetCard().GetId() });

		// book 2 chosen on its tab
		Toggle book2 = Host.Find("BookSelector/Book2Toggle").GetComponent<Toggle>();
		Assert.True(book2.interactable);
		book2.isOn = true;
		Host.Run(10);
		// Book numbers count from 0, so the second tab is book 1.
		Assert.Equal(1, pd.GetCurrentBookNo());

		// the owned card 7 (not in the book) is used, then a touch on the book's first slot swaps it in
		Assert.Equal(7, ListIds()[0]);
		Click(ListItem(7).transform, "UseButton");
		Assert.Null(Host.Find("BookEdit/CardPanel"));
		Assert.Equal(7, Host.Find("ChangePanel/BookCardPanel").GetComponent<CardInBook>().GetCard().GetId());
		// A touch that begins on slot 0; the empty Host.Touch() two lines down releases it.
		Host.Touch(Host.MakeTouch(Play.Centre(Slot(0).transform), TouchPhase.Began));
		Host.Run(1);
		Host.Touch();
		Host.Run(5);
		Assert.Equal(7, Slot(0).GetCard().GetId());
		Assert.Equal(7, pd.GetCurrentBook().GetId(0));
		Assert.Equal(1, ListIds()[0]);	// now card 1 is the owned card out of the book

		// sorting by HP through the combo box
		Assert.True(Host.Click("ComboBox/ComboButton"));
		Assert.True(Host.Click("Items/Item0"));
		Host.Run(5);
		Assert.Equal(PlayerData.eSortKey.HP, pd.GetCardSort());
		List<int> list = ListIds();
		for (int i = 2; i < 8; i++) {	// the cards in the book, by HP
			Assert.True(pd.GetCard(list[i - 1]).GetHp() <= pd.GetCard(list[i]).GetHp());
		}

		// card info, level-up for Gp to the top level, then the rest of the exp exchanged for Gp
		Click(ListItem(2).transform, "CardImage");
		Assert.True(Play.Screen("ハニワ弓兵"));
		Assert.True(Play.Screen("素焼きの弓で遠くの敵をねらう。"));
		// 1.1^8 ≈ 2.1436 and 153 × 2.1436 ≈ 327.97, shown as 328.
		Assert.True(Play.Screen("328"));	// HP 153 at level 9 (x1.1 a level)
		// The level-up cost: 200 GP from sign-up plus 3000 makes 3200, and 3200 - 2200 leaves the
		// 1000 checked below.
		Assert.True(Play.Screen("2200"));
		Assert.True(Host.Click("InfoPanel/LevelUpButton"));
		Assert.Equal(10, pd.GetCard(2).GetLevel());
		// Reaching level 10 takes 400 of the 450 exp, leaving 50.
		Assert.Equal(50, pd.GetCard(2).GetExp());
		Assert.Equal(1000, pd.GetGp());
		Assert.True(Host.Run(120, () => Play.Screen("カードが最高レベルになりました")) < 120);
		Assert.True(Host.Click("MessageArea/OkButton"));
		Host.Run(5);
		Assert.True(Host.Click("InfoPanel/GpplusButton"));
		Host.Run(5);
		Assert.True(Play.Screen("Gp+100"));
		// The 50 leftover exp bring 100 Gp: 1000 becomes 1100.
		Assert.Equal(1100, pd.GetGp());
		Assert.Equal(0, pd.GetCard(2).GetExp());
		Assert.True(Host.Click("InfoPanel/CloseButton"));
		Host.Run(5);

		// leaving the scene saves: the book, the sort, the card and the Gp are on the server
		Play.ToScene(SceneChanger.eScene.Quest);
		Host.Run(60);
		JsonNode row = Play.ServerRows("PlayerData")[0];
		Assert.Equal("{\"m_cards\":[7,2,3,4,5,6,32,33]}", (string)row["book2"]);
		Assert.Equal("{\"m_cards\":[1,2,3,4,5,6,32,33]}", (string)row["book1"]);
		// 1 is the second book, chosen on its tab.
		Assert.Equal(1, (int)row["currentBook"]);
		// The HP sort is stored as 0.
		Assert.Equal(0, (int)row["cardSort"]);
		Assert.Equal(1100, (int)row["gp"]);
		Assert.Contains("{\"m_unlock\":true,\"m_id\":2,\"m_lvl\":10,\"m_exp\":0,\"m_new\":false}", ((JsonArray)row["card"]).Select(n => (string)n));
		Assert.Equal("", Play.Errors());
	}
}
