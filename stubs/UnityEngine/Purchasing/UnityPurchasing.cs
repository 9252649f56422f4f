// Stand-in for Unity IAP (UnityEngine.Purchasing): the configuration builder, the purchasing module and
// UnityPurchasing.Initialize, backed by a plain billing service that runs on the engine loop.
// The service answers every purchase unpaid (OnPurchaseFailed, PaymentDeclined); only a test's own call to
// StandardPurchasingModule.PayNextPurchase() makes the next purchase pay, and then it is delivered through
// ProcessPurchase with a fresh transaction id and stays pending until ConfirmPendingPurchase.
// Prices: the number at the end of a product id is its price in yen ("gp_120" -> ¥120); no number -> ¥0.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine.Purchasing
{
	public class StandardPurchasingModule : IPurchasingModule
	{
		private static StandardPurchasingModule s_instance;
		private static bool s_payNext;

		private StandardPurchasingModule()
		{
		}

		public static StandardPurchasingModule Instance()
		{
			if (s_instance == null) {
				s_instance = new StandardPurchasingModule();
			}
			return s_instance;
		}

		// Test hook (not Unity API): the next purchase is paid instead of declined.
		public static void PayNextPurchase()
		{
			s_payNext = true;
		}

		internal static bool TakePayment()
		{
			bool pay = s_payNext;
			s_payNext = false;
			return pay;
		}
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> m_products = new List<ProductDefinition>();

		private ConfigurationBuilder()
		{
		}

		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
		{
			if (first == null) {
				throw new ArgumentNullException("first");
			}
			return new ConfigurationBuilder();
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			if (string.IsNullOrEmpty(id)) {
				throw new ArgumentException("product id is empty", "id");
			}
			m_products.RemoveAll(p => p.id == id);
			m_products.Add(new ProductDefinition(id));
			return this;
		}
	}

	public static class UnityPurchasing
	{
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			if (listener == null) {
				throw new ArgumentNullException("listener");
			}
			if (builder == null) {
				throw new ArgumentNullException("builder");
			}
			BillingService service = new BillingService(listener, builder.m_products);
			PurchasingPump.Later(service.Initialize);
		}
	}

	// the store: products with a price, purchases answered on a later frame
	internal class BillingService : IStoreController, IExtensionProvider
	{
		private readonly IStoreListener m_listener;
		private readonly List<Product> m_list = new List<Product>();
		private readonly ProductCollection m_products;
		private readonly Dictionary<string, string> m_pending = new Dictionary<string, string>();	// product id -> transaction id
		private bool m_busy;

		internal BillingService(IStoreListener listener, List<ProductDefinition> definitions)
		{
			m_listener = listener;
			foreach (ProductDefinition d in definitions) {
				m_list.Add(new Product(d, MakeMetadata(d.id)));
			}
			m_products = new ProductCollection(m_list);
		}

		public ProductCollection products { get { return m_products; } }

		internal void Initialize()
		{
			if (m_list.Count == 0) {
				m_listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
			} else {
				m_listener.OnInitialized(this, this);
			}
		}

		public void InitiatePurchase(Product product)
		{
			if (product == null || !m_list.Contains(product) || !product.availableToPurchase) {
				PurchasingPump.Later(() => m_listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable));
				return;
			}
			if (m_busy || m_pending.ContainsKey(product.definition.id)) {
				PurchasingPump.Later(() => m_listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending));
				return;
			}
			m_busy = true;
			PurchasingPump.Later(() => Answer(product));
		}

		private void Answer(Product product)
		{
			m_busy = false;
			if (!StandardPurchasingModule.TakePayment()) {
				m_listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
				return;
			}
			string tid = "GPA." + Guid.NewGuid().ToString("N");
			product.transactionID = tid;
			m_pending[product.definition.id] = tid;
			if (m_listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Complete) {
				m_pending.Remove(product.definition.id);
			}
		}

		public void ConfirmPendingPurchase(Product product)
		{
			if (product == null) {
				return;
			}
			string tid;
			if (m_pending.TryGetValue(product.definition.id, out tid) && tid == product.transactionID) {
				m_pending.Remove(product.definition.id);
			}
		}

		private static ProductMetadata MakeMetadata(string id)
		{
			int end = id.Length;
			int start = end;
			while (start > 0 && id[start - 1] >= '0' && id[start - 1] <= '9') {
				start--;
			}
			decimal price;
			if (!decimal.TryParse(id.Substring(start), NumberStyles.None, CultureInfo.InvariantCulture, out price)) {
				price = 0;
			}
			string priceString = "¥" + price.ToString("#,0", CultureInfo.InvariantCulture);
			return new ProductMetadata(priceString, price);
		}
	}

	// runs the store's answers on a later frame of the engine loop
	internal class PurchasingPump : MonoBehaviour
	{
		private static PurchasingPump s_pump;

		internal static void Later(Action action)
		{
			if (s_pump == null) {
				GameObject go = new GameObject("UnityPurchasing");
				DontDestroyOnLoad(go);
				s_pump = go.AddComponent<PurchasingPump>();
			}
			s_pump.StartCoroutine(Run(action));
		}

		private static IEnumerator Run(Action action)
		{
			yield return null;
			action();
		}
	}
}
