using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ShopTests
{
	// the Buy button of the shop row with this name
	static Button BuyButton(string name)
	{
		foreach (ShopItemController ic in Object.FindObjectsOfType<ShopItemController>()) {
			if (ic.transform.Find("Scaler/NameText").GetComponent<Text>().text == name) {
				return ic.transform.Find("Scaler/BuyButton").GetComponent<Button>();
			}
		}
		return null;
	}

	// a player's click on a row's Buy button
	static void Buy(string name)
	{
		Button b = BuyButton(name);
		// Invoking onClick bypasses the interactable check, so the assert stands in for a player's
		// disabled click.
		Assert.True(b != null && b.interactable, name);
		b.onClick.Invoke();
	}

	// the message shown after a purchase, closed with OK
	static void Message(string text)
	{
		// A result below 600 means the text showed before the wait ran out.
		Assert.True(Host.Run(600, () => Play.Screen(text)) < 600, text);
		Assert.True(Host.Click("MessageArea/OkButton"));
		Host.Run(5);
	}

	static int ServerGp(string key)
	{
		return (int)Play.ServerRows("PlayerData")[0][key];
	}

	static void ToShop()
	{
		Play.Start();
		Play.SignUp();
		Play.ToScene(SceneChanger.eScene.Shop);
		// Waits until the rows are built; BuyButton returns null until then.
		Assert.True(Host.Run(600, () => BuyButton("GP 500") != null) < 600);
	}

	[Fact]
	public void ShopSellsPacksAndCardsForGpAndStoreItemsOnlyWhenPaid()
	{
		ToShop();
		// the rows of the server's Shop bucket, Gp prices and the store's price
		foreach (string s in new[] { "カードパック", "レアカードパック", "カード", "GP 500", "Gp100", "Gp300", "Gp50", "¥120" }) {
			Assert.True(Play.Screen(s), s);
		}
		// Worked Gp: 200 - 100 for the pack = 100, - 50 for the card = 50, + 500 bought = 550.
		Assert.Equal(200, PlayerData.Instance.GetGp());

		// a card pack for Gp: saved, then opened (three cards, each now owned)
		Buy("カードパック");
		Message("カードパックを購入しました");
		Assert.Equal(100, ServerGp("gp"));
		Assert.True(Host.Run(600, () => Host.FindButton("CardPackPanel/OkButton") != null && Host.FindButton("CardPackPanel/OkButton").interactable) < 600);
		PlayerData.CardPack pack = PlayerData.Instance.GetCardPack(0);
		for (int i = 1; i <= 3; i++) {
			CardInBook shown = Host.Find("box_anime/BookCardPanel3" + i).GetComponent<CardInBook>();
			// The panels are BookCardPanel31 to 33, shown in the pack's card order.
			Assert.Equal(pack.m_cards[i - 1], shown.GetCard().GetId());
			Assert.True(shown.GetCard().GetLevel() >= 1);
		}
		Assert.True(Host.Click("CardPackPanel/OkButton"));
		Host.Run(5);
		Assert.Null(Host.Find("CardPackPanel"));

		// one card for Gp: its exp grows and it is shown
		int exp = PlayerData.Instance.GetCard(2).GetExp();
		Buy("カード");
		Message("カードを購入しました");
		Assert.Equal(50, ServerGp("gp"));
		Assert.Equal(exp + 10, PlayerData.Instance.GetCard(2).GetExp());
		Assert.Equal(2, Host.Find("ShopCardAnim/BookCardPanel3").GetComponent<CardInBook>().GetCard().GetId());
		Assert.True(Host.Click("CardPanel/OkButton"));
		Host.Run(5);

		// a store item: the store answers unpaid, nothing is credited or recorded
		Buy("GP 500");
		Message("購入できませんでした");
		// The unpaid attempt leaves the 50 Gp as it was.
		Assert.Equal(50, PlayerData.Instance.GetGp());
		Assert.Empty(Play.ServerRows(PlayerData.Instance.GetRecordBucketName()));

		// paid: credited as bought Gp, saved, recorded
		UnityEngine.Purchasing.StandardPurchasingModule.PayNextPurchase();
		Buy("GP 500");
		Message("GP 500を購入しました");
		Assert.Equal(550, PlayerData.Instance.GetGp());
		// Bought Gp is saved under gpB, apart from gp.
		Assert.Equal(500, ServerGp("gpB"));
		JsonArray records = Play.ServerRows(PlayerData.Instance.GetRecordBucketName());
		Assert.Single(records);
		Assert.Equal("gp500_120", (string)records[0]["defid"]);

		// the purchase history lists it, with the bought and free Gp
		Assert.True(Host.Click("BottomBg/RecordButton"));
		Host.Run(120);
		Assert.True(Play.Screen("GP 500"));
		Assert.Equal("500", Play.TextAt("payment_label/payment_Text"));
		// The free column shows the 50 left from the earlier buys.
		Assert.Equal("50", Play.TextAt("free_label/free_Text"));
		Assert.Equal("", Play.Errors());
	}

	// a store purchase that follows a card bought for Gp ends with the tabs and the record button free again,
	// and a night away from the shop after it still ends in the day change
	[Fact]
	public void AfterAStorePurchaseTheTabsAndTheDailyResetAreFreeAgain()
	{
		// An hour later, at 4:50, is past the day change the test waits for.
		Play.ServerClock(new System.DateTime(2030, 6, 10, 3, 50, 0));
		ToShop();
		Buy("カード");
		Message("カードを購入しました");
		Assert.True(Host.Click("CardPanel/OkButton"));
		Host.Run(5);
		Assert.True(Host.FindButton("TabPanel/BookButton").interactable);

		UnityEngine.Purchasing.StandardPurchasingModule.PayNextPurchase();
		Buy("GP 500");
		Message("GP 500を購入しました");
		Host.Run(5);
		Assert.True(Host.FindButton("TabPanel/BookButton").interactable);
		Assert.True(Host.FindButton("BottomBg/RecordButton").interactable);
		// One hour away from the shop.
		Host.Pause(3600f);
		Assert.True(Host.Run(600, () => GameMode.Instance.GetQuit() == GameMode.eQuit.Login) < 600);
	}
}
