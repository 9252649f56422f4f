// The scenes, as the scene files would hold them: root objects, the components that sit on them, and the
// serialized arrays and values that the code reads. Children that the code only looks up with Transform.Find
// are left to the engine stand-in (it makes them on lookup); a child that must carry a component before the
// code looks is made here through the same Transform.Find, so it stays such a blank scene object.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Host
{
	// the screen the scenes are laid out for (Screen.width/height of the stand-in)
	const float W = 1080f;
	const float H = 1920f;

	static GameObject s_prefabs;	// inactive holder of this scene's prefabs (templates for Instantiate)

	// Builds a scene's objects (called from SceneManager.sceneLoaded).
	public static void BuildScene(string name)
	{
		switch (name) {
		case "Login": BuildLogin(); break;
		case "Main": BuildMain(); break;
		case "Quest": BuildQuest(); break;
		case "Arena": BuildArena(); break;
		case "Book": BuildBook(); break;
		case "Announce": BuildAnnounce(); break;
		case "Player": BuildPlayer(); break;
		case "Shop": BuildShop(); break;
		default: Debug.LogError("Host: no scene named " + name); break;
		}
	}

	// ---- the persistent managers (objects of the Login scene that keep themselves with DontDestroyOnLoad) --

	// In the order their Awake calls need each other (the project's script execution order):
	// GameMode registers the native callbacks that every later native call (U(), *M) relies on;
	// Login.Awake (scene object) needs PhotonManager, Purchaser, SystemTimer and mBaaSAgent instances.
	static void BuildManagers()
	{
		GameMode gm = Manager<GameMode>("GameMode");
		Set(gm, "m_version", Version);
		Activate(gm);

		GameObject sound = Inactive("SoundManager", null, false);
		sound.AddComponent<AudioSource>();	// [0] BGM
		sound.AddComponent<AudioSource>();	// [1] SE
		SoundManager sm = sound.AddComponent<SoundManager>();
		Set(sm, "m_AudioClipList", Clips());
		Activate(sm);

		Language lang = Manager<Language>("Language");
		Set(lang, "m_StringData", "StringData");
		Set(lang, "m_Language", Language.LangId.Japanese);
		Activate(lang);

		ResourceManager rm = Manager<ResourceManager>("ResourceManager");
		Set(rm, "m_itemImageList", Sprites("item", 32));
		Set(rm, "m_cardImageList", Sprites("card", 50));
		Set(rm, "m_noImageList", Sprites("level", 11));
		Set(rm, "m_manaImageList", Sprites("mana", 11));
		Set(rm, "m_shopImageList", Sprites("shop", 32));
		Set(rm, "m_shopImageListEn", Sprites("shop_en", 32));
		Activate(rm);

		PlayerData pd = Manager<PlayerData>("PlayerData");
		Set(pd, "m_idColor", new Color[] { new Color(0.2f, 0.2f, 0.2f, 1f), new Color(0.85f, 0.2f, 0.1f, 1f) });	// letters, digits
		Activate(pd);

		Activate(Manager<mBaaSManager>("mBaaSManager"));
		Activate(Manager<mBaaSAgent>("mBaaSAgent"));
		Activate(Manager<SystemTimer>("SystemTimer"));
		Activate(Manager<PhotonManager>("PhotonManager"));
		Activate(Manager<Preferences>("Preferences"));
		Activate(Manager<Purchaser>("Purchaser"));
		Activate(Manager<CDEnvironment>("CDEnvironment"));
		Activate(Manager<SceneChanger>("SceneChanger"));
	}

	static T Manager<T>(string name) where T : Component
	{
		return Inactive(name, null, false).AddComponent<T>();
	}

	static void Activate(Component c)
	{
		c.gameObject.SetActive(true);
	}

	// one blank clip per SoundId value, indexed by (int)SoundId
	static AudioClip[] Clips()
	{
		int n = 0;
		foreach (SoundId id in Enum.GetValues(typeof(SoundId))) {
			n = Math.Max(n, (int)id + 1);
		}
		var clips = new AudioClip[n];
		foreach (SoundId id in Enum.GetValues(typeof(SoundId))) {
			clips[(int)id] = Blank<AudioClip>(id.ToString());
		}
		return clips;
	}

	// ---- Login --------------------------------------------------------------------------------------

	static void BuildLogin()
	{
		if (GameMode.Instance == null) {
			BuildManagers();
		}
		GameObject area = Scene();
		Login login = area.AddComponent<Login>();
		Set(login, "m_imageList", Sprites("title", 1));
		Text(area, "MainPanel/version");
		Image(area, "MainPanel/Titleimage");
		Add<InputName>(Child(area, "InputNamePanel"));
		Add<ProgressBarController>(Child(area, "MainPanel/ProgressBarBg"));
		Add<PresentController>(Child(area, "PresentPanel"));
		MessagePanel(area);
		NetError(area);
		Open(area);
	}

	// ---- Main (the duel) ----------------------------------------------------------------------------

	static void BuildMain()
	{
		GameObject area = Scene();
		GameObject cam = GameObject.Find("Main Camera") ?? CameraObject();

		area.AddComponent<DuelController>();
		MessagePanel(area);
		DuelPanel panel = Child(area, "DuelPanel").AddComponent<DuelPanel>();
		PanelLook(panel);
		Add<WhitePanel>(Child(area, "WhitePanel"));
		Child(area, "PlayerName0/star0");

		// the duel screen: EvviTor and DuelDisplay on "Main Camera" (PMAgent finds EvviTor there)
		cam.SetActive(false);
		// the duel camera: above the board, looking down, lanes running up the portrait screen (cepter 0 below)
		cam.transform.position = new Vector3(0f, 140f, 0f);
		cam.transform.rotation = Quaternion.Euler(90f, 90f, 0f);
		// script execution order: DuelDisplay.Start (hides the first-hide list) before EvviTor.Start (shows it)
		DuelDisplay d = cam.AddComponent<DuelDisplay>();
		EvviTor ev = cam.AddComponent<EvviTor>();
		DuelReplay replay = Prefab("ReplayUI").AddComponent<DuelReplay>();
		replay.gameObject.AddComponent<Canvas>();
		replay.m_Text = Text(replay.gameObject, "SpeedText");
		replay.m_SlowButton = Add<Button>(Child(replay.gameObject, "SlowButton"));
		replay.m_FastButton = Add<Button>(Child(replay.gameObject, "FastButton"));
		replay.m_PauseObject = Child(replay.gameObject, "PauseObject");
		// the buttons' inspector-wired handlers
		PersistentCall.Wire(replay.m_SlowButton.gameObject, replay, "OnReplaySpeed", -1);
		PersistentCall.Wire(replay.m_FastButton.gameObject, replay, "OnReplaySpeed", 1);
		Add<Button>(Child(replay.gameObject, "PauseButton"));
		PersistentCall.Wire(Child(replay.gameObject, "PauseButton"), replay, "OnPause");
		ev.m_ReplayUIPrefab = replay.gameObject;

		GameObject hand = Child(area, "HandPanel");
		Add<ToggleGroup>(hand).allowSwitchOff = true;	// a played card's toggle is switched off (ClearMenu)
		// the hand along the bottom, below the board: four cards side by side (DuelDisplay spaces them by width / 4)
		Size(hand, 880f, 240f);
		((RectTransform)hand.transform).anchoredPosition = new Vector2(0f, 140f - H / 2f);
		d.m_HandPanel = hand;
		Toggle ai0 = Add<Toggle>(Child(area, "AiToggle0"));
		Toggle ai1 = Add<Toggle>(Child(area, "AiToggle1"));
		ai0.onValueChanged.AddListener(d.OnAiLeft);
		ai1.onValueChanged.AddListener(d.OnAiRight);
		d.m_AiToggle = new GameObject[] { ai0.gameObject, ai1.gameObject };
		Button side = Add<Button>(Child(area, "OperationSideButton"));
		side.onClick.AddListener(d.OnOperationSide);
		d.m_OperationSideButton = side.gameObject;
		d.m_OperationSideText = Text(area, "OperationSideButton/Text");
		Button debug = Add<Button>(Child(area, "DebugButton"));
		debug.onClick.AddListener(d.OnDebugHand);
		d.m_DebugButton = debug.gameObject;

		d.m_BoardPrefab = new GameObject[4];
		for (int i = 0; i < d.m_BoardPrefab.Length; i++) {
			d.m_BoardPrefab[i] = BoardPrefab("board" + i);
		}
		d.m_HanimasterPrefab = HanimasterPrefab();
		d.m_CreaturePrefab = CreaturePrefab();
		CreatureInfo info = Prefab("CreatureInfo").AddComponent<CreatureInfo>();
		info.gameObject.AddComponent<Canvas>();
		info.m_Level = Image(info.gameObject, "Level");
		d.m_CreatureInfoPrefab = info;
		d.m_BulletPrefab = Prefabs("bullet", 8);
		d.m_MuzzleFlashPrefab = new GameObject[8];
		for (int i = 0; i < d.m_MuzzleFlashPrefab.Length; i++) {
			d.m_MuzzleFlashPrefab[i] = Timed("muzzle" + i, 0.5f);
		}

		GameObject handCard = Prefab("HandCard");
		Size(handCard, 200f, 240f);
		handCard.AddComponent<Image>();
		handCard.AddComponent<HandToggle>();
		Image(handCard, "Image");
		d.m_HandPrefab = handCard;
		GameObject next = Child(area, "NextHand");
		Add<Image>(next);
		Image(next, "Image");
		d.m_NextHandObject = next;

		GameObject area3d = Prefab("SummonableArea", false);
		area3d.AddComponent<MeshFilter>();
		area3d.AddComponent<MeshRenderer>();
		area3d.AddComponent<BoxFillEdgeMesh>();
		d.m_SummonableAreaPrefab = area3d;

		d.m_CreatureHpBarColor = new Color32[] { new Color32(60, 200, 60, 255), new Color32(220, 60, 60, 255) };
		d.m_DisplayCanvas = Add<DuelDisplayCanvas>(Child(area, "HpBarCanvas"));

		d.m_DuelTimeObject = Text(area, "DuelTime");
		Add<Animator>(d.m_DuelTimeObject.gameObject);
		d.m_ManaObject = Text(area, "ManaPanel/Mana");
		GameObject meter = Child(area, "ManaPanel/ManaMeter");
		Add<HorizontalMeter>(meter);
		Add<Animator>(meter);
		d.m_ManaMeterObject = meter;
		d.m_ManaSpeedObject = Text(area, "ManaPanel/ManaSpeed");
		GameObject manaImage = Child(area, "ManaPanel/ManaImage");
		Add<Animator>(manaImage);
		d.m_ManaImageObject = manaImage;

		d.m_CepterLifeObject = new Text[2];
		d.m_CepterLifeBarObject = new ImageBar[2];
		d.m_PlayerNameObject = new Text[2];
		d.m_PlayerLevelObject = new Text[2];
		d.m_PlayerRatingObject = new Text[2];
		for (int i = 0; i < 2; i++) {
			string p = "PlayerName" + i + "/";
			d.m_PlayerNameObject[i] = Text(area, p + "Name");
			d.m_PlayerLevelObject[i] = Text(area, p + "Level");
			d.m_PlayerRatingObject[i] = Text(area, p + "Rating");
			d.m_CepterLifeObject[i] = Text(area, "Life" + i + "/LifeText");
			ImageBar bar = Add<ImageBar>(Child(area, "Life" + i + "/LifeBar"));
			bar.m_ImageObject = Image(bar.gameObject, "Bar").gameObject;
			bar.m_ImageWidth = 400f;
			d.m_CepterLifeBarObject[i] = bar;
		}
		d.m_FirstHideObjectList = new GameObject[] { Child(area, "Life0"), Child(area, "Life1"), Child(area, "ManaPanel") };

		d.m_EffectDuelReadyPrefab = Effect<EffectDuelReady>("EffectDuelReady").gameObject;
		d.m_EffectDuelRushPrefab = new GameObject[3];
		for (int i = 0; i < 3; i++) {
			DuelRushEffect rush = Effect<DuelRushEffect>("EffectDuelRush" + i);
			rush.gameObject.AddComponent<Animator>();
			d.m_EffectDuelRushPrefab[i] = rush.gameObject;
		}
		DuelResultEffect result = Effect<DuelResultEffect>("EffectDuelResult");
		result.m_Damage = new Text[] { Text(result.gameObject, "Damage0"), Text(result.gameObject, "Damage1") };
		result.m_Sec = 3f;
		d.m_EffectDuelResultPrefab = result.gameObject;
		d.m_EffectDuelEnd = new GameObject[] { Prefab("EffectWon"), Prefab("EffectLost"), Prefab("EffectDrawn"), Prefab("EffectInvalid") };
		foreach (GameObject e in d.m_EffectDuelEnd) {
			e.AddComponent<Canvas>();
			Set(e.AddComponent<AutoDestroyTime>(), "m_Sec", 3f);
		}
		d.m_EffectDuelEndWonSide = Prefab("EffectWonSide", false);
		d.m_EffectDuelEndLostSide = Prefab("EffectLostSide", false);
		GameObject replayEnd = Prefab("EffectReplayEnd");
		replayEnd.AddComponent<Canvas>();
		Text(replayEnd, "playername");
		d.m_EffectReplayEnd = replayEnd;
		d.m_EffectCreatureDead = Timed("EffectCreatureDead", 1f);
		d.m_EffectCreatureFall = Timed("EffectCreatureFall", 1f);
		d.m_EffectHitBeatings = Timed("EffectHitBeatings", 0.5f);
		d.m_EffectCritical = Timed("EffectCritical", 0.5f);
		d.m_EffectResist = Timed("EffectResist", 0.5f);
		GameObject damage = Timed("EffectDamageValue", 1f);
		Child(damage, "Value").AddComponent<TextMesh>();
		d.m_EffectDamageValue = damage;
		d.m_EffectUsetargetPrefab = Usetarget("EffectUsetarget");
		d.m_EffectUsetargetPlayerPrefab = Usetarget("EffectUsetargetPlayer");
		DuelStartMessage start = Effect<DuelStartMessage>("EffectStartMessage");
		start.m_Text = Text(start.gameObject, "MessageText");
		start.m_ButtonText = Text(start.gameObject, "OkButton/Text");
		Add<Button>(Child(start.gameObject, "OkButton"));
		PersistentCall.Wire(Child(start.gameObject, "OkButton"), start, "OnClick");
		d.m_EffectStartMessagePreafab = start.gameObject;
		GameObject bravely = Prefab("EffectBravelyReward", false);
		bravely.AddComponent<ParticleSystem>();
		bravely.AddComponent<DuelAchievementEffect>();
		d.m_EffectBravelyRewardPrefab = bravely;
		d.m_CardEffectList = new DuelDisplay.CardEffect[0];

		// the Photon RPC endpoint of the duel scene
		GameObject agent = Inactive("PMAgent", null, false);
		agent.AddComponent<PhotonView>();
		agent.AddComponent<PMAgent>();

		Open(area);
		cam.SetActive(true);
		agent.SetActive(true);
	}

	// a board: the two cepters' stands (each cepter is put under its stand, whose Animator plays at the end)
	static GameObject BoardPrefab(string name)
	{
		GameObject board = Prefab(name, false);
		foreach (string stand in new string[] { "Null_player_a", "Null_player_b", "board__2", "board__2_1" }) {
			GameObject go = new GameObject(stand);
			go.transform.SetParent(board.transform, false);
			if (stand.StartsWith("board")) {
				go.AddComponent<Animator>().enabled = false;
			}
		}
		// the ground of both lanes (x -50..50, z -36..36, top at y 0), which a touch's ray hits
		BoxCollider ground = new GameObject("Ground").AddComponent<BoxCollider>();
		ground.transform.SetParent(board.transform, false);
		ground.center = new Vector3(0f, -0.5f, 0f);
		ground.size = new Vector3(100f, 1f, 72f);
		return board;
	}

	static GameObject HanimasterPrefab()
	{
		GameObject go = Prefab("Hanimaster", false);
		HanimasterObject h = go.AddComponent<HanimasterObject>();
		h.m_AvatarObj = MeshChild(go, "Avatar");
		return go;
	}

	static CreatureObject CreaturePrefab()
	{
		GameObject go = Prefab("Creature", false);
		CreatureObject c = go.AddComponent<CreatureObject>();
		c.m_AvatarObj = MeshChild(go, "Avatar");
		c.m_HpObj = Child(go, "Hp");
		c.m_HpObj.AddComponent<TextMesh>();
		c.m_ShadowObj = Child(go, "Shadow");
		c.m_EffectSummonPrefab = AvatarEffect("EffectSummon", false);
		c.m_EffectAppearPrefab = Prefab("EffectAppear", false);
		c.m_EffectParalyzePrefab = AvatarEffect("EffectParalyze", false);
		c.m_EffectPowerUpPrefab = Prefab("EffectPowerUp", false);
		c.m_EffectRegeneratePrefab = Prefab("EffectRegenerate", false);
		c.m_EffectSupportColor = new Color32(255, 255, 128, 255);
		c.m_EffectWarpPrefab = new GameObject[4];
		for (int i = 0; i < c.m_EffectWarpPrefab.Length; i++) {
			c.m_EffectWarpPrefab[i] = AvatarEffect("EffectWarp" + i, true);
		}
		return c;
	}

	// an effect that removes itself after its time (AutoDestroyTime)
	static GameObject Timed(string name, float sec)
	{
		GameObject go = Prefab(name, false);
		Set(go.AddComponent<AutoDestroyTime>(), "m_Sec", sec);
		return go;
	}

	static GameObject AvatarEffect(string name, bool animator)
	{
		GameObject go = Prefab(name, false);
		if (animator) {
			go.AddComponent<Animator>();
		}
		MeshChild(go, "_avatar");
		return go;
	}

	static GameObject MeshChild(GameObject parent, string name)
	{
		GameObject go = Child(parent, name);
		Add<MeshFilter>(go);
		Add<MeshRenderer>(go);
		Add<SpriteMesh>(go);
		return go;
	}

	static GameObject Usetarget(string name)
	{
		GameObject go = Prefab(name, false);
		DuelUsetarget u = go.AddComponent<DuelUsetarget>();
		u.m_Particle = Child(go, "Particle");
		Add<ParticleSystem>(u.m_Particle);
		return go;
	}

	static T Effect<T>(string name) where T : Component
	{
		GameObject go = Prefab(name);
		go.AddComponent<Canvas>();
		return go.AddComponent<T>();
	}

	static GameObject[] Prefabs(string name, int n)
	{
		var list = new GameObject[n];
		for (int i = 0; i < n; i++) {
			list[i] = Prefab(name + i, false);
		}
		return list;
	}

	// ---- the menu scenes ----------------------------------------------------------------------------

	static void BuildQuest()
	{
		GameObject area = Scene();
		area.AddComponent<Quest>();
		Menu(area);
		RewardPanel(area);
		GameObject item = Item("QuestItem", 1000, 200);
		Add<Image>(item);
		QuestItemController q = item.AddComponent<QuestItemController>();
		Set(q, "m_imageList", Sprites("quest", 1));
		Set(q, "m_color", new Color(1f, 0.85f, 0.6f, 1f));	// daily quests
		Scroll<QuestScrollController>(area, "QuestPanel/QuestScrollBg", "QuestScrollPanel", true, item);
		Open(area);
	}

	static void BuildArena()
	{
		GameObject area = Scene();
		Arena arena = area.AddComponent<Arena>();
		Set(arena, "m_imageList", Sprites("arena", 1));
		Menu(area);
		RewardPanel(area);

		GameObject replayPanel = Child(area, "ReplayPanel");
		replayPanel.AddComponent<ReplayPanelController>();
		RankingBlock(replayPanel);
		GameObject replayItem = Item("ReplayItem", 1000, 240);
		replayItem.AddComponent<ReplayItemController>();
		Add<ReplayPlayerController>(Child(replayItem, "LeftPlayer"));
		Add<ReplayPlayerController>(Child(replayItem, "RightPlayer"));
		Scroll<ReplayScrollController>(replayPanel, "ReplayScrollBg", "ReplayScrollPanel", true, replayItem);

		GameObject rankingPanel = Child(area, "RankingPanel");
		rankingPanel.AddComponent<RankingPanelController>();
		RankingBlock(rankingPanel);
		GameObject rankingItem = Item("RankingItem", 1000, 120);
		Add<Image>(rankingItem);
		rankingItem.AddComponent<RankingItemController>();
		Scroll<RankingScrollController>(rankingPanel, "RankingScrollBg", "RankingScrollPanel", true, rankingItem);
		Open(area);
	}

	static void RankingBlock(GameObject panel)
	{
		RankingBlockController rb = Child(panel, "BlockPanel").AddComponent<RankingBlockController>();
		Set(rb, "m_imgColor", new Color(0.9f, 0.9f, 0.9f, 1f));
		Set(rb, "m_textColor", new Color(0.2f, 0.2f, 0.2f, 1f));
		Set(rb, "m_myColor", new Color(1f, 0.8f, 0.2f, 1f));
		Set(rb, "m_myTxtColor", new Color(0.5f, 0.2f, 0f, 1f));
		Set(rb, "m_fontSize", new int[] { 28, 24 });	// indexed by Language.LangId
	}

	static void BuildBook()
	{
		GameObject area = Scene();
		area.AddComponent<EditBook>();
		Menu(area);

		InfoPanel info = Child(area, "InfoPanel").AddComponent<InfoPanel>();
		Set(info, "m_rare", RareColors());
		Set(info, "m_upColor", UpColor);
		Set(info, "m_normalColor", NormalColor);
		Add<Animator>(Child(info.gameObject, "CardImage/card_flare"));
		Add<Animator>(Child(info.gameObject, "CardImage/GpplusText"));
		Add<GpPlusController>(Child(info.gameObject, "CardImage/GpplusText"));

		GameObject cardItem = Item("CardItem", 200, 300);
		Add<Image>(cardItem);
		CardItemController ci = cardItem.AddComponent<CardItemController>();
		Set(ci, "m_upColor", UpColor);
		Set(ci, "m_normalColor", NormalColor);
		Set(ci, "m_rare", RareColors());
		Set(ci, "m_enableColor", Color.white);
		Set(ci, "m_disableColor", new Color(0.5f, 0.5f, 0.5f, 1f));
		Scroll<CardScrollController>(area, "BookEdit/CardPanel/CardScrollBg", "CardScrollPanel", false, cardItem);
		Add<Kender.uGUI.ComboBox>(Child(area, "BookEdit/CardPanel/ComboBox"));
		CardInBook(Child(area, "BookEdit/ChangePanel/BookCardPanel"));

		GameObject bookPanel = Child(area, "BookEdit/BookPanel");
		Size(bookPanel, 1000, 400);
		BookPanel bp = bookPanel.AddComponent<BookPanel>();
		// the deck card prefab: an Image and CardInBook, no info Button (CardInBook's button is optional)
		GameObject card = new GameObject("BookCard", typeof(RectTransform));
		card.transform.SetParent(s_prefabs.transform, false);
		Size(card, 120, 180);
		// laid out by BookPanel from the panel's top-left corner
		RectTransform cardRt = (RectTransform)card.transform;
		cardRt.anchorMin = cardRt.anchorMax = cardRt.pivot = new Vector2(0f, 1f);
		card.tag = "Card";
		CardInBook(card);
		Set(bp, "m_cardPrefab", card);
		Set(bp, "m_offsetY", 0f);
		GameObject selector = Child(bookPanel, "BookSelector");
		ToggleGroup books = Add<ToggleGroup>(selector);
		selector.AddComponent<BookSelector>();
		for (int i = 1; i <= 3; i++) {
			GameObject t = Child(selector, "Book" + i + "Toggle");
			Add<Toggle>(t).group = books;
			ToggleColor tc = Add<ToggleColor>(t);
			Set(tc, "m_selectColor", new Color(1f, 0.9f, 0.5f, 1f));
			Set(tc, "m_normalColor", Color.white);
		}
		Open(area);
	}

	static void BuildAnnounce()
	{
		GameObject area = Scene();
		area.AddComponent<AnnounceController>();
		Menu(area);
		GameObject item = Item("NewsItem", 1000, 300);
		item.AddComponent<NewsItemController>();
		Scroll<NewsScrollController>(area, "NewsPanel/NewsScrollBg", "NewsScrollPanel", true, item);
		Open(area);
	}

	static void BuildPlayer()
	{
		GameObject area = Scene();
		area.AddComponent<PlayerInfo>();
		Menu(area);
		Child(area, "PlayerPanel");
		// the account panels are found by name from the settings panel's Awake: made (active) before it
		Child(area, "AccountPanel").AddComponent<AccountPanelController>();
		Child(area, "AccountInputPanel").AddComponent<AccountInputPanelController>();
		Child(area, "AccountInputPanel2").AddComponent<AccountInputPanelController2>();
		SettingPanelController s = Child(area, "SettingPanel").AddComponent<SettingPanelController>();
		Set(s, "m_selectColor", new Color(1f, 0.9f, 0.5f, 1f));
		Set(s, "m_normalColor", Color.white);
		foreach (string t in new string[] { "SeToggle", "BgmToggle", "AiToggle" }) {
			Add<Toggle>(Child(s.gameObject, t));
			Add<ToggleMulti>(Child(s.gameObject, t));
		}
		Add<ToggleGroup>(Child(s.gameObject, "LanguageArea"));
		Open(area);
	}

	static void BuildShop()
	{
		GameObject area = Scene();
		area.AddComponent<Shop>();
		Menu(area);
		string main = "ShopPanel/ShopMainPanel/";
		GameObject shopItem = Item("ShopItem", 300, 800);
		shopItem.AddComponent<ShopItemController>();
		Scroll<ShopScrollController>(area, main + "ShopScrollBg", "ShopScrollPanel", false, shopItem);

		CardPackController pack = Child(area, main + "CardPackPanel").AddComponent<CardPackController>();
		Set(pack, "m_packImageList", Sprites("pack", 2));	// [0] normal, [1] rare
		Set(pack, "m_bonnetImageList", Sprites("lid", 2));
		Add<Animator>(Child(pack.gameObject, "CardPack/box_anime"));
		for (int i = 1; i <= 3; i++) {
			CardInBook(Child(pack.gameObject, "CardPack/box_anime/BookCardPanel3" + i));
		}
		GameObject view = Child(area, main + "Shoppanel_5");
		view.AddComponent<CardPackView>();
		for (int i = 0; i < 15; i++) {
			CardInBook(Child(view, string.Format("BookCardPanel3_{0:00}", i)));
		}
		GameObject cardPanel = Child(area, main + "CardPanel");
		Add<Animator>(Child(cardPanel, "ShopCardAnim"));
		CardInBook(Child(cardPanel, "ShopCardAnim/BookCardPanel3"));
		cardPanel.AddComponent<ShopCardPanelController>();

		GameObject record = Child(area, "RecordPanel");
		record.AddComponent<RecordPanelController>();
		GameObject recordItem = Item("RecordItem", 1000, 100);
		recordItem.AddComponent<RecordItemController>();
		Scroll<RecordScrollController>(record, "RecordLastMonth/RecordScrollBg", "RecordScrollPanel", true, recordItem);
		Scroll<RecordScrollController>(record, "RecordMonth/RecordScrollBg", "RecordScrollPanel", true, recordItem);
		Open(area);
	}

	// what every menu scene holds under its root: message panel, network indicator, tab bar, header
	static void Menu(GameObject area)
	{
		MessagePanel(area);
		NetError(area);
		GameObject tab = Child(area, "TabPanel");
		Size(tab, 200, 1600);
		tab.AddComponent<TabPanelController>();
		Child(area, "HeaderPanel").AddComponent<HeaderPanelController>();
	}

	// the reward screen after a duel (Quest and Arena)
	static void RewardPanel(GameObject area)
	{
		GameObject reward = Child(area, "RewardPanel");
		reward.AddComponent<RewardController>();
		Add<Animator>(Child(reward, "LevelUpPanel"));
		CardInBook(Child(reward, "CardPanel/RewardCardPanel/BookCardPanel3"));
		GameObject open = Child(reward, "OpenPanel");
		open.AddComponent<OpenPanelController>();
		CardPanelController cards = Child(open, "CardPanel").AddComponent<CardPanelController>();
		GameObject card = Item("UnlockCard", 120, 180);
		CardInBook(card);
		Set(cards, "m_prefab", card);
	}

	// ---- common parts --------------------------------------------------------------------------------

	static readonly Color UpColor = new Color(0.2f, 0.8f, 0.2f, 1f);
	static readonly Color NormalColor = Color.white;

	// the frame colour of each rarity (N, R, SR, UR, Unknown)
	static Color[] RareColors()
	{
		return new Color[] {
			new Color(0.7f, 0.5f, 0.3f, 1f), new Color(0.75f, 0.75f, 0.8f, 1f), new Color(1f, 0.8f, 0.2f, 1f),
			new Color(0.8f, 0.4f, 1f, 1f), Color.gray,
		};
	}

	static CardInBook CardInBook(GameObject go)
	{
		Add<Image>(go);
		CardInBook c = Add<CardInBook>(go);
		Set(c, "m_upColor", UpColor);
		Set(c, "m_normalColor", NormalColor);
		Set(c, "m_rare", RareColors());
		return c;
	}

	static MessagePanel MessagePanel(GameObject area)
	{
		MessagePanel m = Child(area, "MessagePanel").AddComponent<MessagePanel>();
		PanelLook(m);
		return m;
	}

	// the panel's size, the backgrounds ([0] normal, [1] warning) and the text colours of both
	static void PanelLook(MessagePanel m)
	{
		Size(m.gameObject, 800, 360);
		Child(m.gameObject, "MessageArea/MessagePanelText");
		Size(Child(m.gameObject, "MessageArea/OkButton"), 240, 80);
		Size(Child(m.gameObject, "MessageArea/CancelButton"), 240, 80);
		Set(m, "m_bg", Sprites("message_bg", 2));
		Set(m, "m_colors", new Color[] { new Color(0.2f, 0.2f, 0.2f, 1f), new Color(0.8f, 0.1f, 0.1f, 1f) });
	}

	static void NetError(GameObject area)
	{
		GameObject lost = Child(area, "lost_wave");
		Add<Animator>(lost);
		lost.AddComponent<NetError>();
	}

	// A scroll list: ScrollRect (vertical or horizontal) on the object, the content panel, the controller and
	// its item prefab.
	static T Scroll<T>(GameObject parent, string path, string panel, bool vertical, GameObject prefab) where T : Component
	{
		GameObject go = Child(parent, path);
		Size(go, 1000, vertical ? 1200 : 820);
		ScrollRect sr = Add<ScrollRect>(go);
		sr.horizontal = !vertical;
		sr.vertical = vertical;
		GameObject content = Child(go, panel);
		sr.content = content.transform as RectTransform;
		T c = go.AddComponent<T>();
		Set(c, "m_prefab", prefab);
		return c;
	}

	// The scene's roots: "Main Camera", "EventSystem", and "Canvas" with "GameArea" (returned, inactive
	// with its canvas until Open), as every scene of the game has them.
	static GameObject Scene()
	{
		s_prefabs = new GameObject("Prefabs", typeof(RectTransform));
		s_prefabs.SetActive(false);	// templates under it stay out of the scene (no Awake, no Find, no Update)

		if (GameObject.Find("Main Camera") == null) {
			CameraObject().SetActive(true);
		}
		if (EventSystem.current == null) {
			GameObject es = new GameObject("EventSystem");
			es.AddComponent<EventSystem>();
		}
		GameObject canvas = Inactive("Canvas", null, true);
		Size(canvas, W, H);
		canvas.AddComponent<Canvas>();
		canvas.AddComponent<CanvasScaler>();
		GameObject area = new GameObject("GameArea", typeof(RectTransform));
		area.transform.SetParent(canvas.transform, false);
		Size(area, W, H);
		return area;
	}

	static GameObject CameraObject()
	{
		GameObject cam = new GameObject("Main Camera");
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		return cam;
	}

	// activates the scene's canvas: Awake/OnEnable of everything under it, Start on the next frame
	static void Open(GameObject area)
	{
		area.transform.root.gameObject.SetActive(true);
	}

	// ---- object helpers ------------------------------------------------------------------------------

	static GameObject Inactive(string name, Transform parent, bool ui)
	{
		GameObject go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
		go.SetActive(false);
		if (parent != null) {
			go.transform.SetParent(parent, false);
		}
		return go;
	}

	// a child on a path below an object, made as the engine makes what Transform.Find does not find
	static GameObject Child(GameObject parent, string path)
	{
		return parent.transform.Find(path).gameObject;
	}

	static T Add<T>(GameObject go) where T : Component
	{
		T c = go.GetComponent<T>();
		if (c == null) {
			c = go.AddComponent<T>();
		}
		return c;
	}

	static Text Text(GameObject parent, string path)
	{
		return Add<Text>(Child(parent, path));
	}

	static Image Image(GameObject parent, string path)
	{
		return Add<Image>(Child(parent, path));
	}

	static void Size(GameObject go, float w, float h)
	{
		RectTransform rt = go.transform as RectTransform;
		if (rt != null) {
			rt.sizeDelta = new Vector2(w, h);
		}
	}

	// A prefab of this scene: a template kept under the inactive holder; Instantiate copies it into the scene.
	static GameObject Prefab(string name, bool ui = true)
	{
		if (ui) {
			return Child(s_prefabs, name);
		}
		GameObject go = new GameObject(name);
		go.transform.SetParent(s_prefabs.transform, false);
		return go;
	}

	// A list item prefab (RectTransform of the item's size).
	static GameObject Item(string name, float w, float h)
	{
		GameObject go = Prefab(name);
		Size(go, w, h);
		return go;
	}

	static Sprite[] Sprites(string name, int n)
	{
		var list = new Sprite[n];
		for (int i = 0; i < n; i++) {
			list[i] = Blank<Sprite>(name + i);
		}
		return list;
	}

	// a blank asset (no art ships with the scripts), as the engine stand-in makes for an empty reference
	static T Blank<T>(string name) where T : UnityEngine.Object
	{
		T o = (T)Activator.CreateInstance(typeof(T), true);
		o.name = name;
		return o;
	}
}
