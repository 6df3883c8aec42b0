// Stand-in for Unity IAP's UnityEngine.Purchasing.Product (store billing, not rebuilt): a product
// as the store describes it. It is unpaid unless a test's own call gives it a transaction.
namespace UnityEngine.Purchasing
{
	public class Product
	{
		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		public string transactionID { get; private set; }
		public string receipt { get; private set; }

		public Product(ProductDefinition definition, ProductMetadata metadata, string transactionID = null, string receipt = null)
		{
			this.definition = definition;
			this.metadata = metadata;
			this.transactionID = transactionID;
			this.receipt = receipt;
		}
	}
}
