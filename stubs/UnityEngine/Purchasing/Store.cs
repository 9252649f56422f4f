// Stand-in for Unity IAP (UnityEngine.Purchasing): the listener/controller interfaces, events and reasons.
namespace UnityEngine.Purchasing
{
	public enum PurchaseProcessingResult
	{
		Complete,
		Pending
	}

	/// <summary>
	/// Unity IAP's enum also has DuplicateTransaction and Unknown.
	/// </summary>
	public enum PurchaseFailureReason
	{
		PurchasingUnavailable,
		ExistingPurchasePending,
		ProductUnavailable,
		SignatureInvalid,
		UserCancelled,
		PaymentDeclined
	}

	/// <summary>
	/// Unity IAP's enum also has AppNotKnown.
	/// </summary>
	public enum InitializationFailureReason
	{
		PurchasingUnavailable,
		NoProductsAvailable
	}

	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product purchasedProduct)
		{
			this.purchasedProduct = purchasedProduct;
		}

		public Product purchasedProduct { get; private set; }
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
	}

	/// <summary>
	/// Unity IAP's controller also has FetchAdditionalProducts.
	/// </summary>
	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
		void ConfirmPendingPurchase(Product product);
	}

	// store-specific extensions; this stand-in offers none
	public interface IExtensionProvider
	{
	}

	public interface IPurchasingModule
	{
	}
}
