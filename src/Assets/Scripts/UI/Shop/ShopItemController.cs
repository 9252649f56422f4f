/*
 * Runs one row of the shop list. Setup sizes the row for the screen, finds its child widgets,
 * fills in name, caption, image and price, and for a card item draws the card badge and level. The
 * price comes either from the store product, whose localized price text is shown, or from in-game
 * points. Update decides every frame whether the buy button can be pressed. A click, direct or
 * through the scroll rect, goes through OnBuyClick, which either starts a store purchase or spends
 * points and gives the item at once; Purchase and EndPurchase lock and unlock the row and tell
 * SystemTimer the shop is busy.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Purchasing;

public class ShopItemController : ScrollItem {
	[SerializeField]
	private Sprite m_newCard;
	[SerializeField]
	private Sprite m_expUp;
	[SerializeField]
	private Sprite m_expLvlUp;
	
	private Text      m_name;
	private Text      m_desc;
	private Text      m_priceTxt;
	private Image     m_img;
	private Image     m_cImg;
	private Image     m_newImg;
	private Image     m_lvlImg;
	private Image     m_manaImg;
	private Text      m_expTxt;
	private Button    m_buyButton;
	Shop              m_shop;
	ShopData          m_shopData;
	bool              m_purchaseInProgress;
	bool              m_enable = true;
	bool			  m_disable = false;
	/// <summary>
	/// Store price is -1 when the product is missing, which keeps the button off in both Update and
	/// EnableBuyButton.
	/// </summary>
	int               m_price;
	Vector2           m_pos = Vector2.zero;
	private Product   m_product = null;
	private TabPanelController m_tc;
	
	private void Update()
	{
		if (m_shopData == null) {
			return;
		}
		if (m_shopData.IsStore()) {
			// Store rows stay off while m_disable is set, the game is frozen, the price is
			// unknown, the row is locked, the network is down or the product isn't available.
			if (m_disable || GameMode.Instance.IsFreeze() || (m_price < 0) || !m_enable || GameMode.Instance.IsOn() || !mBaaSManager.Reachable() || !Purchaser.Instance.IsAvailable(m_shopData.GetGoogle())) {
				m_buyButton.interactable = false;
			} else {
				m_buyButton.interactable = true;
			}
		} else if (GameMode.Instance.IsOn() || !mBaaSManager.Reachable()) {
			m_buyButton.interactable = false;
		} else {
			m_buyButton.interactable = m_enable;
		}
	}

	public void Setup(ShopData sd, Shop shop, float size, TabPanelController tc)
	{
		m_tc = tc;
		RectTransform rt = GetRectTransform();
		rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size);
		// On screens wider than 16:9 the row and its Scaler child shrink by the width ratio: at
		// 2:1, r = 1.778 / 2.0 = 0.889, so width, Scaler x position and scale become 88.9 percent.
		float sw = (float)Screen.width / (float)Screen.height;
		float lw = 16.0f / 9.0f;
		if (lw < sw) {
			float r = lw / sw;
			float width = rt.rect.width * r;
			rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
			RectTransform img = transform.Find("Scaler") as RectTransform;
			m_pos = img.anchoredPosition;
			m_pos.x = m_pos.x * r;
			img.anchoredPosition = m_pos;
			img.localScale *= r;
		}

		m_shopData = sd;
		m_shop = shop;
		m_name    = transform.Find("Scaler/NameText").GetComponent<Text>();
		m_desc    = transform.Find("Scaler/DescText").GetComponent<Text>();
		m_priceTxt = transform.Find("Scaler/PriceText").GetComponent<Text>();
		m_img     = transform.Find("Scaler/ItemImage").GetComponent<Image>();
		m_cImg     = transform.Find("Scaler/ItemImage/CardImage").GetComponent<Image>();
		m_newImg     = transform.Find("Scaler/ItemImage/CardImage/NewImage").GetComponent<Image>();
		m_expTxt     = transform.Find("Scaler/ItemImage/CardImage/NewImage/Text").GetComponent<Text>();
		m_lvlImg = transform.Find("Scaler/ItemImage/CardImage/LevelPanel").GetComponent<Image>();
		m_manaImg     = transform.Find("Scaler/ItemImage/CardImage/ManaPanel").GetComponent<Image>();
		int cId = m_shopData.GetCardId();
		// A card item shows a generic shop image with the card drawn on top; other items hide the
		// card layer.
		if (cId > 0) {
			m_img.sprite = ResourceManager.Instance.GetShopImage(-1);
			m_cImg.sprite = ResourceManager.Instance.GetCardImage(cId);
			_UpdateCard(cId);
		} else {
			m_img.sprite = ResourceManager.Instance.GetShopImage(m_shopData.GetImage());
			m_cImg.gameObject.SetActive(false);
		}
		m_buyButton = transform.Find("Scaler/BuyButton").GetComponent<Button>();
		m_buyButton.onClick.AddListener(() => { OnBuyClick(); });
		SetCamera("Main Camera");
		// Clicks reported by the scroll rect come to OnDragScroll, which can also start a buy.
		m_scrollRect.onClicked.AddListener(OnDragScroll);
		
		m_name.text = m_shopData.GetName();
		m_desc.text = m_shopData.GetCaption();
		
		m_price = m_shopData.GetPrice();

		if (m_shopData.IsStore()) {
			m_product = Purchaser.Instance.GetProduct(m_shopData.GetGoogle());
			if (m_product != null) {
				m_priceTxt.text  = m_product.metadata.localizedPriceString;
				// The localized price is truncated to int; this field is used for the price
				// checks, while the text shows the store's own string.
				m_price = (int)m_product.metadata.localizedPrice;
			} else {
				m_priceTxt.text = string.Empty;
				m_price = -1;
			}
		} else {
			if (m_price == 0) {
				m_priceTxt.text = "無料";
			} else {
				// 12345 points shows as "Gp12,345".
				m_priceTxt.text  ="Gp" + string.Format("{0:#,0}", m_price);
			}
		}
		EnableBuyButton();
	}

	void OnApplicationPause(bool isPause) {
		if (!isPause) {
			GameMode.ResetButton(m_buyButton);
		}
	}
	
	public bool UpdateCard()
	{
		int cId = m_shopData.GetCardId();
		// Non-card items have nothing to refresh, so they report success.
		if (cId <= 0) {
			return true;
		}
		return _UpdateCard(cId);
	}
	
	private bool _UpdateCard(int cId)
	{
		bool err;
		Card card = PlayerData.Instance.GetCard(cId);
		int l = card.GetLevel();
		int pLevel = PlayerData.Instance.GetLevel();
		int mergeExp = CardSpec.GetMergeExp(pLevel, 1);
		// A card with level below 1 counts as new: it gets the new badge and no exp text, and its
		// level comes from the CepterData for the player's level and the card's rarity.
		bool isNew = (card.GetLevel() < 1);
		if (isNew) {
			m_newImg.sprite = m_newCard;
		} else {
			bool isMaxLevel, isMaxExp;
			// For an owned card the badge shows whether adding one merge's exp would let it level
			// up.
			bool canLevelUp = PlayerData.Instance.CanLevelUp(card, out err, out isMaxLevel, true, card.GetExp() + mergeExp, out isMaxExp);
			m_newImg.sprite = canLevelUp ? m_expLvlUp : m_expUp;
		}
		if (isNew) {
			m_expTxt.gameObject.SetActive(false);
			CepterData cd = ResourceManager.Instance.GetCepterData(pLevel, out err);
			if (err || !cd.IsValid()) {
				// This is the only failure path; the caller passes the false up to
				// ShopScrollController.UpdateCard.
				return false;
			}
			l = cd.GetCardLevel(card.GetRarity());
		} else {
			m_expTxt.text = "+" + mergeExp.ToString();
			m_expTxt.gameObject.SetActive(true);
		}
		if (l > 0) {
			m_lvlImg.sprite = ResourceManager.Instance.GetLevelImage(l);
			m_lvlImg.gameObject.SetActive(true);
		} else {
			m_lvlImg.gameObject.SetActive(false);
		}
		m_manaImg.sprite = ResourceManager.Instance.GetManaImage(card.GetCost());
		return true;
	}
	
	public void ResetButton()
	{
		// Sets the row enabled without checking the price or points; Update then applies the
		// remaining conditions next frame.
		m_enable = true;
		m_buyButton.interactable = m_enable;
		GameMode.ResetButton(m_buyButton);
	}

	void EnableBuyButton()
	{
		m_enable = true;
		if (m_shopData.IsStore()) {
			// IAP
			if (m_price < 0) {
				m_enable = false;
			}
			if (GameMode.Instance.IsFreeze()) {
				m_enable = false;
			}
		} else {
			// コイン
			int gp = PlayerData.Instance.GetGp();
			// Points items are off when the player can't pay or a one-time item is already owned.
			if (m_price > gp) {
				m_enable = false;
			} else if (m_shopData.Is1time()) {
				// 既に買ったか評価
				if (PlayerData.Instance.HasItem(m_shopData.GetId())) {
					m_enable = false;
				}
			}
		}

		if (mBaaSManager.Reachable()) {
			m_buyButton.interactable = m_enable;
		} else {
			m_buyButton.interactable = false;
		}
		return;
	}

	public void Purchase()
	{
		// Called on every row, so all buy buttons lock and SystemTimer won't refetch while a
		// purchase is open.
		SystemTimer.Instance.SetInShop(true);
		m_purchaseInProgress = true;
		m_enable = false;
		m_buyButton.interactable = m_enable;
	}
	
	public void EndPurchase()
	{
		SystemTimer.Instance.SetInShop(false);
		m_purchaseInProgress = false;
		EnableBuyButton();
	}

	public void Disable()
	{
		m_disable = true;
	}

    private void OnBuyClick()
    {
        // Checks run in this order: frozen game, tab events disabled, a purchase already running,
        // then not enough points for a points item.
        if (GameMode.Instance.IsFreeze()) {
        	return;
        }
		if (m_tc.IsEventDisable()) {
			return;
		}
		if (m_purchaseInProgress) {
			return;
		}
		if (! m_shopData.IsStore()) {
			int gp = PlayerData.Instance.GetGp();
			if (m_price > gp) {
				return;
			}
		}
		// Set before asking the shop, so a second click can't start another purchase.
		m_purchaseInProgress = true;
		m_shop.Purchase();
		if (m_shopData.IsStore()) {
			Purchaser.eBuyFailureReason fr = Purchaser.Instance.BuyProductID(m_product.definition.id);
			if (fr != Purchaser.eBuyFailureReason.None) {
				// An unknown product disables the row for good through m_disable, which Update
				// checks every frame.
				m_disable = (fr == Purchaser.eBuyFailureReason.UnknownItem);
				SoundManager.SePlay(SoundId.SN_SYS_ButtonNG);
				m_shop.On("購入できませんでした");
				return;
			}
			m_shop.BeginPurchase(this);
		} else {
			// If the points can't be taken or the item can't be given, the shop is flagged with
			// SetCheat and the click ends without the OK sound.
			if (! PlayerData.Instance.SubGp(m_price)) {
				m_shop.SetCheat();
				return;
			}
			
			bool isCardPack;
			if (! PlayerData.Instance.GetItem(m_shopData.GetId(), m_shopData.GetItemId(), m_shopData.GetCount(), m_shopData.Is1time(), out isCardPack)) {
				m_shop.SetCheat();
				return;
			}
			
			string text = m_shopData.GetName() + "を購入しました";
			m_shop.Buy(text, m_shopData.IsCardPack(), m_shopData.Is1time(), m_shopData.IsRareCardPack(), m_shopData.GetCard(), isCardPack);
			if (m_shopData.IsCard()) {
				// Buying a card changes card data, so the shop refreshes its card rows.
				m_shop.UpdateCard();
			}
		}
		SoundManager.SePlay(SoundId.SN_SYS_ButtonOK);
		m_buyButton.gameObject.SetActive(false);
		m_buyButton.gameObject.SetActive(true);
    }

	private void OnDragScroll(Vector2 sp, Vector2 ep)
	{
		// Buys only when the base class's IsActive accepts the click's start and end points for
		// the buy button.
		if (IsActive(m_buyButton, sp, ep)) {
			OnBuyClick();
		}
	}
}
