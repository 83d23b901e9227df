// The Apple in-app purchase of the recharge shop (Unity IAP), added to the recharge panel on iPhone.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PELVABEX
{
	public class InAppPurchaser : MonoBehaviour
	{
		public void InitializePurchasing(List<string> productIds)
		{
			throw new NotImplementedException();
		}

		public void BuyProductID(string productId)
		{
			throw new NotImplementedException();
		}
	}
}
