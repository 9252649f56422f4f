/*
 * Wraps Unity IAP as a single kept instance. Initialize builds a store configuration, from
 * s_consumableProducts when no builder is given, and registers this object as the store listener;
 * OnInitialized or OnInitializeFailed then records the outcome. BuyProductID allows one purchase
 * in flight at a time. ProcessPurchase puts the product in the pending list, tells the success
 * listeners and returns Pending, so the store keeps the transaction until ConfirmPendingPurchase
 * is called after the item is granted. Failures go to the failure listeners, or to the message
 * panel when none is registered.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;

//	ストア課金（Unity IAP）の窓口
//	購入結果は登録されたリスナーへ通知し、購入は ConfirmPendingPurchase されるまで保留にする
public class Purchaser : MonoBehaviour, IStoreListener
{
	//	購入開始の失敗理由
	public enum eBuyFailureReason
	{
		None,				//	購入開始
		NotInitialized,		//	初期化されていない
		UnknownItem,		//	商品がない
		InProgress,			//	購入処理中
	}

	//	商品設定
	public class PurchaseProduct
	{
		public string	m_id;		//	商品ID

		public PurchaseProduct(string id, string name, string apple, string google)
		{
			m_id = id;
		}
	}

	//	消費型の商品（初期化前に設定する）
	public static PurchaseProduct[] s_consumableProducts = new PurchaseProduct[0];

	/// <summary>
	/// Set only by OnInitialized; IsInitialized needs both this and m_extensions to be non-null.
	/// </summary>
	private IStoreController	m_controller = null;
	private IExtensionProvider	m_extensions = null;
	/// <summary>
	/// True from Initialize until either store callback arrives; while it is true, another
	/// Initialize call does nothing.
	/// </summary>
	private bool	m_initializing = false;
	private bool	m_failed = false;
	/// <summary>
	/// Meaningful only while m_failed is true.
	/// </summary>
	private InitializationFailureReason	m_failReason;
	/// <summary>
	/// True from InitiatePurchase until ProcessPurchase or OnPurchaseFailed, so a second purchase
	/// is refused as InProgress.
	/// </summary>
	private bool	m_purchasing = false;
	private MessagePanel	m_msg = null;

	private UnityAction<Product>	m_onSuccess = null;
	private UnityAction<Product, PurchaseFailureReason>	m_onFailure = null;

	/// <summary>
	/// Products answered with Pending to the store. ConfirmPendingPurchase removes them, and until
	/// then they count as unavailable.
	/// </summary>
	private List<Product>	m_pendings = new List<Product>();		//	確定待ちの購入

	private static Purchaser s_instance = null;

	public static Purchaser Instance {
		get {
			return s_instance;
		}
	}

	void Awake()
	{
		// The first instance survives scene loads. Any later copy destroys its own GameObject.
		if (s_instance == null) {
			s_instance = this;
			DontDestroyOnLoad(gameObject);
		} else {
			Destroy(gameObject);
		}
	}

	public void SetMessagePanel(MessagePanel msg)
	{
		m_msg = msg;
	}

	//	購入結果の通知先を登録
	public void AddListener(UnityAction<Product> onSuccess, UnityAction<Product, PurchaseFailureReason> onFailure)
	{
		// These are combined delegates, so a handler added twice runs twice, and each
		// RemoveListener call drops one occurrence.
		m_onSuccess += onSuccess;
		m_onFailure += onFailure;
	}

	public void RemoveListener(UnityAction<Product> onSuccess, UnityAction<Product, PurchaseFailureReason> onFailure)
	{
		m_onSuccess -= onSuccess;
		m_onFailure -= onFailure;
	}

	public bool IsInitialized()
	{
		return m_controller != null && m_extensions != null;
	}

	//	初期化開始（builder が null なら s_consumableProducts から作る）
	public void Initialize(ConfigurationBuilder builder)
	{
		// After a failure, m_initializing is false again, so calling Initialize retries.
		if (IsInitialized() || m_initializing) {
			return;
		}
		if (builder == null) {
			builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
			// Null entries and entries with an empty id are skipped. An empty array gives a
			// configuration with no products.
			if (s_consumableProducts != null) {
				foreach (PurchaseProduct p in s_consumableProducts) {
					if (p != null && !string.IsNullOrEmpty(p.m_id)) {
						builder.AddProduct(p.m_id, ProductType.Consumable);
					}
				}
			}
		}
		// Clears the earlier failure, so IsInitializeFailed reports false while the retry is
		// running.
		m_failed = false;
		m_initializing = true;
		UnityPurchasing.Initialize(this, builder);
	}

	//	初期化に失敗していたらtrue（reset=trueは端末設定で課金が禁止されている）
	public bool IsInitializeFailed(out bool reset)
	{
		// Only the PurchasingUnavailable reason sets reset; any other failure leaves it false.
		reset = m_failed && (m_failReason == InitializationFailureReason.PurchasingUnavailable);
		return m_failed;
	}

	//	購入可能か
	public bool IsAvailable(string productId)
	{
		Product p = GetProduct(productId);
		if (p == null || !p.availableToPurchase) {
			return false;
		}
		return !m_pendings.Contains(p);
	}

	//	商品取得（なければnull）
	public Product GetProduct(string productId)
	{
		if (!IsInitialized() || string.IsNullOrEmpty(productId)) {
			return null;
		}
		return m_controller.products.WithID(productId);
	}

	//	購入開始
	public eBuyFailureReason BuyProductID(string productId)
	{
		// The checks run in this order: not initialized, then unknown or unavailable, then in
		// progress. For example, a second call before the store answers returns InProgress.
		if (!IsInitialized()) {
			return eBuyFailureReason.NotInitialized;
		}
		Product p = GetProduct(productId);
		if (p == null || !p.availableToPurchase) {
			return eBuyFailureReason.UnknownItem;
		}
		if (m_purchasing || m_pendings.Contains(p)) {
			return eBuyFailureReason.InProgress;
		}
		m_purchasing = true;
		m_controller.InitiatePurchase(p);
		return eBuyFailureReason.None;
	}

	//	購入を確定する（付与・保存が済んでから呼ぶ）
	public void ConfirmPendingPurchase(Product product)
	{
		if (product == null || !IsInitialized()) {
			return;
		}
		// Until this is called, Unity IAP keeps the transaction and can deliver it again through
		// ProcessPurchase.
		m_controller.ConfirmPendingPurchase(product);
		m_pendings.Remove(product);
	}

	//==========
	// IStoreListener
	//==========
	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		m_controller = controller;
		m_extensions = extensions;
		m_initializing = false;
		m_failed = false;
	}

	public void OnInitializeFailed(InitializationFailureReason error)
	{
		Debug.Log("Purchaser.OnInitializeFailed: " + error);
		m_initializing = false;
		m_failed = true;
		m_failReason = error;
	}

	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
	{
		// This also runs for purchases that the store delivers again. The Contains check keeps the
		// pending list free of duplicates.
		m_purchasing = false;
		Product p = e.purchasedProduct;
		if (!m_pendings.Contains(p)) {
			m_pendings.Add(p);
		}
		// Success listeners must grant the item, save it and then call ConfirmPendingPurchase.
		// With no listener registered, the product stays pending.
		if (m_onSuccess != null) {
			m_onSuccess(p);
		}
		//	付与・保存が済むまで保留
		return PurchaseProcessingResult.Pending;
	}

	public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
	{
		Debug.Log("Purchaser.OnPurchaseFailed: " + reason);
		m_purchasing = false;
		// The message panel is used only when no failure listener is registered.
		if (m_onFailure != null) {
			m_onFailure(product, reason);
		} else if (m_msg != null) {
			m_msg.WOn("購入できませんでした", true, false, string.Empty, true);
		}
	}
}
