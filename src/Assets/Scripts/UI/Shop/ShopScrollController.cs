/*
 * Builds and drives the list of shop rows. SetupShop clears the list and walks the shop data in
 * the sorted list's key order, skips entries that fail its checks and creates a row from m_prefab,
 * sized to the view height, for each one that passes. Purchase, EndPurchase, ResetButton and
 * UpdateCard pass the call on to the rows.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.Events;
using System.Collections.Generic;

public class ShopScrollController : ScrollViewController<ShopItemController> {
	[SerializeField]
	private GameObject m_prefab;

	Shop           m_shop;
	ShopDataList   m_shopList;
	/// <summary>
	/// Static, so after DisableBilling store items are left out of every later SetupShop in any
	/// instance.
	/// </summary>
	static bool    s_disable = false;

	void Start()
	{
		InitScrollController("ShopScrollPanel");
		InitTopBottomSize(RectTransform.Axis.Vertical);
		// The loading text stays until SetupShop finishes a full build.
		SetBottomText("読み込み中です");
		BottomToTop();
		UpdateLayout();
		SetScrollPosition(0.0f);
		
		RectTransform rt = transform as RectTransform;
		SetImageSize(false, rt.rect.width);
		SetImageOtherSize(false, rt.rect.height + m_bottomOffset);
	}

	void OnDestroy()
	{
		CleanUpScrollController();
	}

	public void DisableBilling()
	{
		s_disable = true;
	}
	
	public void Purchase()
	{
		for (int i = 0; i < Count(); ++i) {
			ShopItemController ip = GetItem(i);
			ip.Purchase();
		}
	}
	
	public void EndPurchase()
	{
		for (int i = 0; i < Count(); ++i) {
			ShopItemController ip = GetItem(i);
			ip.EndPurchase();
		}
	}
	
	public void ResetButton()
	{
		for (int i = 0; i < Count(); ++i) {
			ShopItemController ip = GetItem(i);
			ip.ResetButton();
		}
	}
	
	public void SetupShop(ShopDataList shopList, Shop shop, TabPanelController tc)
	{
		ClearItems();
		
		RectTransform rt = GetViewRT();
		float height = rt.rect.height;

		m_shop = shop;
		m_shopList = shopList;
		
		SortedList<int, ShopData> tl = m_shopList.GetList();
		IList<ShopData> slist = tl.Values;
		for (int i = 0; i < slist.Count; ++i) {
			ShopData sd = slist[i];
			
			// An entry failing the plain check flags SetCheat and stops the whole build; rows
			// already created stay and the loading text isn't erased.
			if (! sd.IsValid()) {
				m_shop.SetCheat();
				return;
			}
			
			if (! sd.IsValid(false)) {
				continue;
			}
			int cId = sd.GetCardId();
			if (cId > 0) {
				bool err;
				// Cards not yet unlocked are skipped; a lookup error flags SetCheat and stops the
				// build.
				bool b = PlayerData.Instance.IsUnlockedCard(cId, out err);
				if (err) {
					m_shop.SetCheat();
					return;
				}
				if (! b) {
					continue;;
				}
			}
			if (sd.Is1time() && PlayerData.Instance.HasItem(sd.GetId())) {
				continue;
			}
			int ct = sd.GetCycleType();
			// A positive cycle type needs a known ShopCycle that the entry passes; otherwise the
			// entry is skipped.
			if (ct > 0) {
				ShopCycle sc = ResourceManager.Instance.GetShopCycle(ct);
				if (sc == null) {
					continue;
				}
				if (! sd.IsValid(sc)) {
					continue;
				}
			}
			if (sd.IsStore() && s_disable) {
				continue;
			}
			ShopItemController sin = CreateItem(m_prefab, this);
			sin.Setup(sd, m_shop, height, tc);
		}
		EraseBottomText();
		UpdateLayout();
		SetScrollPosition(0.0f);
	}

	public bool UpdateCard()
	{
		// Stops at the first row that fails and returns false.
		for (int i = 0; i < Count(); ++i) {
			ShopItemController ip = GetItem(i);
			if (! ip.UpdateCard()) {
				return false;
			}
		}
		return true;
	}
}
