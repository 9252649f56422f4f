// Drives the game through the host (Unity's part) as a player would, for the job tests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json.Nodes;
using NCMB.Internal;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: Play.CleanUp]

/// <summary>
/// Every test drives the same static host, server folder and clock, which is why test
/// parallelization is turned off.
/// </summary>
public static class Play
{
	/// <summary>
	/// These are the folders Start creates; CleanUp.After deletes them and empties this list after
	/// each test.
	/// </summary>
	static readonly List<string> s_dirs = new List<string>();

	// a fresh start; with no dir, a new device (PlayerPrefs) in a test folder of its own, beside the test's own
	// NCMB server ("server"): other devices of the test share it
	public static string Start(string dir = null)
	{
		if (dir == null) {
			// The "N" format gives 32 hex digits without dashes, so each test gets a folder no
			// other test uses.
			string test = Path.Combine(Path.GetTempPath(), "haniworld-test-" + Guid.NewGuid().ToString("N"));
			s_dirs.Add(test);
			NCMBServer.Folder = Path.Combine(test, "server");
			dir = Path.Combine(test, "device");
		}
		// unless the test set it, the server's clock at noon (JST, the game's time) of today, away from the day change at 4:00
		if (NCMBServer.TimeOffset == TimeSpan.Zero) {
			DateTime jst = DateTime.UtcNow.AddHours(9);
			// For example, at 15:30 JST the offset is -3.5 hours, so the server reads 12:00 JST
			// today.
			NCMBServer.TimeOffset = jst.Date.AddHours(12) - jst;
		}
		Host.Start(dir);
		Host.Run(3);
		return dir;
	}

	// the test's folders go when it ends, and the server clock and the network are back to their defaults
	public class CleanUp : Xunit.Sdk.BeforeAfterTestAttribute
	{
		public override void After(MethodInfo methodUnderTest)
		{
			s_dirs.ForEach(d => Directory.Delete(d, true));
			s_dirs.Clear();
			NCMBServer.TimeOffset = TimeSpan.Zero;
			Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		}
	}

	// the stand-in server's clock set to a JST wall-clock time (the game counts in JST)
	public static void ServerClock(DateTime jst)
	{
		// For example, 10:00 JST is 01:00 UTC on the same day; the offset is that moment minus
		// now.
		NCMBServer.TimeOffset = jst.AddHours(-9) - DateTime.UtcNow;
	}

	public static T Field<T>(object o, string name)
	{
		// A wrong field name makes GetField return null, so the call fails with a
		// NullReferenceException instead of returning a default.
		return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
	}

	public static string Phase(Login login)
	{
		return Field<object>(login, "m_phase").ToString();
	}

	public static void SetPhase(Login login, string phase)
	{
		FieldInfo f = typeof(Login).GetField("m_phase", BindingFlags.Instance | BindingFlags.NonPublic);
		// The phase is passed by its enum member name; a name the enum lacks makes Enum.Parse
		// throw.
		f.SetValue(login, Enum.Parse(f.FieldType, phase));
	}

	// The device check stays in force: the test starts behind it (the phase after it) and closes its message.
	public static Login BehindDeviceCheck()
	{
		Login login = UnityEngine.Object.FindObjectOfType<Login>();
		SetPhase(login, "CheckmBaaS");
		Host.Click("MessageArea/OkButton");
		return login;
	}

	// ... and behind cd's integrity check (its key is not shipped): the server time is taken, then log-in goes on.
	public static Login BehindChecks()
	{
		Login login = BehindDeviceCheck();
		// The jump to LogOut must wait for InitLogin, or it would come before the server time is
		// taken.
		Assert.True(Host.Run(600, () => Phase(login) == "InitLogin") < 600);
		SetPhase(login, "LogOut");
		return login;
	}

	// A new player: behind the checks, the notice, the name, the presents; log-in goes on to the first
	// quest duel (Main scene). Returns when the Main scene is up.
	public static void SignUp(string name = "テスト")
	{
		Login login = BehindChecks();
		Assert.True(Host.Run(600, () => Phase(login) == "Announce") < 600);
		Host.Click("MessageArea/OkButton");
		Assert.True(Host.Run(600, () => Host.Find("InputNamePanel") != null) < 600);
		Host.Type("InputNamePanel/NameInputField", name);
		Host.Click("InputNamePanel/OkButton");
		LogInToTheGame();
		Assert.Equal("Main", Host.SceneName);
	}

	// runs the Login scene on to the next scene, closing each present and message
	public static void LogInToTheGame(List<string> seen = null)
	{
		// Both buttons are tried every frame, so whichever present or message shows is closed, in
		// any order and any number.
		Host.Run(3000, () => {
			if (seen != null) {
				seen.AddRange(Host.ScreenTexts());
			}
			Host.Click("PresentPanel/OkButton");
			Host.Click("MessageArea/OkButton");
			return Host.SceneName != "Login";
		});
		// A few frames let the new scene finish starting before the caller looks at it.
		Host.Run(60);
	}

	// the rows of a class as the NCMB stand-in's server holds them
	public static JsonArray ServerRows(string className)
	{
		var data = JsonNode.Parse(File.ReadAllText(NCMBServer.DataFile));
		return data["classes"][className] as JsonArray ?? new JsonArray();
	}

	// goes to a menu scene as the tab bar does
	public static void ToScene(SceneChanger.eScene scene)
	{
		SceneChanger.Instance.TransitOut(scene);
		Assert.True(Host.Run(600, () => Host.SceneName == scene.ToString()) < 600);
		Host.Run(60);
	}

	// the duel in the Main scene: the engine front-end and the world it last read
	public static EvviTor Evvi()
	{
		return UnityEngine.Object.FindObjectOfType<EvviTor>();
	}

	public static EvviTor.World World()
	{
		return Field<EvviTor.World>(Evvi(), "m_World");
	}

	// the screen point at the centre of a UI element
	public static Vector2 Centre(Transform t)
	{
		var v = new Vector3[4];
		((RectTransform)t).GetWorldCorners(v);
		return new Vector2((v[0].x + v[2].x) / 2, (v[0].y + v[2].y) / 2);
	}

	// a tap (a touch begun, then ended a frame later) at the centre of a UI element where it lies on the screen
	public static void Tap(Transform t)
	{
		// Began and Ended fall on separate frames, as a real tap does.
		foreach (TouchPhase phase in new[] { TouchPhase.Began, TouchPhase.Ended }) {
			Host.Touch(Host.MakeTouch(Centre(t), phase));
			Host.Run(1);
		}
	}

	// a hand card tapped where it lies on the screen, then a touch on a lane (0: display z +18, 1: z -18) at display x (-50 my base .. +50)
	public static void PlayCard(int slot, int route, float x)
	{
		GameObject[] hand = Field<GameObject[]>(Evvi().GetComponent<DuelDisplay>(), "m_HandButtonList");
		Tap(hand[slot].transform);
		Vector3 p = Camera.main.WorldToScreenPoint(new Vector3(x, 0f, route == 0 ? 18f : -18f));
		Host.Touch(Host.MakeTouch(new Vector2(p.x, p.y), TouchPhase.Ended));
	}

	// A duel in the Main scene played as a player does: the start messages paged through, then (if play) every
	// card as soon as it is playable: a creature onto the lane where an enemy comes nearest (else the lanes by
	// turns), a blast onto that enemy once the mana is full, a heal when HP runs low. Returns the result effect's name when it shows.
	public static string PlayDuel(bool play)
	{
		// The duel has started once the world clock is past 0; start messages are clicked away
		// until then.
		Assert.True(Host.Run(1200, () => { Host.Click("EffectStartMessage(Clone)/OkButton"); return Evvi() != null && World().m_Time > 0; }) < 1200);
		string[] ends = { "EffectWon(Clone)", "EffectLost(Clone)", "EffectDrawn(Clone)" };
		string end = null;
		Host.Run(12000, () => {
			end = Array.Find(ends, e => Host.Find(e) != null);
			Host.Touch();
			EvviTor.World w = World();
			// The result effect is checked before any play, so no card is played once the result
			// shows.
			if (end != null || !play || w.IsGameOver()) {
				return end != null;
			}
			// The value 100 stands for no enemy near. Adding 50 turns display x (-50 to +50) into
			// distance from my base (0 to 100); an enemy at x -20 is 30 away.
			float[] near = { 100f, 100f };
			foreach (EvviTor.Creature c in w.m_Cepter[1].m_Creature) {
				// Only enemy creatures that have a card and are still alive count.
				if (c.m_CardId >= 0 && c.m_Hp > 0f && c.m_PositionX + 50f < near[c.m_Route]) {
					near[c.m_Route] = c.m_PositionX + 50f;
				}
			}
			bool threat = near[0] < 100f || near[1] < 100f;
			// With no threat the lanes take turns every 600 world ticks: ticks 0 to 599 use lane
			// 0, and ticks 600 to 1199 use lane 1.
			int route = threat ? (near[0] <= near[1] ? 0 : 1) : (w.m_Time / 600) % 2;
			EvviTor.Creature me = w.m_Cepter[0].m_SelfCreature;
			for (int i = 0; i < 4; i++) {
				// A card whose menu state is not 0 cannot be played now.
				if (w.m_MenuItemState[i] != 0) {
					continue;
				}
				EvviTor.CardData card = Evvi().m_CardData[w.m_Cepter[0].m_Hand[i].m_BaseId];
				int target = card.m_SpellTarget;
				// A heal is played only below 60% of max HP; with a max of 300, that means under
				// 180.
				if (card.IsCreature() || target == (int)EvviTor.SpellTarget.Enemy || (target == (int)EvviTor.SpellTarget.Self && me.m_Hp < me.m_Mhp * 0.6f)) {
					PlayCard(i, route, 0f);
					// Only one card is played per frame.
					break;
				}
				// An area blast waits for a threat and 10 mana. It is dropped on the nearest
				// enemy, with near - 50 turned back into display x.
				if ((target == (int)EvviTor.SpellTarget.Normal || target == (int)EvviTor.SpellTarget.Inside) && threat && w.m_Cepter[0].m_Mana >= 10f) {
					PlayCard(i, route, near[route] - 50f);
					break;
				}
			}
			return false;
		});
		Host.Touch();
		Assert.NotNull(end);
		return end;
	}

	// the text of the Text at a path ("PlayerPanel/NameText")
	public static string TextAt(string path)
	{
		return Host.Find(path).GetComponent<Text>().text;
	}

	public static bool Screen(string part)
	{
		return Host.ScreenTexts().Exists(t => t.Contains(part));
	}

	// every exception and error the game logged (but Language's date-format look-up, which throws off Android)
	public static string Errors()
	{
		// Only log lines that start with the exception or error tags count.
		return string.Join("\n", Host.Log.FindAll(l => (l.StartsWith("[Exception]") || l.StartsWith("[Error]")) && !l.Contains("Language.Awake")));
	}
}
