// Stand-in for Unity IAP's store controller (store billing, not rebuilt): there is no store here,
// so every purchase answers unpaid. Only a test's own call to ApproveNextPurchase lets one through,
// as a Product with a transaction.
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

		public static void InitiatePurchase(string productId, Action<Product> onPurchased, Action<string> onFailed)
		{
			bool approved = approveNext;
			approveNext = false;
			if (!approved)
			{
				onFailed("unpaid");
				return;
			}
			owned.Add(productId);
			string transactionId = Guid.NewGuid().ToString("N");
			onPurchased(new Product(new ProductDefinition(productId), new ProductMetadata(string.Empty, productId, string.Empty), transactionId, transactionId));
		}

		public static bool Owns(string productId)
		{
			return owned.Contains(productId);
		}
	}
}
