// The Apple in-app purchase of the recharge shop (Unity IAP's store listener), added to the recharge panel on iPhone.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

namespace PELVABEX
{
	public class InAppPurchaser : MonoBehaviour, IStoreListener
	{
		Recharge recharge {
			get { return Director.Instance.Center.recharge; }
		}

		/// <summary>
		/// Registers each id as a consumable and starts Unity IAP with this object as listener;
		/// OnInitialized or OnInitializeFailed answers later.
		/// </summary>
		public void InitializePurchasing(List<string> productIds)
		{
			ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
			productIds.ForEach(id => builder.AddProduct(id, ProductType.Consumable));
			UnityPurchasing.Initialize(this, builder);
		}

		/// <summary>
		/// Before the store is initialised, or for an unknown or unavailable id, the purchase is
		/// refused at once through recharge.confirm with false.
		/// </summary>
		public void BuyProductID(string productId)
		{
			//商店初始化过的才能买
			Product product = (null == recharge.storeController) ? null : recharge.storeController.products.WithID(productId);
			if (null == product || !product.availableToPurchase) {
				Debug.Log("BuyProductID: not purchasing " + productId);
				recharge.confirm(false, "", productId);
				return;
			}
			recharge.storeController.InitiatePurchase(product);
		}

		public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
		{
			recharge.didInitialized(controller, extensions);
		}

		public void OnInitializeFailed(InitializationFailureReason error)
		{
			Debug.Log("OnInitializeFailed: " + error);
		}

		/// <summary>
		/// Each purchase goes to recharge with its receipt and is then marked Complete, so Unity
		/// IAP does not deliver it again as pending.
		/// </summary>
		public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
		{
			recharge.confirm(true, e.purchasedProduct.receipt, e.purchasedProduct.definition.id);
			return PurchaseProcessingResult.Complete;
		}

		/// <summary>
		/// A failed purchase reaches recharge the same way as a refused one, with an empty receipt.
		/// </summary>
		public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
		{
			Debug.Log(string.Format("OnPurchaseFailed: {0}, {1}", product.definition.id, reason));
			recharge.confirm(false, "", product.definition.id);
		}
	}
}
