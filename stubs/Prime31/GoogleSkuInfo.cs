// Stand-in for the Prime31 Google billing plugin's product details (store billing, not rebuilt).
namespace Prime31
{
	public class GoogleSkuInfo
	{
		public string productId;
		public string title;
		public string description;
		public string price;
		public string priceCurrencyCode;
		public long priceAmountMicros;
	}
}
