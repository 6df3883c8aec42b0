// Stand-in for Unity IAP's UnityEngine.Purchasing.ProductDefinition (store billing, not rebuilt).
namespace UnityEngine.Purchasing
{
	public class ProductDefinition
	{
		public string storeSpecificId { get; private set; }

		public ProductDefinition(string storeSpecificId)
		{
			this.storeSpecificId = storeSpecificId;
		}
	}
}
