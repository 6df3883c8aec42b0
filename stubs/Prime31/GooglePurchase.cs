// Stand-in for the Prime31 Google billing plugin's purchase record (store billing, not rebuilt).
// A new record is unpaid: its state stays UNKNOWN_STATE unless a test's own call sets it.
namespace Prime31
{
	public class GooglePurchase
	{
		public enum PurchaseState
		{
			UNKNOWN_STATE,
			PURCHASED
		}

		public string productId;
		public string orderId;
		public string signature;
		public string developerPayload;
		public PurchaseState purchaseState = PurchaseState.UNKNOWN_STATE;
		public string originalJson;
	}
}
