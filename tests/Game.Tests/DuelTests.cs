using System;
using UnityEngine;
using Xunit;

public class DuelTests
{
	static int ActiveCreatureObjects()
	{
		// Inactive creature objects are not counted.
		return Array.FindAll(UnityEngine.Object.FindObjectsOfType<CreatureObject>(), c => c.gameObject.activeInHierarchy).Length;
	}

	static int Units(int cepter)
	{
		int n = 0;
		foreach (EvviTor.Creature c in Play.World().m_Cepter[cepter].m_Creature) {
			// A slot with m_CardId below 0 holds no creature.
			if (c.m_CardId >= 0) {
				n++;
			}
		}
		return n;
	}

	[Fact]
	public void QuestDuelShowsTheScreenTakesACardTouchedOntoALaneAndLeavesToQuest()
	{
		Play.Start();
		Play.SignUp("ハニオ");
		// the quest's start message, page by page, then "Ready": the duel clock starts
		Assert.True(Host.Run(1200, () => { Host.Click("EffectStartMessage(Clone)/OkButton"); return Play.World().m_Time > 0; }) < 1200);
		Assert.True(Play.Screen("ハニオ"));
		Assert.True(Play.Screen("ハニワ兵長"));
		Assert.True(Play.Screen("3:00"));
		Assert.Equal("5", Play.TextAt("ManaPanel/Mana"));
		Assert.Equal("300", Play.TextAt("Life0/LifeText"));
		Assert.Equal("150", Play.TextAt("Life1/LifeText"));
		GameObject[] hand = Play.Field<GameObject[]>(Play.Evvi().GetComponent<DuelDisplay>(), "m_HandButtonList");
		Assert.Equal(4, Array.FindAll(hand, h => h.activeInHierarchy).Length);

		// a playable card tapped in the hand, then a touch on lane 0 (display z +18) in my half
		int slot = -1;
		Assert.True(Host.Run(600, () => {
			EvviTor.World w = Play.World();
			slot = -1;
			for (int i = 0; i < 4 && slot < 0; i++) {
				// m_MenuItemState 0 marks a hand slot that can be played now. m_CardData is
				// indexed by the base id.
				if (w.m_MenuItemState[i] == 0 && Play.Evvi().m_CardData[w.m_Cepter[0].m_Hand[i].m_BaseId].IsCreature()) {
					slot = i;
				}
			}
			return slot >= 0;
		}) < 600);
		int mana = int.Parse(Play.TextAt("ManaPanel/Mana"));
		// Lane 0 at x = -30; a negative x is the player's half, as checked below.
		Play.PlayCard(slot, 0, -30f);
		Assert.True(Host.Run(60, () => Units(0) > 0) < 60);
		// Ends the touch started by PlayCard.
		Host.Touch();
		Host.Run(1);
		Assert.Equal(0, Play.World().m_Cepter[0].m_Creature[0].m_Route);
		Assert.True(Play.World().m_Cepter[0].m_Creature[0].m_PositionX < 0f);
		Assert.True(ActiveCreatureObjects() >= 1);
		Assert.True(int.Parse(Play.TextAt("ManaPanel/Mana")) < mana);
		Assert.NotNull(Host.Find("NextHand"));
		// Playing one card leaves 3 of the 4 hand buttons showing.
		Assert.Equal(3, Array.FindAll(hand, h => h.activeInHierarchy).Length);

		// played out: the result effect, then back to the Quest scene it came from
		bool result = false;
		Assert.True(Host.Run(12000, () => {
			// Accumulated with |=, because the result effect may be gone before the scene changes.
			result |= Host.Find("EffectWon(Clone)") != null || Host.Find("EffectLost(Clone)") != null || Host.Find("EffectDrawn(Clone)") != null;
			return Host.SceneName == "Quest";
		}) < 12000);
		Assert.True(result);
		Assert.Equal("", Play.Errors());
	}

	// the hand slot holding a card (by id) that is playable now, else -1
	static int PlayableSlot(int id)
	{
		EvviTor.World w = Play.World();
		for (int i = 0; i < 4; i++) {
			// The base id is the card id minus one, so card 33 is base 32.
			if (w.m_MenuItemState[i] == 0 && w.m_Cepter[0].m_Hand[i].m_BaseId == id - 1) {
				return i;
			}
		}
		return -1;
	}

	// A spell of the book played by touch onto a creature of a side (one the spell does not kill): in the frame
	// it lands the creature's HP moves by the amount its card row shows (level 1), for the kind the row names.
	static void Cast(int id, string kind, int side)
	{
		Card card = PlayerData.Instance.GetCard(id);
		string amount;
		card.GetParam(0, false, out amount);
		// The first part of the amount, positive on the own side (a heal) and negative on the
		// other. For example, "30/…" cast on side 1 gives -30.
		float delta = float.Parse(amount.Split('/')[0]) * (side == 0 ? 1f : -1f);
		Assert.Equal(kind, card.GetAbility());
		int slot = -1, unit = -1;
		Assert.True(Host.Run(6000, () => {
			slot = PlayableSlot(id);
			// hp > -delta keeps the target from dying. hp < m_Mhp - delta keeps a heal from being
			// capped: with a delta of 20, the HP must be below the maximum minus 20.
			unit = Array.FindIndex(Play.World().m_Cepter[side].m_Creature, c => c.m_CardId >= 0 && c.m_Hp > -delta && c.m_Hp < c.m_Mhp - delta);
			return slot >= 0 && unit >= 0;
		}) < 6000);
		EvviTor.Creature target = Play.World().m_Cepter[side].m_Creature[unit];
		// The serial follows the card wherever it sits in the hand.
		ushort serial = Play.World().m_Cepter[0].m_Hand[slot].m_Serial;
		Play.PlayCard(slot, target.m_Route, target.m_PositionX);
		float hp = 0f;
		Assert.True(Host.Run(60, () => {
			EvviTor.World w = Play.World();
			bool inHand = Array.Exists(w.m_Cepter[0].m_Hand, h => h.m_Serial == serial);
			// The HP on the last frame the card was still in the hand, just before the spell
			// landed.
			hp = inHand ? w.m_Cepter[side].m_Creature[unit].m_Hp : hp;
			return !inHand;
		}) < 60);
		Host.Touch();
		// An exact float comparison: the HP must change by exactly delta.
		Assert.Equal(hp + delta, Play.World().m_Cepter[side].m_Creature[unit].m_Hp);
	}

	[Fact]
	public void EachKindOfSpellHitsOrHealsACreatureByItsCardRow()
	{
		Play.Start();
		Play.SignUp();
		// the book: a unit (level 9) and a spell of each kind (the spells but いやしの土 got through the game's item path), then a quest duel
		PlayerData pd = PlayerData.Instance;
		bool isNew;
		// -1 leaves the last slot empty.
		int[] book = { 1, 33, 41, 46, 45, -1 };
		Assert.True(pd.GetCard(1).SetLevel(9, false, false));
		for (int i = 0; i < book.Length; i++) {
			// Ids below 34, and the -1, are set without granting an item, because || skips the
			// GetItem call.
			Assert.True(book[i] < 34 || pd.GetItem(0, 99 + book[i], 1, false, out isNew));
			Assert.True(pd.GetCurrentBook().SetId(i, book[i], false));
		}
		Play.ToScene(SceneChanger.eScene.Quest);
		Assert.True(Host.Click("QuestItem(Clone)/PlayButton"));
		Assert.True(Host.Run(600, () => Host.SceneName == "Main") < 600);
		Assert.True(Host.Run(1200, () => { Host.Click("EffectStartMessage(Clone)/OkButton"); return Play.World().m_Time > 0; }) < 1200);

		// the level-9 unit onto lane 0 with the HP its card info shows (the heal goes onto it once it is hurt), then the spells
		Assert.True(Host.Run(600, () => PlayableSlot(1) >= 0) < 600);
		Play.PlayCard(PlayableSlot(1), 0, -40f);
		Assert.True(Host.Run(60, () => Units(0) > 0) < 60);
		Host.Touch();
		// The creature's maximum HP equals the card's HP rounded.
		Assert.Equal(Mathf.Round(pd.GetCard(1).GetHp()), Play.World().m_Cepter[0].m_Creature[0].m_Mhp);
		Cast(33, "回復", 0);
		Cast(41, "単体攻撃", 1);
		Cast(46, "範囲攻撃", 1);
		Cast(45, "持続攻撃", 1);
		Assert.Equal("", Play.Errors());
	}
}
