using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DuelTests
{
	static int ActiveCreatureObjects()
	{
		return Array.FindAll(UnityEngine.Object.FindObjectsOfType<CreatureObject>(), c => c.gameObject.activeInHierarchy).Length;
	}

	static int Units(int cepter)
	{
		int n = 0;
		foreach (EvviTor.Creature c in Play.World().m_Cepter[cepter].m_Creature) {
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
		Assert.Equal("5", Host.Find("ManaPanel/Mana").GetComponent<Text>().text);
		Assert.Equal("300", Host.Find("Life0/LifeText").GetComponent<Text>().text);
		Assert.Equal("150", Host.Find("Life1/LifeText").GetComponent<Text>().text);
		GameObject[] hand = Play.Field<GameObject[]>(Play.Evvi().GetComponent<DuelDisplay>(), "m_HandButtonList");
		Assert.Equal(4, Array.FindAll(hand, h => h.activeInHierarchy).Length);

		// a playable card tapped in the hand, then a touch on lane 0 (display z +18) in my half
		int slot = -1;
		Assert.True(Host.Run(600, () => {
			EvviTor.World w = Play.World();
			slot = -1;
			for (int i = 0; i < 4 && slot < 0; i++) {
				if (w.m_MenuItemState[i] == 0 && Play.Evvi().m_CardData[w.m_Cepter[0].m_Hand[i].m_BaseId].IsCreature()) {
					slot = i;
				}
			}
			return slot >= 0;
		}) < 600);
		int mana = int.Parse(Host.Find("ManaPanel/Mana").GetComponent<Text>().text);
		Play.PlayCard(slot, 0, -30f);
		Assert.True(Host.Run(60, () => Units(0) > 0) < 60);
		Host.Touch();
		Host.Run(1);
		Assert.Equal(0, Play.World().m_Cepter[0].m_Creature[0].m_Route);
		Assert.True(Play.World().m_Cepter[0].m_Creature[0].m_PositionX < 0f);
		Assert.True(ActiveCreatureObjects() >= 1);
		Assert.True(int.Parse(Host.Find("ManaPanel/Mana").GetComponent<Text>().text) < mana);
		Assert.NotNull(Host.Find("NextHand"));
		Assert.Equal(3, Array.FindAll(hand, h => h.activeInHierarchy).Length);

		// played out: the result effect, then back to the Quest scene it came from
		bool result = false;
		Assert.True(Host.Run(12000, () => {
			result |= Host.Find("EffectWon(Clone)") != null || Host.Find("EffectLost(Clone)") != null || Host.Find("EffectDrawn(Clone)") != null;
			return Host.SceneName == "Quest";
		}) < 12000);
		Assert.True(result);
		Assert.Equal("", Play.Errors());
	}
}
