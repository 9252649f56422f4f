// Stand-in for Unity IAP (UnityEngine.Purchasing): products, their definitions and store metadata.
namespace UnityEngine.Purchasing
{
	/// <summary>
	/// Only Consumable here; Unity IAP also has NonConsumable and Subscription.
	/// </summary>
	public enum ProductType
	{
		Consumable
	}

	public class ProductDefinition
	{
		internal ProductDefinition(string id)
		{
			this.id = id;
		}

		public string id { get; private set; }
	}

	public class ProductMetadata
	{
		internal ProductMetadata(string priceString, decimal localizedPrice)
		{
			localizedPriceString = priceString;
			this.localizedPrice = localizedPrice;
		}

		public string localizedPriceString { get; private set; }
		public decimal localizedPrice { get; private set; }
	}

	public class Product
	{
		internal Product(ProductDefinition definition, ProductMetadata metadata)
		{
			this.definition = definition;
			this.metadata = metadata;
			availableToPurchase = true;
		}

		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; internal set; }
		public bool availableToPurchase { get; internal set; }
		// set when the store delivers a paid purchase; null otherwise
		public string transactionID { get; internal set; }
	}

	/// <summary>
	/// Only WithID here; Unity IAP's collection also has all, set and WithStoreSpecificID.
	/// </summary>
	public class ProductCollection
	{
		private readonly System.Collections.Generic.List<Product> m_products;

		internal ProductCollection(System.Collections.Generic.List<Product> products)
		{
			m_products = products;
		}

		public Product WithID(string id)
		{
			foreach (Product p in m_products) {
				if (p.definition.id == id) {
					return p;
				}
			}
			return null;
		}
	}
}
