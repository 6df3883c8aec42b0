// Stand-in for Unity IAP's UnityEngine.Purchasing.ProductMetadata (store billing, not rebuilt).
namespace UnityEngine.Purchasing
{
	/// <summary>
	/// Lacks Unity IAP's localizedPrice and isoCurrencyCode members.
	/// </summary>
	public class ProductMetadata
	{
		public string localizedPriceString { get; private set; }
		public string localizedTitle { get; private set; }
		public string localizedDescription { get; private set; }

		public ProductMetadata(string localizedPriceString, string localizedTitle, string localizedDescription)
		{
			this.localizedPriceString = localizedPriceString;
			this.localizedTitle = localizedTitle;
			this.localizedDescription = localizedDescription;
		}
	}
}
