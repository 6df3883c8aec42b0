// Stand-in for the app store's purchase flow (Unity IAP): there is no store here, so every
// purchase answers unpaid. Only a test's own call to ApproveNextPurchase lets one succeed.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public static class StoreController
	{
		static bool approveNext;
		static HashSet<string> owned = new HashSet<string>();

		public static void ApproveNextPurchase()
		{
			approveNext = true;
		}

		public static void InitiatePurchase(string productId, Action<string> onPurchased, Action<string> onFailed)
		{
			bool approved = approveNext;
			approveNext = false;
			if (approved)
				owned.Add(productId);
			if (approved)
				onPurchased(Guid.NewGuid().ToString("N"));
			else
				onFailed("unpaid");
		}

		public static bool Owns(string productId)
		{
			return owned.Contains(productId);
		}
	}
}
